/*
 * Models one combatant: Load builds it from a Role, and LoadPet builds a companion from the owning
 * unit's already loaded stats. Both then call LoadSkill, which fills BattleSkills and gives every
 * non-passive skill a random partial cooldown. During battle, CurSkill lazily asks PopSkill for
 * the next action. PopSkill either repeats the current skill as a combo or draws a random ready
 * skill, then rolls for a cooldown reset and an instant cast. When nothing is ready, or Pause is
 * called, the shared _bsPause skill stands in as the current action. TakeDamage and the capped
 * Shield property hold the unit's survival state.
 */
using System;
using System.Collections.Generic;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;

namespace Script.Battle
{
    /// <summary>
    /// 战斗单位
    /// </summary>
    public class BattleUnit
    {
        public Role Soul;
        /// <summary>
        /// Backing field for CurSkill; it is replaced only by PopSkill, PopRandomSkillByLevel and
        /// Pause.
        /// </summary>
        private BattleSkill _curSkill ;
        public int Team;
        public bool IsPlayer;
        public bool IsPet;
        public BattleUnit MasterUnit;
        /// <summary>
        /// One idle skill per unit, built in Load or LoadPet with ActionTypeNothing; it is reused
        /// for every wait, so only its CurReleaseTime changes.
        /// </summary>
        private BattleSkill _bsPause;
        public List<BattleSkill> BattleSkills ;
        public List<RoleState> BattleStates;
        public List<RoleState> State;
        public String BattleName;
        public int MaxHp;
        public int Atk;
        public int Def ;
        public float Cri ;
        public float Eva ;
        public float Hit ;
        public float BattleStatus = 1;//战力系数
        public float LvBonus = 1;//品级系数
        public int Jianren; //剑刃
        private int _shield; //护盾
        /// <summary>
        /// The shield can never exceed MaxHp times this value; with MaxHp 1000 the cap is 2000.
        /// </summary>
        public const int MaxShieldRate = 2; //最大护盾倍率
        
        public int CurrentHp { get; set; }
        public float CriBonus;

        public BattleSkill CurSkill
        {
            // The first read picks a skill through PopSkill; later reads return the same skill
            // until something pops or pauses again.
            get
            {
                return GetSkill();
            }  
        }
        
        public Dictionary<RoleState,float> AttackStateRate;
        public Dictionary<RoleState,float> BackStateRate;
        public Dictionary<RoleState,float> ResistanceStateRate;

        public int Shield
        {
            get { return _shield; }
            set
            {
                var max = MaxHp * MaxShieldRate;
                // A value over the cap is clamped, and a negative value is stored as is. Because
                // the cap reads MaxHp, a shield set before MaxHp is assigned is clamped to 0.
                _shield = value > max ? max : value;
            }
        }

        private BattleSkill GetSkill()
        {
            if (_curSkill == null)
            {
                PopSkill();
            }
            return _curSkill;
        }

        /// <summary>
        /// 根据品级选择技能
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public BattleSkill PopRandomSkillByLevel(int value)
        {
            List<BattleSkill> list = new List<BattleSkill>();
            foreach (var s in BattleSkills)
            {
                // Only non-passive skills whose itemRarity is at or below the given level qualify.
                if (s.BaseInfo.itemRarity <= value && s.BaseInfo.type != SkillTypes.被动)
                {
                    list.Add(s);
                }
            }
            // Sorts by rarity in descending order, so list[0] is the rarest qualifying skill. For
            // example, with value 3 and rarities 1, 2 and 4, it picks the rarity 2 skill.
            list.Sort((a,b) => b.BaseInfo.itemRarity.CompareTo(a.BaseInfo.itemRarity));
            _curSkill = list[0];
            _curSkill.NewSkillLog();
            // A zero release time makes the chosen skill act at once; its cooldown is left as it
            // was.
            _curSkill.CurReleaseTime = 0;
            return _curSkill;
        }
        
        /// <summary>
        /// 选择技能
        /// </summary>
        public void PopSkill()
        {
            //检查技能连击
            if (_curSkill != null)
            {
                //检查连击
                if (_curSkill.BaseInfo.comboMaxTime > 1 && _curSkill.CurComboTime < _curSkill.BaseInfo.comboMaxTime)
                {
                   
                    if (Random.Range(0f,1) <_curSkill.BaseInfo.comboRate )
                    {
                        
                        _curSkill.CurComboTime++;
                        // A combo repeat waits ComboInterval, adjusted by this unit's 释放间隔 value,
                        // instead of the normal release time, and it does not touch the cooldown.
                        _curSkill.CurReleaseTime =CommonFuc.SetStateAttrUp((int)AttrType.释放间隔,_curSkill.ComboInterval,this);
                        _curSkill.NewSkillLog();
                        _curSkill.SkillLog.ComboTime = _curSkill.CurComboTime;
                        return;
                    }
                }
                else
                {
                    _curSkill.CurComboTime = 1;
                }

            }
            
            //检查CD
            var list = new List<BattleSkill>();
            // Tracks the soonest cooldown among the active skills, so a forced wait lasts only
            // until the first skill becomes ready. It stays 9999 when the unit has no non-passive
            // skill.
            float minCd = 9999;
            foreach (var s in BattleSkills)
            {
                if(s.BaseInfo.type == SkillTypes.被动)
                    continue;
                // A skill counts as ready when its CurCooldown is zero or below.
                if(s.CurCooldown <= 0)
                    list.Add(s);
                if (s.CurCooldown < minCd)
                    minCd = s.CurCooldown;
            }
            if(BattleSkills.Count == 0 || list.Count == 0)
            {
                _bsPause.CurReleaseTime = minCd;
                _curSkill = _bsPause;
                _curSkill.NewSkillLog();
                return ;
            }
            //随机技能
            var bs = list[Random.Range(0,list.Count)];
            bs.NewSkillLog();
            bs.CurComboTime = 1;
            //检查技能CD
            if (bs.Cooldown != 0)
            {
                // A successful 极速冷却几率 roll leaves the skill ready again right away, and the chosen
                // skill is logged in yellow.
                if (Random.Range(0f, 1f) <
                    CommonFuc.SetBaseStateAttrUp((int)AttrType.极速冷却几率, 0, this))
                {
                    bs.CurCooldown = 0; //本次技能冷却清零
                    bs.SkillLog.ExtLogs.Add(new BattleExtLog(",<color=yellow>极速冷却！</color>", 0, (int)AttrType.极速冷却几率,0));
                }else
                    bs.CurCooldown = CommonFuc.SetStateAttrUp((int)AttrType.技能冷却时间, bs.Cooldown+bs.ReleaseTime + bs.ComboInterval, this); //重置技能冷却
                
                
            }

            //检查出手几率
            if (Random.Range(0f, 1f) < CommonFuc.SetBaseStateAttrUp((int)AttrType.瞬发, 0, this))
            {
                bs.CurReleaseTime = 0;//修改本次释放时间为0
                bs.SkillLog.ExtLogs.Add(new BattleExtLog("瞬发！", 0, (int)AttrType.瞬发,0));
            }
            else
                bs.CurReleaseTime = CommonFuc.SetStateAttrUp((int)AttrType.释放间隔, bs.ReleaseTime, this); //重置技能释放时间
            _curSkill = bs;
        }
        
        /// <summary>
        /// 当前回合暂停的类型
        /// </summary>
        /// <param name="pauseTime"></param>
        public void Pause(float pauseTime)
        {
            // Replaces whatever skill was current, including one mid-combo, with the shared idle
            // skill for the given time; unlike PopSkill, it starts no new skill log.
            _bsPause.CurReleaseTime = pauseTime;
            _curSkill = _bsPause;
        }

        public void Load(Role role , int team)
        {
            if (role == null)
            {
                Debug.LogError("角色为空");
                return;
            }
            State = new List<RoleState>();
            Team = team;
            _bsPause = new BattleSkill(GlobalData.Instance.PreloadSkill[1102],BattleSkill.ActionTypeNothing);
            Soul = role;
            BattleName = Soul.Name;
            // The role's HP is scaled by its BattleStatus and truncated to an int.
            MaxHp = (int) (role.GetHp() * role.BattleStatus);
            CurrentHp = MaxHp;
            Atk = role.GetAtk();
            Def = role.GetDef();
            Cri = role.GetCri();
            Eva = role.GetEva();
            Hit = role.GetHit();
            CriBonus = 1.5f; //爆伤1.5倍
            LoadSkill();
            // Jianren and the opening shield are read only after MaxHp is set, because the Shield
            // setter caps against MaxHp.
            Jianren = (int) CommonFuc.SetBaseAttrUp((int) AttrType.剑刃, 0, Soul); //剑刃
            var shieldRate = CommonFuc.SetBaseAttrUp((int) AttrType.开战护盾, 0, Soul);
            if (shieldRate > 0)
            {
                Shield = (int)(MaxHp * shieldRate);
            }

            AttackStateRate = Soul.GetUnitStatesRate(false);
            BackStateRate = Soul.GetUnitStatesRate(false,true);
            ResistanceStateRate = Soul.GetUnitStatesRate();
        }
        
        /// <summary>
        /// 宠物
        /// </summary>
        /// <param name="masterUnit"></param>
        /// <param name="pet"></param>
        /// <param name="team"></param>
        public void LoadPet( BattleUnit masterUnit , Role pet ,  int team , BattleLogic logic)
        {
            IsPet = true;
            MasterUnit = masterUnit;
            // The pet's static data is looked up from the master's Role, so the master must be
            // loaded first.
            var petData = GlobalData.Instance.PreloadPet[masterUnit.Soul.Pet.ItemId];//宠物静态数据
            State = new List<RoleState>();
            Team = team;
            _bsPause = new BattleSkill(GlobalData.Instance.PreloadSkill[1102],BattleSkill.ActionTypeNothing);
            Soul = pet;
            BattleName = petData.petName;
            
            var rate = petData.baseAttrRate;
            var speed = petData.baseSpeedRate;
            // The pet's core stats are scaled from the master; with a rate of 0.5 and a master
            // MaxHp of 2000, the pet gets 1000. The chance-based stats are copied without scaling.
            MaxHp = (int) (masterUnit.MaxHp * rate);
            CurrentHp = MaxHp;
            Atk = Convert.ToInt32(masterUnit.Atk * rate);
            Def = Convert.ToInt32(masterUnit.Def * rate);
            Cri = masterUnit.Cri;
            Eva = masterUnit.Eva;
            Hit = masterUnit.Hit;
            CriBonus = masterUnit.CriBonus;

            var state = ScriptableObject.CreateInstance<RoleState>();
            state.isDamage = false;
            state.Attribute.Add(new ObjectAttribute
            {
                type = (int) AttrType.释放间隔,
                operatorStr = OperatorStr.乘,
                value = CommonFuc.SetBaseStateAttrUp((int)AttrType.释放间隔, 1, masterUnit) / speed //释放间隔，主人优于宠物
            });
            state.Attribute.Add(new ObjectAttribute
            {
                type = (int) AttrType.技能冷却时间,
                operatorStr = OperatorStr.乘,
                value = CommonFuc.SetBaseStateAttrUp((int)AttrType.技能冷却时间, 1, masterUnit) / speed //技能冷却时间，主人优于宠物
            });
            // The large duration keeps the state in force for the whole battle, and it is
            // registered before the skills load.
            state.duration = 9999999;//常驻
            logic.AddState(this,null,state);
            
            // Pets get no basic attack skill, only their own and equipment skills.
            LoadSkill(false);
            AttackStateRate = Soul.GetUnitStatesRate(false);
            BackStateRate = Soul.GetUnitStatesRate(false, true);
            ResistanceStateRate = Soul.GetUnitStatesRate();
        }

        private void LoadAttrUp()
        {
            
        }
        
        private void LoadSkill(bool hasAttack = true)
        {
            BattleSkills = new List<BattleSkill>();
            foreach (var s in Soul.SkillIds)
            {
                if (!GlobalData.Instance.PreloadSkill.ContainsKey(s))
                {
                    // Unknown skill ids are logged and skipped, so a bad id does not stop loading.
                    Debug.LogError("id:"+s+" 技能不存在");
                    continue;
                }
                BattleSkill bs = new BattleSkill(GlobalData.Instance.PreloadSkill[s] , Soul);
                BattleSkills.Add(bs);
            }
            if(hasAttack) //普攻
                BattleSkills.Add(new BattleSkill(GlobalData.Instance.PreloadSkill[1101], Soul));
            AddEquipSkill(Soul.Weapon);
            AddEquipSkill(Soul.Armor);
            AddEquipSkill(Soul.FaBao);
            
            foreach (var s in BattleSkills)
            {
                if (s.BaseInfo.type != SkillTypes.被动)
                {
                    // Each active skill starts with its cooldown divided by a random 1.2 to 2; a
                    // cooldown of 6 starts between 3 and 5 before the 技能冷却 adjustment, so the
                    // opening cast order varies.
                    var random = Random.Range(1.2f, 2);
                    var cd = s.Cooldown / random;
                    cd = CommonFuc.SetBaseStateAttrUp((int)AttrType.技能冷却, cd, this);
                    s.CurCooldown = cd;
                }
            }
            
            // Skills are ordered by base cooldown, shortest first; PopRandomSkillByLevel sorts its
            // own copy and PopSkill picks at random, so neither depends on this order.
            BattleSkills.Sort((l,r)=>l.Cooldown.CompareTo(r.Cooldown));
        }
        
        
        private void AddEquipSkill(Model.Equip equip)
        {
            // A missing item slot adds nothing.
            if (equip != null)
            {
                foreach (var s in equip.ExtSkills)
                {
                    BattleSkills.Add(new BattleSkill(s, Soul));
                }
            }
        }
        
        public int TakeDamage(int dmg)
        {
            // A negative dmg heals. The result is clamped to 0..MaxHp, so with MaxHp 100 and
            // CurrentHp 90, a dmg of -30 gives 100 and a dmg of 200 gives 0.
            CurrentHp-=dmg;
            if (CurrentHp > MaxHp)
            {
                CurrentHp = MaxHp;
            }
            if (CurrentHp < 0)
            {
                CurrentHp = 0;
            }

            return CurrentHp;
        }
        
        public BattleUnit GetMasterUnit()
        {
            // Pets resolve to their owner, and every other unit resolves to itself.
            if(IsPet)
                return MasterUnit;
            return this;
        }
    }
}
