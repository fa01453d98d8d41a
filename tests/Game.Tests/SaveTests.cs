// Saves: the yearly auto-save, the separate save file with its twenty-year limit,
// and what a round trip through a save keeps.
using System.IO;
using System.Linq;
using Script.Global;
using Script.Model;
using Xunit;
using static Game.Tests.StartAndClockTests;

namespace Game.Tests
{
    /// <summary>
    /// Shares StartGame, Months and Player with StartAndClockTests and reads its files under
    /// SaveDir.
    /// </summary>
    public class SaveTests : GameTest
    {
        /// <summary>
        /// The manual save slot, kept apart from the yearly xxSave.es3.
        /// </summary>
        string SaveFile => Path.Combine(SaveDir, "xxSaveFile.es3");

        [Fact]
        public void SaveAndLoad_YearlySaveAndSaveFileWithLimit()
        {
            StartGame();
            // Twelve months reach the yearly step, which writes xxSave.es3.
            Months(12);
            Assert.True(File.Exists(Path.Combine(SaveDir, "xxSave.es3")));

            // The first manual save passes without a toast and then sets SaveLimit.
            Assert.DoesNotContain("toast", Run("call GlobalSave SaveGameFile"));
            Assert.True(File.Exists(SaveFile));
            Assert.True(Data.CommonSave.SaveLimit);
            var lingShi = Player.LingShi;
            // This change comes after the save; the refused second save leaves it out of the file,
            // so the load brings back the saved amount.
            Player.LingShi = 7;
            Assert.Contains("toast: 每20年可保存一次", Run("call GlobalSave SaveGameFile"));
            Assert.Contains("= True", Run("call GlobalSave LoadGameFile"));
            Assert.Equal(lingShi, Player.LingShi);
            Assert.Equal(12, Data.CommonInt["month"]);
        }

        [Fact]
        public void Rule_Save_LoadWithoutAFileKeepsTheGame()
        {
            StartGame();
            var roles = Data.RoleIndex;
            Assert.Contains("= False", Run("call GlobalSave LoadGameFile"));
            // A failed load leaves the running game's role index as the very same object.
            Assert.Same(roles, Data.RoleIndex);
        }

        // What the save holds, as text: roles, sects, items (runtime types), map, events, common save, boss, 仙石.
        static string Snapshot()
        {
            // Items print as runtime type, id, count and rarity, plus quality for equipment, or
            // "-" when empty, so a load that rebuilt the wrong subclass shows up.
            string Item(ItemBase i) => i == null ? "-" : $"{i.GetType().Name}:{i.ItemId}x{i.ItemNum}r{i.ItemRarity}" + (i is Equip e ? "q" + e.Quality : "");
            var roles = Data.RoleIndex.Select(p => $"{p.Key}:{p.Value.RoleId},{p.Value.Name},{p.Value.Lv},{p.Value.Age},{p.Value.MaxAge},{p.Value.Lingqi}," +
                $"{p.Value.QiLi},{p.Value.TiZhi},{p.Value.WuXing},{p.Value.LingQiao},{p.Value.QiLi2},{p.Value.TiZhi2},{p.Value.WuXing2},{p.Value.LingQiao2}," +
                $"{p.Value.BreakRate},{p.Value.QiYun},{p.Value.GongFaId},{p.Value.XueMaiId},{p.Value.MenPaiId},{p.Value.Gender},{p.Value.Spouse}," +
                $"[{string.Join(",", p.Value.FeatureIds)}][{string.Join(",", p.Value.SkillIds)}]{Item(p.Value.Pet)}{Item(p.Value.Weapon)}{Item(p.Value.Armor)}");
            var sects = Data.MenPaiDic.Select(p => $"{p.Key}:{p.Value.Name},{p.Value.ComeFrom},{p.Value.Friendship},{p.Value.Surrender},{p.Value.LingShi}," +
                $"{p.Value.YaoCao},{p.Value.ShouDan},{p.Value.CloseTime},{p.Value.MasterId},{p.Value.X},{p.Value.Y},{p.Value.IsShow},[{string.Join(",", p.Value.MemberList)}]");
            // The map is flattened by the first index, then the second, one Type/Grade/Owner entry
            // per cell.
            var map = Enumerable.Range(0, Data.Maps.GetLength(0)).SelectMany(x => Enumerable.Range(0, Data.Maps.GetLength(1))
                .Select(y => $"{Data.Maps[x, y].Type}/{Data.Maps[x, y].Grade}/{Data.Maps[x, y].Owner}"));
            var c = Data.CommonSave;
            var boss = c.BossData;
            // Building one string lets Assert.Equal show the first line that differs after a load.
            return string.Join("\n", roles.Concat(sects).Append(string.Join(" ", map)).Concat(Data.ItemList.Select(Item))
                .Concat(Data.CurrentEvents.Concat(c.DailyEvents).Select(e => $"{e.Index},{e.Name},{e.Rarity},{e.LeftTime},{e.Options.Count}"))
                .Concat(c.MarketList.Select(m => Item(m.Item) + "$" + m.Price))
                .Append($"{c.GameMode},{c.LvLimit},{c.SaveLimit},{c.CurMoZuProgress},{string.Join(",", c.BuildingLv)},{string.Join(",", c.EquipTuZhiIdList.SelectMany(p => p.Value))}")
                .Append($"{boss.curBossId},{boss.leftTime},{string.Join(",", boss.levels)},{boss.curBoss.Name},{boss.curBoss.Lv}")
                .Append($"{string.Join(",", Data.CommonInt)},{Data.GlobalSave.XianShi}"));
        }

        [Fact]
        public void Rule_Save_RoundTripKeepsTheWorld()
        {
            // T1 starts in 休闲 mode.
            StartGame("T1");
            Months(3);
            var master = Player.GetMasterRole();
            // Gear, pet, rate, luck, sect relations, caps and 仙石 are moved off their defaults so
            // the round trip cannot pass on freshly made values.
            var weapon = new Equip();
            weapon.Load(Data.PreloadEquip[1202], 3);
            master.Weapon = weapon;
            var pet = new Pet();
            pet.Load(1003, 4);
            master.Pet = pet;
            master.ChangeBreak(-40);
            master.QiYun = 3;
            (Data.MenPaiDic[1003].Friendship, Data.MenPaiDic[1003].Surrender, Data.MenPaiDic[1003].CloseTime) = (-55, 12, 3);
            (Data.CommonSave.LvLimit, Data.CommonSave.CurMoZuProgress) = (24, 40);
            Data.GlobalSave.AddXianShi(7);

            // The snapshot is taken after the save, so it describes exactly what was written.
            Run("call GlobalSave SaveGameFile");
            var before = Snapshot();
            var roles = Data.RoleIndex;
            (Data.GlobalSave, Data.Maps) = (null, null);
            // With GlobalSave and Maps cleared and the data set up again, the load has to rebuild
            // them instead of finding leftovers.
            Data.InitData();
            Assert.Contains("= True", Run("call GlobalSave LoadGameFile"));
            // A new RoleIndex shows that the roles came from the file.
            Assert.NotSame(roles, Data.RoleIndex);
            Assert.Equal(before, Snapshot());
            // The clock still runs after a load.
            Assert.Equal(1, Months(1));
        }
    }
}
