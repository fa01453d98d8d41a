/*
 * Holds the shared save state for one game: mode, level cap, market stock, member sort order,
 * progress and queues for two crafting lines (LianQi and LianDan), MoZu progress, learned
 * blueprint and recipe ids, building levels, world boss data, daily events with their counters,
 * and a main-line event flag. Most fields have starting values, so a new instance works as a fresh
 * save.
 */
using System.Collections.Generic;
using Script.Common;

namespace Script.Model
{
    public class CommonSaveData
    {
        public GameModeType GameMode;
        /// <summary>
        /// The field: target puts ES3Serializable on the property's backing field, so Easy Save 3
        /// stores LvLimit even though it is an auto-property.
        /// </summary>
        [field: ES3Serializable]
        public int LvLimit { get; set; } //等级限制 不能超过这里
        public List<MarketItem> MarketList;
        public MemberListSortType SortType = MemberListSortType.无;
        
        public int LianQiId = 0; //炼器id
        public int LianQiProgress = 0; //炼器进度
        public List<int> LianQiList = new List<int>();

        public bool SaveLimit = false; //是否保存等级限制
        
        //炼丹
        public int LianDanId = 0; //炼丹 id
        public int LianDanProgress = 0; //炼丹进度
        public List<int> LianDanList = new List<int>();
        
        //魔族 进度
        public int CurMoZuLevel = 0;
        public int CurMoZuProgress = 0;
        
        /// <summary>
        /// Both dictionaries map an int key to the ids learned under it; a key with no entry means
        /// nothing is learned there yet.
        /// </summary>
        public Dictionary<int, List<int>> EquipTuZhiIdList = new Dictionary<int, List<int>>() ; //装备图纸 已掌握
        public Dictionary<int, List<int>> DanTuZhiIdList = new Dictionary<int, List<int>>() ; //丹方 已掌握
        
        /// <summary>
        /// A new save starts with all four buildings at level 1, so code that reads them can index
        /// these keys without checking first.
        /// </summary>
        public Dictionary<BuildingType, int> BuildingLv = new Dictionary<BuildingType, int>() { { BuildingType.门派, 1 }, { BuildingType.炼器, 1 }, { BuildingType.炼丹, 1 }, { BuildingType.仓库, 1 } };
        
        public WorldBossData BossData;
        
        public List<EventEntity> DailyEvents = new List<EventEntity>();
        public int CurDailyEventsCount = 0;
        public int CurChallengeCount = 0;

        //主线事件标志位
        public int MainEventFlag = 0;
    }
}
