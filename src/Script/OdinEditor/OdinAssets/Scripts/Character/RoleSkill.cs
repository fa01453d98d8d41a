/*
 * A skill asset: rarity, cooldown and cast time in turns, damage expression, target, type,
 * element, combo settings, attributes, attached skills and state triggers. ConsumableItem reads
 * index, skillName and itemRarity from it. GetDamageStr turns the damage expression into a short
 * label.
 */
using System.Collections.Generic;
using Script.Common;
using UnityEngine;

namespace Script.OdinEditor.OdinAssets.Scripts.Character
{
    [System.Serializable,CreateAssetMenu(fileName = "New Skill", menuName = "Role/New Skill")]
    public class RoleSkill : ScriptableObject
    {
        protected const string LEFT_VERTICAL_GROUP = "Split/Left";
        protected const string STATS_BOX_GROUP = "Split/Left/Stats";
        protected const string GENERAL_SETTINGS_VERTICAL_GROUP = "Split/Left/General Settings/Split/Right";
        // Icon of the ability
        public Texture icon;
        public int index;
        public string skillName;
        [TextArea(4,14)]
        public string description;
        [TextArea(4,9)]
        public string notes;
        public GameObject prefab;
        // 稀有度
        public int itemRarity;
        public int cooldown; //技能冷却时间 （回合数）
        public int releaseTime; //技能释放时间（回合数）
        //技能伤害 按攻击 的百分比显示
        public string damageExpression; //技能伤害计算 道法属性*4 + 攻击*0.9 (修为 +- 技能等级)
        public AnimationClip ac;
        public SkillTarget target;
        public SkillTypes type;
        //灵根
        public SkillElement element; 
        public int comboMaxTime; // 最大连击数5
        public float comboUp; //连击 伤害增长百分比10
        public float comboRate; //连击 每次连击百分比  90 85 80 75
        public int comboInterval; //连击 持续时间 5s
        /// <summary>
        /// Defaults to 1. The existing comment treats this as the skill's level cap.
        /// </summary>
        public int itemStackSize = 1; // 最大等级
        public List<ObjectAttribute> attribute = new List<ObjectAttribute>();
        
        public List<ObjectAttribute> curAttribute = new List<ObjectAttribute>();
        //附加技能
        public List<AttachSkill> attachSkills = new List<AttachSkill>();
        
        //状态触发
        public List<StateRate> stateRate;

        public bool canGet = true;

        public string GetDamageStr()
        {
            // Non-damage skills and an empty expression show 无.
            if (type != SkillTypes.伤害 || damageExpression == "")
                return "无";
            string damageStr = "攻击伤害";
            // Only the text after the last '*' is used as the multiplier, times 100. For "atk*1.5"
            // the label is 150%攻击伤害. An expression with no '*' shows 100%. The last part must
            // parse as a number, or double.Parse throws FormatException.
            string[] parts = damageExpression.Split('*');
            if (parts.Length < 2)
            {
                damageStr = "100%" + damageStr;
            }
            else
            {
                damageStr = (double.Parse(parts[parts.Length - 1]) * 100f).ToString() + "%" + damageStr;
            }
            return damageStr;
        }
    }
}
