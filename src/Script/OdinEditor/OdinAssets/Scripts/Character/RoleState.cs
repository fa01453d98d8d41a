/*
 * A status-state asset: a template duration, damage settings and log texts, plus the runtime
 * counters CurDuration and DamagePerTime. Unity does not serialize those two counters because
 * their fields are private.
 */
using System.Collections.Generic;
using Script.Common;
using UnityEngine;

namespace Script.OdinEditor.OdinAssets.Scripts.Character
{
    [System.Serializable]
    public class RoleState : ScriptableObject
    {
        public int index;
        public string stateName;
        [TextArea(4, 14)]
        public string description;
        [TextArea(4, 14)]
        public string notes;
        public string battleLog;
        public int duration;
        /// <summary>
        /// This counter and _damagePerTime are changed only through their public properties and
        /// start at 0.
        /// </summary>
        private int _curDuration;
        public bool isDamage;
        private int _damagePerTime;
        public float damageRate;
        public string dotLog;

        public int CurDuration
        {
            get => _curDuration;
            set => _curDuration = value;
        }

        public int DamagePerTime
        {
            get => _damagePerTime;
            set => _damagePerTime = value;
        }

        public List<ObjectAttribute> Attribute = new List<ObjectAttribute>();
    }
}
