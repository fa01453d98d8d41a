/*
 * An event asset read by EventEntity.NewEvent. There a value of 0 means use a default: rarity and
 * maxRarity fall back to 1, lv to the world level, and duration to 36 hours.
 */
using System.Collections.Generic;
using Script.Common;
using UnityEngine;

namespace Script.OdinEditor.OdinAssets.Scripts.Event
{
    [System.Serializable,CreateAssetMenu(fileName = "新事件", menuName = "Event/New Event")]
    public class EventData : ScriptableObject
    {
        public int index;
        public string eventName;
        public MainLogType eventType;
        public int rarity = 0;
        public int maxRarity = 0;
        public int lv = 0;
        [TextArea(4, 14)]
        public string des;

        public int duration = 0;//限时 小时

        public List<EventOption> options;
        public EventOption defautlOption;
    }
}
