/*
 * Registers itself with GlobalUI when it starts, and shows the "type" entry of a map info
 * dictionary in its child Text named name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Script.Global;
using Script.Model;
using Script.Common;
using UnityEngine.EventSystems;
using Script.UI;

public class MapInfo : BaseUI
{
    // Start is called before the first frame update
    void Start()
    {
        GlobalUI.Instance.MapInfoJs = this;
    }

    public void showInfo(Dictionary<string, string> info) {
        // A dictionary without a "type" key throws here.
        setText(transform.Find("name"), info["type"]);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
