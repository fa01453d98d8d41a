/*
 * Empty base type for scroller row data, plus LogData, which holds a log line, its types and its
 * row size.
 */
using UnityEngine;
using Script.Common;
namespace Script.Scene.Scroller
{
    public class BaseCellData
    {
    }
    public class LogData : BaseCellData
    {
        public string Log;
        public MainLogType LogType;
        public HistoryTypeLogs HistoryTypeLogs;
        public float CellSize;
    }
}
