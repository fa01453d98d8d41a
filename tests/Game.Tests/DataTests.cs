// The shipped data as the start loads it (GlobalData.LoadResources from Main.Awake): every id the code
// names, and something in each bucket the code's random picks draw from.
using System;
using System.Linq;
using Script.Common;
using Script.Global;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Reads the data tables as loaded at game start. Nothing here changes them.
    /// </summary>
    public class DataTests : GameTest
    {
        [Fact]
        public void Start_LoadsEveryIdTheCodeNames()
        {
            // Sprite ids must be exactly 1 to 9, no more and no fewer.
            Assert.Equal(Enumerable.Range(1, 9), Data.PreloadSprite.Keys.OrderBy(k => k));
            // 1101 and 1104 are the basic attack and counter ids the battle tests filter logs by.
            Assert.All(new[] { 1101, 1102, 1103, 1104, 2101, 2105, 3102 }, id => Assert.Contains(id, Data.PreloadSkill.Keys));
            Assert.Equal("攻击", Data.PreloadSkill[1101].skillName);
            Assert.Equal("反击", Data.PreloadSkill[1104].skillName);
            // The features 9100 to 9108, plus the individual ids listed.
            Assert.All(Enumerable.Range(9100, 9).Concat(new[] { 99101, 2002, 3007, 3008, 3015, 3032, 3035, 4001, 4003, 4004, 4013, 4018, 5005, 5009, 5010 }),
                id => Assert.Contains(id, Data.PreloadFeature.Keys));
            // Each listed pet has one attribute entry per rarity: after sorting, exactly 1, 2, 3,
            // 4, 5.
            Assert.All(new[] { 1001, 1002, 1003, 1004, 1023, 1025, 1035, 1040, 1044, 1069 },
                id => Assert.Equal(Enumerable.Range(1, 5), Data.PreloadPet[id].petAttr.Select(a => a.rarity).OrderBy(r => r)));
            Assert.All(new[] { 1101, 1201, 1202, 2101, 2201, 2202, 3101, 3201, 3202 }, id => Assert.Contains(id, Data.PreloadEquip.Keys));
            // Level 1 to 8 gives 1101, 1201, …, 1801, followed by the individual ids.
            Assert.All(Enumerable.Range(1, 8).Select(lv => 1001 + lv * 100).Concat(new[] { 1102, 1103, 1202, 1402, 1604, 2101, 3101 }),
                id => Assert.Contains(id, Data.PreloadConsumableItem.Keys));
            Assert.Equal((ConsumableType.秘籍, ConsumableType.兽血), (Data.PreloadConsumableItem[2101].consumableType, Data.PreloadConsumableItem[3101].consumableType));
            // Roles 10101 to 10114, plus the four ids listed.
            Assert.All(Enumerable.Range(10101, 14).Concat(new[] { 99900, 99901, 99902, 99502 }), id => Assert.Contains(id, Data.PreloadRole.Keys));
            // Portraits: every monster image in the data and every id Role.GenerateImageId can draw.
            Assert.All(Data.PreloadRole.Values.Where(r => r.imgId > 90000).Select(r => "monster/" + r.imgId)
                .Concat(Enumerable.Range(11000, 94).Concat(Enumerable.Range(12000, 56)).Select(id => id.ToString())),
                path => Assert.NotNull(UnityEngine.Resources.Load<UnityEngine.Texture2D>("Images/Role/" + path)));
            Assert.Contains(310001, Data.PreloadEvent.Keys);
            // The 110101 to 199999 range must hold at least as many events as the daily list
            // shows.
            Assert.True(Data.PreloadEvent.Keys.Count(id => id >= 110101 && id <= 199999) >= GlobalData.DailyEventMaxNum);
            // Every result kind the code acts on is reachable; the kinds whose cases are empty are not shipped.
            Assert.Equal(Enum.GetValues<EventResultTypes>().Except(new[] { EventResultTypes.袭击, EventResultTypes.门派友好, EventResultTypes.门派臣服 }).OrderBy(t => t), Data.PreloadEvent.Values
                .SelectMany(e => e.options).SelectMany(o => o.results).Select(r => r.type).Distinct().OrderBy(t => t));
        }

        [Fact]
        public void Rule_Data_EveryRandomPickHasCandidates()
        {
            // Each of the five elements has an obtainable skill at every rarity from 2 to 5.
            foreach (var element in new[] { SkillElement.土, SkillElement.风, SkillElement.水, SkillElement.火, SkillElement.雷 })
                for (int rarity = 2; rarity <= 5; rarity++)
                    Assert.Contains(Data.PreloadSkill.Values, s => s.canGet && s.element == element && s.itemRarity == rarity);
            Assert.DoesNotContain(Data.PreloadSkill.Values, s => s.element == SkillElement.顿悟);
            for (int rarity = 1; rarity <= 5; rarity++)
            {
                // For each rarity 1 to 5, there must be an obtainable feature below index 6000, a
                // consumable below 2000, and an equipment piece for every part.
                Assert.Contains(Data.PreloadFeature.Values, f => f.canGet && f.ItemRarity == rarity && f.index < 6000);
                Assert.Contains(Data.PreloadConsumableItem.Values, c => c.itemRarity == rarity && c.index < 2000);
                foreach (var part in new[] { EquipPart.武器, EquipPart.防具, EquipPart.法宝 })
                    Assert.Contains(Data.PreloadEquip.Values, e => e.equipPart == part && e.itemRarity == rarity);
            }
            // At least one consumable of the 其他 kind must exist.
            Assert.Contains(Data.PreloadConsumableItem.Values, c => c.consumableType == ConsumableType.其他);
        }
    }
}
