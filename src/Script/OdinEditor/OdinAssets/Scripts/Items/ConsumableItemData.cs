/*
 * A consumable template. BuildItemData in ConsumableItem fills its effects, name, rarity and type
 * at runtime.
 */
using System.Collections.Generic;
using Script.Common;

namespace Script.OdinEditor.OdinAssets.Scripts.Items
{
    public class ConsumableItemData :ItemDataBase
    {
        public ConsumableType consumableType;
        public List<ItemUseLimit> limits;
        public List<ItemEffect> effects;
        public bool canUse = true;

        public int commonIndex = 0; //通用参数index
    }
}
