/*
 * Shows one learnable skill and the pill item its rarity costs, and on click spends one of that
 * item to teach the skill to the role in GlobalData.Instance.CurLearnRole. SetData must run before
 * Onclick, because it fills _index and _consumeIndex, which Onclick uses to find the skill and to
 * look up the cost in the storehouse.
 */
using Script.Global;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using Script.Scene.Scroller;
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI.Scroller.CellViews
{
    public class LearnSkillCellView : BaseCellView
    {
        /// <summary>
        /// Stays -1 until SetData finds the skill in PreloadSkill, and Onclick does nothing while
        /// it is -1.
        /// </summary>
        private int _index = -1;
        public Text textSkillName;
        public Text textConsume;
        private int _consumeIndex = -1;
        public void SetData(int index)
        {
            if (GlobalData.Instance.PreloadSkill.TryGetValue(index, out var roleSkill))
            {
                _index = index;
                textSkillName.text = GlobalData.Instance.RenderString(roleSkill.skillName, roleSkill.itemRarity);
                // Rarity picks the cost tier: below 4 uses item 1202, exactly 4 uses 1402, and
                // exactly 5 uses 1604. For example, rarity 3 takes the first branch.
                if (roleSkill.itemRarity < 4)
                {
                    _consumeIndex = 1202;
                    textConsume.text = "消耗:" + GlobalData.Instance.RenderString("传功丹", 2) + "x1";
                }
                else if (roleSkill.itemRarity < 5)
                {
                    _consumeIndex = 1402;
                    textConsume.text = "消耗:" + GlobalData.Instance.RenderString("传功丹", 4) + "x1";
                }
                else if (roleSkill.itemRarity < 6)
                {
                    _consumeIndex = 1604;
                    textConsume.text = "消耗:" + GlobalData.Instance.RenderString("传功丹", 6) + "x1";
                }
            }
            else
            {
                textSkillName.text = "异常";
                textConsume.text = "";
            }
        }
        public void Onclick()
        {
            if (_index != -1)
            {
                var consumeItem = GlobalUI.Instance.StoreHouseJs.GetItem(_consumeIndex);
                if (consumeItem.ItemNum > 0)
                {
                    // The item is deducted only after LearnSkillById returns true, so a failed
                    // learn costs nothing; the role panel is then redrawn for the same role.
                    if (GlobalData.Instance.CurLearnRole.LearnSkillById(_index))
                    {
                        GlobalUI.Instance.StoreHouseJs.ReduceItem(consumeItem, 1);
                        GlobalUI.Instance.RoleDetailJs.ShowRoleDetail(GlobalData.Instance.CurLearnRole);
                    }
                }
                else
                {
                    GlobalUI.Instance.TipJs.ShowAlert("传功丹数量不足");
                }
            }
        }
    }
}
