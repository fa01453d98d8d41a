// Stand-in for the ad service (the Pangle / ByteDance.Union ad SDK and its Example script), not
// rebuilt: a rewarded ad counts as watched at once and the reward runs.
using UnityEngine;

public class Example : MonoBehaviour
{
    public delegate void AdFuc();

    public void ShowRewardAdWithFuc(AdFuc f)
    {
        Debug.Log("Rewarded ad watched (ad stand-in)");
        f?.Invoke();
    }
}

namespace ByteDance.Union
{
    public class NativeAd { }

    public class InteractionAd { }

    public class PlayAgainCallbackBean { }
}
