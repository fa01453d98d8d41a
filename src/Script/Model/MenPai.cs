/*
 * Models one MenPai: its member role ids, master, resources, and Friendship and Surrender values
 * clamped to -100..100, plus actions against other MenPai looked up through
 * GlobalData.Instance.MenPaiDic. TuXi and SendTuXi pick fighters with GetBattler and run chained
 * fights through BattleJs.Fight, whose callback moves the attacker and defender indexes. When
 * every defender falls, they call LueDuoResource and lengthen the target's CloseTime. LueDuo and
 * Challenge run a single fight, and SendChallengeShenShou sends members one by one at the world
 * boss. IsPlayer decides whether alerts, capacity checks and Friendship costs apply, and results
 * go to the main log.
 */
using Script.Battle;
using Script.Common;
using Script.Global;
using Script.Scene.Scroller;
using static Script.UI.Tips;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Script.Model
{
    public class MenPai
    {
        [NonSerialized]
        public static readonly int NewRoleMenpaiID = 100;
        /// <summary>
        /// When the target has this id, it gets a shorter CloseTime and adds to CurMoZuProgress
        /// when broken. TuXi changes no Surrender if either side has this id. When this MenPai has
        /// this id, looted resources leave the target without being added here.
        /// </summary>
        [NonSerialized]
        public static readonly int MozuMenpaiID = 2001;
        /// <summary>
        /// Quit writes this value into a leaving role's MenPaiId.
        /// </summary>
        [NonSerialized]
        public static readonly int NoMenpaiID = -1;
        /// <summary>
        /// A non-player MenPai needs at least this Surrender before SendTuXi or
        /// SendChallengeShenShou will dispatch it.
        /// </summary>
        [NonSerialized]
        public static readonly int MinSendSurrender = 50;
        

        /// <summary>
        /// These are role ids resolved through GlobalData.Instance.RoleIndex; GetSortMemberList and
        /// GetBattler skip ids that are missing there. Join checks this list's count but does not
        /// add to it; Quit removes ids from it.
        /// </summary>
        public List<int> MemberList;
        public int Id;
        public string Name;
        public string ComeFrom;
        public int MasterId;
        /// <summary>
        /// While this is above zero, SendTuXi and the player's TuXi refuse to target this MenPai.
        /// Breaking its defence adds 3 or 5.
        /// </summary>
        public int CloseTime = 0;
        public int Rank;

        [ES3Serializable]
        private int _friendship;
        /// <summary>
        /// The setter goes through SetFriendShip, so assigned values are clamped to -100..100.
        /// </summary>
        public int Friendship
        {
            get=>_friendship;
            set
            {
                SetFriendShip(value);
            }
        }

        [NonSerialized]
        public static int MinAssignSurrender = 10; // 最低臣服度

        [ES3Serializable]
        private int _surrender = 0;   // 臣服度
        /// <summary>
        /// The setter goes through SetSurrender and clamps the same way. Other MenPai's raids and
        /// challenges raise it, and dispatching this MenPai spends it.
        /// </summary>
        public int Surrender
        {
            get => _surrender;
            set
            {
                SetSurrender(value);
            }
        }
        public int ZhanLi = 0;

        public int X = 0;
        public int Y = 0;

        /// <summary>
        /// The resource setters do not clamp. LueDuoResource lowers a target's resource through the
        /// property and raises this MenPai's through the backing field.
        /// </summary>
        [ES3Serializable]
        private int _lingShi = 0;  // 灵石
        public int LingShi
        {
            get => _lingShi;
            set
            {
                _lingShi = value;
            }
        }
        [ES3Serializable]
        private int _yaoCao = 0;  // 药草
        public int YaoCao
        {
            get => _yaoCao;
            set
            {
                _yaoCao = value;
            }
        }
        [ES3Serializable]
        private int _shouDan = 0;  // 兽丹
        public int ShouDan
        {
            get => _shouDan;
            set
            {
                _shouDan = value;
            }
        }
        public bool IsShow = true;

        // 退休
        public void Retire()
        {
            
        }

        // 任命弟子为掌门
        public void Appoint()
        {
            
        }

        public Role GetMasterRole()
        {
            // Returns null when MasterId has no entry in RoleIndex.
            if (GlobalData.Instance.RoleIndex.ContainsKey(MasterId))
            {
                return GlobalData.Instance.RoleIndex[MasterId];
            }
            return null;
        }

        public const int MaxMenPaiRoleCount = 30;
        public int GetMaxCountByLv()
        {
            // Allows 12 members plus 6 per level of the BuildingType.门派 building, capped at
            // MaxMenPaiRoleCount. For example, level 2 gives 24, and level 4 gives 36, which is
            // capped to 30.
            return Math.Min(12 + GlobalData.Instance.CommonSave.BuildingLv[BuildingType.门派]*6, MaxMenPaiRoleCount);
        }

        // 增减好感度
        public void SetFriendShip(int v)
        {
            // Sets and then clamps, so 130 is stored as 100 and -150 as -100.
            _friendship = v;
            if (_friendship > 100)
            {
                _friendship = 100;
            }
            if (_friendship < -100)
            {
                _friendship = -100;
            }
        }
        public void ChangeFriendShip(int v)
        {
            // Adds and then clamps, so a Friendship of 95 changed by +10 ends at 100.
            _friendship += v;
            if (_friendship > 100)
            {
                _friendship = 100;
            }
            if (_friendship < -100)
            {
                _friendship = -100;
            }
        }

        // 增减臣服度
        public void SetSurrender(int v)
        {
            // Uses the same -100..100 range as Friendship, so the MinSendSurrender requirement of
            // 50 sits in the upper half.
            _surrender = v;
            if (_surrender > 100)
            {
                _surrender = 100;
            }
            if (_surrender < -100)
            {
                _surrender = -100;
            }
        }
        public void ChangeSurrender(int v)
        {
            // Adds and then clamps, so -98 changed by -5 ends at -100.
            _surrender += v;
            if (_surrender > 100)
            {
                _surrender = 100;
            }
            if (_surrender < -100)
            {
                _surrender = -100;
            }
        }

        // 弟子加入门派
        public bool Join(Role r, bool force=false)
        {
            // Capacity checks run only when not forced and only for the player's MenPai; other
            // MenPai accept members without any limit. The hard cap is tested before the level
            // cap, so the alert names the limit actually reached.
            if (!force) //强制加入门派，无视门派上限
            {
            if (IsPlayer())
            {
                if (MemberList.Count >= MaxMenPaiRoleCount)
                {
                    GlobalUI.Instance.TipJs.ShowAlert("门派人数达到上限", sel:null, true);
                    return false;
                } else if (MemberList.Count >= GetMaxCountByLv())
                {
                    GlobalUI.Instance.TipJs.ShowAlert("门派人数达到上限，请提升门派等级", sel:null, true);
                    return false;
                }
            }
            }
            // Only the role's MenPaiId is set here.
            r.MenPaiId = this.Id;

            // A role whose GongFaId is 0 gets one generated when it joins.
            if (r.GongFaId == 0)
            {
                r.GenerateGongFa();
            }
            r.Work = 0;
            // Non-player MenPai return here, so only the player's joins reach the main log.
            if (!IsPlayer())
            {
                return true;
            }

            string text = "【" + r.Name + "】" + " 成功加入本门";
            GlobalUI.Instance.ShowMainLog(MainLogType.人际, text);
            return true;
        }
        // 脱离门派
        public void Quit(Role r)
        {
            // Rebuilds MemberList without every occurrence of this role's id. If the id is absent,
            // the list's contents stay the same.
            r.MenPaiId = MenPai.NoMenpaiID;
            int roleId = r.RoleId;
            MemberList = MemberList.Where(e => e!= roleId).ToList();
        }

        public bool IsPlayer()
        {
            return Id == GlobalData.Instance.PlayerMenPaiId;
        }

        public void AddRandomNum(int lv=1, int num=1, int index=0)
        {
            // With num of zero or less, no role is generated.
            for (int i = 0; i < num; i++)
            {
                AddRandom(lv, index);
            }
        }

        public Role AddRandom(int lv=1, int index=0)
        {
            Role r = new Role();
            // Join is called without force, so for a full player MenPai it alerts and returns
            // false, yet the generated role is still returned.
            r.GenerateRandomToRoleIndex(lv, index);
            Join(r);
            return r;
        }

        // 返回排序后的成员
        public List<Role> GetSortMemberList(int sortType=1)
        {
            // Members whose id is missing from RoleIndex are left out of the result.
            List<Role> l = new List<Role>();
            foreach (var m in MemberList)
            {
                if ((GlobalData.Instance.RoleIndex.TryGetValue(m, out Role r)))
                {
                    l.Add(r);
                }   
            }

            if (sortType == 1) // 按气运和等级
            {
                // A member with QiYun 5 and Lv 10 (sum 15) ranks above one with QiYun 12 and Lv 2
                // (sum 14). Any sortType other than 1 keeps MemberList order.
                l = l.OrderByDescending(o => o.QiYun+o.Lv).ToList();
            }
            
            return l;
        }

        // 突袭，只有文字消息
        public void TuXi(int targetId, bool show=false)
        {
            // A MenPai attacking itself does nothing.
            if (Id == targetId)
                return;

            int mid = Id;
            int targetMid = targetId;
            float minBattleStatus = BattleSystem.MinBattleStatusNormal;
            bool isPlayer = Id == GlobalData.Instance.PlayerMenPaiId;

            MenPai targetMenPai = GlobalData.Instance.MenPaiDic[targetId];

            // Only the player's MenPai is stopped by CloseTime here; other MenPai may still raid a
            // closed target.
            if (targetMenPai.CloseTime > 0 & isPlayer)
            {
                GlobalUI.Instance.TipJs.ShowAlert($"【{targetMenPai.Name}】封闭山门（剩余{targetMenPai.CloseTime}年），休养生息，无法进行突袭。", null, true);
                return;
            }

            // Takes up to 5 attackers preferring WorkBattleType 战斗 and up to 10 defenders
            // preferring 防守, with both sides filtered by the same minimum BattleStatus.
            List<Role> attacker = GetBattler(mid, 5, WorkBattleType.战斗, minBattleStatus);
            List<Role> defender = GetBattler(targetMid, 10, WorkBattleType.防守, minBattleStatus);
            int attackCount = attacker.Count;
            if(attackCount==0)
            {
                if (isPlayer)
                {
                    GlobalUI.Instance.TipJs.ShowAlert("无人可出战", null, true);
                }
                return;
            }
            int atkIndex = 0;
            int defIndex = 0;
            // Collects every battle log of this raid so it can be shown as a list and attached to
            // the main log entry.
            var tuXiBattleList = new HistoryTypeLogs(HistoryTypeLogs.TypeMuti, new List<BattleHistoryLog>());
            int winTimes = 0; // 当前角色的胜场
            // A winner whose BattleStatus falls under this lower threshold is rotated out even
            // before reaching MaxBattleTimes.
            double continueMinBattleStatus = minBattleStatus - 0.2;
            int defCount = defender.Count;
            // With no defenders the loop is skipped and both indexes stay 0. Then defIndex equals
            // defCount, so the raid counts as breaking the defence.
            if (defCount != 0)
            {
                while (true)
                {
                    Role thisAttacker = attacker[atkIndex];
                    Role thisDefender = defender[defIndex];
                    // A positive WinTimes knocks out the current defender and a negative one the
                    // current attacker, while zero knocks out both. The winner keeps fighting,
                    // carrying its streak into the next FightExt, until the streak reaches
                    // MaxBattleTimes or its status drops. winTimes then resets to 0 so the next
                    // pair starts fresh.
                    GlobalUI.Instance.BattleJs.Fight(thisAttacker, thisDefender, battleHistoryLog =>  {
                        tuXiBattleList.Logs.Add(battleHistoryLog);
                        winTimes = battleHistoryLog.WinTimes;
                        if (winTimes > 0)
                        {
                            defIndex++;
                            // 胜场满3场，或者打赢了状态低于60%的人
                            if (winTimes == BattleSystem.MaxBattleTimes || thisAttacker.BattleStatus < continueMinBattleStatus)
                            {
                                atkIndex++;
                                winTimes = 0;
                            }
                        } else if (winTimes < 0)
                        {
                            atkIndex++;
                            // 胜场满3场，或者打赢了状态低于60%的人
                            if (-winTimes == BattleSystem.MaxBattleTimes || thisDefender.BattleStatus < continueMinBattleStatus)
                            {
                                defIndex++;
                                winTimes = 0;
                            }
                        }
                        else
                        {
                            defIndex++;
                            atkIndex++;
                        }
                        
                    }, new FightExt(winTimes, false));
                    // These checks rely on Fight running its callback before it returns; otherwise
                    // the indexes never move and the loop does not end.
                    if (atkIndex == attackCount)
                    {
                        break;
                    } 
                    if (defIndex == defCount)
                    {
                        break;
                    }
                }
                if (show)
                {
                    GlobalUI.Instance.MutiBattleListJs.ShowList(tuXiBattleList.Logs);
                }
                
            }

            string res = "";
            // The defence counts as broken only if every defender fell while an attacker remained.
            // For example, ending with atkIndex 2 of 5 and defIndex 3 of 3 gives true. If the last
            // pair knock each other out, both sides run out together and the result is false.
            bool isPoJi = defIndex == defCount && atkIndex != attackCount;
            if (isPoJi)
            {
                // Loots 20% of one randomly chosen resource.
                res = $",击破了门派防御，掠夺了{LueDuoResource(targetId, 0.2f)}";
                if (targetMenPai.Id == MozuMenpaiID)
                {
                    targetMenPai.CloseTime += 3;
                } else
                {
                    targetMenPai.CloseTime += 5;
                }
            }

            int addSurrender = 0;
            string tips = "";
            if (targetMenPai.Id != MozuMenpaiID && Id != MozuMenpaiID)
            {
                // The margin is defenders beaten minus attackers lost. If defIndex / atkIndex
                // exceeds 2, it is scaled by 1.5, then divided by 1.8 and truncated toward zero.
                // For example, defIndex 6 and atkIndex 2 give a ratio of 3, so 4 × 1.5 = 6, and 6
                // / 1.8 rounds down to 3. With defIndex 1 and atkIndex 5, -4 / 1.8 gives -2. When
                // atkIndex is 0 and defIndex is positive, the float division yields infinity, so
                // the 1.5 scale applies.
                float winMargin = (defIndex - atkIndex);
                if ((float)defIndex / atkIndex > 2) // 突袭失败变更较大
                {
                    winMargin *= 1.5f;
                }
                addSurrender = (int)(winMargin / 1.8);
                
            }
            string log = "";

            if (isPlayer)
            {
                // When the player raids, the target always loses 10 Friendship, and its Surrender
                // moves by the margin.
                targetMenPai.ChangeFriendShip(-10);
                targetMenPai.ChangeSurrender(addSurrender);
                if (addSurrender < 0)
                {
                    tips = $",被对方成功击退，对方臣服度下降{-addSurrender}";
                }
                else if (addSurrender > 0)
                {
                    tips = $",对方臣服度上升{addSurrender}";
                }
                log = $"我派突袭了【{targetMenPai.Name}】" + tips + res;
                
            } else if (targetId == GlobalData.Instance.PlayerMenPaiId)
            {
                // When the player is the target, the sign is flipped and applied to the attacker's
                // own Surrender, so beating many of the player's members lowers it. Raids between
                // two other MenPai change neither Surrender nor Friendship.
                addSurrender *= -1;
                ChangeSurrender(addSurrender);
                if (addSurrender < 0)
                {
                    tips = $",击败了我派多名弟子，对方臣服度下降{-addSurrender}";
                }
                else if (addSurrender > 0)
                {
                    tips = $",被我派成功击退，对方臣服度上升{addSurrender}";
                }
                log = $"【{Name}】袭击了我派" + tips + res;
            }
            else
            {
                log = $"【{Name}】袭击了【{targetMenPai.Name}】" + res;
            }

            // This progress bonus applies whichever MenPai broke the target's defence.
            if (targetId == MozuMenpaiID & isPoJi)
            {
                GlobalData.Instance.CommonSave.CurMoZuProgress += 10;
                GlobalUI.Instance.MainJs.ShowToast("击破了魔族防御，攻略进度+10");
            }

            LogData logData = new LogData()
            {
                LogType = MainLogType.战斗,
                Log = log,
                HistoryTypeLogs = tuXiBattleList,
            };

            GlobalUI.Instance.ShowMainLog(logData);
        }

        // 突袭，只有文字消息
        public void SendTuXi(int targetId, bool show = false)
        {
            float minBattleStatus = BattleSystem.MinBattleStatusNormal;

            // Unlike TuXi, this dispatches a non-player MenPai. The player's own MenPai returns
            // silently, and a closed target blocks every sender.
            if (Id == targetId)
                return;

            if (Id == GlobalData.Instance.PlayerMenPaiId)
            {
                return;
            }

            if (Surrender < MinSendSurrender)
            {
                GlobalUI.Instance.TipJs.ShowAlert($"【{Name}】臣服度不足，无法派遣", null, true);
                return;
            }

            int mid = Id;
            int targetMid = targetId;

            MenPai targetMenPai = GlobalData.Instance.MenPaiDic[targetId];

            if (targetMenPai.CloseTime > 0)
            {
                GlobalUI.Instance.TipJs.ShowAlert($"【{targetMenPai.Name}】封闭山门（剩余{targetMenPai.CloseTime}年），休养生息，无法进行突袭。", null, true);
                return;
            }

                List<Role> attacker = GetBattler(mid, 5, WorkBattleType.战斗, minBattleStatus);
            List<Role> defender = GetBattler(targetMid, 10, WorkBattleType.防守, minBattleStatus);
            int attackCount = attacker.Count;
            if (attackCount == 0)
            {
                GlobalUI.Instance.TipJs.ShowAlert("无人可出战", null, true);
                return;
            }
            int defCount = defender.Count;
            // The alert is shown but the method continues: the loop is skipped and the defence
            // counts as broken, so loot is taken.
            if (defCount == 0)
            {
                GlobalUI.Instance.TipJs.ShowAlert($"【{targetMenPai.Name}】无人迎战，直接获得战利品", null, true);
            }
            int atkIndex = 0;
            int defIndex = 0;
            var tuXiBattleList = new HistoryTypeLogs(HistoryTypeLogs.TypeMuti, new List<BattleHistoryLog>());
            int winTimes = 0; // 当前角色的胜场
            double continueMinBattleStatus = minBattleStatus - 0.2;
            // The fight loop follows the same index and streak rules as TuXi.
            while (defCount != 0)
            {
                Role thisAttacker = attacker[atkIndex];
                Role thisDefender = defender[defIndex];
                GlobalUI.Instance.BattleJs.Fight(thisAttacker, thisDefender, battleHistoryLog => {
                    tuXiBattleList.Logs.Add(battleHistoryLog);
                    winTimes = battleHistoryLog.WinTimes;
                    if (winTimes > 0)
                    {
                        defIndex++;
                        // 胜场满3场，或者打赢了状态低于60%的人
                        if (winTimes == BattleSystem.MaxBattleTimes || thisAttacker.BattleStatus < continueMinBattleStatus)
                        {
                            atkIndex++;
                            winTimes = 0;
                        }
                    }
                    else if (winTimes < 0)
                    {
                        atkIndex++;
                        // 胜场满3场，或者打赢了状态低于60%的人
                        if (-winTimes == BattleSystem.MaxBattleTimes || thisDefender.BattleStatus < continueMinBattleStatus)
                        {
                            defIndex++;
                            winTimes = 0;
                        }
                    }
                    else
                    {
                        defIndex++;
                        atkIndex++;
                    }

                }, new FightExt(winTimes, false));
                if (atkIndex == attackCount)
                {
                    break;
                }
                if (defIndex == defCount)
                {
                    break;
                }
            }
            if (show)
            {
                GlobalUI.Instance.MutiBattleListJs.ShowList(tuXiBattleList.Logs);
            }


            string res = "";
            bool isPoJi = defIndex == defCount && atkIndex != attackCount;
            if (isPoJi)
            {
                res = $",击破了门派防御，掠夺了{LueDuoResource(targetId, 0.2f)}";
                if (targetMenPai.Id == MozuMenpaiID)
                {
                    targetMenPai.CloseTime += 3;
                }
                else
                {
                    targetMenPai.CloseTime += 5;
                }
            }

            // No Friendship or Surrender change follows from the result here.
            string log = $"派遣【{Name}】突袭了【{targetMenPai.Name}】" + res;

            LogData logData = new LogData()
            {
                LogType = MainLogType.战斗,
                Log = log,
                HistoryTypeLogs = tuXiBattleList,
            };

            GlobalUI.Instance.ShowMainLog(logData);
            // Every dispatch that reaches this point costs 5 Surrender whatever the outcome; the
            // early returns above cost nothing.
            ChangeSurrender(-5);
            if (targetId == MozuMenpaiID & isPoJi)
            {
                GlobalData.Instance.CommonSave.CurMoZuProgress += 10;
                GlobalUI.Instance.MainJs.ShowToast("击破了魔族防御，攻略进度+10");
            }
        }

        // 派遣门派弟子挑战神兽
        public void SendChallengeShenShou(bool show = false)
        {
            float minBattleStatus = BattleSystem.MinBattleStatusNormal;

            // The player's MenPai may always challenge; others need MinSendSurrender.
            if (!IsPlayer())
            {
                if (Surrender < MinSendSurrender)
                {
                    GlobalUI.Instance.TipJs.ShowAlert($"【{Name}】臣服度不足，无法派遣", null, true);
                    return;
                }
            }
            

            int mid = Id;
            WorldBossData bossData = GlobalData.Instance.CommonSave.BossData;
            Role boss = bossData.curBoss;
            List<Role> attacker = GetBattler(mid, 5, WorkBattleType.战斗, minBattleStatus);

            var tuXiBattleList = new HistoryTypeLogs(HistoryTypeLogs.TypeMuti, new List<BattleHistoryLog>());
            int attackCount = attacker.Count;
            if (attackCount == 0)
            {
                GlobalUI.Instance.TipJs.ShowAlert("无人可出战", null, true);
                return;
            }
            // A non-player MenPai pays 5 Surrender once anyone can fight, before any battle is
            // run.
            if (!IsPlayer())
                ChangeSurrender(-5);
            int atkIndex = 0;
            string text = "";
            bool isWin = false;
            // Attackers fight the boss in order with no carried streak, and any WinTimes of 0 or
            // more counts as a win. A loss moves on to the next attacker, and a win sets defeated,
            // which ends the loop.
            while (true)
            {
                Role thisAttacker = attacker[atkIndex];
                GlobalUI.Instance.BattleJs.Fight(thisAttacker, boss, battleHistoryLog => {
                    tuXiBattleList.Logs.Add(battleHistoryLog);
                    if (battleHistoryLog.WinTimes >= 0)
                    {
                        isWin = true;
                        text = $"【{Name}】弟子【{thisAttacker.Name}】战胜了神兽,神兽离开了";
                        int id = bossData.curBossId;
                        // Drops are rolled from the preloaded role for curBossId at the boss's
                        // level and go into the storehouse even when the sender is not the
                        // player's MenPai.
                        List<DropInfo> drops = GlobalData.Instance.PreloadRole[id].GetDrops(boss.Lv);
                        foreach (var info in drops)
                        {
                            GlobalUI.Instance.StoreHouseJs.AddItem(info.item, info.amount);
                            text += $",获得了【{info.item.itemName}】x {info.amount}";
                        }

                        // Each defeat raises that boss's stored level by 4, capped at Role.MaxLv.
                        bossData.levels[id] += 4;
                        if (bossData.levels[id] > Role.MaxLv)
                        {
                            bossData.levels[id] = Role.MaxLv;
                        }
                        bossData.defeated = true;
                        GlobalUI.Instance.WorldUIJs.ShowYaoJie();
                    }
                    else
                    {
                        atkIndex++;
                    }
                }, new FightExt(0, false));
                if (atkIndex == attackCount)
                {
                    break;
                }
                if (bossData.defeated)
                {
                    break;
                }
            }
            if (show)
            {
                GlobalUI.Instance.MutiBattleListJs.ShowList(tuXiBattleList.Logs);
            }
            if (isWin)
            {
                GlobalUI.Instance.TipJs.ShowAlert(text, null, true);
                GlobalUI.Instance.ShowMainLog(MainLogType.消息, text);
            }

        }

        // 门派内行为：掠夺其他门派资源
        public void LueDuo(Role role, int targetMid)
        {
            // With no role given, this MenPai's strongest fighter, preferring 战斗 work, is used; if
            // none can fight, nothing happens and nothing is logged.
            if (role == null)
            {
                List<Role> queue = GetBattler(Id, 1, WorkBattleType.战斗, BattleSystem.MinBattleStatusNormal);
                if (queue.Count == 0)
                {
                    return;
                }
                role = queue[0];
            }
            MenPai targetMp = GlobalData.Instance.MenPaiDic[targetMid];
            // The defender is picked with a fixed 0.6 status threshold, not MinBattleStatusNormal.
            List<Role> targetQueue = GetBattler(targetMid, 1, WorkBattleType.防守, 0.6f);
            string count = "";
            string text = "【" + Name + "】门派弟子「" + role.Name + "」对【" + targetMp.Name + "】进行掠夺";
            BattleHistoryLog bLog = null;
            // With no defender, the 0.5% loot is taken without a fight.
            if (targetQueue.Count == 0)
            {
                count = LueDuoResource(targetMid, 0.005f);
                text += "，无人抵抗，成功掠夺了"+count;
            }
            else
            {
                GlobalUI.Instance.BattleJs.Fight(role, targetQueue[0], battleHistoryLog => {
                    // Only a positive WinTimes loots; 0 or a negative value counts as being driven
                    // off.
                    if (battleHistoryLog.WinTimes > 0)
                    {
                        count = LueDuoResource(targetMid, 0.005f);
                        text += "，成功掠夺了" + count;
                    }
                    else
                    {
                        text += $"，被「{targetQueue[0].Name}」击退了";
                    }
                    bLog = battleHistoryLog;
                }, new FightExt(winTimes:0, needRender:IsPlayer()));
            }
            // The player's MenPai loses 2 Friendship with the target whether or not the loot
            // succeeded.
            if (IsPlayer())
            {
                targetMp.ChangeFriendShip(-2);
                text += "，友好度下降2";
            }

            // bLog is set only inside the fight callback, so an uncontested raid logs plain text
            // without a battle history.
            if (bLog != null)
            {
                LogData logData = new LogData()
                {
                    LogType = MainLogType.战斗,
                    Log = text,
                    HistoryTypeLogs = new HistoryTypeLogs(HistoryTypeLogs.TypeSingle, new List<BattleHistoryLog>() { bLog }),
                };
                GlobalUI.Instance.ShowMainLog(logData);
            }
            else
            {
                GlobalUI.Instance.ShowMainLog(MainLogType.战斗, text);
            }
        }

        private string LueDuoResource(int targetMid, float rate=0.005f)
        {
            // 各掠夺0.5%的资源
            MenPai targetMp = GlobalData.Instance.MenPaiDic[targetMid];
            // Random.Range with int bounds excludes the upper bound, so ran is 1, 2 or 3, picking
            // ShouDan, YaoCao or LingShi.
            int ran = UnityEngine.Random.Range(1, 4);
            int changeAmount = 0;
            string v = "";
            bool isMozu = Id == MozuMenpaiID;
            if (ran==1)
            {
                // The amount is truncated toward zero: 1000 ShouDan at 0.005 gives 5, at 0.2 gives
                // 200, and 150 at 0.005 gives 0, so nothing moves and "0" is reported.
                changeAmount = (int)(targetMp.ShouDan * rate);
                targetMp.ShouDan -= changeAmount;
                if (!isMozu)
                {
                _shouDan += changeAmount;
                }
                v = "兽丹";
            } else if (ran == 2)
            {
                changeAmount = (int)(targetMp.YaoCao * rate);
                targetMp.YaoCao -= changeAmount;
                if (!isMozu)
                {
                    _yaoCao += changeAmount;
                }
                v = "药草";
            } else 
            {
                changeAmount = (int)(targetMp.LingShi * rate);
                targetMp.LingShi -= changeAmount;
                if (!isMozu)
                {
                    _lingShi += changeAmount;
                }
                v = "灵石";
            }
            // Returns the amount followed by the resource name, for appending to log text.
            return changeAmount.ToString() + v;
        }

        // 门派内行为：挑战其他门派提升好感度
        public void Challenge(Role role, int targetMid)
        {
            // Picks a fighter the same way as LueDuo. A successful challenge raises the target's
            // Surrender and leaves Friendship unchanged.
            if (role == null)
            {
                List<Role> queue = GetBattler(Id, 1, WorkBattleType.战斗, BattleSystem.MinBattleStatusNormal);
                if (queue.Count == 0)
                {
                    return;
                }
                role = queue[0];
            }
            MenPai targetMp = GlobalData.Instance.MenPaiDic[targetMid];
            List<Role> targetQueue = GetBattler(targetMid, 1, WorkBattleType.防守, 0.6f);
            int count = 0;
            string text = "【" + Name + "】门派弟子「" + role.Name + "」对【" + targetMp.Name + "】进行挑战";
            string logText = "";
            BattleHistoryLog bLog = null;
            if (targetQueue.Count == 0)
            {
                // With nobody able to defend, the target's Surrender rises by a flat 1.
                targetMp.ChangeSurrender(1);
                text += "，无人应战，臣服度上升1";
                logText = "无人应战，臣服度上升1";
            }
            else
            {
                Role targetRole = targetQueue[0];
                GlobalUI.Instance.BattleJs.Fight(role, targetRole, battleHistoryLog => {
                    if (battleHistoryLog.WinTimes > 0)
                    {
                        count = GetChallengeSurrender(role, targetRole);
                        targetMp.ChangeSurrender(count);
                        
                        text += "，挑战成功，臣服度上升" + count.ToString();
                        logText = "挑战成功，臣服度上升" + count.ToString();
                    }
                    else
                    {
                        text += $"，被「{targetQueue[0].Name}」击败了";
                        logText = "挑战失败";
                    }
                    bLog = battleHistoryLog;
                }, new FightExt(0, IsPlayer()));
            }

            if (bLog != null)
            {
                LogData logData = new LogData()
                {
                    LogType = MainLogType.战斗,
                    Log = text,
                    HistoryTypeLogs = new HistoryTypeLogs(HistoryTypeLogs.TypeSingle, new List<BattleHistoryLog>() { bLog }),
                };
                GlobalUI.Instance.ShowMainLog(logData);
            }
            else
            {
                GlobalUI.Instance.ShowMainLog(MainLogType.战斗, text);
            }
            // The toast carries only the short result text, not the full log line.
            GlobalUI.Instance.MainJs.ShowToast(logText);
        }
        // 臣服度结算挑战
        private int GetChallengeSurrender(Role origin, Role target)
        {
            int result = 0;
            // Half the level gap plus twice the ZhanLi ratio, truncated, then clamped to 1..5. For
            // example, target Lv 12 against origin Lv 10 with ZhanLi 300 against 200 gives 1 + 3 =
            // 4. Target Lv 8 against Lv 14 with a ratio of 0.5 gives -3 + 1 = -2, which is raised
            // to 1.
            result += (int)((target.Lv - origin.Lv) / 2f + (target.ZhanLi / (float)origin.ZhanLi) * 2f);

            if (result < 1) result = 1;
            if (result > 5) result = 5;
            return result;
        }

        /// <summary>
        /// Returns up to count members of MenPai mid that exist in RoleIndex and pass
        /// CanFight(minStatus). A count of 0 returns an empty list.
        /// </summary>
        private List<Role> GetBattler(int mid, int count, WorkBattleType type, float minStatus=0.6f)
        {
            List<Role> res = new List<Role>();
            if (count == 0)
            {
                return res;
            }
            List<Role> queue = new List<Role>();
            foreach (var id in GlobalData.Instance.MenPaiDic[mid].MemberList)
            {
                if (GlobalData.Instance.RoleIndex.ContainsKey(id))
                {
                    Role r = GlobalData.Instance.RoleIndex[id];
                    if (r.CanFight(minStatus))
                    {
                        queue.Add(r);  
                    }
                    
                }
            }
            // 挑选战斗工作的且最强的几个人
            queue = queue.OrderByDescending(o => o.ZhanLi + (o.WorkBattleType == type ? 9999999:0)).ToList();
            foreach (var m in queue)
            {
                if (count == 0)
                {
                    break;
                }
                count -= 1;
                res.Add(m);
            }
            
            return res;
        }

        public bool MenPaiGive(int targetId)
        {
            //最低不应该低于2000灵石
            MenPai targetMp = GlobalData.Instance.MenPaiDic[targetId];
            // The cost tier uses the absolute Friendship, so a hostile target at -40 costs the
            // same as a friendly one at 40.
            int h = Math.Abs(targetMp._friendship);
            int consumeHigh = 2000;
            if (h >= 15)
            {
                consumeHigh = 5000;
            }
            if (h >= 30)
            {
                consumeHigh = 10000;
            }
            if (h >= 60)
            {
                consumeHigh = 20000;
            }
            // The tier is scaled by target ZhanLi over this MenPai's, never below 1. For example,
            // tier 10000 with 3000 against 2000 costs 15000, while a weaker target costs just the
            // tier.
            float rateZhanLi = targetMp.ZhanLi / (float)ZhanLi;
            if (rateZhanLi < 1)
            {
                rateZhanLi = 1;
            }
            int consume = (int)(consumeHigh * rateZhanLi);

            bool res = true;
            string text = "是否消耗"+consume.ToString()+"灵石赠予【"+targetMp.Name+"】门派，提升友好度";

            // LingShi is checked and moved only when the alert's yes-callback runs. It is then
            // transferred to the target, which gains 5 Friendship, and the MenPai list reloads.
            GlobalUI.Instance.TipJs.ShowAlert(text, new SelectYes(() => {
                if (_lingShi < consume)
                {
                    GlobalUI.Instance.MainJs.ShowToast("灵石不足");
                    res = false;
                    return;
                }
                _lingShi -= consume;
                targetMp.ChangeFriendShip(5);
                targetMp._lingShi += consume;
                GlobalUI.Instance.MainJs.ShowToast("友好度上升5");
                GlobalUI.Instance.MenPaiListJs.scrollerController.Reload();
            }), true);
            // Returns false only if the yes-callback already ran and found too little LingShi
            // before ShowAlert returned; otherwise it returns true.
            return res;

        }

        public int GetGongFa()
        {
            // Maps this MenPai's Id to a fixed value, with the 2001 entry matching MozuMenpaiID.
            // Unlisted ids return 0, and the table is rebuilt on every call.
            Dictionary<int, int> dc = new Dictionary<int, int>
                {
                    { 1000, 9100 },
                    { 1001, 9101 },
                    { 1002, 9102 },
                    { 1003, 9103 },
                    { 1004, 9104 },
                    { 1005, 9105 },
                    { 1006, 9106 },
                    { 1007, 9107 },
                    { 2001, 9108 },
                };
            if (!dc.ContainsKey(Id))
            {
                return 0;
            }
            return dc[Id];
        }

    }
}
