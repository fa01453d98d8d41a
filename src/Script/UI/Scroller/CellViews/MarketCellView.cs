/*
 * Shows one market listing with the item's rendered name, its icon and its price in 仙石. SetData
 * keeps both the MarketItem and its ItemBase. ShowItem uses the item to open a detail view with
 * showBtn set to false. Buy uses the listing to charge the price, move one unit to the storehouse
 * and shrink the listing. RefreshCellView rebinds from the stored listing, or hides the cell once
 * the item's count reaches zero.
 */
using Script.Common;
using Script.Global;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Items;
using Script.Scene.Scroller;
using UnityEngine.UI;

namespace Script.UI.Scroller.CellViews
{
    public class MarketCellView : BaseCellView
    {
        public Image icon;
        public Text itemName;
        public Text textPrice;
        private ItemBase _item;
        private MarketItem _info;
        public void SetData(MarketItem info)
        {
            ItemBase item=info.Item;
            _item = item;
            _info = info;
            textPrice.text="仙石x"+_info.Price;
            switch (item.ItemType)
            {
                case ItemType.装备:
                    if (item is Equip equip)
                    {
                        itemName.text = equip.GetRenderName();
                        // Upgraded equipment gets its level appended, so Lv 3 renders as the name
                        // followed by "+3". Level 0 shows the bare name.
                        if (equip.Lv>0)
                        {
                            itemName.text += "+"+equip.Lv;
                        }
                        // The icon comes from a fixed PreloadSprite slot chosen by equipment part.
                        // Consumables below pick their slot by ConsumableType in the same way.
                        switch (equip.EquipPart)
                        {
                            case EquipPart.武器:
                                icon.sprite = GlobalData.Instance.PreloadSprite[2];
                                break;
                            case EquipPart.防具:
                                icon.sprite = GlobalData.Instance.PreloadSprite[1];
                                break;
                            case EquipPart.法宝:
                                icon.sprite = GlobalData.Instance.PreloadSprite[3];
                                break;
                        }
                    }
                    break;
                case ItemType.消耗品:
                    if (item is ConsumableItem consumableItem)
                    {
                        itemName.text= consumableItem.GetRenderName();
                        switch (consumableItem.Type)
                        {
                            case ConsumableType.丹药:
                                icon.sprite = GlobalData.Instance.PreloadSprite[6];
                                break;
                            case ConsumableType.兽血:
                                icon.sprite = GlobalData.Instance.PreloadSprite[7];
                                break;
                            case ConsumableType.秘籍:
                                icon.sprite = GlobalData.Instance.PreloadSprite[4];
                                break;
                            case ConsumableType.其他:
                                icon.sprite = GlobalData.Instance.PreloadSprite[9];
                                break;
                        }
                    }
                    break;
                // Pets take their name from the base GetRenderName, with no type check.
                case ItemType.宠物:
                    icon.sprite = GlobalData.Instance.PreloadSprite[8];
                    itemName.text = item.GetRenderName();
                    break;
            }
        }
        public void ShowItem()
        {
            // Dispatch is by runtime type, so the detail view matches the concrete item class
            // rather than the ItemType field.
            if (_item is Equip equip)
            {
                GlobalUI.Instance.EquipJs.ShowEquip(equip, showBtn:false);
            }
            else if(_item is ConsumableItem consumableItem)
            {
                GlobalUI.Instance.EquipJs.ShowConsumableItem(consumableItem, showBtn: false);
            }
            else if (_item is Pet pet)
            {
                GlobalUI.Instance.EquipJs.ShowPet(pet, null, showBtn: false);
            }
        }

        public void Buy()
        {
            // The balance is checked before anything changes, so a shortfall leaves funds,
            // storehouse and listing untouched.
            if (GlobalData.Instance.GlobalSave.XianShi<_info.Price)
            {
                GlobalUI.Instance.TipJs.ShowAlert("仙石不足");
                return;
            }
            // Example: a balance of 100 and a price of 30 leaves 70. One unit then enters the
            // storehouse, the listing is reduced and the market list is reloaded.
            GlobalData.Instance.AddXianShi(-_info.Price);
            GlobalUI.Instance.StoreHouseJs.AddItem(_item, 1);
            GlobalUI.Instance.MarketJs.ReduceItem(_info);
            GlobalUI.Instance.MarketJs.Reload(true);
        }
        public override void RefreshCellView()
        {
            // Once the stored item's count is zero, the cell hides itself instead of rebinding.
            if (_item.ItemNum==0)
            {
                gameObject.SetActive(false);
                return;
            }

            SetData(_info);
        }
    }
}
