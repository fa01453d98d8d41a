/*
 * Shows one production recipe, an equipment or a consumable from the preload tables. Its success
 * rate and consumption cost come from the forge or alchemy panel, looked up by rarity. SetData
 * records the id and ProduceType. AddToList appends that id to the matching saved queue and
 * refreshes that panel's count; LianQiCellView.Cancel later removes ids from the same queue.
 * ShowItem opens details only for equipment data.
 */
using Script.Common;
using Script.Global;
using Script.OdinEditor.OdinAssets.Scripts.Items;
using Script.Scene.Scroller;
using UnityEngine.UI;

namespace Script.UI.Scroller.CellViews
{
    public class TuZhiCellView : BaseCellView
    {
        public Image icon;
        public Text itemName;
        public Text rate;
        public Text consume;
        private ItemDataBase _item;
        private int _index;
        private ProduceType _type;
        public void SetData(int index,ProduceType type)
        {
            _type = type;
            _index = index;
            switch (_type)
            {
                case ProduceType.炼器:
                    _item = GlobalData.Instance.PreloadEquip[index];
                    // The rate is a fraction scaled to a percentage with at most one decimal, so
                    // 0.125 shows 12.5% and 0.5 shows 50%.
                    rate.text = (GlobalUI.Instance.LianQiJs.GetSuccessRate(_item.itemRarity)*100).ToString("0.#") + "%";
                    // Name, cost and icon are filled only when the entry is EquipData, with the
                    // icon chosen by equipment part.
                    if (_item is EquipData equipData)
                    {
                        itemName.text = GlobalData.Instance.RenderString(equipData.itemName, equipData.itemRarity);
                        consume.text = "消耗:"+GlobalUI.Instance.LianQiJs.GetMaxProgress(_item.itemRarity);
                        switch (equipData.equipPart)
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
                case ProduceType.炼丹:
                    _item = GlobalData.Instance.PreloadConsumableItem[index];
                    rate.text = (GlobalUI.Instance.LianDanJs.GetSuccessRate(_item.itemRarity) * 100).ToString("0.#") + "%";
                    // Consumable recipes always use PreloadSprite slot 3, whatever their type.
                    icon.sprite = GlobalData.Instance.PreloadSprite[3];
                    itemName.text = GlobalData.Instance.RenderString(_item.itemName, _item.itemRarity);
                    consume.text = "消耗:" + GlobalUI.Instance.LianDanJs.GetMaxProgress(_item.itemRarity);
                    break;
            }
        }

        public void ShowItem()
        {
            // Only EquipData opens a detail view; other entries are ignored.
            if (_item is EquipData equipData)
            {
                GlobalUI.Instance.EquipJs.ShowEquip(equipData);
            }
        }

        public void AddToList()
        {
            switch (_type)
            {
                case ProduceType.炼器:
                    // The id is queued in the save data, then ReloadCount refreshes the panel so
                    // the new count shows.
                    GlobalData.Instance.CommonSave.LianQiList.Add(_index);
                    GlobalUI.Instance.LianQiJs.ReloadCount();
                    break;
                case ProduceType.炼丹:
                    GlobalData.Instance.CommonSave.LianDanList.Add(_index);
                    GlobalUI.Instance.LianDanJs.ReloadCount();
                    break;
            }
        }
    }
}
