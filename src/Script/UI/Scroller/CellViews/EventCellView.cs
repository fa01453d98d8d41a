/*
 * Shows one event row with the first character of its type name, a rarity-rendered name and the
 * remaining time. Clicking opens the event panel with the entity stored by SetData.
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
    public class EventCellView : BaseCellView
    {
        public Text textType;
        public Text textName;
        public Text textLeftTime;
        public SelectRole mySelect;
        private EventEntity _eventEntity;

        public void SetData(EventEntity data)
        {
            this._eventEntity = data;
            // Keeps only the first character of the enum value's name.
            textType.text = data.EventType.ToString()[0].ToString();
            textName.text = GlobalData.Instance.RenderString(data.Name, data.Rarity);
            // A LeftTime equal to FixEventTime leaves the time blank; any other value is formatted
            // by CommonFuc.GetTime after the label.
            if (data.LeftTime == EventEntity.FixEventTime)
            {
                textLeftTime.text = "";
            }
            else
            {
                textLeftTime.text = "剩余："+CommonFuc.GetTime(data.LeftTime);
            }

        }

        public void Onclick()
        {
            GlobalUI.Instance.EventJs.ShowEvent(this._eventEntity);
        }
    }
}
