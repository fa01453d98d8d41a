/*
 * Renders one log line, putting a colored, bracketed tag for its MainLogType in front of the
 * message. It shows a check button when the entry carries battle history. SetData stores that
 * history so BtnCheckOnclick can hand it to BattleJs.ShowLog later.
 */
using Script.Common;
using Script.Global;
using Script.Scene.Scroller;
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI.Scroller.CellViews
{
    public class LogCellView : BaseCellView
    {
        public Text textLog;
        private HistoryTypeLogs _historyTypeLogs;
        public Button btnCheck;
        public RectTransform textRectTransform;
        public override void SetData(BaseCellData data, bool calculateLayout)
        {
            LogData logData = data as LogData;
            // Data that is not LogData leaves the cell exactly as it was.
            if (logData == null)
            {
                return;
            }

            var log= "";
            // The tags use Unity rich-text color markup. The 警告 and default branches print
            // logData.LogType itself, so any other type still shows its own name, in black.
            switch (logData.LogType)
            {
                case MainLogType.人际:
                    log = "<color=green>「"+MainLogType.人际+"」</color>";
                    break;
                case MainLogType.奇遇:
                    log = "<color=yellow>「" + MainLogType.奇遇 + "」</color>";
                    break;
                case MainLogType.战斗:
                    log = "<color=orange>「" + MainLogType.战斗 + "」</color>";
                    break;
                case MainLogType.生产:
                    log = "<color=blue>「" + MainLogType.生产 + "」</color>";
                    break;
                case MainLogType.警告:
                    log = "<color=red>「" + logData.LogType + "」</color>";
                    break;
                default:
                    log = "<color=black>「" + logData.LogType + "」</color>";
                    break;
            }
            textLog.text = log+logData.Log;
            _historyTypeLogs = logData.HistoryTypeLogs;
            // The button is hidden when there is no history, so the check action is offered only
            // for entries that have something to open.
            btnCheck.gameObject.SetActive(_historyTypeLogs!=null);
        }
        public void BtnCheckOnclick()
        {
            GlobalUI.Instance.BattleJs.ShowLog(_historyTypeLogs);
        }
    }
}
