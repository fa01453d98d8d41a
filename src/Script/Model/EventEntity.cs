/*
 * Builds a runtime event from an EventData asset. NewEvent copies the asset's fields into this
 * instance and chooses a rarity, a level and a time window. If the asset's default option has no
 * results, it puts in a fallback option. GetRewardStr then sums up the reward results of all
 * options into one display string, with a likelihood label on each. Options is the asset's own
 * list, so changes made through it, such as the weight fix in GetRewardStr, also appear in the
 * asset.
 */
using System.Collections.Generic;
using Script.Common;
using Script.Global;
using Script.OdinEditor.OdinAssets.Scripts.Event;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Script.Model
{
    public class EventEntity
    {
        public static int FixEventTime=99999;
        public int Index; //主事件、次级事件id
        public MainLogType EventType; //事件类型
        public string Des;//描述
        public string Name;//名字
        public List<EventOption> Options;//选项
        public EventOption DefaultOption;
        public int Lv; //事件等级受世界等级影响
        public int Rarity; //稀有度
        public int LeftTime; //小时

        /// <summary>
        /// 获取一条事件的稀有度（大于最小小于最大中间随机）
        /// 从高到低逐级判定，每降一级命中概率翻倍后再加上基础概率
        /// </summary>
        /// <param name="minRarity"></param>
        /// <param name="maxRarity"></param>
        public int GetEventRarity(int minRarity, int maxRarity)
        {
            // If minRarity is greater than maxRarity the loop never runs, so minRarity is
            // returned.
            if (minRarity == maxRarity)
                return minRarity;
            
            // The base step is smaller when the range reaches rarity 4 or higher, which makes the
            // top tiers rarer.
            float e = 0.07f;
            if (maxRarity >= 4)
                e = 0.03f;
            
            float rate = e;
            float ran = Random.Range(0f, 1f);
            // Thresholds are cumulative: e, then 3e, 7e, 15e, and so on. For a range of 1–5
            // (e=0.03), a draw below 0.03 gives 5, below 0.09 gives 4, below 0.21 gives 3, below
            // 0.45 gives 2, and anything else gives 1. For a range of 1–3 (e=0.07), the cutoffs
            // are 0.07 and 0.21.
            for (int i = maxRarity; i > minRarity; i--)
            {
                if (ran < rate)
                {
                    return i;
                }
                
                rate = rate*2+e;
            }
                
            return minRarity;
        }
        /// <summary>
        /// 用id创建 主线任务
        /// </summary>
        public EventEntity NewEvent(int id)
        {
            // The id must be a key in PreloadEvent. The rarity is always rolled from the asset's
            // range.
            return NewEvent(GlobalData.Instance.PreloadEvent[id]);
        }
        
        /// <summary>
        /// 生成主线任务
        /// </summary>
        /// <param name="rarity">指定事件稀有度 随机可以置0 黑市为1</param>
        public EventEntity NewEvent(EventData ed,int rarity=0)
        {
            // Fills and returns this same instance, so a call on a new EventEntity can be chained.
            Index = ed.index;
            EventType = ed.eventType;
            // A rarity of 0 means roll within the asset's range. An asset min or max of 0 counts
            // as 1, so an asset with both at 0 always yields rarity 1.
            if (rarity == 0) // 稀有度
            {
                int minRarity = 1;
                int maxRarity = 1;
                if (ed.rarity != 0) minRarity = ed.rarity;
                if (ed.maxRarity != 0) maxRarity = ed.maxRarity;

                Rarity = GetEventRarity(minRarity, maxRarity);
            }
            else
            {
                Rarity = rarity;
            }

            Des = ed.des;
            Name = ed.eventName;
            // Options and DefaultOption refer to the asset's objects; they are not copies.
            Options = ed.options;
            DefaultOption = ed.defautlOption;
            
            // An asset level of 0 means use the current world level.
            Lv = ed.lv == 0 ? GlobalData.Instance.WorldLv : ed.lv; //指定等级

            // The event can be taken for 36 hours unless the asset gives a non-zero duration.
            LeftTime = 36 ; //可接取时间
            if (ed.duration != 0)
                LeftTime = ed.duration; 

            // DefaultOption must not be null here. Only an empty result list is replaced, and the
            // replacement holds a single 无事发生 result.
            if (DefaultOption.results.Count == 0) //默认选项为空
            {
                //主线任务
                if (Index > 100_000 && Index < 200_000)
                {
                    // Indexes strictly between 100000 and 200000 get a failure text and no option
                    // name. All other events get the 无视 option.
                    DefaultOption = new EventOption(){
                        results = new List<EventResult>()
                        {
                            new EventResult()
                            {
                                type = EventResultTypes.无事发生,
                                extDes = "任务失败",
                                weight = 1
                            }
                        }
                    };
                }
                else
                {
                    DefaultOption = new EventOption()
                    {
                        optionName = "无视",
                        results = new List<EventResult>()
                        {
                            new EventResult()
                            {
                                type = EventResultTypes.无事发生,
                                weight = 1,
                                extDes = "无事发生"
                            }
                        }
                    };
                }
            }
        
            return this;
        }
        
        /// <summary>
        /// 获取任务的奖励
        /// </summary>
        /// <returns></returns>
        public string GetRewardStr()
        {
            // Every result counted below is neither 无事发生 nor rarer than this event's Rarity.
            string rewardStr = "任务奖励：";
            float weightSum = 0; //权重总和
            //筛选所有效果 对效果进行整理
            Dictionary<string, float> resultDict =new Dictionary<string, float>();
            foreach (var option in Options)
            {
                // Weights of 0 are set to 1 in the shared result, so every counted result has a
                // share. Within each option, the shares of its counted results add up to 1.
                int sum = 0;
                foreach (var result in option.results)
                {
                    if (result.type != EventResultTypes.无事发生 && result.rarity <= Rarity)
                    {
                        if (result.weight == 0)
                            result.weight = 1;
                        sum += result.weight;
                    }
                }

                foreach (var result in option.results)
                {
                    if (result.type != EventResultTypes.无事发生 && result.rarity <= Rarity)
                    {
                        // Results with the same type and addition share a key, so their shares add
                        // up across options. weightSum ends up as the number of options with at
                        // least one counted result.
                        float rate = (float)result.weight / (float)sum;
                        
                        // An addition of 0 counts as 1 in the key. 次级事件 is shown under 其他.
                        float base_value = result.addition == 0 ? 1 : result.addition;
                        string typeKey = result.type.ToString();
                        if (typeKey == "次级事件")
                            typeKey = "其他";
                        string trans_key = typeKey+"@"+base_value;
                        
                        resultDict.TryAdd(trans_key, 0);
                        resultDict[trans_key] += rate;
                        weightSum += rate;
                    }
                }
            }

            foreach (var result in resultDict)
            {
                // Each reward's rate is its average share over the options that count. Example:
                // option A has X with weight 3 and Y with weight 1, and option B has only X. Then
                // X is (0.75+1)/2 = 0.875, labelled 『高』, and Y is 0.125, labelled 『低』.
                float resultRate = result.Value/weightSum;
                string rateStr = "『极低』";
                string[] keySplit = result.Key.Split('@');
                if (resultRate > 0.9f)
                {
                    rateStr = "『极高』";
                }else if (resultRate > 0.7f)
                {
                    rateStr = "『高』";
                }else if (resultRate > 0.3f)
                {
                    rateStr = "『中』";
                }else if (resultRate > 0.1f)
                {
                    rateStr = "『低』";
                }

                // The display rarity is the addition times 1.8, truncated. An addition of 2
                // renders at rarity 3.
                int rarity = (int)(float.Parse(keySplit[1]) * 1.8);
                    
                rewardStr += GlobalData.Instance.RenderString(keySplit[0], rarity)+rateStr+"｜";
            }

            // Removes the trailing separator. If nothing is counted, only the prefix is returned.
            rewardStr = rewardStr.TrimEnd('｜');
            
            return rewardStr;
        }

    }
}
