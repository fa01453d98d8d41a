/*
 * Models one piece of equipment. Load copies an EquipData template, rolls or sets Quality, scales
 * each base attribute by quality, adds random extra attributes, and applies the multiplier for the
 * enhancement level. EquipPart, ExtSkills, AttachSkills and StateRate are read live from
 * GlobalData.Instance.PreloadEquip by ItemId, so ItemId must be set before they are used. Load
 * sets ItemId first for this reason, and GetRandomAttr relies on it. On the upgrade path,
 * PayUpgrade checks and deducts the cost from GetUpgradeCost, rolls against GetUpgradeRate, and on
 * success calls Upgrade, which recomputes LvAttribute through SetLvEffect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Script.Common;
using Script.Global;
using Script.OdinEditor.OdinAssets.Scripts.Items;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Script.Model
{
    [Serializable]
    public class Equip:ItemBase
    {
        /// <summary>
        /// 最大升级等级
        /// </summary>
        [NonSerialized]
        public static readonly int MaxUpGradeLv = 10;

        /// <summary>
        /// Not stored: it looks up the preload table each time, so ItemId must exist in
        /// PreloadEquip whenever this is read.
        /// </summary>
        public EquipPart EquipPart => GlobalData.Instance.PreloadEquip[ItemId].equipPart;

        public int Damage;
        
        /// <summary>
        /// Ranges 1–5. GetQualityString and the scaling formulas assume this range.
        /// </summary>
        public int Quality; //品质

        public int Lv => _lv; //强化等级

        /// <summary>
        /// Only this backing field is marked for Easy Save. Lv is a read-only view, and it changes
        /// only through Load and Upgrade.
        /// </summary>
        [ES3Serializable]
        private int _lv;
        
        public List<ObjectAttribute> Attribute =new List<ObjectAttribute>();      //基础属性
        
        public List<ObjectAttribute> ExtAttribute = new List<ObjectAttribute>(); //附加属性

        /// <summary>
        /// ExtSkills, AttachSkills and StateRate return the template's own lists, not per-item
        /// copies.
        /// </summary>
        public List<RoleSkill> ExtSkills => GlobalData.Instance.PreloadEquip[ItemId].extSkills;//额外技能
         
        public List<AttachSkill> AttachSkills => GlobalData.Instance.PreloadEquip[ItemId].attachSkills;//附加技能
        
        public List<ObjectAttribute> LvAttribute = new List<ObjectAttribute>();      //强化属性

        //状态触发
        public List<StateRate> StateRate => GlobalData.Instance.PreloadEquip[ItemId].stateRate;

        /// <summary>
        /// 读取装备数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="quality">0则随机</param>
        public void Load(EquipData data,int quality=0)
        {
            ItemName = data.itemName;
            ItemId = data.index;
            ItemRarity = data.itemRarity;
            ItemType = data.type;
            _lv = data.lv;
            Des = data.description;
            
            // Random.Range(int, int) excludes its upper bound, so temp is 0–99. The odds are 85%
            // for quality 1, 8% for 2, 4% for 3, 2% for 4 and 1% for 5.
            if (quality == 0)
            {
                //随机生成 装备品质 劣质<普通<良好<优秀<卓越
                int temp = Random.Range(0, 100);
                if(temp < 85)
                    Quality = 1;
                else if(temp < 93)
                    Quality = 2;
                else if(temp < 97)
                    Quality = 3;
                else if(temp < 99)
                    Quality = 4;
                else
                    Quality = 5;
            }
            else
                Quality = quality;

            // Load appends to Attribute, ExtAttribute and LvAttribute without clearing them, so it
            // expects a new Equip.
            foreach (var attr in data.attribute)
            {
                //类型 操作类型 增加幅度
                float value;
                // For additive attributes, the value is multiplied by 1+(Quality-1)*0.12; at
                // quality 3, a value of 100 becomes 124. Types 305 and 306 are instead divided by
                // 1+(Quality-1)*0.03; at quality 3, 100 becomes about 94.3.
                if (attr.operatorStr == OperatorStr.加)
                {
                    if(attr.type == 305 || attr.type == 306)
                        value = (float)(attr.value/(1+(Quality-1)*0.03));
                    else
                        value = (float)(attr.value * (1 + (Quality - 1) * 0.12));
                }
                else
                {
                    // For multiplicative attributes, only the part above 1 is scaled: at quality
                    // 3, a value of 1.2 becomes 0.2*1.24+1 = 1.248. Types 305 and 306 use the same
                    // divisor as in the additive case.
                    if(attr.type == 305 || attr.type == 306)
                        value = (float)(attr.value/(1+(Quality-1)*0.03));
                    else
                        value = (float)((attr.value - 1f) * (1 + (Quality - 1) * 0.12)) + 1f;
                }
                ObjectAttribute newAttr = new ObjectAttribute()
                {
                    type = attr.type,
                    operatorStr = attr.operatorStr,
                    value = value
                };
                
                Attribute.Add(newAttr);
            }
            
            //属性取值修正
            GenerateRandomAttr(Quality);
            
            SetLvEffect();
        }

        /// <summary>
        /// Turns the enhancement level into one multiplicative LvAttribute entry. At level 0 it
        /// returns early and leaves LvAttribute as it is.
        /// </summary>
        private void SetLvEffect()
        {
            if (_lv == 0)
                return;
            //计算强化加成率
            float rate = 0;
            // Levels 1–4 add 2 each, levels 5–8 add 3 each, level 9 adds 4, and level 10 or above
            // adds 6 each. At level 10 the sum is 8+12+4+6 = 30.
            for (int i = 1; i <= Lv; i++)
            {
                if (i < 5)
                {
                    rate += 2;
                }
                else if (i < 9)
                {
                    rate +=  3;
                }else if (i == 9)
                {
                    rate +=  4;
                }
                else
                {
                    rate +=  6;
                }
            }
            // Scales the sum by quality and rarity. With Quality 3 and rarity 3 the factor is
            // (18+12)/30 = 1, so level 10 gives 1 + 30/100 = 1.3.
            rate *= ((Quality + _itemRarity) * 3 + 12)/30f;
            rate = 1 + rate / 100f;
            // The boosted attribute type is 101 by default, 103 for 法宝 and 102 for 防具.
            int type = 101;
            if (EquipPart == EquipPart.法宝)
                type = 103;
            if (EquipPart == EquipPart.防具)
                type = 102;

            // Updates the existing entry of that type in place, or adds one. Repeated upgrades
            // therefore keep a single entry per type instead of stacking.
            bool already = false;
            foreach (var attr in LvAttribute)
            {
                if (attr.type == type)
                {
                    already = true;
                    attr.value = rate;
                }
            }

            if (!already)
                LvAttribute.Add(new ObjectAttribute(){type = type, value = rate, operatorStr = OperatorStr.乘});
        }

        /// <summary>
        /// 生成随机属性 数字根据 品质生成
        /// </summary>
        /// <param name="quality"></param>
        private void GenerateRandomAttr(int quality)
        {
            // Quality 5 gets two extra attributes, qualities 3 and 4 get one, and qualities 1 and
            // 2 get none.
            int num = 0;
            if (quality == 5) num = 2;
            else if(quality>2) num = 1;
            for (int i = 0; i < num; i++)
            {
                ExtAttribute.Add(GetRandomAttr());
            }
        }

        /// <summary>
        /// 获取一条随机属性
        /// </summary>
        /// <returns></returns>
        private ObjectAttribute GetRandomAttr()
        {
            // Each branch picks a type from a fixed list for the equip part and draws a base value
            // in [Quality*0.01, Quality*0.01+0.05]. Additive types keep the raw value, and
            // multiplicative types get 1 added at the end so they act as factors.
            ObjectAttribute attr = new ObjectAttribute();
            //武器 
            if (EquipPart == EquipPart.武器)
            {
                int[] type = new []{1,2,3,4,5,6,101,104,106,309,314,338};
                int t = type[Random.Range(0, type.Length)];
                attr.type = t;
                float begin = Quality*0.01f;
                float end = 0.05f+begin;
                float value = Random.Range(begin, end);
                attr.value = value;//比例
                attr.operatorStr = new []{104,106}.Contains(t) ? OperatorStr.加 : OperatorStr.乘;
                
                // Type adjustments are applied before the +1. For quality 4 type 314, a roll of
                // 0.06 is doubled to 0.12 and becomes the factor 1.12.
                if(new []{101,309}.Contains(t))
                    attr.value *= 0.8f;
                
                if(new []{314,338}.Contains(t))
                    attr.value *= 2f;
                
                if (attr.operatorStr == OperatorStr.乘)
                    attr.value += 1;
            }else if (EquipPart == EquipPart.防具) //防具
            {
                int[] type = new []{51,52,53,54,55,56,102,105,107,311,312,323,327,339,340};
                int t = type[Random.Range(0, type.Length)];
                attr.type = t;
                float begin = Quality*0.01f;
                float end = 0.05f+begin;
                float value = Random.Range(begin, end);
                attr.value = value;
                attr.operatorStr = new []{105,107,311,312,323,327,339}.Contains(t)? OperatorStr.加 : OperatorStr.乘;
                
                if(t == 323)
                    attr.value *= 0.8f;
                
                // Type 107 is additive, so its value stays negative after the sign flip.
                if(t == 107) //增快
                    attr.value *= -1;
                
                if (attr.operatorStr == OperatorStr.乘)
                    attr.value += 1;
            }else
            {
                // This branch covers every part other than 武器 and 防具. Only type 310 is additive
                // here.
                int[] type = new []{103,202,203,204,206,207,208,209,310};
                int t = type[Random.Range(0, type.Length)];
                attr.type = t;
                float begin = Quality*0.01f;
                float end = 0.05f+begin;
                float value = Random.Range(begin, end);
                attr.value = value;
                attr.operatorStr = t == 310? OperatorStr.加 : OperatorStr.乘;
                
                if (attr.operatorStr == OperatorStr.乘)
                    attr.value += 1;
            }
            
            return attr;
        }

        public string GetRenderName()
        {
            return GlobalData.Instance.RenderEquipString(ItemName,Quality,_itemRarity);
        }
        
        public string GetQualityString()
        {
            Dictionary<int, string> pinZhiDict = new Dictionary<int, string>()
            {
                {1, "劣质"}, {2, "普通"}, {3, "良好"}, {4, "优秀"}, {5, "卓越"}
            };
            // A Quality outside 1–5 is not in the table and throws KeyNotFoundException.
            return pinZhiDict[Quality];
        }
        /// <summary>
        /// 升级装备，不扣资源
        /// </summary>
        /// <param name="x"></param>
        public void Upgrade(int x)
        {
            _lv += x;
            SetLvEffect();
        }
        
        /// <summary>
        /// 升级装备，扣资源
        /// </summary>
        public void PayUpgrade()
        {
            // The cost is computed once and charged in both currencies. Both balances are checked
            // before either is deducted, so a shortfall deducts nothing. The currency is spent
            // whether or not the roll succeeds.
            int needCost = GetUpgradeCost();
            if (GlobalData.Instance.GetPlayerMenPai().LingShi < needCost)
            {
                GlobalUI.Instance.MainJs.ShowToast("灵石不足");
                return;
            }
            
            if (GlobalData.Instance.GetPlayerMenPai().ShouDan < needCost)
            {
                GlobalUI.Instance.MainJs.ShowToast("兽丹不足");
                return;
            }

            GlobalData.Instance.GetPlayerMenPai().LingShi -= needCost;
            GlobalData.Instance.GetPlayerMenPai().ShouDan -= needCost;
            
            // Only a success refreshes the equip UI, because a failure leaves the item unchanged.
            if (Random.Range(0f, 1f) <= GetUpgradeRate())
            {
                Upgrade(1);
                GlobalUI.Instance.EquipJs.Reload();
                GlobalUI.Instance.MainJs.ShowToast("强化成功");
            }
            else
            {
                GlobalUI.Instance.MainJs.ShowToast("强化失败");
            }
        }
        /// <summary>
        /// 获取强化成功率
        /// </summary>
        /// <returns></returns>
        public float GetUpgradeRate()
        {
            Dictionary<int, float> rateDict = new Dictionary<int, float>()
            {
                {1, 0.9f}, {2, 0.8f}, {3, 0.7f},
                {4, 0.6f}, {5, 0.5f}, {6, 0.4f},
                {7, 0.3f}, {8, 0.2f}, {9, 0.1f},
                {10, 0.05f}
            };
            // Returns the chance of reaching the next level: 0.9 from level 0, falling by 0.1 per
            // level, down to 0.05 for level 9 to 10. At level 10 there is no key 11 and the lookup
            // throws, so callers must stop at MaxUpGradeLv.
            return rateDict[_lv+1];
            
        }
        /// <summary>
        /// 强化兽丹获取消耗 当前品质的进阶值 一半
        /// </summary>
        /// <returns></returns>
        public int GetUpgradeCost()
        {
            Dictionary<int, float> rateDict = new Dictionary<int, float>()
            {
                {1, 0.2f}, {2, 0.4f}, {3, 0.6f},
                {4, 0.8f}, {5, 1f}, {6, 1.25f},
                {7, 1.5f}, {8, 1.75f}, {9, 2.25f},
                {10, 3f}
            };
            // The maximum progress for the item's rarity is multiplied by the next level's factor,
            // truncated to int, then halved by integer division. With a maximum progress of 1000
            // and level 4 to 5 (factor 1), the cost is 500. Like GetUpgradeRate, this needs Lv
            // below 10.
            return (int)(GlobalUI.Instance.LianQiJs.GetMaxProgress(_itemRarity) * rateDict[_lv + 1])/2;
        }
    }
}
