/*
 * Base asset for item templates, with id, name, description, type and rarity. ConsumableItem.Load
 * reads its index.
 */
using Script.Common;
using UnityEngine;

namespace Script.OdinEditor.OdinAssets.Scripts.Items
{
    public class ItemDataBase: ScriptableObject
    {
        public int index;
        public string itemName;
        [TextArea(4, 14)]
        public string description;
        // 道具类型
        public ItemType type;
        // 道具稀有度
        public int itemRarity;
    }
}
