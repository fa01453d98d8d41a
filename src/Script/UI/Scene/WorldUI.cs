/*
 * Drives a screen with two panels chosen by WorldUIType. One panel shows a world boss held in
 * CommonSave.BossData, the other a wave-based opponent 门派 stored under MenPai.MozuMenpaiID.
 * ShowByType picks and fills a panel, and FixedUpdate then refreshes the visible one each time the
 * accumulated time passes GlobalData.Instance.MonthTime. A boss challenge opens a member picker
 * and then a battle; a win adds drops to the item list, raises that boss's level and marks it
 * defeated. GenerateMoZu advances CurMoZuLevel and fills the opponent 门派 with members for that
 * level. TuXiMoZu either offers the next wave when that 门派 is empty or sends a chosen 门派 against
 * it.
 */
using Script.Common;
using Script.Global;
using Script.Model;
using Script.UI.Scene.Logic;
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI.Scene
{
    public class WorldUI : BaseUI
    {
        /// <summary>
        /// Starting at MonthTime means the first FixedUpdate already passes the threshold and
        /// refreshes the panel at once. As a field initializer, this reads GlobalData.Instance when
        /// the component is created.
        /// </summary>
        private float _time = GlobalData.Instance.MonthTime;

        public Text textHpPer;
        public Text textName;
        public Text textLv;
        public Text textLeftTime;

        /// <summary>
        /// Holds 妖界, the enum's first member, until ShowByType sets it; FixedUpdate branches on it.
        /// </summary>
        private WorldUIType _curUIType;

        public Text textMoJieLvTitle;
        public Text textMoZuZhanLi;
        public Text textProgress;
        public Text textLimit;

        public Image imgBoss;

        public GameObject pannelYaoJie;
        public GameObject pannelMoJie;

        /// <summary>
        /// Member order fixes the int mapping used by ShowByType: 0 is 妖界 and 1 is 魔界.
        /// </summary>
        private enum WorldUIType
        {
            妖界,
            魔界
        }

        /// <summary>
        /// Activates only the matching panel, then fills it. A value with no matching member hits
        /// neither case, so the panels keep their current state, but Show still runs.
        /// </summary>
        public void ShowByType(int type = 0)
        {
            _curUIType = (WorldUIType) type;
            switch (_curUIType)
            {
                case WorldUIType.妖界:
                    pannelYaoJie.SetActive(true);
                    pannelMoJie.SetActive(false);
                    ShowYaoJie();
                    break;
                case WorldUIType.魔界:
                    pannelYaoJie.SetActive(false);
                    pannelMoJie.SetActive(true);
                    ShowMoJie();
                    break;
            }

            Show();
        }

        private void FixedUpdate()
        {
            // Accumulates frame time, which inside FixedUpdate is the fixed step. Once the total
            // exceeds MonthTime, the timer resets to zero and the panel is refreshed.
            _time += Time.deltaTime;
            if (_time > GlobalData.Instance.MonthTime)
            {
                _time = 0;
                switch (_curUIType)
                {
                    // The 妖界 branch uses UpdateYaoJie, which rewrites only the HP percentage and
                    // remaining time, while the 魔界 branch redraws every label.
                    case WorldUIType.妖界:
                        UpdateYaoJie();
                        break;
                    case WorldUIType.魔界:
                        ShowMoJie();
                        break;
                }
            }
        }

        private void UpdateYaoJie()
        {
            WorldBossData data = GlobalData.Instance.CommonSave.BossData;
            Role boss = data.curBoss;
            // BattleStatus is scaled to a percent and truncated, so 0.756 shows as 75%.
            textHpPer.text = ((int) (boss.BattleStatus * 100)) + "%";
            textLeftTime.text = "剩余时间：" + CommonFuc.GetTime(data.leftTime);
        }

        /// <summary>
        /// When the boss is defeated, the image is hidden and the level text cleared; otherwise the
        /// name, sprite and level come from curBoss. HP and remaining time are written in both
        /// cases, so curBoss must be non-null even after a defeat.
        /// </summary>
        public void ShowYaoJie()
        {
            WorldBossData data = GlobalData.Instance.CommonSave.BossData;
            Role boss = data.curBoss;
            if (data.defeated)
            {
                imgBoss.gameObject.SetActive(false);
                textName.text = "神兽已离开";
                textLv.text = "";
            }
            else
            {
                textName.text = boss.Name;
                imgBoss.gameObject.SetActive(true);
                imgBoss.sprite = boss.LoadImg();
                textLv.text = boss.GetRenderRoleLvText();
            }

            textHpPer.text = ((int) (boss.BattleStatus * 100)) + "%";
            textLeftTime.text = "剩余时间：" + CommonFuc.GetTime(data.leftTime);
        }

        private void ShowMoJie()
        {
            // Fills four labels: the wave name from GetLevelName, the ZhanLi of the 门派 at
            // MozuMenpaiID, CurMoZuProgress wrapped in bar glyphs, and LvLimit rendered through
            // Role.GetRenderLvText.
            textMoJieLvTitle.text = GetLevelName();
            textMoZuZhanLi.text = "战力：" + GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].ZhanLi;
            textProgress.text = "▌" + GlobalData.Instance.CommonSave.CurMoZuProgress + "%▐";
            textLimit.text = "魔气肆虐，最高可修炼至：" + Role.GetRenderLvText(GlobalData.Instance.CommonSave.LvLimit);
        }

        /// <summary>
        /// Does nothing once the boss is defeated. The boss and worldBossData references are
        /// captured by the nested callbacks, so the battle result applies to the boss that was
        /// current when the picker opened.
        /// </summary>
        public void ChallengeShenShou()
        {
            string tipMsg = "";
            if (GlobalData.Instance.CommonSave.BossData.defeated)
            {
                return;
            }

            WorldBossData worldBossData = GlobalData.Instance.CommonSave.BossData;
            Role boss = worldBossData.curBoss;
            // Opens the member picker in 出战 mode on the player's 门派; the callback receives the
            // chosen role.
            GlobalUI.Instance.MemberListJs.ShowByType(MemberListType.出战,
                GlobalData.Instance.PlayerMenPaiId,
                (role) =>
                {
                    // A role whose BattleStatus is below 0.6 is turned away with an alert and no
                    // battle happens. The picker stays open in that case, because Hide is reached
                    // only from the battle callback.
                    if (role.BattleStatus < 0.6f)
                    {
                        string tip = "【" + role.Name + "】状态低于60%，不愿出战";
                        GlobalUI.Instance.TipJs.ShowAlert(tip);
                    }
                    else
                    {
                        GlobalUI.Instance.BattleJs.Fight(role, boss,
                            (battleHistoryLog) =>
                            {
                                // On this branch the drop table comes from PreloadRole at
                                // curBossId, scaled by the boss's Lv. Each drop goes into the item
                                // list through StoreHouseJs.AddItem, and its name and amount are
                                // appended to the message.
                                if (battleHistoryLog.WinTimes >= 0)
                                {
                                    tipMsg = "【" + role.Name + "】战胜了神兽,神兽离开了";
                                    int curId = worldBossData.curBossId;
                                    foreach (var drop in GlobalData.Instance.PreloadRole[curId].GetDrops(boss.Lv))
                                    {
                                        GlobalUI.Instance.StoreHouseJs.AddItem(drop.item, drop.amount);
                                        tipMsg += ",获得了【" + drop.item.itemName + "】x " + drop.amount;
                                    }

                                    GlobalUI.Instance.TipJs.ShowAlert(tipMsg);
                                    GlobalUI.Instance.ShowMainLog(MainLogType.消息, tipMsg);

                                    // The level stored for this boss id rises by 4 per defeat and
                                    // is clamped to Role.MaxLv. A level of 10 becomes 14, and one
                                    // within 4 of MaxLv stops at MaxLv.
                                    worldBossData.levels[curId] += 4;
                                    if (worldBossData.levels[curId] > Role.MaxLv)
                                    {
                                        worldBossData.levels[curId] = Role.MaxLv;
                                    }

                                    // Setting defeated before ShowYaoJie makes the panel show the
                                    // defeated state. It also makes the early returns in both
                                    // challenge methods block further attempts.
                                    worldBossData.defeated = true;
                                    ShowYaoJie();
                                }

                                // Runs after every battle result, win or not, and closes the
                                // picker.
                                GlobalUI.Instance.MemberListJs.Hide();
                            }
                        );
                    }
                }
            );
        }

        /// <summary>
        /// Uses the same defeated guard as ChallengeShenShou, but picks a 门派 and calls that 门派's
        /// own SendChallengeShenShou instead of fighting here.
        /// </summary>
        public void SendChallengeShenShou()
        {
            if (GlobalData.Instance.CommonSave.BossData.defeated)
            {
                return;
            }

            GlobalUI.Instance.MenPaiListJs.ShowListByType(MenPaiListType.出战, (mp) =>
            {
                mp.SendChallengeShenShou();
                GlobalUI.Instance.MenPaiListJs.Hide();
            });
        }

        public void ShowBossInfo()
        {
            // Opens the role detail view on curBoss, whether or not it is defeated.
            GlobalUI.Instance.RoleDetailJs.ShowRoleDetail(GlobalData.Instance.CommonSave.BossData.curBoss);
        }

        /// <summary>
        /// Raises CurMoZuLevel by one, then adds members to the 门派 at MozuMenpaiID through
        /// AddRandomNum, using a fixed set of argument triples for each level. Levels 3 to 8 also
        /// call MainSceneLogic.Strengthen on that 门派, with a value growing from 3 to 18. Levels 9
        /// to 16 make identical calls. Above 16 no members are added, though the counter still
        /// rises and the toast still appears.
        /// </summary>
        public void GenerateMoZu()
        {
            GlobalData.Instance.CommonSave.CurMoZuLevel++;
            switch (GlobalData.Instance.CommonSave.CurMoZuLevel)
            {
                case 1:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(8, 25, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(9, 5, 10101);
                    break;
                case 2:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(8, 20, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(10, 7, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 3, 10102);
                    break;
                case 3:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(10, 15, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(10, 5, 10104);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 8, 10102);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(13, 2, 10103);
                    MainSceneLogic.Instance.Strengthen(MenPai.MozuMenpaiID, 3);
                    break;
                case 4:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(11, 12, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 8, 10104);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(13, 7, 10102);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 1, 10106);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 1, 10109);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 1, 10111);
                    MainSceneLogic.Instance.Strengthen(MenPai.MozuMenpaiID, 7);
                    break;
                case 5:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 10, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 10, 10104);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(13, 5, 10107);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(13, 5, 10102);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(13, 5, 10103);
                    MainSceneLogic.Instance.Strengthen(MenPai.MozuMenpaiID, 10);
                    break;
                case 6:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 5, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 5, 10104);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(13, 10, 10107);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(13, 10, 10102);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(15, 5, 10103);
                    MainSceneLogic.Instance.Strengthen(MenPai.MozuMenpaiID, 12);
                    break;
                case 7:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 10, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 5, 10105);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(15, 5, 10107);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(15, 5, 10108);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(16, 5, 10102);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(17, 5, 10103);
                    MainSceneLogic.Instance.Strengthen(MenPai.MozuMenpaiID, 14);
                    break;
                case 8:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(15, 10, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(15, 5, 10105);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(16, 5, 10107);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(16, 5, 10108);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(17, 7, 10103);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(18, 1, 10112);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(18, 1, 10113);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(18, 1, 10114);
                    MainSceneLogic.Instance.Strengthen(MenPai.MozuMenpaiID, 18);
                    break;
                case 9:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(11, 15, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 10, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 5, 10102);
                    break;
                case 10:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(11, 15, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 10, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 5, 10102);
                    break;
                case 11:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(11, 15, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 10, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 5, 10102);
                    break;
                case 12:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(11, 15, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 10, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 5, 10102);
                    break;
                case 13:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(11, 15, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 10, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 5, 10102);
                    break;
                case 14:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(11, 15, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 10, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 5, 10102);
                    break;
                case 15:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(11, 15, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 10, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 5, 10102);
                    break;
                case 16:
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(11, 15, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(12, 10, 10101);
                    GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].AddRandomNum(14, 5, 10102);
                    break;
            }
            
            // The toast is built after the increment, so it names the new wave.
            GlobalUI.Instance.MainJs.ShowToast(GetLevelName()+"出现！");
        }

        /// <summary>
        /// Groups levels into blocks with their own prefixes. Below 5 the raw level is shown, so
        /// level 0 shows as 0. From 5 on, (level-1)%4+1 restarts the count in each block of four:
        /// level 6 gives 2, level 12 gives 4, and level 13 gives 1. Every level from 13 up uses the
        /// last prefix, so level 17 shows 1 again.
        /// </summary>
        public string GetLevelName()
        {
            string name = "";
            if (GlobalData.Instance.CommonSave.CurMoZuLevel < 5)
            {
                name = "◥ 魔界先锋" + GlobalData.Instance.CommonSave.CurMoZuLevel + " ◤";
            }
            else if (GlobalData.Instance.CommonSave.CurMoZuLevel < 9)
            {
                name = "◥ 魔界精英" + ((GlobalData.Instance.CommonSave.CurMoZuLevel - 1) % 4 + 1) + " ◤";
            }
            else if (GlobalData.Instance.CommonSave.CurMoZuLevel < 13)
            {
                name = "◥ 魔界主力" + ((GlobalData.Instance.CommonSave.CurMoZuLevel - 1) % 4 + 1) + " ◤";
            }
            else
            {
                name = "◥ 魔界皇族" + ((GlobalData.Instance.CommonSave.CurMoZuLevel - 1) % 4 + 1) + " ◤";
            }
            return name;
        }

        public void TuXiMoZu()
        {
            // Blocked with an alert while MainEventFlag is 0.
            if (GlobalData.Instance.CommonSave.MainEventFlag == 0)
            {
                GlobalUI.Instance.TipJs.ShowAlert("尚未开启，无法突袭");
                return;
            }

            // An empty 门派 at MozuMenpaiID means the next wave can start, so a confirmation offers
            // GenerateMoZu. Otherwise the player picks a 门派 to send against the current wave.
            if (GlobalData.Instance.MenPaiDic[MenPai.MozuMenpaiID].MemberList.Count == 0)
            {
                GlobalUI.Instance.TipJs.ShowAlert("是否开启挑战？击退魔族。", GenerateMoZu);
                return;
            }
            GlobalUI.Instance.MenPaiListJs.ShowListByType(MenPaiListType.出战, (mp) =>
            {
                // The player's own 门派 runs TuXi directly; any other 门派 uses SendTuXi. Either way
                // the list is hidden afterwards.
                if (mp.IsPlayer())
                {
                    mp.TuXi(MenPai.MozuMenpaiID);
                }
                else
                {
                    mp.SendTuXi(MenPai.MozuMenpaiID);
                }
                GlobalUI.Instance.MenPaiListJs.Hide();
            });
        }

        public void ShowMoZuMember()
        {
            // Uses 查看 mode on MozuMenpaiID with an empty selection callback, then calls Show on
            // the member list explicitly.
            GlobalUI.Instance.MemberListJs.ShowByType(MemberListType.查看, MenPai.MozuMenpaiID, (targetRole) => { });
            GlobalUI.Instance.MemberListJs.Show();
        }

        public void ShowTip()
        {
            // Builds a help text using Unity rich-text size and color tags and displays it through
            // ShowLongTip.
            string tip = "<size=60>世界说明</size>\n\n"+
                "<color=brown><size=40>妖界</size></color>\n可挑战神兽，神兽每30年刷新一次，击败神兽后将获得奖励，每次击败神兽后，神兽等级提升，奖励提升。\n\n" +
                "<color=brown><size=40>魔界</size></color>\n1、达到一定条件时，可点击突袭开启魔界挑战，攻略一定数量的魔族后，等级上限将提高" +
                "\n2、突袭魔族，突破魔族防御后攻略进度+10，攻略进度到达100时，挑战成功" +
                "\n3、魔族每50年会恢复20%攻略进度\n\n" +
                "";
            GlobalUI.Instance.TipJs.ShowLongTip(tip);
        }
    }
}
