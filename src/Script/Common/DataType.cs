/*
 * Plain data holders for world boss progress, drops, market entries, events, item limits and
 * effects, pets, state rates, attached skills and battle logs, most marked Serializable so they
 * can be stored and edited. ObjectAttribute is the only type with real logic: GetAttrString
 * formats its value and joins it with the display name from GetTypeName and the verb from
 * GetOperateString into one line of text. WorldBossData has to be filled by Init or by Load before
 * use; only Init builds the curBoss role.
 */
using Script.Battle;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using Script.OdinEditor.OdinAssets.Scripts.Items;
using Script.Scene;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Script.Common
{
    public class MenPaiInfo
    {
        public int Mid;
        public string Name;
        public string Des;
    }

    [Serializable]
    public class WorldBossData
    {
        public Dictionary<int,int> levels;
        public int leftTime;//剩余时间
        public bool defeated;//是否已挑战
        public int curBossId;
        public Script.Model.Role curBoss;
        /// <summary>
        /// Fresh-state setup: empty level map, 360 left time, boss id 99900 and not defeated. It
        /// then builds curBoss from GlobalData.Instance.PreloadRole looked up by that id, so the
        /// preloaded role data must already hold an entry for 99900.
        /// </summary>
        public void Init()
        {
            levels = new Dictionary<int, int>();
            this.leftTime = 360;
            this.curBossId = 99900;
            this.defeated = false;
            curBoss = new Script.Model.Role();
            curBoss.Load(Script.Global.GlobalData.Instance.PreloadRole[curBossId]);
        }
        /// <summary>
        /// Restores saved values and keeps the caller's levels dictionary itself rather than a copy
        /// of it. curBoss is not touched, so on a new object it stays null unless Init ran first.
        /// </summary>
        public void Load(Dictionary<int, int> levels,int leftTime, int curBossId,bool defeated)
        {
            this.levels = levels;
            this.leftTime = leftTime;
            this.curBossId = curBossId;
            this.defeated = defeated;
        }
    }

    [Serializable]
    public class DropInfo
    {
        public int level;
        public ItemDataBase item;
        public float rate;
        public int amount;
    }
    /// <summary>
    /// Unlike its neighbours this class has no Serializable attribute, so Unity does not serialize
    /// it.
    /// </summary>
    public class MarketItem
    {
        public Script.Model.ItemBase Item;
        public int Price;
    }

    [Serializable]
    public class EventResult
    {
        public EventResultTypes type;
        public int rarity;
        public int weight;
        public float addition;
        public string extDes;
        public int commonIndex;
    }

    [Serializable]
    public class EventOption
    {
        public string optionName;
        public string des;
        public List<EventResult> results;
        public bool needBattle;
        public int roleDataId;
        public int roleId;
        /// <summary>
        /// Defaults to 1 so an option set up without an explicit battle rate still has a neutral
        /// factor.
        /// </summary>
        public float battleRate=1f;
    }

    [Serializable]
    public class ItemUseLimit
    {
        public ItemUseLimitType type;
        public ItemLimitOperate operate;
        public float value;
    }
    [Serializable]
    public class ItemEffect
    {
        public ConsumableItemEffectType type;
        public OperatorStr operate;
        public float value;
    }

    [Serializable]
    public class PetLvAttr
    {
        public string petName;
        public int rarity;
        public List<RoleFeature> features;
        public List<RoleSkill> skills;
        public List<RoleFeature> extFeatures;
    }

    [Serializable]
    public class ObjectAttribute
    {
        public int type;
        public OperatorStr operatorStr;
        public float value;

        /// <summary>
        /// The map is rebuilt on every call. Codes are grouped by range: 1–6 element damage, 51–56
        /// element resistance, 101–107 combat stats, 201–213 character stats, 301–347 special
        /// effects and 401–402 relations. 205 has no entry.
        /// </summary>
        public string GetTypeName()
        {
            Dictionary<int, string> nameMap = new Dictionary<int, string>
            {
                { 1, "水属性伤害" },
                { 2, "火属性伤害" },
                { 3, "土属性伤害" },
                { 4, "风属性伤害" },
                { 5, "雷属性伤害" },
                { 6, "无属性伤害" },
                { 51, "水属性抗性" },
                { 52, "火属性抗性" },
                { 53, "土属性抗性" },
                { 54, "风属性抗性" },
                { 55, "雷属性抗性" },
                { 56, "无属性抗性" },
                { 101, "攻击" },
                { 102, "防御" },
                { 103, "血量" },
                { 104, "暴击率" },
                { 105, "闪避" },
                { 106, "命中" },
                { 107, "被暴击率" },
                { 201, "年龄" },
                { 202, "修炼速度" },
                { 203, "灵石产量" },
                { 204, "种植产量" },
                { 206, "炼丹等级" },
                { 207, "炼器等级" },
                { 208, "突破率" },
                { 209, "狩猎效率" },
                { 210, "炼器效率" },
                { 211, "炼丹效率" },
                { 212, "生育资质" },
                { 213, "气运" },
                { 301, "初始冷却" },
                { 302, "治疗效果" },
                { 303, "战斗后回复" },
                { 304, "重生几率" },
                { 305, "释放时间" },
                { 306, "冷却时间" },
                { 307, "无法行动" },
                { 308, "混乱" },
                { 309, "伤害加成" },
                { 310, "吸血" },
                { 311, "反伤" },
                { 312, "反击" },
                { 313, "受到伤害" },
                { 314, "暴击伤害" },
                { 315, "斩杀" },
                { 316, "自爆" },
                { 317, "坚韧" },
                { 318, "诅咒" },
                { 319, "状态反转"},
                { 320, "重置冷却"},
                { 321, "麻痹"},
                { 322, "瞬发"},
                { 323, "技能反击"},
                { 324, "先攻"},
                { 325, "死亡诅咒抵抗"},
                { 326, "持续伤害加成"},
                { 327, "格挡"},
                { 328, "以静制动"},
                { 329, "渴血"},
                { 330, "闪避回复"},
                { 331, "技能附加率"},
                { 332, "技能被附加率"},
                { 333, "五行加护"},
                { 334, "附加血量伤害"},
                { 335, "巨兽杀手"},
                { 336, "破反"},
                { 337, "打断"},
                { 338, "护盾伤害"},
                { 339, "初始护盾"},
                { 340, "护盾加成"},
                { 341, "无视护盾"},
                { 342, "战胜汲灵"},
                { 343, "战胜领悟法术"},
                { 344, "破裆"},
                { 345, "灵根增益"},
                { 346, "灵根惩罚" },
                { 347, "法术封印" },
                { 401, "额外弟子" },
                { 402, "蛊惑" },
            };

            // An unknown code is logged and gives an empty name, so GetAttrString still returns
            // text, only with a blank name in front.
            if (nameMap.ContainsKey(type))
            {
                return nameMap[type];
            }
            else
            {
                Debug.Log("不存在技能属性" + type);
                return "";
            }
        }
        /// <summary>
        /// Picks the verb from the sign of value together with the operator. Only the 加, 加百分比 and 乘
        /// keys are ever filled, so operatorStr must be one of them or the final lookup throws
        /// KeyNotFoundException.
        /// </summary>
        public string GetOperateString()
        {
            Dictionary<OperatorStr, string> nameMap = new Dictionary<OperatorStr, string>();
            if (value > 0)
            {
                nameMap[OperatorStr.加] = nameMap[OperatorStr.加百分比] = "增加";
                // For multiplication a factor above 1 is an increase and one at or below 1 a
                // decrease. For example 1.3 gives 提升 and 0.8 gives 降低.
                if(value > 1)
                {
                    nameMap[OperatorStr.乘] = "提升";
                }
                else
                {
                    nameMap[OperatorStr.乘] = "降低";
                }
                
            }
            else if (value < 0)
            {
                nameMap[OperatorStr.乘] = "降低";
                nameMap[OperatorStr.加] = nameMap[OperatorStr.加百分比] = "减少";
            }
            else
            {
                nameMap[OperatorStr.乘] = "降低";
                nameMap[OperatorStr.加] = nameMap[OperatorStr.加百分比] = "减少";
            }
            return nameMap[operatorStr];
        }
        public string GetAttrString()
        {
            string valueStr = "";
            // The float goes through decimal so that ×100 and the "0.#" format do not show binary
            // float noise, e.g. 0.1f turns into 10% and not 10.0000001%. Only the magnitude is
            // kept because the sign is already expressed by the verb.
            Decimal absValue = Math.Abs(Convert.ToDecimal(value));
            if (operatorStr == OperatorStr.乘)
            {
                // A multiplier is shown as its distance from 1. For example 1.25 gives
                // |1.25−1|×100 = 25%, and 0.8 gives 20%, paired with 降低.
                valueStr = (Math.Abs(absValue - Decimal.One) * 100).ToString("0.#") + "%";
            }
            else if (absValue < Decimal.One)
            {
                // An additive magnitude below 1 is read as a fraction, so 0.15 shows as 15%.
                // Exactly 1 falls to the plain branch and shows as "1", not 100%.
                valueStr = (absValue * 100).ToString("0.#") + "%";
            }
            else
            {
                // Whole or large additive values print with at most one decimal, e.g. 12 gives
                // "12" and 12.5 gives "12.5".
                valueStr = absValue.ToString("0.#");
            }
            // Worked result: type 101, 加, 0.15 gives "攻击 增加15%". There is a space only between the
            // name and the verb.
            return GetTypeName() + " " + GetOperateString() + valueStr;
        }

        /// <summary>
        /// Odin editor dropdown for picking type; slashes in a label nest the option in a submenu.
        /// It uses the same codes as GetTypeName but some labels differ, e.g. 203 is 采矿加成 here and
        /// 灵石产量 in the display map, so a new or renamed code has to be updated in both lists.
        /// NonSerialized keeps it out of saved data.
        /// </summary>
        [NonSerialized]
        public IEnumerable TypeTree = new ValueDropdownList<int>()
        {
            { "属性加成/水",1 },
            { "属性加成/火", 2 },
            { "属性加成/土",3 },
            { "属性加成/风",4 },
            { "属性加成/雷",5 },
            { "属性加成/无",6 },
            { "属性抗性/水",51 },
            { "属性抗性/火", 52 },
            { "属性抗性/土",53 },
            { "属性抗性/风",54 },
            { "属性抗性/雷",55 },
            { "属性抗性/无",56 },
            { "战斗属性/攻击",101 },
            { "战斗属性/防御", 102 },
            { "战斗属性/血量",103 },
            { "战斗属性/暴击",104 },
            { "战斗属性/闪避",105 },
            { "战斗属性/命中",106 },
            { "战斗属性/被暴击率（负数）",107 },
            { "人物属性/年龄", 201 },
            { "人物属性/修炼速度",202 },
            { "人物属性/采矿加成",203 },
            { "人物属性/采药加成",204 },
            { "人物属性/炼丹等级",206 },
            { "人物属性/炼器等级",207 },
            { "人物属性/突破率",208 },
            { "人物属性/狩猎加成",209 },
            { "人物属性/炼器效率",210 },
            { "人物属性/炼丹效率",211 },
            { "人物属性/生育资质",212 },
            { "人物属性/气运",213 },
            { "特殊效果/初始冷却", 301 },
            { "特殊效果/治疗效果", 302 },
            { "特殊效果/战斗后回复", 303 },
            { "特殊效果/重生几率", 304 },
            { "特殊效果/释放时间", 305 },
            { "特殊效果/冷却时间", 306 },
            { "特殊效果/无法行动", 307 },
            { "特殊效果/混乱", 308 },
            { "特殊效果/伤害加成", 309 },
            { "特殊效果/吸血", 310 },
            { "特殊效果/反伤", 311 },
            { "特殊效果/反击", 312 },
            { "特殊效果/受到伤害", 313 },
            { "特殊效果/暴击伤害", 314 },
            { "特殊效果/斩杀百分比", 315 },
            { "特殊效果/自爆", 316 },
            { "特殊效果/坚韧", 317 },
            { "特殊效果/诅咒", 318 },
            { "特殊效果/状态反转", 319 },
            { "特殊效果/重置冷却", 320 },
            { "特殊效果/麻痹", 321 },
            { "特殊效果/瞬发", 322 },
            { "特殊效果/技能反击", 323 },
            { "特殊效果/先攻", 324 },
            { "特殊效果/死亡诅咒抵抗", 325 },
            { "特殊效果/持续伤害加成", 326 },
            { "特殊效果/格挡", 327 },
            { "特殊效果/以静制动", 328 },
            { "特殊效果/渴血", 329 },
            { "特殊效果/闪避回复", 330 },
            { "特殊效果/技能附加率", 331 },
            { "特殊效果/技能被附加率", 332 },
            { "特殊效果/五行加护", 333 },
            { "特殊效果/附加血量伤害", 334 },
            { "特殊效果/巨兽杀手", 335 },
            { "特殊效果/破反", 336 },
            { "特殊效果/打断", 337 },
            { "特殊效果/护盾伤害", 338 },
            { "特殊效果/初始护盾", 339 },
            { "特殊效果/护盾加成", 340 },
            { "特殊效果/无视护盾", 341 },
            { "特殊效果/战胜汲灵", 342 },
            { "特殊效果/战胜领悟法术", 343 },
            { "特殊效果/破挡", 344 },
            { "特殊效果/灵根增益", 345 },
            { "特殊效果/灵根惩罚", 346 },
            { "特殊效果/法术封印", 347 },
            { "关系/额外弟子", 401 },
            { "关系/蛊惑", 402 },
        };
    }

    [Serializable]
    public class StateRate
    {
        public RoleState State;
        public float rate;
        public bool isResistance;
        public bool isBack;
    }

    /// <summary>
    /// Same fields as StateRate, except that the state is held as an integer id instead of a
    /// RoleState reference.
    /// </summary>
    [Serializable]
    public class StateRateForSave
    {
        public int StateId;
        public float rate;
        public bool isResistance;
        public bool isBack;
    }

    [Serializable]
    public class AttachSkill
    {
        public RoleSkill skill;
        public float rate;
    }

    /// <summary>
    /// Record of one skill hit between two battle units. It holds hit points, damage, shield damage
    /// and the crit, evade and confusion flags. CollisionType and DamageType start at 无, so a log
    /// that never sets them reads as none.
    /// </summary>
    public class BattleSkillLog
    {
        public BattleUnit OriginUnit;
        public BattleUnit TargetUnit;
        public int EndType;
        public int OriginHp;
        public CollisionType CollisionType = CollisionType.无;
        public int TargetHp;
        public bool IsSelf;
        public bool IsDot;
        public int SkillId;
        public int AttachTime;
        public int ComboTime;
        public string SkillName;
        public SkillTypes DamageType = SkillTypes.无;
        public int DamageValue;
        public int ShieldDamageValue;
        public bool IsCri;
        public bool IsEva;
        public bool IsConfuse;
        public int LingGenUp;
        /// <summary>
        /// Created empty so extra entries can be appended without a null check.
        /// </summary>
        public List<BattleExtLog> ExtLogs = new List<BattleExtLog>();
        public string TestLog;
    }

    public class BattleExtLog
    {
        public static string PlaceHolderTargetName = "%target_name%";
        public static string PlaceHolderOriginName = "%origin_name%";
        public static int StateTypeId = 99999;
        public string Des;
        public int StateId;
        public int Type;
        public int Value;
        /// <summary>
        /// There is no parameterless constructor, so every extra log entry has to supply all four
        /// values.
        /// </summary>
        public BattleExtLog(string des, int stateId, int type, int value)
        {
            Des = des;
            StateId = stateId;
            Type = type;
            Value = value;
        }
    }
}
