/*
 * Shows one map tile from its TileInfo. Every physics step it rewrites the labels on its "grade"
 * and "type" children and tints its sprite by type. A click sends grade and type to GlobalUI's map
 * info panel. Type 0 takes its name from the owner's MenPaiDic entry and stays gray, while types
 * 1–5 have fixed names and colors.
 */
using System.Collections.Generic;
using Script.Global;
using UnityEngine;

public class Tile : MonoBehaviour
{
    /**
     * 瓦片上的信息
     */
    public TileInfo Info;


    private void FixedUpdate()
    {
        Show();
    }


    //显示瓦片上的信息
    public void Show()
    {
        transform.Find("grade").GetComponent<TextMesh>().text = Info.Grade + "级";
        transform.Find("type").GetComponent<TextMesh>().text = GetTypeName();
        GetComponent<SpriteRenderer>().color = GetColor();
    }

    private string GetTypeName()
    {
        switch (Info.Type)
        {
            case 0: //门派
                // Owner is used as the MenPaiDic key only for type 0.
                return GlobalData.Instance.MenPaiDic[Info.Owner].Name;
            case 1:
                return "蛮荒";
            case 2:
                return "森林";
            case 3:
                return "湖海";
            case 4:
                return "沙漠";
            case 5:
                return "山川";
        }

        return "";
    }

    private Color GetColor()
    {
        switch (Info.Type)
        {
            case 1:
                return Color.red;
            case 2:
                return Color.green;
            case 3:
                return Color.blue;
            case 4:
                return Color.yellow;
            case 5:
                return Color.magenta;
        }

        return Color.gray;
    }

    public void OnSpriteClick()
    {
        var data = new Dictionary<string, string>();
        data["grade"] = Info.Grade + "";
        data["type"] = GetTypeName();
        GlobalUI.Instance.MapInfoJs.showInfo(data);
    }
}
