/*
 * Turns a pet id and rarity into an inventory item backed by the preloaded pet table in
 * GlobalData. Load must run first so ItemId names an existing entry; the rate properties and the
 * feature and skill lists reread that entry on each access, keyed by the current rarity. UpGrade
 * raises rarity by consuming two identical pets from the global item list.
 */
using System;
using System.Collections.Generic;
using Script.Common;
using Script.Global;
using Script.OdinEditor.OdinAssets.Scripts.Character;

namespace Script.Model
{
    //宠物
    public class Pet : ItemBase
    {
        //运行数据
        [NonSerialized] public static readonly int MaxUpGradeLv = 5; //最大升级

        public List<RoleFeature> ExtFeatures => GetExtFeatures(); //特性
        public List<RoleFeature> Features => GetFeatures(); //属性
        public List<RoleSkill> Skills => GetSkills(); //技能

        /// <summary>
        /// Each rarity step above 1 adds 0.1, so rarity 3 with a base of 1.0 gives 1.2;
        /// BaseSpeedRate follows the same rule.
        /// </summary>
        public double BaseAttrRate => Info().baseAttrRate + 0.1 * (ItemRarity - 1); //属性倍数

        public double BaseSpeedRate =>
            Info().baseSpeedRate + 0.1 * (ItemRarity - 1); //攻速倍数

        public void Load(int id, int rarity = 1)
        {
            // An unknown id reports an error and leaves the item's fields unchanged.
            if (!GlobalData.Instance.PreloadPet.ContainsKey(id))
            {
                GlobalUI.Instance.ShowError("宠物异常：" + id);
                return;
            }

            ItemId = id;
            _itemRarity = rarity;
            // Rarity 0 becomes 1, so it does not subtract 0.1 from the base rates.
            if (_itemRarity == 0)
            {
                _itemRarity = 1;
            }

            var bs = GlobalData.Instance.PreloadPet[ItemId];
            ItemName = bs.petName;
            ItemType = ItemType.宠物;
            Des = bs.description;
        }

        public RolePetData Info()
        {
            return GlobalData.Instance.PreloadPet[ItemId];
        }

        private List<RoleFeature> GetFeatures()
        {
            var info = GlobalData.Instance.PreloadPet[ItemId];

            var features = new List<RoleFeature>();

            foreach (var a in info.petAttr)
            {
                // The last tier whose rarity does not exceed the pet's wins, so with ascending
                // tiers the highest one reached is used; the data's own list is returned, or an
                // empty one if no tier matches.
                if (_itemRarity >= a.rarity) features = a.features;
            }

            return features;
        }

        private List<RoleFeature> GetExtFeatures()
        {
            var info = GlobalData.Instance.PreloadPet[ItemId];

            var features = new List<RoleFeature>();

            foreach (var a in info.petAttr)
            {
                if (_itemRarity >= a.rarity) features = a.extFeatures;
            }

            return features;
        }

        private List<RoleSkill> GetSkills()
        {
            var info = GlobalData.Instance.PreloadPet[ItemId];

            var skills = new List<RoleSkill>();

            foreach (var a in info.petAttr)
            {
                if (_itemRarity >= a.rarity) skills = a.skills;
            }

            return skills;
        }

        //强化宠物
        public bool UpGrade()
        {
            var cons = new List<ItemBase>();
            foreach (var h in GlobalData.Instance.ItemList)
            {
                if (h == this) continue;
                if (h.ItemType != ItemType.宠物) continue;
                // Only pets with the same id and rarity count as material, and at most two are
                // taken.
                if (h.ItemRarity != ItemRarity) continue;
                if (h.ItemId != ItemId) continue;
                cons.Add(h);
                if (cons.Count >= 2) break;
            }

            if (cons.Count < 2)
            {
                GlobalUI.Instance.MainJs.ShowToast("没有足够的宠物进行升级");
                return false;
            }


            foreach (var con in cons)
            {
                // Both materials leave the store before the rarity rises.
                GlobalUI.Instance.StoreHouseJs.ReduceItem(con, 1);
            }

            _itemRarity++;

            return true;
        }
    }
}
