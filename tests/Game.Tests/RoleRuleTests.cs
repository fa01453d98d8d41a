// Role rules: realm growth, the breakthrough gate, traits, member and aptitude caps.
using System.Collections.Generic;
using System.Linq;
using Host;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.UI.Scene;
using Xunit;
using static Game.Tests.MemberAndSectTests;

namespace Game.Tests
{
    /// <summary>
    /// Each test begins a game with Start(), changes one rule's inputs directly on Role or MenPai
    /// objects, and asserts exact numbers.
    /// </summary>
    public class RoleRuleTests : GameTest
    {
        [Fact]
        public void Rule_UpLv_LifespanAndBreakRatePerStage()
        {
            Start();
            var r = new Role { Lv = 1, MaxAge = 100, Lingqi = 700 }; // no sect, gongfa or traits: plain rates
            // Runs UpLv eight times and records level, MaxAge and BreakRate after each step, which
            // covers two whole realms and the first step of a third. The MaxAge steps (+50, +50,
            // +200, +100 … +400, +150) imply yearly bases of 200, 400 and 600 for the first three
            // realms, taken from the level reached.
            var seen = Enumerable.Range(0, 8).Select(_ => { r.UpLv(); return (r.Lv, r.MaxAge, r.BreakRate); }).ToList();
            // sub-stages add MaxYear[main realm] / 4 and reset the rate to 90; 圆满 (Lv % 4 == 0) adds it whole, rate 5
            Assert.Equal(new[] { (2, 150, 90), (3, 200, 90), (4, 400, 5), (5, 500, 90), (6, 600, 90), (7, 700, 90), (8, 1100, 5), (9, 1250, 90) }, seen);
            // UpLv clears the spirit energy, however much was stored.
            Assert.Equal(0, r.Lingqi);
        }

        [Fact]
        public void Rule_Break_HonoursLvLimitAndMaxLv()
        {
            Start();
            var o = Data.MenPaiDic[Player.Id + 1].GetMasterRole(); // another sect's: breaks without a roll
            // The role is then set to Lv 15 with one point over that level's maximum, the least
            // that allows a breakthrough attempt.
            int age = o.MaxAge;
            (o.Lv, o.Lingqi) = (15, Data.GetMaxLingQi(15) + 1);
            // The wait commands pass time only while the clock runs.
            Data.StopTime = false;
            Run("wait 1");
            // Lv 16 ends a realm (16 % 4 == 0), so the fourth realm's whole 800 years are added
            // and the rate drops to 5.
            Assert.Equal((16, 0, age + 800, 5), (o.Lv, o.Lingqi, o.MaxAge, o.BreakRate));
            o.Lingqi = Data.GetMaxLingQi(16) + 1;
            Run("wait 2");
            Assert.Equal((16, Data.GetMaxLingQi(16) + 1), (o.Lv, o.Lingqi)); // LvLimit 16 at the start
            Data.CommonSave.LvLimit = 40;
            o.Lv = 35;
            Assert.True(o.CanBreak());
            // Role.MaxLv blocks a breakthrough by itself, even with LvLimit raised to 40.
            o.Lv = Role.MaxLv;
            Assert.False(o.CanBreak());
        }

        [Fact]
        public void Rule_Features_CapOfThreeAndInheritance()
        {
            Start();
            var r = Player.GetMasterRole();
            r.FeatureIds = new List<int> { 2002, 3007 };
            // With two traits a new one is simply appended, and an alert names the role.
            r.GetFeatureById(3008);
            Assert.Equal(new[] { 2002, 3007, 3008 }, r.FeatureIds);
            Assert.StartsWith($"【{r.Name}】获得了【", Alert);
            // At the cap a new trait still goes in and replaces exactly one of the three old ones;
            // which one is not checked.
            r.GetFeatureById(4001);
            Assert.Equal(3, r.FeatureIds.Count);
            Assert.Contains(4001, r.FeatureIds);
            Assert.Equal(2, r.FeatureIds.Intersect(new[] { 2002, 3007, 3008 }).Count());

            // traits above 5000 pass to children only from month 1200 on; a child keeps at most 3
            Role father = new() { FeatureIds = { 5005 } }, mother = new() { FeatureIds = { 5009 } };
            foreach (var month in new[] { 0, 1200 })
            {
                Data.CommonInt["month"] = month;
                // Every child already holds three traits, so an inherited trait can only arrive by
                // replacing one; thirty children give the random inheritance many chances to show.
                var kids = Enumerable.Range(0, 30).Select(_ => new Role { FeatureIds = { 2002, 3007, 3008 } }).ToList();
                kids.ForEach(c => c.ExtendFeatures(father, mother));
                Assert.All(kids, c => Assert.Equal(3, c.FeatureIds.Count));
                var got = kids.SelectMany(c => c.FeatureIds).ToHashSet();
                Assert.Equal(month >= 1200, got.Contains(5005) && got.Contains(5009));
                // At month 0 the union stays the children's own three ids, so nothing was
                // inherited.
                Assert.Equal(month >= 1200, got.Count > 3);
            }
        }

        [Fact]
        public void Rule_Join_MemberCapsByBuildingLevel()
        {
            Start();
            var lv = Data.CommonSave.BuildingLv;
            // Select is deferred, so each level is set while Assert.Equal enumerates it; level 4
            // would give 36, which is held to the same 30 as level 3.
            var caps = new[] { 1, 2, 3, 4 }.Select(l => { lv[BuildingType.门派] = l; return Player.GetMaxCountByLv(); });
            Assert.Equal(new[] { 18, 24, 30, 30 }, caps); // 12 + 6 × Lv, at most MaxMenPaiRoleCount
            lv[BuildingType.门派] = 1;
            // Seventeen random members plus the master fill the level-1 cap of 18.
            Player.AddRandomNum(1, 17);
            var extra = new Role();
            extra.GenerateRandomToRoleIndex();
            Assert.False(Player.Join(extra));
            Assert.Equal(("门派人数达到上限，请提升门派等级", 0, 18), (Alert, extra.MenPaiId, Player.MemberList.Count));
            // Passing true skips the cap, so the sect now holds one more member than its level
            // allows.
            Assert.True(Player.Join(extra, true)); // forced joins pass the cap
            Assert.Equal(19, Player.MemberList.Count);

            lv[BuildingType.门派] = 4;
            // Twenty more would reach 39, but the count stops at MaxMenPaiRoleCount.
            Player.AddRandomNum(1, 20);
            Assert.Equal(MenPai.MaxMenPaiRoleCount, Player.MemberList.Count);
            Assert.False(Player.Join(new Role()));
            // Unlike the level-cap message, this one has no upgrade hint.
            Assert.Equal("门派人数达到上限", Alert);
            var other = Data.MenPaiDic[Player.Id + 1];
            // The other sect starts with its master alone, so 31 more make 32.
            other.AddRandomNum(1, 31);
            Assert.Equal(32, other.MemberList.Count); // no cap on other sects
        }

        [Fact]
        public void Rule_PassiveSkill_WithoutItsElementKeepsSixTenthsOfTheBoost()
        {
            Start();
            var r = Member(1);
            (r.Lv, r.LingGen, r.SkillIds) = (20, new List<string> { "水" }, new List<int>());
            // With a water-only root and no skills, this is the baseline attack without any
            // passive boost.
            double atk = r.GetAtk();
            r.SkillIds.Add(4402); // 炎魔之心 (火): 攻击 ×1.12
            // The ±2 band absorbs rounding; a baseline of 1000 should read about 1072 here.
            Assert.InRange(r.GetAtk(), atk * 1.072 - 2, atk * 1.072 + 2); // 1 + 0.12 × 0.6
            r.LingGen.Add("火");
            Assert.InRange(r.GetAtk(), atk * 1.12 - 2, atk * 1.12 + 2);
        }

        [Fact]
        public void Rule_AptitudeCaps_OnPillUse()
        {
            Start();
            var r = Member(1);
            (r.QiLi, r.QiLi2, r.TiZhi, r.TiZhi2, r.WuXing, r.WuXing2, r.LingQiao, r.LingQiao2) = (140, 9, 30, 0, 30, 0, 30, 0);
            // QiLi 140 plus QiLi2 9 is 149, one below the single-attribute cap.
            var house = GlobalUI.Instance.StoreHouseJs;
            house.AddConsumeItemById(1204, 3); // 大力丹: 后天气力 +2
            // Opens the pill in the equipment panel, presses use, then picks the member's row by
            // its place in Data.CurRoles, and returns the host output of that last click.
            string Use()
            {
                Scene.Get<EquipUI>("Equip").ShowConsumableItem((ConsumableItem)house.GetItem(1204));
                Run("click Equip/btnUse");
                return Run($"click MemberList/Scroller/Member{Data.CurRoles.IndexOf(r)}/btnSelect");
            }
            Assert.Contains("toast: 该资质已达上限", Use());
            // The pill's +2 is cut to +1, which lands exactly on 150.
            Assert.Equal((140, 10), (r.QiLi, r.QiLi2)); // one attribute at most MaxSingleAttrValue 150
            (r.QiLi, r.QiLi2, r.TiZhi, r.WuXing, r.LingQiao) = (100, 0, 150, 150, 99); // total 499
            // No acquired points on the other three attributes, so the total is 100 + 150 + 150 +
            // 99 = 499, and the pill's +2 is again cut to +1.
            Assert.Contains("toast: 总资质已达上限", Use());
            Assert.Equal((1, 500), (r.QiLi2, r.GetTotalZiZhi())); // all at most MaxTotalAttrValue 500
            // Both clamped uses still consumed a pill, which leaves one of three.
            Assert.Equal(1, house.GetItem(1204).ItemNum);
        }
    }
}
