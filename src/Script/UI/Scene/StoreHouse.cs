/*
 * Manages the player's item list held in GlobalData.Instance.ItemList: it filters what is
 * displayed, adds items up to a capacity, removes counts and sells items. ShowList records a
 * type/part filter, marks the matching tab button, and Reload passes that filter to the scroller
 * controller while refreshing the used/max label. Every add goes through AddItem(ItemBase), which
 * either gives an item its own entry or stacks it onto an existing one. Removals go through
 * ReduceItem, which drops an entry once its count is used up. Selling prices a stack, credits the
 * result to GetPlayerMenPai().LingShi, then removes the whole stack through ReduceItem.
 */
using System.Collections.Generic;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Items;
using Script.UI.Scroller.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI.Scene
{
    public class StoreHouse : BaseUI
    {
        /// <summary>
        /// The current filter, kept so ShowCurrent and Reload redraw the same view; both start at
        /// 全部.
        /// </summary>
        private ItemType _itemType = ItemType.全部;
        private EquipPart _equipPart = EquipPart.全部;

        public StoreHouseScrollerController scrollerController;
        /// <summary>
        /// Shows used entries over GetMaxHouseNum; Reload refreshes it.
        /// </summary>
        public Text houseNum;

        public void ShowCurrent()
        {
            ShowList(_itemType, _equipPart);
        }

        /// <summary>
        /// Button state and filter fields are set before Reload, so the scroller receives the new
        /// filter. CurEquipChooseRole is set to null on every call.
        /// </summary>
        public void ShowList(ItemType itemType, EquipPart equipPart)
        {
            SetBtn(GetItemBtnType(itemType, equipPart));
            _itemType = itemType;
            _equipPart = equipPart;
            GlobalData.Instance.CurEquipChooseRole = null;
            Reload();
            houseNum.text = "空间：" + GlobalData.Instance.ItemList.Count + "/" + GlobalData.Instance.GetMaxHouseNum();
            Show();
        }

        /// <summary>
        /// Re-enables every Button under the BtnGroup child, then disables the one named Btn{type},
        /// so the active filter's tab is the only non-interactable one. A child with that name must
        /// exist, because the result of Find is dereferenced directly.
        /// </summary>
        private void SetBtn(int type)
        {
            Button[] buttons = gameObject.transform.Find("BtnGroup").GetComponentsInChildren<Button>();
            foreach (Button btn in buttons)
            {
                btn.interactable = true;
            }

            gameObject.transform.Find("BtnGroup/Btn" + type).GetComponent<Button>().interactable = false;
        }

        /// <summary>
        /// Decodes a button code into a filter, with the tens digit as ItemType and the units digit
        /// as EquipPart. For 23, itemType is (ItemType)2 and equipPart is (EquipPart)3. For 5, or
        /// for 10, the tens part is ignored, so itemType stays 装备 and equipPart is 5 (or 0).
        /// </summary>
        public void ShowListByInt(int type)
        {
            ItemType itemType = ItemType.装备;
            if (type > 10)
            {
                itemType = (ItemType) (type / 10);
            }

            EquipPart equipPart = (EquipPart) (type % 10);
            ShowList(itemType, equipPart);
        }

        /// <summary>
        /// Encodes the reverse of ShowListByInt as type*10 + part, so (ItemType)2 with (EquipPart)3
        /// gives 23 and selects button Btn23. The encoding round-trips only while EquipPart values
        /// stay below 10.
        /// </summary>
        private int GetItemBtnType(ItemType itemType, EquipPart equipPart)
        {
            return ((int) itemType) * 10 + ((int) equipPart);
        }

        /// <summary>
        /// The reload flag goes straight to the scroller controller; ReduceItem calls this with
        /// false.
        /// </summary>
        public void Reload(bool reload = true)
        {
            houseNum.text = "空间：" + GlobalData.Instance.ItemList.Count + "/" + GlobalData.Instance.GetMaxHouseNum();
            scrollerController.Reload(_itemType, _equipPart, reload);
        }

        public void AddItem(ItemBase item, int num = 1)
        {
            // Each of these items takes its own list entry: items of type 装备 or 宠物, and 消耗品 whose
            // ConsumableType is neither 丹药 nor 其他. Anything else stacks onto the first entry that
            // has the same ItemId and ItemType.
            if (item.ItemType == ItemType.装备 || item.ItemType == ItemType.宠物 ||
                (item.ItemType == ItemType.消耗品 &&
                 (((ConsumableItem) item).Type != ConsumableType.丹药 &&
                  ((ConsumableItem) item).Type != ConsumableType.其他)))
            {
                // A new entry is refused with an alert when Count equals GetMaxHouseNum, and the
                // item's count is left untouched.
                if (GlobalData.Instance.ItemList.Count == GlobalData.Instance.GetMaxHouseNum())
                {
                    GlobalUI.Instance.TipJs.ShowAlert("仓库已满");
                    return;
                }

                // The item's own count is raised by num before it joins the list, so the entry
                // carries the added quantity.
                item.AddNum(num);
                GlobalData.Instance.ItemList.Add(item);
            }
            else
            {
                // Stacking onto an existing entry uses no new slot, so the capacity check runs
                // only when no match is found.
                bool flag = false;
                foreach (ItemBase itemBase in GlobalData.Instance.ItemList)
                {
                    if (itemBase.ItemId == item.ItemId && itemBase.ItemType == item.ItemType)
                    {
                        flag = true;
                        itemBase.AddNum(num);
                        break;
                    }
                }

                if (!flag)
                {
                    if (GlobalData.Instance.ItemList.Count == GlobalData.Instance.GetMaxHouseNum())
                    {
                        GlobalUI.Instance.TipJs.ShowAlert("仓库已满");
                        return;
                    }

                    item.AddNum(num);
                    GlobalData.Instance.ItemList.Add(item);
                }
            }
        }

        /// <summary>
        /// Builds an Equip or a ConsumableItem from the data record according to itemData.type,
        /// loads it from the cast record, and hands it to AddItem(ItemBase).
        /// </summary>
        public void AddItem(ItemDataBase itemData, int num = 1)
        {
            ItemBase item = null;
            if (itemData.type == ItemType.装备)
            {
                item = new Equip();
                ((Equip) item).Load((EquipData) itemData);
            }
            else if (itemData.type == ItemType.消耗品)
            {
                item = new ConsumableItem();
                ((ConsumableItem) item).Load((ConsumableItemData) itemData);
            }

            AddItem(item, num);
        }

        public bool CheckCount(ItemBase item, int num = 1)
        {
            return item.ItemNum >= num;
        }

        /// <summary>
        /// There are three cases. If more than num is held, only the count drops. If exactly num is
        /// held, the count drops and the entry leaves ItemList. If fewer are held, a toast appears
        /// and false is returned with nothing changed. After a change, the list is reloaded with
        /// reload set to false.
        /// </summary>
        public bool ReduceItem(ItemBase item, int num = 1)
        {
            bool flag = true;
            if (item.ItemNum > num)
            {
                item.ReduceNum(num);
            }
            else if (item.ItemNum == num)
            {
                item.ReduceNum(num);
                GlobalData.Instance.ItemList.Remove(item);
            }
            else
            {
                GlobalUI.Instance.MainJs.ShowToast("数量不足");
                flag = false;
            }

            if (flag)
            {
                GlobalUI.Instance.StoreHouseJs.Reload(false);
            }

            return flag;
        }

        public string GetLvDanString(int mainLv)
        {
            // Returns an empty string for mainLv 9 and above. Otherwise the consumable id is 1001
            // + mainLv*100, so mainLv 2 gives 1201; the text is that item's preloaded name with
            // the held count in parentheses.
            if (mainLv >= 9)
            {
                return "";
            }

            int id = 1001 + mainLv * 100;

            int num = GetItem(id).ItemNum;
            return GlobalData.Instance.PreloadConsumableItem[id].itemName + "(" + num + ")";
        }

        /// <summary>
        /// Scans the whole list for a 消耗品 with this id, and if several match, the last one wins.
        /// When none match it returns a new ItemBase instead of null, so GetLvDanString can read
        /// ItemNum directly.
        /// </summary>
        public ItemBase GetItem(int id)
        {
            ItemBase item = new ItemBase();
            foreach (ItemBase itemBase in GlobalData.Instance.ItemList)
            {
                if (itemBase.ItemId == id && itemBase.ItemType == ItemType.消耗品)
                {
                    item = itemBase;
                }
            }

            return item;
        }


        /// <summary>
        /// Each of the ById helpers builds a fresh instance from preloaded data and routes it
        /// through AddItem, so the capacity and stacking rules apply.
        /// </summary>
        public void AddEquipById(int id, int num = 1)
        {
            Equip equip = new Equip();
            equip.Load(GlobalData.Instance.PreloadEquip[id]);
            AddItem(equip, num);
        }

        public void AddConsumeItemById(int id, int num = 1)
        {
            ConsumableItem consumableItem = new ConsumableItem();
            consumableItem.Load(GlobalData.Instance.PreloadConsumableItem[id]);
            AddItem(consumableItem, num);
        }

        public void AddPetById(int id, int rarity = 1, int num = 1)
        {
            Pet pet = new Pet();
            pet.Load(id, rarity);
            AddItem(pet, num);
        }


        public GameObject panelBatchSell;

        public void ShowBatchSellPanel()
        {
            panelBatchSell.gameObject.SetActive(true);
        }

        public Slider sliderRarity;
        public Text textSellRarity;

        /// <summary>
        /// The rarity is the slider value truncated to int, and type is cast to ItemType. Nothing
        /// is sold until the confirmation callback runs.
        /// </summary>
        public void BatchSell(int type)
        {
            int itemRarity = (int) sliderRarity.value;
            ItemType itemType = (ItemType) type;
            GlobalUI.Instance.TipJs.ShowAlert("确认出售" + itemRarity + "阶的所有" + itemType + "?",
                () =>
                {
                    int totalSum = 0;
                    int totalNum = 0;
                    // Matches are copied to a separate list first, because SellItem removes
                    // entries from ItemList and a foreach over ItemList itself would then fail.
                    List<ItemBase> list = new List<ItemBase>();
                    foreach (ItemBase item in GlobalData.Instance.ItemList)
                    {
                        if (item.ItemType == itemType && item.ItemRarity == itemRarity)
                        {
                            list.Add(item);
                        }
                    }

                    foreach (ItemBase item in list)
                    {
                        // The count is read before SellItem, because selling removes the full
                        // stack.
                        totalNum += item.ItemNum;
                        totalSum += SellItem(item);
                    }

                    GlobalUI.Instance.MainJs.ShowToast("出售" + totalNum + "件物品，获得" + totalSum + "灵石");

                    Reload();
                }, true);
        }

        public int SellItem(ItemBase item)
        {
            // The base price is rarity cubed × 20 × count. Equipment is then multiplied by
            // 1.2^Quality and 1.1^Lv, truncated after each step. Rarity 3 and count 2 give 27×20×2
            // = 1080. Quality 2 raises that to 1555, and Lv 1 then to 1710.
            int sum = (int) Mathf.Pow(item.ItemRarity, 3f) * 20 * item.ItemNum;
            if (item.ItemType == ItemType.装备)
            {
                sum = (int) (sum * Mathf.Pow(1.2f, ((Equip) item).Quality));
                sum = (int) (sum * Mathf.Pow(1.1f, ((Equip) item).Lv));
            }

            // The price is credited before the stack is removed, and the full ItemNum is passed so
            // ReduceItem takes its exact-count branch.
            GlobalData.Instance.GetPlayerMenPai().LingShi += sum;
            GlobalUI.Instance.StoreHouseJs.ReduceItem(item, item.ItemNum);
            return sum;
        }

        public void OnSliderChange()
        {
            // The label shows the slider value truncated to int, matching what BatchSell will use.
            textSellRarity.text = "批量出售<color=blue>" + (int) sliderRarity.value + "</color>阶物品";
        }
    }
}
