/*
 * Singleton holding references to scene UI controllers so other code can reach them through
 * GlobalUI.Instance. ShowError only writes to Unity's error log. The ShowMainLog overloads forward
 * entries to LogScrollerJs.
 */
using Script.Battle;
using Script.Common;
using Script.Scene.Scroller;
using Script.UI;
using Script.UI.Scene;
using Script.UI.Scroller.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Global
{
    public class GlobalUI : Singleton<GlobalUI>
    {
        public Tips TipJs;
        public MapInfo MapInfoJs;
        public Main MainJs;
        public Example AdJs;
        public NewGame NewGameJs;
        public LogScrollerController LogScrollerJs;
        public EventScrollerController EventScrollerJs;
        public MemberList MemberListJs;
        public MenPaiList MenPaiListJs;
        public MutiBattleList MutiBattleListJs;
        public EventController EventJs;
        public BattleSystem BattleJs;
        public EquipUI EquipJs;
        public RoleDetail RoleDetailJs;
        public DailyScrollerController DailyJs;
        public StoreHouse StoreHouseJs;
        public WorldUI WorldUIJs;
        public DaDianUI DaDianJs;
        public LianQi LianQiJs;
        public LianDan LianDanJs;
        public Relation RelationJs;
        public MarketScrollerController MarketJs;

        public void ShowError(string s)
        {
            Debug.LogError(s);
        }

        /// <summary>
        /// Packs the type and text into a LogData row; LogScrollerJs must be assigned, or this
        /// throws.
        /// </summary>
        public void ShowMainLog(MainLogType type, string info)
        {
            GlobalUI.Instance.LogScrollerJs.AddNewRow(new LogData()
            {
                LogType = type,
                Log = info
            });
        }
        public void ShowMainLog(LogData log)
        {
            GlobalUI.Instance.LogScrollerJs.AddNewRow(log);
        }
    }
}
