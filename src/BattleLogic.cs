/*
 * Resolves one attack between two BattleUnits: damage, evasion, critical hits and two chance
 * checks on attribute 308. It also attaches and ticks status states, triggers follow-up skills and
 * turns BattleSkillLog entries into rich-text lines on a UI Text. Most values start from a unit's
 * base stat, pass through a CommonFuc helper keyed by an integer attribute type, and are compared
 * with a UnityEngine.Random roll. GetDamage and AttachState write into the acting skill's
 * SkillLog, while Absorb, LearnSkill, SetZuzhou and UpdateState append new logs to the caller's
 * list. SetLog later reads those logs and places each extra log by its type id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Battle;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Reached through Singleton&lt;BattleLogic&gt;.Instance. The shown methods only read the lookup
/// fields below and work on the units, skills and log lists passed in, so one instance serves every
/// battle.
/// </summary>
public class BattleLogic : Singleton<BattleLogic>
{
    /// <summary>
    /// Maps each SkillElement to an integer attribute type. GetDamage uses the value as is for the
    /// attacker's bonus and the value plus 50 for the target's divisor, so 火 reads type 2 on the
    /// attacker and type 52 on the target.
    /// </summary>
    private Dictionary<SkillElement, int> elementMap = new Dictionary<SkillElement, int>
    {
        { SkillElement.水, 1 },
        { SkillElement.火, 2 },
        { SkillElement.土, 3 },
        { SkillElement.风, 4 },
        { SkillElement.雷, 5 },
        { SkillElement.无, 6 }
    };

    /// <summary>
    /// Extra-log type ids that SetLog prints ahead of the skill line. During ids follow the result
    /// text on the same line, and After ids follow its newline. Type 0 is in the After list, so the
    /// type-0 logs from Absorb and LearnSkill still print. Type 327 is in no list; it only adds the
    /// block marker.
    /// </summary>
    private readonly List<int> extTextTypeBefore = new List<int> { 308, 323, 324 };
    private readonly List<int> extTextTypeDuring = new List<int> { 310, 311, 320, BattleExtLog.StateTypeId };
    private readonly List<int> extTextTypeAfter = new List<int> { 0, 304, 315, 317, 318, 342 };

    /// <summary>
    /// Splits damageExpression on '*' and uses only the last piece as a multiplier on the
    /// attacker's Atk after attribute 101. With "x*1.5" and an adjusted Atk of 200 the result is
    /// 300; with no '*' the adjusted Atk is returned alone. A parse failure is logged and the
    /// method returns 0, so the skill then has no base damage.
    /// </summary>
    public double DamageExpression(BattleUnit originUnit, BattleSkill curSkill)
    {
        double result = 0;
        try
        {
            var expressArr = curSkill.BaseInfo.damageExpression.Split('*');
            var baseAtk = CommonFuc.SetStateAttrUp(101, originUnit.Atk, originUnit);
            if (expressArr.Length < 2)
            {
                result = baseAtk;
            }
            else
            {
                result = double.Parse(expressArr[expressArr.Length - 1]) * baseAtk;
            }
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }

        return result;
    }

    public bool CanMove(BattleUnit unit)
    {
        // A unit may not move while any of its states carries an attribute of type 307; the first
        // match ends the scan.
        foreach (var state in unit.State)
        foreach (var att in state.Attribute)
            if (att.type == 307)
                return false;

        return true;
    }


    public bool IsEvade(BattleUnit originUnit, BattleUnit targetUnit, BattleSkill curSkill)
    {
        //如果是对自身，则不能闪了
        if (curSkill.BaseInfo.target == SkillTarget.自身) return false;
        // The attacker's Hit (attribute 106, with skill context) minus the target's Eva (attribute
        // 105) becomes a percentage threshold for an integer roll from 1 to 99. With hit 0.95 and
        // eva 0.10 the threshold is 85, so rolls 86–99 evade. A difference of 1.0 or more leaves
        // no roll that evades.
        var originHit = CommonFuc.SetSkillStateAttrUp(106, originUnit.Hit, originUnit, curSkill);
        var targetEva = CommonFuc.SetStateAttrUp(105, targetUnit.Eva, targetUnit);
        return Random.Range(1, 100) > (originHit - targetEva) * 100;
    }

    public bool isCritical(BattleUnit originUnit, BattleUnit targetUnit, BattleSkill curSkill)
    {
        var originCri = CommonFuc.SetSkillStateAttrUp(104, originUnit.Cri, originUnit, curSkill);
        // The target's resistance starts at 0.18 plus its Eva divided by 50 and is capped at 0.4
        // before attribute 107 is applied.
        var targetCri = 0.18f + targetUnit.Eva / 50;
        if (targetCri > 0.4f)
            targetCri = 0.4f;
        targetCri = CommonFuc.SetBaseStateAttrUp(107, targetCri, targetUnit);
        // A hit is critical when a 1–99 roll falls below the attacker's adjusted Cri minus that
        // resistance, as a percentage. For example, 0.5 − 0.3 gives 20, so rolls 1–19 are
        // critical.
        return Random.Range(1, 100) < (originCri - targetCri) * 100;
    }

    public bool IsConfuse(BattleUnit originUnit, BattleUnit targetUnit, BattleSkill curSkill)
    {
        // Succeeds when a float roll in [0, 1] falls below the attacker's attribute 308 (starting
        // from 0) times the target's LvBonus. A zero on either side means it never succeeds.
        var originConFuse = CommonFuc.SetBaseStateAttrUp(308, 0f,
            originUnit);
        var targetConFuse = targetUnit.LvBonus;
        return Random.Range(0f, 1f) < originConFuse * targetConFuse;
    }

    public bool IsBreak(BattleUnit originUnit, BattleUnit targetUnit, BattleSkill curSkill)
    {
        // The same roll on attribute 308 as IsConfuse, but without the target's LvBonus factor.
        var originConFuse = CommonFuc.SetBaseStateAttrUp(308, 0f,
            originUnit);
        return Random.Range(0f, 1f) < originConFuse;
    }

    /// <summary>
    /// Builds integer damage in a fixed order. It starts from DamageExpression and the attacker's
    /// element bonus. Unless the skill targets itself, it then applies the target's element
    /// divisor, the defense formula, ratio tweaks, attributes 313 and 309, and the block roll. Last
    /// come the ±8% spread, crit, combo and element-affinity multipliers and a floor at 0. Order
    /// matters because the defense formula is quadratic in the running value. Along the way it
    /// writes IsCri, LingGenUp and any block extra log into curSkill.SkillLog.
    /// </summary>
    public int GetDamage(BattleUnit originUnit, BattleUnit targetUnit, BattleSkill curSkill, bool isCri)
    {
        // Skills of type 无 deal nothing and leave the skill log untouched.
        if (curSkill.BaseInfo.type == SkillTypes.无) return 0;
        double damageValue = DamageExpression(originUnit, curSkill);

        damageValue = CommonFuc.SetBaseStateAttrUp(elementMap[curSkill.BaseInfo.element], (float)damageValue,
            originUnit);

        if (curSkill.BaseInfo.target != SkillTarget.自身)
        {
            damageValue = damageValue / CommonFuc.SetBaseStateAttrUp(elementMap[curSkill.BaseInfo.element] + 50, 1,
                targetUnit);
            // Defense formula (d² − d) / (2·D + d), where D is Def after attribute 102. For
            // example, d = 300 against D = 100 gives 89700 / 500 = 179.4, while d = 100 gives 9900
            // / 300 = 33. A running value from 0 to 1 yields 0 or less.
            damageValue = (damageValue * damageValue - damageValue) /
                          (CommonFuc.SetStateAttrUp(102, targetUnit.Def, targetUnit) * 2 + damageValue);

            // These ratios use the raw Def, not the attribute-102 value. At most one of these two
            // cuts applies, and above 10× Def the 0.75 cut is taken.
            if (damageValue / targetUnit.Def > 10)
            {
                damageValue = damageValue * 0.75;
            }
            else if (damageValue / targetUnit.Def > 5)
            {
                damageValue = damageValue * 0.8;
            }

            // The two Def/Atk checks stack: a ratio above 3 passes both, for 0.85 × 0.9 = 0.765.
            if (targetUnit.Def / originUnit.Atk > 2)
            {
                damageValue = damageValue * 0.85;
            }

            if (targetUnit.Def / originUnit.Atk > 3)
            {
                damageValue = damageValue * 0.9;
            }

            // Results below the target's raw Def are raised by 20%.
            if (damageValue / targetUnit.Def < 1)
            {
                damageValue = damageValue * 1.2;
            }

            damageValue = CommonFuc.SetBaseStateAttrUp(313, (float)damageValue, targetUnit);
            damageValue = CommonFuc.SetBaseStateAttrUp(309, (float)damageValue, originUnit);

            // Block: the target's attribute 327 minus the attacker's attribute 344, both starting
            // from 0, is the chance to halve damage. A block adds a type-327 extra log, which
            // SetLog shows as a marker after the skill name.
            var gefendRate = Random.Range(0f, 1f);

            if (CommonFuc.SetBaseStateAttrUp(327, 0, targetUnit) -
                CommonFuc.SetBaseStateAttrUp(344, 0, originUnit) > gefendRate)
            {
                damageValue = damageValue * 0.5f;
                curSkill.SkillLog.ExtLogs.Add(new BattleExtLog("", 0, 327, 0));
            }
        }

        // The ±8% spread also applies to self-targeted skills.
        damageValue = damageValue * Random.Range(0.92f, 1.08f);
        if (isCri)
        {
            // The crit multiplier starts from the target's CriBonus, then passes through attribute
            // 314 on the attacker with the skill's context.
            float crit = targetUnit.CriBonus;
            crit = CommonFuc.SetAllAttrUp(314, crit, originUnit, curSkill);
            damageValue = damageValue * crit;
            curSkill.SkillLog.IsCri = true;
        }

        if (curSkill.CurComboTime > 1)
        {
            // Each hit after the first multiplies by comboUp again. On combo hit 3 with comboUp
            // 1.1, damage is scaled by 1.1² = 1.21.
            for (int i = 1; i < curSkill.CurComboTime; i++) damageValue = damageValue * curSkill.BaseInfo.comboUp;
        }

        // If the attacker's Soul holds the skill's element, damage is scaled by 1 + 0.3 /
        // LingGen.Count plus attribute 345. One element gives 1.3 before the bonus and three give
        // 1.1. A lacking element cuts damage to 60%, and 无 skills get neither change.
        if (ContainsLingGen(originUnit, curSkill))
        {
            var lingGenUp = CommonFuc.SetBaseStateAttrUp(345, 0, originUnit);
            damageValue = damageValue * (1d + 0.3 / originUnit.Soul.LingGen.Count + lingGenUp);
            curSkill.SkillLog.LingGenUp = 1;
        }
        else if (curSkill.BaseInfo.element != SkillElement.无)
        {
            damageValue = damageValue * 0.6;
            curSkill.SkillLog.LingGenUp = -1;
        }

        if (damageValue < 0)
        {
            damageValue = 0;
        }

        // The cast truncates toward zero, so 12.9 becomes 12.
        return (int)damageValue;
    }

    private bool ContainsLingGen(BattleUnit originUnit, BattleSkill curSkill)
    {
        return originUnit.Soul.ContainsLingGen(curSkill.BaseInfo.element);
    }

    public void RenderLogs(List<BattleSkillLog> logs, Text textBattleLog)
    {
        // SetLog appends to whatever the Text already holds, so the text is cleared first to
        // rebuild it from the whole list.
        textBattleLog.text = "";
        foreach (var log in logs) SetLog(log, textBattleLog);
    }

    /// <summary>
    /// Appends one log entry to textBattleLog as Unity rich text. The first matching case handles
    /// the entry: battle end (EndType), damage over time (IsDot), skill collision, or skill use
    /// (non-zero SkillId). Logs that match none, such as those from Absorb, LearnSkill and
    /// SetZuzhou, print only their After-type extra logs.
    /// </summary>
    public void SetLog(BattleSkillLog log, Text textBattleLog)
    {
        var battleLog = textBattleLog.text;
        string originUnitName = "";
        string targetUnitName = "";

        if (log.OriginUnit != null)
        {
            // The origin color tells pets from main units on each side; the target color only
            // tells the teams apart.
            var originUnitTeamColor = log.OriginUnit.Team == BattleSystem.TeamPlayer
                ? log.OriginUnit.IsPet ? "#90d7ec" : "blue"
                : log.OriginUnit.IsPet
                    ? "#f15a22"
                    : "red";
            originUnitName = "<color=" + originUnitTeamColor + ">【" + log.OriginUnit.BattleName + "】</color>";
        }

        if (log.TargetUnit != null)
        {
            var targetUnitTeamColor = log.TargetUnit.Team == BattleSystem.TeamPlayer
                ? "blue"
                : "red";
            targetUnitName = "<color=" + targetUnitTeamColor + ">【" + log.TargetUnit.BattleName + "】</color>";
        }

        // EndType 1, 2 and 4 each write a closing line. Any other non-zero value adds nothing but
        // still ends processing here.
        if (log.EndType != 0)
        {
            switch (log.EndType)
            {
                case 1:
                    battleLog += "<size=55>双方都无法再战\n</size>";
                    break;
                case 2:
                    battleLog += "<size=55>" + originUnitName + "<size=40>战胜</size>了" + targetUnitName +
                                 "</size>\n";
                    break;
                case 4:
                    battleLog += "<size=55>双方大战了1500回合，仍未分胜负\n</size>";
                    break;
            }

            textBattleLog.text = battleLog;
            return;
        }

        // DoT entries carry their whole sentence in extra logs. Only the target placeholder is
        // replaced, since UpdateState sets only TargetUnit on them.
        if (log.IsDot)
        {
            foreach (var extLog in log.ExtLogs) battleLog += extLog.Des;
            battleLog = battleLog.Replace(BattleExtLog.PlaceHolderTargetName, targetUnitName);
            textBattleLog.text = battleLog;
            return;
        }

        // Collision text is written straight to textBattleLog.text rather than to the local
        // string. The method then returns before placeholder replacement and the length cap.
        if (log.CollisionType != CollisionType.无)
        {
            textBattleLog.text += "技能碰撞,";
            switch (log.CollisionType)
            {
                case CollisionType.压制:
                    var c = log.OriginUnit.Team == BattleSystem.TeamPlayer ? "blue" : "red";
                    var unit = "<color=" + c + ">【" + log.OriginUnit.BattleName + "】</color>";
                    textBattleLog.text += unit + "压制了对方" + "\n";
                    break;
                case CollisionType.抵消:
                    textBattleLog.text += "伤害相互抵消了" + "\n";
                    break;
                case CollisionType.爆炸:
                    textBattleLog.text += "产生了大爆炸，双方受到了" + log.DamageValue + "伤害" + "\n";
                    break;
            }

            return;
        }

        //非dot伤害
        else if (log.SkillId != 0)
        {
            var roleSkill = GlobalData.Instance.PreloadSkill[log.SkillId];

            var originHpTxt = "<color=green>[hp:" + log.OriginHp + "]</color>";

            var skillDamageTxt = "使用了";
            var hitCriTxt = "";
            var extTxt = "";

            if (log.AttachTime > 0)
            {
                skillDamageTxt = "<color=yellow>附加(" + log.AttachTime + ")</color>使用了";
            }

            // One pass over the extra logs. Types 321 and 347 replace the verb with their own
            // description and 322 with an instant-cast label; the last match wins. Type 327 sets
            // the block marker, and Before types are printed ahead of this line.
            foreach (var extLog in log.ExtLogs)
            {
                if (extLog.Type == 322) skillDamageTxt = "<color=yellow>瞬发</color>使用了";
                if (extLog.Type == 321)
                {
                    skillDamageTxt = extLog.Des;
                }

                if (extLog.Type == 347)
                {
                    skillDamageTxt = extLog.Des;
                }

                if (extLog.Type == 327) extTxt = "<color=red>(被格挡)</color>";
                if (extTextTypeBefore.Contains(extLog.Type))
                    battleLog += extLog.Des;
            }

            // An evaded skill shows only the evade text. Otherwise the text depends on the case. A
            // shield-type skill reports the shield gained. A negative value is a heal, printed as
            // a positive amount. Ordinary damage is left out when IsSelf but still shows any
            // shield-absorbed part. Critical hits print at size 30.
            if (log.IsEva)
            {
                hitCriTxt = "，被对方<color=blue>闪避</color>了";
            }
            else
            {
                string extInfo = "";
                if (log.ShieldDamageValue != 0) extInfo = ",被灵气护盾抵挡了" + "<color=blue>" + log.ShieldDamageValue + "</color>伤害";
                if (log.IsCri)
                {
                    if (log.DamageType == SkillTypes.护盾)
                    {
                        hitCriTxt = "，增加<color=green><size=30>" + log.DamageValue + "</size></color>灵气护盾";
                    }
                    else if (log.DamageValue < 0)
                    {
                        hitCriTxt = "，恢复了<color=green><size=30>" + -log.DamageValue +
                                       "</size></color>生命";
                    }
                    else
                    {
                        hitCriTxt = extInfo;
                        if (!log.IsSelf)
                            hitCriTxt += "，造成了<color=red><size=30>" + log.DamageValue +
                                            "</size></color>" + "<color=red>暴击</color>伤害";
                    }
                }
                else
                {
                    if (log.DamageType == SkillTypes.护盾)
                    {
                        hitCriTxt = "，增加<color=green><size=30>" + log.DamageValue + "</size></color>灵气护盾";
                    }
                    else if (log.DamageValue < 0)
                    {
                        hitCriTxt = "，恢复了<color=green>" + -log.DamageValue + "</color>生命";
                    }
                    else
                    {
                        hitCriTxt = extInfo;
                        if (!log.IsSelf)
                            hitCriTxt += "，造成了<color=red>" + log.DamageValue + "</color>伤害";
                    }
                }
            }

            var comboTxt = "";
            if (log.ComboTime > 1) comboTxt = "(" + log.ComboTime + ")";
            // Line layout: origin name, origin HP, verb, rendered skill name, combo count, block
            // marker and result text. During extra logs, TestLog and a newline follow.
            battleLog += originUnitName + originHpTxt + skillDamageTxt +
                         GlobalData.Instance.RenderString(roleSkill.skillName, roleSkill.itemRarity) +
                         comboTxt + extTxt + hitCriTxt;
            foreach (var extLog in log.ExtLogs)
                if (extTextTypeDuring.Contains(extLog.Type))
                    battleLog += extLog.Des;
            battleLog += log.TestLog;
            battleLog += "\n";
        }

        foreach (var extLog in log.ExtLogs)
            if (extTextTypeAfter.Contains(extLog.Type))
                battleLog += extLog.Des;

        // Placeholders are replaced after all the pieces are joined, so extra-log text built
        // elsewhere gets colored names here. A log with no unit on a side replaces that
        // placeholder with an empty string.
        battleLog = battleLog.Replace(BattleExtLog.PlaceHolderTargetName, targetUnitName);
        battleLog = battleLog.Replace(BattleExtLog.PlaceHolderOriginName, originUnitName);
        // Past 50,000 characters the whole text is cleared, including this entry, and later
        // entries start from empty text.
        if (battleLog.Length > 50000)
            battleLog = "";
        textBattleLog.text = battleLog;
    }

    public void Absorb(BattleUnit originUnit, BattleUnit targetUnit, List<BattleSkillLog> skillLogs)
    {
        //灵气吸收
        float ex = CommonFuc.SetBaseAttrUp(342, 0f, originUnit.Soul);
        // Attribute 342 on the attacker's Soul is the share of the target's Lingqi added to the
        // attacker. For example, 0.1 of 250 adds 25. The log uses type 0 so SetLog prints it after
        // any skill line.
        if (ex > 0)
        {
            var value = (int)(targetUnit.Soul.Lingqi * ex);
            originUnit.Soul.Lingqi += value;
            var extLog = new BattleSkillLog
            {
                TargetUnit = targetUnit,
                OriginUnit = originUnit,
            };
            extLog.ExtLogs.Add(new BattleExtLog(BattleExtLog.PlaceHolderOriginName + "汲取了" + value + "灵气", 0, 0,
                0));
            skillLogs.Add(extLog);
        }
    }

    public void LearnSkill(BattleUnit originUnit, BattleUnit targetUnit, List<BattleSkillLog> skillLogs)
    {
        //learn skill
        //学习技能
        float ex = CommonFuc.SetBaseAttrUp(343, 0f, originUnit.Soul);
        if (ex > 0)
        {
            if (originUnit.Soul.SkillIds.Count < Role.MaxSkillCount)
            {
                if (Random.Range(0, 100) < 4)
                {
                    if (targetUnit.Soul.SkillIds.Count > 0)
                    {
                        List<RoleSkill> rSkills = new List<RoleSkill>();
                        foreach (var id in targetUnit.Soul.SkillIds)
                        {
                            var roleSkill = GlobalData.Instance.PreloadSkill[id];
                            if (roleSkill.itemRarity <= ex)
                            {
                                rSkills.Add(roleSkill);
                            }
                        }

                        if (rSkills.Count > 0)
                        {
                            var v = rSkills[Random.Range(0, rSkills.Count)];

                            if (!originUnit.Soul.SkillIds.Contains(v.index))
                            {
                                originUnit.Soul.SkillIds.Add(v.index);
                                var extLog = new BattleSkillLog
                                {
                                    TargetUnit = targetUnit,
                                    OriginUnit = originUnit,
                                };
                                extLog.ExtLogs.Add(new BattleExtLog(
                                    BattleExtLog.PlaceHolderOriginName + "学会了【" +
                                    GlobalData.Instance.RenderString(v.skillName, v.itemRarity) + "】", 0, 0, 0));
                                skillLogs.Add(extLog);
                            }
                        }
                    }
                }
            }
        }
    }

    public void SetZuzhou(BattleUnit originUnit, BattleUnit targetUnit, List<BattleSkillLog> skillLogs)
    {
        //诅咒
        float curseRate = CommonFuc.SetBaseAttrUp(318, 0f, originUnit.Soul) *
                    (1 - CommonFuc.SetBaseAttrUp(325, 0f, targetUnit.Soul));
        if (curseRate > 0f)
        {
            var value = (int)(targetUnit.MaxHp * curseRate);
            if (value > targetUnit.CurrentHp) value = targetUnit.CurrentHp;
            if (value > originUnit.Atk * 10) value = originUnit.Atk * 10;
            targetUnit.CurrentHp -= value;
            var extLog = new BattleSkillLog
            {
                TargetUnit = targetUnit,
                OriginUnit = originUnit,
            };
            extLog.ExtLogs.Add(new BattleExtLog(BattleExtLog.PlaceHolderTargetName + "受到了" + "<color=red>" +
                                                value + "</color>" + "<color=#8552a1>诅咒</color>伤害" + "\n", 0,
                318, value));
            skillLogs.Add(extLog);
        }
    }


    /// <summary>
    /// Returns a new map holding every state in originRate, with targetRate's value added for
    /// states both maps share. States only in targetRate are dropped, and the values are added, not
    /// subtracted.
    /// </summary>
    private Dictionary<RoleState, float> getSubStateRate(Dictionary<RoleState, float> originRate,
        Dictionary<RoleState, float> targetRate)
    {
        Dictionary<RoleState, float> result = new Dictionary<RoleState, float>();

        if (originRate == null)
        {
            Debug.Log(123);
        }

        foreach (var originRateItem in originRate)
        {
            if (targetRate.ContainsKey(originRateItem.Key))
            {
                result[originRateItem.Key] = originRateItem.Value + targetRate[originRateItem.Key];
            }
            else
            {
                result[originRateItem.Key] = originRateItem.Value;
            }
        }

        return result;
    }

    /// <summary>
    /// Adds the skill's non-resistance state rates into stateRates in place and returns the same
    /// map; passive skills add nothing.
    /// </summary>
    private Dictionary<RoleState, float> getSkillStatesRate(BattleSkill skill, Dictionary<RoleState, float> stateRates)
    {
        if (skill.BaseInfo.type != SkillTypes.被动)
            foreach (var so in skill.BaseInfo.stateRate)
            {
                if (!so.isResistance)
                {
                    if (stateRates.ContainsKey(so.State))
                    {
                        stateRates[so.State] += so.rate;
                    }
                    else
                    {
                        stateRates[so.State] = so.rate;
                    }
                }
            }

        return stateRates;
    }

    /// <summary>
    /// For a non-self skill, two sets of states are built. The attacker's AttackStateRate with the
    /// target's ResistanceStateRate gives states for the target. The target's BackStateRate with
    /// the attacker's ResistanceStateRate gives counter states for the attacker. The skill's own
    /// state rates are always added to the first set. Each state rolls on its own, and each success
    /// writes a StateTypeId extra log into the skill's log.
    /// </summary>
    public void AttachState(BattleSkill skill, BattleUnit origin, BattleUnit target)
    {
        Dictionary<RoleState, float> selfStatesRate = new Dictionary<RoleState, float>();
        Dictionary<RoleState, float> enemyStatesRate = new Dictionary<RoleState, float>();
        if (skill.BaseInfo.target != SkillTarget.自身)
        {
            if (origin.AttackStateRate == null || target.BackStateRate == null)
            {
                Debug.Log(123);
            }
            selfStatesRate = getSubStateRate(origin.AttackStateRate, target.ResistanceStateRate);
            enemyStatesRate = getSubStateRate(target.BackStateRate, origin.ResistanceStateRate);
        }

        selfStatesRate = getSkillStatesRate(skill, selfStatesRate);
        foreach (var selfStateRateRow in selfStatesRate)
        {
            if (Random.Range(0f, 1) < selfStateRateRow.Value)
            {
                selfStateRateRow.Key.CurDuration = selfStateRateRow.Key.duration;
                // State reversal: when the skill isn't on oneself and a roll falls below the
                // target's attribute 319, the state lands on the attacker instead.
                if (origin != target && Random.Range(0, 1.0f) < CommonFuc.SetBaseStateAttrUp(319, 0, target))
                {
                    AddState(origin, origin, selfStateRateRow.Key);
                    skill.SkillLog.ExtLogs.Add(new BattleExtLog(",受到<color=#c77eb5>状态反转</color>:被附加了<color=red>" +
                                                                selfStateRateRow.Key.stateName + "</color>",
                        selfStateRateRow.Key.index, BattleExtLog.StateTypeId, 0));
                }
                else
                {
                    AddState(target, origin, selfStateRateRow.Key);
                    skill.SkillLog.ExtLogs.Add(new BattleExtLog("," + selfStateRateRow.Key.battleLog,
                        selfStateRateRow.Key.index, BattleExtLog.StateTypeId, 0));
                }
            }
        }

        foreach (var enemyStateRateRow in enemyStatesRate)
        {
            if (Random.Range(0f, 1) < enemyStateRateRow.Value)
            {
                enemyStateRateRow.Key.CurDuration = enemyStateRateRow.Key.duration;
                AddState(origin, target, enemyStateRateRow.Key);
                skill.SkillLog.ExtLogs.Add(new BattleExtLog(",被<color=red>对方</color>附加了<color=red>" +
                                                            enemyStateRateRow.Key.stateName + "</color>",
                    enemyStateRateRow.Key.index, BattleExtLog.StateTypeId, 0));
            }
        }
    }

    /// <summary>
    /// Any type-337 attribute pauses the target for 1, whether or not the state is new. A state
    /// with the same index already on the target has its duration reset to full, and the incoming
    /// object is not added. Otherwise a damaging state fixes its per-tick damage from the origin's
    /// current Atk; for example, Atk 200 and damageRate 0.1 give 20.
    /// </summary>
    public void AddState(BattleUnit target, BattleUnit origin, RoleState state)
    {
        foreach (var att in state.Attribute)
            if (att.type == 337)
            {
                target.Pause(1);
            }

        bool isSameState = false;
        foreach (RoleState row in target.State)
        {
            if (row.index == state.index)
            {
                //重复状态的处理
                row.CurDuration = state.duration;
                isSameState = true;
            }
        }

        if (!isSameState)
        {
            if (state.isDamage)
            {
                state.DamagePerTime = (int)(origin.Atk * state.damageRate);
            }

            target.State.Add(state);
        }
    }

    public void UpdateState(BattleUnit unit, int spendTime, List<BattleSkillLog> skillLogs)
    {
        for (int i = 0; i < unit.State.Count; i++)
        {
            var naturalState = unit.State[i];
            if (naturalState.isDamage)
            {
                // Damage counts each elapsed time unit, capped at the remaining duration. With 3
                // left, spendTime 5 and 20 per unit, it deals 60. Positive totals pass attribute
                // 326 and negative ones (healing) pass attribute 302, each logged as a DoT entry
                // before TakeDamage.
                int dotValue = ((naturalState.CurDuration < spendTime
                                    ? naturalState.CurDuration
                                    : spendTime)
                                * naturalState.DamagePerTime);
                if (dotValue > 0)
                {
                    dotValue = (int)CommonFuc.SetBaseStateAttrUp(326, dotValue, unit);
                    var extLog = new BattleSkillLog
                    {
                        IsDot = true,
                        TargetUnit = unit,
                    };
                    extLog.ExtLogs.Add(new BattleExtLog(BattleExtLog.PlaceHolderTargetName + naturalState.dotLog +
                                                        ",受到" +
                                                        "<color=red>" + dotValue + "</color>" + "伤害\n",
                        naturalState.index, BattleExtLog.StateTypeId, dotValue));
                    skillLogs.Add(extLog);
                }
                else if (dotValue < 0)
                {
                    dotValue = (int)CommonFuc.SetBaseStateAttrUp(302, dotValue, unit);
                    var extLog = new BattleSkillLog
                    {
                        IsDot = true,
                        TargetUnit = unit,
                    };
                    extLog.ExtLogs.Add(new BattleExtLog(BattleExtLog.PlaceHolderTargetName + naturalState.dotLog +
                                                        ",回复" +
                                                        "<color=green>" + -dotValue + "</color>" + "生命\n",
                        naturalState.index, BattleExtLog.StateTypeId, dotValue));
                    skillLogs.Add(extLog);
                }

                unit.TakeDamage(dotValue);
            }

            unit.State[i].CurDuration -= spendTime;
            // A state is removed only once its duration drops below 0, so one at exactly 0 lasts
            // one more update. The i-- keeps the index on the next element after removal.
            if (unit.State[i].CurDuration < 0)
            {
                unit.State.Remove(unit.State[i]);
                i--;
            }
        }
    }

    /// <summary>
    /// Looks for one follow-up skill in a fixed order: the current skill's attachSkills, then
    /// passive skills, features, weapon, armor and FaBao; the first successful roll wins. Each
    /// chance is the entry's rate plus attributes 331 (unit) and 332 (target), minus 0.2 per
    /// attachTime for the current skill's list and 0.1 elsewhere. At attachTime 2 a rate of 0.5
    /// gives 0.1 and 0.3. Returns null when nothing triggers.
    /// </summary>
    public BattleSkill GetAttachSkill(BattleUnit unit, BattleUnit target, int attachTime, BattleSkill curSkill)
    {
        BattleSkill result = null;
        float extRate = CommonFuc.SetBaseStateAttrUp(331, 0, unit) +
                        CommonFuc.SetBaseStateAttrUp(332, 0, target);
        foreach (var v in curSkill.BaseInfo.attachSkills)
            if (Random.Range(0f, 1) < v.rate + extRate - attachTime * 0.2)
            {
                return new BattleSkill(v.skill, unit.Soul);
            }

        foreach (var v in unit.BattleSkills)
            if (v.BaseInfo.type == SkillTypes.被动)
                foreach (var vv in v.BaseInfo.attachSkills)
                    if (Random.Range(0f, 1) < vv.rate + extRate - attachTime * 0.1)
                    {
                        return new BattleSkill(vv.skill, unit.Soul);
                    }

        foreach (var fid in unit.Soul.FeatureIds)
        foreach (var fAtt in GlobalData.Instance.PreloadFeature[fid].attachSkills)
            if (Random.Range(0f, 1) < fAtt.rate + extRate - attachTime * 0.1)
            {
                return new BattleSkill(fAtt.skill, unit.Soul);
            }

        result = GetEquipAttachSkill(unit.Soul.Weapon, extRate, attachTime, unit.Soul);
        if (result != null)
            return result;
        result = GetEquipAttachSkill(unit.Soul.Armor, extRate, attachTime, unit.Soul);
        if (result != null)
            return result;
        result = GetEquipAttachSkill(unit.Soul.FaBao, extRate, attachTime, unit.Soul);
        return result;
    }

    /// <summary>
    /// A null equip gives no skill. The role is passed to the BattleSkill constructor, which
    /// adjusts cooldown and timing through it.
    /// </summary>
    private BattleSkill GetEquipAttachSkill(Equip equip, float extRate, int attachTime, Role role)
    {
        if (equip != null)
            foreach (var v in equip.AttachSkills)
                if (Random.Range(0f, 1) < v.rate + extRate - attachTime * 0.1)
                    return new BattleSkill(v.skill, role);

        return null;
    }
}
