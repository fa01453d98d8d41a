/*
 * Fills a character detail screen from one Role and keeps it in step as the player acts on it.
 * ShowRoleDetail is the entry point: it stores the role in _role, clears reused slots through
 * Preload, and writes every label, slider, feature slot and skill slot. All other handlers
 * (paging, equipment, skills, recruit or expel, renaming) read or change that stored role, so
 * ShowRoleDetail must run before any of them. FixedUpdate then refreshes the values that drift
 * with game time once per GlobalData month interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Common;
using Script.Global;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using Script.UI.Scroller.Controller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Script.UI.Scene
{
    public class RoleDetail : BaseUI
    {
        public Button btnQuit;
        public Image imageRole;
        public Image texing1;
        public Image texing2;
        public Image texing3;
        /// <summary>
        /// Holds the three texing images in a fixed order. It is built on the first Preload call
        /// and then indexed by how many feature ids have been placed.
        /// </summary>
        private List<Image> texingList;
        public Image skill1;
        public Image skill2;
        public Image skill3;
        public Image skill4;
        public Image skill5;
        public Image skill6;
        public Image skill7;
        public Image imgPet;
        /// <summary>
        /// Holds the seven skill images. A slot's position matches the index of its skill in
        /// _role.SkillIds, which RemoveSkill and ShowSkill rely on.
        /// </summary>
        private List<Image> skillList;
        public Text textName;
        public Text textLinggen;
        public Text textJingjie;
        public Text textAge;
        public Text textLingqi;
        public Text textQili;
        public Text textTizhi;
        public Text textLingqiao;
        public Text textWuxing;

        public Text textAtk;
        public Text textDef;
        public Text textHp;

        public Text textHit;
        public Text textEva;
        public Text textCri;

        public Text textWeapon;
        public Text textArmor;
        public Text textOther;

        public Text textZhanli;
        public Text textTuPoRate;
        public Text textDan;
        public Text textRelation;
        public Text textXueMai;
        public Text textGongFa;
        public Text textQiYun;
        public Text textPetName;

        public Text TextSex;
        public Slider sliderLingqi;
        public Slider sliderQili;
        public Slider sliderTizhi;
        public Slider sliderLingqiao;
        public Slider sliderWuxing;
        public GameObject PannelAttr;
        public GameObject PannelEquip;
        public GameObject PannelRelation;
        public GameObject PannelSkill;
        public Dropdown DDBattle;
        public Dropdown DDProduce;
        public SkillLearnScrollerController skillLearnScrollerController;
        /// <summary>
        /// The role currently on screen. It is set only by ShowRoleDetail, and Next also reaches it
        /// through that method.
        /// </summary>
        private Role _role;

        /// <summary>
        /// Lets one panel instance be reused for many roles. The first call only builds the slot
        /// lists; later calls hide every slot, so a role with fewer features or skills does not
        /// show the previous role's leftovers.
        /// </summary>
        private void Preload()
        {
            if (texingList == null)
            {
                texingList = new List<Image>()
                {
                    texing1,
                    texing2,
                    texing3
                };
            }
            else
            {
                foreach (var texing in texingList)
                {
                    texing.gameObject.SetActive(false);
                }
            }

            if (skillList == null)
            {
                skillList = new List<Image>()
                {
                    skill1,
                    skill2,
                    skill3,
                    skill4,
                    skill5,
                    skill6,
                    skill7,
                };
            }
            else
            {
                foreach (var skill in skillList)
                {
                    skill.gameObject.SetActive(false);
                }
            }

            // SetEquipText writes only when an item exists, so these labels are blanked here to
            // stop the previous role's gear from staying on an empty slot.
            textWeapon.text = "";
            textArmor.text = "";
            textOther.text = "";
        }

        /// <summary>
        /// Binds the role first, then resets slots and shows the panel before writing fields,
        /// because later steps and every handler read _role.
        /// </summary>
        public void ShowRoleDetail(Role role)
        {
            _role = role;
            Preload();
            Show();
            var rectTransform = imageRole.GetComponent<RectTransform>();
            // Picks the portrait's anchor box by ImgId band. Above 90000 it spans the full width,
            // above 30000 it spans 80% of the width, and otherwise a centered 40% strip at full
            // height.
            if (role.ImgId > 90000)
            {
                rectTransform.anchorMin = new Vector2(0f, 0.04f);
                rectTransform.anchorMax = new Vector2(1f, 0.96f);
            }
            else if (role.ImgId > 30000)
            {
                rectTransform.anchorMin = new Vector2(0.1f, 0.04f);
                rectTransform.anchorMax = new Vector2(0.9f, 0.96f);
            }
            else
            {
                rectTransform.anchorMin = new Vector2(0.3f, 0f);
                rectTransform.anchorMax = new Vector2(0.7f, 1f);
            }

            imageRole.sprite = role.LoadImg();
            int lingQiMax = GlobalData.Instance.GetMaxLingQi(role.Lv);
            // Cast to float so the ratio is not truncated by integer division. Example: Lingqi 450
            // with max 1000 gives 0.45 and the label "450/1000 (45%)".
            sliderLingqi.value = (float) role.Lingqi / lingQiMax;

            textLingqi.text =
                role.Lingqi + "/" +
                lingQiMax + " (" + (sliderLingqi.value * 100).ToString("0.#") + "%)";

            // The leading newline and one newline per entry give a vertical list. This matches the
            // style GetJingJieStr uses for the level text.
            textLinggen.text = "\n";
            foreach (string s in role.LingGen)
            {
                textLinggen.text += s + "\n";
            }

            textJingjie.text = GetJingJieStr();
            textName.text = role.Name;
            textAge.text = "寿命：" + role.Age + " / " + role.MaxAge;

            textTuPoRate.text = _role.BreakRate + "%";
            textDan.text = GlobalUI.Instance.StoreHouseJs.GetLvDanString(Role.GetMainLv(_role.Lv));
            string zhanli = "";
            // Values above 10000 are shown in units of 万 with up to two decimals. For example,
            // 123456 becomes "12.35万", while exactly 10000 stays "10000".
            if (role.ZhanLi > 10000)
            {
                zhanli = ((float) role.ZhanLi / 10000).ToString("0.##") + "万";
            }
            else
            {
                zhanli = role.ZhanLi.ToString();
            }

            textZhanli.text = zhanli;

            // Each attribute shows its total, with the second component in parentheses. For
            // example, QiLi 80 and QiLi2 20 give "100(20)" and a slider at 100 /
            // MaxSingleAttrValue.
            int qiLi = (role.QiLi + role.QiLi2);
            sliderQili.value = (float) qiLi / Role.MaxSingleAttrValue;
            textQili.text = qiLi + "(" + role.QiLi2 + ")";

            int tiZhi = role.TiZhi + role.TiZhi2;
            sliderTizhi.value = (float) tiZhi / Role.MaxSingleAttrValue;
            textTizhi.text = tiZhi + "(" + role.TiZhi2 + ")";

            int lingQiao = role.LingQiao + role.LingQiao2;
            sliderLingqiao.value = (float) lingQiao / Role.MaxSingleAttrValue;
            textLingqiao.text = lingQiao + "(" + role.LingQiao2 + ")";

            int wuXing = role.WuXing + role.WuXing2;
            sliderWuxing.value = (float) wuXing / Role.MaxSingleAttrValue;
            textWuxing.text = wuXing + "(" + role.WuXing2 + ")";
            if (_role.Gender == 0)
            {
                TextSex.text = "女";
            }
            else
            {
                TextSex.text = "男";
            }

            int texingCount = 0;
            if (role.FeatureIds.Count > 0)
            {
                foreach (int id in role.FeatureIds)
                {
                    // Only three feature slots exist. A fourth id logs an error and the rest are
                    // skipped.
                    if (texingCount > 2)
                    {
                        Debug.LogError("角色页面：特性太多");
                        break;
                    }

                    // conf is declared inside the loop, so each click closure captures its own
                    // feature rather than the last one.
                    RoleFeature conf = GlobalData.Instance.PreloadFeature[id];
                    texingList[texingCount].gameObject.SetActive(true);
                    texingList[texingCount].GetComponentInChildren<Text>().text =
                        GlobalData.Instance.RenderString(conf.featureName, conf.ItemRarity);
                    // Listeners are cleared first because the same buttons are reused on every
                    // show; without this, clicks would stack tips from earlier roles.
                    texingList[texingCount].GetComponent<Button>().onClick.RemoveAllListeners();
                    texingList[texingCount].GetComponent<Button>().onClick.AddListener(() =>
                    {
                        GlobalUI.Instance.TipJs.ShowFeature(conf);
                    });
                    texingCount++;
                }
            }

            // Skills are redrawn by ReloadSkill, which RemoveSkill also calls after a deletion.
            ReloadSkill();
            textAtk.text = "攻击：" + role.GetAtk();
            textDef.text = "防御：" + role.GetDef();
            textHp.text = "气血：" + role.GetHp();
            textHit.text = "命中：" + (role.GetHit() * 100).ToString("0.#") + "%";
            textEva.text = "闪避：" + (role.GetEva() * 100).ToString("0.#") + "%";
            textCri.text = "暴击：" + (role.GetCri() * 100).ToString("0.#") + "%";

            SetEquipText(role.Weapon, textWeapon);
            SetEquipText(role.Armor, textArmor);
            SetEquipText(role.FaBao, textOther);
            // The dropdown indexes are taken straight from the role's work enums. Setting them may
            // fire the dropdowns' change events, which ChangeBattleWork and ChangeProduceWork
            // handle.
            DDBattle.value = (int) role.WorkBattleType;
            DDProduce.value = (int) role.WorkProductionType;

            textRelation.text = "与本门关系：" + role.Loyalty + "\n\n";
            textRelation.text += "师傅：" + role.GetNameByRole(role.GetRelationById(role.Master)) + "\n";
            textRelation.text += "父亲：" + role.GetNameByRole(role.GetRelationById(role.Father)) + "\n";
            textRelation.text += "母亲：" + role.GetNameByRole(role.GetRelationById(role.Mother)) + "\n";
            textRelation.text += "伴侣：" + role.GetNameByRole(role.GetRelationById(role.Spouse)) + "\n";
            // Names that come back as "无" are dropped, so only resolved children are joined. An
            // empty result is replaced by "无" so the line is never blank.
            List<string> childrens = new List<string>();
            foreach (int childrenId in role.Children)
            {
                string child = role.GetNameByRole(role.GetRelationById(childrenId));
                if (child != "无")
                {
                    childrens.Add(child);
                }
            }

            string childStr = string.Join(",", childrens);
            if (childStr == "")
            {
                childStr = "无";
            }

            textRelation.text += "子女：" + childStr + "\n";
            // Pupils follow the same rule as children: unresolved names are skipped, and an empty
            // list shows "无".
            List<string> pupils = new List<string>();
            foreach (int pupilId in role.Pupils)
            {
                string pupil = role.GetNameByRole(role.GetRelationById(pupilId));
                if (pupil != "无")
                {
                    pupils.Add(pupil);
                }
            }

            string pupilStr = string.Join(",", pupils);
            if (pupilStr == "")
            {
                pupilStr = "无";
            }

            textRelation.text += "徒弟：" + pupilStr + "\n";


            // An id of 0 means no entry. Any other id is looked up in PreloadFeature and rendered
            // with that entry's rarity.
            if (role.GongFaId != 0)
            {
                textGongFa.text = GlobalData.Instance.RenderString(
                    GlobalData.Instance.PreloadFeature[role.GongFaId].featureName,
                    GlobalData.Instance.PreloadFeature[role.GongFaId].ItemRarity);
            }
            else
            {
                textGongFa.text = "无";
            }

            if (role.XueMaiId != 0)
            {
                textXueMai.text = GlobalData.Instance.RenderString(
                    GlobalData.Instance.PreloadFeature[role.XueMaiId].featureName,
                    GlobalData.Instance.PreloadFeature[role.XueMaiId].ItemRarity);
            }
            else
            {
                textXueMai.text = "未知";
            }

            textQiYun.text = role.RenderQiYun();
            if (role.Pet != null)
            {
                imgPet.gameObject.SetActive(true);
                textPetName.text = role.Pet.GetRenderName();
            }
            else
            {
                imgPet.gameObject.SetActive(false);
                textPetName.text = "无";
            }

            // The button label follows the same IsPlayer test that ForceQuit branches on, so the
            // label matches the action taken.
            if (_role.IsPlayer())
            {
                btnQuit.GetComponentInChildren<Text>().text = "驱逐";
            }
            else
            {
                btnQuit.GetComponentInChildren<Text>().text = "招募";
            }
        }

        /// <summary>
        /// Passes the stored id straight to the tip; the int overload of ShowFeature resolves it.
        /// </summary>
        public void ShowXueMai()
        {
            GlobalUI.Instance.TipJs.ShowFeature(_role.XueMaiId);
        }

        public void ShowGongFa()
        {
            GlobalUI.Instance.TipJs.ShowFeature(_role.GongFaId);
        }

        /// <summary>
        /// Level 0 adds no suffix. A level-3 item renders as its name followed by " +3".
        /// </summary>
        private void SetEquipText(Equip equip, Text text)
        {
            if (equip != null)
            {
                text.text = equip.GetRenderName();
                if (equip.Lv != 0)
                {
                    text.text += " +" + equip.Lv;
                }
            }
        }

        /// <summary>
        /// Starting at the full interval makes the first FixedUpdate tick refresh at once, instead
        /// of waiting a whole month.
        /// </summary>
        private float _time = GlobalData.Instance.MonthTime;

        /// <summary>
        /// Accumulates frame time and, once it passes MonthTime, resets the counter and rewrites
        /// only the fields that change as time passes. These are qi, level, age, power, break rate
        /// and pill text.
        /// </summary>
        private void FixedUpdate()
        {
            _time += Time.deltaTime;
            if (_time > GlobalData.Instance.MonthTime)
            {
                _time = 0;
                int lingQiMax = GlobalData.Instance.GetMaxLingQi(_role.Lv);
                sliderLingqi.value = (float) _role.Lingqi / lingQiMax;
                textLingqi.text =
                    _role.Lingqi + "/" +
                    lingQiMax + " (" + (sliderLingqi.value * 100).ToString("0.#") + "%)";

                textJingjie.text = GetJingJieStr();
                textAge.text = "寿命：" + _role.Age + " / " + _role.MaxAge;
                string zhanli = "";
                if (_role.ZhanLi > 10000)
                {
                    zhanli = ((float) _role.ZhanLi / 10000).ToString("0.##") + "万";
                }
                else
                {
                    zhanli = _role.ZhanLi.ToString();
                }

                textZhanli.text = zhanli;
                textTuPoRate.text = _role.BreakRate + "%";
                textDan.text = GlobalUI.Instance.StoreHouseJs.GetLvDanString(Role.GetMainLv(_role.Lv));
            }
        }

        /// <summary>
        /// Shows exactly one of three panels: 1 for attributes, 2 for equipment, and any other
        /// value for relations.
        /// </summary>
        public void ShowPanel(int type)
        {
            PannelAttr.SetActive(false);
            PannelEquip.SetActive(false);
            PannelRelation.SetActive(false);
            if (type == 1)
            {
                PannelAttr.SetActive(true);
            }
            else if (type == 2)
            {
                PannelEquip.SetActive(true);
            }
            else
            {
                PannelRelation.SetActive(true);
            }
        }

        /// <summary>
        /// Steps through GlobalData.CurRoles with wrap-around: type 1 moves forward and any other
        /// value moves backward. Example: with five roles at index 4, forward goes to 0. It does
        /// nothing when the list has fewer than two roles or the current role is not in it.
        /// </summary>
        public void Next(int type)
        {
            List<Role> roles = GlobalData.Instance.CurRoles;
            if (roles == null || roles.Count < 2)
            {
                return;
            }

            var index = roles.IndexOf(_role);
            if (index != -1)
            {
                if (type == 1)
                {
                    if (index == roles.Count - 1)
                    {
                        index = 0;
                    }
                    else
                    {
                        index++;
                    }
                }
                else
                {
                    if (index == 0)
                    {
                        index = roles.Count - 1;
                    }
                    else
                    {
                        index--;
                    }
                }

                ShowRoleDetail(GlobalData.Instance.CurRoles[index]);
            }
        }

        /// <summary>
        /// Slot types 1–3 map to weapon, armor and FaBao, and 4 maps to the pet. Any other type
        /// leaves equip null.
        /// </summary>
        public void ShowEquip(int type)
        {
            ItemBase equip = null;
            switch (type)
            {
                case 1:
                    equip = _role.Weapon;
                    break;
                case 2:
                    equip = _role.Armor;
                    break;
                case 3:
                    equip = _role.FaBao;
                    break;
                case 4:
                    equip = _role.Pet;
                    // type is rewritten so that, for an empty pet slot, the store house list
                    // opened below receives 20.
                    type = 21;
                    break;
            }

            if (equip != null)
            {
                // An item of type 装备 is opened as an Equip; anything else in these slots is
                // treated as a Pet.
                if (equip.ItemType == ItemType.装备)
                {
                    GlobalUI.Instance.EquipJs.ShowEquip((Equip) equip, _role, true);
                }
                else
                {
                    GlobalUI.Instance.EquipJs.ShowPet((Pet) equip, _role, true);
                }
            }
            else
            {
                // Only the player's own members can fill an empty slot. The store house opens with
                // type - 1 (0, 1, 2 or 20), and the role is recorded so the chosen item can be
                // given to it.
                if (_role.IsPlayer())
                {
                    GlobalUI.Instance.StoreHouseJs.ShowListByInt(type - 1);
                    GlobalData.Instance.CurEquipChooseRole = _role;
                }
            }
        }

        public void ChangeBattleWork()
        {
            _role.SetBattleWork(DDBattle.value);
        }

        public void ChangeProduceWork()
        {
            _role.SetProduceWork(DDProduce.value);
        }

        /// <summary>
        /// Consumes one breakthrough pill matching the role's main level. At main level 9 or above
        /// it returns silently.
        /// </summary>
        public void UseTuPoDan()
        {
            int mainLv = Role.GetMainLv(_role.Lv);
            if (mainLv >= 9)
            {
                return;
            }

            // Example: main level 3 gives id 1301.
            int danId = 1001 + mainLv * 100;
            var danItem = GlobalUI.Instance.StoreHouseJs.GetItem(danId);
            if (danItem.ItemNum > 0)
            {
                GlobalUI.Instance.StoreHouseJs.ReduceItem(danItem, 1);
                // Each pill adds 10 to the break rate, and the two labels are refreshed right away
                // rather than waiting for FixedUpdate.
                _role.UpBreakRate(10);
                textTuPoRate.text = _role.BreakRate + "%";
                textDan.text = GlobalUI.Instance.StoreHouseJs.GetLvDanString(Role.GetMainLv(_role.Lv));
                return;
            }

            GlobalUI.Instance.TipJs.ShowAlert("数量不足", null, true);
        }

        /// <summary>
        /// Only the player's own members may forget skills; others get a refusal alert.
        /// </summary>
        public void RemoveSkill(int index)
        {
            if (!_role.IsPlayer())
            {
                GlobalUI.Instance.TipJs.ShowAlert("你是不是管太多了？", null, true);
                return;
            }

            // The slot label was written one character per line by ReloadSkill, so the newlines
            // are stripped to recover the plain name for the prompt.
            var skillName = skillList[index].transform.Find("TextName").GetComponent<Text>().text.Replace("\n", "");

            GlobalUI.Instance.TipJs.ShowAlert("确认遗忘技能【" + skillName + "】?",
                () =>
                {
                    // This runs only after confirmation. Removing by index works because slot
                    // order equals SkillIds order, and ReloadSkill then shifts the later skills
                    // up.
                    _role.SkillIds.RemoveAt(index);
                    ReloadSkill();
                }, true);
        }

        public void ShowSkill(int index)
        {
            GlobalUI.Instance.TipJs.ShowSkill(_role.SkillIds[index]);
        }


        /// <summary>
        /// Hides every slot, then fills them in SkillIds order, stopping with an error after seven.
        /// </summary>
        private void ReloadSkill()
        {
            foreach (var skill in skillList)
            {
                skill.gameObject.SetActive(false);
            }

            var skillCount = 0;
            if (_role.SkillIds.Count > 0)
            {
                foreach (var id in _role.SkillIds)
                {
                    if (skillCount > 6)
                    {
                        Debug.LogError("角色页面：技能太多");
                        break;
                    }

                    RoleSkill conf = GlobalData.Instance.PreloadSkill[id];
                    skillList[skillCount].gameObject.SetActive(true);
                    // Joining each character with a newline stacks the name vertically. For
                    // example, a three-character name becomes "A\nB\nC" before rarity styling is
                    // applied.
                    skillList[skillCount].transform.Find("TextName").GetComponent<Text>().text =
                        GlobalData.Instance.RenderString(string.Join("\n", conf.skillName.ToCharArray()),
                            conf.itemRarity);
                    skillList[skillCount].transform.Find("Image/TextElement").GetComponent<Text>().text =
                        GlobalData.Instance.RenderElementString(conf.element);
                    skillCount++;
                }
            }
        }

        /// <summary>
        /// Turns the level text into a vertical column: a leading newline, then each character
        /// followed by a newline.
        /// </summary>
        private string GetJingJieStr()
        {
            string lv = _role.GetLvText();
            string jingJieStr = "\n";
            foreach (var t in lv)
            {
                jingJieStr += t + "\n";
            }

            return jingJieStr;
        }


        /// <summary>
        /// Recruits a role from another sect or expels the player's own, chosen by IsPlayer. Both
        /// paths act only after confirmation and then hide this panel.
        /// </summary>
        public void ForceQuit()
        {
            if (!_role.IsPlayer())
            {
                // The first tuple item says whether the role may join; when it is false, the
                // second item is shown as the reason.
                var result = _role.CheckCanIn();
                if (result.Item1 == false)
                {
                    GlobalUI.Instance.TipJs.ShowAlert(result.Item2, null, true);
                }
                else
                {
                    // Recruiting is refused once the player's sect member count reaches its
                    // level's maximum.
                    if (GlobalData.Instance.GetPlayerMenPai().MemberList.Count >=
                        GlobalData.Instance.GetPlayerMenPai().GetMaxCountByLv())
                    {
                        GlobalUI.Instance.TipJs.ShowAlert("门派人数已满", null, true);
                        return;
                    }

                    GlobalUI.Instance.TipJs.ShowAlert("确定招募？", () =>
                    {
                        // The old sect is looked up by the role's MenPaiId before Join runs, so
                        // the role is removed from its former sect first. That sect's surrender
                        // value drops by 50.
                        MenPai menPai = GlobalData.Instance.MenPaiDic[_role.MenPaiId];
                        menPai.Quit(_role);
                        menPai.ChangeSurrender(-50);
                        GlobalUI.Instance.ShowMainLog(MainLogType.人际,
                            "【" + menPai.Name + "】对你的行为十分不满，臣服度下降50");
                        GlobalData.Instance.GetPlayerMenPai()
                            .Join(_role, false);
                        // Loyalty is floored at 0 after recruiting, so a recruited member never
                        // starts negative.
                        if (_role.Loyalty < 0)
                        {
                            _role.Loyalty = 0;
                        }

                        var msg = "成功招募【" + _role.Name + "】 ";
                        GlobalUI.Instance.MainJs.ShowToast(msg);
                        // Hides the member list and reloads the sect list so both reflect the
                        // role's move.
                        GlobalUI.Instance.MemberListJs.Hide();
                        GlobalUI.Instance.MenPaiListJs.scrollerController.Reload();
                        Hide();
                    }, true);
                }
            }
            else
            {
                GlobalUI.Instance.TipJs.ShowAlert("确定驱逐？", () =>
                {
                    GlobalData.Instance.GetPlayerMenPai()
                        .Quit(_role);
                    // An expelled role loses 60 loyalty, and the member list is reloaded for the
                    // player's sect.
                    _role.Loyalty -= 60;
                    var msg = "【" + _role.Name + "】 不敢相信你的决定，愤然离开";
                    GlobalUI.Instance.ShowMainLog(MainLogType.人际, msg);
                    GlobalUI.Instance.MemberListJs.ReloadByMid(GlobalData.Instance.PlayerMenPaiId);
                    Hide();
                }, true);
            }
        }

        public void ShowCanLearnSkill()
        {
            // The learner is recorded before the panel loads, so the scroller's items can read
            // which role is learning.
            GlobalData.Instance.CurLearnRole = _role;
            PannelSkill.gameObject.SetActive(true);
            skillLearnScrollerController.ReLoad(GetCanLearnSkill());
        }

        public List<int> GetCanLearnSkill()
        {
            return _role.GetCanLearnSkillIds();
        }


        /// <summary>
        /// The help text is a fixed rich-text string using size and color tags, handed to the
        /// long-tip view.
        /// </summary>
        public void ShowTip()
        {
            string tip = @"<size=60>人物说明</size>

<color=brown><size=40>灵根</size></color>
共有五种灵根：风/火/水/土/雷，灵根越少修炼速度越快。对应灵根可对攻击法术有伤害加成，灵根越少，加成越高，最高30%，法术与自身灵根不匹配，效果下降40%。

<color=brown><size=40>境界</size></color>
大境界：1练气，2筑基，3金丹，4元婴，5洞虚，6出窍，7大乘，8渡劫，9人仙  等，每个大境界有4个阶段：初期，中期，后期，圆满。

<color=brown><size=40>突破</size></color>
初期，中期，后期拥有90%几率自行突破，圆满阶段突破率为5，需要服用丹药提升突破率。突破失败将损失一部分灵气并提升少许突破率。

<color=brown><size=40>战力</size></color>
对战斗能力的粗略评估，不影响实际战斗结果。

<color=brown><size=40>职责</size></color>
战斗职责：突袭时优先选择【进攻】职责弟子，防守时优先选择【防守】职责弟子。
生产职责：包含【采集】【炼丹】【炼器】，默认为采集。有采集工作时，修炼速度下降20%。

<color=brown><size=40>血脉</size></color>
拥有特殊血脉将获得属性加成

<color=brown><size=40>功法</size></color>
每个门派有自身特殊的功法，功法随着门派的强大慢慢升级（待开发）

<color=brown><size=40>气运</size></color>
从低到高依次为：天谴，大凶，极差，差，普通，佳，极佳，鸿运，天命。气运影响各种事件的奖励，特殊气运可触发特殊的事件。

<color=brown><size=40>资质</size></color>
总资质上限500，单资质上限150。分为先天资质和后天资质，先天资质可被后代继承，转生可继承。后天资质无法被后代继承，转生时可部分转化为先天资质。
	气力：影响攻击力。
	体质：影响防御和气血。
	灵巧：影响命中/闪避/暴击。
	悟性：少量影响攻击力，防御和气血

<color=brown><size=40>特性</size></color>
最多三个，生育时有概率遗传给后代（100年内无法遗传5阶及以上特性）

<color=brown><size=40>法术</size></color>
最多6个法术，特殊门派可增加一个额外法术位。可以从父母和师傅身上学习法术，消耗相应等阶的传功丹（炼丹房获取）。

";
            GlobalUI.Instance.TipJs.ShowLongTip(tip);
        }

        /// <summary>
        /// Only the player's own members can be renamed. The input callback rejects an empty name
        /// or one longer than 15 characters; otherwise it updates the role, this label and the
        /// member list.
        /// </summary>
        public void ShowChangeName()
        {
            if (_role.IsPlayer())
            {
                GlobalUI.Instance.TipJs.ShowInput(_role.Name, info =>
                {
                    if (info == "")
                    {
                        GlobalUI.Instance.MainJs.ShowToast("名字不能为空");
                        return;
                    }

                    if (info.Length > 15)
                    {
                        GlobalUI.Instance.MainJs.ShowToast("名字太长");
                        return;
                    }

                    _role.Name = info;
                    textName.text = info;
                    GlobalUI.Instance.MemberListJs.ReloadData();
                });
            }
        }
    }
}
