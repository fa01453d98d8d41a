/*
 * Shows one queued production entry, which is an equipment id or a consumable id depending on
 * ProduceType, and lets the player take it back out of the saved queue. SetData stores the id and
 * type, and Cancel later uses them to pick the right list and refresh the right panel's count.
 */
using Script.Common;
using Script.Global;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using Script.Scene.Scroller;
using UnityEngine.UI;

namespace Script.UI.Scroller.CellViews
{
    public class LianQiCellView : BaseCellView
    {
        private int _data;
        private ProduceType _type;
        public Text textName;
        public void SetData(int data, ProduceType type)
        {
            _type = type;
            _data = data;
            switch (_type)
            {
                case ProduceType.炼器:
                    // The id is looked up by indexer in the preload table for its type, and the
                    // name is tinted by that entry's rarity.
                    var equip = GlobalData.Instance.PreloadEquip[data];
                    textName.text = GlobalData.Instance.RenderString(equip.itemName, equip.itemRarity);
                    break;
                case ProduceType.炼丹:
                    var consumable = GlobalData.Instance.PreloadConsumableItem[data];
                    textName.text = GlobalData.Instance.RenderString(consumable.itemName, consumable.itemRarity);
                    break;
            }
        }

        public void Cancel()
        {
            switch (_type)
            {
                case ProduceType.炼器:
                    // Undoes TuZhiCellView.AddToList by removing the id from the saved queue, then
                    // ReloadCount refreshes the panel so the count matches.
                    GlobalData.Instance.CommonSave.LianQiList.Remove(_data);
                    GlobalUI.Instance.LianQiJs.ReloadCount();
                    break;
                case ProduceType.炼丹:
                    GlobalData.Instance.CommonSave.LianDanList.Remove(_data);
                    GlobalUI.Instance.LianDanJs.ReloadCount();
                    break;
            }
        }

    }
}
