// The start, new game, good start, mode tip, the clock, the main log, tips and toast, help texts and
// hostile sects, driven as the host drives the game.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Drives the game through host commands (call, click, type, toggle, wait) and checks scene
    /// texts, log rows and Data; its helpers are also used by other test classes.
    /// </summary>
    public class StartAndClockTests : GameTest
    {
        /// <summary>
        /// The start screen's cycle order. With 五行门 (index 7) chosen, the player's sect becomes
        /// 1007 and the first seven names fill 1000 to 1006.
        /// </summary>
        static readonly string[] SectNames = { "幻岛", "无忧谷", "血煞殿", "幽冥府", "丹鼎阁", "器宗", "迦蓝", "五行门" };

        internal static MenPai Player => Data.GetPlayerMenPai();

        // Lets n months pass quickly (one a frame); returns the months that passed.
        internal static int Months(int n)
        {
            // The finally puts back 1.5 even if waiting throws, so later tests run at normal
            // speed; the count returned is 0 while StopTime holds.
            Data.MonthTime = 0.1f;
            try { return Scene.WaitMonths(n); }
            finally { Data.MonthTime = 1.5f; }
        }

        // The texts of each shown row of a list.
        internal static List<string> Rows(string list) => Scene.Children(Scene.Find(list)).Where(r => r.activeSelf)
            .Select(r => string.Join(" ", r.GetComponentsInChildren<Text>().Select(t => Commands.Clean(t.text)))).ToList();

        /// <summary>
        /// Clean is applied so assertions compare plain text; callers that need the raw text read
        /// the component directly.
        /// </summary>
        static string Text(string path) => Commands.Clean(Scene.Get<Text>(path).text);
        /// <summary>
        /// The property pattern also yields false when nothing is found at that path.
        /// </summary>
        static bool Shown(string path) => Scene.Find(path) is { activeInHierarchy: true };

        /// <summary>
        /// Traits and gear are stripped so a new member's numbers follow only the rule under test.
        /// </summary>
        static Role AddMember(MenPai mp)
        {
            var r = mp.AddRandom();
            r.FeatureIds.Clear();
            (r.Weapon, r.Armor, r.FaBao, r.Pet) = (null, null, null, null);
            return r;
        }

        [Fact]
        public void Start_ContinuesTheSaveWithNewGameHidden()
        {
            // Before StartGame the start panel is up, events are already preloaded and no sects
            // exist.
            Assert.True(Shown("NewGame"));
            Assert.Contains(310001, Data.PreloadEvent.Keys);
            Assert.Empty(Data.MenPaiDic);
            StartGame();
            Months(12);
            // Both changes come after the yearly save at month 12, so a rebuild that continues the
            // save must undo them.
            Player.Name = "改名";
            Data.CommonInt["month"] = 99;

            Scene.Build();
            Assert.False(Shown("NewGame"));
            // Ten sects: the eight named ones plus the new-role and demon entries.
            Assert.Equal((12, 10, "青云门"), (Scene.Month, Data.MenPaiDic.Count, Player.Name));
            // Each current event has its own shown row.
            Assert.Equal(Data.CurrentEvents.Count, Rows("EventList").Count);
            Assert.Equal(1, Months(1));
        }

        // A game continued right after BeginGame is the one begun (mode, items, first event), not a half-made one.
        [Fact]
        public void Rule_Start_NoHalfMadeGameIsContinued()
        {
            StartGame("T2");
            var items = Data.ItemList.Count;
            Scene.Build();
            // Either outcome passes, but a continued game must carry the mode, kit and first event
            // of the one begun.
            if (!Shown("NewGame"))
            {
                Assert.Equal(GameModeType.普通, Data.CommonSave.GameMode);
                Assert.Equal(items, Data.ItemList.Count);
                Assert.Equal(310001, Data.CurrentEvents.Single().Index);
            }
            else Assert.Empty(Data.MenPaiDic);
        }

        [Fact]
        public void NewGame_NextModeNameAndBeginGame()
        {
            for (int i = 1; i <= 8; i++)
            {
                // Next 1 steps forward; at i = 8 the index wraps to 0.
                Run("call NewGame Next 1");
                Assert.Equal(SectNames[i % 8], Text("NewGame/textName"));
                // The description is compared raw, without Clean.
                Assert.Equal(Data.MenPaiInfos[i % 8].Des, Scene.Get<Text>("NewGame/textDes").text);
            }
            // Next 0 steps back, here from index 0 to 7.
            Run("call NewGame Next 0");
            Assert.Equal("五行门", Text("NewGame/textName"));

            // No name has been typed yet, so BeginGame refuses and builds nothing.
            Assert.Contains("tips: 请填写门派名称", Run("call NewGame BeginGame"));
            Assert.True(Shown("NewGame"));
            Assert.Empty(Data.MenPaiDic);

            // T2 picks 普通 mode; the chosen origin 五行门 is index 7, hence sect id 1007.
            Assert.Contains("closed: NewGame", StartGame("T2", "青云门"));
            Assert.Equal((GameModeType.普通, 1007, "青云门", "五行门", 1000), (Data.CommonSave.GameMode, Data.PlayerMenPaiId, Player.Name, Player.ComeFrom, Player.LingShi));
            // Sorting puts NewRoleMenpaiID before and MozuMenpaiID after the eight ids 1000 to
            // 1007.
            Assert.Equal(Enumerable.Range(1000, 8).Prepend(MenPai.NewRoleMenpaiID).Append(MenPai.MozuMenpaiID), Data.MenPaiDic.Keys.OrderBy(k => k));
            Assert.Equal(SectNames.Take(7), Enumerable.Range(1000, 7).Select(id => Data.MenPaiDic[id].Name));
            Assert.Equal(("新弟子", "魔族"), (Data.MenPaiDic[MenPai.NewRoleMenpaiID].Name, Data.MenPaiDic[MenPai.MozuMenpaiID].Name));
            // Each named sect starts with exactly one member, its master.
            Assert.All(Enumerable.Range(1000, 8), id => Assert.Equal(Data.MenPaiDic[id].MasterId, Assert.Single(Data.MenPaiDic[id].MemberList)));
            // 普通: two of each part at rarity 1, five breakthrough pills, two rarity-1 pets.
            Assert.Equal(new[] { 1101, 1101, 2101, 2101, 3101, 3101 }, Data.ItemList.OfType<Equip>().Select(e => e.ItemId));
            Assert.Equal(5, Data.ItemList.OfType<ConsumableItem>().Single(c => c.ItemId == 1101).ItemNum);
            Assert.Equal(new[] { (1001, 1), (1002, 1) }, Data.ItemList.OfType<Pet>().Select(p => (p.ItemId, p.ItemRarity)));
            Assert.Equal(310001, Data.CurrentEvents.Single().Index);
        }

        [Fact]
        public void Rule_NewGame_RelaxedModeStartingKit()
        {
            StartGame("T1");
            Assert.Equal(GameModeType.休闲, Data.CommonSave.GameMode);
            Assert.Equal(new[] { 1201, 1202, 2201, 2202, 3201, 3202 }, Data.ItemList.OfType<Equip>().Select(e => e.ItemId));
            Assert.Equal(new[] { (1101, 10), (1102, 10), (1103, 10) }, Data.ItemList.OfType<ConsumableItem>().Select(c => (c.ItemId, c.ItemNum)));
            Assert.Equal(new[] { (1001, 2), (1002, 2) }, Data.ItemList.OfType<Pet>().Select(p => (p.ItemId, p.ItemRarity)));
            // 休闲 starts with two members and 5000 of each resource.
            Assert.Equal(2, Player.MemberList.Count);
            Assert.Equal((5000, 5000, 5000), (Player.LingShi, Player.ShouDan, Player.YaoCao));
            // Checked on every non-player entry, the new-role and demon sects included.
            Assert.All(Data.MenPaiDic.Values.Where(m => !m.IsPlayer()), m => Assert.Equal(20, m.Friendship));
        }

        [Fact]
        public void GoodStart_AddsTheEliteMember()
        {
            // The name is typed and the mode toggled before GoodBegin, as a player would do.
            Run("type NewGame/textFieldName 青云门");
            Run("toggle NewGame/toggleGroup/T2");
            Assert.Contains("closed: NewGame", Run("call NewGame GoodBegin"));
            Assert.Equal(2, Player.MemberList.Count);
            var elite = Player.GetSortMemberList(0).Single(r => r.RoleId != Player.MasterId);
            // The elite has 30 in each aptitude and 5 in each acquired one.
            Assert.Equal(new[] { 30, 30, 30, 30, 5, 5, 5, 5 }, new[] { elite.QiLi, elite.TiZhi, elite.WuXing, elite.LingQiao, elite.QiLi2, elite.TiZhi2, elite.WuXing2, elite.LingQiao2 });
            Assert.Equal(3, elite.FeatureIds.Count);
            // One trait comes from each of three pools, in pool order.
            Assert.Contains(elite.FeatureIds[0], new[] { 5009, 5010, 5005, 4018 });
            Assert.Contains(elite.FeatureIds[1], new[] { 4001, 4004, 4013, 4003, 3008 });
            Assert.Contains(elite.FeatureIds[2], new[] { 3015, 3035, 3032, 3007 });
            // Its skills are drawn only from these two ids, possibly none.
            Assert.Subset(elite.SkillIds.ToHashSet(), new HashSet<int> { 2105, 3102 });
            Assert.Contains(Rows("Log"), r => r.Contains("【" + elite.Name + "】 成功加入本门"));
        }

        // With no sect name the good start only refuses: no error, no role, no game.
        [Fact]
        public void Rule_GoodStart_EmptyNameOnlyRefuses()
        {
            Run("toggle NewGame/toggleGroup/T2");
            var output = Run("call NewGame GoodBegin");
            Assert.Contains("tips: 请填写门派名称", output);
            Assert.DoesNotContain("error", output);
            // RoleIndex stays empty, so the name check runs before any role is made.
            Assert.Empty(Data.RoleIndex);
            Assert.True(Shown("NewGame"));
        }

        [Fact]
        public void ModeTip_ShowsTheLongTip()
        {
            Assert.Contains("opened: Tips", Run("call NewGame ShowGameModTip"));
            var tip = Text("Tips/Panel/LongTip/ScrollView/Viewport/Content/TextDes");
            // The long tip describes both modes, while the short alert stays hidden.
            Assert.All(new[] { "休闲模式", "初始其他门派友好度20", "普通模式" }, t => Assert.Contains(t, tip));
            Assert.False(Shown("Tips/Panel/alert"));
        }

        [Fact]
        public void Clock_MonthsCultivationAgeingAndStopTime()
        {
            StartGame();
            var master = Player.GetMasterRole();
            var (age, lingqi) = (master.Age, master.Lingqi);
            // Eleven months leave the age alone, each adds GetXiShou spirit energy, and no
            // breakthrough happens in between.
            Assert.Equal(11, Months(11));
            Assert.Equal((age, lingqi + 11 * master.GetXiShou()), (master.Age, master.Lingqi));
            // The twelfth month runs the year step, which ages the master by one.
            Assert.Equal((1, 12, age + 1), (Months(1), Scene.Month, master.Age));

            // A plunder through the sect list opens the battle panel, which stops the clock until it closes.
            Run("call MenPaiList ShowListByType 查看");
            // SectNames[1] is 无忧谷; its row index is looked up by its text.
            var row = Rows("MenPaiList/Scroller").FindIndex(r => r.Contains(SectNames[1]));
            Run($"click MenPaiList/Scroller/MenPai{row}/btnLueDuo");
            // Picking a member for the plunder opens the battle at once.
            Assert.Contains("opened: Battle", Run("click MemberList/Scroller/Member0/btnSelect"));
            Assert.True(Data.StopTime);
            Assert.Equal(0, Months(2));
            // Closing the battle restarts the clock.
            Run("call Battle SetActive False");
            Assert.False(Data.StopTime);
            Assert.Equal(1, Months(1));
        }

        [Fact]
        public void MainLog_RowsAndBattleRecord()
        {
            StartGame();
            // A fresh game's log holds only the master's joining.
            Assert.Equal(new[] { "「人际」【" + Player.GetMasterRole().Name + "】 成功加入本门" }, Rows("Log"));
            // The player's raid (multi-fight) leaves a 战斗 row whose record button opens the multi-battle list.
            Run("call MenPaiList ShowListByType 查看");
            var target = Rows("MenPaiList/Scroller").FindIndex(r => r.Contains(SectNames[3]));
            // The raid button narrows the list to a single row to confirm.
            Run($"click MenPaiList/Scroller/MenPai{target}/btnTuXi");
            Assert.Single(Rows("MenPaiList/Scroller"));
            // Confirming closes the list and runs the multi-fight.
            Assert.Contains("closed: MenPaiList", Run("click MenPaiList/Scroller/MenPai0/btnChoose"));
            var log = Rows("Log");
            Assert.Contains("「战斗」我派突袭了【幽冥府】", log.Last());
            Assert.True(Shown($"Log/Log{log.Count - 1}/btnCheck"));
            // Only battle rows show a record button; the joining row has none.
            Assert.False(Shown("Log/Log0/btnCheck"));
            Assert.Contains("opened: MutiBattleList", Run($"click Log/Log{log.Count - 1}/btnCheck"));
            Assert.NotEmpty(Rows("MutiBattleList/Scroller"));
            // The multi-battle list is titled with the two sects, attacker first.
            Assert.Equal(("青云门", "幽冥府"), (Text("MutiBattleList/textMp1"), Text("MutiBattleList/textMp2")));
        }

        [Fact]
        public void Rule_Log_SingleBattleRecordOpensTheBattleView()
        {
            StartGame();
            Run("call MenPaiList ShowListByType 查看");
            // Any sect but the player's will do.
            var row = Rows("MenPaiList/Scroller").FindIndex(r => !r.Contains("青云门"));
            Run($"click MenPaiList/Scroller/MenPai{row}/btnLueDuo");
            Run("click MemberList/Scroller/Member0/btnSelect");
            Run("call Battle SetActive False");
            var log = Rows("Log");
            Assert.Contains("进行掠夺", log.Last());
            var enemy = Text("Battle/BattleSystem/enemyGo/Base/TextMemberName");
            // With the enemy name blanked, the reopened view must write it again from the record.
            Scene.Get<Text>("Battle/BattleSystem/enemyGo/Base/TextMemberName").text = "";
            Assert.Contains("opened: Battle", Run($"click Log/Log{log.Count - 1}/btnCheck"));
            Assert.Equal(enemy, Text("Battle/BattleSystem/enemyGo/Base/TextMemberName"));
            // A single fight's record opens the battle view itself, not the multi-battle list.
            Assert.False(Shown("MutiBattleList"));
        }

        [Fact]
        public void Rule_Clock_StopTimeAndPanelPairing()
        {
            StartGame();
            Data.StopTime = true;
            // While StopTime holds, no month passes.
            Assert.Equal(0, Months(3));
            Data.StopTime = false;
            // The multi-battle list stops the clock; a battle opened from it and closed again leaves it stopped.
            Run("call MutiBattleList SetActive True");
            Run("call Battle SetActive True");
            // Closing a battle opened over the list must not restart the clock that the list
            // stopped.
            Run("call Battle SetActive False");
            Assert.True(Data.StopTime);
            Assert.Equal(0, Months(1));
            // Only closing the list itself restarts it.
            Run("call MutiBattleList SetActive False");
            Assert.False(Data.StopTime);
            Assert.Equal(1, Months(1));
        }

        [Fact]
        public void Rule_Clock_YearStep()
        {
            StartGame();
            // CloseTime 2 on sect 1003 shows the yearly countdown; sect 1004 stays at 0, not below
            // it.
            Data.MenPaiDic[1003].CloseTime = 2;
            var ages = Data.RoleIndex.Values.ToDictionary(r => r, r => r.Age);
            Months(11);
            Assert.All(ages, a => Assert.Equal(a.Value, a.Key.Age));
            // CloseTime counts down once a year, not each month.
            Assert.Equal(2, Data.MenPaiDic[1003].CloseTime);
            // Lingqi 0 keeps anyone from breaking through and changing the levels that WorldLv
            // reads.
            foreach (var r in Data.RoleIndex.Values) (r.Lv, r.Lingqi) = (9, 0);
            Months(1);
            Assert.All(ages, a => Assert.Equal(a.Value + 1, a.Key.Age));
            Assert.Equal(1, Data.MenPaiDic[1003].CloseTime);
            Assert.Equal(0, Data.MenPaiDic[1004].CloseTime);
            // At the year step, with every role at 9, WorldLv becomes 9.
            Assert.Equal(9, Data.WorldLv);
            foreach (var r in Data.RoleIndex.Values) r.Lv = 2;
            Months(12);
            // Lowering every level to 2 leaves WorldLv at 9, so it did not fall.
            Assert.Equal(9, Data.WorldLv);
            Assert.Equal(0, Data.MenPaiDic[1003].CloseTime);

            // With nobody left in the eight sects the year still runs to its yearly save.
            foreach (var r in Data.RoleIndex.Values) r.MenPaiId = MenPai.NoMenpaiID;
            var save = Path.Combine(SaveDir, "xxSave.es3");
            File.Delete(save);
            Months(12);
            // The yearly save is still written.
            Assert.True(File.Exists(save));
            Assert.Equal(9, Data.WorldLv);
        }

        [Fact]
        public void Rule_Clock_TenAndTwentyYearSteps()
        {
            StartGame();
            // Four of five dailies done, three challenges used and the save limit spent, so the
            // resets below can be seen.
            var save = Data.CommonSave;
            (save.CurDailyEventsCount, save.CurChallengeCount, save.SaveLimit) = (4, 3, true);
            save.DailyEvents.Clear();
            save.MarketList.Clear();
            Run("call Daily Show");
            Run("call Daily Reload");
            // Reload with an empty list shows no rows and keeps the done count.
            Assert.Equal(("完成 4/5", 0), (Text("Daily/textCount"), Rows("Daily/Scroller").Count));
            // From 119, one month reaches month 120, a ten-year step.
            Data.CommonInt["month"] = 119;
            Months(1);
            Assert.Equal(GlobalData.DailyEventMaxNum, save.DailyEvents.Count);
            // The open daily panel shows the fresh list.
            Assert.Equal("完成 0/5", Text("Daily/textCount"));
            var rows = Rows("Daily/Scroller");
            Assert.Equal(save.DailyEvents.Count, rows.Count);
            Assert.All(save.DailyEvents, e => Assert.Contains(e.Name, rows[save.DailyEvents.IndexOf(e)]));
            Assert.All(save.DailyEvents, e => Assert.InRange(e.Index, 110101, 199999));
            // The new dailies have no repeated indices.
            Assert.Equal(save.DailyEvents.Count, save.DailyEvents.Select(e => e.Index).Distinct().Count());
            Assert.Equal(0, save.CurDailyEventsCount);
            // The market gets three equipment items, three consumables with ids below 2000 and one
            // pet.
            Assert.Equal(new[] { 3, 3, 1 }, new[] { save.MarketList.Count(m => m.Item is Equip), save.MarketList.Count(m => m.Item is ConsumableItem c && c.ItemId < 2000), save.MarketList.Count(m => m.Item is Pet) });
            // Each price is twice its item's rarity, so rarity 3 costs 6.
            Assert.All(save.MarketList, m => Assert.Equal(m.Item.ItemRarity * 2, m.Price));
            // The ten-year step leaves challenges and the save limit alone; the twenty-year step
            // at month 240 resets them.
            Assert.Equal((3, true), (save.CurChallengeCount, save.SaveLimit));

            // 普通: every twenty years the other shown sects' members get +N gear (N = month / 240), never the player's.
            var other = Data.RoleIndex[Data.MenPaiDic[1003].MemberList[0]];
            Data.CommonInt["month"] = 239;
            Months(1);
            Assert.Equal((0, false), (save.CurChallengeCount, save.SaveLimit));
            // Month 240 gives N = 1, so weapon, armour and 法宝 reach +1; month 480 gives +2.
            Assert.Equal((1, 1, 1), (other.Weapon.Lv, other.Armor.Lv, other.FaBao.Lv));
            Assert.Null(Player.GetMasterRole().Weapon);
            Data.CommonInt["month"] = 479;
            Months(1);
            Assert.Equal(2, other.Weapon.Lv);
            // In 休闲 the twenty-year gear step is skipped, so month 720, which would give +3, adds
            // nothing.
            save.GameMode = GameModeType.休闲;
            other.Weapon = null;
            Data.CommonInt["month"] = 719;
            Months(1);
            Assert.Null(other.Weapon);

            // Demons win back 20 progress every fifty years, not below 0.
            save.CurMoZuProgress = 30;
            // Month 600 is a fifty-year step: 30 - 20 = 10.
            Data.CommonInt["month"] = 599;
            Months(1);
            Assert.Equal(10, save.CurMoZuProgress);
            // Month 1200 takes 10 - 20, which is held at 0.
            Data.CommonInt["month"] = 1199;
            Months(1);
            Assert.Equal(0, save.CurMoZuProgress);
        }

        [Fact]
        public void Rule_Clock_EventsExpireExceptFixedOnes()
        {
            StartGame();
            // The first event is made fixed; the two added ones get one and two months left.
            Data.CurrentEvents[0].LeftTime = EventEntity.FixEventTime;
            Data.AddNewEvent(310001);
            Data.AddNewEvent(310001);
            (Data.CurrentEvents[1].LeftTime, Data.CurrentEvents[2].LeftTime) = (1, 2);
            var (fixedOne, later) = (Data.CurrentEvents[0], Data.CurrentEvents[2]);
            Months(1);
            // The event with one month left is gone, the other drops to one, and the fixed one
            // keeps FixEventTime.
            Assert.Equal(new[] { fixedOne, later }, Data.CurrentEvents);
            Assert.Equal((EventEntity.FixEventTime, 1), (fixedOne.LeftTime, later.LeftTime));
            // The event list shows only the two that are left.
            Assert.Equal(2, Rows("EventList").Count);
        }

        [Fact]
        public void Rule_Clock_WorldBossRefresh()
        {
            StartGame();
            // The boss gets two months left, is marked defeated, and a level of 7 is stored for
            // boss 99901.
            var boss = Data.CommonSave.BossData;
            (boss.leftTime, boss.defeated, boss.levels[99901]) = (2, true, 7);
            Months(1);
            // One month in, the countdown is 1 and the boss is still 99900.
            Assert.Equal((1, 99900), (boss.leftTime, boss.curBossId));
            Months(1);
            // At 0 the next boss takes over with 360 months, and defeated is cleared.
            Assert.Equal((360, 99901, false), (boss.leftTime, boss.curBossId, boss.defeated));
            // The new boss takes its name from PreloadRole and its level from levels.
            Assert.Equal((Data.PreloadRole[99901].roleName, 7), (boss.curBoss.Name, boss.curBoss.Lv));
            (boss.leftTime, boss.curBossId) = (1, 99902);
            // From 99902 the cycle wraps back to 99900, which comes at level 4.
            Months(1);
            Assert.Equal((99900, Data.PreloadRole[99900].roleName, 4), (boss.curBossId, boss.curBoss.Name, boss.curBoss.Lv));
        }

        [Fact]
        public void Rule_Clock_DemonDefeatRaisesTheLevelCap()
        {
            StartGame();
            var mozu = Data.MenPaiDic[MenPai.MozuMenpaiID];
            var demons = new[] { mozu.AddRandom(), mozu.AddRandom() };
            (Data.CommonSave.CurMoZuProgress, Data.CommonSave.LvLimit) = (99, 16);
            Months(1);
            // At 99 progress the demons stay.
            Assert.Equal(2, mozu.MemberList.Count);
            Data.CommonSave.CurMoZuProgress = 100;
            Months(1);
            Assert.Empty(mozu.MemberList);
            Assert.All(demons, d => Assert.DoesNotContain(d.RoleId, Data.RoleIndex.Keys));
            // At 100 the demons leave the sect and the role index, progress restarts at 0, and
            // LvLimit rises by one realm, from 16 to 20.
            Assert.Equal((0, 20), (Data.CommonSave.CurMoZuProgress, Data.CommonSave.LvLimit));
            (Data.CommonSave.CurMoZuProgress, Data.CommonSave.LvLimit) = (100, 34);
            Months(1);
            // From 34, the raise ends at Role.MaxLv.
            Assert.Equal(Role.MaxLv, Data.CommonSave.LvLimit);
        }

        [Fact]
        public void Rule_Role_BreakthroughRules()
        {
            StartGame();
            Data.CommonSave.LvLimit = 16;
            // Builds a clean member at a level with an exact rate (ChangeBreak adds the
            // difference) and 100 spirit energy over the level's maximum, so each one can try a
            // breakthrough at the month step.
            Role Ready(MenPai mp, int lv, int breakRate)
            {
                var r = AddMember(mp);
                r.Lv = lv;
                r.ChangeBreak(breakRate - r.BreakRate);
                r.Lingqi = Data.GetMaxLingQi(lv) + 100;
                return r;
            }
            var minor = Ready(Player, 1, 100);
            var major = Ready(Player, 3, 100);
            var capped = Ready(Player, 16, 100);
            // A rate of -5 never passes in the player's sect.
            var noRate = Ready(Player, 1, -5);
            var unlucky = Ready(Player, 5, 1);
            // The same rate in another sect still breaks, since those sects skip the roll.
            var ai = Ready(Data.MenPaiDic[1003], 1, -5);
            var ages = new[] { minor, major, ai }.Select(r => r.MaxAge).ToArray();
            var (unluckyQi, capQi, noRateQi) = (unlucky.Lingqi, capped.Lingqi, noRate.Lingqi);
            Months(1);
            // Lv 1->2 adds a quarter of the realm's years and resets the rate to 90; lv 3->4 (a new realm) the full years and 5.
            Assert.Equal((2, 0, 90, ages[0] + 50), (minor.Lv, minor.Lingqi, minor.BreakRate, minor.MaxAge));
            Assert.Equal((4, 0, 5, ages[1] + 200), (major.Lv, major.Lingqi, major.BreakRate, major.MaxAge));
            Assert.Equal((2, ages[2] + 50), (ai.Lv, ai.MaxAge));
            // At LvLimit 16 the capped member keeps both level and energy.
            Assert.Equal((16, capQi), (capped.Lv, capped.Lingqi));
            Assert.Equal((1, noRateQi), (noRate.Lv, noRate.Lingqi));
            // A rate of 1 almost always fails; a failure keeps 70 to 90 percent of the energy and
            // raises the rate by 2.
            if (unlucky.Lv == 5)
            {
                Assert.InRange(unlucky.Lingqi, (int)(unluckyQi * 0.7f), (int)(unluckyQi * 0.9f));
                Assert.Equal(3, unlucky.BreakRate);
                Assert.Contains(Rows("Log"), r => r.Contains("【" + unlucky.Name + "】 突破失败"));
            }
            else Assert.Equal((6, 0), (unlucky.Lv, unlucky.Lingqi));
            Assert.Contains(Rows("Log"), r => r.Contains("【" + minor.Name + "】 成功突破到"));
        }

        [Fact]
        public void Rule_Role_AgeingDyingAndDeath()
        {
            StartGame();
            // LvLimit 0 stops breakthroughs that would add lifespan.
            Data.CommonSave.LvLimit = 0;
            // The two are then married, and the old one is already at its maximum age.
            var (old, spouse) = (AddMember(Player), AddMember(Player));
            (old.Age, old.MaxAge, old.Spouse, spouse.Spouse) = (70, 70, spouse.RoleId, old.RoleId);
            spouse.ChangeBreak(80 - spouse.BreakRate);
            Months(12);
            Assert.Contains(old.RoleId, Data.RoleIndex.Keys);
            // Passing MaxAge first gives a warning, not death.
            Assert.Contains(Rows("Log"), r => r.Contains("「警告」【" + old.Name + "】已经命悬一线"));
            Assert.Equal(71, old.Age);
            // Energy set on the spouse shows the loss on being widowed.
            spouse.Lingqi = 500;
            Months(12);
            // The next year the old role dies and leaves both the index and the member list.
            Assert.DoesNotContain(old.RoleId, Data.RoleIndex.Keys);
            Assert.DoesNotContain(old.RoleId, Player.MemberList);
            Assert.Contains(Rows("Log"), r => r.Contains("【" + old.Name + "】仙逝了"));
            // The widowed spouse loses all energy and 50 rate, from 80 to 30.
            Assert.Equal((0, 30), (spouse.Lingqi, spouse.BreakRate));

            // The widowed spouse dies in turn, and the rest of that year's step still runs.
            (spouse.Age, spouse.MaxAge, Data.MenPaiDic[1003].CloseTime) = (90, 89, 3);
            // CloseTime 3 goes to 1 over two year steps, so the death did not cut the step short.
            Months(24);
            Assert.Contains(Rows("Log"), r => r.Contains("【" + spouse.Name + "】仙逝了"));
            Assert.Equal(1, Data.MenPaiDic[1003].CloseTime);

            // A dying role whose life is extended in time is not taken the next year.
            var saved = AddMember(Player);
            (saved.Age, saved.MaxAge) = (80, 80);
            // At age 80 of 80, one year makes the role 81 and warned.
            Months(12);
            saved.MaxAge = 200;
            Months(12);
            // Aged 82 after two years, the role passes MaxAge 82 again in the third year but is
            // only warned again, so the earlier warning did not carry over.
            saved.MaxAge = 82;
            Months(12);
            Assert.Contains(saved.RoleId, Data.RoleIndex.Keys);
        }

        [Fact]
        public void Rule_Role_BirthsOfAMarriedCouple()
        {
            // Six steps forward pick 迦蓝 at index 6.
            for (int i = 0; i < 6; i++) Run("call NewGame Next 1");
            StartGame(); // 迦蓝: its gongfa adds 3 to a child's aptitude
            var (father, mother) = (AddMember(Player), AddMember(Player));
            (father.Gender, mother.Gender, father.Spouse, mother.Spouse) = (1, 0, mother.RoleId, father.RoleId);
            (father.QiLi, father.TiZhi, father.WuXing, father.LingQiao) = (80, 80, 90, 10);
            (mother.QiLi, mother.TiZhi, mother.WuXing, mother.LingQiao) = (60, 61, 30, 10);
            // No one dies while the loop waits for a birth.
            foreach (var r in Player.GetSortMemberList(0)) r.MaxAge = 9999;
            // Waits up to forty years for one birth.
            for (int y = 0; y < 40 && father.Children.Count == 0; y++) Months(12);
            var child = Data.RoleIndex[Assert.Single(father.Children)];
            Assert.Equal(new List<int> { child.RoleId }, mother.Children);
            // The child belongs to both parents and to the player's sect.
            Assert.Equal((father.RoleId, mother.RoleId, Data.PlayerMenPaiId), (child.Father, child.Mother, child.MenPaiId));
            Assert.InRange(child.QiLi, 59, 78);    // avg 70 + 3: [73-14, 73+6)
            Assert.InRange(child.TiZhi, 59, 78);   // avg 70 (rounded down) + 3
            Assert.InRange(child.WuXing, 49, 68);  // avg 60 + 3
            Assert.InRange(child.LingQiao, 20, 39); // avg 10 + 3, raised to [20, 40)
            Assert.Contains(Rows("Log"), r => r.Contains("【" + father.Name + "】与【" + mother.Name + "】诞下了【" + child.Name + "】"));

            // No births once the sect is full, however many couples it has.
            while (Player.MemberList.Count < Player.GetMaxCountByLv()) AddMember(Player);
            // The remaining members are paired as couples of opposite gender.
            var rest = Player.GetSortMemberList(0).Where(r => r != father && r != mother).ToList();
            for (int i = 0; i + 1 < rest.Count; i += 2)
                (rest[i].Gender, rest[i + 1].Gender, rest[i].Spouse, rest[i + 1].Spouse) = (0, 1, rest[i + 1].RoleId, rest[i].RoleId);
            foreach (var r in Player.GetSortMemberList(0)) r.MaxAge = 9999;
            var count = Player.MemberList.Count;
            // Five years pass with the sect at its cap.
            Months(60);
            Assert.Equal(count, Player.MemberList.Count);
            Assert.Single(father.Children);
            Assert.All(rest, r => Assert.Empty(r.Children));
        }

        [Fact]
        public void Tips_AlertInputAndToast()
        {
            var tips = GlobalUI.Instance.TipJs;
            var said = "";
            // ShowAlert's callback runs on Yes.
            tips.ShowAlert("确认吗", () => said = "yes");
            Assert.True(Shown("Tips/Panel/alert/BtnPanel/BtnCancel"));
            Assert.Contains("closed: Tips", Run("click Tips/Panel/alert/BtnPanel/BtnYes"));
            Assert.Equal("yes", said);
            // ShowInput hands the typed text to its callback.
            tips.ShowInput("旧名", s => said = s);
            Run("type Tips/Panel/input/InputField 新名");
            Assert.Contains("closed: Tips", Run("click Tips/Panel/input/BtnPanel/BtnYes"));
            Assert.Equal("新名", said);

            // A toast over an open dialog leaves the dialog open after ~2 s.
            Assert.Contains("tips: 请填写门派名称", Run("call NewGame BeginGame"));
            // The toast is shown over the alert left open by the refused BeginGame.
            Assert.Contains("toast: 灵石不足", Run("call Main ShowToast 灵石不足"));
            // After 15 steps the toast is still up; by 21 it is gone.
            Scene.Step(15);
            Assert.True(Shown("Tips/Toast"));
            Scene.Step(6);
            Assert.False(Shown("Tips/Toast"));
            // The alert beneath keeps its text.
            Assert.True(Shown("Tips/Panel/alert"));
            Assert.Equal("请填写门派名称", Text("Tips/Panel/alert/des"));
        }

        [Fact]
        public void Rule_Tips_CancelEmptyInputAndLoneToast()
        {
            var tips = GlobalUI.Instance.TipJs;
            var called = false;
            tips.ShowAlert("确认吗", () => called = true);
            // Cancel skips the callback and hides Tips.
            Run("click Tips/Panel/alert/BtnPanel/BtnCancel");
            Assert.False(called);
            Assert.False(Shown("Tips"));

            tips.ShowInput("", s => called = true);
            // Confirming an empty input keeps the input open and does not call back.
            tips.clickInput();
            Assert.True(Shown("Tips/Panel/input"));
            Assert.False(called);

            // A toast with no dialog shows Tips without its panel and hides Tips when it ends.
            Run("call Tips Hide");
            // With Tips hidden first, the toast shows without the panel.
            Run("call Main ShowToast 你好");
            Assert.False(Shown("Tips/Panel"));
            // When the toast ends, Tips is hidden again.
            Scene.Step(21);
            Assert.False(Shown("Tips"));

            // A trait attribute that adds a percentage reads 增加.
            var f = UnityEngine.ScriptableObject.CreateInstance<RoleFeature>();
            f.StateRate = new List<StateRate>();
            // Type 101 shows as 攻击, and 0.5 as 50%.
            f.Attribute.Add(new ObjectAttribute { type = 101, operatorStr = OperatorStr.加百分比, value = 0.5f });
            tips.ShowFeature(f);
            // The line break is a literal backslash-n in the text.
            Assert.Equal("攻击 增加50%\\n", Text("Tips/Panel/alert/des"));
        }

        [Fact]
        public void HelpTexts_ShowTheNumberedText()
        {
            // Help topic 11 comes as a tip.
            Assert.Contains("tips: 开局自带1个精英弟子", Run("call NewGame whatThis 11"));
            Run("call NewGame whatThis 3");
            Assert.Equal("影响血量、防御", Text("Tips/Panel/alert/des"));
            // Help uses the alert without a cancel button.
            Assert.False(Shown("Tips/Panel/alert/BtnPanel/BtnCancel"));
        }

        [Fact]
        public void HostileSects_ActOnThePlayer()
        {
            StartGame();
            // Every other sect is set to -100.
            foreach (var mp in Data.MenPaiDic.Values.Where(m => !m.IsPlayer())) mp.Friendship = -100;
            bool Hostile(string r) => r.StartsWith("「战斗」") && (r.Contains("对【青云门】进行掠夺") || r.Contains("袭击了我派"));
            // Waits up to five years for the first hostile row.
            for (int y = 0; y < 5 && !Rows("Log").Any(Hostile); y++) Months(12);
            var rows = Rows("Log");
            var index = rows.FindIndex(Hostile);
            Assert.True(index >= 0);
            // The record button shows unless nobody resisted.
            Assert.Equal(!rows[index].Contains("无人抵抗"), Shown($"Log/Log{index}/btnCheck"));
        }

        [Fact]
        public void Rule_HostileSects_FriendshipThresholds()
        {
            StartGame();
            // Only shown, non-player sects are set.
            var others = Data.MenPaiDic.Values.Where(m => m.IsShow && !m.IsPlayer()).ToList();
            foreach (var mp in others) mp.Friendship = 0;
            Months(36);
            // At 0, no one plunders or attacks in three years.
            Assert.DoesNotContain(Rows("Log"), r => r.Contains("进行掠夺") || r.Contains("袭击了我派"));
            foreach (var mp in others) mp.Friendship = -70;
            Months(60);
            // At -70 they plunder within five years but never attack.
            Assert.Contains(Rows("Log"), r => r.Contains("对【青云门】进行掠夺"));
            Assert.DoesNotContain(Rows("Log"), r => r.Contains("袭击了我派"));
        }
    }
}
