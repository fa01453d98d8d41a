/*
 * Runs a complete duel between two roles, each optionally with a pet, in one synchronous call, and
 * records every step as a BattleSkillLog for rendering or replay. Fight resets state through
 * Reload, and SetupBattle builds the battle units, sets the opening pauses and applies the level
 * penalty. Battle then loops until ProcessEnd sets isEnd. Each pass picks the units whose current
 * skill is due within a short collision window and resolves them through ActionSkill, either as a
 * clash between both teams or one after the other. ActionSkill can recurse into counterattacks,
 * mirrored skills, attached skills and death effects, which all append to the shared skillLogs
 * list.
 */
using System;
using System.Collections.Generic;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Script.Battle
{
    /// <summary>
    /// MonoBehaviour that owns the duel state and the result panel UI; each Fight or ShowLog call
    /// reuses the same fields.
    /// </summary>
    public class BattleSystem : MonoBehaviour
    {
        public static int BattleTypeNormal = 1;
        public static int BattleTypeBoss = 2;
        /// <summary>
        /// Team ids 1 and 2 are the keys of _teamDamage and _dicBattleAction and the values passed
        /// to BattleUnit.Load.
        /// </summary>
        public static int MaxBattleTimes = 3;
        public static float MinBattleStatusNormal = 0.6f;
        public static int TeamPlayer = 1;
        public static int TeamEnemy = 2;
        public Text textBattleLog;
        /// <summary>
        /// Assigned only in SetupBattle from the BattleLogic singleton, so ShowLog relies on a
        /// fight having run on this component first.
        /// </summary>
        private BattleLogic _battleLogic;
        public GameObject playerGo;
        public GameObject enemyGo;
        private FightResult _fightResult;
        private FightExt _fightExt;
        private Role _player;
        private Role _enemy;
        private Role _playerSec; //带宠物的話，宠物的属性
        private Role _enemySec;
        private BattleUnit _playerUnit;
        private BattleUnit _enemyUnit;
        private BattleUnit _playerSecUnit; //带宠物的话，宠物的行为
        private BattleUnit _enemySecUnit;
        /// <summary>
        /// Every unit in the fight, mains first and then any pets; Battle scans this list each pass
        /// and UpdateCooldown ticks all their skills.
        /// </summary>
        private List<BattleUnit> _allUnit;
        /// <summary>
        /// Set only by ProcessEnd; it stops the Battle loop and makes ActionSkill and UpdateState
        /// return at once.
        /// </summary>
        private bool isEnd = false;
        public FightResult fightResult;
        /// <summary>
        /// Shared counterattack skill built in Reload; ActionSkill calls NewSkillLog on it before
        /// each use, so every counterattack gets its own log.
        /// </summary>
        private BattleSkill hitback;
        /// <summary>
        /// Shared self-destruct skill; DeadAction rewrites its damage expression before each use,
        /// and ActionSkill skips life steal when it is the skill being cast.
        /// </summary>
        private BattleSkill selfBoom;
        /// <summary>
        /// Counts ActionSkill calls across the whole fight, recursive ones included; once it passes
        /// 1500 the fight ends as type 4.
        /// </summary>
        private int round = 0;
        /// <summary>
        /// Summed expected damage per team for the current pass, reset to zero at the start of
        /// every loop pass.
        /// </summary>
        private Dictionary<int, int> _teamDamage;
        /// <summary>
        /// The actions chosen for each team in the current pass; CollisionPause reads it to decide
        /// which units to delay.
        /// </summary>
        private Dictionary<int, List<BattleAction>> _dicBattleAction;

        /// <summary>
        /// Ordered log of the whole fight, replaced in Reload; it is handed to the result callback
        /// and to RenderLogs.
        /// </summary>
        public List<BattleSkillLog> skillLogs = new List<BattleSkillLog>();

        /// <summary>
        /// Window added to the earliest release time; units due within it are treated as acting
        /// together. SetupBattle scales it down.
        /// </summary>
        private float _collisionTime = 0.2f;
        private float _collisionPauseTime = 2f;


        public Slider sliderPlayer;
        public Slider sliderEnemy;
        public Text textPlayerHp;
        public Text textEnemyHp;

        /// <summary>
        /// Expects _player and _enemy to be set already, which Fight does first. The mains are
        /// loaded before the pets because LoadPet takes the master unit.
        /// </summary>
        private void SetupBattle()
        {
            Reload();
            _battleLogic = BattleLogic.Instance;
            // Mains are added to _allUnit before any pet, so within a pass they are scanned before
            // their pets.
            _playerUnit.Load(_player, TeamPlayer);
            _enemyUnit.Load(_enemy, TeamEnemy);
            _allUnit.Add(_playerUnit);
            _allUnit.Add(_enemyUnit);


            if (_player.Pet != null)
            {
                _playerSec = new Role();
                _playerSec.Load(_player.Pet);
                _playerSecUnit.LoadPet(_playerUnit, _playerSec, TeamPlayer, _battleLogic);
                _allUnit.Add(_playerSecUnit);
            }


            if (_enemy.Pet != null)
            {
                _enemySec = new Role();
                _enemySec.Load(_enemy.Pet);
                _enemySecUnit.LoadPet(_enemyUnit, _enemySec, TeamEnemy, _battleLogic);
                _allUnit.Add(_enemySecUnit);
            }

            SetRoleInfoUI(playerGo, _playerUnit);
            SetRoleInfoUI(enemyGo, _enemyUnit);
            // The attribute-305 factors of both roles are multiplied. With a product of 0.1 the
            // window becomes max(0.02, 0.05) = 0.05, so it never drops below a quarter of its
            // value before this line.
            var powWeight = CommonFuc.SetBaseAttrUp(305, 1, _player) * CommonFuc.SetBaseAttrUp(305, 1, _enemy);
            _collisionTime = Math.Max(powWeight * _collisionTime, _collisionTime * 0.25f);
            _collisionPauseTime *= powWeight;
            var playerZhaoshi = (int)CommonFuc.SetBaseAttrUp(324, 0, _playerUnit.Soul);
            var enemyZhaoshi = (int)CommonFuc.SetBaseAttrUp(324, 0, _enemyUnit.Soul);
            // If the attribute-324 values are equal, turn order comes only from pauses: the higher
            // Soul.Lv gets the shorter pause, 6 for the main and 16 for a pet, against 8 and 18
            // for the other side.
            if (playerZhaoshi == enemyZhaoshi)
            {
                if (_playerUnit.Soul.Lv > _enemyUnit.Soul.Lv)
                {
                    _playerUnit.Pause(6);
                    if (_playerSec != null)
                    {
                        _playerSecUnit.Pause(16);
                    }

                    _enemyUnit.Pause(8);
                    if (_enemySec != null)
                    {
                        _enemySecUnit.Pause(18);
                    }
                }
                else if (_playerUnit.Soul.Lv < _enemyUnit.Soul.Lv)
                {
                    _playerUnit.Pause(8);
                    if (_playerSec != null)
                    {
                        _playerSecUnit.Pause(18);
                    }

                    _enemyUnit.Pause(6);
                    if (_enemySec != null)
                    {
                        _enemySecUnit.Pause(16);
                    }
                }
                else
                {
                    // Random.Range on ints excludes the upper bound, so the roll is 1 to 99. 1 to
                    // 39 favours the player and 40 to 79 the enemy, and 80 to 99 leaves every unit
                    // unpaused.
                    int rndSpeed = Random.Range(1, 100);
                    if (rndSpeed < 40)
                    {
                        _playerUnit.Pause(6);
                        if (_playerSec != null)
                        {
                            _playerSecUnit.Pause(16);
                        }

                        _enemyUnit.Pause(8);
                        if (_enemySec != null)
                        {
                            _enemySecUnit.Pause(18);
                        }
                    }
                    else if (rndSpeed < 80)
                    {
                        _playerUnit.Pause(8);
                        if (_playerSec != null)
                        {
                            _playerSecUnit.Pause(18);
                        }

                        _enemyUnit.Pause(6);
                        if (_enemySec != null)
                        {
                            _enemySecUnit.Pause(16);
                        }
                    }
                }
            }
            else if (playerZhaoshi > enemyZhaoshi)
            {
                // The side with the higher attribute-324 value gets a skill popped by that value,
                // with a first-strike line attached to its log, and the other main is paused for
                // 2.
                _playerUnit.PopRandomSkillByLevel(playerZhaoshi).SkillLog.ExtLogs.Add(
                    new BattleExtLog(BattleExtLog.PlaceHolderOriginName + "触发了<color=yellow>先攻</color>\n", 0,
                        324, 0));
                _enemyUnit.Pause(2);
            }
            else
            {
                _enemyUnit.PopRandomSkillByLevel(enemyZhaoshi).SkillLog.ExtLogs.Add(
                    new BattleExtLog(BattleExtLog.PlaceHolderOriginName + "触发了<color=yellow>先攻</color>\n", 0,
                        324, 0));
                _playerUnit.Pause(2);
            }


            //高主等奖励
            var playerMainLv = Role.GetMainLv(_playerUnit.Soul.Lv);
            var enemyMainLv = Role.GetMainLv(_enemyUnit.Soul.Lv);
            // The side with the lower main level has its damage scaled by 0.8 per level of
            // difference. A gap of 2 gives 0.64. On equal levels the player side gets 0.8^0 = 1,
            // so nothing changes.
            if (playerMainLv > enemyMainLv)
            {
                _enemyUnit.LvBonus = (float)Math.Pow(0.8, playerMainLv - enemyMainLv);
                // The pet unit is always created by Reload, so this assignment works even when the
                // enemy has no pet.
                _enemySecUnit.LvBonus = _enemyUnit.LvBonus;
            }
            else
            {
                _playerUnit.LvBonus = (float)Math.Pow(0.8, enemyMainLv - playerMainLv);
                _playerSecUnit.LvBonus = _playerUnit.LvBonus;
            }
        }

        /// <summary>
        /// Clears per-fight state before each fight. It runs from Fight and again from SetupBattle,
        /// and builds fresh unit objects so that nothing carries over from a previous duel.
        /// </summary>
        private void Reload()
        {
            isEnd = false;
            textBattleLog.text = "";
            _playerUnit = new BattleUnit();
            _enemyUnit = new BattleUnit();
            _playerSecUnit = new BattleUnit();
            _enemySecUnit = new BattleUnit();
            _playerSec = null;
            _enemySec = null;
            _allUnit = new List<BattleUnit>();
            _teamDamage = new Dictionary<int, int>();
            skillLogs = new List<BattleSkillLog>();
            round = 0;
            _collisionTime = 0.2f;
            _collisionPauseTime = 2f;
            // Entries 1104 and 1103 must exist in PreloadSkill or the dictionary indexer throws
            // before the fight starts.
            hitback = new BattleSkill(GlobalData.Instance.PreloadSkill[1104], BattleSkill.ActionTypeNormal);
            selfBoom = new BattleSkill(GlobalData.Instance.PreloadSkill[1103], BattleSkill.ActionTypeNormal);
        }

        /// <summary>
        /// Each pass of the loop advances time to the earliest due skill, resolves every action in
        /// the collision window, then settles states, checks HP and ticks cooldowns. Only
        /// ProcessEnd ends the loop.
        /// </summary>
        private void Battle()
        {
            while (!isEnd)
            {
                //先计算下回合及受out区间影响的攻击者
                float minCurSkillReleaseTime = 99999;
                // Finds the earliest release time among units that can move. If none have a
                // current skill, it stays 99999.
                foreach (var attacker in _allUnit)
                {
                    if (_battleLogic.CanMove(attacker))
                    {
                        if (attacker.CurSkill != null && attacker.CurSkill.CurReleaseTime < minCurSkillReleaseTime)
                        {
                            minCurSkillReleaseTime = attacker.CurSkill.CurReleaseTime;
                        }
                    }
                }

                //有这个回合，有在OutRange区间的加血或加buff的在这一回合也会生效
                float selectReleaseSkillTime =
                    minCurSkillReleaseTime + _collisionTime;
                // Units due at or before minCurSkillReleaseTime + _collisionTime act this pass, so
                // two skills 0.1 apart collide when the window is 0.2.
                _teamDamage[TeamPlayer] = 0;
                _teamDamage[TeamEnemy] = 0;
                _dicBattleAction = new Dictionary<int, List<BattleAction>>
                {
                    [TeamEnemy] = new List<BattleAction>(), [TeamPlayer] = new List<BattleAction>()
                };

                foreach (var attacker in _allUnit)
                {
                    // Due units that can move either queue their skill with its expected damage
                    // or, for a do-nothing action, just pop it. Units not yet due have the elapsed
                    // minimum taken off their release time.
                    if (attacker.CurSkill.CurReleaseTime <= selectReleaseSkillTime)
                    {
                        if (_battleLogic.CanMove(attacker))
                        {
                            if (attacker.CurSkill.ActionType != BattleSkill.ActionTypeNothing)
                            {
                                _teamDamage[attacker.Team] += (int)_battleLogic.DamageExpression(attacker,
                                    attacker.CurSkill);
                                _dicBattleAction[attacker.Team]
                                    .Add(new BattleAction(attacker, attacker.CurSkill));
                            }
                            else
                            {
                                attacker.PopSkill();
                            }
                        }
                    }
                    else
                    {
                        if (_battleLogic.CanMove(attacker))
                        {
                            attacker.CurSkill.CurReleaseTime -= minCurSkillReleaseTime;
                        }
                    }
                }

                // A clash happens only when both teams act in the same pass. Each team's summed
                // damage is first scaled by its main unit's LvBonus.
                if (_dicBattleAction[TeamEnemy].Count != 0 && _dicBattleAction[TeamPlayer].Count != 0)
                {
                    _teamDamage[TeamPlayer] = (int)(_playerUnit.LvBonus * _teamDamage[TeamPlayer]);
                    _teamDamage[TeamEnemy] = (int)(_enemyUnit.LvBonus * _teamDamage[TeamEnemy]);
                    float teamDamageRate = 100;
                    // With zero enemy damage the ratio defaults to 100, which counts as
                    // suppression. If both sums are zero the enemy side wins it, because the
                    // player sum is not strictly greater.
                    if(_teamDamage[TeamEnemy] != 0) {
                        teamDamageRate = (float)_teamDamage[TeamPlayer] / _teamDamage[TeamEnemy];
                    }
                    int rndDamage = Random.Range(1, 100);

                    // A ratio above 2 or below 0.05 means suppression: only the stronger team's
                    // actions resolve, against the other main, and the stronger team's opponents
                    // are then delayed. For example 500 against 200 gives 2.5.
                    if (teamDamageRate > 2 || teamDamageRate < 0.05)
                    {
                        var skillLog = new BattleSkillLog { CollisionType = CollisionType.压制 };
                        if (_teamDamage[TeamPlayer] > _teamDamage[TeamEnemy] )
                        {
                            skillLog.OriginUnit = _playerUnit;
                            skillLogs.Add(skillLog);
                            foreach (BattleAction bas in _dicBattleAction[TeamPlayer])
                            {
                                ActionSkill(bas.ActionUnit, _enemyUnit, bas.ActionSkill);
                            }

                            CollisionPause(2);
                        }
                        else
                        {
                            skillLog.OriginUnit = _enemyUnit;
                            skillLogs.Add(skillLog);
                            foreach (BattleAction bas in _dicBattleAction[TeamEnemy])
                            {
                                ActionSkill(bas.ActionUnit, _playerUnit, bas.ActionSkill);
                            }

                            CollisionPause(1);
                        }
                    }
                    else if (rndDamage < 70)
                    {
                        var skillLog = new BattleSkillLog { CollisionType = CollisionType.抵消 };
                        skillLogs.Add(skillLog);
                        CollisionPause(0);
                    }
                    else
                    {
                        // On a burst both mains take the total of both teams' damage. With sums of
                        // 300 and 200, each main loses 500.
                        var burstValue = _teamDamage[TeamPlayer] + _teamDamage[TeamEnemy];
                        var skillLog = new BattleSkillLog()
                            { CollisionType = CollisionType.爆炸, DamageValue = burstValue };
                        skillLogs.Add(skillLog);
                        _playerUnit.TakeDamage(burstValue);
                        _enemyUnit.TakeDamage(burstValue);
                        CollisionPause(0);
                    }
                }
                else
                {
                    // Without a clash the actions resolve in sequence, player team first, so the
                    // player can finish the fight before the enemy acts.
                    foreach (BattleAction bas in _dicBattleAction[TeamPlayer])
                    {
                        ActionSkill(bas.ActionUnit, _enemyUnit, bas.ActionSkill);
                    }

                    foreach (BattleAction bas in _dicBattleAction[TeamEnemy])
                    {
                        ActionSkill(bas.ActionUnit, _playerUnit, bas.ActionSkill);
                    }
                }


                // UpdateState truncates the elapsed time to an int before handing it to
                // BattleLogic.
                UpdateState(minCurSkillReleaseTime);
                //生命值结算
                int type = 0;
                // Both mains at 0 HP or below is a draw (1), only the enemy down is a win (2), and
                // only the player down is a loss (3). ProcessEnd does not run again when
                // ActionSkill's round limit has already ended the fight.
                if (_playerUnit.CurrentHp <= 0 && _enemyUnit.CurrentHp <= 0)
                {
                    type = 1;
                }
                else if (_playerUnit.CurrentHp > 0 && _enemyUnit.CurrentHp <= 0)
                {
                    type = 2;
                }
                else if (_playerUnit.CurrentHp <= 0 && _enemyUnit.CurrentHp > 0)
                {
                    type = 3;
                }

                if (type != 0 && !isEnd)
                {
                    ProcessEnd(type);
                }

                // Clamping keeps the cooldown tick from adding time back to skills.
                if (minCurSkillReleaseTime < 0)
                {
                    minCurSkillReleaseTime = 0;
                }

                UpdateCooldown(minCurSkillReleaseTime);
            }
        }


        /// <summary>
        /// Takes the elapsed time off every skill of every unit and floors cooldowns at zero, so
        /// 0.3 left minus 0.5 becomes 0.
        /// </summary>
        private void UpdateCooldown(float spendTime)
        {
            foreach (var unit in _allUnit)
            {
                foreach (var skill in unit.BattleSkills)
                {
                    skill.CurCooldown -= spendTime;
                    if (skill.CurCooldown < 0)
                    {
                        skill.CurCooldown = 0;
                    }
                }
            }
        }

        /// <summary>
        /// DeadAction runs only when a main's HP falls from above 1 to 0 or below during this state
        /// tick. A unit already at 1 HP or below that dies here gets no death effects.
        /// </summary>
        private void UpdateState(float spendTime)
        {
            if (isEnd)
            {
                return;
            }

            var curHp = _playerUnit.CurrentHp;
            _battleLogic.UpdateState(_playerUnit, (int)spendTime, skillLogs);
            if (curHp > 1 && _playerUnit.CurrentHp <= 0)
            {
                DeadAction(_enemyUnit, _playerUnit);
            }

            curHp = _enemyUnit.CurrentHp;
            _battleLogic.UpdateState(_enemyUnit, (int)spendTime, skillLogs);
            if (curHp > 1 && _enemyUnit.CurrentHp <= 0)
            {
                DeadAction(_playerUnit, _enemyUnit);
            }
        }

        //Type 1平局，2胜利，3失败
        private void ProcessEnd(int type)
        {
            // Setting isEnd first stops ActionSkill and UpdateState calls made by the effects
            // below.
            isEnd = true;
            int playerHurtType = Role.HurtTypeNone;
            int enemyHurtType = Role.HurtTypeNone;
            // WinTimes is a signed streak: positive counts consecutive wins and negative counts
            // consecutive losses.
            int winTimes = _fightExt.WinTimes;
            switch (type)
            {
                // Draw: the streak resets and both roles take Hurt.
                case 1:
                    skillLogs.Add(new BattleSkillLog
                    { OriginUnit = _playerUnit, TargetUnit = _enemyUnit, EndType = 1 });
                    winTimes = 0;
                    playerHurtType = _player.Hurt();
                    enemyHurtType = _enemy.Hurt();
                    break;
                // Win: only the loser takes Hurt, then the curse, absorb and skill-learning
                // effects run with the winner as the second argument and append their own logs.
                case 2:
                    skillLogs.Add(new BattleSkillLog
                    { OriginUnit = _playerUnit, TargetUnit = _enemyUnit, EndType = 2 });
                    winTimes = GetWinTimes(winTimes, true);
                    enemyHurtType = _enemy.Hurt();
                    _battleLogic.SetZuzhou(_enemyUnit, _playerUnit, skillLogs);
                    _battleLogic.Absorb(_playerUnit, _enemyUnit, skillLogs);
                    _battleLogic.LearnSkill(_playerUnit, _enemyUnit, skillLogs);
                    break;
                case 3:
                    skillLogs.Add(new BattleSkillLog
                    { OriginUnit = _enemyUnit, TargetUnit = _playerUnit, EndType = 2 });
                    winTimes = GetWinTimes(winTimes, false);
                    playerHurtType = _player.Hurt();
                    _battleLogic.SetZuzhou(_playerUnit, _enemyUnit, skillLogs);
                    _battleLogic.Absorb(_enemyUnit, _playerUnit, skillLogs);
                    _battleLogic.LearnSkill(_enemyUnit, _playerUnit, skillLogs);
                    break;

                // Type 4 comes from the 1500-action limit in ActionSkill. The streak resets and
                // neither side is hurt.
                case 4:
                    skillLogs.Add(new BattleSkillLog { EndType = 4 });
                    winTimes = 0;
                    break;
            }

            SetBattleEndStatus(_playerUnit);
            SetBattleEndStatus(_enemyUnit);

            if (_fightExt.NeedRender)
            {
                SetRoleEndUI();
            }

            // The result callback is optional; Test passes null, so the history log is built only
            // when a callback exists.
            _fightResult?.Invoke(new BattleHistoryLog(_playerUnit, _enemyUnit, skillLogs, playerHurtType,
                enemyHurtType, winTimes));
        }


        /// <summary>
        /// Moves the streak one step. A win from -2 gives 1 and from 3 gives 4. A loss from 3 gives
        /// -1, and from 0 gives -1 because 0 is not positive.
        /// </summary>
        private int GetWinTimes(int before, bool isWin)
        {
            if (isWin)
            {
                if (before < 0)
                {
                    before = 1;
                }
                else
                {
                    before++;
                }
            }
            else
            {
                if (before > 0)
                {
                    before = -1;
                }
                else
                {
                    before--;
                }
            }

            return before;
        }

        /// <summary>
        /// Status = (current HP + bonus303 × max HP) / max HP, capped at 1 but not floored. With
        /// 300 of 1000 HP and a bonus of 0.2 it is 0.5.
        /// </summary>
        private void SetBattleEndStatus(BattleUnit unit)
        {
            var hpMax = unit.Soul.GetHp();
            unit.Soul.BattleStatus =
                (unit.CurrentHp + CommonFuc.SetBaseStateAttrUp(303, 0, unit) * hpMax) / hpMax;
            if (unit.Soul.BattleStatus > 1)
            {
                unit.Soul.BattleStatus = 1;
            }
        }

        /// <summary>
        /// attachTime is the depth of attached-skill chaining. Only calls at depth below 2 pop the
        /// unit's current skill, so deep chained casts do not consume the unit's queue.
        /// </summary>
        private void ActionSkill(BattleUnit originUnit, BattleUnit targetUnit, BattleSkill curSkill, int attachTime = 0)
        {
            if (isEnd)
            {
                return;
            }

            bool isHitback = false;
            bool isReverse = false;
            // The counter rises before any check, so blocked, paralysed and evaded actions also
            // count toward the 1500 limit.
            round++;
            if (round > 1500)
            {
                ProcessEnd(4);
                return;
            }

            // The skill's own log is reused when it has one, which keeps lines such as first
            // strike or mirrored-skill notes added before the call.
            var skillLog = curSkill.SkillLog ?? new BattleSkillLog();
            skillLog.AttachTime = attachTime;
            skillLog.OriginHp = originUnit.CurrentHp;
            skillLog.SkillId = curSkill.BaseInfo.index;
            // This return comes before the log is added or the skill popped, so the unit keeps the
            // same current skill.
            if (curSkill.ActionType == BattleSkill.ActionTypeNothing || !_battleLogic.CanMove(originUnit))
            {
                return;
            }

            skillLog.OriginUnit = originUnit;
            skillLog.TargetUnit = targetUnit;

            float paralysisRoll = Random.Range(0f, 1);
            // Paralysis needs a positive attribute 321 and then a 35% roll; the skill is lost and
            // the log notes it.
            if (CommonFuc.SetBaseStateAttrUp(321, 0, originUnit) > 0
                && paralysisRoll < 0.35)
            {
                skillLog.ExtLogs.Add(new BattleExtLog("<color=red>麻痹</color>了，无法使用", 0, 321, 0));
                skillLogs.Add(skillLog);
                if (attachTime < 2)
                {
                    originUnit.PopSkill();
                }

                return;
            }

            // The seal checks the name of the unit's current skill, not curSkill, and lets only
            // the skill named "攻击" through.
            if (CommonFuc.SetBaseStateAttrUp(347, 0, originUnit) > 0 &&
                originUnit.CurSkill.BaseInfo.skillName != "攻击")
            {
                skillLog.ExtLogs.Add(new BattleExtLog("被<color=red>封印</color>了法术，无法使用", 0, 347, 0));
                skillLogs.Add(skillLog);
                if (attachTime < 2)
                {
                    originUnit.PopSkill();
                }

                return;
            }

            var isConfuse = _battleLogic.IsConfuse(originUnit, targetUnit, curSkill);
            //混乱了
            if (isConfuse)
            {
                skillLog.ExtLogs.Add(new BattleExtLog(
                    BattleExtLog.PlaceHolderOriginName + "<color=red>混乱</color>了\n", 0, 308, 0));
            }

            //闪避了
            if (_battleLogic.IsEvade(originUnit, targetUnit, curSkill) && targetUnit != originUnit)
            {
                skillLog.IsEva = true;
                skillLogs.Add(skillLog);
                if (attachTime < 2)
                {
                    originUnit.PopSkill();
                }

                return;
            }

            if (curSkill.BaseInfo.target == SkillTarget.自身)
            {
                skillLog.IsSelf = true;
            }

            // Confusion inverts targeting: a self skill hits the enemy and any other skill hits
            // the caster. A pet that ends up targeting itself targets its master instead.
            if ((curSkill.BaseInfo.target == SkillTarget.自身 && !isConfuse)
                || (curSkill.BaseInfo.target != SkillTarget.自身 && isConfuse))
            {
                targetUnit = originUnit;
                if (targetUnit.IsPet)
                {
                    targetUnit = targetUnit.MasterUnit;
                }
            }

            _battleLogic.AttachState(curSkill, originUnit, targetUnit);
            var isCritical = _battleLogic.isCritical(originUnit, targetUnit, curSkill);
            var damageValue = _battleLogic.GetDamage(originUnit, targetUnit, curSkill, isCritical);
            // Damage is scaled by the caster's LvBonus here, apart from the team-level scaling
            // used for clashes.
            damageValue = (int)(damageValue * originUnit.LvBonus);

            //护盾开始，护盾有物理防御效果
            if (targetUnit.Shield > 0 && Random.Range(0.0f, 1.0f) >
                CommonFuc.SetAllAttrUp(341, 0, originUnit, curSkill) &&
                damageValue > 0 && curSkill.BaseInfo.type == SkillTypes.伤害)
            {
                int thisDamage =
                    (int)CommonFuc.SetAllAttrUp(338, damageValue, originUnit, curSkill);
                if (thisDamage > targetUnit.Shield)
                {
                    thisDamage = targetUnit.Shield;
                }

                damageValue -= thisDamage;
                if (damageValue < 0)
                {
                    damageValue = 0;
                }

                targetUnit.Shield -= thisDamage;
                skillLog.ShieldDamageValue = thisDamage;
            }

            if (curSkill.BaseInfo.type == SkillTypes.伤害 && curSkill.BaseInfo.target != SkillTarget.自身)
            {
                // Life steal heals the caster through TakeDamage with a negative value, for
                // example 30% of 200 heals 60.
                var absorbRate = CommonFuc.SetBaseStateAttrUp(310, 0, originUnit);
                if (absorbRate > 0 && curSkill != selfBoom)
                {
                    var absorbValue = (int)(damageValue * absorbRate);
                    if (absorbValue > 0)
                    {
                        skillLog.ExtLogs.Add(new BattleExtLog(
                        ",吸取了<color=green>" + absorbValue + "</color>生命", 0, 310, absorbValue));
                    }
                
                    originUnit.TakeDamage(-absorbValue);
                }

                // Reflection is capped at the target's max HP and then at the caster's current HP,
                // so a reflected hit can bring the caster to 0 but no further.
                var reflectRate = CommonFuc.SetBaseStateAttrUp(311, 0, targetUnit) * targetUnit.LvBonus;
                if (reflectRate > 0)
                {
                    var reflectValue = (int)(damageValue * reflectRate);
                    if (reflectValue > 0)
                    {
                        if (reflectValue > targetUnit.MaxHp)
                        {
                            reflectValue = targetUnit.MaxHp;
                        }

                        if (originUnit.CurrentHp < reflectValue)
                        {
                            reflectValue = originUnit.CurrentHp; //反弹伤害不会多打死一人
                        }

                        originUnit.TakeDamage(reflectValue);
                        skillLog.ExtLogs.Add(new BattleExtLog(
                            ",受到<color=red>" + reflectValue + "</color>反弹伤害", 0, 311, reflectValue));
                    }
                }

                // The counterattack chance is the target's attribute 312 minus the caster's
                // attribute 336. The counterattack skill itself cannot trigger another one.
                var hitbackRate = CommonFuc.SetBaseStateAttrUp(312, 0, targetUnit) -
                                  CommonFuc.SetBaseStateAttrUp(336, 0, originUnit);
                if (hitbackRate > 0)
                {
                    if (Random.Range(0f, 1f) < hitbackRate)
                    {
                        if (curSkill.BaseInfo.skillName != "反击")
                        {
                            isHitback = true;
                        }
                    }
                }
                var reverseRate = CommonFuc.SetBaseStateAttrUp(323, 0, targetUnit);
                //斗转星移
                if (reverseRate > 0 && targetUnit != originUnit &&
                    _battleLogic.CanMove(targetUnit) && curSkill.BaseInfo.skillName != "攻击" &&
                    !isEnd && Random.Range(0f, 1f) < reverseRate)
                {
                    isReverse = true;
                }
                
            }

            // Healing is stored as negative damage, so TakeDamage raises HP.
            if (curSkill.BaseInfo.type == SkillTypes.回复)
            {
                damageValue = (int)CommonFuc.SetBaseStateAttrUp(302, damageValue, originUnit);
                damageValue = -damageValue;
            }

            // Shield skills add to the target's shield and never reach TakeDamage, so they cannot
            // trigger the execute, death, counterattack or mirror branches.
            if (curSkill.BaseInfo.type == SkillTypes.护盾)
            {
                damageValue = (int)CommonFuc.SetBaseStateAttrUp(340, damageValue, originUnit);
                targetUnit.Shield += damageValue;
                skillLog.DamageValue = damageValue;
                skillLog.DamageType = SkillTypes.护盾;
                skillLogs.Add(skillLog);
            }
            else
            {
                skillLog.TargetHp = targetUnit.TakeDamage(damageValue);
                skillLog.DamageValue = damageValue;
                skillLogs.Add(skillLog);
                //斩杀特效
                if (curSkill.BaseInfo.type == SkillTypes.伤害 &&
                    targetUnit.CurrentHp < targetUnit.MaxHp *
                    CommonFuc.SetAllAttrUp(315, 0, originUnit, curSkill) && targetUnit.CurrentHp < originUnit.Atk * 10)
                {
                    // A target already below zero is floored to 0 first, so the extra damage
                    // logged is never negative.
                    if (targetUnit.CurrentHp < 0)
                    {
                        targetUnit.CurrentHp = 0;
                    }

                    skillLog.ExtLogs.Add(new BattleExtLog(
                        "额外造成<color=red><size=40>" + targetUnit.CurrentHp + "</size></color>伤害,并将其<color=red><size=40>斩杀</size></color>\n",
                        0, 315, targetUnit.CurrentHp));
                    targetUnit.CurrentHp = 0;
                }
                else if (skillLog.TargetHp <= 0)
                {
                    DeadAction(originUnit, targetUnit);
                }
                else
                {
                    // The counterattack and the mirrored skill run only if the target survived,
                    // and they recurse with the roles swapped at attachTime 0.
                    if (isHitback)
                    {
                        hitback.NewSkillLog();
                        ActionSkill(targetUnit, originUnit, hitback);
                    }

                    if (isReverse)
                    {
                        curSkill.NewSkillLog();
                        curSkill.SkillLog.ExtLogs.Add(new BattleExtLog(
                            BattleExtLog.PlaceHolderOriginName + "发动了<color=yellow>斗转星移</color>\n", 0, 323, 0));
                        ActionSkill(targetUnit, originUnit, curSkill);
                    }
                }

                // An attached skill chains only if it has the same target kind as the current
                // skill. The pre-increment also raises this frame's own attachTime before its
                // final pop check.
                if (_battleLogic.CanMove(originUnit))
                {
                    var attachSkill = _battleLogic.GetAttachSkill(originUnit, targetUnit, attachTime, curSkill);
                    if (attachSkill != null && curSkill.BaseInfo.target == attachSkill.BaseInfo.target)
                    {
                        ActionSkill(originUnit, targetUnit, attachSkill, ++attachTime);
                    }
                }
            }

            if (attachTime < 2)
            {
                originUnit.PopSkill();
            }
        }

        /// <summary>
        /// Runs the defeated unit's death effects in order: self-destruct at the killer's master, a
        /// chance of full revival, then a last breath at 1 HP if HP is still below 1.
        /// </summary>
        private void DeadAction(BattleUnit originUnit, BattleUnit targetUnit)
        {
            var nirvanaSkillRate = CommonFuc.SetBaseStateAttrUp(316, 0, targetUnit);
            if (nirvanaSkillRate > 0 && targetUnit != originUnit)
            {
                // The self-destruct strength is written into the shared skill's damage expression
                // each time, for example "atk1*0.5" for a rate of 0.5.
                selfBoom.BaseInfo.damageExpression = "atk1*" + nirvanaSkillRate;
                selfBoom.NewSkillLog();
                ActionSkill(targetUnit, originUnit.GetMasterUnit(), selfBoom);
            }

            //死亡状态修正
            float deadStatus = CommonFuc.SetBaseStateAttrUp(304, 0, targetUnit);
            // A zero revive chance never passes, because the roll must be strictly below it. A
            // revival sets HP to full MaxHp.
            if (Random.Range(0f, 1f) < deadStatus)
            {
                var addRate = 1f;
                float extraHp = targetUnit.MaxHp * addRate;
                var thisSkillLog = new BattleSkillLog { TargetUnit = targetUnit, OriginUnit = originUnit };
                thisSkillLog.ExtLogs.Add(new BattleExtLog(
                    BattleExtLog.PlaceHolderTargetName + "<color=yellow><size=35>涅槃重生</size></color>，获得了<color=green>" + extraHp +
                    "</color>生命\n", 0, 304, (int) extraHp));
                targetUnit.CurrentHp = targetUnit.MaxHp;
                skillLogs.Add(thisSkillLog);
            }

            //坚韧实现
            if (targetUnit.Jianren > 0 && targetUnit.CurrentHp < 1)
            {
                targetUnit.Jianren--;
                targetUnit.CurrentHp = 1;
                var thisSkillLog = new BattleSkillLog { TargetUnit = targetUnit };
                thisSkillLog.ExtLogs.Add(new BattleExtLog(
                    BattleExtLog.PlaceHolderTargetName + "<size=30><color=green>保留了一口气</color></size>\n", 0, 317, 0));
                skillLogs.Add(thisSkillLog);
            }
        }

        private void Start()
        {
            InitUI();
        }

        private void InitUI()
        {
        }

        private void Update()
        {
        }

        //0不打仗，1左边挂了，2右边挂了
        private void CollisionPause(int type)
        {
            if (type == 0)
            {
                if (Random.Range(0f, 1f) < 0.5)
                {
                    foreach (BattleAction bas in _dicBattleAction[TeamPlayer])
                    {
                        bas.ActionUnit.Pause(Random.Range(0f, 1f) + _collisionTime);
                    }

                    foreach (BattleAction bas in _dicBattleAction[TeamEnemy])
                    {
                        bas.ActionUnit.Pause(Random.Range(0f, 0.1f));
                    }
                }
                else
                {
                    foreach (BattleAction bas in _dicBattleAction[TeamPlayer])
                    {
                        bas.ActionUnit.Pause(Random.Range(0f, 0.1f));
                    }

                    foreach (BattleAction bas in _dicBattleAction[TeamEnemy])
                    {
                        bas.ActionUnit.Pause(Random.Range(0f, 1f) + _collisionTime);
                    }
                }
            }
            else if (type == 1)
            {
                foreach (BattleAction bas in _dicBattleAction[TeamPlayer])
                {
                    bas.ActionUnit.Pause(Random.Range(0f, 2f) + _collisionTime);
                }
            }
            else if (type == 2)
            {
                foreach (BattleAction bas in _dicBattleAction[TeamEnemy])
                {
                    bas.ActionUnit.Pause(Random.Range(0f, 2f) + _collisionTime);
                }
            }
        }

        /// <summary>
        /// Takes "playerId,enemyId". An id above 10000 generates a random role from it, and any
        /// other id loads the preloaded role. The fight then runs with no result callback.
        /// </summary>
        public void Test(string ids)
        {
            string[] idArr = ids.Split(',');
            var iPlayer = int.Parse(idArr[0]);
            var player = new Role();
            if (iPlayer > 10000)
            {
                player.GenerateRandomToRoleIndex(Role.MaxLv, iPlayer);
            }
            else
            {
                var data = GlobalData.Instance.PreloadRole[iPlayer];
                player.Load(data);
            }

            var iEnemy = int.Parse(idArr[1]);
            var enemy = new Role();
            if (iEnemy > 10000)
            {
                enemy.GenerateRandomToRoleIndex(Role.MaxLv, iEnemy);
            }
            else
            {
                var data = GlobalData.Instance.PreloadRole[iEnemy];
                enemy.Load(data);
            }

            Fight(player, enemy, null);
        }

        /// <summary>
        /// Runs the entire fight before returning. Without a FightExt it uses a default that
        /// renders the result, which brings the parent panel to the front and writes the log text.
        /// </summary>
        public void Fight(Role player,Role enemy, FightResult fr, FightExt ext = null)
        {
            Reload();
            _fightResult = fr;
            _fightExt = ext ?? new FightExt(0, true);
            _enemy = enemy;
            _player = player;
            SetupBattle();
            this.Battle();
            if (_fightExt.NeedRender)
            {
                transform.parent.gameObject.SetActive(true);
                transform.parent.gameObject.transform.SetAsLastSibling();
                _battleLogic.RenderLogs(skillLogs, textBattleLog);
            }
        }

        /// <summary>
        /// Shows each main's HP as a fraction of Soul.GetHp(). HP below zero gives a negative
        /// slider value that the slider clamps.
        /// </summary>
        private void SetRoleEndUI()
        {
            var playerHpRate = ((float)_playerUnit.CurrentHp / _playerUnit.Soul.GetHp());
            sliderPlayer.value = playerHpRate;
            textPlayerHp.text = _playerUnit.CurrentHp + "/" + _playerUnit.Soul.GetHp();
            var enemyHpRate = ((float)_enemyUnit.CurrentHp / _enemyUnit.Soul.GetHp());
            sliderEnemy.value = enemyHpRate;
            textEnemyHp.text = _enemyUnit.CurrentHp + "/" + _enemyUnit.Soul.GetHp();
        }

        /// <summary>
        /// Fills one side's panel through fixed child paths, so the prefab layout must match these
        /// names.
        /// </summary>
        private void SetRoleInfoUI(GameObject go, BattleUnit unit)
        {
            go.transform.Find("Base/TextMemberName").GetComponent<Text>().text = unit.BattleName;
            go.transform.Find("Base/Attr/PanelBaseAttr/TextAtk").GetComponent<Text>().text =
                "攻:" + unit.Atk;
            go.transform.Find("Base/Attr/PanelBaseAttr/TextDef").GetComponent<Text>().text =
                "防:" + unit.Def;
            go.transform.Find("Base/Attr/PanelBaseAttr/TextCri").GetComponent<Text>().text =
                "暴:" + (unit.Cri * 100).ToString("0.0") + "%";
            go.transform.Find("Base/Attr/PanelBaseAttr/TextHit").GetComponent<Text>().text =
                "命:" + (unit.Hit * 100).ToString("0.0") + "%";
            go.transform.Find("Base/Attr/PanelBaseAttr/TextEva").GetComponent<Text>().text =
                "闪:" + (unit.Eva * 100).ToString("0.0") + "%";
            go.transform.Find("Base/LvBg/LvText").GetComponent<Text>().text = unit.Soul.GetRenderRoleLvText();
            go.transform.Find("Base/ImgAvatar").GetComponent<Image>().sprite = unit.Soul.LoadImg();
            var petImg = go.transform.Find("Base/ImgPet").GetComponent<Image>();
            if (unit.Soul.Pet != null)
            {
                petImg.gameObject.SetActive(true);
                petImg.GetComponentInChildren<Text>().text = unit.Soul.Pet.GetRenderName();
            }
            else
            {
                petImg.gameObject.SetActive(false);
            }
            
            RectTransform rect=  go.transform.Find("Base/ImgAvatar").GetComponent<RectTransform>();
            // The avatar's anchors depend on ImgId ranges. Above 30000 both teams get the same
            // box, and below it each team is offset toward its own side.
            if(unit.Soul.ImgId>90000)
            {
                rect.anchorMin=new Vector2(0,0);
                rect.anchorMax=new Vector2(1,1);
            }
            else if(unit.Soul.ImgId>30000)
            {
                if(unit.Team == TeamPlayer)
                {
                    rect.anchorMin=new Vector2(0.1f,0);
                    rect.anchorMax=new Vector2(0.9f,1);
                }
                else {
                    rect.anchorMin=new Vector2(0.1f,0);
                    rect.anchorMax=new Vector2(0.9f,1);
                }
            }
            else if(unit.Team == TeamPlayer)
            {
                rect.anchorMin=new Vector2(0.45f,0.1f);
                rect.anchorMax=new Vector2(0.8f,0.7f);
            }
            else {
                rect.anchorMin=new Vector2(0.2f,0.1f);
                rect.anchorMax=new Vector2(0.55f,0.7f);
            }
            // Feature slots are numbered from 1; the loop after this hides the unused ones up to
            // 3.
            int index = 1;
            foreach (int featureId in unit.Soul.FeatureIds)
            {
                go.transform.Find("Skill/PanelFeature/Panel/Feature" + index).gameObject.SetActive(true);
                RoleFeature feature = GlobalData.Instance.PreloadFeature[featureId];
                go.transform.Find("Skill/PanelFeature/Panel/Feature" + index).GetComponent<Text>().text =
                    GlobalData.Instance.RenderString(feature.featureName,
                        feature.ItemRarity);
                index++;
            }

            for (var i = index; i <= 3; i++)
            {
                go.transform.Find("Skill/PanelFeature/Panel/Feature" + i).gameObject.SetActive(false);
            }

            // Skill slots work the same way, with unused ones hidden up to slot 7.
            var skillIndex = 1;
            foreach (int skillId in unit.Soul.SkillIds)
            {
                go.transform.Find("Skill/PanelSkill/Panel/Skill" + skillIndex).gameObject.SetActive(true);
                RoleSkill skill = GlobalData.Instance.PreloadSkill[skillId];
                go.transform.Find("Skill/PanelSkill/Panel/Skill" + skillIndex).GetComponent<Text>().text =
                    GlobalData.Instance.RenderString(skill.skillName,
                        skill.itemRarity);
                skillIndex++;
            }

            for (var i = skillIndex; i <= 7; i++)
            {
                go.transform.Find("Skill/PanelSkill/Panel/Skill" + i).gameObject.SetActive(false);
            }
            
        }

        /// <summary>
        /// Only a single-type history with at least one log opens directly. Anything else,
        /// including an empty single, goes to the multi-battle list.
        /// </summary>
        public void ShowLog(HistoryTypeLogs htLogs)
        {
            if (htLogs.Type == HistoryTypeLogs.TypeSingle && htLogs.Logs.Count > 0)
            {
                ShowLog(htLogs.Logs[0]);
            }
            else
            {
                GlobalUI.Instance.MutiBattleListJs.ShowList(htLogs.Logs);
            }
        }

        /// <summary>
        /// Replays a stored fight without simulating it, by reusing the saved units and logs.
        /// </summary>
        public void ShowLog(BattleHistoryLog bhLog)
        {
            transform.parent.gameObject.SetActive(true);
            transform.parent.gameObject.transform.SetAsLastSibling();
            _playerUnit = bhLog.Player;
            _enemyUnit = bhLog.Enemy;
            SetRoleInfoUI(playerGo, _playerUnit);
            SetRoleInfoUI(enemyGo, _enemyUnit);
            _battleLogic = BattleLogic.Instance;
            _battleLogic.RenderLogs(bhLog.SkillLogs, textBattleLog);
            SetRoleEndUI();
        }

        /// <summary>
        /// Freezes game time while the panel is open and saves the previous state, except when the
        /// battle list is already open.
        /// </summary>
        private void OnEnable()
        {
            if (!GlobalData.Instance.BattleListIsOpen)
            {
                GlobalData.Instance.BeforeTimeStatus = GlobalData.Instance.StopTime;
                GlobalData.Instance.StopTime = true;
            }
        }

        /// <summary>
        /// Restores the time state saved in OnEnable, under the same battle-list condition, so that
        /// the two stay paired.
        /// </summary>
        private void OnDisable()
        {
            if (!GlobalData.Instance.BattleListIsOpen)
            {
                GlobalData.Instance.StopTime = GlobalData.Instance.BeforeTimeStatus;
            }
        }

        /// <summary>
        /// 1 shows the player's role details, and any other value shows the enemy's.
        /// </summary>
        public void ShowRoleInfo(int type)
        {
            if (type == 1)
            {
                GlobalUI.Instance.RoleDetailJs.ShowRoleDetail(_playerUnit.Soul);
            }
            else
            {
                GlobalUI.Instance.RoleDetailJs.ShowRoleDetail(_enemyUnit.Soul);
            }
        }
    }
}
