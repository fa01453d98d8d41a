/*
 * Defines enums shared by the game's item, skill, building, log, member-list and event code. It
 * also declares delegates for battle results and for selecting a MenPai or a Role. Members without
 * explicit values are numbered from zero in declaration order, so inserting or reordering one
 * changes the value of every later member.
 */
using Script.Model;
using System;

namespace Script.Common
{
    /// <summary>
    /// 物品使用限制类型
    /// </summary>
    public enum ItemUseLimitType
    {
        大境界,
        等级,
    }

    /// <summary>
    /// 物品限制操作类型
    /// </summary>
    public enum ItemLimitOperate
    {
        大于,
        小于,
        等于,
    }
    
    /// <summary>
    /// 背包内物品类型
    /// </summary>
    public enum ItemType
    {
        装备,
        消耗品,
        宠物,
        /// <summary>
        /// 全部 has value 3, one past the three concrete item kinds.
        /// </summary>
        全部,
    }

    public enum OperatorStr
    {
        加,
        乘,
        加百分比
    }
    public enum ConsumableType
    {
        丹药,
        秘籍,
        兽血,
        其他
    }
    public enum ConsumableItemEffectType
    {
        灵气,
        先天气力,
        先天体质,
        先天灵巧,
        先天悟性,
        后天气力,
        后天体质,
        后天灵巧,
        后天悟性,
        突破率,
        气运,
        先天随机资质,
        后天随机资质,
        重置特性,
        寿命,
        领悟技能,
        获得特性,
        灵石,
        兽丹,
        药草,
    }
    public enum AttrType
    {
        气力,
        体质,
        灵巧,
        悟性,
        /// <summary>
        /// Values jump from 3 for 悟性 to explicit codes starting at 301. Numbers 4 to 300, and gaps
        /// such as 302 to 304, name no member, so casting an arbitrary int can yield an unnamed
        /// value.
        /// </summary>
        技能冷却 = 301,
        释放间隔 = 305,
        技能冷却时间 = 306,
        剑刃 = 317,
        极速冷却几率 = 320,
        瞬发 = 322,
        开战护盾 = 339,
    }
    public enum EquipPart  //装备类型
    {
        武器,
        防具,
        法宝,
        全部,
    }

    public enum SkillTypes
    {
        伤害,
        回复,
        被动,
        /// <summary>
        /// 无 has value 3, between 被动 and 护盾, so default(SkillTypes) is 伤害 rather than 无.
        /// </summary>
        无,
        护盾,
    }
    public enum SkillElement //技能属性
    {
        无,
        土,
        风,
        水,
        火,
        雷,
        顿悟,
    }
    public enum SkillTarget
    {
        敌方,
        自身
    }

    public enum WorkBattleType
    {
        /// <summary>
        /// 无 is 0, so an unassigned field of this type defaults to 无.
        /// </summary>
        无,
        战斗,
        防守
    }
    public enum WorkProductionType
    {
        无,
        炼器,
        炼丹,
        采集,
    }
    public enum BuildingType
    {
        门派,
        炼器,
        炼丹,
        仓库,
    }

    public enum MainLogType
    {
        战斗,
        奇遇,
        人际,
        生产,
        警告,
        修炼,
        事件,
        消息,
        主线,
        支线,
        袭击,
        狩猎,
    }

    public enum MenPaiListType
    {
        查看,
        出战
    }

    public enum MemberListSortType
    {
        总先天资质,
        战力,
        境界,
        剩余寿命,
        灵根数量,
        /// <summary>
        /// Here 无 comes last with value 5, unlike several other enums in this file where 无 is 0.
        /// </summary>
        无,
    }

    public enum MemberListType
    {
        查看,
        其他门派,
        出战,
        新弟子,
        选择,
        男方,
        女方,
        师傅,
        徒弟,
    }

    public enum CollisionType
    {
        无,
        抵消,
        爆炸,
        压制,     
    }

    public enum ProduceType
    {
        炼器,
        炼丹,
    }

    public enum GameModeType
    {
        休闲,
        普通
    }

    /// <summary>
    /// 战斗结束记录Actions
    /// </summary>
    public delegate void FightResult(BattleHistoryLog bhl);
    [Serializable]
    public enum EventResultTypes
    {
        /// <summary>
        /// Each member carries an explicit number, so its integer value stays fixed even if members
        /// are reordered. This matters because the type is marked Serializable.
        /// </summary>
        灵石 = 0,
        药草 = 1,
        兽丹 = 2,
        无事发生 = 3,
        人物 = 4,
        兽血 = 5,
        秘籍 = 6,
        丹药 = 7,
        领悟技能 = 8,
        属性 = 9,
        装备 = 10,
        袭击 = 11,
        门派友好 = 12,
        门派臣服 = 13,
        灵气 = 14,
        宠物 = 15,
        获得特性 = 16,
        次级事件 = 17,
        气运 = 18,
        血脉 = 19,
        寿命 = 20,
        仙石 = 21,
    }
	
	/// <summary>
    /// 选择门派的委托
    /// </summary>
	public delegate void SelectMenPai(MenPai r);
    
    /// <summary>
    /// 选择角色的委托
    /// </summary>
	public delegate void SelectRole(Role r);
}
