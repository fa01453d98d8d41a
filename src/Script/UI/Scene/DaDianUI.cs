/*
 * Shows the upgrade panel for four buildings and handles their upgrades, with each building's
 * level stored in GlobalData.Instance.CommonSave.BuildingLv. ShowDaDian opens the panel and writes
 * each building's current level onto its button label. UpdateBuilding works out a price from the
 * current level and opens a confirmation alert. The alert's callback checks resources and level
 * limits, spends the resources, raises the level and then calls ShowDaDian again so the labels
 * show the new level.
 */
using Script.Common;
using Script.Global;
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI.Scene
{
    public class DaDianUI : BaseUI
    {
        /// <summary>
        /// Btn0 to Btn3 show the 门派, 炼器, 炼丹 and 仓库 levels, in that order, and their child Text
        /// labels are overwritten on every ShowDaDian call.
        /// </summary>
        public Button Btn0, Btn1, Btn2, Btn3;

        public void ShowDaDian()
        {
            Show();

            // The return value is discarded here, so this call only has an effect if
            // GetPlayerMenPai does work of its own.
            GlobalData.Instance.GetPlayerMenPai();
            // The enum value converts to its member name, so a label reads as that name followed
            // by " Lv" and the stored level number.
            Btn0.GetComponentInChildren<Text>().text =
                BuildingType.门派 + " Lv" + GlobalData.Instance.CommonSave.BuildingLv[BuildingType.门派];
            Btn1.GetComponentInChildren<Text>().text =
                BuildingType.炼器 + " Lv" + GlobalData.Instance.CommonSave.BuildingLv[BuildingType.炼器];
            Btn2.GetComponentInChildren<Text>().text =
                BuildingType.炼丹 + " Lv" + GlobalData.Instance.CommonSave.BuildingLv[BuildingType.炼丹];
            Btn3.GetComponentInChildren<Text>().text =
                BuildingType.仓库 + " Lv" + GlobalData.Instance.CommonSave.BuildingLv[BuildingType.仓库];
        }

        /// <summary>
        /// intType is cast straight to BuildingType, so the int must match an enum value. A value
        /// that matches none of the four cases reaches no case, so no alert opens and nothing is
        /// spent.
        /// </summary>
        public void UpdateBuilding(int intType)
        {
            BuildingType type = (BuildingType)intType;
            int maxLv = 5;
            // curLv and cost are read once, when the alert opens. The callbacks below test the
            // curLv captured here, not a level read again when the player confirms.
            int curLv = GlobalData.Instance.CommonSave.BuildingLv[type];
            int cost = GlobalData.Instance.GetBuildingCost(curLv);

            switch (type)
            {
                // 门派 is the only building with a fixed cap (maxLv, 5) and the only one paid in
                // LingShi alone, at the full cost. The other three are capped by the 门派 level
                // instead.
                case BuildingType.门派:
                    GlobalUI.Instance.TipJs.ShowAlert(
                        $"花费<color=red>{cost}</color>灵石升级大殿？",
                        delegate
                        {
                            // The resource check comes before the level cap, so a player who is
                            // short on LingShi sees that message even when the building is already
                            // at max.
                            if (GlobalData.Instance.GetPlayerMenPai().LingShi < cost)
                            {
                                GlobalUI.Instance.MainJs.ShowToast("灵石不足");
                                return;
                            }
                            if (curLv >= maxLv)
                            {
                                GlobalUI.Instance.MainJs.ShowToast("大殿已达到最高等级");
                                return;
                            }

                            // Every check has passed before anything is spent, so a refused
                            // upgrade never takes resources away. The same order holds in every
                            // case below.
                            GlobalData.Instance.GetPlayerMenPai().LingShi -= cost;
                            GlobalData.Instance.CommonSave.BuildingLv[type]++;
                            ShowDaDian();
                            GlobalUI.Instance.MainJs.ShowToast("升级成功");
                        },
                        true
                    );
                    break;

                case BuildingType.仓库:
                {
                    // The cost is split across three resources with integer division. For example,
                    // a cost of 100 charges 33 each of LingShi, ShouDan and YaoCao.
                    int sCost = cost / 3;
                    GlobalUI.Instance.TipJs.ShowAlert(
                        $"花费<color=red>{sCost}</color>灵石,<color=red>{sCost}</color>兽丹,<color=red>{sCost}</color>药草升级仓库",
                        delegate
                        {
                            if (GlobalData.Instance.GetPlayerMenPai().LingShi < sCost)
                            {
                                GlobalUI.Instance.MainJs.ShowToast("灵石不足");
                                return;
                            }
                            if (GlobalData.Instance.GetPlayerMenPai().ShouDan < sCost)
                            {
                                GlobalUI.Instance.MainJs.ShowToast("兽丹不足");
                                return;
                            }
                            if (GlobalData.Instance.GetPlayerMenPai().YaoCao < sCost)
                            {
                                GlobalUI.Instance.MainJs.ShowToast("药草不足");
                                return;
                            }
                            // A building may only be raised while its level is below the 门派 level.
                            // For example, with 门派 at 3, a 仓库 at level 3 is refused. Because 门派
                            // stops at 5 in this code, the other buildings can reach at most 5 as
                            // well.
                            if (curLv >= GlobalData.Instance.CommonSave.BuildingLv[BuildingType.门派])
                            {
                                GlobalUI.Instance.MainJs.ShowToast("大殿等级不足");
                                return;
                            }

                            GlobalData.Instance.GetPlayerMenPai().LingShi -= sCost;
                            GlobalData.Instance.GetPlayerMenPai().YaoCao -= sCost;
                            GlobalData.Instance.GetPlayerMenPai().ShouDan -= sCost;
                            GlobalData.Instance.CommonSave.BuildingLv[type]++;
                            // Calling ShowDaDian refreshes all four labels, and it also calls Show
                            // again on the panel.
                            ShowDaDian();
                            GlobalUI.Instance.MainJs.ShowToast("升级成功");
                        },
                        true
                    );
                    break;
                }

                case BuildingType.炼丹:
                {
                    // The cost is halved with integer division and charged in both LingShi and
                    // YaoCao. For example, a cost of 101 charges 50 of each.
                    int dCost = cost / 2;
                    GlobalUI.Instance.TipJs.ShowAlert(
                        $"花费<color=red>{dCost}</color>灵石,<color=red>{dCost}</color>药草升级炼丹",
                        delegate
                        {
                            if (GlobalData.Instance.GetPlayerMenPai().LingShi < dCost)
                            {
                                GlobalUI.Instance.MainJs.ShowToast("灵石不足");
                                return;
                            }
                            if (GlobalData.Instance.GetPlayerMenPai().YaoCao < dCost)
                            {
                                GlobalUI.Instance.MainJs.ShowToast("药草不足");
                                return;
                            }
                            if (curLv >= GlobalData.Instance.CommonSave.BuildingLv[BuildingType.门派])
                            {
                                GlobalUI.Instance.MainJs.ShowToast("大殿等级不足");
                                return;
                            }

                            GlobalData.Instance.GetPlayerMenPai().LingShi -= dCost;
                            GlobalData.Instance.GetPlayerMenPai().YaoCao -= dCost;
                            GlobalData.Instance.CommonSave.BuildingLv[type]++;
                            ShowDaDian();
                            GlobalUI.Instance.MainJs.ShowToast("升级成功");
                        },
                        true
                    );
                    break;
                }

                case BuildingType.炼器:
                {
                    // This case mirrors 炼丹 but charges ShouDan in place of YaoCao, at half the
                    // cost for each resource.
                    int qCost = cost / 2;
                    GlobalUI.Instance.TipJs.ShowAlert(
                        $"花费<color=red>{qCost}</color>灵石,<color=red>{qCost}</color>兽丹升级炼器",
                        delegate
                        {
                            if (GlobalData.Instance.GetPlayerMenPai().LingShi < qCost)
                            {
                                GlobalUI.Instance.MainJs.ShowToast("灵石不足");
                                return;
                            }
                            if (GlobalData.Instance.GetPlayerMenPai().ShouDan < qCost)
                            {
                                GlobalUI.Instance.MainJs.ShowToast("兽丹不足");
                                return;
                            }
                            if (curLv >= GlobalData.Instance.CommonSave.BuildingLv[BuildingType.门派])
                            {
                                GlobalUI.Instance.MainJs.ShowToast("大殿等级不足");
                                return;
                            }

                            GlobalData.Instance.GetPlayerMenPai().LingShi -= qCost;
                            GlobalData.Instance.GetPlayerMenPai().ShouDan -= qCost;
                            GlobalData.Instance.CommonSave.BuildingLv[type]++;
                            ShowDaDian();
                            GlobalUI.Instance.MainJs.ShowToast("升级成功");
                        },
                        true
                    );
                    break;
                }
            }
        }
    }
}
