/*
 * The scene's main script. Awake registers the panels in GlobalUI, loads the data once and either
 * continues the saved game or opens NewGame. Update runs the game clock: a month every
 * GlobalData.MonthTime seconds unless StopTime is set, with yearly, ten-, twenty- and fifty-year steps.
 * ShowToast shows a short message on the Tips object's Toast child. CheckInit prepares a new
 * world after NewGame has created the sects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Battle;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.Extension;
using Script.UI.Scene.Logic;
using Script.UI.Scroller.Controller;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Script.UI.Scene
{
    public class Main : MonoBehaviour
    {
        public Tips TipJs;
        public NewGame NewGameJs;
        public MemberList MemberListJs;
        public MenPaiList MenPaiListJs;
        public MutiBattleList MutiBattleListJs;
        public EventController EventJs;
        public BattleSystem BattleJs;
        public EquipUI EquipJs;
        public RoleDetail RoleDetailJs;
        public DailyScrollerController DailyJs;
        public StoreHouse StoreHouseJs;
        public WorldUI WorldUIJs;
        public DaDianUI DaDianJs;
        public LianQi LianQiJs;
        public LianDan LianDanJs;
        public Relation RelationJs;
        public MarketScrollerController MarketJs;
        public Example AdJs;

        /// <summary>
        /// The world map is MapSize by MapSize, 121 tiles, and CheckInit puts each shown sect on a
        /// different one.
        /// </summary>
        private const int MapSize = 11;
        private const int MaxTileGrade = 5;
        private const int StartLvLimit = 16; //初始等级上限
        /// <summary>
        /// Counted in months: PassMonth lowers the boss's leftTime once a month, so 360 gives each
        /// boss 30 in-game years.
        /// </summary>
        private const int BossLeftTime = 360;
        private const float ToastTime = 2f;
        private const float BirthChance = 0.2f; //联姻每年生育几率
        private const float LueDuoChance = 0.3f; //友好度0以下 每年掠夺几率
        private const float TuXiChance = 0.3f; //友好度-70以下 每年突袭几率
        private const int MarketEquipCount = 3;
        private const int MarketDanCount = 3;
        private const int MarketPetCount = 1;
        private const int MarketPricePerRarity = 2; //仙石价格 = 稀有度 * 2
        private const float HealthPerMonth = 0.1f; //每月恢复健康
        private const int MoZuRecover = 20; //魔族每50年恢复攻略进度

        /// <summary>
        /// Seconds gathered toward the next month; it is reset to zero rather than reduced, so any
        /// overshoot is dropped and one frame passes at most one month.
        /// </summary>
        private float _time;
        /// <summary>
        /// Seconds left on the current toast; zero or below means no toast countdown is running.
        /// </summary>
        private float _toastTime;
        private bool _continue;

        void Awake()
        {
            var ui = GlobalUI.Instance;
            ui.MainJs = this;
            ui.TipJs = TipJs;
            ui.NewGameJs = NewGameJs;
            ui.MemberListJs = MemberListJs;
            ui.MenPaiListJs = MenPaiListJs;
            ui.MutiBattleListJs = MutiBattleListJs;
            ui.EventJs = EventJs;
            ui.BattleJs = BattleJs;
            ui.EquipJs = EquipJs;
            ui.RoleDetailJs = RoleDetailJs;
            ui.DailyJs = DailyJs;
            ui.StoreHouseJs = StoreHouseJs;
            ui.WorldUIJs = WorldUIJs;
            ui.DaDianJs = DaDianJs;
            ui.LianQiJs = LianQiJs;
            ui.LianDanJs = LianDanJs;
            ui.RelationJs = RelationJs;
            ui.MarketJs = MarketJs;
            ui.AdJs = AdJs;

            // An empty PreloadSkill is taken as the sign that resources were never loaded, so a
            // later Awake does not load them again.
            if (GlobalData.Instance.PreloadSkill.Count == 0)
                GlobalData.Instance.LoadResources();
            _continue = GlobalSave.Instance.LoadGame();
            if (_continue)
            {
                NewGameJs.Hide();
            }
            else
            {
                GlobalData.Instance.InitData();
                NewGameJs.Show();
            }
        }

        void Start()
        {
            // Lists are reloaded here only for a continued game; a new world reloads them at the
            // end of CheckInit instead.
            if (_continue)
                ReloadLists();
        }

        void Update()
        {
            // The toast countdown runs before the clock checks, so toasts still expire while time
            // is stopped or before any sect exists.
            if (_toastTime > 0)
            {
                // Calling ShowTips each frame brings Tips back, with its Panel hidden, if it was
                // deactivated while a toast is up.
                ShowTips();
                _toastTime -= Time.deltaTime;
                if (_toastTime <= 0)
                {
                    TipJs.transform.Find("Toast").gameObject.SetActive(false);
                    // Tips itself is hidden only if its Panel dialog is closed, so an open dialog
                    // is not taken down with the toast.
                    if (!TipJs.transform.Find("Panel").gameObject.activeSelf)
                        TipJs.Hide();
                }
            }

            // An empty MenPaiDic means NewGame has not created the sects yet, so no months pass.
            if (GlobalData.Instance.StopTime || GlobalData.Instance.MenPaiDic.Count == 0)
                return;
            _time += Time.deltaTime;
            if (_time < GlobalData.Instance.MonthTime)
                return;
            _time = 0;
            PassMonth();
        }

        public void ShowToast(string info)
        {
            ShowTips();
            var toast = TipJs.transform.Find("Toast");
            toast.gameObject.SetActive(true);
            toast.GetComponentInChildren<Text>().text = info;
            // A new toast replaces the text and restarts the full two-second timer.
            _toastTime = ToastTime;
        }

        //提示挂在Tips下：对话框关闭后，只留提示显示
        private void ShowTips()
        {
            // When Tips is already active its Panel may hold an open dialog, so nothing is hidden.
            if (TipJs.gameObject.activeSelf)
                return;
            TipJs.transform.Find("Panel").gameObject.SetActive(false);
            TipJs.gameObject.SetActive(true);
        }

        public void CheckInit()
        {
            var data = GlobalData.Instance;
            data.Maps = new TileInfo[MapSize, MapSize];
            for (var i = 0; i < MapSize; i++)
            for (var j = 0; j < MapSize; j++)
                data.Maps[i, j] = new TileInfo { Type = Random.Range(1, 6), Grade = Random.Range(1, MaxTileGrade + 1) };
            foreach (var mp in data.MenPaiDic.Values.Where(m => m.IsShow))
            {
                // Positions are redrawn until the tile is not yet type 0, so no two shown sects
                // share a tile.
                do
                {
                    mp.X = Random.Range(0, MapSize);
                    mp.Y = Random.Range(0, MapSize);
                } while (data.Maps[mp.X, mp.Y].Type == 0);

                data.Maps[mp.X, mp.Y].Type = 0;
                data.Maps[mp.X, mp.Y].Owner = mp.Id;
            }

            // Zero means no level limit was set, so an existing limit is kept.
            if (data.CommonSave.LvLimit == 0)
                data.CommonSave.LvLimit = StartLvLimit;
            // Blueprint ids are grouped by rarity: an item of rarity 3 and index 305 ends up in
            // the list under key 3.
            foreach (var equip in data.PreloadEquip.Values)
                AddTuZhi(data.CommonSave.EquipTuZhiIdList, equip.itemRarity, equip.index);
            // Consumables with an index below 2000 are treated as pills here, the same filter
            // RestockMarket uses.
            foreach (var dan in data.PreloadConsumableItem.Values.Where(c => c.index < 2000))
                AddTuZhi(data.CommonSave.DanTuZhiIdList, dan.itemRarity, dan.index);

            // ReloadLists runs last so the reloaded panels read the data built by the calls before
            // it.
            RestockMarket();
            RefillDaily();
            CalZhanLi();
            ReloadLists();
        }

        private static void AddTuZhi(Dictionary<int, List<int>> list, int lv, int id)
        {
            if (!list.ContainsKey(lv))
                list[lv] = new List<int>();
            list[lv].Add(id);
        }

        private void ReloadLists()
        {
            // Awake never sets EventScrollerJs, so it may still be null here and the
            // null-conditional skips it.
            GlobalUI.Instance.EventScrollerJs?.Reload();
            StoreHouseJs.Reload();
            DailyJs.Reload();
        }

        private void RefillDaily()
        {
            var data = GlobalData.Instance;
            // Only event ids from 110101 to 199999 inclusive are candidates for daily events.
            var ids = data.PreloadEvent.Keys.Where(id => id >= 110101 && id <= 199999).ToList();
            ids.Shuffle();
            // Shuffling then taking the first DailyEventMaxNum gives that many distinct events, or
            // every candidate if there are fewer.
            data.CommonSave.DailyEvents = ids.Take(GlobalData.DailyEventMaxNum)
                .Select(id => new EventEntity().NewEvent(data.PreloadEvent[id])).ToList();
            data.CommonSave.CurDailyEventsCount = 0;
        }

        private void RestockMarket()
        {
            var data = GlobalData.Instance;
            // The stock is built in full and then replaces MarketList, so nothing from the old
            // stock carries over.
            var list = new List<MarketItem>();
            var equips = data.PreloadEquip.Values.ToList();
            for (var i = 0; i < MarketEquipCount; i++)
            {
                var equip = new Equip();
                // Items are picked with replacement, so the same equipment may appear more than
                // once.
                equip.Load(equips[Random.Range(0, equips.Count)]);
                // Price is rarity times MarketPricePerRarity: rarity 4 costs 8.
                list.Add(new MarketItem { Item = equip, Price = equip.ItemRarity * MarketPricePerRarity });
            }

            var dans = data.PreloadConsumableItem.Values.Where(c => c.index < 2000).ToList();
            for (var i = 0; i < MarketDanCount; i++)
            {
                var dan = new ConsumableItem();
                dan.Load(dans[Random.Range(0, dans.Count)]);
                list.Add(new MarketItem { Item = dan, Price = dan.ItemRarity * MarketPricePerRarity });
            }

            var pets = data.GetPetDataList();
            for (var i = 0; i < MarketPetCount; i++)
            {
                var pet = new Pet();
                pet.Load(pets[Random.Range(0, pets.Count)].index, Random.Range(1, 4));
                list.Add(new MarketItem { Item = pet, Price = pet.ItemRarity * MarketPricePerRarity });
            }

            data.CommonSave.MarketList = list;
        }

        private void CalZhanLi()
        {
            var data = GlobalData.Instance;
            // Each role's ZhanLi is refreshed first, because the sect totals below are summed from
            // it.
            foreach (var role in data.RoleIndex.Values)
                role.CalZhanLi();
            foreach (var mp in data.MenPaiDic.Values)
                mp.ZhanLi = mp.MemberList.Sum(id => data.RoleIndex.TryGetValue(id, out var r) ? r.ZhanLi : 0);
        }

        private void PassMonth()
        {
            var data = GlobalData.Instance;
            // The month counter in CommonInt is raised in place, and the new total drives every
            // periodic step below.
            var month = ++data.CommonInt["month"];
            // A copy of the roles is iterated, so the loop stays valid if these calls change
            // RoleIndex.
            foreach (var role in data.RoleIndex.Values.ToList())
            {
                role.XiuLian();
                // Battle status recovers 0.1 a month up to 1: 0.35 becomes 0.45, and 0.95 is
                // capped at 1.
                role.BattleStatus = Math.Min(role.BattleStatus + HealthPerMonth, 1f);
            }
            CalZhanLi();

            // Events whose LeftTime equals FixEventTime never count down; the rest lose a month
            // and are dropped at 0 or below.
            foreach (var e in data.CurrentEvents.Where(e => e.LeftTime != EventEntity.FixEventTime))
                e.LeftTime--;
            data.CurrentEvents.RemoveAll(e => e.LeftTime <= 0);
            GlobalUI.Instance.EventScrollerJs?.Reload();

            LianQiJs.LoadLianQiInfo();
            LianQiJs.Produce();
            LianDanJs.LoadLianDanInfo();
            LianDanJs.Produce();

            var boss = data.CommonSave.BossData;
            if (--boss.leftTime <= 0)
            {
                // The next boss follows the current one in BossIdList and wraps: with three ids
                // and the current at index 2, (2 + 1) % 3 gives index 0; an unlisted id gives
                // IndexOf -1, so also index 0.
                var next = data.BossIdList[(data.BossIdList.IndexOf(boss.curBossId) + 1) % data.BossIdList.Count];
                boss.Load(boss.levels, BossLeftTime, next, false);
                boss.curBoss = new Role();
                boss.curBoss.Load(data.PreloadRole[next]);
                boss.curBoss.Lv = boss.levels[next];
            }

            if (data.CommonSave.CurMoZuProgress >= 100)
            {
                // At 100 or more every demon-sect member dies, over a copied list in case Die
                // changes it; progress then restarts and LvLimit rises by SecLvCount, capped at
                // MaxLv.
                foreach (var id in data.MenPaiDic[MenPai.MozuMenpaiID].MemberList.ToList())
                    data.RoleIndex[id].Die();
                data.CommonSave.CurMoZuProgress = 0;
                data.CommonSave.LvLimit = Math.Min(data.CommonSave.LvLimit + Role.SecLvCount, Role.MaxLv);
            }

            // The checks are independent, so month 240 runs the yearly, ten-year and twenty-year
            // steps in that order.
            if (month % 12 == 0)
                PassYear();
            if (month % 120 == 0)
            {
                RefillDaily();
                DailyJs.Reload();
                RestockMarket();
            }

            if (month % 240 == 0)
            {
                data.CommonSave.CurChallengeCount = 0;
                data.CommonSave.SaveLimit = false;
                if (data.CommonSave.GameMode == GameModeType.普通)
                    foreach (var mp in data.MenPaiDic.Values.Where(m => m.IsShow && !m.IsPlayer()))
                        MainSceneLogic.Instance.Strengthen(mp.Id, month / 240);
            }

            if (month % 600 == 0)
                data.CommonSave.CurMoZuProgress = Math.Max(data.CommonSave.CurMoZuProgress - MoZuRecover, 0);
        }

        private void PassYear()
        {
            var data = GlobalData.Instance;
            foreach (var role in data.RoleIndex.Values.ToList())
                role.AgeGrow();
            foreach (var mp in data.MenPaiDic.Values.Where(m => m.CloseTime > 0))
                mp.CloseTime--;
            data.SetWorldLevel();

            var player = data.GetPlayerMenPai();
            // MainEventFlag 0 lets this main-story log fire once, when any role in
            // GetSortMemberList(0) reaches LvLimit; setting it to 1 stops repeats.
            if (data.CommonSave.MainEventFlag == 0 &&
                player.GetSortMemberList(0).Any(r => r.Lv >= data.CommonSave.LvLimit))
            {
                data.CommonSave.MainEventFlag = 1;
                GlobalUI.Instance.ShowMainLog(MainLogType.主线, "魔族降临，魔气肆虐，可在世界中突袭魔族");
            }

            foreach (var mother in player.GetSortMemberList(0))
            {
                // A birth needs Gender 0, a spouse found in RoleIndex, room in the sect and a roll
                // under 0.2; capacity is checked per mother, so births stop once the sect fills.
                if (mother.Gender != 0 || !data.RoleIndex.TryGetValue(mother.Spouse, out var father) ||
                    player.MemberList.Count >= player.GetMaxCountByLv() || Random.Range(0f, 1f) >= BirthChance)
                    continue;
                var child = new Role();
                // The child is registered first, then gets aptitude and features from both parents
                // before the family links are set.
                child.GenerateRandomToRoleIndex();
                child.GenerateZiZhiFromParents(father, mother);
                child.ExtendFeatures(father, mother);
                child.Father = father.RoleId;
                child.Mother = mother.RoleId;
                father.Children.Add(child.RoleId);
                mother.Children.Add(child.RoleId);
                player.Join(child);
                GlobalUI.Instance.ShowMainLog(MainLogType.人际,
                    "【" + father.Name + "】与【" + mother.Name + "】诞下了【" + child.Name + "】");
            }

            foreach (var mp in data.MenPaiDic.Values.Where(m => m.IsShow && !m.IsPlayer()).ToList())
            {
                // The two rolls are independent, so a sect with friendship below -70 may both
                // plunder and raid in the same year.
                if (mp.Friendship < 0 && Random.Range(0f, 1f) < LueDuoChance)
                    mp.LueDuo(null, data.PlayerMenPaiId);
                if (mp.Friendship < -70 && Random.Range(0f, 1f) < TuXiChance)
                    mp.TuXi(data.PlayerMenPaiId);
            }

            GlobalSave.Instance.SaveGame();
        }
    }
}
