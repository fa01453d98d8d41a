// Items, production, buildings, the world, the market, the map and text outlines.
using System;
using System.Collections.Generic;
using System.Linq;
using Host;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.UI.Scene;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests;

/// <summary>
/// Tests of the storehouse, item use, upgrades, production, buildings, world boss, demon realm,
/// market, map and text outlines. Every test starts a game with StartGame except the two outline
/// tests, which build effects directly under Scene.Root.
/// </summary>
public class ItemAndWorldTests : GameTest
{
    /// <summary>
    /// Pick chooses the first row of an open member list, and the tests use it to choose the
    /// disciple for a give, a use or a challenge. House is the storehouse list path passed to Rows
    /// and Texts.
    /// </summary>
    const string Pick = "click MemberList/Scroller/Member0/btnSelect", House = "StoreHouse/Scroller";
    static MenPai P => Data.GetPlayerMenPai();
    static CommonSaveData CS => Data.CommonSave;
    static StoreHouse SH => GlobalUI.Instance.StoreHouseJs;
    static EquipUI EU => GlobalUI.Instance.EquipJs;
    static GlobalUI UI => GlobalUI.Instance;
    /// <summary>
    /// Member() resolves member 0 through RoleIndex. This is the same role Pick chooses, as the
    /// give tests confirm by checking hero.Weapon after Pick.
    /// </summary>
    static Role Member() => Data.RoleIndex[P.MemberList[0]];
    /// <summary>
    /// Every label read passes through Commands.Clean before it is compared.
    /// </summary>
    static string Txt(string path) => Commands.Clean(Scene.Get<Text>(path).text);
    static string Alert => Txt("Tips/Panel/alert/des");
    static string Toast => Txt("Tips/Toast/Text");
    /// <summary>
    /// Yes confirms whatever alert is open, and Click below pairs it with a button for flows that
    /// ask before acting.
    /// </summary>
    static string Yes() => Run("click Tips/Panel/alert/BtnPanel/BtnYes");
    static void Click(string button) { Run("click " + button); Yes(); }
    /// <summary>
    /// Only active children count, so rows that the list has hidden are left out of counts and
    /// texts.
    /// </summary>
    static List<GameObject> Rows(string list) => Scene.Children(Scene.Find(list)).Where(c => c.activeSelf).ToList();
    /// <summary>
    /// Texts joins one child label per visible row with commas; for example, the pet tab gives
    /// "灵狐,玄龟".
    /// </summary>
    static string Texts(string list, string child) => string.Join(",", Rows(list).Select(r => Txt($"{list}/{r.name}/{child}")));
    static string Logs => string.Join("\n", Scene.Find("Log").GetComponentsInChildren<Text>().Select(t => Commands.Clean(t.text)));
    /// <summary>
    /// Filters on both type and ItemId, because an equip and a consumable can share an id: 1101 is
    /// both 铁剑 and 筑基丹.
    /// </summary>
    static List<T> Items<T>(int id) where T : ItemBase => Data.ItemList.OfType<T>().Where(i => i.ItemId == id).ToList();
    /// <summary>
    /// Single throws unless exactly one consumable entry has the id, so Item and Count also assert
    /// that the stack is not split.
    /// </summary>
    static ConsumableItem Item(int id) => Items<ConsumableItem>(id).Single();
    static int Count(int id) => Item(id).ItemNum;
    static bool Active(string path) => Scene.Find(path).activeInHierarchy;
    /// <summary>
    /// Writes the batch-sell slider directly; the label textSellRarity follows it, so 1 reads
    /// 批量出售1阶物品.
    /// </summary>
    static void Slider(int v) => Scene.Get<Slider>("StoreHouse/panelBatchSell/sliderRarity").value = v;
    /// <summary>
    /// Res and SetRes read and write the player sect's three resources as one tuple, in the order
    /// LingShi, ShouDan, YaoCao.
    /// </summary>
    static (int, int, int) Res => (P.LingShi, P.ShouDan, P.YaoCao);
    static void SetRes(int ls, int sd, int yc) => (P.LingShi, P.ShouDan, P.YaoCao) = (ls, sd, yc);

    // Top realm and aptitudes: nobody in this world stands against it.
    static Role Champion(Role r)
    {
        (r.Lv, r.BattleStatus) = (Role.MaxLv, 1);
        // All four aptitudes are set before CalZhanLi so the recomputed value reflects them; the
        // same helper is also applied to bosses to force a loss.
        r.QiLi = r.TiZhi = r.WuXing = r.LingQiao = 120;
        r.CalZhanLi();
        return r;
    }

    /// <summary>
    /// The expected sell value truncates three times: rarity³·20·1.2^Quality, then ·1.1^Lv. For
    /// rarity 2, quality 3 and level 2: 160·1.728 = 276, then 276·1.21 = 333.96, which truncates to
    /// 333.
    /// </summary>
    static int Price(Equip e) => (int)((int)((int)Mathf.Pow(e.ItemRarity, 3f) * 20 * Mathf.Pow(1.2f, e.Quality)) * Mathf.Pow(1.1f, e.Lv));

    [Fact]
    public void Storehouse_TabsStackingBatchSell()
    {
        StartGame();
        // Tab 33 lists every entry here: the 9 rows match houseNum, 9 of 50.
        Run("call StoreHouse ShowListByInt 33");
        Assert.Equal((9, "空间：9/50"), (Rows(House).Count, Txt("StoreHouse/houseNum")));
        Run("click StoreHouse/BtnGroup/Btn0");
        // Btn0 narrows the list to the two starting swords, and the selected tab's own button
        // stops being interactable.
        Assert.Equal(("✦ 铁剑,✦ 铁剑", false), (Texts(House, "itemName"), Scene.Get<Button>("StoreHouse/BtnGroup/Btn0").interactable));
        // The 3 join the existing 1101 pill stack, so the row reads x8 (5 at start + 3) and no
        // entry is added.
        Run("call StoreHouse AddConsumeItemById 1101 3");
        Run("click StoreHouse/BtnGroup/Btn13");
        Assert.Equal(("筑基丹", "x8"), (Texts(House, "itemName"), Txt(House + "/Item0/itemNum")));
        Run("click StoreHouse/BtnGroup/Btn20");
        Assert.Equal("灵狐,玄龟", Texts(House, "itemName"));

        // The price sum and the LingShi balance are taken before the sale, because the sale
        // removes every equip.
        int price = Data.ItemList.OfType<Equip>().Sum(Price), lingShi = P.LingShi;
        Run("call StoreHouse ShowBatchSellPanel");
        Slider(1);
        Assert.Equal("批量出售1阶物品", Txt("StoreHouse/panelBatchSell/textSellRarity"));
        Run("click StoreHouse/panelBatchSell/Btn0");
        Assert.Equal("确认出售1阶的所有装备?", Alert);
        Yes();
        // All six starting equips are rarity 1, so all six go; the 筑基丹 stack and the two pets
        // remain as 3 entries.
        Assert.Equal(($"出售6件物品，获得{price}灵石", lingShi + price, "空间：3/50"), (Toast, P.LingShi, Txt("StoreHouse/houseNum")));
        Assert.Empty(Data.ItemList.OfType<Equip>());
    }

    [Fact]
    public void Rule_Storehouse_StackingFindingPillsFullHouse()
    {
        StartGame();
        SH.AddConsumeItemById(4101);
        // Joins the first unit, giving a stack of 3.
        SH.AddConsumeItemById(4101, 2);
        for (int i = 0; i < 2; i++)
        {
            // Each book is a new entry and books do not stack, giving 2 entries of 2101. Swords
            // and pets also add one entry each, on top of the 2 starting swords and the 1 starting
            // fox, which gives 4 and 3.
            var book = new ConsumableItem();
            book.GenerateBook(2101);
            SH.AddItem(book);
            SH.AddEquipById(1101);
            SH.AddPetById(1001);
        }
        Assert.Equal((3, 2, 4, 3), (Count(4101), Items<ConsumableItem>(2101).Count, Items<Equip>(1101).Count, Items<Pet>(1001).Count));
        // Swords 1101 now follow the 筑基丹 1101 stack: the breakthrough pill is still the one found.
        Assert.Equal((5, "筑基丹(5)"), (SH.GetItem(1101).ItemNum, SH.GetLvDanString(1)));

        while (Data.ItemList.Count < Data.GetMaxHouseNum()) SH.AddEquipById(1102);
        // Once ItemList reaches GetMaxHouseNum (50 here), a new equip is refused with the 仓库已满
        // tip; the new pet and the new consumable id after it are refused too, as the final check
        // shows.
        Assert.Contains("tips: 仓库已满", Run("call StoreHouse AddEquipById 2102"));
        SH.AddPetById(1003);
        SH.AddConsumeItemById(1102);
        // Tips Hide closes the full-house alert. Adding 2 to the existing 1101 stack still goes
        // through with the house full: there is no tip, 5 + 2 = 7, and the count stays at 50
        // entries.
        Assert.DoesNotContain("仓库已满", Run("call Tips Hide") + Run("call StoreHouse AddConsumeItemById 1101 2"));
        Assert.Equal((7, 50), (Count(1101), Data.ItemList.Count));
        Assert.DoesNotContain(Data.ItemList, i => i.ItemId is 2102 or 1003 || i is ConsumableItem { ItemId: 1102 });
    }

    [Fact]
    public void Rule_Selling_PriceBatchFilterSingleSell()
    {
        StartGame();
        var blade = new Equip();
        // Load's 3 sets the blade's Quality and Upgrade(2) its Lv; these give the 1.2³ and 1.1²
        // factors in the expected price.
        blade.Load(Data.PreloadEquip[1201], 3);
        blade.Upgrade(2);
        SH.AddItem(blade);
        SH.AddConsumeItemById(1201, 3);
        // The price is (int)(276·1.21) = (int)333.96 = 333.
        int lingShi = P.LingShi, price = (int)(276 * Mathf.Pow(1.1f, 2)); // 8·20·1.2³ = 276.48
        Run("call StoreHouse ShowListByInt 33");
        Slider(2);
        // BatchSell 0 sells equips of the slider's rarity. Only the blade is rarity 2, so the six
        // rarity-1 equips stay and the 1201 consumables are untouched.
        Run("call StoreHouse BatchSell 0");
        Yes();
        Assert.Equal(($"出售1件物品，获得{price}灵石", 6, 3), (Toast, Data.ItemList.OfType<Equip>().Count(), Count(1201)));
        // BatchSell 1 targets consumables and asks first; the three 1201 units bring 480 in a
        // single toast.
        Run("call StoreHouse BatchSell 1");
        Assert.Equal("确认出售2阶的所有消耗品?", Alert);
        Yes();
        Assert.Equal(("出售3件物品，获得480灵石", 0), (Toast, Items<ConsumableItem>(1201).Count));

        // Tab 13 puts the 筑基丹 stack at Item0; its detail offers sell and use but no give.
        Run("call StoreHouse ShowListByInt 13");
        Run("click StoreHouse/Scroller/Item0");
        Assert.True(Active("Equip/btnSell") && Active("Equip/btnUse") && !Active("Equip/btnGive"));
        Run("click Equip/btnSell");
        // Selling from the detail sells one unit for 20 and closes the panel, so 5 drops to 4.
        // Since the balance was taken, the total gain is 333 + 480 + 20.
        Assert.Equal(("获得20灵石", 4, lingShi + price + 500, false), (Toast, Count(1101), P.LingShi, Active("Equip")));
    }

    [Fact]
    public void ItemDetail_GiveAndTakeAWeapon()
    {
        StartGame();
        var hero = Member();
        Run("call StoreHouse ShowListByInt 0");
        // ItemList[0] is the first starting sword, which tab 0 shows as Item0.
        var sword = Data.ItemList[0];
        Assert.Contains("opened: Equip", Run("click StoreHouse/Scroller/Item0"));
        Assert.Equal(("✦ 铁剑", "部位：武器"), (Txt("Equip/equipName"), Txt("Equip/part")));
        Assert.True(Active("Equip/btnGive") && Active("Equip/btnSell") && Active("Equip/btnUpgrade") && !Active("Equip/btnTake"));
        // Give swaps the detail panel for the member list so a wearer can be chosen.
        Assert.Matches("opened: MemberList\nclosed: Equip", Run("click Equip/btnGive"));
        Assert.Contains("closed: MemberList", Run(Pick));
        // The worn sword leaves ItemList, and the weapon tab keeps only the other sword.
        Assert.Equal((sword, 1, false), (hero.Weapon, Rows(House).Count, Data.ItemList.Contains(sword)));

        UI.RoleDetailJs.ShowRoleDetail(hero);
        // ShowEquip 1 on the role detail shows the worn weapon, where Take is offered in place of
        // Give.
        Run("call RoleDetail ShowEquip 1");
        Assert.True(Active("Equip/btnTake") && !Active("Equip/btnGive"));
        Run("click Equip/btnTake");
        // Take returns the sword to ItemList as a single unit and closes the panel.
        Assert.Equal((null, 1, false, true), (hero.Weapon, sword.ItemNum, Active("Equip"), Data.ItemList.Contains(sword)));
    }

    [Fact]
    public void Rule_Give_RoleDetailPathSwapAndPets()
    {
        StartGame();
        var hero = Member();
        var (first, second) = ((Equip)Data.ItemList[0], (Equip)Data.ItemList[1]);
        UI.RoleDetailJs.ShowRoleDetail(hero);
        // With the weapon slot empty, ShowEquip 1 opens the storehouse and records hero as
        // CurEquipChooseRole.
        Run("call RoleDetail ShowEquip 1");
        Assert.Equal((hero, true), (Data.CurEquipChooseRole, Active("StoreHouse")));
        EU.ShowEquip(first);
        // With CurEquipChooseRole set, Give equips that role directly and closes the storehouse;
        // no member list opens.
        var shown = Run("click Equip/btnGive");
        Assert.True(shown.Contains("closed: StoreHouse") && !shown.Contains("MemberList"));
        Assert.Same(first, hero.Weapon);
        EU.ShowEquip(second);
        // A second weapon replaces the first, and the first goes back to ItemList with ItemNum 1.
        Run("click Equip/btnGive");
        Assert.Equal((second, 1, true, false), (hero.Weapon, first.ItemNum, Data.ItemList.Contains(first), Data.ItemList.Contains(second)));

        Run("call StoreHouse ShowListByInt 20");
        var fox = Items<Pet>(1001).Single();
        // Pets are given through the member list here, so Pick follows each give.
        EU.ShowPet(fox);
        Run("click Equip/btnGive");
        Run(Pick);
        Assert.Equal((fox, 0), (hero.Pet, Items<Pet>(1001).Count));
        var turtle = Items<Pet>(1002).Single();
        EU.ShowPet(turtle);
        Run("click Equip/btnGive");
        Run(Pick);
        Assert.Equal((turtle, fox), (hero.Pet, Items<Pet>(1001).Single())); // the pet it had goes back
        // Passing hero shows the turtle as worn by hero, which offers Take; taking it clears the
        // slot and returns the turtle to ItemList.
        EU.ShowPet(turtle, hero);
        Run("click Equip/btnTake");
        Assert.Equal((null, turtle), (hero.Pet, Items<Pet>(1002).Single()));
    }

    /// <summary>
    /// Use shows the item and presses use. If that opened the member list, it picks member 0 and
    /// returns both outputs, so callers can tell whether a target was asked for.
    /// </summary>
    static string Use(ConsumableItem item)
    {
        EU.ShowConsumableItem(item);
        var r = Run("click Equip/btnUse");
        return Active("MemberList") ? r + Run(Pick) : r;
    }

    [Fact]
    public void Rule_UseItem_TargetsCapsBooksResources()
    {
        StartGame();
        var hero = Member();
        SH.AddConsumeItemById(1102);
        int lingqi = hero.Lingqi;
        // 1102 asks for a target. Used on member 0, it adds 300 Lingqi, consumes its single unit
        // and closes the detail panel.
        Assert.Contains("opened: MemberList", Use(Item(1102)));
        Assert.Equal((lingqi + 300, false, 0), (hero.Lingqi, Active("Equip"), Items<ConsumableItem>(1102).Count));
        // A second pick after the unit is gone gives 数量不足 and adds nothing.
        Run(Pick);
        Assert.Equal(("数量不足", lingqi + 300), (Toast, hero.Lingqi));

        // 后天体质 +1 stops where innate plus acquired reach 150; the pill is used all the same.
        SH.AddConsumeItemById(1103, 2);
        (hero.TiZhi, hero.TiZhi2) = (100, 49);
        Use(Item(1103));
        // 100 innate + 50 acquired reaches the 150 limit from 49 in one step.
        Assert.Equal(50, hero.TiZhi2);
        Use(Item(1103));
        Assert.Equal(("该资质已达上限", 50, 0), (Toast, hero.TiZhi2, Items<ConsumableItem>(1103).Count));

        // Takes the first rarity-2 skill that the hero does not know yet.
        var skill = Data.PreloadSkill.Values.First(s => s.itemRarity == 2 && !hero.SkillIds.Contains(s.index)).index;
        // Keeps only the last four known skills; the count is clamped at 0, so a shorter list is
        // left whole.
        hero.SkillIds.RemoveRange(0, Math.Max(0, hero.SkillIds.Count - 4));
        for (int i = 0; i < 2; i++)
        {
            var book = new ConsumableItem();
            book.GenerateBook(skill);
            SH.AddItem(book);
            Use(book);
        }
        // The second book is refused, so the skill is known once and one book entry remains; books
        // count under ItemId 2101 whichever skill they teach.
        Assert.Equal((1, 1), (hero.SkillIds.Count(s => s == skill), Items<ConsumableItem>(2101).Count));
        Assert.Contains("已经掌握了该技能", Alert);
        // Closes the member list so that Use's Active("MemberList") check on the resource items
        // starts from a closed list.
        Run("call MemberList Hide");

        var (ls, sd, yc) = Res;
        foreach (var (id, toast) in new[] { (4101, "灵石增加了"), (4102, "兽丹增加了"), (4103, "药草增加了"), (4301, "药草增加了") })
        {
            SH.AddConsumeItemById(id);
            // Resource items apply without a target and consume their unit.
            Assert.DoesNotContain("opened", Use(Item(id)));
            Assert.Equal((toast, 0), (Toast, Items<ConsumableItem>(id).Count));
        }
        // LingShi and ShouDan each gain 11000 from one item; YaoCao's 11000 is the sum of 4103 and
        // 4301.
        Assert.Equal((ls + 11000, sd + 11000, yc + 11000), Res);
        // Unlike 1102, 筑基丹 1101 opens no target list and the stack stays at 5.
        Assert.DoesNotContain("opened", Use(Item(1101)));
        Assert.Equal(5, Count(1101));
    }

    [Fact]
    public void Rule_EquipUpgrade_TablesRefusalsOutcomeMax()
    {
        StartGame();
        var sword = (Equip)Data.ItemList[0];
        // Base: forging rarity 1 with no smith costs (int)(800·1.2⁸·0.2) = 687.
        float[] rates = { 0.9f, 0.8f, 0.7f, 0.6f, 0.5f, 0.4f, 0.3f, 0.2f, 0.1f, 0.05f }, costs = { 0.2f, 0.4f, 0.6f, 0.8f, 1f, 1.25f, 1.5f, 1.75f, 2.25f, 3f };
        var armour = new Equip();
        armour.Load(Data.PreloadEquip[2101], 2);
        // The upgrade sits in the increment, so the ten checks cover levels 0 to 9 and the armour
        // ends at Lv 10.
        for (int lv = 0; lv < 10; lv++, armour.Upgrade(1))
            Assert.Equal((rates[lv], (int)(687 * costs[lv]) / 2), (armour.GetUpgradeRate(), armour.GetUpgradeCost()));
        // Ten levels: (2·4 + 3·4 + 4 + 6)·((quality + rarity)·3 + 12)/30 percent on 防御 (102).
        Assert.Equal((10, 102), (armour.Lv, armour.LvAttribute.Single().type));
        // With quality 2 and rarity 1, (2+1)·3+12 = 21, so 30·21/30 = 21 percent, giving 1.21.
        Assert.Equal(1.21f, armour.LvAttribute.Single().value, 4);
        EU.ShowEquip(armour);
        // At the top level the click raises no alert, only the toast.
        Assert.DoesNotContain("tips:", Run("click Equip/btnUpgrade"));
        Assert.Equal("已经是最高等级", Toast);

        EU.ShowEquip(sword);
        Run("click Equip/btnUpgrade");
        // The cleaned alert keeps literal \n sequences; the rate and both costs are the level-0
        // values from the table.
        Assert.Equal("确认强化?\\n\\n成功率：90%\\n消耗灵石：68\\n消耗兽丹：68", Alert);
        P.LingShi = 67;
        // LingShi 67, one short of 68, refuses the upgrade.
        Yes();
        Assert.Equal("灵石不足", Toast);
        SetRes(1000, 67, 0);
        Click("Equip/btnUpgrade");
        // LingShi is enough but ShouDan 67 is not, and neither resource is spent.
        Assert.Equal(("兽丹不足", 0, 1000, 67), (Toast, sword.Lv, P.LingShi, P.ShouDan));
        P.ShouDan = 1000;
        Click("Equip/btnUpgrade");
        // Both costs are paid whatever the roll: 1000 − 68 = 932.
        Assert.Equal((932, 932), (P.LingShi, P.ShouDan));
        // The roll comes from the seeded Random, so both outcomes are asserted rather than one.
        if (sword.Lv == 1)
        {
            Assert.Equal(("强化成功", "✦ 铁剑 +1", 101), (Toast, Txt("Equip/equipName"), sword.LvAttribute.Single().type));
            // One attribute of type 101 worth 1 + 2·((Quality+1)·3+12)/3000; Quality 0 gives 1 +
            // 2·15/3000 = 1.01.
            Assert.Equal(1 + 2 * ((sword.Quality + 1) * 3 + 12) / 3000f, sword.LvAttribute.Single().value, 4);
        }
        else
            Assert.Equal(("强化失败", 0, 0), (Toast, sword.Lv, sword.LvAttribute.Count));
    }

    [Fact]
    public void Rule_PetUpgrade_TwoAlikeAndMax()
    {
        StartGame();
        var fox = Items<Pet>(1001).Single();
        EU.ShowPet(fox);
        Run("click Equip/btnUpgrade");
        Assert.Equal("确认升级?\\n\\n消耗：灵狐*2", Alert);
        Yes();
        // With no other fox, the upgrade is refused and the rarity stays 1.
        Assert.Equal(("没有足够的宠物进行升级", 1), (Toast, fox.ItemRarity));
        SH.AddPetById(1001, 1);
        SH.AddPetById(1001, 2);
        SH.AddPetById(1002, 1);
        Click("Equip/btnUpgrade");
        // A rarity-2 fox and a turtle do not count, and one rarity-1 fox is not enough, so it is
        // refused again with 3 foxes held.
        Assert.Equal(("没有足够的宠物进行升级", 3), (Toast, Items<Pet>(1001).Count));
        SH.AddPetById(1001, 1);
        Click("Equip/btnUpgrade");
        // A second rarity-1 fox allows it: the two are consumed, leaving the upgraded fox and the
        // added rarity-2 fox, both rarity 2.
        Assert.Equal("2,2", string.Join(",", Items<Pet>(1001).Select(p => p.ItemRarity)));
        // The upgraded fox now has 2 features and shows ★★; the two turtles are untouched.
        Assert.Equal((2, 2, 2, "品阶：★★"), (fox.ItemRarity, fox.Features.Count, Items<Pet>(1002).Count, Txt("Equip/rarity")));
        var king = new Pet();
        // Load with Pet.MaxUpGradeLv gives a fox already at the top rarity; shown as worn, it is
        // refused by toast with no alert.
        king.Load(1001, Pet.MaxUpGradeLv);
        EU.ShowPet(king, Member());
        Assert.DoesNotContain("tips:", Run("click Equip/btnUpgrade"));
        Assert.Equal("已经是最高品阶", Toast);
    }

    static void Worker(int lv, WorkProductionType work)
    {
        // Worker clears member 0's features, sets its level and work type, then reloads both
        // panels' info so their costs and rates are recomputed.
        var r = Member();
        r.FeatureIds.Clear();
        (r.Lv, r.WorkProductionType) = (lv, work);
        UI.LianQiJs.LoadLianQiInfo();
        UI.LianDanJs.LoadLianDanInfo();
    }

    [Fact]
    public void Forging_QueueAndMonthlyProduce()
    {
        StartGame();
        Data.MonthTime = 0.3f;
        Worker(20, WorkProductionType.炼器);
        Run("call LianQi Show");
        Run("call LianQi ShowTuZhi");
        // At building level 1 the blueprint list holds these six equips, in this order.
        Assert.Equal("铁剑,木杖,布衣,皮甲,护身符,聚灵珠", Texts("LianQi/panelTuZhi/Scroller", "itemName"));
        Run("click LianQi/panelTuZhi/Scroller/TuZhi0/BtnAdd");
        // BtnAdd queues one order, and the count label shows the queue length.
        Assert.Equal((1101, "剩余数量：1"), (CS.LianQiList.Single(), Txt("LianQi/textLianQiCount")));
        int shouDan = P.ShouDan;
        // Waits at most 30 steps and stops once a third sword exists.
        for (int m = 0; m < 30 && Items<Equip>(1101).Count == 2; m++) Run("wait 1");
        // The finished sword cost 160 ShouDan, equal to GetMaxProgress(1) at level 20, and the
        // current id, progress and queue are all cleared.
        Assert.Equal((3, shouDan - 160, 0, 0, 0), (Items<Equip>(1101).Count, P.ShouDan, CS.LianQiId, CS.LianQiProgress, CS.LianQiList.Count));
        Assert.Contains("成功炼制了【✦ 铁剑】", Logs);
        Run("call LianQi ReloadUI");
        // With nothing in progress, the item label reads 无.
        Assert.Equal(("炼器等级：20", "无"), (Txt("LianQi/textLv"), Txt("LianQi/textItemName")));
    }

    [Fact]
    public void Alchemy_QueueAndMonthlyProduce()
    {
        StartGame();
        Data.MonthTime = 0.3f;
        Worker(20, WorkProductionType.炼丹);
        Run("call LianDan Show");
        Run("call LianDan ShowTuZhi");
        Assert.Equal("筑基丹,聚气丹,强身丹", Texts("LianDan/panelTuZhi/Scroller", "itemName"));
        Run("click LianDan/panelTuZhi/Scroller/TuZhi0/BtnAdd");
        Run("click LianDan/panelTuZhi/Scroller/TuZhi0/BtnAdd");
        // Each BtnAdd appends, so two clicks queue 1101 twice.
        Assert.Equal(("1101,1101", "剩余数量：2"), (string.Join(",", CS.LianDanList), Txt("LianDan/textLianQiCount")));
        int yaoCao = P.YaoCao, entries = Data.ItemList.Count;
        // Stops at 7, which is the 5 starting pills + 2.
        for (int m = 0; m < 40 && Count(1101) < 7; m++) Run("wait 1");
        // Pills stack, so the entry count is unchanged; YaoCao falls by 2·160.
        Assert.Equal((7, entries, yaoCao - 320, 0), (Count(1101), Data.ItemList.Count, P.YaoCao, CS.LianDanList.Count));
        Assert.Contains("成功炼制了【筑基丹】", Logs);
    }

    [Fact]
    public void Rule_Production_CostsRatesGatesShortageFailureGiveUp()
    {
        StartGame();
        var (lq, ld) = (UI.LianQiJs, UI.LianDanJs);
        // Nobody at work (level 0): each level short of the blueprint's base costs ×1.2 (forging) or ×1.1 (alchemy).
        Worker(1, WorkProductionType.采集);
        // Level 0 gives a forging success rate of 0, which the failure case below relies on.
        Assert.Equal((687, 0d, 342), (lq.GetMaxProgress(1), lq.GetSuccessRate(1), ld.GetMaxProgress(1)));
        // Forging building level 3 widens the blueprints to every equip of rarity 3 or less.
        CS.BuildingLv[BuildingType.炼器] = 3;
        Worker(20, WorkProductionType.炼器);
        Run("call LianQi Show");
        Run("call LianQi ShowTuZhi");
        var rows = Rows("LianQi/panelTuZhi/Scroller");
        Assert.Equal((Data.PreloadEquip.Values.Count(e => e.itemRarity <= 3), 160, 1d), (rows.Count, lq.GetMaxProgress(1), lq.GetSuccessRate(1)));
        string row = "LianQi/panelTuZhi/Scroller/" + rows[^1].name; // rarity 3: 2400·1.2⁴, 20/24·0.9
        // (int)(2400·2.0736) = 4976, and 20/24·0.9 = 0.75, shown as 75%.
        Assert.Equal(("消耗:4976", "75%"), (Txt(row + "/consume"), Txt(row + "/rate")));
        Worker(20, WorkProductionType.炼丹);
        Assert.Equal((3513, 0.5833), (ld.GetMaxProgress(3), Math.Round(ld.GetSuccessRate(3), 4)));

        // Short of 药草 (兽丹) for a month's work or for the rest of the item, nothing moves.
        CS.LianDanList.Add(1102);
        P.YaoCao = 9;
        // With 9 YaoCao, Produce takes 1102 off the queue as the current order but makes no
        // progress and spends nothing.
        ld.Produce();
        Assert.Equal((1102, 0, 9), (CS.LianDanId, CS.LianDanProgress, P.YaoCao));
        Worker(20, WorkProductionType.炼器);
        (CS.LianQiId, CS.LianQiProgress, P.ShouDan) = (1101, 155, 4);
        lq.Produce();
        // Five progress points remain but only 4 ShouDan are held, so nothing moves.
        Assert.Equal((155, 4, 2), (CS.LianQiProgress, P.ShouDan, Items<Equip>(1101).Count));
        P.ShouDan = 5;
        lq.Produce();
        // With 5 ShouDan it finishes: 155 + 5 = 160, ShouDan falls to 0, the id clears and a third
        // sword appears.
        Assert.Equal((0, 0, 3), (CS.LianQiId, P.ShouDan, Items<Equip>(1101).Count));

        // A failed forging keeps the order and starts again; GiveUp moves on to the next in the queue.
        Worker(0, WorkProductionType.炼器);
        (CS.LianQiId, CS.LianQiProgress, P.ShouDan) = (1101, 680, 100);
        lq.Produce();
        // At rate 0, 7 ShouDan finish the last 7 of 687 (100 → 93), then the forging fails;
        // progress resets, 1101 stays current and no sword is added.
        Assert.Equal((1101, 0, 93, 3), (CS.LianQiId, CS.LianQiProgress, P.ShouDan, Items<Equip>(1101).Count));
        Assert.Contains("【铁剑】炼制失败", Logs);
        CS.LianQiList.AddRange(new[] { 2101, 3101 });
        Run("call LianQi GiveUp");
        // GiveUp drops 1101 and takes 2101 from the head of the queue, leaving 3101 (护身符) queued.
        Assert.Equal((2101, "布衣", "护身符"), (CS.LianQiId, Txt("LianQi/textItemName"), Texts("LianQi/Queue", "textName")));
        Run("click LianQi/Queue/Queue0/BtnCancel");
        Assert.Equal((0, "剩余数量：0"), (CS.LianQiList.Count, Txt("LianQi/textLianQiCount")));
        CS.LianDanList.Add(1103);
        Run("call LianDan GiveUp");
        // The alchemy side is the same: 1102 is dropped, and 1103 becomes current at progress 0
        // with an empty queue.
        Assert.Equal((1103, 0, 0), (CS.LianDanId, CS.LianDanProgress, CS.LianDanList.Count));
    }

    [Fact]
    public void Buildings_UpgradeTheHall()
    {
        StartGame();
        Run("call DaDian ShowDaDian");
        Assert.Equal("门派 Lv1,炼器 Lv1,炼丹 Lv1,仓库 Lv1", string.Join(",", Enumerable.Range(0, 4).Select(i => Txt($"DaDian/Btn{i}/Text"))));
        Run("click DaDian/Btn0");
        Assert.Equal("花费10000灵石升级大殿？", Alert);
        Yes();
        // Starting LingShi is below 10000, so the hall stays at 1.
        Assert.Equal(("灵石不足", 1), (Toast, CS.BuildingLv[BuildingType.门派]));
        P.LingShi = 12000;
        Click("DaDian/Btn0");
        // 12000 − 10000 = 2000 remain, and the button label follows the new level.
        Assert.Equal(("升级成功", 2, 2000, "门派 Lv2"), (Toast, CS.BuildingLv[BuildingType.门派], P.LingShi, Txt("DaDian/Btn0/Text")));
    }

    [Fact]
    public void Rule_Buildings_CostsRefusalsCaps()
    {
        StartGame();
        // The cost is indexed by current level, from 1 to 4.
        Assert.Equal(new[] { 10000, 25000, 100000, 170000 }, new[] { 1, 2, 3, 4 }.Select(Data.GetBuildingCost));
        var lv = CS.BuildingLv;
        // Try presses building button kind, records the alert, confirms it, and returns "alert |
        // toast".
        string Try(int kind) { Run($"click DaDian/Btn{kind}"); var a = Alert; Yes(); return a + " | " + Toast; }
        Run("call DaDian ShowDaDian");
        SetRes(100000, 100000, 100000);
        Assert.Equal("花费5000灵石,5000兽丹升级炼器 | 大殿等级不足", Try(1));
        Assert.Equal("花费5000灵石,5000药草升级炼丹 | 大殿等级不足", Try(2));
        Assert.Equal("花费3333灵石,3333兽丹,3333药草升级仓库 | 大殿等级不足", Try(3));
        // With the hall at 1 every side building is refused and nothing is spent: LingShi stays at
        // 100000.
        Assert.Equal((1, 1, 1, 100000), (lv[BuildingType.炼器], lv[BuildingType.炼丹], lv[BuildingType.仓库], P.LingShi));
        lv[BuildingType.门派] = 2;
        foreach (var (kind, low, msg) in new[] { (1, 1, "兽丹不足"), (2, 2, "药草不足"), (3, 2, "药草不足"), (3, 1, "兽丹不足"), (3, 0, "灵石不足") })
        {
            // The resource indexed by low (0 LingShi, 1 ShouDan, 2 YaoCao) is set to 3332, one
            // below the 3333 storehouse part, and the other two to 9000.
            SetRes(low == 0 ? 3332 : 9000, low == 1 ? 3332 : 9000, low == 2 ? 3332 : 9000);
            Assert.EndsWith(" | " + msg, Try(kind));
            Assert.Equal(1, lv[(BuildingType)kind]);
        }
        SetRes(20000, 20000, 20000);
        Assert.All(new[] { 1, 2, 3 }, k => Assert.EndsWith("升级成功", Try(k)));
        Assert.Equal((2, 2, 2, "仓库 Lv2"), (lv[BuildingType.炼器], lv[BuildingType.炼丹], lv[BuildingType.仓库], Txt("DaDian/Btn3/Text")));
        // LingShi paid 5000 + 5000 + 3333 = 13333; ShouDan and YaoCao each paid 5000 + 3333 =
        // 8333.
        Assert.Equal((20000 - 13333, 20000 - 8333, 20000 - 8333), Res);
        (lv[BuildingType.门派], P.LingShi) = (5, 1000000);
        // At hall level 5 the alert still quotes GetBuildingCost(5) = 260000, but the upgrade is
        // refused and nothing is spent.
        Assert.Equal("花费260000灵石升级大殿？ | 大殿已达到最高等级", Try(0));
        Assert.Equal((5, 1000000), (lv[BuildingType.门派], P.LingShi));
    }

    [Fact]
    public void WorldBoss_ChallengeWinDrops()
    {
        StartGame();
        var hero = Champion(Member());
        Run("call World ShowByType 0");
        Assert.Equal(("赤羽火凰", "剩余时间：30年"), (Txt("World/textName"), Txt("World/textLeftTime")));
        Assert.Contains("opened: MemberList", Run("call World ChallengeShenShou"));
        // Picking the fighter starts the battle at once.
        Assert.Matches("opened: .*Battle", Run(Pick));
        Assert.StartsWith($"【{hero.Name}】战胜了神兽,神兽离开了,获得了【灵石袋】x 2", Alert);
        // The win gives 2 of 4101, marks the boss defeated and sets levels[99900] to 8.
        Assert.Equal((2, true, 8), (Count(4101), CS.BossData.defeated, CS.BossData.levels[99900]));
        Assert.Equal(("神兽已离开", false, false), (Txt("World/textName"), Active("World/imgBoss"), Active("MemberList")));
        Assert.Contains("战胜了神兽", Logs);
    }

    [Fact]
    public void Rule_WorldBoss_RefusalLossCapDefeatedSend()
    {
        StartGame();
        var (hero, boss) = (Member(), CS.BossData);
        hero.BattleStatus = 0.5f;
        Run("call World ShowByType 0");
        Run("call World ChallengeShenShou");
        // A BattleStatus below 0.6 makes the disciple refuse, so no battle opens.
        Assert.DoesNotMatch("opened: .*Battle", Run(Pick));
        Assert.Equal($"【{hero.Name}】状态低于60%，不愿出战", Alert);
        hero.BattleStatus = 1;
        Champion(boss.curBoss);
        Assert.Matches("opened: .*Battle", Run(Pick));
        // A champion boss wins: the boss is not defeated, levels stays at 4 and no reward is
        // given.
        Assert.Equal((false, 4, 0), (boss.defeated, boss.levels[99900], Items<ConsumableItem>(4101).Count));

        (boss.curBoss = new Role()).Load(Data.PreloadRole[99900]);
        boss.levels[99900] = Role.MaxLv - 2;
        Champion(hero);
        // Send lists the sects that can send a disciple; only the player's sect is listed here.
        Run("call World SendChallengeShenShou");
        Assert.Equal("青云门", Texts("MenPaiList/Scroller", "textMenPaiName"));
        Run("click MenPaiList/Scroller/MenPai0/btnChoose");
        // The win from MaxLv−2 leaves levels at MaxLv and closes the list.
        Assert.Equal((true, Role.MaxLv, false), (boss.defeated, boss.levels[99900], Active("MenPaiList")));
        Assert.StartsWith($"【青云门】弟子【{hero.Name}】战胜了神兽", Alert);
        Run("call Tips Hide");
        // Once the boss is defeated, neither command opens a panel.
        Assert.DoesNotContain("opened", Run("call World ChallengeShenShou") + Run("call World SendChallengeShenShou"));
    }

    // A lost fight leaves a disciple hurt and refused; a month gives back 0.1 of health, up to 1, and the same disciple fights again.
    [Fact]
    public void Rule_Clock_HealthComesBackAfterALostFight()
    {
        StartGame();
        var hero = Member();
        Champion(CS.BossData.curBoss);
        Run("call World ShowByType 0");
        Run("call World ChallengeShenShou");
        Run(Pick);
        // Closes the battle panel before the second challenge.
        Run("call Battle SetActive False");
        var hurt = hero.BattleStatus;
        // A lost fight leaves BattleStatus at most 0.5, below the 0.6 a disciple needs to fight.
        Assert.InRange(hurt, 0f, 0.5f);
        Run("call World ChallengeShenShou");
        Assert.DoesNotMatch("opened: .*Battle", Run(Pick));
        Run("call Tips Hide");
        StartAndClockTests.Months(1);
        Assert.Equal(hurt + 0.1f, hero.BattleStatus, 4);
        StartAndClockTests.Months(10);
        Assert.Equal(1f, hero.BattleStatus);
        Run("call World ChallengeShenShou");
        Assert.Matches("opened: .*Battle", Run(Pick));
    }

    [Fact]
    public void DemonRealm_GateSummonRaid()
    {
        StartGame();
        Run("call World ShowByType 1");
        Run("call World TuXiMoZu");
        Assert.Equal("尚未开启，无法突袭", Alert);
        // A member at the level cap opens the realm at the next year's step.
        Member().Lv = CS.LvLimit - 1;
        StartAndClockTests.Months(12);
        // One level below LvLimit, a year passes with MainEventFlag still 0.
        Assert.Equal(0, CS.MainEventFlag);
        Member().Lv = CS.LvLimit;
        StartAndClockTests.Months(12);
        Assert.Contains("「主线」魔族降临", Logs);
        Run("call World TuXiMoZu");
        Assert.Equal("是否开启挑战？击退魔族。", Alert);
        Yes();
        var mozu = Data.MenPaiDic[MenPai.MozuMenpaiID];
        // Confirming starts tier 1 with 30 demon members.
        Assert.Equal((1, 30, "◥ 魔界先锋1 ◤出现！"), (CS.CurMoZuLevel, mozu.MemberList.Count, Toast));
        Run("call World ShowMoZuMember");
        Assert.Equal(30, Rows("MemberList/Scroller").Count);
        Run("call MemberList Hide");

        Champion(Member());
        // Member 0 and four new random members are made champions, so the raid succeeds.
        for (int i = 0; i < 4; i++) Champion(P.AddRandom());
        Run("call World TuXiMoZu");
        Run("click MenPaiList/Scroller/MenPai0/btnChoose");
        // The raid adds 10 progress and sets the demon sect's CloseTime to 3.
        Assert.Equal((10, "击破了魔族防御，攻略进度+10", 3), (CS.CurMoZuProgress, Toast, mozu.CloseTime));
        Run("call World ShowByType 1");
        Assert.Equal(("◥ 魔界先锋1 ◤", "▌10%▐"), (Txt("World/textMoJieLvTitle"), Txt("World/textProgress")));
    }

    [Fact]
    public void Rule_DemonRealm_StrengthenTierFullProgress()
    {
        StartGame();
        var mozu = Data.MenPaiDic[MenPai.MozuMenpaiID];
        var world = UI.WorldUIJs;
        CS.CurMoZuLevel = 1;
        world.GenerateMoZu();
        // The level-1 members carry no weapon.
        Assert.All(mozu.MemberList, id => Assert.Null(Data.RoleIndex[id].Weapon));
        world.GenerateMoZu();
        // After the second call the sect holds 60 members and the toast names tier 3.
        Assert.Equal((60, "◥ 魔界先锋3 ◤出现！"), (mozu.MemberList.Count, Toast));
        // Each tier-3 member wears a weapon, armour and 法宝 at Lv 3; weapon rarity is GetMainLv of
        // the member's level, capped at 5.
        Assert.All(mozu.MemberList.Select(id => Data.RoleIndex[id]), r => Assert.Equal((3, 3, 3, EquipPart.法宝, Math.Min(Role.GetMainLv(r.Lv), 5)),
            (r.Weapon.Lv, r.Armor.Lv, r.FaBao.Lv, r.FaBao.EquipPart, r.Weapon.ItemRarity)));
        CS.CurMoZuLevel = 9;
        // Level 9 starts the 主力 title series at 1.
        Assert.Equal("◥ 魔界主力1 ◤", world.GetLevelName());
        CS.CurMoZuProgress = 100;
        Run("wait 1");
        // At full progress one month clears the members and progress and raises LvLimit to 20.
        Assert.Equal((0, 0, 20), (mozu.MemberList.Count, CS.CurMoZuProgress, CS.LvLimit));
        (CS.LvLimit, CS.CurMoZuProgress) = (Role.MaxLv - 1, 100);
        Run("wait 1");
        // From MaxLv−1, LvLimit stops at MaxLv.
        Assert.Equal(Role.MaxLv, CS.LvLimit);
    }

    [Fact]
    public void Market_BuyPricedByRarity_RefusedWhenShort_AdGivesOne()
    {
        StartGame();
        Run("call Market Reload");
        Run("call Market Show");
        var (stock, first) = (CS.MarketList, CS.MarketList[0]);
        Assert.Equal((7, "仙石：0"), (Rows("Market/Scroller").Count, Txt("Market/textXianshi")));
        // Every price is twice the item's rarity.
        Assert.All(stock, m => Assert.Equal(m.Item.ItemRarity * 2, m.Price));
        Data.AddXianShi(first.Price - 1);
        Run("click Market/Scroller/Goods0/BtnBuy");
        // One 仙石 short: the alert shows and the good stays in the stock.
        Assert.Equal(("仙石不足", 7), (Alert, stock.Count));
        Run("call Market GetXianShi");
        // GetXianShi adds 1, bringing the balance to exactly the price.
        Assert.Equal(("获得1仙石", first.Price, $"仙石：{first.Price}"), (Toast, Data.GlobalSave.XianShi, Txt("Market/textXianshi")));
        Run("click Market/Scroller/Goods0/BtnBuy");
        // Buying moves the item into ItemList as one unit, spends every 仙石 and drops the good from
        // MarketList and the list rows.
        Assert.Equal((1, 6, 0, true, false), (first.Item.ItemNum, Rows("Market/Scroller").Count, Data.GlobalSave.XianShi, Data.ItemList.Contains(first.Item), stock.Contains(first)));
    }

    [Fact]
    public void WorldMap_TilesSectsClickDrag()
    {
        StartGame();
        Run("call World ShowByType 0");
        // One step lets the map build its tiles before they are read.
        Scene.Step();
        var map = Scene.Find("World/Map");
        var tiles = Scene.Children(map).Select(c => c.GetComponent<Tile>()).ToList();
        string Shown(Tile t, string what) => t.transform.Find(what).GetComponent<TextMesh>().text;
        Assert.Equal(121, tiles.Count);
        for (int k = 0; k < 121; k++)
            Assert.Equal((Data.Maps[k / 11, k % 11], k / 11 - 5f, k % 11 - 5f), (tiles[k].Info, tiles[k].transform.position.x, tiles[k].transform.position.y));
        var sects = Data.MenPaiDic.Values.Where(m => m.IsShow).ToList();
        var homes = tiles.Where(t => t.Info.Type == 0).ToList();
        // Each shown sect owns exactly one type-0 tile, and its X and Y point at that tile.
        Assert.Equal(sects.Select(m => m.Id).Order(), homes.Select(t => t.Info.Owner).Order());
        Assert.All(sects, m => Assert.Equal(m.Id, Data.Maps[m.X, m.Y].Owner));
        var mine = homes.Single(t => t.Info.Owner == Data.PlayerMenPaiId);
        mine.OnSpriteClick();
        // Clicking the home tile shows the sect name on the tile and in MapInfo, plus the grade
        // with 级.
        Assert.Equal(("青云门", "青云门", mine.Info.Grade + "级"), (Shown(mine, "type"), Txt("World/MapInfo/name"), Shown(mine, "grade")));
        tiles.First(t => t.Info.Type == 2).OnSpriteClick();
        Assert.Equal("森林", Txt("World/MapInfo/name"));
        var at = map.transform.position;
        Scene.Step(5);
        // Five steps without drag input leave the map where it was.
        Assert.Equal((at.x, at.y), (map.transform.position.x, map.transform.position.y));
    }

    static VertexHelper Quad(byte alpha = 255)
    {
        var vh = new VertexHelper();
        // Two triangles cover the unit square: six vertices in colour (10,20,30,alpha).
        vh.AddUIVertexTriangleStream(new[] { (0, 0), (0, 1), (1, 1), (1, 1), (1, 0), (0, 0) }
            .Select(p => new UIVertex { position = new Vector3(p.Item1, p.Item2, 0), color = new Color32(10, 20, 30, alpha) }).ToList());
        return vh;
    }

    static List<UIVertex> Mesh(VertexHelper vh)
    {
        var list = new List<UIVertex>();
        // Reads back the triangle stream, the layout that ModifyMesh writes copies into.
        vh.GetUIVertexStream(list);
        return list;
    }

    static List<UIVertex> Apply(ModifiedShadow effect, byte alpha = 255)
    {
        var vh = Quad(alpha);
        effect.ModifyMesh(vh);
        return Mesh(vh);
    }

    static T Effect<T>() where T : Shadow
    {
        var go = new GameObject("label");
        go.transform.SetParent(Scene.Root.transform, false);
        var e = go.AddComponent<T>();
        (e.effectColor, e.effectDistance) = (new Color(1, 0, 0, 1), new Vector2(2, 3));
        return e;
    }

    // Copy number `copy` is the quad moved by (dx, dy) in the effect colour, alpha scaled by the vertex's.
    static void AssertCopy(List<UIVertex> all, int copy, double dx, double dy, byte alpha)
    {
        // The untouched quad supplies the reference positions.
        var orig = Mesh(Quad());
        for (int i = 0; i < 6; i++)
        {
            // Copy n occupies vertices 6n to 6n+5.
            var v = all[copy * 6 + i];
            Assert.Equal(orig[i].position.x + dx, v.position.x, 4);
            Assert.Equal(orig[i].position.y + dy, v.position.y, 4);
            // The copy's colour is the effect's red, and its alpha comes from the source vertex:
            // 128 in the circle test.
            Assert.Equal((255, 0, 0, alpha), (v.color.r, v.color.g, v.color.b, v.color.a));
        }
    }

    [Fact]
    public void TextOutline_Outline8Copies()
    {
        var all = Apply(Effect<Outline8>());
        // 8 copies plus the original make 54 vertices.
        Assert.Equal(9 * 6, all.Count);
        int copy = 0;
        // x runs outer and y inner, skipping (0,0): copy 0 is offset (−2, −3) and copy 7 is offset
        // (2, 3).
        for (int x = -1; x <= 1; x++)
            for (int y = -1; y <= 1; y++)
                if (x != 0 || y != 0) AssertCopy(all, copy++, 2 * x, 3 * y, 255);
        // The original comes last, from vertex 48 on, with positions and alpha unchanged.
        Assert.Equal(Mesh(Quad()).Select(v => (v.position, v.color.a)), all.Skip(48).Select(v => (v.position, v.color.a)));
    }

    [Fact]
    public void Rule_TextOutline_CircleRingsClampInactivePool()
    {
        var circle = Effect<CircleOutline>();
        var all = Apply(circle, 128);
        // Ring 1: 4 samples at half the distance from 45°; ring 2: 6 samples at the full distance from 0°.
        Assert.Equal((4 + 6 + 1) * 6, all.Count);
        for (int i = 0; i < 4; i++)
            AssertCopy(all, i, Math.Cos(Math.PI / 4 + i * Math.PI / 2), 1.5 * Math.Sin(Math.PI / 4 + i * Math.PI / 2), 128);
        for (int i = 0; i < 6; i++)
            AssertCopy(all, 4 + i, 2 * Math.Cos(i * Math.PI / 3), 3 * Math.Sin(i * Math.PI / 3), 128);
        // The original follows the 10 copies, from vertex 60 on.
        Assert.Equal(Mesh(Quad()).Select(v => v.position), all.Skip(60).Select(v => v.position));
        circle.circleCount = 0;
        all = Apply(circle);
        // circleCount 0 leaves a single ring of 4 at the full distance, starting from 45°.
        Assert.Equal((4 + 1) * 6, all.Count);
        AssertCopy(all, 0, 2 * Math.Cos(Math.PI / 4), 3 * Math.Sin(Math.PI / 4), 255);

        var outline = Effect<Outline8>();
        outline.gameObject.SetActive(false);
        // An inactive effect adds no copies, leaving the 6 original vertices.
        Assert.Equal(6, Apply(outline).Count);
        outline.gameObject.SetActive(true);
        Apply(outline);
        // Another pass on a fresh quad again gives exactly 54, so earlier passes add nothing
        // extra.
        Assert.Equal(54, Apply(outline).Count);
    }
}
