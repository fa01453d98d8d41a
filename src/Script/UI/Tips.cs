/*
 * One shared dialog object shows alerts, text input, trait and skill replacement choices, a long
 * scrolling text, trait details, error text and skill details, each in its own child panel. Every
 * Show method starts with ClearAll, which raises and activates the object, hides all sub-panels
 * and drops the yes callback. The method then enables just its own panel and fills it. The button
 * handlers run the stored callback, if there is one, and deactivate the whole object. Traits and
 * skills are looked up by id in GlobalData's preloaded dictionaries, and their names are colored
 * by rarity through RenderString.
 */
using UnityEngine;
using UnityEngine.UI;
using Script.Global;
using Script.Model;
using Script.Common;
using Script.OdinEditor.OdinAssets.Scripts.Character;

namespace Script.UI
{
    public class Tips : MonoBehaviour
    {
        /// <summary>
        /// SelectId receives the zero-based index of the button chosen in the replacement dialogs.
        /// </summary>
        public delegate void SelectId(int i);
        public delegate void SelectYes();
        public delegate void inputBack(string info);

        /// <summary>
        /// Set by ShowAlert and showException, run by ClickYes, and reset to null by ClearAll.
        /// </summary>
        public SelectYes playSelect;
        /// <summary>
        /// Unlike playSelect, this is not touched by ClearAll; only ShowInput replaces it.
        /// </summary>
        public inputBack inputCall;

        /// <summary>
        /// Empty text or a missing callback returns early, and the dialog stays open. Otherwise the
        /// text goes to the callback before the object closes. InputClickYes differs: it passes
        /// even empty text and always closes.
        /// </summary>
        public void clickInput() {
            InputField field = transform.Find("Panel/input").Find("InputField").GetComponent<InputField>();
            if (field.text == "" || inputCall == null)
                return;
            inputCall(field.text);
            gameObject.SetActive(false);
        }

        public void Hide() {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Resets to a blank visible dialog. The object is raised to the last sibling so it draws
        /// on top, and every named sub-panel and the Toast are hidden. Each child path must exist,
        /// because Find returning null makes the call throw.
        /// </summary>
        public void ClearAll() {
            gameObject.transform.SetAsLastSibling();
            gameObject.SetActive(true);
            transform.Find("Panel").gameObject.SetActive(true);
            transform.Find("Panel/achieve").gameObject.SetActive(false);
            transform.Find("Panel/alert").gameObject.SetActive(false);
            transform.Find("Panel/ChooseAlert").gameObject.SetActive(false);
            transform.Find("Panel/ChooseSkillAlert").gameObject.SetActive(false);
            transform.Find("Panel/equip").gameObject.SetActive(false);
            transform.Find("Panel/Skill").gameObject.SetActive(false);
            transform.Find("Panel/exception").gameObject.SetActive(false);
            transform.Find("Panel/input").gameObject.SetActive(false);
            transform.Find("Toast").gameObject.SetActive(false);
            transform.Find("Panel/LongTip").gameObject.SetActive(false);
            playSelect = null;
        }

        public void ClickYes() {
            if (playSelect != null)
                playSelect();
            gameObject.SetActive(false);
        }

        public void ShowAlert(string info, SelectYes sel = null, bool close = true) {
            ClearAll();
            playSelect = sel;
            Transform alert = transform.Find("Panel/alert");
            alert.gameObject.SetActive(true);
            alert.Find("des").GetComponent<Text>().text = info;
            Transform btnCancel = transform.Find("Panel/alert/BtnPanel/BtnCancel");
            // A cancel button appears only when a callback was given; a plain notice shows just
            // the confirm button.
            btnCancel.gameObject.SetActive(sel != null);
        }

        public void ShowInput(string info, inputBack sel = null) {
            ClearAll();
            inputCall = sel;
            Transform input = transform.Find("Panel/input");
            input.gameObject.SetActive(true);
            // info pre-fills the field rather than serving as a label, so it is the text the
            // player edits.
            input.Find("InputField").GetComponent<InputField>().text = info;
            Transform btnCancel = transform.Find("Panel/input/BtnPanel/BtnCancel");
            btnCancel.gameObject.SetActive(sel != null);
        }

        public void InputClickYes() {
            InputField field = transform.Find("Panel/input").Find("InputField").GetComponent<InputField>();
            if (inputCall != null)
                inputCall(field.text);
            gameObject.SetActive(false);
        }

        public void ShowChooseAlert(Role role, int fid, SelectId sel = null) {
            ClearAll();
            Transform panel = transform.Find("Panel/ChooseAlert");
            // fid must be a key of PreloadFeature; otherwise the indexer throws before the panel
            // is activated.
            RoleFeature newFeature = GlobalData.Instance.PreloadFeature[fid];
            panel.Find("des").GetComponent<Text>().text = "获得新特性【" + GlobalData.Instance.RenderString(newFeature.featureName, newFeature.ItemRarity) + "】\n选择替换特性";
            panel.gameObject.SetActive(true);
            // Fills Btn1 to Btn3 with at most the role's first three traits, so a role with two
            // traits fills only Btn1 and Btn2 and Btn3 is hidden.
            for (int i = 0; i < 3; i++) panel.Find("Panel/Btn" + (i + 1)).gameObject.SetActive(i < role.FeatureIds.Count);
            for (int i = 0; i < 3 && i < role.FeatureIds.Count; i++) {
                // The for loop shares one i across iterations, so each listener needs its own
                // copy; without it, every button would report the final value.
                int index = i;
                RoleFeature feature = GlobalData.Instance.PreloadFeature[role.FeatureIds[i]];
                Transform btn = panel.Find("Panel/Btn" + (i + 1));
                btn.Find("Text").GetComponent<Text>().text = GlobalData.Instance.RenderString(feature.featureName, feature.ItemRarity);
                Button button = btn.GetComponent<Button>();
                // The buttons are reused each time the dialog opens, so old listeners are removed
                // before the new one is added.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => sel(index));
            }
        }

        public void ShowChooseSkillAlert(Role role, int sid, SelectId sel = null) {
            ClearAll();
            Transform panel = transform.Find("Panel/ChooseSkillAlert");
            RoleSkill newSkill = GlobalData.Instance.PreloadSkill[sid];
            panel.Find("des").GetComponent<Text>().text = "领悟新法术【" + GlobalData.Instance.RenderString(newSkill.skillName, newSkill.itemRarity) + "】\n选择替换";
            panel.gameObject.SetActive(true);
            int btnNum = 1;
            // This loop has no cap: each of the role's skills needs a matching BtnN child,
            // counting up from Btn1.
            foreach (int skillId in role.SkillIds) {
                RoleSkill skill = GlobalData.Instance.PreloadSkill[skillId];
                Transform btn = panel.Find("Panel/Btn" + btnNum);
                // A per-iteration local, so each listener keeps its own zero-based index.
                int skillIndex = btnNum - 1;
                btn.Find("Text").GetComponent<Text>().text = GlobalData.Instance.RenderString(skill.skillName, skill.itemRarity);
                Button button = btn.GetComponent<Button>();
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => sel(skillIndex));
                btnNum++;
            }
        }

        public void ShowLongTip(string info) {
            ClearAll();
            Transform longTip = transform.Find("Panel/LongTip");
            longTip.gameObject.SetActive(true);
            longTip.Find("ScrollView/Viewport/Content/TextDes").GetComponent<Text>().text = info;
        }

        public void ShowFeature(int featureId) {
            // Id 0 means no trait and is ignored, while an unknown id is logged. Both cases return
            // before ClearAll, so any open dialog stays as it was.
            if (featureId == 0)
                return;
            if (!GlobalData.Instance.PreloadFeature.ContainsKey(featureId)) {
                Debug.LogError("特性错误：" + featureId);
                return;
            }
            ShowFeature(GlobalData.Instance.PreloadFeature[featureId]);
        }

        public void ShowFeature(RoleFeature feature) {
            ClearAll();
            Transform alert = transform.Find("Panel/alert");
            alert.gameObject.SetActive(true);
            // Lines are built in order: each attribute, then each attached-skill chance (a rate of
            // 0.25 shows as 25%), then the state-rate text.
            string des = "";
            foreach (ObjectAttribute attr in feature.Attribute) {
                des += attr.GetAttrString() + "\n";
            }
            foreach (AttachSkill attach in feature.attachSkills) {
                des += (attach.rate * 100f) + "%几率附加【" + GlobalData.Instance.RenderString(attach.skill.skillName, attach.skill.itemRarity) + "】\n";
            }
            des += CommonFuc.GetStateAttrStr(feature.StateRate);
            alert.Find("des").GetComponent<Text>().text = des;
            // ClearAll already set playSelect to null, so confirming only closes the dialog, and
            // the cancel button is hidden.
            transform.Find("Panel/alert/BtnPanel/BtnCancel").gameObject.SetActive(false);
        }

        public void Test() {
            Debug.Log("123");
        }

        public void showException(string info, SelectYes sel = null) {
            ClearAll();
            // Stored so that ClickYes can run it; the Text sits on the exception panel itself.
            playSelect = sel;
            Transform exception = transform.Find("Panel/exception");
            exception.gameObject.SetActive(true);
            exception.GetComponent<Text>().text = info;
        }

        public void ShowSkill(int index) {
            ClearAll();
            Transform panel = transform.Find("Panel/Skill");
            panel.gameObject.SetActive(true);
            // index is a skill id used as a key of PreloadSkill, not a list position.
            RoleSkill skill = GlobalData.Instance.PreloadSkill[index];
            panel.Find("Panel/title").GetComponent<Text>().text = GlobalData.Instance.RenderString(skill.skillName, skill.itemRarity);
            panel.Find("Panel/Des").GetComponent<Text>().text = skill.description;
            panel.Find("Panel/Attr/Element").GetComponent<Text>().text = "元素：" + skill.element;
            panel.Find("Panel/Attr/Release").GetComponent<Text>().text = "释放时间：" + skill.releaseTime;
            panel.Find("Panel/Attr/Coodown").GetComponent<Text>().text = "冷却时间：" + skill.cooldown;
            panel.Find("Panel/Attr/Type").GetComponent<Text>().text = "类型：" + skill.type;
            panel.Find("Panel/Attr/Damage").GetComponent<Text>().text = "伤害：" + skill.GetDamageStr();

            string effect = "";
            foreach (ObjectAttribute attr in skill.attribute) {
                effect += attr.GetAttrString() + "\n";
            }
            foreach (AttachSkill attach in skill.attachSkills) {
                effect += (attach.rate * 100f) + "%几率附加【" + GlobalData.Instance.RenderString(attach.skill.skillName, attach.skill.itemRarity) + "】\n";
            }
            effect += CommonFuc.GetStateAttrStr(skill.stateRate);
            foreach (ObjectAttribute attr in skill.curAttribute) {
                effect += "当前技能" + attr.GetAttrString() + "\n";
            }
            // The combo line appears only for skills with a nonzero comboMaxTime. comboRate 0.5
            // prints as 50%. comboUp is a multiplier, so 1.5 adds an increase of 50%, while 1 or
            // less adds no increase clause.
            if (skill.comboMaxTime != 0) {
                effect += (skill.comboRate * 100f) + "%几率连击，连击间隔" + skill.comboInterval + "s，最多" + skill.comboMaxTime + "次";
                float comboUp = skill.comboUp - 1f;
                if (comboUp > 0f)
                    effect += ",每次连击伤害提升" + (comboUp * 100f) + "%";
                effect += "\n";
            }
            panel.Find("Panel/Attr/Des").GetComponent<Text>().text = "效果：\n" + effect;
        }
    }
}
