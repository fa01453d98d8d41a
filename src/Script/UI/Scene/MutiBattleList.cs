/*
 * Shows battle history logs in a scroller and labels two sects taken from the first log. It also
 * pauses game time while the panel is enabled. ShowList hands the logs to the scroller, fills the
 * two labels and then shows the panel. OnEnable and OnDisable save and restore the time flag
 * shared through GlobalData.
 */
using System.Collections.Generic;
using Script.Common;
using Script.Global;
using Script.UI;
using Script.UI.Scroller.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI.Scene
{
    public class MutiBattleList : BaseUI
    {
        public MutiBattleScrollerController scrollerController;
        public Text textMp1;
        public Text textMp2;

        void Start()
        {
            Debug.Log("MutiBattleList start");
        }

        public void ShowList(List<BattleHistoryLog> logList)
        {
            scrollerController.LoadData(logList);
            // The break at the end of the body means only the first log sets the labels; with an
            // empty list both labels keep their previous text.
            foreach (var log in logList)
            {
                var id1 = log.Player.Soul.MenPaiId;
                var id2 = log.Enemy.Soul.MenPaiId;
                var m1 = "";
                var m2 = "";
                
                
                // A sect id missing from MenPaiDic gets a fixed placeholder label instead of
                // failing on the indexer lookup.
                if (!GlobalData.Instance.MenPaiDic.ContainsKey(id1))
                {
                    m1 = "未知";
                }
                else
                {
                    m1 = GlobalData.Instance.MenPaiDic[id1].Name;
                }

                if (!GlobalData.Instance.MenPaiDic.ContainsKey(id2))
                {
                    m2 = "未知";
                }
                else
                {
                    m2 = GlobalData.Instance.MenPaiDic[id2].Name;        
                }

                textMp1.text = m1;
                textMp2.text = m2;
                break;
            }
            Show();
        }

        void OnDisable()
        {
            GlobalData.Instance.BattleListIsOpen = false;
            GlobalData.Instance.StopTime = GlobalData.Instance.BeforeTimeStatus;
        }

        void OnEnable()
        {
            GlobalData.Instance.BattleListIsOpen = true;
            // The current StopTime is saved before it is forced to true, so OnDisable can restore
            // whatever pause state held before the list opened.
            GlobalData.Instance.BeforeTimeStatus = GlobalData.Instance.StopTime;
            GlobalData.Instance.StopTime = true;
        }
    }
}
