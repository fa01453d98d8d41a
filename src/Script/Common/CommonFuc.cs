/*
 * Computes one combat attribute by folding modifiers into a starting value. SetBaseAttrUp walks a
 * Role's equipment, pet, GongFa, XueMai, features and passive skills. SetStateAttrUp applies a
 * BattleUnit's states, and SetSkillAttrUp applies a BattleSkill's current attributes. The combined
 * wrappers chain these in a fixed order. Each modifier matches on an integer type code and either
 * adds its value or multiplies by it, so the order of sources changes the result. Missing feature
 * or skill ids are reported through GlobalUI's error display and skipped. The file also holds
 * helpers for time text, deep copies and state-rate text, plus data holders for battle results.
 */
using Script.Battle;
using Script.Global;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using Script.Scene;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Script.Common { 
    public class CommonFuc
    {
        /// <summary>
        /// Applies modifiers in this order: Weapon, Armor, FaBao, pet ext features, GongFa, XueMai,
        /// features, then passive skills. The order matters because additions and multiplications
        /// interleave. Starting from 10, adding 5 and then doubling gives 30, while doubling and
        /// then adding 5 gives 25.
        /// </summary>
        public static float SetBaseAttrUp(int type, float value, Role role)
        {
            // A null equipment slot leaves the value unchanged.
            value = EquipUp(type, value, role.Weapon);
            value = EquipUp(type, value, role.Armor);
            value = EquipUp(type, value, role.FaBao);

            // With no pet, pet ext features contribute nothing.
            if (role.Pet != null)
            {
                foreach (var extFeature in role.Pet.ExtFeatures)
                {
                    foreach (var attr in extFeature.Attribute)
                    {
                        if (attr.type == type)
                        {
                            // Only the 加 case adds and only the 乘 case multiplies. Any other
                            // operator leaves the value as it is, here and in every matching
                            // switch below.
                            switch (attr.operatorStr)
                            {
                                case OperatorStr.加:
                                    value += attr.value;
                                    break;
                                case OperatorStr.乘:
                                    value *= attr.value;
                                    break;
                            }
                        }
                    }
                }
            }

            // An id of 0 skips this source. A nonzero id missing from PreloadFeature shows an
            // error with the id and adds nothing, and the remaining sources are still applied.
            if (role.GongFaId != 0)
            {
                if (!GlobalData.Instance.PreloadFeature.ContainsKey(role.GongFaId))
                {
                    GlobalUI.Instance.ShowError("功法异常：" + Convert.ToString(role.GongFaId));
                }
                else
                {
                    foreach (var attr in GlobalData.Instance.PreloadFeature[role.GongFaId].Attribute)
                    {
                        if (attr.type == type)
                        {
                            switch (attr.operatorStr)
                            {
                                case OperatorStr.加:
                                    value += attr.value;
                                    break;
                                case OperatorStr.乘:
                                    value *= attr.value;
                                    break;
                            }
                        }
                    }
                }
            }

            // The XueMai id is looked up in the same PreloadFeature table as GongFa and the
            // feature ids.
            if (role.XueMaiId != 0)
            {
                if (!GlobalData.Instance.PreloadFeature.ContainsKey(role.XueMaiId))
                {
                    GlobalUI.Instance.ShowError("血脉异常：" + Convert.ToString(role.XueMaiId));
                }
                else
                {
                    foreach (var attr in GlobalData.Instance.PreloadFeature[role.XueMaiId].Attribute)
                    {
                        if (attr.type == type)
                        {
                            switch (attr.operatorStr)
                            {
                                case OperatorStr.加:
                                    value += attr.value;
                                    break;
                                case OperatorStr.乘:
                                    value *= attr.value;
                                    break;
                            }
                        }
                    }
                }
            }

            var ids = role.FeatureIds;
            if (ids.Count > 0)
            {
                foreach (var fid in ids)
                {
                    // Each missing feature id raises its own error, and the loop goes on with the
                    // next id.
                    if (!GlobalData.Instance.PreloadFeature.ContainsKey(fid))
                    {
                        GlobalUI.Instance.ShowError("特性异常：" + Convert.ToString(fid));
                        continue;
                    }
                    var feature = GlobalData.Instance.PreloadFeature[fid];
                    foreach (var attr in feature.Attribute)
                    {
                        if (attr.type == type)
                        {
                            switch (attr.operatorStr)
                            {
                                case OperatorStr.加:
                                    value += attr.value;
                                    break;
                                case OperatorStr.乘:
                                    value *= attr.value;
                                    break;
                            }
                        }
                    }
                }
            }

            if (role.SkillIds.Count > 0)
            {
                foreach (var skid in role.SkillIds)
                {

                    // Skill ids come from PreloadSkill. A missing one shows an error and is
                    // skipped.
                    if (!GlobalData.Instance.PreloadSkill.ContainsKey(skid))
                    {
                        GlobalUI.Instance.ShowError("特性异常：" + Convert.ToString(skid));
                        continue;
                    }
                    var skill = GlobalData.Instance.PreloadSkill[skid];

                    // Only skills of the passive type change base attributes here. Every other
                    // skill type is skipped.
                    if (skill.type != SkillTypes.被动)
                    {
                        continue;
                    }
                    float eleRate = 1f;
                    // eleRate drops to 0.6 when ContainsLingGen says the role lacks the skill's
                    // element, unless the element is SkillElement.無, in which case it stays 1.
                    if (!role.ContainsLingGen(skill.element) && skill.element!=SkillElement.无)
                    {
                        eleRate = 0.6f;
                    }

                    foreach (var attr in skill.attribute)
                    {
                        if (attr.type == type)
                        {
                            float tmpValue = attr.value;
                            switch (attr.operatorStr)
                            {
                                case OperatorStr.加:
                                    // With eleRate 0.6, a bonus shrinks and a penalty grows: +10
                                    // becomes +6 and -10 becomes about -16.7. A value of exactly 0
                                    // stays 0.
                                    if (attr.value > 0)
                                    {
                                        tmpValue *= eleRate;
                                    }
                                    else
                                    {
                                        tmpValue /= eleRate;
                                    }
                                    value += tmpValue;
                                    break;
                                case OperatorStr.乘:
                                    // The factor's distance from 1 is scaled. With eleRate 0.6,
                                    // ×1.5 becomes ×1.3 and ×0.8 becomes about ×0.667. A factor of
                                    // exactly 1 stays 1.
                                    if (attr.value > 1)
                                    {
                                        tmpValue = 1 + (tmpValue - 1) * eleRate;
                                    }
                                    else
                                    {
                                        tmpValue = 1 + (tmpValue - 1) / eleRate;
                                    }
                                    value *= tmpValue;
                                    break;
                            }
                        }
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Applies the matching attributes of every state in unit.State, in list order. An empty
        /// list returns the value unchanged.
        /// </summary>
        public static float SetStateAttrUp(int type, float value, BattleUnit unit)
        {
            if (unit.State.Count > 0)
            {
                var states = unit.State;
                foreach (var state in states)
                {
                    foreach (var attr in state.Attribute)
                    {
                        if (attr.type == type)
                        {
                            switch (attr.operatorStr)
                            {
                                case OperatorStr.加:
                                    value += attr.value;
                                    break;
                                case OperatorStr.乘:
                                    // A multiplier on a zero value first treats the value as 1. So
                                    // 0 with ×1.5 yields 1.5 rather than 0. Additions get no such
                                    // rule.
                                    if (value == 0)
                                    {
                                        value = 1;
                                    }
                                    value *= attr.value;
                                    break;
                            }
                        }
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Applies the skill's CurAttribute entries with no element scaling and no zero rule. A
        /// multiplier on 0 therefore stays 0.
        /// </summary>
        public static float SetSkillAttrUp(int type, float value, BattleSkill skill)
        {
            foreach (var attr in skill.CurAttribute)
            {
                if (attr.type == type)
                {
                    switch (attr.operatorStr)
                    {
                        case OperatorStr.加:
                            value += attr.value;
                            break;
                        case OperatorStr.乘:
                            value *= attr.value;
                            break;
                    }
                }
            }
            return value;
        }

        public static float SetBaseStateAttrUp(int type, float value, BattleUnit unit)
        {
            // Base modifiers come from unit.Soul, then states are applied. Skill attributes are
            // not included.
            value = SetBaseAttrUp(type, value, unit.Soul);
            value = SetStateAttrUp(type, value, unit);
            return value;
        }

        public static float SetSkillStateAttrUp(int type, float value, BattleUnit unit, BattleSkill skill)
        {
            // States come first, then the skill. The role's equipment, features and passive skills
            // are left out.
            value = SetStateAttrUp(type, value, unit);
            value = SetSkillAttrUp(type, value, skill);
            return value;
        }

        public static float SetAllAttrUp(int type, float value, BattleUnit unit, BattleSkill skill)
        {
            // Runs the full chain in this order: base from unit.Soul, then states, then skill
            // attributes.
            value = SetBaseAttrUp(type, value, unit.Soul);
            value = SetStateAttrUp(type, value, unit);
            value = SetSkillAttrUp(type, value, skill);
            return value;
        }

        /// <summary>
        /// Splits a month count into whole years and remaining months. 27 gives year 2 and month 3.
        /// 24 prints only the year part, because a zero month count drops the month text. 5 still
        /// prints a year of 0.
        /// </summary>
        public static string GetTime(int time)
        {
            int year = time / 12;
            int month = time - year * 12;
            return year.ToString() + "年" + (month!=0?(month.ToString() + "个月"):"");
        }

        /// <summary>
        /// A null equip returns the value unchanged. Otherwise it applies Attribute, then
        /// LvAttribute, then ExtAttribute, each with add or multiply.
        /// </summary>
        private static float EquipUp(int type, float value, Equip equip)
        {
            if (equip != null)
            {
                foreach (var attr in equip.Attribute)
                {
                    if (attr.type == type)
                    {
                        switch (attr.operatorStr)
                        {
                            case OperatorStr.加:
                                value += attr.value;
                                break;
                            case OperatorStr.乘:
                                value *= attr.value;
                                break;
                        }
                    }
                }
                foreach (var attr in equip.LvAttribute)
                {
                    if (attr.type == type)
                    {
                        switch (attr.operatorStr)
                        {
                            case OperatorStr.加:
                                value += attr.value;
                                break;
                            case OperatorStr.乘:
                                value *= attr.value;
                                break;
                        }
                    }
                }
                foreach (var attr in equip.ExtAttribute)
                {
                    if (attr.type == type)
                    {
                        switch (attr.operatorStr)
                        {
                            case OperatorStr.加:
                                value += attr.value;
                                break;
                            case OperatorStr.乘:
                                value *= attr.value;
                                break;
                        }
                    }
                }
            }
            return value;
        }

        public static T DeepCopy<T>(T obj)
        {
            // The check is on the static type T and runs before the null check. So a null of a
            // non-serializable T still throws.
            if (!typeof(T).IsSerializable)
            {
                throw new ArgumentException("The type must be serializable.", "obj");
            }

            if (object.ReferenceEquals(obj, null))
            {
                return default(T);
            }

            // The copy is a BinaryFormatter round trip through memory. Every object reachable from
            // obj must be serializable, or Serialize throws.
            System.Runtime.Serialization.IFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            System.IO.Stream stream = new System.IO.MemoryStream();
            using (stream)
            {
                formatter.Serialize(stream, obj);
                // The stream must be rewound to its start before Deserialize. Otherwise reading
                // would begin at the end of the written data.
                stream.Seek(0, System.IO.SeekOrigin.Begin);
                return (T)formatter.Deserialize(stream);
            }
        }

        /// <summary>
        /// Builds one text line per StateRate, each ending in a newline. An empty list gives an
        /// empty string. isBack takes precedence over isResistance. Rates are fractions shown as
        /// percents, so 0.25 prints as 25.
        /// </summary>
        public static string GetStateAttrStr(List<StateRate> stateRate)
        {
            string skillStatusRateStr = "";
            foreach (var status in stateRate)
            {
                if (status.isBack)
                {
                    skillStatusRateStr += "被攻击时" + (status.rate * 100).ToString() + "%几率给对方附加【" + status.State.stateName + "】状态\n";
                }
                else if (status.isResistance)
                {
                    // The resistance rate is negated for display, so a rate of -0.2 prints as 20.
                    skillStatusRateStr += "被附加【" + status.State.stateName + "】状态几率降低" + (-status.rate * 100).ToString() + "%\n";
                }
                else
                {
                    skillStatusRateStr += (status.rate * 100).ToString() + "%几率附加【" + status.State.stateName + "】状态\n";
                }

            }
            return skillStatusRateStr;
        }
    }
    public class FightExt
    {
        public int WinTimes;
        public bool NeedRender;
        /// <summary>
        /// NeedRender defaults to true when the caller passes only winTimes.
        /// </summary>
        public FightExt(int winTimes, bool needRender=true)
        {
            WinTimes = winTimes;
            NeedRender = needRender;
        }
    }

    public class HistoryTypeLogs
    {
        /// <summary>
        /// Type is a plain int, and these two static values (1 and 2) are the codes declared next
        /// to it.
        /// </summary>
        public static int TypeSingle = 1;
        public static int TypeMuti = 2;
        public int Type;
        public List<BattleHistoryLog> Logs;
        public HistoryTypeLogs(int type, List<BattleHistoryLog> logs)
        {
            Type = type;
            Logs = logs;
        }
    }

    public class BattleHistoryLog
    {
        public BattleUnit Player;
        public BattleUnit Enemy;
        public List<BattleSkillLog> SkillLogs;
        public float PlayerHpPer;
        public string PlayerHpStr;
        public float EnemyHpPer;
        public string EnemyHpStr;
        public int PlayerAfterStatus;
        public int EnemyAfterStatus;
        public int WinTimes;
        /// <summary>
        /// HP ratio and "current/max" text are captured once, here in the constructor, so later HP
        /// changes do not update them. The division is in float, so a MaxHp of 0 gives infinity or
        /// NaN instead of throwing.
        /// </summary>
        public BattleHistoryLog(BattleUnit player, BattleUnit enemy, List<BattleSkillLog> log, int playerAfterStatus, int enemyAfterStatus, int winTimes)
        {
            this.Player = player;
            this.Enemy = enemy;
            this.SkillLogs = log;
            this.PlayerHpPer = (float)player.CurrentHp / player.MaxHp;
            this.PlayerHpStr = player.CurrentHp + "/" + player.MaxHp;
            this.EnemyHpPer = (float)enemy.CurrentHp / enemy.MaxHp;
            this.EnemyHpStr = enemy.CurrentHp + "/" + enemy.MaxHp;
            this.PlayerAfterStatus = playerAfterStatus;
            this.EnemyAfterStatus = enemyAfterStatus;
            this.WinTimes = winTimes;
        }
    }

    public class BattleAction
    {
        public BattleUnit ActionUnit;
        public BattleSkill ActionSkill;
        /// <summary>
        /// Pairs the unit that acts with the skill it uses.
        /// </summary>
        public BattleAction(BattleUnit actionUnit, BattleSkill actionSkill)
        {
            this.ActionUnit = actionUnit;
            this.ActionSkill = actionSkill;
        }
    }

    public class AttrUp
    {
        public int Id;
        public float Value;
    }
}
