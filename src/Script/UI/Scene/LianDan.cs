/*
 * Runs a queued production job for the LianDan panel and displays its state. LoadLianDanInfo scans
 * the player's MenPai members working as WorkProductionType.炼丹 to set a skill level (_lv) and a
 * per-call output (_productivity). GetMaxProgress and GetSuccessRate use these values to size each
 * job and to set its odds. Produce advances the job held in CommonSave (LianDanId,
 * LianDanProgress), taking the next id from LianDanList when idle and spending YaoCao. When the
 * required progress is reached, Result makes a single roll. LoadLianDanInfo must run first,
 * because _lv and _productivity stay 0 until it does. FixedUpdate only redraws, once per
 * MonthTime.
 */
using System;
using System.Collections.Generic;
using Script.Common;
using Script.Global;
using Script.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI.Scene
{
    public class LianDan : BaseUI
    {
        public Text textLv;
        public Text textItemName;
        public Text textRate;
        public Text textSuccessRate;
        public Text textLianQiCount;
        public Slider slider;
        
        public GameObject panelTuZhi;
        public UI.Scroller.Controller.TuZhiScrollerController tuZhiScroller;
        public UI.Scroller.Controller.LianQiScrollerController lianQiScroller;
        
        /// <summary>
        /// Maps an item rarity from 1 to 9 to its expected level. GetMaxProgress uses it as the
        /// base cost and GetSuccessRate as the divisor. A rarity outside these keys makes the
        /// indexer throw KeyNotFoundException.
        /// </summary>
        public Dictionary<int, int> BaseLv = new Dictionary<int, int>
        {
            { 1, 8 },
            { 2, 16 },
            { 3, 24 },
            { 4, 32 },
            { 5, 40 },
            { 6, 80 },
            { 7, 100 },
            { 8, 120 },
            { 9, 140 },
        };

        /// <summary>
        /// Scales a BaseLv entry into progress points, so rarity 5 starts from 40 * 100 = 4000
        /// before any level penalty or discount.
        /// </summary>
        int baseLvConsume = 100;

        /// <summary>
        /// Starts at MonthTime instead of 0, so the first FixedUpdate already crosses the threshold
        /// and fills the display at once.
        /// </summary>
        float _time = GlobalData.Instance.MonthTime;
        List<Role> _roleList;
        /// <summary>
        /// Both stay 0 until LoadLianDanInfo runs; with 0 productivity, Produce adds no progress on
        /// each call.
        /// </summary>
        int _lv;
        int _productivity;
        
        /// <summary>
        /// Updates only the queue-length label, the same text ReloadUI sets, without recomputing
        /// progress or success rate.
        /// </summary>
        public void ReloadCount()
        {
            textLianQiCount.text = "剩余数量：" + GlobalData.Instance.CommonSave.LianDanList.Count;
        }

        void ReloadUI()
        {
            textLv.text = "炼丹等级：" + _lv;

            // An id of 0 means no job is running, so the item name, rate and slider fall back to
            // empty values.
            if (GlobalData.Instance.CommonSave.LianDanId != 0)
            {
                var itemData = GlobalData.Instance.PreloadConsumableItem[GlobalData.Instance.CommonSave.LianDanId];
                textItemName.text = GlobalData.Instance.RenderString(itemData.itemName, itemData.itemRarity);
            
                // Example: progress 283 against a limit of 566 gives a rate of 0.5, shown as 50%
                // and used directly as the slider fraction.
                int num = GetMaxProgress(itemData.itemRarity);
                float rate = GlobalData.Instance.CommonSave.LianDanProgress/(float)num;
                textRate.text = $"+{_productivity}/月（{(rate*100).ToString("0.#")}%）";
                textSuccessRate.text = $"成功率：{(GetSuccessRate(itemData.itemRarity) * 100).ToString("0.#")}%";
                slider.value = rate;
            }
            else
            {
                textItemName.text = "无";
                textRate.text = "(0%)";
                textSuccessRate.text = $"成功率：-";
                slider.value = 0;
            }

            textLianQiCount.text = "剩余数量：" + GlobalData.Instance.CommonSave.LianDanList.Count;
            lianQiScroller.Reload(ProduceType.炼丹);
        }

        /// <summary>
        /// The overshoot past MonthTime is lost when _time resets to 0; production itself only
        /// advances through Produce.
        /// </summary>
        void FixedUpdate()
        {
            _time += Time.deltaTime;

            if (_time > GlobalData.Instance.MonthTime)
            {
                _time = 0;
                ReloadUI();
                return;
            }
        }
        
        
        public void LoadLianDanInfo()
        {
            _roleList = new List<Role>();
            List<int> ids = GlobalData.Instance.GetPlayerMenPai().MemberList;

            int lv = 0;
            _productivity = 0;
            
            // Members missing from RoleIndex are skipped. _lv becomes the highest truncated
            // SetBaseAttrUp(206, ...) value among roles assigned to 炼丹. _productivity becomes the
            // sum of each such role's truncated SetBaseAttrUp(211, 10, ...); with no such roles,
            // both end at 0.
            foreach (var id in ids)
            {
                if (GlobalData.Instance.RoleIndex.ContainsKey(id))
                {
                    var role = GlobalData.Instance.RoleIndex[id];
                    if (role.WorkProductionType == WorkProductionType.炼丹)
                    {
                        var n = CommonFuc.SetBaseAttrUp(206, role.Lv, role);
                        _productivity+= (int)CommonFuc.SetBaseAttrUp(211, 10, role);

                        if (n > lv)
                        {
                            lv = (int)n;
                        }
                        
                        _roleList.Add(role);
                    }
                }
            }
            _lv = lv;
        }

        public void Produce()
        {
            // When idle, the head of LianDanList becomes the new job; with an empty queue, the
            // call does nothing.
            if (GlobalData.Instance.CommonSave.LianDanId == 0)
            {
                if (GlobalData.Instance.CommonSave.LianDanList.Count != 0)
                {
                    GlobalData.Instance.CommonSave.LianDanId = GlobalData.Instance.CommonSave.LianDanList[0];
                    GlobalData.Instance.CommonSave.LianDanList.RemoveAt(0);
                }
                else
                {
                    return;
                }
            }

            var itemData = GlobalData.Instance.PreloadConsumableItem[GlobalData.Instance.CommonSave.LianDanId];
            int num = GetMaxProgress(itemData.itemRarity);

            // The finishing step charges only the missing amount: with progress 500, a limit of
            // 566 and productivity 100, YaoCao drops by 66 and Result runs. If YaoCao is short in
            // either branch, nothing changes on this call.
            if (GlobalData.Instance.CommonSave.LianDanProgress + _productivity >= num)
            {
                int remainder = num - GlobalData.Instance.CommonSave.LianDanProgress;
                if (GlobalData.Instance.GetPlayerMenPai().YaoCao >= remainder)
                {
                    GlobalData.Instance.GetPlayerMenPai().YaoCao -= remainder;
                    Result(itemData);
                }
            }
            else
            {
                if (GlobalData.Instance.GetPlayerMenPai().YaoCao >= _productivity)
                {
                    GlobalData.Instance.CommonSave.LianDanProgress +=  _productivity;
                    GlobalData.Instance.GetPlayerMenPai().YaoCao -= _productivity;
                }
            }
        }

        /// <summary>
        /// Rolls once against GetSuccessRate. Success stores one ConsumableItem built from
        /// itemData, logs it, clears the job and pulls the next queued id. Failure keeps LianDanId,
        /// so the same item restarts from 0 progress, and the YaoCao already spent is not returned.
        /// </summary>
        void Result(OdinEditor.OdinAssets.Scripts.Items.ConsumableItemData itemData)
        {
            var rate = GetSuccessRate(itemData.itemRarity);
            if (UnityEngine.Random.Range(0f, 1f) < rate)
            {
                var item = new ConsumableItem();
                item.Load(itemData);
                
                GlobalUI.Instance.StoreHouseJs.AddItem(item, 1);
                
                GlobalUI.Instance.ShowMainLog(MainLogType.生产, $"成功炼制了【{item.GetRenderName()}】");
                
                GlobalData.Instance.CommonSave.LianDanProgress = 0;
                GlobalData.Instance.CommonSave.LianDanId = 0;

                if (GlobalData.Instance.CommonSave.LianDanList.Count > 0)
                {
                    GlobalData.Instance.CommonSave.LianDanId = GlobalData.Instance.CommonSave.LianDanList[0];
                    GlobalData.Instance.CommonSave.LianDanList.RemoveAt(0);
                }
            }
            else
            {
                GlobalData.Instance.CommonSave.LianDanProgress = 0;
                GlobalUI.Instance.ShowMainLog(MainLogType.生产, $"【{itemData.itemName}】炼制失败");
            }
        }

        /// <summary>
        /// Progress needed for a rarity is BaseLv * 100, times 1.1 for each level _lv falls short
        /// of BaseLv, times 0.2 for rarities 1 and 2, then truncated. Example: rarity 2 with _lv 10
        /// gives 1600 * 1.1^6 * 0.2 ≈ 566.9, so 566; with _lv 16 or more it is 320.
        /// </summary>
        public int GetMaxProgress(int lv)
        {
            return (int)(BaseLv[lv] * baseLvConsume * (_lv < BaseLv[lv] ? System.Math.Pow(1.1, (BaseLv[lv] - _lv)) : 1) * (lv < 3 ? 0.2 : 1));
        }

        /// <summary>
        /// The rate grows linearly with _lv: _lv 20 at rarity 3 gives 20 / 24 * 0.7 ≈ 0.583. The
        /// cap at 1 only bites once _lv exceeds BaseLv / 0.7, for example at 35 for rarity 3.
        /// </summary>
        public double GetSuccessRate(int lv)
        {
            double rate = (_lv/(float)BaseLv[lv])*0.7d;
            if (rate > 1) rate = 1;
            
            return rate;
        }

        /// <summary>
        /// Shows panelTuZhi and reloads its scroller for ProduceType.炼丹.
        /// </summary>
        public void ShowTuZhi()
        {
            panelTuZhi.gameObject.SetActive(true);
            tuZhiScroller.ReLoad(ProduceType.炼丹);
        }

        /// <summary>
        /// Abandons the current job, dropping its progress and the YaoCao already spent. The next
        /// queued id, if any, becomes current, and the panel is redrawn.
        /// </summary>
        public void GiveUp()
        {
            GlobalData.Instance.CommonSave.LianDanProgress = 0;
            GlobalData.Instance.CommonSave.LianDanId = 0;

            if (GlobalData.Instance.CommonSave.LianDanList.Count > 0)
            {
                GlobalData.Instance.CommonSave.LianDanId = GlobalData.Instance.CommonSave.LianDanList[0];
                GlobalData.Instance.CommonSave.LianDanList.RemoveAt(0);
            }

            ReloadUI();
        }
    }
}
