/*
 * Describes one consumable item in the inventory. Load copies the item id, type and rarity from
 * GlobalData.Instance.PreloadConsumableItem. Info returns the shared preloaded template for the 丹药
 * and 其他 types. For every other type it builds a new data object from _commonIndex, which points
 * into PreloadSkill for 秘籍 and into PreloadFeature otherwise. GenerateBook and GenerateShouXue
 * first Load a fixed template (2101 or 3101) and then choose _commonIndex, either by a weighted
 * rarity roll or from a given id. Because _commonIndex is ES3Serializable, the chosen skill or
 * feature is saved along with Type.
 */
using System.Collections.Generic;
using Script.Common;
using Script.Global;
using Script.OdinEditor.OdinAssets.Scripts.Items;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using UnityEngine;

namespace Script.Model
{
    public class ConsumableItem : ItemBase
    {
        // 消耗品类型
        // 1：秘籍
        // 2：兽血
        // 3：其他
        [ES3Serializable]
        public ConsumableType Type;
        /// <summary>
        /// Index into PreloadSkill when Type is 秘籍, and into PreloadFeature for the other generated
        /// types. Nothing else is stored for the item, so the name and effects are rebuilt from
        /// this value each time.
        /// </summary>
        [ES3Serializable]
        private int _commonIndex = 0;
        
        public void Load(ConsumableItemData itemData)
        {
            ItemType = ItemType.消耗品;
            _itemId = itemData.index;
            // Type and rarity come from the preload table looked up by _itemId, not from the
            // itemData argument, so the id must exist in PreloadConsumableItem.
            Type = GlobalData.Instance.PreloadConsumableItem[_itemId].consumableType;
            ItemRarity = GlobalData.Instance.PreloadConsumableItem[_itemId].itemRarity;
        }
        
        //获取消耗品信息
        public ConsumableItemData Info()
        {
            //通用物品 不需按照等级获取
            if (Type == ConsumableType.丹药 || Type == ConsumableType.其他)
                return GlobalData.Instance.PreloadConsumableItem[_itemId];
            
            // BuildItemData returns a new instance on every call, so repeated Info calls on a 秘籍
            // or 兽血 item give separate objects.
            return BuildItemData();
        }

        public string GetRenderName()
        {
            ConsumableItemData info = Info();
            return GlobalData.Instance.RenderString(info.itemName,info.itemRarity);
        }
        //获取消耗品信息
        private ConsumableItemData BuildItemData()
        {
            // A runtime ScriptableObject instance serves as the container, so the result has the
            // same shape as the preloaded templates that Info returns for the other types.
            ConsumableItemData tempData = ScriptableObject.CreateInstance<ConsumableItemData>();
            tempData.effects = new ();
            //秘籍
            if (Type == ConsumableType.秘籍)
            {
                //获取技能信息
                RoleSkill skillInfo = GlobalData.Instance.PreloadSkill[_commonIndex];
                //秘籍效果
                tempData.effects.Add(new ItemEffect()
                    {type = ConsumableItemEffectType.领悟技能, value = skillInfo.index, operate = OperatorStr.加});
                tempData.itemRarity = skillInfo.itemRarity;
                tempData.itemName = "秘籍-"+skillInfo.skillName;
            }
            else //兽血
            {
                RoleFeature roleFeature = GlobalData.Instance.PreloadFeature[_commonIndex];
                tempData.effects.Add(new ItemEffect()
                    {type = ConsumableItemEffectType.获得特性, value = roleFeature.index, operate = OperatorStr.加});
                tempData.itemRarity = roleFeature.ItemRarity;
                tempData.itemName = "兽血-"+roleFeature.featureName;
            }
            
            tempData.consumableType = Type;
            return tempData;
        }
        
        /// <summary>
        /// 随机生成消耗品
        /// </summary>
        /// <param name="type"></param>
        /// <param name="rarity"></param>
        /// <param name="id"></param>
        public void GenerateConsumableItem(ConsumableType type,int rarity,int id=0)
        {
        
        }
        /// <summary>
        /// 生成秘籍 id= 0 随机生成 否则为固定秘籍
        /// </summary>
        public void GenerateBook(int id=0,int rarity=0)
        {
            // Load resets the item id, type and rarity to template 2101 before the skill is
            // picked, so the item always takes its base data from that entry.
            Load(GlobalData.Instance.PreloadConsumableItem[2101]);

            if (id == 0)
            {
                // 生成物品的稀有度
                int level = 2;
                // The roll is in 0–100 and is lowered by rarity, so a higher rarity argument makes
                // the upper tiers likelier. With rarity 0 the odds are about 2% for level 5, 6%
                // for level 4, 22% for level 3, and the rest for level 2. With rarity 10, a roll
                // of 15 becomes 5 and gives level 4.
                float rate = Random.Range(0f, 100f);
                rate -= rarity;
                // 根据一定的概率生成物品的稀有度
                if (rate < 2)
                {
                    level = 5;
                }
                else if (rate < 8)
                {
                    level = 4;
                }
                else if (rate < 30)
                {
                    level = 3;
                }
                
                //按稀有度随机 秘籍
                List<RoleSkill> tempList = new List<RoleSkill>();
                foreach (var skill in GlobalData.Instance.PreloadSkill)
                {
                    if (skill.Value.itemRarity == level)
                        tempList.Add(skill.Value);
                }
                // At least one skill must exist at the rolled rarity. With an empty list,
                // Random.Range(0, 0) returns 0 and indexing tempList[0] throws.
                _commonIndex =  tempList[Random.Range(0, tempList.Count)].index;
            }
            else
            {
                // A fixed id that is not in PreloadSkill is logged and replaced by 2101.
                if (!GlobalData.Instance.PreloadSkill.ContainsKey(id))
                {
                    Debug.Log("生成技能id错误："+id);
                    //出错 使用默认技能
                    _commonIndex = 2101;
                }
                else
                    _commonIndex = id;
            }
        }
        
        /// <summary>
        /// 生成兽血 id= 0 随机生成 否则为固定兽血 rarity=保底可以生成的稀有度
        /// </summary>
        public void GenerateShouXue(int id=0,int rarity=0)
        {
            // Uses the same tier roll as GenerateBook, but loads template 3101 and draws from
            // PreloadFeature by ItemRarity.
            Load(GlobalData.Instance.PreloadConsumableItem[3101]);

            if (id == 0)
            {
                // 生成物品的稀有度
                int level = 2;
                float rate = Random.Range(0f, 100f);
                rate -= rarity;
                // 根据一定的概率生成物品的稀有度
                if (rate < 2)
                {
                    level = 5;
                }
                else if (rate < 8)
                {
                    level = 4;
                }
                else if (rate < 30)
                {
                    level = 3;
                }
                List<RoleFeature> tempList = new List<RoleFeature>();
                foreach (var feature in GlobalData.Instance.PreloadFeature)
                {
                    if (feature.Value.ItemRarity == level)
                        tempList.Add(feature.Value);
                }

                // As in GenerateBook, at least one feature must exist at the rolled level, or the
                // indexing throws.
                _commonIndex =  tempList[Random.Range(0, tempList.Count)].index;
            }
            else
            {
                // An unknown feature id is logged and replaced by 2002.
                if (!GlobalData.Instance.PreloadFeature.ContainsKey(id))
                {
                    Debug.Log("生成特性id错误："+id);
                    //出错 使用默认特性
                    _commonIndex = 2002;
                }
                else
                    _commonIndex = id;
            }
        }
    }
}
