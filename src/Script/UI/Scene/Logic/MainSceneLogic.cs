/*
 * Re-equips every member of one sect with a random weapon, armor and FaBao of the given strength,
 * picking the rarity from each member's main level.
 */
using System.Linq;
using Script.Common;
using Script.Global;
using Script.Model;

namespace Script.UI.Scene.Logic
{
    public class MainSceneLogic : Singleton<MainSceneLogic>
    {
        //给门派成员按境界配上强化装备
        public void Strengthen(int menPaiId, int strength)
        {
            // Max throws if PreloadEquip is empty; the highest rarity caps the pick below.
            var maxRarity = GlobalData.Instance.PreloadEquip.Values.Max(e => e.itemRarity);
            foreach (var id in GlobalData.Instance.MenPaiDic[menPaiId].MemberList)
            {
                var role = GlobalData.Instance.RoleIndex[id];
                // A main level of 7 with a top rarity of 5 gives rarity 5.
                var rarity = System.Math.Min(Role.GetMainLv(role.Lv), maxRarity);
                role.Weapon = GlobalData.Instance.GetRandomStrengthEquipByRarity(rarity, EquipPart.武器, strength);
                role.Armor = GlobalData.Instance.GetRandomStrengthEquipByRarity(rarity, EquipPart.防具, strength);
                role.FaBao = GlobalData.Instance.GetRandomStrengthEquipByRarity(rarity, EquipPart.法宝, strength);
            }
        }
    }
}
