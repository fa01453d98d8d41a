/*
 * Fills its sect scroller for the given list type and selection callback, then shows the panel.
 */
using Script.Common;
using Script.UI.Scroller.Controller;

namespace Script.UI.Scene
{
    public class MenPaiList : BaseUI
    {
        public MenPaiScrollerController scrollerController;

        public void ShowListByType(MenPaiListType type, SelectMenPai sr)
        {
            scrollerController.ReloadByType(type, sr);
            Show();
        }
    }
}
