/*
 * Holds one piece of equipment's authored data on top of ItemDataBase: slot, starting enhancement
 * level, attributes and lists of extra skills, attached skills and state triggers.
 */
using System.Collections.Generic;
using Script.Common;
using Script.OdinEditor.OdinAssets.Scripts.Character;

namespace Script.OdinEditor.OdinAssets.Scripts.Items
{
    public class EquipData : ItemDataBase
    {
        public int lv; //初始强化等级
        public EquipPart equipPart;
        /// <summary>
        /// Each list starts empty rather than null.
        /// </summary>
        public List<ObjectAttribute> attribute = new List<ObjectAttribute>();
        //额外技能
        public List<RoleSkill> extSkills = new List<RoleSkill>();
        //附加技能
        public List<AttachSkill> attachSkills = new List<AttachSkill>();
        //状态触发
        public List<StateRate> stateRate = new List<StateRate>();
    }
}
