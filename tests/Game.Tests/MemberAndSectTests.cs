// Member list, sect list, role detail, skill learning and relations, through the panels.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.UI.Scene;
using Script.UI.Scroller.CellViews;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Drives the member list, sect list, role detail and relation panels through scripted clicks
    /// and calls, then checks both what the panels show and the model state behind them. Most tests
    /// begin with Start and seed roles or sect values directly on the model before opening a panel,
    /// so the panel reads the seeded values. Shared helpers read the scene by path (Txt, On, Rows,
    /// Logs, Alert, Toast) or open panels directly (List, Detail). List and Row rely on
    /// Data.CurRoles holding the rows of the last shown member list, in row order. Row and Sect
    /// turn a role or sect into its row's path, so they must be called after the list they index is
    /// shown.
    /// </summary>
    public class MemberAndSectTests : GameTest
    {
        /// <summary>
        /// Read again on every access, so it follows the current game's player sect even after a
        /// new game starts.
        /// </summary>
        internal static MenPai Player => Data.GetPlayerMenPai();
        /// <summary>
        /// Reads the Text component at a scene path; the same helper serves labels, alerts, toasts
        /// and button captions.
        /// </summary>
        static string Txt(string path) => Scene.Get<Text>(path).text;
        /// <summary>
        /// A missing object counts as off instead of throwing, because of the null-conditional and
        /// the == true comparison; an inactive parent also makes it false.
        /// </summary>
        static bool On(string path) => Scene.Find(path)?.activeInHierarchy == true;
        /// <summary>
        /// The alert dialog's message, read after an action to see which question or refusal it
        /// raised.
        /// </summary>
        internal static string Alert => Txt("Tips/Panel/alert/des");
        /// <summary>
        /// Clicks the alert's yes button and returns the runner's output, so callers can look for
        /// the "closed:" lines the confirmation triggers.
        /// </summary>
        static string Yes() => Run("click Tips/Panel/alert/BtnPanel/BtnYes");
        // The toast's text: one raised inside a dialog's yes-callback is hidden with the dialog (reported).
        static string Toast => Txt("Tips/Toast/Text");
        /// <summary>
        /// Counts the scroller's child objects, which is the number of row cells currently built
        /// for that list.
        /// </summary>
        static int Rows(string list) => Scene.Children(Scene.Find(list + "/Scroller")).Count();
        /// <summary>
        /// Joins every log cell's text with newlines, so a test can find a message with Contains
        /// wherever it sits in the log.
        /// </summary>
        static string Logs() => string.Join("\n", Scene.Children(Scene.Find("Log")).Select(c => c.GetComponent<LogCellView>().textLog.text));

        // A new game with the clock held, so values set (ZhanLi, ages) stay put.
        internal static void Start()
        {
            StartGame();
            Data.StopTime = true;
        }

        /// <summary>
        /// Adds a random role to the player sect and overrides its gender and age; the tests use 1
        /// for men and 0 for women, and MaxAge 500 keeps the role alive through the tests that run
        /// the clock.
        /// </summary>
        internal static Role Member(int gender, int age = 30)
        {
            var r = Player.AddRandom();
            (r.Gender, r.Age, r.MaxAge) = (gender, age, 500);
            return r;
        }

        /// <summary>
        /// Shows the given kind of member list for the player sect and returns a copy of
        /// Data.CurRoles. A null select is replaced with a no-op callback, so the list always has
        /// one to call.
        /// </summary>
        static List<Role> List(MemberListType type, SelectRole select = null)
        {
            Scene.Get<MemberList>("MemberList").ShowByType(type, Player.Id, select ?? (_ => { }));
            Scene.Step(); // a first showing starts the list's scroller
            // ToList copies, so a later showing that changes CurRoles does not change the returned
            // rows.
            return Data.CurRoles.ToList();
        }

        /// <summary>
        /// The index comes from CurRoles, so the path is only right for the list shown last; a role
        /// not in it gets IndexOf -1 and a path that finds nothing.
        /// </summary>
        static string Row(Role r) => "MemberList/Scroller/Member" + Data.CurRoles.IndexOf(r);

        /// <summary>
        /// Prefix of a sect row's path; the row index is appended to it.
        /// </summary>
        const string M = "MenPaiList/Scroller/MenPai";
        /// <summary>
        /// Scans the built rows for the one whose name label equals the sect's name. First throws
        /// if no row shows that name, so the sect list must already be shown and include the sect.
        /// </summary>
        static string Sect(MenPai mp) => M + Enumerable.Range(0, Rows("MenPaiList")).First(i => Txt(M + i + "/textMenPaiName") == mp.Name);

        /// <summary>
        /// Looks up a sect by an id offset from the player's; the dictionary indexer throws if that
        /// id is absent.
        /// </summary>
        static MenPai Other(int i = 1) => Data.MenPaiDic[Player.Id + i];

        /// <summary>
        /// Sum of the three stores. The raid and plunder tests compare it before and after; for
        /// example, a raid taking 200 lowers the target's sum by 200 and raises the player's by
        /// 200.
        /// </summary>
        static int Res(MenPai m) => m.LingShi + m.ShouDan + m.YaoCao;

        [Fact]
        public void MemberList_SortedRows_SelectAndOpenDetail()
        {
            Start();
            // Four added roles plus the one the new game starts with make the five rows expected
            // below.
            Player.AddRandomNum(1, 4);
            // The command form of ShowByType takes the list kind by its enum name and the sect id.
            Assert.Contains("opened: MemberList", Run($"call MemberList ShowByType 查看 {Player.Id}"));
            var rows = Data.CurRoles;
            // Both sides are sorted because row order is the sort order, not MemberList order;
            // this checks only that the ids are the same.
            Assert.Equal(Player.MemberList.OrderBy(i => i), rows.Select(r => r.RoleId).OrderBy(i => i));
            Assert.Equal(5, Rows("MemberList"));
            // Each row's sum of the four innate stats; the row order must be non-increasing in it.
            var innate = rows.Select(r => r.QiLi + r.TiZhi + r.WuXing + r.LingQiao).ToList();
            Assert.Equal(innate.OrderByDescending(v => v), innate); // the new game's sort: 总先天资质
            for (int i = 0; i < 5; i++) Assert.Equal(rows[i].Name, Txt($"MemberList/Scroller/Member{i}/textName"));
            // The 查看 kind hides the select button, and a click on the row itself opens the detail
            // instead.
            Assert.False(On("MemberList/Scroller/Member0/btnSelect"));

            Assert.Contains("opened: RoleDetail", Run("click MemberList/Scroller/Member1"));
            Assert.Equal(rows[1].Name, Txt("RoleDetail/textName"));

            Role picked = null;
            // The 选择 kind shows the select button, and clicking row 2's button must hand exactly
            // that row's role to the callback.
            var shown = List(MemberListType.选择, r => picked = r);
            Run("click MemberList/Scroller/Member2/btnSelect");
            Assert.Same(shown[2], picked);
        }

        // The first event's 广开山门 sends a newcomer to the 新弟子 list; its row opens its detail and its select takes it in.
        [Fact]
        public void NewDisciples_TakenInFromTheList()
        {
            // StartGame rather than Start: the clock has to run so that one wait brings up the
            // first event.
            StartGame();
            Run("wait 1");
            Run("click EventList/Event0");
            Run("click Event/btn1");
            Run("click Event/btnQuit");
            // Choosing btn1 and quitting the event must leave exactly one role waiting in
            // NewRoleList.
            var newcomer = Assert.Single(Data.NewRoleList);
            Assert.Contains("opened: MemberList", Run("call MemberList ShowNewRoleList"));
            // One tuple compares the row count, name and sect label, so a failure reports all
            // three together.
            Assert.Equal((1, newcomer.Name, "门派：新弟子"), (Rows("MemberList"), Txt("MemberList/Scroller/Member0/textName"), Txt("MemberList/Scroller/Member0/textMp")));
            Assert.Contains("opened: RoleDetail", Run("click MemberList/Scroller/Member0"));
            Assert.Equal(newcomer.Name, Txt("RoleDetail/textName"));
            Run("call RoleDetail Hide");

            // Taking the role in moves it from NewRoleList into the sect and RoleIndex, and the
            // list redraws with no rows.
            Run("click MemberList/Scroller/Member0/btnSelect");
            Assert.Contains(newcomer.RoleId, Player.MemberList);
            Assert.Same(newcomer, Data.RoleIndex[newcomer.RoleId]);
            Assert.Equal((0, 0), (Data.NewRoleList.Count, Rows("MemberList")));
            Assert.Contains("【" + newcomer.Name + "】 成功加入本门", Logs());
        }

        // A full sect refuses the newcomer: it stays in the list and out of RoleIndex.
        [Fact]
        public void Rule_NewDisciples_RefusedAtTheMemberCap()
        {
            Start();
            while (Player.MemberList.Count < Player.GetMaxCountByLv()) Player.AddRandom();
            var newcomer = new Role();
            // A role built from template 99502 and queued directly with AddNewList instead of
            // through an event.
            newcomer.GenerateRandomByTemplate(99502);
            Data.AddNewList(newcomer);
            // RoleIndex's size is taken before the click, so the check can show that no role was
            // registered.
            var roles = Data.RoleIndex.Count;
            Run("call MemberList ShowNewRoleList");
            Run("click MemberList/Scroller/Member0/btnSelect");
            Assert.Equal("门派人数达到上限，请提升门派等级", Alert);
            // After the refusal the newcomer is still the single queued role and its row is still
            // shown.
            Assert.Equal((newcomer, roles, 1), (Assert.Single(Data.NewRoleList), Data.RoleIndex.Count, Rows("MemberList")));
            Assert.DoesNotContain(newcomer, Data.RoleIndex.Values);
        }

        [Fact]
        public void Rule_MemberList_PairingFilters()
        {
            Start();
            // All are fresh members of the player sect aged 30 except boy, who is 17.
            Role man = Member(1), woman = Member(0), boy = Member(1, 17), wed = Member(1), wife = Member(0), widower = Member(1);
            (wed.Spouse, wife.Spouse, widower.Spouse) = (wife.RoleId, wed.RoleId, 99999); // 99999: a spouse no longer alive
            Role full = Member(1), two = Member(0), pupil = Member(0);
            // full reaches the limit of three pupils named below; two still has room for another.
            full.Pupils.AddRange(new[] { 1, 2, 3 });
            two.Pupils.AddRange(new[] { 1, 2 });
            pupil.Master = two.RoleId;

            // 男方 keeps unmarried adult men. A man whose Spouse names no living role still counts
            // as free; the 17-year-old, the married man and any woman are left out.
            var men = List(MemberListType.男方);
            Assert.True(On(Row(man) + "/btnSelect"));
            Assert.Equal((true, false, false, false), (men.Contains(widower), men.Contains(woman), men.Contains(boy), men.Contains(wed)));
            var women = List(MemberListType.女方);
            // The married wife and every man are left out of 女方.
            Assert.Equal((true, false, false), (women.Contains(woman), women.Contains(wife), women.Contains(man)));
            var masters = List(MemberListType.师傅);
            Assert.Equal((true, false), (masters.Contains(two), masters.Contains(full))); // MaxPupilCount 3 reached
            var pupils = List(MemberListType.徒弟);
            // 徒弟 takes only roles without a master: two appears even though it has pupils, while
            // pupil, whose Master is set, does not.
            Assert.Equal((true, false), (pupils.Contains(two), pupils.Contains(pupil)));
        }

        [Fact]
        public void Rule_MemberList_SortKindsAndRank()
        {
            Start();
            // Five more roles give six members to sort.
            Player.AddRandomNum(1, 5);
            int k = 0;
            // The tuple's right side runs left to right, so Age uses k before k++ raises it. For k
            // = 0..5, Lv is 1..6, Age is 20..25 and MaxAge is 60, 64, 61, 65, 62, 66, which gives
            // remaining lifespans 40, 43, 39, 42, 38, 41 with no ties.
            foreach (var r in Player.GetSortMemberList(0)) (r.Lv, r.Age, r.MaxAge) = (1 + k * 7 % 6, 20 + k, 60 + k++ * 11 % 7);
            // Each key maps a sort kind to a value that must come out ascending: negated for the
            // highest-first sorts 境界 and 战力, plain for remaining lifespan and 灵根 count.
            var keys = new Dictionary<MemberListSortType, Func<Role, int>>
            {
                [MemberListSortType.境界] = r => -r.Lv, [MemberListSortType.战力] = r => -r.ZhanLi,
                [MemberListSortType.剩余寿命] = r => r.MaxAge - r.Age, [MemberListSortType.灵根数量] = r => r.LingGen.Count,
            };
            foreach (var (sort, key) in keys)
            {
                Data.CommonSave.SortType = sort;
                var seq = List(MemberListType.查看).Select(key).ToList();
                // A stable OrderBy of the same values lets ties pass in any order.
                Assert.Equal(seq.OrderBy(v => v), seq);
            }
            Data.CommonSave.SortType = MemberListSortType.无;
            // With 无 the rows keep the MemberList order exactly.
            Assert.Equal(Player.MemberList, List(MemberListType.查看).Select(r => r.RoleId));

            // Two random roles in every shown non-player sect give enough roles across sects to
            // fill a 20-row ranking.
            foreach (var mp in Data.MenPaiDic.Values.Where(m => m.IsShow && !m.IsPlayer())) mp.AddRandomNum(2, 2);
            Run("call MemberList/Scroller ShowRank");
            Assert.Equal(20, Rows("MemberList"));
            // ShowRank lists the top 20 ZhanLi values across the whole RoleIndex, highest first.
            Assert.Equal(Data.RoleIndex.Values.Select(r => r.ZhanLi).OrderByDescending(v => v).Take(20), Data.CurRoles.Select(r => r.ZhanLi));
            // activeSelf checks the button's own flag, whatever its parents' state.
            Assert.False(Scene.Find("MemberList/Scroller/Member0/btnSelect").activeSelf);
        }

        [Fact]
        public void SectList_RanksAndGift()
        {
            Start();
            Assert.Contains("opened: MenPaiList", Run("call MenPaiList ShowListByType 查看"));
            Assert.Equal(8, Rows("MenPaiList"));
            // Each row's ZhanLi label is parsed as an integer; the rows must be highest first.
            var zl = Enumerable.Range(0, 8).Select(i => int.Parse(Txt(M + i + "/textZhanLi"))).ToList();
            Assert.Equal(zl.OrderByDescending(v => v), zl);
            // Ranks count from 1, so the eighth row reads 8.
            Assert.Equal("8", Txt(M + "7/textRank"));
            // The player's own row has no gift button, while every other sect's row shows all four
            // actions.
            Assert.False(On($"{Sect(Player)}/btnZengYu"));
            var t = Other();
            foreach (var b in new[] { "btnTuXi", "btnLueDuo", "btnTiaoZhan", "btnZengYu" }) Assert.True(On($"{Sect(t)}/{b}"));

            Player.LingShi = 10000;
            // The cost is 2000 scaled by the target's ZhanLi over the player's, never below ×1. A
            // target of 1500 against 1000 gives 3000, and one of 500 gives 2000. The base of 2000
            // holds at friendship 0, as the next test shows.
            int cost = (int)(2000 * Math.Max(1f, t.ZhanLi / (float)Player.ZhanLi));
            Run($"click {Sect(t)}/btnZengYu");
            Assert.Equal($"是否消耗{cost}灵石赠予【{t.Name}】门派，提升友好度", Alert);
            Yes();
            Assert.Equal("友好度上升5", Toast);
            // The cost moves from the player to the target, whose LingShi the test expects to
            // start at 1000.
            Assert.Equal((10000 - cost, 5, 1000 + cost), (Player.LingShi, t.Friendship, t.LingShi));
            Assert.Equal("友好：5", Txt($"{Sect(t)}/textFriendship"));
        }

        [Fact]
        public void Rule_Sect_ClampsAndGiftCosts()
        {
            Start();
            var t = Other();
            var seen = new List<int>();
            // Plain property sets clamp to ±100 just as the Set and Change methods do: 150 reads
            // back as 100, and 95 + 10 stops at 100.
            t.Friendship = 150; seen.Add(t.Friendship);
            t.Surrender = -150; seen.Add(t.Surrender);
            t.SetSurrender(95); t.ChangeSurrender(10); seen.Add(t.Surrender);
            t.ChangeSurrender(-300); seen.Add(t.Surrender);
            t.SetFriendShip(-95); t.ChangeFriendShip(-10); seen.Add(t.Friendship);
            t.ChangeFriendShip(300); seen.Add(t.Friendship);
            Assert.Equal(new[] { 100, -100, 100, -100, -100, 100 }, seen);

            (Player.ZhanLi, t.ZhanLi, Player.LingShi) = (1000, 500, 100000);
            // Observed tiers: 14 costs 2000, 15 costs 5000, -30 and 59 cost 10000, and -60 costs
            // 20000.
            foreach (var (f, cost) in new[] { (14, 2000), (15, 5000), (-30, 10000), (59, 10000), (-60, 20000) })
            {
                t.SetFriendShip(f);
                Player.MenPaiGive(t.Id);
                Assert.Equal($"是否消耗{cost}灵石赠予【{t.Name}】门派，提升友好度", Alert);
            }
            (t.ZhanLi, Player.LingShi) = (2500, 4999);
            t.SetFriendShip(0);
            Player.MenPaiGive(t.Id); // 2000 × 2.5: one灵石 short
            Assert.StartsWith("是否消耗5000灵石", Alert);
            Yes();
            Assert.Equal("灵石不足", Toast);
            // A refused gift changes nothing: the player's LingShi, the friendship and the
            // target's store are as before.
            Assert.Equal((4999, 0, 1000), (Player.LingShi, t.Friendship, t.LingShi));
            Player.LingShi = 50000; // 20000 × 2.5
            // At 98 the gain of 5 is clamped to 100, and the 50000 cost spends the whole store.
            t.SetFriendShip(98);
            Player.MenPaiGive(t.Id);
            Yes();
            Assert.Equal((0, 100), (Player.LingShi, t.Friendship));
        }

        [Fact]
        public void Rule_SectRaid_ChooseListBreachAndClosedGate()
        {
            Start();
            MenPai t = Other(1), ally = Other(2), weak = Other(3);
            (ally.Surrender, weak.Surrender) = (50, 49);
            foreach (var id in t.MemberList) Data.RoleIndex[id].BattleStatus = 0; // no defender can fight
            // Totals taken before the raid, to measure what it moves.
            int mine = Res(Player), theirs = Res(t);
            Run("call MenPaiList ShowListByType 查看");
            // Clicking 突袭 turns the sect list into a chooser of who attacks.
            Run($"click {Sect(t)}/btnTuXi");
            Assert.Equal(2, Rows("MenPaiList")); // the player and sects with 臣服 ≥ 50
            Assert.Equal("出战", Txt($"{Sect(Player)}/btnChoose/Text"));
            Assert.Equal("派遣", Txt($"{Sect(ally)}/btnChoose/Text"));
            // Rows in the chooser hide their action buttons.
            Assert.False(On($"{Sect(ally)}/btnTuXi"));

            Assert.Contains("closed: MenPaiList", Run($"click {Sect(Player)}/btnChoose"));
            // With no defender, the raid moves 200 from the target to the player, lowers
            // friendship by 10 and closes the target's gate for 5 years.
            Assert.Equal((5, -10, theirs - 200, mine + 200), (t.CloseTime, t.Friendship, Res(t), Res(Player)));
            Assert.Contains($"我派突袭了【{t.Name}】,击破了门派防御，掠夺了200", Logs());

            Run("call MenPaiList ShowListByType 查看");
            Run($"click {Sect(t)}/btnTuXi");
            Run($"click {Sect(Player)}/btnChoose");
            // A second raid on the closed sect is refused with this alert, and friendship stays at
            // -10.
            Assert.Equal($"【{t.Name}】封闭山门（剩余5年），休养生息，无法进行突袭。", Alert);
            Assert.Equal(-10, t.Friendship);

            // A vassal sent where nobody can defend takes the spoils, as its alert says.
            foreach (var id in weak.MemberList) Data.RoleIndex[id].BattleStatus = 0;
            int weakRes = Res(weak);
            Run("call MenPaiList ShowListByType 查看");
            Run($"click {Sect(weak)}/btnTuXi");
            // Sending the vassal costs it 5 臣服, so 50 becomes 45 below.
            Run($"click {Sect(ally)}/btnChoose");
            Assert.Equal($"【{weak.Name}】无人迎战，直接获得战利品", Alert);
            Assert.Equal((5, 45, weakRes - 200), (weak.CloseTime, ally.Surrender, Res(weak))); // 20% of one store of 1000
            Assert.Contains($"派遣【{ally.Name}】突袭了【{weak.Name}】,击破了门派防御，掠夺了", Logs());
        }

        [Fact]
        public void Rule_SectRow_MembersPlunderAndChallengeCap()
        {
            Start();
            var t = Other();
            t.Surrender = 49;
            Run("call MenPaiList ShowListByType 查看");
            // Below 50 臣服 a sect's row refuses to show its members and raises a toast instead.
            var r = Run($"click {Sect(t)}");
            Assert.Contains("toast: 臣服度不足50，无法查看成员", r);
            // The player's own row opens no member list at all.
            Assert.DoesNotContain("MemberList", r + Run($"click {Sect(Player)}"));
            t.Surrender = 50;
            Assert.Contains("opened: MemberList", Run($"click {Sect(t)}"));
            // At 50 the list shows the sect's members in MemberList order, with no select buttons.
            Assert.Equal(t.MemberList, Data.CurRoles.Select(x => x.RoleId));
            Assert.False(On("MemberList/Scroller/Member0/btnSelect"));

            // Reset to 0 so the later challenge can be seen raising it to exactly 1.
            t.Surrender = 0;
            Run("call MemberList Hide");
            foreach (var id in t.MemberList) Data.RoleIndex[id].BattleStatus = 0;
            int mine = Res(Player), theirs = Res(t);
            // 掠夺 opens the member list as a chooser; picking a row carries out the plunder and
            // closes it.
            Assert.Contains("opened: MemberList", Run($"click {Sect(t)}/btnLueDuo"));
            Assert.Contains("closed: MemberList", Run("click MemberList/Scroller/Member0/btnSelect"));
            // Plunder also lowers friendship by 2.
            Assert.Equal((-2, theirs - 5, mine + 5), (t.Friendship, Res(t), Res(Player))); // 0.5% of 1000
            Assert.Contains("无人抵抗，成功掠夺了5", Logs());

            // One below the cap of 5: this challenge goes through and raises the count to 5, and
            // the next one is refused before any list opens.
            Data.CommonSave.CurChallengeCount = 4;
            Assert.Contains("opened: MemberList", Run($"click {Sect(t)}/btnTiaoZhan"));
            Assert.Contains("toast: 无人应战，臣服度上升1", Run("click MemberList/Scroller/Member0/btnSelect"));
            Assert.Equal((5, 1), (Data.CommonSave.CurChallengeCount, t.Surrender));
            r = Run($"click {Sect(t)}/btnTiaoZhan");
            Assert.Contains("toast: 已达到最大挑战次数，下个20年再来", r);
            Assert.DoesNotContain("MemberList", r);
            Assert.Equal((5, 1), (Data.CommonSave.CurChallengeCount, t.Surrender));
        }

        /// <summary>
        /// Prefix of the learnable-skill rows in the detail's skill panel.
        /// </summary>
        const string L = "RoleDetail/PannelSkill/Scroller/LearnSkill";

        /// <summary>
        /// Opens the rename dialog for the role shown in RoleDetail, types the name and confirms;
        /// the result shows as a toast or as the changed name.
        /// </summary>
        static void Rename(string name)
        {
            Run("call RoleDetail ShowChangeName");
            Run("type Tips/Panel/input/InputField " + name);
            Run("click Tips/Panel/input/BtnPanel/BtnYes");
        }

        /// <summary>
        /// Opens RoleDetail directly for any role, including another sect's, without going through
        /// a list.
        /// </summary>
        static void Detail(Role r) => Scene.Get<RoleDetail>("RoleDetail").ShowRoleDetail(r);

        [Fact]
        public void RoleDetail_ShowsRoleAndButtonsAct()
        {
            Start();
            Player.AddRandom();
            Run($"call MemberList ShowByType 查看 {Player.Id}");
            Run("click MemberList/Scroller/Member0");
            var r = Data.CurRoles[0];
            // A fresh member shows a 90% break rate, and the button reads 驱逐 for the player's own
            // roles.
            Assert.Equal((r.Name, $"寿命：{r.Age} / {r.MaxAge}", "90%", "驱逐"), (Txt("RoleDetail/textName"), Txt("RoleDetail/textAge"), Txt("RoleDetail/textTuPoRate"), Txt("RoleDetail/btnQuit/Text")));
            Assert.StartsWith("与本门关系：0\n\n师傅：无\n", Txt("RoleDetail/textRelation"));
            Run("click RoleDetail/skill1");
            Assert.Contains(Data.PreloadSkill[r.SkillIds[0]].skillName, Txt("Tips/Panel/Skill/Panel/title"));
            Run("click RoleDetail/texing1");
            Assert.True(On("Tips/Panel/alert"));

            // Setting a dropdown's value writes through to the role: DDBattle index 2 gives 防守 and
            // DDProduce index 0 gives 无.
            Scene.Get<Dropdown>("RoleDetail/DDBattle").value = 2;
            Scene.Get<Dropdown>("RoleDetail/DDProduce").value = 0;
            Assert.Equal((WorkBattleType.防守, WorkProductionType.无), (r.WorkBattleType, r.WorkProductionType));

            Run("call RoleDetail ShowChangeName");
            // The input starts filled with the current name.
            Assert.Equal(r.Name, Scene.Get<InputField>("Tips/Panel/input/InputField").text);
            Rename("李长青");
            Assert.Equal(("李长青", "李长青"), (r.Name, Txt("RoleDetail/textName")));

            int loyalty = r.Loyalty;
            Run("click RoleDetail/btnQuit");
            Assert.Equal("确定驱逐？", Alert);
            Assert.Contains("closed: RoleDetail", Yes());
            // Expelling costs 60 loyalty and moves the role to NoMenpaiID.
            Assert.Equal((MenPai.NoMenpaiID, loyalty - 60), (r.MenPaiId, r.Loyalty));
            Assert.DoesNotContain(r.RoleId, Player.MemberList);
            Assert.Contains("【李长青】 不敢相信你的决定，愤然离开", Logs());
        }

        [Fact]
        public void Rule_RoleDetail_RenameRefusals()
        {
            Start();
            Run($"call MemberList ShowByType 查看 {Player.Id}");
            Run("click MemberList/Scroller/Member0");
            var r = Player.GetMasterRole();
            var name = r.Name;
            // An empty name and a 16-character name are refused with a toast and leave the name as
            // it was; the next step shows that 15 characters pass.
            foreach (var (typed, toast) in new[] { ("", "名字不能为空"), (new string('云', 16), "名字太长") })
            {
                Rename(typed);
                Assert.Equal((toast, name), (Toast, r.Name));
            }
            Rename(new string('云', 15));
            Assert.Equal(new string('云', 15), r.Name);

            // For another sect's role the rename dialog never opens.
            Detail(Other().GetMasterRole());
            Run("call RoleDetail ShowChangeName");
            Assert.False(On("Tips/Panel/input"));
        }

        [Fact]
        public void Rule_RoleDetail_RecruitRefusalsAndSuccess()
        {
            Start();
            var t = Other();
            var o = t.GetMasterRole();
            Detail(o);
            // Another sect's role gets 招募 on the same button that reads 驱逐 for the player's own
            // roles.
            Assert.Equal("招募", Txt("RoleDetail/btnQuit/Text"));
            t.Surrender = 69;
            Run("click RoleDetail/btnQuit");
            Assert.Equal("门派臣服度太低,无法招募", Alert);
            (t.Surrender, o.Loyalty) = (70, -51);
            Run("click RoleDetail/btnQuit");
            Assert.Equal("关系太低无法招募", Alert);
            o.Loyalty = -10;
            // Adds members until the sect is full, so recruiting meets the member cap.
            Player.AddRandomNum(1, Player.GetMaxCountByLv() - 1);
            Assert.Equal(18, Player.MemberList.Count); // 12 + 6 × 门派 Lv1
            Run("click RoleDetail/btnQuit");
            Assert.Equal("门派人数已满", Alert);
            Assert.Equal(t.Id, o.MenPaiId);

            // Removing the last member frees one place, so the recruit can go through.
            Player.Quit(Data.RoleIndex[Player.MemberList.Last()]);
            Run("click RoleDetail/btnQuit");
            Assert.Equal("确定招募？", Alert);
            Assert.Contains("closed: RoleDetail", Yes());
            // Recruiting costs the source sect 50 臣服 (70 becomes 20) and resets the role's loyalty
            // to 0.
            Assert.Equal((Player.Id, 20, 0), (o.MenPaiId, t.Surrender, o.Loyalty));
            Assert.DoesNotContain(o.RoleId, t.MemberList);
            Assert.Equal($"成功招募【{o.Name}】 ", Toast);
            Assert.Contains($"【{t.Name}】对你的行为十分不满，臣服度下降50", Logs());
        }

        [Fact]
        public void Rule_RoleDetail_BreakPillSkillsSlotsAndNext()
        {
            Start();
            Player.AddRandom();
            var r = Player.GetMasterRole();
            Detail(r);
            Run("call RoleDetail UseTuPoDan");
            // One pill raises the rate to 100, and the pill label reads 筑基丹(4) afterwards.
            Assert.Equal((100, "100%", "筑基丹(4)"), (r.BreakRate, Txt("RoleDetail/textTuPoRate"), Txt("RoleDetail/textDan")));
            r.Lv = 5; // 筑基: needs 凝金丹 1201, none in the storehouse
            Run("call RoleDetail UseTuPoDan");
            // The refusal leaves the rate as it was.
            Assert.Equal(("数量不足", 100), (Alert, r.BreakRate));

            // Forgetting skill 0 must leave the rest in their order.
            var left = r.SkillIds.Skip(1).ToList();
            Run("call RoleDetail RemoveSkill 0");
            Assert.StartsWith("确认遗忘技能【", Alert);
            Yes();
            Assert.Equal(left, r.SkillIds);
            var o = Other().GetMasterRole();
            Detail(o);
            Run("call RoleDetail RemoveSkill 0");
            // Another sect's role cannot have its skills removed or its equipment chosen from the
            // player's storehouse.
            Assert.Equal("你是不是管太多了？", Alert);
            Assert.DoesNotContain("opened", Run("call RoleDetail ShowEquip 2")); // not ours: no storehouse

            Detail(r);
            // Slot 2 opens the storehouse with this role as the one being equipped.
            Assert.Contains("opened: StoreHouse", Run("call RoleDetail ShowEquip 2"));
            // Choosing for slot 2 disables the 防具 category button, and slot 4 disables the pets
            // button.
            Assert.False(Scene.Get<Button>("StoreHouse/BtnGroup/Btn1").interactable); // 防具
            Assert.Same(r, Data.CurEquipChooseRole);
            Run("call RoleDetail ShowEquip 4");
            Assert.False(Scene.Get<Button>("StoreHouse/BtnGroup/Btn20").interactable); // pets
            // With a weapon in place, slot 1 opens the Equip panel instead of the storehouse.
            r.Weapon = new Equip();
            r.Weapon.Load(Data.PreloadEquip[1101]);
            Assert.Contains("opened: Equip", Run("call RoleDetail ShowEquip 1"));

            // The player sect has two members here, so each step moves to the other row whichever
            // way it goes.
            var rows = List(MemberListType.查看);
            Detail(rows[1]);
            Run("call RoleDetail Next 1");
            Assert.Equal(rows[0].Name, Txt("RoleDetail/textName")); // wraps from the last
            Run("call RoleDetail Next 2");
            Assert.Equal(rows[1].Name, Txt("RoleDetail/textName"));
        }

        // A pupil whose master knows 3101 (rarity 3), 4101 (4), 5101 (5), the pupil's own 2101 and an id above 6000.
        static (Role pupil, Role master) Pair()
        {
            // The pupil is a woman and the master a man.
            Role pupil = Member(0), master = Member(1);
            (pupil.SkillIds, master.SkillIds) = (new List<int> { 2101 }, new List<int> { 2101, 3101, 4101, 5101, 6101 });
            pupil.Master = master.RoleId;
            // Both sides of the link are set, as the Relation panel does when it pairs a master
            // and a pupil.
            master.Pupils.Add(pupil.RoleId);
            return (pupil, master);
        }

        [Fact]
        public void SkillLearning_PillTeachesMasterSkill()
        {
            Start();
            var (pupil, _) = Pair();
            Detail(pupil);
            Run("call RoleDetail ShowCanLearnSkill");
            Assert.True(On("RoleDetail/PannelSkill"));
            // Three rows: 3101, 4101 and 5101. The shared 2101 is left out, and so is 6101.
            Assert.Equal(3, Rows("RoleDetail/PannelSkill"));
            Assert.Contains("裂地斩", Txt(L + "0/textSkillName"));
            // The consume label is 消耗:, then the pill name rendered with 2 for rarity 3, then x1;
            // rarities 4 and 5 use 4 and 6 in the next test.
            Assert.Equal("消耗:" + Data.RenderString("传功丹", 2) + "x1", Txt(L + "0/textConsume"));
            // Two 1202 pills are stocked, and learning 3101 spends one.
            GlobalUI.Instance.StoreHouseJs.AddConsumeItemById(1202, 2);
            Run("click " + L + "0");
            Assert.Equal(new[] { 2101, 3101 }, pupil.SkillIds);
            Assert.Equal(1, GlobalUI.Instance.StoreHouseJs.GetItem(1202).ItemNum);
            Assert.StartsWith($"【{pupil.Name}】学会了【", Alert);
            // The new skill slot shows the name with each character on its own line.
            Assert.Contains("裂\n地\n斩", Txt("RoleDetail/skill2/TextName"));
        }

        [Fact]
        public void Rule_SkillLearning_PillTiersAndRefusals()
        {
            Start();
            var (pupil, master) = Pair();
            Assert.Equal(new[] { 3101, 4101, 5101 }, pupil.GetCanLearnSkillIds());
            Detail(pupil);
            Run("call RoleDetail ShowCanLearnSkill");
            // The [3..^2] slice drops the 消耗: prefix and the x1 suffix, leaving just the rendered
            // pill name.
            Assert.Equal(Data.RenderString("传功丹", 4), Txt(L + "1/textConsume")[3..^2]);
            Assert.Equal(Data.RenderString("传功丹", 6), Txt(L + "2/textConsume")[3..^2]);
            var house = GlobalUI.Instance.StoreHouseJs;
            // 1202 and 1604 are stocked but not 1402, so row 1 is refused and nothing is learned.
            house.AddConsumeItemById(1202, 1);
            house.AddConsumeItemById(1604, 1);
            Run("click " + L + "1"); // 4101 wants 1402
            Assert.Equal(("传功丹数量不足", 1), (Alert, pupil.SkillIds.Count));

            pupil.SkillIds.AddRange(new[] { 2201, 2301, 2401, 2501, 2202 }); // Role.SkillCount 6 reached
            Run("click " + L + "2");
            // The skill cap is checked before any pill is spent, so 1604 stays at 1.
            Assert.Equal(("已掌握6个法术，无法继续学习", 6, 1), (Alert, pupil.SkillIds.Count, house.GetItem(1604).ItemNum));
            pupil.SkillIds.RemoveAt(5);
            pupil.SkillIds.Add(3101);
            // The shown list still offers 3101, so the duplicate is caught at click time and the
            // 1202 pill is not spent.
            Run("click " + L + "0"); // the list was shown before 3101 was known
            Assert.Equal(($"【{pupil.Name}】已经掌握了该技能，不能重复学习", 1), (Alert, house.GetItem(1202).ItemNum));
            Assert.Equal(new[] { 4101, 5101 }, pupil.GetCanLearnSkillIds());
        }

        [Fact]
        public void Relation_MarriageThenChildThroughTheClock()
        {
            Start();
            Role man = Member(1), woman = Member(0);
            // Mode 1 is marriage and shows jieJunPanel.
            Assert.Contains("opened: Relation", Run("call Relation ShowByType 1"));
            Assert.True(On("Relation/jieJunPanel"));
            Assert.Contains("opened: MemberList", Run("click Relation/btnRole1"));
            // Selecting a role closes the list and puts the name on the button.
            Assert.Contains("closed: MemberList", Run($"click {Row(man)}/btnSelect"));
            Assert.Equal(man.Name, Txt("Relation/btnRole1/Text"));
            Run("click Relation/btnRole2");
            Run($"click {Row(woman)}/btnSelect");
            Run("call Relation BtnYesClick");
            Assert.Equal("成功结为道侣", Alert);
            // After success both role buttons go back to 选择.
            Assert.Equal((woman.RoleId, man.RoleId, "选择"), (man.Spouse, woman.Spouse, Txt("Relation/btnRole1/Text")));

            (Data.StopTime, Data.MonthTime) = (false, 0.1f);
            // Releases the held clock and waits a year at a time for up to 40 years, stopping as
            // soon as a child appears.
            for (int y = 0; y < 40 && woman.Children.Count == 0; y++) Run("wait 12");
            var child = Data.RoleIndex[Assert.Single(woman.Children)];
            Assert.Equal((man.RoleId, woman.RoleId, Player.Id), (child.Father, child.Mother, child.MenPaiId));
            // Both parents hold the same child list.
            Assert.Equal(woman.Children, man.Children);
            Assert.Contains($"【{man.Name}】与【{woman.Name}】诞下了【{child.Name}】", Logs());
            Assert.InRange(child.FeatureIds.Count, 1, 3);
        }

        [Fact]
        public void Rule_Relation_RefusalsAndMasterPupil()
        {
            Start();
            Role master = Member(1), pupil = Member(0);
            Run("call Relation ShowByType 1");
            Run("call Relation BtnYesClick");
            // Confirming with no partners chosen is refused.
            Assert.Equal("请选择男/女方", Alert);
            // Partners chosen, then the master/pupil mode: the choices are dropped.
            Run("click Relation/btnRole1");
            Run($"click {Row(master)}/btnSelect");
            Run("click Relation/btnRole2");
            Run($"click {Row(pupil)}/btnSelect");
            // Switching to mode 2 drops the choices, so confirming is refused again.
            Run("call Relation ShowByType 2");
            Assert.True(On("Relation/baiShiPanel"));
            Run("call Relation BtnYesClick");
            Assert.Equal("请选择师傅/徒弟", Alert);
            Run("click Relation/btnRole1");
            Run($"click {Row(master)}/btnSelect");
            Run("click Relation/btnRole2");
            Run($"click {Row(master)}/btnSelect");
            // Picking the same role twice raises an alert and clears the second button.
            Assert.Equal(("师傅/徒弟不能相同", "选择"), (Alert, Txt("Relation/btnRole2/Text")));
            Run("click Relation/btnRole2");
            Run($"click {Row(pupil)}/btnSelect");
            Run("call Relation BtnYesClick");
            Assert.Equal("成功结为师徒", Alert);
            Assert.Equal(new[] { pupil.RoleId }, master.Pupils);
            Assert.Equal(master.RoleId, pupil.Master);
            Run("click Relation/btnRole2");
            // Reopening the pupil chooser leaves out the new pupil, because the 徒弟 filter skips
            // roles with a master.
            Assert.DoesNotContain(pupil, Data.CurRoles); // has a master now
        }

        [Fact]
        public void Rule_Children_NoBirthAtMemberCap()
        {
            Start();
            Role man = Member(1), woman = Member(0);
            (man.Spouse, woman.Spouse) = (woman.RoleId, man.RoleId);
            // Asking for 30 still fills only to the cap, as the next line checks.
            Player.AddRandomNum(1, 30);
            Assert.Equal(Player.GetMaxCountByLv(), Player.MemberList.Count);
            // A MaxAge of 500 for every member means nobody dies and frees a place during the
            // wait.
            foreach (var id in Player.MemberList) Data.RoleIndex[id].MaxAge = 500;
            (Data.StopTime, Data.MonthTime) = (false, 0.1f);
            // Twenty years pass with a married couple in a full sect, yet no child is born and the
            // count stays at 18.
            Assert.Contains("month 240", Run("wait 240"));
            Assert.Empty(woman.Children);
            Assert.Equal(18, Player.MemberList.Count);
        }
    }
}
