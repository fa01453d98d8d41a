// Events, daily tasks, the battle panel, the multi-battle list, and the event rules, through the panels.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Host;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.UI.Scroller.CellViews;
using UnityEngine.UI;
using Xunit;
using R = Script.Common.EventResultTypes;

namespace Game.Tests
{
    /// <summary>
    /// Drives events, daily tasks and battles through panel paths and Run commands. Txt, On and B
    /// are also imported by BattleRuleTests. The static _out is overwritten by every Choose call.
    /// </summary>
    public class EventAndBattleTests : GameTest, IDisposable
    {
        /// <summary>
        /// Path prefix of the battle panel, shared with BattleRuleTests.
        /// </summary>
        internal const string B = "Battle/BattleSystem/";
        static MenPai Player => Data.GetPlayerMenPai();
        /// <summary>
        /// The first member GetSortMemberList(1) returns. ChosenRoleChanges depends on it remaining
        /// the event's automatic choice.
        /// </summary>
        static Role Me => Player.GetSortMemberList(1)[0];
        internal static string Txt(string path) => Scene.Get<Text>(path).text;
        /// <summary>
        /// Gives false for a path that does not exist, not an error.
        /// </summary>
        internal static bool On(string path) => Scene.Find(path)?.activeInHierarchy == true;
        /// <summary>
        /// Counts active children only, so inactive rows under the scroller are not counted.
        /// </summary>
        static int Rows(string scroller) => Scene.Children(Scene.Find(scroller)).Count(c => c.activeSelf);
        static (string, string) Names() => (Txt(B + "playerGo/Base/TextMemberName"), Txt(B + "enemyGo/Base/TextMemberName"));
        static string _out; // what the last option click printed (toasts)

        /// <summary>
        /// Called at the start of most tests. Events_ListShowChooseRoleOptionQuit starts the game
        /// itself, because time must run there first.
        /// </summary>
        static void Start()
        {
            StartGame();
            Data.StopTime = true;
        }

        // A command that opens (or closes) a panel.
        static void Opens(string panel, string cmd, bool open = true)
        {
            // Checks the panel starts in the opposite state, so a command that changes nothing
            // fails. The command output becomes the failure message.
            Assert.NotEqual(open, On(panel));
            var o = Run(cmd);
            Assert.True(open == On(panel), o);
        }

        static EventEntity New(int id, int rarity = 0) => new EventEntity().NewEvent(Data.PreloadEvent[id], rarity);

        static EventResult Res(R type, int index = 0, float add = 0, string ext = "", int weight = 1, int rarity = 0) =>
            new() { type = type, commonIndex = index, addition = add, extDes = ext, weight = weight, rarity = rarity };

        static EventOption Opt(params EventResult[] results) => new() { optionName = "试", results = results.ToList() };

        // Puts the event on the event list and opens it from its row.
        static void Open(EventEntity ee)
        {
            // A panel left open by an earlier step is quit first, so the row click really opens
            // this event.
            if (On("Event")) Run("click Event/btnQuit");
            Data.CurrentEvents.Add(ee);
            GlobalUI.Instance.EventScrollerJs.Reload();
            // The event was appended, so its row is the last index.
            Opens("Event", "click EventList/Event" + (Data.CurrentEvents.Count - 1));
        }

        // The member list in 出战 mode, the role's row selected.
        static void Pick(Role r)
        {
            // Selecting a row closes the member list. The event panel must then show that role's
            // name.
            Opens("MemberList", "call Event ChooseRole");
            Opens("MemberList", $"click MemberList/Scroller/Member{Data.CurRoles.IndexOf(r)}/btnSelect", false);
            Assert.Equal(r.Name, Txt("Event/roleText"));
        }

        // An event whose one option is `opt`: opened, the role chosen, the option clicked; the text shown.
        static string Choose(EventOption opt, int rarity = 1, int lv = 1, Role chosen = null, int id = 310001)
        {
            // The options are replaced by the single opt, so btn1 is always that option. lv
            // overrides the event level.
            var ee = New(id, rarity);
            (ee.Lv, ee.Options) = (lv, new List<EventOption> { opt });
            Open(ee);
            if (chosen != null) Pick(chosen);
            _out = Run("click Event/btn1");
            return Txt("Event/des");
        }

        static string Apply(EventResult er, Role chosen = null) => Choose(Opt(er), chosen: chosen);

        static int Gain(string des, string what, string word = "获得了")
        {
            // The whole text must match. `what` may be an alternation group, as the resource test
            // uses. For example, "获得了42灵石" gives 42.
            var m = Regex.Match(des, $"^{word}(\\d+){what}$");
            Assert.True(m.Success, des);
            return int.Parse(m.Groups[1].Value);
        }

        [Fact]
        public void Events_ListShowChooseRoleOptionQuit()
        {
            // The game is started without StopTime, so "wait 1" can advance to the first month.
            StartGame();
            var r = Player.AddRandom();
            Run("wait 1"); // the first event reaches the list at the first month
            Data.StopTime = true;
            Assert.Contains("初入仙途", Txt("EventList/Event0/textName"));
            Opens("Event", "click EventList/Event0");
            Assert.Contains("初入仙途", Txt("Event/textName"));
            Assert.Equal(("广开山门", "清点库房", "闭关悟道"), (Txt("Event/btn1/Text"), Txt("Event/btn2/Text"), Txt("Event/btn3/Text")));
            Assert.False(On("Event/btn4") || On("Event/btnQuit"));
            Pick(r);
            r.QiYun = 0;
            var mp = Player;
            int before = mp.LingShi + mp.YaoCao + mp.ShouDan;
            Run("click Event/btn2"); // 清点库房: 灵石, 药草 or 兽丹 at addition 2: 1 × 2 × 60 × U(0.3, 1.3)
            int n = Gain(Txt("Event/des"), "(?:灵石|药草|兽丹)");
            // 120 × 0.3 = 36 up to 120 × 1.3 = 156.
            Assert.InRange(n, 36, 156);
            Assert.Equal(before + n, mp.LingShi + mp.YaoCao + mp.ShouDan);
            // After a choice only the quit button remains.
            Assert.True(On("Event/btnQuit") && !On("Event/btn1"));
            Opens("Event", "click Event/btnQuit", false);
            // Quitting removes the event from the data and from the list.
            Assert.Equal((0, 0), (Data.CurrentEvents.Count, Rows("EventList")));
        }

        [Fact]
        public void DailyTasks_ListCountDoOneAndTip()
        {
            Start();
            Opens("Daily", "call Daily Show");
            // Nothing done yet, and one row per daily event.
            Assert.Equal(("完成 0/5", GlobalData.DailyEventMaxNum), (Txt("Daily/textCount"), Rows("Daily/Scroller")));
            var first = Data.CommonSave.DailyEvents[0];
            Assert.Contains(first.Name, Txt("Daily/Scroller/Daily0/textName"));
            Opens("Event", "click Daily/Scroller/Daily0");
            Assert.Contains(first.Name, Txt("Event/textName"));
            // Button names start at 1. The first option without a battle is taken so no fight
            // interferes.
            Run($"click Event/btn{first.Options.FindIndex(o => !o.needBattle) + 1}");
            Assert.Equal(("完成 1/5", GlobalData.DailyEventMaxNum - 1), (Txt("Daily/textCount"), Rows("Daily/Scroller")));
            Assert.DoesNotContain(first, Data.CommonSave.DailyEvents);
            Run("call Daily ShowTip");
            Assert.Contains("每次最多完成5个", Txt("Tips/Panel/LongTip/ScrollView/Viewport/Content/TextDes"));
        }

        [Fact]
        public void Rule_Daily_CapRefusesTheSixth()
        {
            Start();
            Run("call Daily Show");
            // The count is set straight to the cap. Reload makes the panel show it.
            Data.CommonSave.CurDailyEventsCount = GlobalData.CanDoEventMaxNum;
            GlobalUI.Instance.DailyJs.Reload();
            Assert.Equal("完成 5/5", Txt("Daily/textCount"));
            int left = Data.CommonSave.DailyEvents.Count;
            // The click is refused with a message and the event panel stays closed.
            Assert.Contains("已达到可完成的最大数量", Run("click Daily/Scroller/Daily0"));
            Assert.False(On("Event"));
            // Neither the remaining list nor the count changes.
            Assert.Equal((left, 5), (Data.CommonSave.DailyEvents.Count, Data.CommonSave.CurDailyEventsCount));
        }

        [Fact]
        public void Rule_EventEntity_RarityBoundsLeftTimeDefaultOption()
        {
            Start();
            var e = new EventEntity();
            // Equal bounds return that bound.
            Assert.Equal(3, e.GetEventRarity(3, 3));
            var counts = new int[7];
            // 2000 draws. The array has slots 0 and 6 so a draw just outside 1 to 5 is counted
            // rather than throwing.
            for (int i = 0; i < 2000; i++) counts[e.GetEventRarity(1, 5)]++;
            // From the top down each step's chance doubles plus 0.03 (max 4 or more): 5 ≈3%, 4 ≈6%, 3 ≈12%, 2 ≈24%, 1 ≈55%.
            Assert.Equal((0, 0), (counts[0], counts[6]));
            // Tolerances around 2000 × each chance. For rarity 5, about 3% gives 60, checked
            // within 25 to 100.
            var (lo, hi) = (new[] { 0, 1000, 390, 170, 70, 25 }, new[] { 0, 1200, 570, 310, 175, 100 });
            for (int r = 1; r <= 5; r++) Assert.InRange(counts[r], lo[r], hi[r]);
            Assert.All(Enumerable.Range(0, 200).Select(_ => e.GetEventRarity(2, 4)), r => Assert.InRange(r, 2, 4));

            // Daily events take their level from worldLevel when they have none of their own.
            Data.CommonInt["worldLevel"] = 7;
            var daily = New(110106); // 邪修作乱: rarity 2..4, no level, no duration
            Assert.InRange(daily.Rarity, 2, 4);
            // LeftTime is 36, which the list shows as "剩余：3年". A rarity passed in is kept as
            // given.
            Assert.Equal((7, 36, 3), (daily.Lv, daily.LeftTime, New(110106, 3).Rarity));
            var first = New(310001); // duration 99999: a fixed event
            Assert.Equal(EventEntity.FixEventTime, first.LeftTime);
            // An empty default option: a main-line id (100000..200000) fails the task; any other is ignored.
            var fail = daily.DefaultOption.results.Single();
            Assert.Equal((R.无事发生, "任务失败", null), (fail.type, fail.extDes, daily.DefaultOption.optionName));
            var ignore = New(210101).DefaultOption;
            Assert.Equal(("无视", R.无事发生, "无事发生"), (ignore.optionName, ignore.results.Single().type, ignore.results[0].extDes));

            Data.CurrentEvents = new List<EventEntity> { first, daily };
            GlobalUI.Instance.EventScrollerJs.Reload();
            // The fixed event shows no remaining time.
            Assert.Equal(("", "剩余：3年"), (Txt("EventList/Event0/textLeftTime"), Txt("EventList/Event1/textLeftTime")));
            Assert.Equal(("主", "战"), (Txt("EventList/Event0/textType"), Txt("EventList/Event1/textType")));
        }

        [Fact]
        public void Rule_EventResults_ChosenOnlyUpToEventRarityByWeight()
        {
            Start();
            var me = Me;
            // 仙石 weight 3, 寿命 weight 0 (counts as 1), 灵石 above the event's rarity (never).
            var opt = Opt(Res(R.仙石, 1, weight: 3), Res(R.寿命, 1, weight: 0), Res(R.灵石, add: 5, weight: 100, rarity: 2));
            int xs = Data.GlobalSave.XianShi, age = me.MaxAge, ls = Player.LingShi;
            // Each run shows the event and then executes the option, just as its button does.
            for (int i = 0; i < 200; i++)
            {
                var ee = New(310001, 1);
                ee.Options = new List<EventOption> { opt };
                GlobalUI.Instance.EventJs.ShowEvent(ee);
                GlobalUI.Instance.EventJs.ExecuteOption(opt); // what the option's button does
            }
            int stones = Data.GlobalSave.XianShi - xs;
            // Each run pays exactly one reward of 1, so the 仙石 and lifespan gains add up to 200.
            // 灵石 never pays. The 0 weight reads back as 1 afterwards.
            Assert.Equal((200, ls, 1), (stones + me.MaxAge - age, Player.LingShi, opt.results[1].weight));
            // Weights 3 to 1 give about 150 of the 200.
            Assert.InRange(stones, 125, 175);
        }

        [Fact]
        public void Rule_EventResults_Resources()
        {
            Start();
            var (me, mp) = (Me, Player);
            // 气运 0 keeps the multiplier at U(0.3, 1.3) for rarity 1.
            me.QiYun = 0;
            // Level 1 × addition × 60, times max(1, rarity²/3) × U(0.3 + (气运 + rarity - 1)/10, 1.3 + 气运/10).
            int ls = mp.LingShi, yc = mp.YaoCao, sd = mp.ShouDan;
            int n = Gain(Apply(Res(R.灵石, add: 2)), "灵石");
            Assert.InRange(n, 36, 156);
            Assert.Equal((ls + n, yc, sd), (mp.LingShi, mp.YaoCao, mp.ShouDan));
            int a = Gain(Apply(Res(R.药草, add: 1)), "药草"), b = Gain(Apply(Res(R.兽丹, add: 1)), "兽丹");
            // Addition 1 gives 60 × U(0.3, 1.3), which is 18 to 78.
            Assert.True(a is >= 18 and <= 78 && b is >= 18 and <= 78);
            Assert.Equal((yc + a, sd + b), (mp.YaoCao, mp.ShouDan));
            ls = mp.LingShi;
            n = Gain(Choose(Opt(Res(R.灵石, add: 1)), rarity: 3), "灵石"); // 3 × U(0.5, 1.3)
            Assert.Equal(ls + n, mp.LingShi);
            // max(1, 9/3) = 3, giving 180 × U(0.5, 1.3), which is 90 to 234.
            Assert.InRange(n, 90, 234);
            mp.LingShi = 10; // a negative addition loses, never below 0
            Assert.InRange(Gain(Apply(Res(R.灵石, add: -1)), "灵石", "损失了"), 18, 78);
            // Losing 18 to 78 from 10 leaves 0, not a negative amount.
            Assert.Equal(0, mp.LingShi);
            int lq = me.Lingqi; // 灵气 at 50 a level
            n = Gain(Apply(Res(R.灵气, add: 1)), "灵气");
            Assert.Equal(lq + n, me.Lingqi);
            // 50 × U(0.3, 1.3) is 15 to 65.
            Assert.InRange(n, 15, 65);
            int xs = Data.GlobalSave.XianShi;
            // A commonIndex of 3 pays exactly 3. An index of 0 uses the random formula.
            Assert.Equal("获得了3<color=#00FFFF>仙石</color>", Apply(Res(R.仙石, 3)));
            Assert.Equal("获得了1<color=#00FFFF>仙石</color>", Apply(Res(R.仙石))); // (int)U(1, 1.2 + 1/5 + 0 + 1/5)
            // The 3 plus the 1 from the two results above.
            Assert.Equal(xs + 4, Data.GlobalSave.XianShi);
        }

        [Fact]
        public void Rule_EventResults_Items()
        {
            Start();
            var items = Data.ItemList;
            int count = items.Count;
            int Added(string des) // the new last item is the one named; its id
            {
                // The message must name the newly appended last item exactly, whatever kind of
                // item it is. The function returns that item's id.
                Assert.Equal("获得了【" + items[^1] switch { ConsumableItem c => c.GetRenderName(), Equip e => e.GetRenderName(), Pet p => p.GetRenderName(), _ => "" } + "】", des);
                return items[^1].ItemId;
            }
            Added(Apply(Res(R.兽血, 3007)));
            Assert.Contains("兽血-身轻如燕", Txt("Event/des"));
            Added(Apply(Res(R.秘籍, 2401)));
            Assert.Contains("秘籍-火球术", Txt("Event/des"));
            Assert.Equal(1102, Added(Apply(Res(R.丹药, 1102))));
            Assert.Equal(1101, Added(Apply(Res(R.装备, 1101))));
            Assert.Equal(15, Added(Apply(Res(R.装备, 15))) / 100); // part 1 (武器) at rarity 5
            Assert.Equal(1035, Added(Apply(Res(R.宠物, 1035))));
            // The six named rewards each appended one item.
            Assert.Equal(count + 6, items.Count);
            // Unnamed rewards at level 1 and 气运 0 fall in GetEventAwardRarity's lowest band (1); books and bloods are raised to 2.
            Me.QiYun = 0;
            Added(Apply(Res(R.装备)));
            Assert.Equal(1, items[^1].ItemRarity);
            Added(Apply(Res(R.宠物)));
            Assert.Equal(1, items[^1].ItemRarity);
            Assert.StartsWith("获得了【<color=#00FF00>秘籍-", Apply(Res(R.秘籍)));
            Assert.StartsWith("获得了【<color=#00FF00>兽血-", Apply(Res(R.兽血)));
            var des = Apply(Res(R.人物, 99502));
            var joined = Data.NewRoleList[0];
            // The role is added to the new-role list under NewRoleMenpaiID, not to the player's
            // sect.
            Assert.Equal(("【" + joined.Name + "】十分仰慕我派，在山门下请求加入。", MenPai.NewRoleMenpaiID), (des, joined.MenPaiId));
        }

        [Fact]
        public void Rule_EventResults_ChosenRoleChanges()
        {
            Start();
            var me = Me;
            var b = Player.AddRandom();
            (me.QiYun, b.QiYun) = (1, 0); // the auto choice stays `me`; each case picks b
            // Every result goes to b. The checks on me show the automatic choice is bypassed.
            string Do(EventResult er) => Apply(er, b);

            int wu = b.WuXing2, meWu = me.WuXing2;
            Assert.Equal($"【{b.Name}】后天悟性提升1", Do(Res(R.属性, 3))); // (int)U(1, 1.2 + 0.2 + 0 + 0.2)
            Assert.Equal((wu + 1, meWu), (b.WuXing2, me.WuXing2));
            // Raises b's WuXing to the per-attribute cap, so the next gain is refused with a toast
            // and WuXing2 stays put.
            b.WuXing = Role.MaxSingleAttrValue - b.WuXing2;
            Do(Res(R.属性, 3));
            Assert.Contains("toast: 该资质已达上限", _out);
            Assert.Equal(wu + 1, b.WuXing2);
            b.WuXing = 20;
            // Raises TiZhi until b's total aptitude reaches the total cap, so a gain in another
            // attribute is refused too.
            b.TiZhi += Role.MaxTotalAttrValue - b.GetTotalZiZhi();
            int qi = b.QiLi2;
            Do(Res(R.属性, 1));
            Assert.Contains("toast: 总资质已达上限", _out);
            Assert.Equal(qi, b.QiLi2);

            int luck = b.QiYun, maxAge = b.MaxAge;
            var des = new[] { Do(Res(R.气运, add: 1)), Do(Res(R.气运, add: -2)), Do(Res(R.寿命, 10)), Do(Res(R.寿命, -5)) };
            Assert.Equal(new[] { "气运增加了1", "气运下降了2", "寿命增加了10", "寿命下降了5" }, des);
            // The net changes: 1 - 2 = -1 气运, and 10 - 5 = +5 lifespan.
            Assert.Equal((luck - 1, maxAge + 5), (b.QiYun, b.MaxAge));

            b.SkillIds.Clear();
            Assert.Contains("领悟了新法术", Do(Res(R.领悟技能, 2401)));
            // A second grant of the same skill leaves one copy.
            Do(Res(R.领悟技能, 2401)); // no repeat
            Assert.Equal(new[] { 2401 }, b.SkillIds);
            // Six skills fill every slot, so the new one asks which slot to replace.
            b.SkillIds = new List<int> { 2101, 2103, 2105, 3101, 3201, 2303 }; // full: the player picks the slot
            Do(Res(R.领悟技能, 2401));
            Assert.Contains("领悟新法术", Txt("Tips/Panel/ChooseSkillAlert/des"));
            Run("click Tips/Panel/ChooseSkillAlert/Panel/Btn2");
            // Btn2 replaces the second slot: 2103 becomes 2401.
            Assert.Equal(new[] { 2101, 2401, 2105, 3101, 3201, 2303 }, b.SkillIds);

            b.FeatureIds = new List<int>();
            Assert.Contains("获得了新特性", Do(Res(R.获得特性, 3007)));
            Assert.Contains("无法再次获得", Do(Res(R.获得特性, 3007)));
            b.FeatureIds = new List<int> { 3007, 3008, 3015 };
            // With three features, the player is asked which one to replace.
            Do(Res(R.获得特性, 4001)); // three already: the player picks one to replace
            Assert.Contains("获得新特性", Txt("Tips/Panel/ChooseAlert/des"));
            Run("click Tips/Panel/ChooseAlert/Panel/Btn3");
            // Btn3 replaces the third: 3015 becomes 4001.
            Assert.Equal(new[] { 3007, 3008, 4001 }, b.FeatureIds);

            Assert.Equal($"【{b.Name}】血脉力量觉醒", Do(Res(R.血脉, 99102)));
            Assert.Contains("是否接受", Txt("Tips/Panel/alert/des"));
            // The bloodline is not applied until the confirmation is accepted.
            Assert.NotEqual(99102, b.XueMaiId);
            Run("click Tips/Panel/alert/BtnPanel/BtnYes");
            Assert.Equal(99102, b.XueMaiId);
        }

        [Fact]
        public void Rule_EventResults_NoEffectKindsAndSubEvent()
        {
            Start();
            var mp = Player;
            // The snapshot is a value tuple, so Assert.Equal compares its fields, not references.
            object State() => (mp.LingShi, mp.ShouDan, mp.YaoCao, Data.MenPaiDic.Values.Sum(m => m.Friendship), Data.ItemList.Count);
            var before = State();
            Assert.Equal("魔修败退", Apply(Res(R.袭击, ext: "魔修败退")));
            Assert.Equal("各派感念", Apply(Res(R.门派友好, ext: "各派感念")));
            Assert.Equal("见识实力", Apply(Res(R.门派臣服, ext: "见识实力")));
            Assert.Equal("无事发生", Apply(Res(R.无事发生)));
            // %name% becomes the chosen role, here the automatic choice Me.
            Assert.Equal($"山中雾气太重，【{Me.Name}】一无所获。", Apply(Res(R.无事发生, ext: "山中雾气太重，%name%一无所获。")));
            Assert.Equal(before, State());

            // A follow-up with index 0 is just 无事发生.
            Assert.Equal("无事发生", Choose(Opt(Res(R.次级事件))));
            Choose(Opt(Res(R.次级事件, 210101)), rarity: 4); // the follow-up opens at the event's rarity
            Assert.Contains("夺宝余波", Txt("Event/textName"));
            // Four stars from rarity 4. The follow-up's own two options replace the quit button.
            Assert.Equal(("★★★★", "虚心请教", "转身离开"), (Txt("Event/textRarity"), Txt("Event/btn1/Text"), Txt("Event/btn2/Text")));
            Assert.False(On("Event/btn3") || On("Event/btnQuit"));
            Run("click Event/btn2");
            Assert.Equal("老者摇头叹息，飘然而去。", Txt("Event/des"));
        }

        [Fact]
        public void Rule_Event_BattleOptionAndDefaultOption()
        {
            Start();
            var me = Me;
            me.QiYun = 0;
            // Battle skipped (rate 0): no fight, the result with a note.
            var skip = Opt(Res(R.仙石, 1));
            (skip.needBattle, skip.battleRate) = (true, 0);
            // A battle option with rate 0 never fights; it prefixes the reward text.
            Assert.Equal("幸运的避开了战斗，获得了1<color=#00FFFF>仙石</color>", Choose(skip));
            Assert.False(On("Battle"));
            // Won (a far stronger role): the option's result; the enemy from the option's template.
            me.Lv = 36;
            var fight = Opt(Res(R.仙石, 2));
            (fight.needBattle, fight.roleDataId) = (true, 10101);
            Assert.Equal("获得了2<color=#00FFFF>仙石</color>", Choose(fight, id: 110111));
            Assert.True(On("Battle"));
            Assert.Equal("魔兵", Names().Item2);
            // Closes the battle panel so the next fight opens it afresh.
            Run("call Battle SetActive false");
            // Lost (enemy level = event level - 气运 + rarity/2 = 36): the default option, a main-line task's failure.
            me.Lv = 1;
            // Enemy level is 36 - 0 + 1/2, where integer division makes 1/2 = 0, so 36 against a
            // level-1 role.
            Assert.Equal("任务失败", Choose(fight, lv: 36, id: 110111));
            Run("call Battle SetActive false");
            // Nobody fit (status 0.5 or less) for an event with a battle option: the default option, and a log.
            me.BattleStatus = 0.5f;
            Open(New(110101));
            Assert.Equal("无人参与", Txt("Event/roleText"));
            Run("click Event/btn1");
            Assert.Equal("无人参与，任务失败", Txt("Event/des"));
            Assert.Contains(Scene.Children(Scene.Find("Log")), c => c.GetComponent<LogCellView>().textLog.text.EndsWith("无人参与，无法完成事件"));
            // This event has no battle option, so the role unfit for battle still takes part.
            Open(New(110110)); // with no battle option anyone takes part
            Assert.Equal(me.Name, Txt("Event/roleText"));
        }

        [Fact]
        public void Battle_FightPanelLogRoleInfoAndTest()
        {
            Start();
            var me = Me;
            var foe = new Role();
            foe.GenerateRandomToRoleIndex(1);
            BattleHistoryLog got = null;
            // Without a FightExt the battle is drawn on the panel.
            GlobalUI.Instance.BattleJs.Fight(me, foe, l => got = l);
            Assert.True(On("Battle") && got != null);
            Assert.Equal((me.Name, foe.Name), Names());
            Assert.Equal("攻:" + me.GetAtk(), Txt(B + "playerGo/Base/Attr/PanelBaseAttr/TextAtk"));
            var log = Txt(B + "textBattleLog").TrimEnd('\n').Split('\n');
            Assert.Contains(log, l => l.Contains("使用了"));
            // The final log line names the winner, or both sides on a draw.
            Assert.Contains(got.WinTimes > 0 ? $"【{me.Name}】</color><size=40>战胜" : got.WinTimes < 0 ? $"【{foe.Name}】</color><size=40>战胜" : "双方", log[^1]);
            Opens("RoleDetail", "click Battle/BattleSystem/playerGo/Base/ImgAvatar");
            Assert.Equal(me.Name, Txt("RoleDetail/textName"));
            // Clicking the enemy avatar switches the open detail panel to the foe.
            Run("click Battle/BattleSystem/enemyGo/Base/ImgAvatar");
            Assert.Equal(foe.Name, Txt("RoleDetail/textName"));
            Run("call RoleDetail ForceQuit");
            // The Test command fights two roles made from these data ids.
            Run("call Battle/BattleSystem Test 99900,99901"); // two roles from the bosses' data
            Assert.Equal(("赤羽火凰", "玄冥巨龟"), Names());
            Assert.Contains("赤羽火凰", Txt(B + "textBattleLog"));
        }

        [Fact]
        public void MutiBattleList_RowsAndOneBattlesLog()
        {
            Start();
            var logs = new List<BattleHistoryLog>();
            int wins = 0;
            for (int lv = 1; lv <= 3; lv++)
            {
                var foe = new Role();
                foe.GenerateRandomToRoleIndex(lv);
                // Each fight starts from the previous fight's streak. Rendering is off, so the
                // battle panel stays closed.
                GlobalUI.Instance.BattleJs.Fight(Me, foe, l => { logs.Add(l); wins = l.WinTimes; }, new FightExt(wins, false));
            }
            Assert.False(On("Battle"));
            GlobalUI.Instance.MutiBattleListJs.ShowList(logs);
            Scene.Step(); // a first showing starts the list's scroller
            Assert.True(On("MutiBattleList") && Data.BattleListIsOpen);
            // The enemy sect shows "未知" for these standalone fights.
            Assert.Equal((3, Player.Name, "未知"), (Rows("MutiBattleList/Scroller"), Txt("MutiBattleList/textMp1"), Txt("MutiBattleList/textMp2")));
            for (int i = 0; i < 3; i++)
            {
                var row = $"MutiBattleList/Scroller/Fight{i}/";
                Assert.Equal((logs[i].Enemy.BattleName, logs[i].PlayerHpStr), (Txt(row + "enemyName"), Txt(row + "playerHp")));
                Assert.Contains(logs[i].WinTimes > 0 ? "胜" : logs[i].WinTimes < 0 ? "负" : "平", Txt(row + "result"));
            }
            // Clicking a row replays that fight's log in the battle panel.
            Opens("Battle", "click MutiBattleList/Scroller/Fight1");
            Assert.Equal((logs[1].Player.BattleName, logs[1].Enemy.BattleName), Names());
            Assert.Contains($"【{logs[1].Enemy.BattleName}】", Txt(B + "textBattleLog"));
            // Only the current-HP part is compared; the part after '/' is ignored.
            Assert.Equal(logs[1].EnemyHpStr.Split('/')[0], Txt(B + "textEnemyHp").Split('/')[0]);
        }
    }
}
