/*
 * Runs one event screen: ShowEvent clears state, picks a participating role, fills the labels and
 * binds each option to a button. A click calls ExecuteOption, which may roll a fight;
 * ProcessResult then draws one weighted result, and ExecuteResult applies it to the sect, the role
 * or the storehouse. The Get helpers turn the event level and rarity, the role's QiYun and a
 * result's addition into a rolled rarity, and then into an index from the preloaded tables.
 * EndEvent then removes the event from the daily or current list. The fields _role, _eventEntity,
 * _defaultOption and _globalText carry state between these calls, so ShowEvent must come first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Script.Model;
using Script.Global;
using Script.Common;
using System.Linq;
using Script.OdinEditor.OdinAssets.Scripts.Items;
using Script.OdinEditor.OdinAssets.Scripts.Character;

namespace Script.UI.Scene
{
    /// <summary>
    /// btn1 to btn5 are the option slots, filled in that order by ShowEvent. btnQuit is shown only
    /// after a result text replaces the options.
    /// </summary>
    public class EventController : BaseUI
    {
        public Text des;
        public Text textName;
        public Text textRarity;
        public Text textLv;
        public Text textReward;
        public Button btn1;
        public Button btn2;
        public Button btn3;
        public Button btn4;
        public Button btn5;
        public Button btnQuit;
        public Text roleText;

        /// <summary>
        /// Built on first use by ReloadBtn from btn1 to btn5, so the n-th option of an event always
        /// lands on the n-th button.
        /// </summary>
        List<Button> btnList;

        /// <summary>
        /// The participating role. When it is null, ExecuteResult skips every reward branch and
        /// prefixes the result text with the no-participant notice.
        /// </summary>
        Role _role;
        /// <summary>
        /// Write-only. ShowEvent assigns the backing field itself after Reload has cleared it.
        /// </summary>
        public EventEntity EventEntity { set { _eventEntity = value; } }
        EventEntity _eventEntity;

        /// <summary>
        /// 角色占位符
        /// </summary>
        const string PlaceholderName = "%name%";

        /// <summary>
        /// 奖励随机库等级
        /// </summary>
        int _rewardLv;

        /// <summary>
        /// Fallback option, run when nobody can take part or a fight is lost. ShowEvent overwrites
        /// it with the event's own DefaultOption.
        /// </summary>
        EventOption _defaultOption;
        public EventOption DefaultOption { set { _defaultOption = value; } }

        int testInt;

        /// <summary>
        /// Opens the member list filtered by 出战 for the player's sect. The callback replaces
        /// whatever role ShowEvent picked, updates the role label and closes the list. The callback
        /// is registered before Show so it is in place when the list appears.
        /// </summary>
        public void ChooseRole()
        {
            GlobalUI.Instance.MemberListJs.ShowByType(MemberListType.出战, GlobalData.Instance.PlayerMenPaiId, (Role myRole) =>
            {
                _role = myRole;
                roleText.text = _role.Name;
                GlobalUI.Instance.MemberListJs.Hide();
            });
            GlobalUI.Instance.MemberListJs.Show();
        }

        public void ShowEvent(EventEntity ee)
        {
            // Reload has to run before the new event is stored, because it nulls _role and
            // _eventEntity and resets the result prefix.
            testInt = 0;
            Reload();

            Show();

            // Assigned before CheckNeedBattle, which reads this field rather than the parameter.
            _eventEntity = ee;
            var battleList = GlobalData.Instance.GetPlayerMenPai().GetSortMemberList(1);

            // Role pick: the first listed member with BattleStatus above 0.5. If no option needs a
            // battle, the first member is taken whatever their status. If nobody qualifies, _role
            // stays null and the label says nobody takes part.
            bool isNeedBattle = CheckNeedBattle();
            foreach (var member in battleList)
            {
                if (member.BattleStatus > 0.5 || !isNeedBattle)
                {
                    _role = member;
                    break;
                }
            }
            if (_role != null)
            {
                roleText.text = _role.Name;
            }
            else
            {
                roleText.text = "无人参与";
            }

            des.text = ee.Des;
            // The name is wrapped in diamond marks and passed through RenderString together with
            // the event rarity.
            textName.text = GlobalData.Instance.RenderString("◈" + ee.Name + "◈", ee.Rarity);
            textRarity.text = "";
            // One star per rarity point; for example, rarity 3 gives three stars, and rarity 0
            // leaves the label empty.
            for (int i = 0; i < ee.Rarity; i++)
            {
                textRarity.text += "★";
            }
            textLv.text = "【" + Role.GetRenderLvText(ee.Lv) + "】";
            textReward.text = ee.GetRewardStr();

            // Options are bound in list order to btnList, so the first option goes on btn1.
            // Buttons past the option count stay hidden from ReloadBtn.
            int index = 0;
            foreach (var option in ee.Options)
            {
                SetBtn(btnList[index], option);
                index++;
            }
            // The event's own default replaces any value set through DefaultOption before this
            // call.
            _defaultOption = ee.DefaultOption;
        }

        /// <summary>
        /// True as soon as any option of the current event has needBattle. A null event counts as
        /// not needing a battle.
        /// </summary>
        bool CheckNeedBattle()
        {
            if (_eventEntity == null)
            {
                return false;
            }
            foreach (var option in _eventEntity.Options)
            {
                if (option.needBattle)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each click calls ExecuteOption with this option and showLog left false, so the result
        /// appears on this screen instead of the main log.
        /// </summary>
        void SetBtn(Button btn, EventOption eo)
        {
            btn.GetComponentInChildren<Text>().text = eo.optionName;
            if (eo.needBattle)
            {
                // The child named Image marks options that can start a fight.
                btn.transform.Find("Image").gameObject.SetActive(true);
            }
            else
            {
                btn.transform.Find("Image").gameObject.SetActive(false);
            }
            // Listeners are cleared first because the same buttons are reused for every event;
            // without this, one click would run options from earlier events too.
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() =>
            {
                ExecuteOption(eo);
            });
            btn.gameObject.SetActive(true);
        }

        /// <summary>
        /// Resets per-event state to a blank screen. The role label falls back to its automatic
        /// text until ShowEvent or ChooseRole sets a name.
        /// </summary>
        void Reload()
        {
            _role = null;
            _eventEntity = null;
            // Starts at 1 for each event; ExecuteOption sets it to the event level once an option
            // goes through.
            _rewardLv = 1;
            _globalText = "";
            roleText.text = "自动";
            ReloadBtn();
        }

        /// <summary>
        /// Creates the button list once, then hides every option button and the quit button.
        /// </summary>
        void ReloadBtn()
        {
            if (btnList == null)
            {
                btnList = new List<Button>() { btn1, btn2, btn3, btn4, btn5 };
            }
            HideBtn();
        }

        /// <summary>
        /// Hides all five option buttons and the quit button; ShowEvent and ShowResult turn on only
        /// the ones they need.
        /// </summary>
        void HideBtn()
        {
            foreach (Button btn in btnList)
            {
                btn.gameObject.SetActive(false);
            }
            btnQuit.gameObject.SetActive(false);
        }

        /// <summary>
        /// Text prefixed to the next result description. It is set when an option's battle roll is
        /// avoided and cleared by Reload.
        /// </summary>
        string _globalText = "";

        /// <summary>
        /// 执行选项
        /// </summary>
        public void ExecuteOption(EventOption eo, bool showLog = false)
        {
            // If no role was picked or chosen, this gives a second chance to the first member with
            // BattleStatus above 0.5. Unlike ShowEvent, it does not relax this for events without
            // battles.
            if (_role == null)
            {
                var battleList = GlobalData.Instance.GetPlayerMenPai().GetSortMemberList(1);
                foreach (var member in battleList)
                {
                    if (member.BattleStatus > 0.5)
                    {
                        _role = member;
                        break;
                    }
                }
            }
            if (_role == null)
            {
                // With nobody available, the default option's results are still drawn and applied
                // with a null role. ExecuteResult then only builds text and ends the event, and a
                // separate log line reports that the event could not be completed.
                ProcessResult(_defaultOption);
                GlobalUI.Instance.ShowMainLog(MainLogType.事件, "无人参与，无法完成事件");
                return;
            }

            // battleRate is compared with a uniform draw in [0, 1). A rate of 0.3 fights about
            // three times in ten, and a rate of 1 or more always fights.
            if (eo.needBattle)
            {
                // 计算概率
                if (UnityEngine.Random.Range(0, 1f) < eo.battleRate)
                {
                    // 生成对手
                    // 事件等级-角色气运+稀有度/2，最低为1
                    int level = _eventEntity.Lv - _role.QiYun + _eventEntity.Rarity / 2;
                    // Example: event Lv 10, role QiYun 3, rarity 3 gives 10 - 3 + 3/2 = 10 - 3 + 1
                    // = 8 (integer division). The value is then clamped to the range 1 to
                    // Role.MaxLv.
                    if (level < 1) level = 1;
                    if (level > Role.MaxLv) level = Role.MaxLv;
                    // Set only inside the Fight callback, and read right after Fight returns. Only
                    // a callback that runs before Fight returns can mark the fight as won; a
                    // WinTimes of zero or more counts as a win.
                    bool isWin = false;
                    // A roleDataId of 0 generates a random enemy at the computed level; any other
                    // value builds the enemy from that template.
                    if (eo.roleDataId == 0)
                    {
                        Role enemy = new Role();
                        enemy.GenerateRandomToRoleIndex(level, 0);
                        GlobalUI.Instance.BattleJs.Fight(_role, enemy, (BattleHistoryLog battleHistoryLog) =>
                        {
                            if (battleHistoryLog.WinTimes >= 0)
                            {
                                isWin = true;
                            }
                        });
                    }
                    else
                    {
                        Role enemy = new Role();
                        enemy.GenerateRandomByTemplate(eo.roleDataId, level);
                        GlobalUI.Instance.BattleJs.Fight(_role, enemy, (BattleHistoryLog battleHistoryLog) =>
                        {
                            if (battleHistoryLog.WinTimes >= 0)
                            {
                                isWin = true;
                            }
                        });
                    }
                    if (!isWin)
                    {
                        // A lost fight runs the default option instead, through the same path, so
                        // its results are drawn and applied in place of this option's.
                        ExecuteOption(_defaultOption);
                        return;
                    }
                }
                else
                {
                    // 战斗概率不达标，跳过战斗
                    _globalText = "幸运的避开了战斗，";
                }
            }
            // Only reached when there was no fight, the fight was avoided, or the fight was won.
            _rewardLv = _eventEntity.Lv;
            ProcessResult(eo, showLog);
        }

        /// <summary>
        /// 执行结果
        /// </summary>
        void ProcessResult(EventOption eo, bool showLog = false)
        {
            // Results whose rarity is above the event rarity are dropped. The weights of the rest
            // are summed, and a uniform draw in [0, total) picks one by walking the cumulative
            // weights.
            float total = 0;
            // 抛弃更高稀有度的结果
            List<EventResult> resultList = new List<EventResult>();
            foreach (var v in eo.results)
            {
                if (v.rarity <= _eventEntity.Rarity)
                {
                    // A weight of 0 is written back to the result as 1, so every kept result has
                    // at least an even small chance. This also changes the result object itself
                    // for later draws.
                    if (v.weight == 0)
                    {
                        v.weight = 1;
                        total += v.weight;
                    }
                    else
                    {
                        total += v.weight;
                    }
                    resultList.Add(v);
                }
            }
            // The draw is taken before the sort, and the sort only reorders the cumulative walk.
            // Example: weights 3, 1 and 0 (made 1) give a total of 5. Sorted, they are 1, 1, 3. A
            // draw of 1.5 passes the running count 1, stops at 2 and picks the second result.
            float curRandom = UnityEngine.Random.Range(0, total);
            int count = 0;
            resultList.Sort((EventResult a, EventResult b) =>
            {
                return a.weight.CompareTo(b.weight);
            });
            // If no result survives the rarity filter, the total is 0, the loop finds nothing, and
            // no result is applied, so the event is not ended here.
            foreach (EventResult v in resultList)
            {
                count += v.weight;
                if (curRandom < count)
                {
                    ExecuteResult(v, showLog);
                    return;
                }
            }
        }

        /// <summary>
        /// 获取结果加成概率
        /// </summary>
        public float GetEventAwardAddition(EventEntity ee, int qiYun)
        {
            // 事件的稀有度的平方除以3
            double addition = Math.Pow(ee.Rarity, 2) / 3;
            // 最低1
            if (addition < 1)
            {
                // The base multiplier is the event rarity squared over 3, floored at 1; rarities 0
                // and 1 give 1/3 or less and become 1.
                addition = 1f;
            }
            // 事件增幅（0.3+（气运+当前稀有度-1）*0.1～1.3+气运*0.1）*
            addition *= UnityEngine.Random.Range(0.3f + (qiYun + ee.Rarity - 1) * 0.1f, 1.3f + qiYun * 0.1f);
            // The base is scaled by a draw between 0.3 + (qiYun + rarity - 1) * 0.1 and 1.3 +
            // qiYun * 0.1. Example: rarity 3 and qiYun 2 give base 3 and a draw in [0.7, 1.5), so
            // the result falls in [2.1, 4.5).
            return (float)addition;
        }

        /// <summary>
        /// 获取事件奖励物品的稀有度
        /// </summary>
        int GetEventAwardRarity(EventEntity ee, int baseLv, int qiYun, float addition = 1)
        {
            // 基础稀有度序号=气运/2
            int rarityIndex = qiYun / 2;
            // 最高稀有度序号=等级影响A+奖励稀有度/2+气运/2
            float maxIndex = baseLv * ((addition - 1) / 5 + 1) + ee.Rarity / 2f + qiYun / 2f;
            // 最高序号最低为基础
            if (maxIndex < rarityIndex)
            {
                // The upper bound never drops below the floor of qiYun / 2, so the draw below
                // always has a valid range.
                maxIndex = rarityIndex;
            }
            // Example: qiYun 3, baseLv 20, addition 1 and event rarity 3 give a floor of 1 and a
            // ceiling of 20 * 1 + 1.5 + 1.5 = 23. The draw lands in [1, 23). An addition of 6
            // would double the level term to 40.
            float rarityValue = UnityEngine.Random.Range(rarityIndex, maxIndex);
            // The draw maps to tiers 1 to 5 at cut-offs 8, 16, 24 and 32. In the example above,
            // values up to 8 give 1, values above 8 give 2, and values above 16 give 3.
            if (rarityValue > 32)
            {
                return 5;
            }
            if (rarityValue > 24)
            {
                return 4;
            }
            if (rarityValue > 16)
            {
                return 3;
            }
            if (rarityValue > 8)
            {
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// 获取随机装备
        /// </summary>
        Equip GetEquip(EventEntity ee, int baseLv, int qiYun, int commonIndex = 0, float addition = 1.0f)
        {
            // Stays 0 unless a type code is given below. In that branch the rolled rarity is
            // passed to Load, and the item rarity is taken from the code instead.
            int loadRarity = 0;
            int equipRarity = GetEventAwardRarity(ee, baseLv, qiYun, addition);
            // 创建生成物品的Id
            int createItemIndex = 0;
            // A commonIndex above 1000 is used directly as the equipment index. A smaller non-zero
            // value is a type code. Its last digit is the rarity list to read, and its value times
            // 100 starts an index block. For example, code 23 picks from indexes 2300 to 2399 in
            // rarity list 3.
            if (commonIndex != 0)
            {
                // 如果指定了Item，则直接使用指定的Index
                if (commonIndex > 1000)
                {
                    createItemIndex = commonIndex;
                }
                else
                {
                    // 指定了类型，则使用指定的稀有度和类型的物品
                    loadRarity = equipRarity;
                    equipRarity = commonIndex % 10;
                    // 符合条件的物品Index文件名
                    int minIndex = commonIndex * 100;
                    int maxIndex = minIndex + 99;
                    // The rarity lists are built only from equipment whose index lies inside the
                    // block, then one entry of the chosen rarity is drawn at random.
                    var filterEquipRarityList = GlobalData.Instance.GetAllPreloadList(GlobalData.Instance.PreloadEquip, v => v.itemRarity, v => v.index >= minIndex && v.index <= maxIndex);
                    int index = UnityEngine.Random.Range(0, filterEquipRarityList[equipRarity].Count);
                    createItemIndex = filterEquipRarityList[equipRarity][index];
                }
            }
            else
            {
                // 符合条件的物品Index文件名
                var equipRarityList = GlobalData.Instance.GetAllPreloadList(GlobalData.Instance.PreloadEquip, v => v.itemRarity, null);
                // With no code, any equipment of the rolled rarity can be drawn.
                createItemIndex = equipRarityList[equipRarity][UnityEngine.Random.Range(0, equipRarityList[equipRarity].Count)];
            }
            // Entry 1101 is the fallback when the drawn index is not in the table; the missing
            // index is logged as an error.
            EquipData eData = GlobalData.Instance.PreloadEquip[1101];
            if (!GlobalData.Instance.PreloadEquip.ContainsKey(createItemIndex))
            {
                Debug.LogError(" 事件装备不存在" + createItemIndex);
            }
            else
            {
                eData = GlobalData.Instance.PreloadEquip[createItemIndex];
            }
            Equip equip = new Equip();
            equip.Load(eData, loadRarity);
            return equip;
        }

        /// <summary>
        /// 获取随机宠物
        /// </summary>
        Pet GetPet(EventEntity ee, int baseLv, int qiYun, int commonIndex = 0, float addition = 1.0f)
        {
            // The rarity is always rolled, but it is capped at 4 only when no index is given. A
            // fixed commonIndex keeps the uncapped roll.
            int petRarity = GetEventAwardRarity(ee, baseLv, qiYun, addition);
            int createItemIndex = 0;
            if (commonIndex != 0)
            {
                createItemIndex = commonIndex;
            }
            else
            {
                if (petRarity > 4)
                {
                    petRarity = 4;
                }
                // Random pets come only from this fixed list of template indexes, drawn with equal
                // chance.
                List<int> petIndexList = new List<int>() { 1001, 1002, 1003, 1004, 1023, 1025, 1035, 1040, 1044, 1069 };
                createItemIndex = petIndexList[UnityEngine.Random.Range(0, petIndexList.Count)];
            }
            Pet pet = new Pet();
            pet.Load(createItemIndex, petRarity);
            return pet;
        }

        /// <summary>
        /// 获取随机丹药
        /// </summary>
        ConsumableItem GetDan(EventEntity ee, int baseLv, int qiYun, int commonIndex = 0, float addition = 1.0f)
        {
            // 创建生成物品的Id
            int createItemIndex = 0;
            // A non-zero commonIndex is used as is, and no rarity is rolled for it.
            if (commonIndex != 0)
            {
                // 根据commonIndex添加
                createItemIndex = commonIndex;
            }
            else
            {
                var danRarity = GetEventAwardRarity(ee, baseLv, qiYun, addition);
                // Before drawing, every index above 2000 is removed from each rarity list. The
                // inner loop walks a copy, so removing from the list it reads is allowed.
                var consumRarityList = GlobalData.Instance.GetAllPreloadList(GlobalData.Instance.PreloadConsumableItem, v => v.itemRarity, null);
                // 过滤丹药
                foreach (var item in consumRarityList)
                {
                    foreach (var index in new List<int>(item))
                    {
                        if (index > 2000)
                        {
                            item.Remove(index);
                        }
                    }
                }
                createItemIndex = consumRarityList[danRarity][UnityEngine.Random.Range(0, consumRarityList[danRarity].Count)];
            }
            // Entry 1101 is the fallback when the index is missing from the consumable table; the
            // miss is logged as an error.
            ConsumableItemData cData = GlobalData.Instance.PreloadConsumableItem[1101];
            if (!GlobalData.Instance.PreloadConsumableItem.ContainsKey(createItemIndex))
            {
                Debug.LogError(" 事件丹药不存在" + createItemIndex);
            }
            else
            {
                cData = GlobalData.Instance.PreloadConsumableItem[createItemIndex];
            }

            ConsumableItem con = new ConsumableItem();
            con.Load(cData);
            return con;
        }

        /// <summary>
        /// 获取随机秘籍
        /// </summary>
        ConsumableItem GetSkill(EventEntity ee, int baseLv, int qiYun, int commonIndex = 0, float addition = 1.0f)
        {
            // 创建生成物品的Id
            int createItemIndex = 0;
            // A non-zero commonIndex is turned into a skill book as is. Otherwise a random skill
            // index is drawn.
            if (commonIndex != 0)
            {
                // 根据commonIndex添加
                createItemIndex = commonIndex;
            }
            else
            {
                createItemIndex = GetRandomSkillIndex(ee, baseLv, qiYun, addition);

            }

            ConsumableItem con = new ConsumableItem();
            con.GenerateBook(createItemIndex);
            return con;
        }

        /// <summary>
        /// Rolls with baseLv raised by 4, which lifts the ceiling of the rarity range. The result
        /// is raised to at least 2, and any skill of that rarity is then drawn at random.
        /// </summary>
        int GetRandomSkillIndex(EventEntity ee, int baseLv, int qiYun, float addition = 1.0f)
        {
            int skillRarity = GetEventAwardRarity(ee, baseLv + 4, qiYun, addition);
            if (skillRarity < 2)
            {
                skillRarity = 2;
            }
            var skillRarityList = GlobalData.Instance.GetAllPreloadList(GlobalData.Instance.PreloadSkill, v => v.itemRarity, null);
            return skillRarityList[skillRarity][UnityEngine.Random.Range(0, skillRarityList[skillRarity].Count)];
        }

        /// <summary>
        /// A commonIndex of 0 draws any skill, and 1000 or more is returned as the skill index
        /// itself. Values from 1 to 999 select a block by rolled rarity: for example, rarity 3 with
        /// code 2 limits the draw to indexes 3200 to 3299.
        /// </summary>
        int GetSkillByCommonIndex(EventEntity ee, int baseLv, int qiYun, float addition = 1f, int commonIndex = 0)
        {
            if (commonIndex == 0)
            {
                return GetRandomSkillIndex(ee, baseLv, qiYun, addition);
            }
            if (commonIndex < 1000)
            {
                int skillRarity = GetEventAwardRarity(ee, baseLv + 4, qiYun, addition);
                if (skillRarity < 2)
                {
                    skillRarity = 2;
                }
                int minIndex = skillRarity * 1000 + commonIndex * 100;
                int maxIndex = minIndex + 99;
                var skillRarityList = GlobalData.Instance.GetAllPreloadList(GlobalData.Instance.PreloadSkill, v => v.itemRarity, v => v.index >= minIndex && v.index <= maxIndex);
                return skillRarityList[skillRarity][UnityEngine.Random.Range(0, skillRarityList[skillRarity].Count)];
            }
            return commonIndex;
        }

        /// <summary>
        /// Uses baseLv raised by 8 and clamps the rolled tier to 2 to 5. Only features whose index
        /// is below 6000 are drawn from.
        /// </summary>
        int GetRandomFeatureIndex(EventEntity ee, int baseLv, int qiYun, float addition = 1f)
        {
            int featureRarity = GetEventAwardRarity(ee, baseLv + 8, qiYun, addition);
            if (featureRarity < 2)
            {
                featureRarity = 2;
            }
            if (featureRarity > 5)
            {
                featureRarity = 5;
            }
            
            var featureRarityList = GlobalData.Instance.GetAllPreloadList(GlobalData.Instance.PreloadFeature, v => v.ItemRarity, v => v.index < 6000);
            return featureRarityList[featureRarity][UnityEngine.Random.Range(0, featureRarityList[featureRarity].Count)];
        }

        /// <summary>
        /// 获取随机兽血
        /// </summary>
        ConsumableItem GetShouXue(EventEntity ee, int baseLv, int qiYun, int commonIndex = 0, float addition = 1.0f)
        {
            // 创建生成物品的Id
            int createItemIndex = 0;
            // The feature index, either given or drawn, is what GenerateShouXue turns into the
            // item.
            if (commonIndex != 0)
            {
                // 根据commonIndex添加
                createItemIndex = commonIndex;
            }
            else
            {
                createItemIndex = GetRandomFeatureIndex(ee, baseLv, qiYun, addition);
            }

            ConsumableItem con = new ConsumableItem();
            con.GenerateShouXue(createItemIndex);
            return con;
        }

        (string, int) ProcessEventAward(int baseAward, EventEntity ee, int qiYun, int objValue, string roleName, string awardName)
        {
            // Always scales by the stored _eventEntity, not the ee argument. Example: Lv 5 with
            // levelAdd 1 gives a baseAward of 300. With an addition of 2, 600 is added, so a stock
            // of 100 becomes 700. Negative awards lower the stock, which is floored at 0. The text
            // reports the full amount even when the floor applies.
            float add = baseAward * GetEventAwardAddition(_eventEntity, qiYun);
            objValue += (int)add;
            if (objValue < 0)
            {
                objValue = 0;
            }
            string des = "";
            if (add >= 0)
            {
                des = "获得了" + ((int)add) + awardName;
            }
            else
            {
                des = "损失了" + ((int)(-add)) + awardName;
            }
            return (des, objValue);
        }

        /// <summary>
        /// 执行结果
        /// </summary>
        public void ExecuteResult(EventResult er, bool showLog = false)
        {
            // Applies the result only when a role is present. Without a role, only the result's
            // extDes and the no-participant prefix reach the text.
            string des = "";
            string roleName = _role == null ? "" : "【" + _role.Name + "】";
            if (_role != null)
            {
                // A non-zero er.addition scales the award level; otherwise the event level is used
                // unchanged.
                float levelAdd = 1;
                if (Math.Abs(er.addition) > float.Epsilon)
                {
                    levelAdd = er.addition;
                }
                int awardLv = (int)(_eventEntity.Lv * levelAdd);
                // Truncation can turn a small negative level to 0. It is forced to -1 so a penalty
                // still costs something; for example, Lv 1 with addition -0.5 gives -1 and a
                // baseAward of -60.
                if (awardLv == 0 && levelAdd < 0)
                {
                    awardLv = -1;
                }
                int qiYun = _role?.QiYun ?? 0;
                int baseAward = awardLv * 60;
                switch (er.type)
                {
                    // These result types apply nothing and leave the description empty.
                    case EventResultTypes.袭击:
                        break;
                    case EventResultTypes.门派友好:
                        break;
                    case EventResultTypes.门派臣服:
                        break;
                    // The assignment writes back through the sect's property, so the clamped new
                    // stock replaces the old one directly.
                    case EventResultTypes.灵石:
                        (des, GlobalData.Instance.GetPlayerMenPai().LingShi) = ProcessEventAward(baseAward, _eventEntity, qiYun, GlobalData.Instance.GetPlayerMenPai().LingShi, roleName, "灵石");
                        break;
                    case EventResultTypes.兽丹:
                        (des, GlobalData.Instance.GetPlayerMenPai().ShouDan) = ProcessEventAward(baseAward, _eventEntity, qiYun, GlobalData.Instance.GetPlayerMenPai().ShouDan, roleName, "兽丹");
                        break;
                    case EventResultTypes.药草:
                        (des, GlobalData.Instance.GetPlayerMenPai().YaoCao) = ProcessEventAward(baseAward, _eventEntity, qiYun, GlobalData.Instance.GetPlayerMenPai().YaoCao, roleName, "药草");
                        break;
                    case EventResultTypes.人物:
                        // Builds a new member from the template in commonIndex and adds them to
                        // the recruit list, not to the sect itself.
                        Role member = new Role();
                        member.GenerateRandomByTemplate(er.commonIndex);
                        GlobalData.Instance.AddNewList(member);
                        des = "【" + member.Name + "】十分仰慕我派，在山门下请求加入。";
                        break;
                    case EventResultTypes.兽血:
                        ConsumableItem itemShouXue = GetShouXue(_eventEntity, _eventEntity.Lv, qiYun, er.commonIndex, levelAdd);
                        GlobalUI.Instance.StoreHouseJs.AddItem(itemShouXue);
                        des = "获得了【" + itemShouXue.GetRenderName() + "】";
                        break;
                    case EventResultTypes.秘籍:
                        ConsumableItem itemSkill = GetSkill(_eventEntity, _eventEntity.Lv, qiYun, er.commonIndex, levelAdd);
                        GlobalUI.Instance.StoreHouseJs.AddItem(itemSkill);
                        des = "获得了【" + itemSkill.GetRenderName() + "】";
                        break;
                    case EventResultTypes.丹药:
                        ConsumableItem itemDan = GetDan(_eventEntity, _eventEntity.Lv, qiYun, er.commonIndex, levelAdd);
                        GlobalUI.Instance.StoreHouseJs.AddItem(itemDan);
                        des = "获得了【" + itemDan.GetRenderName() + "】";
                        break;
                    case EventResultTypes.领悟技能:
                        // The skill data is read before the duplicate check, so a skill already
                        // known still yields a message that names it.
                        int skillIndex = GetSkillByCommonIndex(_eventEntity, _eventEntity.Lv, qiYun, levelAdd, er.commonIndex);
                        var data = GlobalData.Instance.PreloadSkill[skillIndex];
                        des = "【" + _role.Name + "】领悟了新法术" + GlobalData.Instance.RenderString(data.skillName, data.itemRarity);
                        // 检查是否重复
                        if (_role.CheckRepeat(skillIndex))
                        {
                            des = "【" + _role.Name + "】已掌握法术" + GlobalData.Instance.RenderString(data.skillName, data.itemRarity) + "，无法再次领悟";
                            break;
                        }
                        // 检查是方有法术位
                        if (_role.CheckSkillCount())
                        {
                            // 自动安置
                            _role.LearnSkillById(skillIndex);
                        }
                        else
                        {
                            // 玩家选择技能
                            GlobalUI.Instance.TipJs.ShowChooseSkillAlert(_role, skillIndex, (int x) =>
                            {
                                _role.SkillIds[x] = skillIndex;
                                GlobalUI.Instance.TipJs.Hide();
                            });
                        }
                        break;
                    case EventResultTypes.属性:
                        // Example: rarity 3, qiYun 2 and levelAdd 1 give an upper bound of 1.2 +
                        // 0.6 + 0.5 + 0.2 = 2.5. After truncation, the gain is 1 or 2.
                        int v = (int)(UnityEngine.Random.Range(1f, 1.2f + _eventEntity.Rarity / 5f + qiYun / 4f + levelAdd / 5));
                        // The integer draw excludes 5, so a random type is 1 to 4. A commonIndex
                        // outside 1 to 4 changes nothing and leaves the text empty.
                        int type = UnityEngine.Random.Range(1, 5);
                        // 如果指定id
                        if (er.commonIndex != 0)
                        {
                            type = er.commonIndex;
                        }
                        switch (type)
                        {
                            case 1:
                                // The first argument is the attribute's acquired part, and the
                                // second is its base part; only the acquired part is replaced.
                                _role.QiLi2 = CheckZiZhiOperate(_role.QiLi2, _role.QiLi, _role.GetTotalZiZhi(), v);
                                des = "【" + _role.Name + "】后天气力" + "提升" + v;
                                break;
                            case 2:
                                _role.TiZhi2 = CheckZiZhiOperate(_role.TiZhi2, _role.TiZhi, _role.GetTotalZiZhi(), v);
                                des = "【" + _role.Name + "】后天体质" + "提升" + v;
                                break;
                            case 3:
                                _role.WuXing2 = CheckZiZhiOperate(_role.WuXing2, _role.WuXing, _role.GetTotalZiZhi(), v);
                                des = "【" + _role.Name + "】后天悟性" + "提升" + v;
                                break;
                            case 4:
                                _role.LingQiao2 = CheckZiZhiOperate(_role.LingQiao2, _role.LingQiao, _role.GetTotalZiZhi(), v);
                                des = "【" + _role.Name + "】后天灵巧" + "提升" + v;
                                break;
                        }
                        break;
                    case EventResultTypes.装备:
                        Equip itemEquip = GetEquip(_eventEntity, _eventEntity.Lv, qiYun, er.commonIndex, levelAdd);
                        GlobalUI.Instance.StoreHouseJs.AddItem(itemEquip);
                        des = "获得了【" + itemEquip.GetRenderName() + "】";
                        break;
                    case EventResultTypes.灵气:
                        // Uses 50 per level instead of the 60 used for sect resources.
                        baseAward = awardLv * 50;
                        if (_role == null)
                        {
                            break;
                        }
                        (des, _role.Lingqi) = ProcessEventAward(baseAward, _eventEntity, qiYun, _role.Lingqi, roleName, "灵气");
                        break;
                    case EventResultTypes.宠物:
                        Pet newPet = GetPet(_eventEntity, _eventEntity.Lv, qiYun, er.commonIndex, levelAdd);
                        GlobalUI.Instance.StoreHouseJs.AddItem(newPet);
                        des = "获得了【" + newPet.GetRenderName() + "】";
                        break;
                    // A given feature index is used as is; otherwise one is drawn from tiers 2 to
                    // 5.
                    case EventResultTypes.获得特性:
                        if (_role == null)
                        {
                            break;
                        }
                        {
                            int featureIndex;
                            if (er.commonIndex != 0)
                            {
                                featureIndex = er.commonIndex;
                            }
                            else
                            {
                                featureIndex = GetRandomFeatureIndex(_eventEntity, _eventEntity.Lv, qiYun, levelAdd);
                            }
                            var dataFeature = GlobalData.Instance.PreloadFeature[featureIndex];
                            if (_role.FeatureIds.Contains(featureIndex))
                            {
                                des = "【" + _role.Name + "】已拥有特性" + GlobalData.Instance.RenderString(dataFeature.featureName, dataFeature.ItemRarity) + "，无法再次获得";
                                break;
                            }
                            else
                            {
                                // When the feature list is full, the player picks which feature to
                                // replace. The success text is set right away, before that choice
                                // is made.
                                if (_role.FeatureIds.Count < Role.MaxFeatureCount)
                                {
                                    _role.FeatureIds.Add(featureIndex);
                                    des = "【" + _role.Name + "】获得了新特性" + GlobalData.Instance.RenderString(dataFeature.featureName, dataFeature.ItemRarity);
                                    break;
                                }
                                GlobalUI.Instance.TipJs.ShowChooseAlert(_role, featureIndex, (int x) =>
                                {
                                    _role.FeatureIds[x] = featureIndex;
                                    GlobalUI.Instance.TipJs.Hide();
                                });
                                des = "【" + _role.Name + "】获得了新特性" + GlobalData.Instance.RenderString(dataFeature.featureName, dataFeature.ItemRarity);
                            }
                        }
                        break;
                    case EventResultTypes.次级事件:
                        if (er.commonIndex != 0)
                        {
                            // EndEvent has to run before ShowEvent, because ShowEvent's Reload
                            // clears _eventEntity and EndEvent needs it to remove the finished
                            // event. The early return skips the result text, so only the follow-up
                            // event is shown.
                            EventEntity ee = new EventEntity().NewEvent(GlobalData.Instance.PreloadEvent[er.commonIndex], _eventEntity.Rarity);
                            EndEvent();
                            ShowEvent(ee);
                            return;
                        }
                        else
                        {
                            des = "无事发生";
                        }
                        break;
                    case EventResultTypes.气运:
                        if (er.addition > 0)
                        {
                            des = "气运增加了" + er.addition;
                        }
                        else
                        {
                            des = "气运下降了" + (-er.addition);
                        }
                        // The QiYun change is truncated to an integer, so an addition of 1.5
                        // reports 1.5 but adds 1.
                        _role.QiYun += (int)er.addition;
                        break;
                    case EventResultTypes.血脉:
                        var fData = GlobalData.Instance.PreloadFeature[er.commonIndex];
                        string featureDes = "血脉【" + GlobalData.Instance.RenderString(fData.featureName, fData.ItemRarity) + "】力量正在觉醒，是否接受？";
                        // The placeholder is swapped for the role's bracketed name near the end of
                        // this method. The bloodline is set only if the player accepts the alert.
                        des = PlaceholderName + "血脉力量觉醒";
                        GlobalUI.Instance.TipJs.ShowAlert(featureDes, () =>
                        {
                            _role.XueMaiId = er.commonIndex;
                        }, true);
                        break;
                    case EventResultTypes.寿命:
                        if (er.commonIndex > 0)
                        {
                            des = "寿命增加了" + er.commonIndex;
                        }
                        else
                        {
                            des = "寿命下降了" + (-er.commonIndex);
                        }
                        // For this type, commonIndex holds a signed number of years, not an index.
                        _role.MaxAge += er.commonIndex;
                        break;
                    case EventResultTypes.仙石:
                        int addValue = 0;
                        if (er.commonIndex != 0)
                        {
                            addValue = er.commonIndex;
                        }
                        else
                        {
                            // Without a fixed amount, this uses the same roll as the attribute
                            // gain.
                            addValue = (int)(UnityEngine.Random.Range(1f, 1.2f + _eventEntity.Rarity / 5f + qiYun / 4f + levelAdd / 5));
                        }
                        GlobalData.Instance.AddXianShi(addValue);
                        des = "获得了" + addValue + "<color=#00FFFF>仙石</color>";
                        break;
                    default:
                        // Unknown types give the nothing-happened text only when the result has no
                        // extDes of its own.
                        if (er.extDes == "")
                        {
                            des = "无事发生";
                        }
                        break;
                }
            }
            // The order is: the avoided-battle prefix, then the result's own text, then the
            // applied effect.
            des = _globalText + er.extDes + des;
            if (_role == null)
            {
                des = "无人参与，" + des;
            }

            des = des.Replace(PlaceholderName, roleName);
            // With showLog set and non-empty text, the result goes to the main log and the screen
            // keeps its options. Otherwise it replaces the description and only the quit button
            // remains.
            if (showLog && des != "")
            {
                GlobalUI.Instance.ShowMainLog(MainLogType.事件, des);
            }
            else
            {
                ShowResult(des);
            }
            // Runs for every result except the follow-up event case, which ended the event
            // earlier.
            EndEvent();
        }

        /// <summary>
        /// Returns the new acquired value. It first caps acquired plus base at MaxSingleAttrValue,
        /// then caps the total gain against MaxTotalAttrValue. Example with a single cap of 50: v1
        /// 10, v2 35 and value 8 give 18 + 35 = 53, so v1 becomes 15 and the gain is 5; the total
        /// check then tests total + 5.
        /// </summary>
        int CheckZiZhiOperate(int v1, int v2, int total, int value)
        {
            int old = v1;
            v1 += value;
            if (v1 + v2 > Role.MaxSingleAttrValue)
            {
                v1 = Role.MaxSingleAttrValue - v2;
                GlobalUI.Instance.MainJs.ShowToast("该资质已达上限");
            }
            int growUp = v1 - old;
            if (total + growUp > Role.MaxTotalAttrValue)
            {
                v1 -= total + growUp - Role.MaxTotalAttrValue;
                GlobalUI.Instance.MainJs.ShowToast("总资质已达上限");
            }
            return v1;
        }

        /// <summary>
        /// Indexes from 110101 up to but not including 200000 go to the daily list, which also
        /// raises the daily completed count. All others leave the current event list. In both cases
        /// the matching list view is reloaded.
        /// </summary>
        private void EndEvent()
        {
            if (_eventEntity.Index >= 110101 && _eventEntity.Index < 200000)
            {
                // 移除当前每日事件
                GlobalData.Instance.CommonSave.DailyEvents.Remove(_eventEntity);
                GlobalData.Instance.CommonSave.CurDailyEventsCount++;

                GlobalUI.Instance.DailyJs.Reload();
            }
            else
            {

                // 移除当前事件
                GlobalData.Instance.CurrentEvents.Remove(_eventEntity);

                GlobalUI.Instance.EventScrollerJs.Reload();
            }
        }

        /// <summary>
        /// Reuses the description label for the outcome and hides every option, so nothing can be
        /// clicked again except quit.
        /// </summary>
        void ShowResult(string text)
        {
            des.text = text;
            ReloadBtn();
            btnQuit.gameObject.SetActive(true);
        }
    }
}
