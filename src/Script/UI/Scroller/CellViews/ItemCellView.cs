/*
 * Renders one inventory item as a count, a name and an icon chosen from the preloaded sprites by
 * item kind and sub-type, and opens the matching detail view when tapped. SetData keeps the item
 * so ShowItem and RefreshCellView can reuse it. RefreshCellView hides the cell once the count
 * reaches zero and otherwise redraws it.
 */
using UnityEngine;
using Script.Scene.Scroller;
using EnhancedUI.EnhancedScroller;
using Script.Model;
using UnityEngine.UI;
using Script.Common;
using Script.Global;

namespace Script.UI.Scroller.CellViews
{
    public class ItemCellView : BaseCellView
    {
        public Image icon;
        public Text itemName;
        public Text itemNum;
        ItemBase _item;
        public void SetData(ItemBase data)
        {
            _item = data;
            //在这里设置数据 而不是模型
            itemNum.text = "x" + data.ItemNum;
            switch (data.ItemType)
            {
                case ItemType.装备:
                    var tempEquip = data as Equip;
                    // An item typed as equipment that is not an Equip returns early, leaving the
                    // name and icon at whatever values the cell already held.
                    if (tempEquip == null)
                    {
                        return;
                    }
                    itemName.text = tempEquip.GetRenderName();
                    // The enhancement level is appended only when above zero, so Lv 3 gives the
                    // name followed by "+3".
                    if (tempEquip.Lv > 0)
                    {
                        itemName.text += "+" + tempEquip.Lv;
                    }
                    // Parts without a case here leave the icon sprite unchanged.
                    switch (tempEquip.EquipPart)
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
                        default:
                            break;
                    }

                    break;
                case ItemType.消耗品:
                    var tempCItem = data as ConsumableItem;
                    if (tempCItem == null)
                    {
                        return;
                    }
                    itemName.text = tempCItem.GetRenderName();
                    switch (tempCItem.Type)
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
                        default:
                            break;
                    }
                    break;
                // Pets need no cast, because the name comes from the base item's GetRenderName.
                case ItemType.宠物:
                    icon.sprite = GlobalData.Instance.PreloadSprite[8];
                    itemName.text = data.GetRenderName();
                    break;
                default:
                    break;
            }

            
        }

        public void ShowItem()
        {
            // Tries Equip, then ConsumableItem, then Pet, and opens the first view that matches;
            // an item of none of these types opens nothing.
            var tempEquip = _item as Equip;
            if (tempEquip != null)
            {
                GlobalUI.Instance.EquipJs.ShowEquip(tempEquip, null, true);
                return;
            }
            var tempItem = _item as ConsumableItem;
            if (tempItem != null)
            {
                GlobalUI.Instance.EquipJs.ShowConsumableItem(tempItem, true);
                return;
            }

            var tempPet= _item as Pet;
            if (tempPet != null)
            {
                GlobalUI.Instance.EquipJs.ShowPet(tempPet, null, true);
                return;
            }
        }

        public override void RefreshCellView()
        {
            // Only a count of exactly zero deactivates the cell's GameObject; any other count
            // re-runs SetData with the stored item.
            if (_item.ItemNum == 0)
            {
                this.gameObject.SetActive(false);
            }
            else
            {
                this.SetData(_item);
            }
        }
    }
}
