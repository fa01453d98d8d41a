/*
 * Fills a list cell with one daily event's name, rarity stars, shortened description, reward and
 * level. Clicking opens the event panel unless the daily cap is reached, so SetData must run first
 * to store the entity the click passes on.
 */
using UnityEngine;
using Script.Scene.Scroller;
using EnhancedUI.EnhancedScroller;
using Script.Model;
using UnityEngine.UI;
using Script.Common;
using Script.Global;
using PathologicalGames;

namespace Script.UI.Scroller.CellViews
{
    public class DailyCellView : BaseCellView
    {
        public Text textName;
        public Text textLv;
        public Text textDes;
        public Text textReward;
        private EventEntity _eventEntity;

        public void SetData(EventEntity data)
        {
            this._eventEntity = data;
            textName.text = GlobalData.Instance.RenderString(data.Name, data.Rarity) +" <color=yellow>";
            // One star per rarity point inside the yellow tag opened above, so rarity 3 appends
            // three stars before the closing tag.
            for (int i = 0; i < data.Rarity; i++)
            {
                textName.text += "★";
            }
            textName.text += "</color>";

            // Descriptions longer than 20 characters show their first 20 plus a trailing marker;
            // one of exactly 20 shows whole.
            if (data.Des.Length>20)
            {
                textDes.text = data.Des.Substring(0, 20) + "。。。";
            }
            else
            {
                textDes.text = data.Des;
            }

            textReward.text = data.GetRewardStr();
            textLv.text = "【" + Role.GetRenderLvText(data.Lv) + "】";
        }

        public void Onclick()
        {
            // When the saved daily count equals the cap, an alert is shown and the event panel is
            // not opened.
            if (GlobalData.Instance.CommonSave.CurDailyEventsCount==GlobalData.CanDoEventMaxNum)
            {
                GlobalUI.Instance.TipJs.ShowAlert("已达到可完成的最大数量");
                return;
            }
            GlobalUI.Instance.EventJs.ShowEvent(this._eventEntity);
        }
    }
}
