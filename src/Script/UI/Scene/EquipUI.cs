/*
 * Renders a detail panel for a single equipment, pet or consumable item and carries out the
 * actions its buttons offer: giving, taking off, upgrading, using and selling. Each Show method
 * first calls Show and Preload, which hides every optional section and button, then fills the
 * texts and re-enables only what fits the item and its owner. The item and its owner role are kept
 * in _item and _role, and the action methods and Reload read them later. The actions change the
 * storehouse, the role's slots and the player's sect resources through GlobalUI and GlobalData,
 * then refresh the related panels.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Script.Common;
using Script.Global;
using Script.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI.Scene
{
    public class EquipUI : BaseUI
    {
        public Text equipName;

        public Text des;

        public Text rarity;

        public Text quality;

        public Text part;

        public Text baseAttr;

        public Text lvAttr;

        public Text extAttr;

        public Text petAttr;

        public Text petSkill;

        public Text petFeature;

        public Text petExtFeature;

        public GameObject panelAttr;

        public GameObject petPanelAttr;

        public Button btnGive;

        public Button btnTake;

        public Button btnUpgrade;

        public Button btnUse;

        public Button btnSell;

        /// <summary>
        /// Item shown by the latest ShowEquip(Equip), ShowPet or ShowConsumableItem call; every
        /// action method reads it, and it stays set after Hide.
        /// </summary>
        private ItemBase _item;

        /// <summary>
        /// Role that wears the shown item, or null when the item was opened without an owner; Take
        /// dereferences it without a check, so it must be set whenever the take button is visible.
        /// </summary>
        private Role _role;

        /// <summary>
        /// Redraws the panel from the stored _item and _role, always with buttons enabled, by
        /// choosing the Show method for the item type; types other than the three handled ones
        /// leave the panel unchanged.
        /// </summary>
        public void Reload()
        {
            switch (_item.ItemType)
            {
                case ItemType.装备:
                {
                    ShowEquip((Equip)_item, _role, true);
                    break;
                }
                case ItemType.宠物:
                {
                    ShowPet((Pet)_item, _role, true);
                    break;
                }
                case ItemType.消耗品:
                {
                    ShowConsumableItem((ConsumableItem)_item, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Fills the panel for an owned equipment instance; Preload must run before the quality and
        /// attribute panels are turned back on, or it would hide them again.
        /// </summary>
        public void ShowEquip(Equip equip, Role role = null, bool showBtn = true)
        {
            Show();
            Preload();
            quality.gameObject.SetActive(true);
            panelAttr.gameObject.SetActive(true);
            _item = equip;
            _role = role;
            equipName.text = equip.GetRenderName();
            // A level above zero is appended to the name, so level 3 shows as "name +3" and level
            // 0 shows the bare name.
            if (equip.Lv != 0)
                equipName.text += " +" + equip.Lv;
            des.text = equip.Des;
            rarity.text = "品阶：<color=yellow>";
            // One star per rarity point, so rarity 3 gives three yellow stars; zero or a negative
            // rarity leaves the color tags empty.
            for (int i = 0; i < equip.ItemRarity; i++) rarity.text += "★";
            rarity.text += "</color>";
            quality.text = "品质：" + equip.GetQualityString();
            part.text = "部位：" + equip.EquipPart;
            var attrDes = "";
            foreach (var attr in equip.Attribute)
                attrDes = attrDes + attr.GetAttrString() + "\n";
            // The rate is a fraction, so 0.25 is shown as "25%" before the rendered skill name.
            foreach (var skill in equip.AttachSkills)
                attrDes = attrDes + (skill.rate * 100).ToString() + "%几率附加【" +
                          GlobalData.Instance.RenderString(skill.skill.skillName,
                              skill.skill.itemRarity) + "】\n";
            // State chances come from a shared helper here, while the EquipData overload builds
            // the same kind of lines inline.
            attrDes = attrDes + CommonFuc.GetStateAttrStr(equip.StateRate);
            foreach (var extSkill in equip.ExtSkills)
                attrDes += "装备技能【" +
                           GlobalData.Instance.RenderString(extSkill.skillName,
                               extSkill.itemRarity) + "】";
            baseAttr.text = attrDes;
            
            // Each attribute block falls back to a placeholder line when nothing was added, so the
            // panel never shows an empty section.
            if (baseAttr.text == "")
            {
                baseAttr.text = "无\n";
            }

            var extDes = "";
            foreach (var attr in equip.ExtAttribute)
                extDes = extDes + attr.GetAttrString() + "\n";
            extAttr.text = extDes;
            if (extAttr.text == "")
            {
                extAttr.text = "无\n";
            }

            var lvDes = "";
            foreach (var attr in equip.LvAttribute)
                lvDes = lvDes + attr.GetAttrString() + "\n";
            lvAttr.text = lvDes;
            if (lvAttr.text == "")
            {
                lvAttr.text = "无\n";
            }

            // All three heights are set after every text is assigned, because each call measures
            // the text one frame later.
            SetPreferredHeight(baseAttr);
            SetPreferredHeight(extAttr);
            SetPreferredHeight(lvAttr);
            // With an owner, only a player role gets upgrade and take, and a non-player owner gets
            // no buttons; without an owner the item can be given, sold or upgraded.
            if (showBtn)
            {
                btnUpgrade.GetComponentInChildren<Text>().text = "强化";
                if (role != null)
                {
                    if (role.IsPlayer())
                    {
                        btnUpgrade.gameObject.SetActive(true);
                        btnTake.gameObject.SetActive(true);
                    }
                }
                else
                {
                    btnGive.gameObject.SetActive(true);
                    btnSell.gameObject.SetActive(true);
                    btnUpgrade.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Shows a template EquipData rather than an owned instance: there is no quality, level or
        /// rolled extra attributes, so fixed placeholders are used, no buttons are enabled, and
        /// _item and _role keep whatever the previous call set.
        /// </summary>
        public void ShowEquip(OdinEditor.OdinAssets.Scripts.Items.EquipData equip)
        {
            Show();
            Preload();
            quality.gameObject.SetActive(true);
            panelAttr.gameObject.SetActive(true);
            equipName.text = GlobalData.Instance.RenderString(equip.itemName, equip.itemRarity);
            des.text = equip.description;
            rarity.text = "品阶：<color=yellow>";
            for (int i = 0; i < equip.itemRarity; i++) rarity.text += "★";
            rarity.text += "</color>";
            quality.text = "品质：-";
            part.text = "部位：" + equip.equipPart.ToString();
            var attrDes = "";
            foreach (var attr in equip.attribute)
                attrDes = attrDes + attr.GetAttrString() + "\n";

            foreach (var skill in equip.attachSkills)
                attrDes = attrDes + (skill.rate * 100).ToString() + "%几率附加【" +
                          GlobalData.Instance.RenderString(skill.skill.skillName,
                              skill.skill.itemRarity) + "】\n";
            // Rates are fractions here too, so 0.1 renders as "10%" followed by the state name.
            foreach (var state in equip.stateRate)
                attrDes = attrDes + (state.rate * 100).ToString() + "%几率附加【" + state.State.stateName + "】状态\n";

            foreach (var extSkill in equip.extSkills)
                attrDes += "装备技能【" +
                           GlobalData.Instance.RenderString(extSkill.skillName,
                               extSkill.itemRarity) + "】";
            baseAttr.text = attrDes;
            if (baseAttr.text == "")
            {
                baseAttr.text = "无\n";
            }

            // The extra attributes are rolled per instance, so a template can only describe their
            // possible count.
            extAttr.text = "随机0-2条属性\n";

            lvAttr.text = "-\n";

            SetPreferredHeight(baseAttr);
            SetPreferredHeight(extAttr);
            SetPreferredHeight(lvAttr);
        }

        /// <summary>
        /// Consumables take their description and rarity from Info(), not from the item itself; the
        /// quality and attribute panels stay hidden from Preload, and _role is left unchanged.
        /// </summary>
        public void ShowConsumableItem(ConsumableItem item, bool showBtn = true)
        {
            Show();
            Preload();
            _item = item;
            equipName.text = item.GetRenderName();
            des.text = item.Info().description;
            rarity.text = "品阶：<color=yellow>";
            for (int i = 0; i < item.Info().itemRarity; i++) rarity.text += "★";
            rarity.text += "</color>";
            // The same text slot used for the equipment part shows the consumable type here.
            part.text = "类型：" + item.Type.ToString();
            if (showBtn)
            {
                // Sell and use are the only actions offered for consumables; there is no owner
                // check.
                btnSell.gameObject.SetActive(true);
                btnUse.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Fills the pet section instead of the equipment attribute panel; the button rules match
        /// ShowEquip, but the upgrade button is relabelled first.
        /// </summary>
        public void ShowPet(Pet item, Role role = null, bool showBtn = true)
        {
            Show();
            Preload();
            petPanelAttr.gameObject.SetActive(true);
            _item = item;
            _role = role;
            equipName.text = item.GetRenderName();
            des.text = item.Des;
            part.text = "类型：" + item.ItemType;
            rarity.text = "品阶：<color=yellow>";
            for (int i = 0; i < item.ItemRarity; i++) rarity.text += "★";
            rarity.text += "</color>";
            // Rates are fractions shown with at most one decimal, so 1.25 becomes "125%" and 0.333
            // becomes "33.3%".
            petAttr.text = "属性：" + (item.BaseAttrRate * 100).ToString("0.#") + "%" + "｜速度：" +
                           (item.BaseSpeedRate * 100).ToString("0.#") + "%";
            petSkill.text = "";
            foreach (var skill in item.Skills)
                petSkill.text += GlobalData.Instance.RenderString(skill.skillName, skill.itemRarity) + "｜";
            // Each name is followed by a separator, and the last one is cut off, so skills A and B
            // give "A｜B" instead of "A｜B｜"; an empty list stays empty.
            if (petSkill.text.Length > 0)
                petSkill.text = petSkill.text.Substring(0, petSkill.text.Length - 1);
            petFeature.text = "";
            foreach (var skill in item.Features)
                petFeature.text += GlobalData.Instance.RenderString(skill.featureName, skill.ItemRarity) +
                                   "｜";
            if (petFeature.text.Length > 0)
                petFeature.text = petFeature.text.Substring(0, petFeature.text.Length - 1);
            petExtFeature.text = "";
            foreach (var skill in item.ExtFeatures)
                petExtFeature.text += GlobalData.Instance.RenderString(skill.featureName, skill.ItemRarity) +
                                      "｜";
            if (petExtFeature.text.Length > 0)
                petExtFeature.text = petExtFeature.text.Substring(0, petExtFeature.text.Length - 1);
            if (showBtn)
            {
                btnUpgrade.GetComponentInChildren<Text>().text = "升级";
                if (role != null)
                {
                    if (role.IsPlayer())
                    {
                        btnUpgrade.gameObject.SetActive(true);
                        btnTake.gameObject.SetActive(true);
                    }
                }
                else
                {
                    btnGive.gameObject.SetActive(true);
                    btnSell.gameObject.SetActive(true);
                    btnUpgrade.gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Resets the panel to a neutral state so sections and buttons left on by a previous item
        /// do not carry over; every Show method calls it right after Show.
        /// </summary>
        private void Preload()
        {
            quality.gameObject.SetActive(false);
            panelAttr.gameObject.SetActive(false);
            petPanelAttr.gameObject.SetActive(false);
            btnTake.gameObject.SetActive(false);
            btnGive.gameObject.SetActive(false);
            btnSell.gameObject.SetActive(false);
            btnUpgrade.gameObject.SetActive(false);
            btnUse.gameObject.SetActive(false);
        }

        // 设置文本的 preferredHeight 并调整 RectTransform 的高度
        private void SetPreferredHeight(Text text)
        {
            // The height is read in a coroutine one frame later, after Unity has processed the
            // newly assigned text, and is then written into the RectTransform so the layout fits
            // the content.
            StartCoroutine(WaitForNextFrame(() =>
            {
                // 获取文本的 preferredHeight
                float preferredHeight = text.preferredHeight;

                // 调整 RectTransform 的高度
                RectTransform rectTransform = text.rectTransform;
                rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, preferredHeight);
            }));
        }

        private IEnumerator WaitForNextFrame(System.Action action)
        {
            // Yielding null resumes the coroutine on the next frame.
            yield return null; // 等待下一帧
            action?.Invoke(); // 执行传入的操作
        }

        /// <summary>
        /// Equips the shown item on a role, either the role already picked in GlobalData or one
        /// chosen from the member list.
        /// </summary>
        public void Give()
        {
            // When a role is already chosen, the item goes straight on, the storehouse is hidden,
            // and the role detail view is redrawn with the new equipment.
            var role = GlobalData.Instance.CurEquipChooseRole;
            if (role != null)
            {
                GiveToRole(role);
                GlobalUI.Instance.StoreHouseJs.Hide();
                //更新角色装备信息
                GlobalUI.Instance.RoleDetailJs.ShowRoleDetail(role);
            }
            else
            {
                // Without a chosen role, the member list opens in selection mode for the player's
                // sect; the callback reads _item when a member is picked, not when Give was
                // pressed.
                GlobalUI.Instance.MemberListJs.ShowByType(MemberListType.选择,
                    GlobalData.Instance.PlayerMenPaiId, myRole =>
                    {
                        GiveToRole(myRole);
                        GlobalUI.Instance.StoreHouseJs.Reload(true);
                        GlobalUI.Instance.MemberListJs.Hide();
                    });
            }

            // The panel hides at once in both branches, before the selection callback has run.
            Hide();
        }

        /// <summary>
        /// Puts the shown item back into the storehouse and clears the matching slot on _role, then
        /// redraws the role detail view.
        /// </summary>
        public void Take()
        {
            if (_item != null)
            {
                // The item is added to the storehouse before the slot is cleared; a consumable
                // would only be added, as no slot case matches it.
                GlobalUI.Instance.StoreHouseJs.AddItem(_item);
                switch (_item.ItemType)
                {
                    case ItemType.装备:
                    {
                        // The slot is picked from the equipment part, so a weapon clears Weapon
                        // and an armor piece clears Armor.
                        switch (((Equip)_item).EquipPart)
                        {
                            case EquipPart.武器:
                            {
                                _role.Weapon = null;
                            }
                                break;
                            case EquipPart.法宝:
                            {
                                _role.FaBao = null;
                            }
                                break;
                            case EquipPart.防具:
                            {
                                _role.Armor = null;
                            }
                                break;
                        }
                    }
                        break;
                    case ItemType.宠物:
                    {
                        _role.Pet = null;
                    }
                        break;
                }

                GlobalUI.Instance.RoleDetailJs.ShowRoleDetail(_role);
                Hide();
            }
        }

        /// <summary>
        /// Puts _item into the slot that matches its type or part, returning whatever the role wore
        /// there to the storehouse and removing the new item from it.
        /// </summary>
        private void GiveToRole(Role myRole)
        {
            switch (_item.ItemType)
            {
                case ItemType.装备:
                {
                    var equip = (Equip)_item;
                    switch (equip.EquipPart)
                    {
                        case EquipPart.武器:
                        {
                            // The old item goes back before the new one is taken out, so a swap
                            // leaves the storehouse one item for one item.
                            if (myRole.Weapon != null)
                            {
                                //交换时把原装备放回仓库
                                GlobalUI.Instance.StoreHouseJs.AddItem(myRole.Weapon);
                            }

                            GlobalUI.Instance.StoreHouseJs.ReduceItem(equip);
                            myRole.Weapon = equip;
                        }
                            break;
                        case EquipPart.防具:
                        {
                            if (myRole.Armor != null)
                            {
                                //交换时把原装备放回仓库
                                GlobalUI.Instance.StoreHouseJs.AddItem(myRole.Armor);
                            }

                            GlobalUI.Instance.StoreHouseJs.ReduceItem(equip);
                            myRole.Armor = equip;
                        }
                            break;
                        case EquipPart.法宝:
                        {
                            if (myRole.FaBao != null)
                            {
                                //交换时把原装备放回仓库
                                GlobalUI.Instance.StoreHouseJs.AddItem(myRole.FaBao);
                            }

                            GlobalUI.Instance.StoreHouseJs.ReduceItem(equip);
                            myRole.FaBao = equip;
                        }
                            break;
                    }
                }
                    break;
                case ItemType.宠物:
                {
                    if (myRole.Pet != null)
                    {
                        //交换时把原宠物放回仓库
                        GlobalUI.Instance.StoreHouseJs.AddItem(myRole.Pet);
                    }

                    // For pets the slot is set before ReduceItem, the reverse of the equipment
                    // order; both calls still run.
                    myRole.Pet = (Pet)_item;
                    GlobalUI.Instance.StoreHouseJs.ReduceItem(_item);
                }
                    break;
                // Consumables cannot be equipped, so this case changes nothing.
                case ItemType.消耗品:
                {
                }
                    break;
            }
        }

        /// <summary>
        /// Applies a consumable either to a chosen member or with no target, removing one from the
        /// storehouse only when the effect reports success.
        /// </summary>
        public void UseItem()
        {
            ConsumableItem consumableItem = _item as ConsumableItem;
            if (consumableItem == null)
            {
                Debug.LogError("物品异常");
                return;
            }

            // Items whose info marks them as not usable do nothing, with no message.
            if (consumableItem.Info().canUse)
            {
                ConsumableType eType = consumableItem.Info().consumableType;
                bool isUse = true;
                // isUse decides whether the effect runs right away without a target; only
                // ConsumableType.其他 keeps it true.
                switch (eType)
                {
                    // These three types need a target role, so the member list opens and the
                    // effect runs inside its callback.
                    case ConsumableType.丹药:
                    case ConsumableType.秘籍:
                    case ConsumableType.兽血:
                        GlobalUI.Instance.MemberListJs.ShowByType(MemberListType.选择,
                            GlobalData.Instance.PlayerMenPaiId, myRole =>
                            {
                                // The count is checked again when a member is picked, since the
                                // stack may have changed while the list was open.
                                bool count = GlobalUI.Instance.StoreHouseJs.CheckCount(_item, 1);
                                if (!count)
                                {
                                    GlobalUI.Instance.MainJs.ShowToast("数量不足");
                                    return;
                                }
                                if (ItemEffect(consumableItem, myRole))
                                {
                                    GlobalUI.Instance.StoreHouseJs.ReduceItem(_item);
                                    Hide();
                                }
                            });
                        // The targeted path already runs the effect in the callback, so the
                        // immediate path below must not run as well.
                        isUse = false;
                        break;
                    case ConsumableType.其他:
                        break;
                    // Any other consumable type is ignored.
                    default:
                        isUse = false;
                        break;
                }

                if (isUse)
                {
                    if (ItemEffect(consumableItem, null))
                    {
                        GlobalUI.Instance.StoreHouseJs.ReduceItem(_item);
                        Hide();
                    }
                }
            }
        }

        /// <summary>
        /// Applies every effect of the item in order and returns whether the item should be spent.
        /// Role-based effects need a non-null role; resource effects go to the player's sect. Only
        /// a learn-skill effect can turn the result false.
        /// </summary>
        private bool ItemEffect(ConsumableItem item, Role role)
        {
            bool flag = true;
            foreach (var effect in item.Info().effects)
            {
                switch (effect.type)
                {
                    case ConsumableItemEffectType.先天体质:
                        // GetTotalZiZhi is read for each effect, so totals already include changes
                        // made by earlier effects of the same item.
                        role.TiZhi = CheckZiZhiOperate(role.TiZhi, role.TiZhi2, role.GetTotalZiZhi(), effect);
                        break;
                    case ConsumableItemEffectType.先天悟性:
                        role.WuXing = CheckZiZhiOperate(role.WuXing, role.WuXing2, role.GetTotalZiZhi(), effect);
                        break;
                    case ConsumableItemEffectType.先天气力:
                        role.QiLi = CheckZiZhiOperate(role.QiLi, role.QiLi2, role.GetTotalZiZhi(), effect);
                        break;
                    case ConsumableItemEffectType.先天灵巧:
                        role.LingQiao = CheckZiZhiOperate(role.LingQiao, role.LingQiao2, role.GetTotalZiZhi(), effect);
                        break;
                    case ConsumableItemEffectType.先天随机资质:
                        // The integer overload of Random.Range excludes its upper bound, so rand
                        // is 0 to 3 and picks one of four aptitudes at random.
                        int rand = Random.Range(0, 4);
                        switch (rand)
                        {
                            case 0:
                                role.TiZhi = CheckZiZhiOperate(role.TiZhi, role.TiZhi2,
                                    role.GetTotalZiZhi(), effect);
                                GlobalUI.Instance.TipJs.ShowAlert("先天体质上升",
                                    null, true);
                                break;
                            case 1:
                                role.LingQiao = CheckZiZhiOperate(role.LingQiao, role.LingQiao2,
                                    role.GetTotalZiZhi(), effect);
                                GlobalUI.Instance.TipJs.ShowAlert("先天灵巧上升",
                                    null, true);
                                break;
                            case 2:
                                role.WuXing = 
                                    CheckZiZhiOperate(role.WuXing, role.WuXing2, role.GetTotalZiZhi(), effect);
                                GlobalUI.Instance.TipJs.ShowAlert("先天悟性上升",
                                    null, true);
                                break;
                            case 3:
                                role.QiLi = CheckZiZhiOperate(role.QiLi, role.QiLi2,
                                    role.GetTotalZiZhi(), effect);
                                GlobalUI.Instance.TipJs.ShowAlert("先天气力上升",
                                    null, true);
                                break;
                        }

                        break;
                    // Each second value is capped against its paired first value, the mirror image
                    // of the cases above.
                    case ConsumableItemEffectType.后天体质:
                        role.TiZhi2 = CheckZiZhiOperate(role.TiZhi2, role.TiZhi, role.GetTotalZiZhi(), effect);
                        break;
                    case ConsumableItemEffectType.后天悟性:
                        role.WuXing2 = CheckZiZhiOperate(role.WuXing2, role.WuXing, role.GetTotalZiZhi(), effect);
                        break;
                    case ConsumableItemEffectType.后天气力:
                        role.QiLi2 = CheckZiZhiOperate(role.QiLi2, role.QiLi, role.GetTotalZiZhi(), effect);
                        break;
                    case ConsumableItemEffectType.后天灵巧:
                        role.LingQiao2 = CheckZiZhiOperate(role.LingQiao2, role.LingQiao, role.GetTotalZiZhi(), effect);
                        break;
                    case ConsumableItemEffectType.灵气:
                        // DoOperate works in float, and the cast truncates, so 10 × 1.15 = 11.5
                        // becomes 11.
                        role.Lingqi = (int)DoOperate(role.Lingqi, effect);
                        GlobalUI.Instance.MainJs.ShowToast("灵气增加了");
                        break;
                    case ConsumableItemEffectType.寿命:
                        role.MaxAge = (int)DoOperate(role.MaxAge, effect);
                        GlobalUI.Instance.MainJs.ShowToast("寿命增加了");
                        break;
                    case ConsumableItemEffectType.领悟技能:
                        // flag is overwritten by each learn-skill effect, so with several of them
                        // only the last result is returned.
                        flag = role.LearnSkillById((int)effect.value);
                        break;
                    case ConsumableItemEffectType.获得特性:
                        role.GetFeatureById((int)effect.value);
                        break;
                    case ConsumableItemEffectType.重置特性:
                        // The feature list is emptied before features are generated, so the old
                        // features are replaced rather than added to.
                        role.FeatureIds = new List<int>();
                        role.GenerateFeatures((int)effect.value);
                        break;
                    case ConsumableItemEffectType.灵石:
                        // Resource effects ignore role and change the player's sect, which is why
                        // ConsumableType.其他 items can run with a null role.
                        GlobalData.Instance.GetPlayerMenPai().LingShi = (int)DoOperate(GlobalData.Instance.GetPlayerMenPai().LingShi, effect);
                        GlobalUI.Instance.MainJs.ShowToast("灵石增加了");
                        break;
                    case ConsumableItemEffectType.兽丹:
                        GlobalData.Instance.GetPlayerMenPai().ShouDan = (int)DoOperate(GlobalData.Instance.GetPlayerMenPai().ShouDan, effect);
                        GlobalUI.Instance.MainJs.ShowToast("兽丹增加了");
                        break;
                    case ConsumableItemEffectType.药草:
                        GlobalData.Instance.GetPlayerMenPai().YaoCao = (int)DoOperate(GlobalData.Instance.GetPlayerMenPai().YaoCao, effect);
                        GlobalUI.Instance.MainJs.ShowToast("药草增加了");
                        break;
                }
            }

            // The member list is reloaded only when a role was targeted, so it reflects the new
            // values.
            if (role != null)
            {
                GlobalUI.Instance.MemberListJs.ReloadData();
            }
            return flag;
        }

        /// <summary>
        /// Applies the effect to v1, then clamps so that v1 plus its pair v2 stays within the
        /// single-aptitude cap, and the role total stays within the overall cap. For example, v1 10
        /// raised by 15 to 25 when v2 leaves room for only 20 becomes 20 (addV 10); if total was 4
        /// below the overall cap, v1 drops by 6 more to 14.
        /// </summary>
        private int CheckZiZhiOperate(int v1, int v2, int total, ItemEffect effect)
        {
            int old = v1;
            v1 = (int)DoOperate(v1, effect);
            // The pair cap is checked first, so addV below already reflects that clamp.
            if ((v1 + v2) > Role.MaxSingleAttrValue)
            {
                v1 = Role.MaxSingleAttrValue - v2;
                GlobalUI.Instance.MainJs.ShowToast("该资质已达上限");
            }

            // addV can be negative when the operation lowered the value; the overall cap check
            // then never triggers.
            int addV = v1 - old;
            if (total + addV > Role.MaxTotalAttrValue)
            {
                v1 -= total + addV - Role.MaxTotalAttrValue;
                GlobalUI.Instance.MainJs.ShowToast("总资质已达上限");
            }

            return v1;
        }

        /// <summary>
        /// Applies the effect's operator: 乘 multiplies, 加 adds, 加百分比 multiplies by one plus the
        /// value, so 100 with 0.2 becomes 120; any other operator returns the value unchanged.
        /// </summary>
        private float DoOperate(float value, ItemEffect effect)
        {
            switch (effect.operate)
            {
                case OperatorStr.乘:
                    value = value * effect.value;
                    break;
                case OperatorStr.加:
                    value += effect.value;
                    break;
                case OperatorStr.加百分比:
                    value *= 1 + effect.value;
                    break;
            }

            return value;
        }

        /// <summary>
        /// Sets a public property of Role by its name through reflection; an unknown name does
        /// nothing, and a property whose type is not int would make SetValue throw.
        /// </summary>
        private void SetValueByFieldName(Role r, string fieldName, int value)
        {
            // 通过字符串获取 Role 类的 PropertyInfo
            PropertyInfo propertyInfo = typeof(Role).GetProperty(fieldName);

            // 检查 PropertyInfo 是否为空
            if (propertyInfo != null)
            {
                // 设置属性的值
                propertyInfo.SetValue(r, value);
            }
        }

        /// <summary>
        /// Sells the shown item for spirit stones based on rarity, with extra factors for equipment
        /// quality and level.
        /// </summary>
        public void Sell()
        {
            var rarity = 1;
            if (_item.ItemType == ItemType.消耗品)
            {
                rarity = ((ConsumableItem)_item).Info().itemRarity;
            }
            else
            {
                rarity = _item.ItemRarity;
            }

            // The cube is truncated to int before multiplying by 20, so rarity 3 gives 27 × 20 =
            // 540.
            var price = (int)Mathf.Pow(rarity, 3) * 20;
            if (_item.ItemType == ItemType.装备)
            {
                // Each factor is truncated on its own: quality 2 turns 540 into 777 (540 × 1.44),
                // then level 1 turns it into 854 (777 × 1.1).
                price = (int)(price * Mathf.Pow(1.2f, ((Equip)_item).Quality));
                price = (int)(price * Mathf.Pow(1.1f, ((Equip)_item).Lv));
            }

            // The sect is paid before the item is removed, and the storehouse is reloaded after
            // Hide so the sold item disappears from the list.
            GlobalData.Instance.GetPlayerMenPai().LingShi += price;
            GlobalUI.Instance.StoreHouseJs.ReduceItem(_item);
            Hide();
            GlobalUI.Instance.StoreHouseJs.Reload(true);
            GlobalUI.Instance.MainJs.ShowToast("获得" + price + "灵石");
        }

        /// <summary>
        /// Confirms and starts an upgrade: equipment pays through PayUpgrade, and pets call UpGrade
        /// and redraw when it succeeds.
        /// </summary>
        public void Upgrade()
        {
            if (_item.ItemType == ItemType.装备)
            {
                var equip = (Equip)_item;
                // Equipment at or above the level cap gets a toast, and no dialog opens.
                if (equip.Lv >= Equip.MaxUpGradeLv)
                {
                    GlobalUI.Instance.MainJs.ShowToast("已经是最高等级");
                    return;
                }

                string s = "确认强化?\n";
                // The rate is a fraction, so 0.35 is shown as "35%".
                s += "\n成功率：<color=red>" + (equip.GetUpgradeRate() * 100) + "</color>%";
                s += "\n消耗灵石：<color=blue>" + equip.GetUpgradeCost() + "</color>";
                s += "\n消耗兽丹：<color=blue>" + equip.GetUpgradeCost() + "</color>";
                // The equipment branch does not redraw this panel after PayUpgrade, so the shown
                // level stays as it was until the panel is opened again.
                GlobalUI.Instance.TipJs.ShowAlert(s, () => { equip.PayUpgrade(); },
                    true);
                return;
            }

            if (_item.ItemType == ItemType.宠物)
            {
                var pet = (Pet)_item;
                // For pets the cap is compared with ItemRarity, so upgrading a pet raises its
                // rarity rather than a level.
                if (pet.ItemRarity >= Pet.MaxUpGradeLv)
                {
                    GlobalUI.Instance.MainJs.ShowToast("已经是最高品阶");
                    return;
                }


                string s = "确认升级?\n";
                // The dialog names two copies of this pet as the cost of one upgrade.
                s += "\n消耗：" + _item.GetRenderName() + "*2";
                GlobalUI.Instance.TipJs.ShowAlert(s, () =>
                {
                    // The storehouse and this panel are refreshed only when UpGrade reports
                    // success; Reload shows the pet again with buttons enabled.
                    if (pet.UpGrade())
                    {
                        GlobalUI.Instance.StoreHouseJs.Reload(true);
                        Reload();
                    }
                }, true);
            }
        }
    }
}
