// Battle rules (BattleSystem, BattleLogic, BattleUnit) on roles built for the case, fought through
// GlobalUI.BattleJs.Fight as the game does; test-only features force the outcomes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Script.Battle;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using UnityEngine;
using Xunit;
using static Game.Tests.EventAndBattleTests;

namespace Game.Tests
{
    public class BattleRuleTests : GameTest, IDisposable
    {
        /// <summary>
        /// Attribute type ids passed to F to build test features; JianRen is also matched against
        /// ExtLogs entry types in the death-effects test.
        /// </summary>
        const int Atk = 101, Hp = 103, Cri = 104, Eva = 105, Hit = 106, Counter = 312, SelfBoom = 316, JianRen = 317;
        /// <summary>
        /// Index of every feature F registered in the shared Data.PreloadFeature, so Dispose can
        /// remove them and they do not carry over into later tests.
        /// </summary>
        readonly List<int> _features = new();

        /// <summary>
        /// Each test gets a freshly started game with Data.StopTime set, so nothing but the test
        /// itself moves the game on.
        /// </summary>
        public BattleRuleTests()
        {
            StartGame();
            Data.StopTime = true;
        }

        /// <summary>
        /// Removes the test features first, then runs the inherited teardown. The unqualified
        /// Dispose() binds to the base member, because an explicit interface implementation cannot
        /// be called by its simple name, so it does not recurse.
        /// </summary>
        void IDisposable.Dispose()
        {
            foreach (var id in _features) Data.PreloadFeature.Remove(id);
            Dispose();
        }

        /// <summary>
        /// Each call gets the next free index: 990000 for the first, then 990001, and so on. The
        /// feature has one attribute, rarity 1, and any StateRate entries it is given, and it is
        /// registered before its index is returned. The default 加 operator adds the value to the
        /// attribute.
        /// </summary>
        int F(int type, float value, OperatorStr op = OperatorStr.加, params StateRate[] states)
        {
            var f = ScriptableObject.CreateInstance<RoleFeature>();
            (f.index, f.featureName, f.ItemRarity, f.StateRate) = (990000 + _features.Count, "测试", 1, states.ToList());
            f.Attribute.Add(new ObjectAttribute { type = type, operatorStr = op, value = value });
            Data.PreloadFeature[f.index] = f;
            _features.Add(f.index);
            return f.index;
        }

        /// <summary>
        /// The same with the 乘 operator. Times(Hp, 20) is used throughout to make a unit last long
        /// enough for several exchanges.
        /// </summary>
        int Times(int type, float v) => F(type, v, OperatorStr.乘);

        // Only the basic attack and the given features.
        static Role Fit(Role r, int lv, params int[] features)
        {
            // Mutates and returns the role it is given. The level, feature list, bloodline, pet
            // and the three equipment slots are all overwritten, and BattleStatus is set to 1, so
            // random gear cannot change the numbers being checked.
            r.SkillIds.Clear();
            (r.Lv, r.FeatureIds, r.XueMaiId, r.Pet, r.Weapon, r.Armor, r.FaBao, r.BattleStatus) = (lv, features.ToList(), 0, null, null, null, null, 1);
            return r;
        }

        /// <summary>
        /// The random generation only supplies a base role of level lv; Fit then strips it to the
        /// features named.
        /// </summary>
        static Role Fighter(int lv, params int[] features)
        {
            var r = new Role();
            r.GenerateRandomToRoleIndex(lv);
            return Fit(r, lv, features);
        }

        /// <summary>
        /// Relies on the completion callback having run by the time BattleJs.Fight returns, because
        /// the log is read straight away. FightExt carries the starting win streak and whether the
        /// battle panel is drawn.
        /// </summary>
        static BattleHistoryLog Fight(Role player, Role enemy, int wins = 0, bool render = false)
        {
            BattleHistoryLog got = null;
            GlobalUI.Instance.BattleJs.Fight(player, enemy, l => got = l, new FightExt(wins, render));
            return got;
        }

        // GetDamage before the ±8% roll, crit and level bonus, for atk*k with no element, states or traits.
        static double Base(BattleUnit o, BattleUnit t, double k)
        {
            double d = k * o.Atk;
            d = (d * d - d) / (t.Def * 2 + d);
            if (d / t.Def > 10) d *= 0.75;
            else if (d / t.Def > 5) d *= 0.8;
            if (t.Def / o.Atk > 2) d *= 0.85;
            if (t.Def / o.Atk > 3) d *= 0.9;
            if (d / t.Def < 1) d *= 1.2;
            return d;
        }

        /// <summary>
        /// Bounds are truncated to int and widened by one on each side, so the int DamageValue can
        /// round either way and still pass.
        /// </summary>
        static void InRange(BattleSkillLog l, double lo, double hi) => Assert.InRange(l.DamageValue, (int)lo - 1, (int)hi + 1);

        // The unit's basic attacks outside clashes (at least one).
        static List<BattleSkillLog> Hits(BattleHistoryLog h, BattleUnit from)
        {
            // EndType 0 excludes the closing entries, which carry EndType 2 or 4 in the tests
            // below. CollisionType 无 keeps out basic attacks that ended in a clash.
            var l = h.SkillLogs.Where(l => l.OriginUnit == from && l.SkillId == 1101 && l.CollisionType == CollisionType.无 && l.EndType == 0).ToList();
            // Without this check an empty list would let the Assert.All calls that follow pass
            // without testing anything.
            Assert.NotEmpty(l);
            return l;
        }

        [Fact]
        public void Rule_Battle_DamageCritAndLowerRealmPenalty()
        {
            // The player always crits (暴击 far above the target's 0.18 + Eva/50); the enemy, a realm lower, never does and deals ×0.8.
            var h = Fight(Fighter(5, F(Cri, 10), F(Hit, 10), Times(Hp, 20)), Fighter(4, F(Hit, 10), Times(Hp, 20)));
            var (p, e) = (h.Player, h.Enemy);
            // Same realm gives a level bonus of 1. The realm-lower enemy gets 0.8.
            Assert.Equal((1f, 0.8f), (p.LvBonus, e.LvBonus));
            // Computed from the units as they stand after the fight, which is why Atk and Def must
            // not change during it.
            double b = Base(p, e, 1), c = Base(e, p, 1);
            // Each player hit is a crit: Base × 1.5 within the ±8% roll.
            Assert.All(Hits(h, p), l => { Assert.True(l.IsCri && !l.IsEva); InRange(l, b * 0.92 * 1.5, b * 1.08 * 1.5); });
            Assert.All(Hits(h, e), l => { Assert.False(l.IsCri || l.IsEva); InRange(l, c * 0.92 * 0.8, c * 1.08 * 0.8); });
        }

        [Fact]
        public void Rule_Battle_EvasionReadsTheTargetsEva()
        {
            // Eva 10 on the player makes every enemy basic attack a dodge dealing 0. The player
            // has no evasion of its own and must land at least one hit.
            var h = Fight(Fighter(3, F(Eva, 10)), Fighter(3));
            Assert.All(Hits(h, h.Enemy), l => Assert.True(l.IsEva && l.DamageValue == 0));
            Assert.Contains(Hits(h, h.Player), l => !l.IsEva && l.DamageValue > 0);
        }

        [Fact]
        public void Rule_Battle_CounterAttackFollowsAHitAndIsNeverCountered()
        {
            // Both sides counter, and the 20× HP keeps the fight going through many exchanges.
            var h = Fight(Fighter(3, F(Counter, 2), F(Hit, 10), Times(Hp, 20)), Fighter(3, F(Counter, 2), F(Hit, 10), Times(Hp, 20)));
            var logs = h.SkillLogs;
            Assert.Contains(logs, l => l.SkillId == 1104);
            for (int i = 0; i + 1 < logs.Count; i++)
            {
                // A counter (1104) is never itself answered by a counter.
                Assert.False(logs[i].SkillId == 1104 && logs[i + 1].SkillId == 1104);
                // Only a landed basic attack that leaves its target alive is required to draw a
                // counter.
                if (logs[i].SkillId != 1101 || logs[i].IsEva || logs[i].TargetHp <= 0) continue;
                var c = logs[i + 1];
                // The counter comes from the unit that was hit and targets the attacker.
                Assert.Equal((1104, logs[i].TargetUnit, logs[i].OriginUnit), (c.SkillId, c.OriginUnit, c.TargetUnit));
            }
        }

        [Fact]
        public void Rule_Battle_DeathEffects_SelfDestructAndLastBreath()
        {
            // A dying unit with 316 blows up at its killer with atk*rate (skill 1103), right after the killing blow.
            var h = Fight(Fighter(1, Times(Atk, 50), F(Hit, 10), Times(Hp, 20)), Fighter(1, F(SelfBoom, 0.5f), F(Hit, 10)));
            int at = h.SkillLogs.FindIndex(l => l.SkillId == 1103);
            // Being above 0 also proves a killing blow precedes the explosion.
            Assert.True(at > 0);
            var (kill, boom) = (h.SkillLogs[at - 1], h.SkillLogs[at]);
            // The killing blow is the player's basic attack and leaves the enemy at 0 HP. The
            // explosion goes from the enemy to the player.
            Assert.Equal((h.Enemy, h.Player, 1101, h.Player, 0), (boom.OriginUnit, boom.TargetUnit, kill.SkillId, kill.OriginUnit, kill.TargetHp));
            // k 0.5 matches the 316 rate of 0.5. Both units are level 1, so no level or crit
            // factor applies and the range is just ±8%.
            double b = Base(h.Enemy, h.Player, 0.5);
            InRange(boom, b * 0.92, b * 1.08);
            Assert.Equal(1, h.WinTimes);

            // 剑刃/坚韧 (317) n: the unit keeps 1 HP the first n times it falls, then falls.
            h = Fight(Fighter(1, F(JianRen, 2)), Fighter(1, Times(Atk, 50), F(Hit, 10)));
            var saves = h.SkillLogs.Where(l => l.ExtLogs.Any(x => x.Type == JianRen)).Select(l => l.TargetUnit);
            // With n = 2 and an enemy at 50× attack, the player is saved exactly twice, then
            // falls: it ends at 0 HP and the result is a loss (-1).
            Assert.Equal((-1, 0, 2), (h.WinTimes, h.Player.CurrentHp, saves.Count(u => u == h.Player)));
            // Every save in the log belongs to the player; the enemy never triggers one.
            Assert.Equal(2, saves.Count());
        }

        [Fact]
        public void Rule_Battle_WinStreakAndHurtOnlyTheLoser()
        {
            // One hit feature, shared by the strong side in every fight of this test.
            int hit = F(Hit, 10);
            var strong = Fighter(20, hit);
            // Recorded before the fight to prove the winner's lifespan is untouched.
            int age = strong.MaxAge;
            var h = Fight(strong, Fighter(1), wins: -2); // a win after losses starts at 1
            Assert.Equal((1, Role.HurtTypeNone, age), (h.WinTimes, h.PlayerAfterStatus, strong.MaxAge));
            // The last entry (EndType 2) is the player's. The beaten enemy's role is left at
            // BattleStatus 0.
            Assert.Equal((2, h.Player, 0f), (h.SkillLogs.Last().EndType, h.SkillLogs.Last().OriginUnit, h.Enemy.Soul.BattleStatus));
            // A win from a streak of 2 reaches BattleSystem.MaxBattleTimes.
            Assert.Equal(BattleSystem.MaxBattleTimes, Fight(strong, Fighter(1), wins: 2).WinTimes);
            var weak = Fighter(1);
            age = weak.MaxAge;
            h = Fight(weak, Fighter(20, hit), wins: 3); // a loss after wins starts at -1
            Assert.Equal((-1, Role.HurtTypeNone), (h.WinTimes, h.EnemyAfterStatus));
            // The loser's lifespan cut depends on the hurt it received: a fifth for HurtTypeZhong,
            // a tenth for HurtTypeQing, nothing otherwise. For example, age 100 with HurtTypeZhong
            // leaves 80.
            int cut = h.PlayerAfterStatus == Role.HurtTypeZhong ? age / 5 : h.PlayerAfterStatus == Role.HurtTypeQing ? age / 10 : 0;
            Assert.Equal(age - cut, weak.MaxAge);
            // A loss after a loss deepens the streak: -1 becomes -2.
            Assert.Equal(-2, Fight(Fighter(1), Fighter(20, hit), wins: -1).WinTimes);
        }

        [Fact]
        public void Rule_Battle_1500ActionsEndInADrawUnhurt()
        {
            // Every attack is dodged and the player's far larger damage always wins a clash (no burst): nobody falls.
            var (p, e) = (Fighter(1, Times(Atk, 10), F(Eva, 10)), Fighter(1, F(Eva, 10)));
            var (pAge, eAge) = (p.MaxAge, e.MaxAge);
            // Rendering is on so the battle log text exists for the final check. The streak of 2
            // shows that a draw resets it.
            var h = Fight(p, e, wins: 2, render: true);
            // EndType 4 marks the draw entry.
            Assert.Equal(4, h.SkillLogs.Last().EndType);
            Assert.Equal((0, Role.HurtTypeNone, Role.HurtTypeNone, pAge, eAge), (h.WinTimes, h.PlayerAfterStatus, h.EnemyAfterStatus, p.MaxAge, e.MaxAge));
            // Both units end at full HP after exactly 1500 basic attacks.
            Assert.Equal((h.Player.MaxHp, h.Enemy.MaxHp, 1500), (h.Player.CurrentHp, h.Enemy.CurrentHp, h.SkillLogs.Count(l => l.SkillId == 1101)));
            Assert.Contains("双方大战了1500回合，仍未分胜负", Txt(B + "textBattleLog"));
        }

        [Fact]
        public void Rule_Battle_DamageStateTicksOnTheTarget()
        {
            // 灼烧 on every hit: each tick = (int)(caster's Atk × 0.2) × the steps passed, at most its duration (4).
            var burn = Data.PreloadSkill[2401].stateRate[0].State;
            // The state rides on the hit feature with rate 2. The enemy's 20× HP keeps it alive
            // long enough for ticks to appear.
            var h = Fight(Fighter(5, F(Hit, 10, OperatorStr.加, new StateRate { State = burn, rate = 2 })), Fighter(5, Times(Hp, 20)));
            // The unit of damage each tick must be a whole multiple of. It must be above 0, or the
            // modulo below would divide by zero.
            int per = (int)(h.Player.Atk * burn.damageRate);
            var dots = h.SkillLogs.Where(l => l.IsDot).ToList();
            Assert.True(per > 0 && dots.Count > 0);
            Assert.All(dots, l =>
            {
                Assert.Equal((h.Enemy, 0), (l.TargetUnit, l.ExtLogs[0].Value % per));
                // The multiplier of a single tick lies between 1 and the state's duration.
                Assert.InRange(l.ExtLogs[0].Value / per, 1, burn.duration);
            });
        }

        [Fact]
        public void Rule_Battle_ComboCountAndClashWindowStartAfresh()
        {
            // A combo skill whose roll fails starts its next choice at one combo, not where it stopped.
            var s = ScriptableObject.CreateInstance<RoleSkill>();
            (s.index, s.skillName, s.type, s.itemRarity, s.damageExpression) = (990100, "测试连击", SkillTypes.伤害, 1, "atk*1");
            (s.comboMaxTime, s.comboRate, s.comboUp) = (3, 1, 2);
            Data.PreloadSkill[s.index] = s;
            try
            {
                var r = Fighter(1);
                r.SkillIds.Add(s.index);
                var u = new BattleUnit();
                u.Load(r, 0);
                var combo = u.BattleSkills.Single(b => b.BaseInfo == s);
                // Pops until the combo skill is the current one. The cap of 100 stops the loop if
                // it never comes up.
                for (int i = 0; i < 100 && u.CurSkill != combo; i++) u.PopSkill();
                // With a rate of 1 the next pop continues the combo, so the count reaches 2.
                u.PopSkill();
                Assert.Equal((combo, 2), (u.CurSkill, combo.CurComboTime));
                // From now on every combo roll fails.
                s.comboRate = 0;
                // This pop leaves the combo, so the loop below has to pick the skill afresh.
                u.PopSkill();
                for (int i = 0; i < 100 && u.CurSkill != combo; i++) u.PopSkill();
                // The count restarts at 1, not at 2 or 3.
                Assert.Equal((combo, 1), (u.CurSkill, combo.CurComboTime));
            }
            finally { Data.PreloadSkill.Remove(s.index); }

            // 释放时间 (305) ×0.5 on both sides narrows the clash window to 0.05 in every fight, not further each time.
            var window = typeof(BattleSystem).GetField("_collisionTime", BindingFlags.NonPublic | BindingFlags.Instance);
            int slow = Times(305, 0.5f);
            Fight(Fighter(3, slow), Fighter(3, slow));
            Assert.Equal(0.05f, (float)window.GetValue(GlobalUI.Instance.BattleJs), 4);
            // A second identical fight must give the same 0.05. If the ×0.5 were applied to the
            // stored value again, this read would be smaller.
            Fight(Fighter(3, slow), Fighter(3, slow));
            Assert.Equal(0.05f, (float)window.GetValue(GlobalUI.Instance.BattleJs), 4);
        }

        [Fact]
        public void Rule_Battle_SeveralTermDamageExpressionUsesItsAttackFactor()
        {
            var s = ScriptableObject.CreateInstance<RoleSkill>();
            (s.index, s.skillName, s.type, s.damageExpression) = (990101, "测试", SkillTypes.伤害, "道法属性*4 + 攻击*0.9");
            Data.PreloadSkill[s.index] = s;
            try
            {
                var u = new BattleUnit();
                u.Load(Fighter(5), 0);
                // Only the attack term counts: 0.9 × Atk, to 3 decimal places. The 道法属性 term is
                // not added.
                Assert.Equal(u.Atk * 0.9, BattleLogic.Instance.DamageExpression(u, new BattleSkill(s, u.Soul)), 3);
                // The skill tooltip shows the same single term as a percentage.
                Run("call Tips ShowSkill 990101");
                Assert.Equal("伤害：90%攻击伤害", Txt("Tips/Panel/Skill/Panel/Attr/Damage"));
            }
            finally { Data.PreloadSkill.Remove(s.index); }
        }

        [Fact]
        public void Rule_Battle_RaidAttackerStopsAtMaxBattleTimes()
        {
            var player = Data.GetPlayerMenPai();
            // The defending sect is the one with the next id after the player's.
            var target = Data.MenPaiDic[player.Id + 1];
            int hit = F(Hit, 10);
            // One random member is added to the attackers and six to the defenders, the counts the
            // comment below relies on.
            player.AddRandom();
            for (int i = 0; i < 6; i++) target.AddRandom();
            // Level-20 attackers with sure hits against stripped level-1 defenders, so every fight
            // is a win.
            player.GetSortMemberList(0).ForEach(r => Fit(r, 20, hit));
            target.GetSortMemberList(0).ForEach(r => Fit(r, 1));
            player.TuXi(target.Id, true);
            // One scene step lets the raid results reach the list panel.
            Host.Scene.Step();
            Assert.True(On("MutiBattleList"));
            // Each of the 2 attackers beats 3 (MaxBattleTimes) of the 7 defenders, then the next one goes.
            var rows = Enumerable.Range(0, 6).Select(i => $"MutiBattleList/Scroller/Fight{i}/").ToList();
            // Two attackers × 3 wins give exactly six rows. The seventh defender is never fought.
            Assert.False(On("MutiBattleList/Scroller/Fight6"));
            Assert.All(rows, r => Assert.Contains("胜", Txt(r + "result")));
            // The streak marker shows on the 3rd and 6th rows only, where an attacker's streak
            // reaches the maximum.
            Assert.Equal(new[] { false, false, true, false, false, true }, rows.Select(r => On(r + "playerWinTimes")));
            // A different attacker takes over right after the first reaches its cap.
            Assert.NotEqual(Txt(rows[2] + "playerName"), Txt(rows[3] + "playerName"));
        }
    }
}
