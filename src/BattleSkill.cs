/*
 * Wraps a RoleSkill for battle with its own cooldown, release time, combo count and current log.
 * The role-based constructor runs cooldown, release time and combo interval through attribute 306
 * or 305 on the role and starts a fresh BattleSkillLog. The action-type constructor leaves those
 * at their defaults and SkillLog null.
 */
using System.Collections.Generic;
using Script.Common;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using UnityEngine;

public class BattleSkill
{
    public static int ActionTypeNormal = 0;
    public static int ActionTypeNothing = 1;
    public RoleSkill BaseInfo;

    private float _cooldown;
    private float _releaseTime;

    public int CurComboTime;

    public float ComboInterval;

    public float Cooldown
    {
        get => _cooldown;
        set => _cooldown = value;
    }

    public float ReleaseTime => _releaseTime;

    public float CurCooldown { get; set; }
    public float CurReleaseTime { get; set; }

    public BattleSkillLog SkillLog;

    public int ActionType = ActionTypeNormal;

    public List<ObjectAttribute> CurAttribute;
    public AnimationClip Ac;

    public BattleSkill(RoleSkill skill, Role role)
    {
        BaseInfo = skill;
        _cooldown = CommonFuc.SetBaseAttrUp(306, skill.cooldown, role);
        CurCooldown = _cooldown;
        _releaseTime = CommonFuc.SetBaseAttrUp(305, skill.releaseTime, role);
        CurReleaseTime = _releaseTime;
        // Starting at 1 means GetDamage applies no comboUp multiplier on the first hit.
        CurComboTime = 1;
        ComboInterval = CommonFuc.SetBaseAttrUp(305, skill.comboInterval, role);
        SkillLog = new BattleSkillLog();
        CurAttribute = skill.curAttribute;
    }
    
    public BattleSkill(RoleSkill skill, int actionType)
    {
        BaseInfo = skill;
        ActionType = actionType;
        CurAttribute = skill.curAttribute;
    }

    /// <summary>
    /// Swaps in a fresh log and returns it; holders of the old log keep its contents.
    /// </summary>
    public BattleSkillLog NewSkillLog()
    {
        SkillLog = new BattleSkillLog();
        return SkillLog;
    }
}
