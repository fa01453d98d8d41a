/*
 * Holds an item's id, name, rarity, description, type and count; outside code can only change the
 * count through AddNum and ReduceNum, and the display name comes from passing the name and rarity
 * to GlobalData.Instance.RenderString.
 */
using System;
using Script.Common;
using Script.Global;
using UnityEngine;

namespace Script.Model
{
    [Serializable]
    public class ItemBase
    {
        [ES3Serializable]
        protected int _itemId;

        public int ItemId
        {
            get => _itemId;
            set
            {
                _itemId = value;
            }
        }

        public string ItemName;

        [ES3Serializable]
        protected int _itemRarity = 0;

        public int ItemRarity
        {
            get => _itemRarity;   
            set
            {
                _itemRarity = value;
            }
        }

        public string Des;

        public ItemType ItemType;

        [ES3Serializable]
        protected int _itemNum=0;

        public int ItemNum
        {
            get => _itemNum;
        }

        /// <summary>
        /// Neither method clamps, so reducing by more than the current count leaves ItemNum
        /// negative.
        /// </summary>
        public void AddNum(int num)
        {
            _itemNum += num;
        }
        public void ReduceNum(int num)
        {
            _itemNum -= num;
        }

        public string GetRenderName()
        {
            return GlobalData.Instance.RenderString(ItemName, _itemRarity);
        }
        
    }
}
