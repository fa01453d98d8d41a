/*
 * Fills one member row from a Role: name, rarity-tinted feature names, spirit roots, age and
 * health, aptitude total, combat power, level, portrait and sect. The MemberListType decides
 * whether the select button appears. BtnOnClick passes the stored role to the mySelect callback
 * supplied by whoever opened the list. ShowRoleDetail opens the role panel for the same role.
 */
using Script.Common;
using Script.Global;
using Script.Model;
using Script.Scene.Scroller;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI.Scroller.CellViews
{
    public class MemberCellView : BaseCellView
    {
        public Text textFeature;
        public Text textLingGen;
        public Text textAge;
        public Text textLocation;
        public Text textHealth;
        public Text textName;
        public Text textZhanLi;
        public Text textLv;
        public Text textMp;
        public Button btnSelect;
        public Image imageRole;
        private Role _role;
        public SelectRole mySelect;

        public void SetData(Role data, MemberListType type)
        {
            _role = data;  
            textName.text = data.Name;
            textFeature.text = "特性：";
            foreach (var item in data.FeatureIds)
            {
                // Each feature id is looked up in PreloadFeature, and its name is tinted by that
                // feature's rarity and followed by two spaces.
                textFeature.text += GlobalData.Instance.RenderString(GlobalData.Instance.PreloadFeature[item].featureName, GlobalData.Instance.PreloadFeature[item].ItemRarity) + "  ";
            }

            textLingGen.text = "";
            foreach (var lingGenStr in data.LingGen)
            {
                textLingGen.text += lingGenStr;
            }
            // Health is BattleStatus scaled to a percentage and floored, so 0.876 shows as 87%.
            textAge.text = "年龄：" + data.Age + " / " + data.MaxAge + 
                           "   健康：" + Math.Floor(data.BattleStatus * 100) + "%";
            textLocation.text = "状态：无";
            // The aptitude figure shown in textHealth is the plain sum of the eight stat fields.
            textHealth.text =  "资质：" + (data.QiLi + data.QiLi2 + data.WuXing + data.WuXing2 + data.LingQiao +
                             data.LingQiao2 + data.TiZhi + data.TiZhi2);
            textZhanLi.text = "战力：" + data.ZhanLi;
            textLv.text = data.GetRenderRoleLvText();
            imageRole.sprite = data.LoadImg();
            // A role whose MenPaiId is not in MenPaiDic shows 无 instead of a sect name.
            if (GlobalData.Instance.MenPaiDic.TryGetValue(data.MenPaiId, out var menPai))
            {
                textMp.text ="门派："+ menPai.Name;
            }
            else
            {
                textMp.text = "无";
            }

            switch (type)
            {
                // 查看 mode only browses, so the select button is hidden; every other list type
                // shows it.
                case MemberListType.查看:
                    btnSelect.gameObject.SetActive(false);
                    break;
                default:
                    btnSelect.gameObject.SetActive(true);
                    break;
            }
        }

        public void BtnOnClick()
        {
            mySelect.Invoke(_role);
        }

        public void ShowRoleDetail()
        {
            GlobalUI.Instance.RoleDetailJs.ShowRoleDetail(_role);
        }
    }
}
