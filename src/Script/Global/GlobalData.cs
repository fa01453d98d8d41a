/**全局变量**/

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Script.Battle;
using Script.Common;
using Script.Model;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using Script.OdinEditor.OdinAssets.Scripts.Event;
using Script.OdinEditor.OdinAssets.Scripts.Items;
using Script.Scene.Scroller;
using Script.UI;
using Script.UI.Scene;
using Script.UI.Scroller.Controller;
using UnityEngine;
using UnityEngine.UI;

namespace Script.Global
{
    /// <summary>
    /// Game-wide singleton state with three kinds of members. Runtime collections are rebuilt by
    /// InitData or replaced wholesale when GlobalSave.LoadStruct loads a save. Asset tables keyed
    /// by index are filled once by LoadResources. Fixed tables drive rich-text colours and numeric
    /// limits.
    /// </summary>
    public class GlobalData : Singleton<GlobalData>
    {
        /// <summary>
        /// Maps each role ID handed out by AddRole to its role; SetWorldLevel scans every entry.
        /// </summary>
        public Dictionary<int, Role> RoleIndex;
        public Dictionary<int, MenPai> MenPaiDic;

        public List<EventEntity> CurrentEvents;
        public List<ItemBase> ItemList;
        public List<Role> NewRoleList;

        /// <summary>
        /// Named integer counters that InitData seeds with "maxRoleId", "month", the world level
        /// and "playerMenPaiId"; WorldLv and PlayerMenPaiId read keys from it, so they fail until
        /// InitData or a load has run.
        /// </summary>
        public Dictionary<string, int> CommonInt;
        /// <summary>
        /// Keyed by the IDs 1 to 9 given in LoadResources; Add throws on a repeated ID, so
        /// LoadResources can only run once per instance.
        /// </summary>
        public Dictionary<int, Sprite> PreloadSprite = new Dictionary<int, Sprite>();
        public CommonSaveData CommonSave;
        public GlobalSaveData GlobalSave;
        public List<Role> CurRoles;
        private const string CommonIntWorldLevel = "worldLevel";
        public TileInfo[,] Maps;
        public bool StopTime = false;
        public bool BeforeTimeStatus;
        public bool BattleListIsOpen;
        public float MonthTime = 1.5f;
        public Role CurEquipChooseRole;
        public Role CurLearnRole;

        //全局数据
        public readonly Dictionary<int, RoleSkill> PreloadSkill = new Dictionary<int, RoleSkill>();
        /// <summary>
        /// Each preload dictionary is keyed by the asset's own index field, and LoadResources fills
        /// them all in one pass.
        /// </summary>
        public Dictionary<int, EventData> PreloadEvent = new();
        public Dictionary<int, RoleFeature> PreloadFeature = new();
        public Dictionary<int, RolePetData> PreloadPet = new();
        public Dictionary<int, EquipData> PreloadEquip = new();
        public Dictionary<int, RoleData> PreloadRole = new();
        public Dictionary<int, ConsumableItemData> PreloadConsumableItem = new Dictionary<int, ConsumableItemData>();
        /// <summary>
        /// InitShenShou registers each of these IDs in the new boss data with level 4.
        /// </summary>
        public List<int> BossIdList = new List<int>()
        {
            99900,
            99901,
            99902
        };
        public int WorldLv => CommonInt[CommonIntWorldLevel];
        public int PlayerMenPaiId => CommonInt["playerMenPaiId"];
        /// <summary>
        /// Indexed by a non-negative level in RenderString, so valid levels are 0 to 10 and level
        /// 11 or more throws.
        /// </summary>
        private readonly string[] _levelColor = {"#D3D3D3","#FFFFFF", "#00FF00", "#1E90FF", "#A020F0", "#FFFF00",
            "#FF0000","#EEC900","#FF69B4","#00FFFF","#00FFFF"};

        /// <summary>
        /// Used by RenderString for negative levels through Math.Abs, so only -1 to -3 are valid
        /// and -4 throws.
        /// </summary>
        private readonly string[] _levelColor2 ={ "#7B7B7B","#7B7B7B", "#791B4F", "#6311A4" };

        public int[] upChance = { 50, 40, 30, 20, 10, 5, 3, 100, 100,100};

        public readonly int[] MaxYear = {0,200, 400, 600, 800, 1000, 2000,4000,8000};
        /// <summary>
        /// Holds 37 entries (indices 0 to 36); read through GetMaxLingQi, which scales the higher
        /// tiers.
        /// </summary>
        public int[] MaxLingQi =
        {
            0,
            1000, 2000, 3000, 4000, 2000, 4000, 6000, 8000,
            4000,8000,12000,16000, 6000, 12000, 18000, 24000, 8000, 16000, 24000, 32000, 10000, 20000,
            30000, 40000, 12000, 24000, 36000, 48000, 14000, 28000, 42000, 84000, 16000, 32000, 48000,
            100000
        };
        public Dictionary<SkillElement, string> ElementColor = new()
        {
            {SkillElement.土,"#b36d41"},
            {SkillElement.无,"#ffffff"},
            {SkillElement.水,"#afdfe4"},
            {SkillElement.火,"#f15a22"},
            {SkillElement.雷,"#9b95c9"},
            {SkillElement.风,"#72baa7"},
        };

        public Dictionary<int,MenPaiInfo> MenPaiInfos = new Dictionary<int, MenPaiInfo>()
        {
            {0,new MenPaiInfo()
            {
                Mid = 0,Name = "幻岛",
                Des = "幻岛，以闪避术而著称于世。自古以来，修仙者们一直在探索如何提高自己的战斗能力，而闪避术无疑是其中一个极其重要的技能。在幻岛门派中，每一个弟子都被训练成为闪避高手，拥有超凡的躲避能力" +
                      "\n\n<color=#FB8309>门派特性</color>：战斗中拥有8%额外闪避加成"
            }
            },
                        {1,new MenPaiInfo()
            {
                Mid = 1,Name = "无忧谷",
                Des = "无忧谷是一个比较温和的修仙门派，他们注重的是修炼之外的交流和合作。相比于其他门派，无忧谷更容易维持与其他门派的关系，并且也更加注重门派内部的和谐，性格大多乐天开朗。" +
                      "\n\n<color=#FB8309>门派特性</color>：气运+1"
            }
            },
                        {2,new MenPaiInfo()
            {
                Mid = 2,Name = "血煞殿",
                Des = "血煞殿，是一个以战斗为主的门派，修仙血煞秘术可以在战斗胜利后汲取灵气，而且越是凶险的战斗越是嗜血。这种修炼方式让许多人望而生畏，但也吸引了大批热血青年加入其中。" +
                      "\n\n<color=#FB8309>门派特性</color>：战斗胜利后，汲取对手一定的灵气"
            }
            },
                        {3,new MenPaiInfo()
            {
                Mid = 3,Name = "幽冥府",
                Des = "幽冥府是一个非常神秘而又强大的修仙门派，他们的特点是能够在战斗中学习对方的法术。这种能力不仅让他们在战斗中具备了非常强大的适应性和灵活性，也让他们在修仙界中备受瞩目和尊敬。"+
                      "\n\n<color=#FB8309>门派特性</color>：拥有额外的法术位，战斗后有8%概率掌握对方一个法术，最多不超过3阶"
            }
            },
                        {4,new MenPaiInfo()
            {
                Mid = 4,Name = "丹鼎阁",
                Des = "丹鼎阁是一个擅长炼丹的修仙门派，他们以炼丹效率和成功率较高著称。丹鼎阁的弟子们都是炼丹的高手，他们的炼丹技术已经达到了非常高的水平，能够炼制出许多稀有的丹药。" +
                      "\n\n<color=#FB8309>门派特性</color>：炼丹等级提升2，炼丹效率提升20%，有独家的炼丹配方"
            }
            },
                        {5,new MenPaiInfo()
            {
                Mid = 5,Name = "器宗",
                Des = "器宗是一个专注于炼器的修仙门派，他们拥有非常高超的炼器技术，炼器效率和成功率较高。器宗的弟子们被称为“炼器师”，他们可以制作出各种高品质的器物。" +
                      "\n\n<color=#FB8309>门派特性</color>：炼器等级提升2，炼器效率提升20%，更高几率炼制高品阶装备"
            }
            },
                        {6,new MenPaiInfo()
            {
                Mid = 6,Name = "迦蓝",
                Des = "迦蓝，是一个历史悠久的修仙门派，以培育资质高的弟子而闻名于世。自古以来，修仙者一直在探索着如何提升自己的修为，而资质便是其中最为关键的因素之一。而在迦蓝门派，通过一套独特的培养体系，能够让每一个弟子都拥有获得高资质的机会。" +
                      "\n\n<color=#FB8309>门派特性</color>：培育后代弟子更高几率获得超越父母的资质"
            }
            },
            {7,new MenPaiInfo()
            {
                Mid = 7,Name = "五行门",
                Des = "五行门是一支以五行属性为核心的修仙门派，他们擅长发挥五种属性的效果，提升自身实力和能力。每一种属性都有其独特的特点和能力，而五行门的弟子们能够将这些属性发挥到极致。 " +
                      "\n\n<color=#FB8309>门派特性</color>：提升属性伤害加成"
            }
            },
        };
        public static int DailyEventMaxNum = 15;
        public static int CanDoEventMaxNum = 5;

        /// <summary>
        /// Levels up to 8 return the table value, 9 to 16 double it, and 17 or more triple it:
        /// level 9 gives 4000 × 2 = 8000, and level 17 gives 8000 × 3 = 24000. Levels outside 0 to
        /// 36 throw.
        /// </summary>
        public int GetMaxLingQi(int level)
        {
            if (level > 16)
            {
                return MaxLingQi[level] * 3;
            }
            else if (level > 8)
            {
                return MaxLingQi[level] * 2;
            }
            return MaxLingQi[level];
        }


        /// <summary>
        /// Looks up the ID stored under "playerMenPaiId", so MenPaiDic must already contain that
        /// ID; InitData leaves the dictionary empty.
        /// </summary>
        public MenPai GetPlayerMenPai()
        {
            return MenPaiDic[PlayerMenPaiId];
        }

        public MenPai GetMenPaiById(int mid)
        {
            return MenPaiDic[mid];
        }

        /// <summary>
        /// Wraps the text in a rich-text color tag; lv 2 uses _levelColor[2] and lv -2 uses
        /// _levelColor2[2].
        /// </summary>
        public string RenderString(string info, int lv)
        {
            if (lv >= 0)
                return "<color=" + _levelColor[lv] + ">" + info + "</color>";
            return "<color=" + _levelColor2[Math.Abs(lv)] + ">" + info + "</color>";
        }

        public string RenderElementString(SkillElement ele)
        {
            // The dictionary indexer throws for any element not listed in ElementColor.
            return "<color=" + ElementColor[ele] + ">" + ele.ToString() + "</color>";
        }

        /// <summary>
        /// Colours a star glyph by quality and the text by rarity, so both values must fit
        /// RenderString's ranges.
        /// </summary>
        public string RenderEquipString(string info, int quality, int rarity)
        {
            return RenderString("✦", quality) + " " + RenderString(info, rarity);
        }

        //加载资源
        private void LoadSprite(string path, int id)
        {
            // The sprite spans the whole texture with pivot (0,0), the bottom-left corner; a
            // missing texture makes t null and t.width throws.
            var t = Resources.Load<Texture2D>(path);
            Sprite newSprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2());
            PreloadSprite.Add(id, newSprite);
        }

        /// <summary>
        /// Builds sprites 1 to 9 from fixed paths, then loads every ScriptableObject under
        /// "ScriptObject". Each asset is sorted by its runtime type into the matching preload
        /// dictionary. Assets of other types are ignored, and two assets of one type with the same
        /// index make Add throw.
        /// </summary>
        public void LoadResources()
        {
            LoadSprite("UI/cloth", 1);
            LoadSprite("UI/jian", 2);
            LoadSprite("UI/taiji", 3);
            LoadSprite("UI/book", 4);
            LoadSprite("UI/juan", 5);
            LoadSprite("UI/yao", 6);
            LoadSprite("UI/water", 7);
            LoadSprite("UI/icon/pet", 8);
            LoadSprite("UI/icon/stone", 9);
            object[] objLst = Resources.LoadAll<ScriptableObject>("ScriptObject");
            foreach (var obj in objLst)
            {
                // An asset lands in the first case whose type it matches.
                switch (obj)
                {
                    case RoleSkill data:
                    {
                        PreloadSkill.Add(data.index, data);
                        break;
                    }
                    case EventData data:
                    {
                        PreloadEvent.Add(data.index, data);
                        break;
                    }
                    case RoleFeature data:
                    {
                        PreloadFeature.Add(data.index, data);
                        break;
                    }
                    case RolePetData data:
                    {
                        PreloadPet.Add(data.index, data);
                        break;
                    }
                    case EquipData data:
                    {
                        PreloadEquip.Add(data.index, data);
                        break;
                    }
                    case RoleData data:
                    {
                        PreloadRole.Add(data.index, data);
                        break;
                    }
                    case ConsumableItemData data:
                    {
                        PreloadConsumableItem.Add(data.index, data);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Logs an error and returns false for an unknown pet ID, so callers can skip it.
        /// </summary>
        public bool CheckPet(int id)
        {
            if (PreloadPet.ContainsKey(id) == false)
            {
                GlobalUI.Instance.ShowError("宠物异常：" + id);
                return false;
            }

            return true;
        }


        /// <summary>
        /// Resets all run state for a new game. GlobalSave is kept if it already exists. maxRoleId
        /// starts at 10, so the first AddRole returns 11. InitShenShou must come after CommonSave
        /// is created, because it writes into CommonSave.BossData.
        /// </summary>
        public void InitData()
        {
            MenPaiDic = new Dictionary<int, MenPai>();
            RoleIndex = new Dictionary<int, Role>();
            CurrentEvents = new List<EventEntity>();
            NewRoleList = new List<Role>();
            ItemList = new List<ItemBase>();
            CommonSave = new CommonSaveData()
            {
                SortType = MemberListSortType.总先天资质
            };
            if (GlobalSave == null)
                GlobalSave = new GlobalSaveData();
            CommonInt = new Dictionary<string, int>
            {
                {
                    "maxRoleId", 10
                },
                {
                    "month", 0
                },
                {
                    CommonIntWorldLevel, 1
                },
                {
                    "playerMenPaiId", 0
                },
            };
            InitShenShou();
        }


        /// <summary>
        /// Replaces any earlier boss data and gives each ID in BossIdList level 4; a duplicate ID
        /// in the list would make Add throw.
        /// </summary>
        private void InitShenShou()
        {
            CommonSave.BossData = new WorldBossData();
            CommonSave.BossData.Init();
            foreach (var a in BossIdList)
            CommonSave.BossData.levels.Add(a,4);
        }
        /// <summary>
        /// Only ItemList is created here; every other collection stays null until InitData or a
        /// load assigns it.
        /// </summary>
        public GlobalData() => this.ItemList = new List<ItemBase>();

        //添加一个弟子
        public int AddRole(Role r)
        {
            // The counter is bumped before use, so IDs are never reused. If the new ID is already
            // a key, Add throws and the catch recurses, bumping again. For example, with maxRoleId
            // 10 and key 11 taken, the role gets 12.
            CommonInt["maxRoleId"]++;
            try
            {
                RoleIndex.Add(CommonInt["maxRoleId"], r);
                r.RoleId = CommonInt["maxRoleId"];
            }
            catch (Exception e)
            {
                AddRole(r);
                r.RoleId = CommonInt["maxRoleId"];
            }

            return CommonInt["maxRoleId"];
        }


        /**
         * 修改世界等级
         */
        public void SetWorldLevel()
        {
            // Averages Lv over roles whose MenPaiId is 1000 to 1008, using integer division:
            // levels 3, 4 and 4 give 11 / 3 = 3. The world level is only ever raised; with no such
            // roles the average is 0, which never raises it.
            var total = 0;
            var count = 0;
            foreach (var p in RoleIndex)
            {
                if (p.Value.MenPaiId >= 1000 && p.Value.MenPaiId < 1009)
                {
                    total += p.Value.Lv;
                    count++;
                }
            }

            var newWorldLevel = count == 0 ? 0 : total / count;
            if (CommonInt[CommonIntWorldLevel] < newWorldLevel)
                CommonInt[CommonIntWorldLevel] = newWorldLevel;
        }

        /**
         * 获取可住房数量
         */
        public int GetMaxHouseNum()
        {
            return 50;
        }


        /**
         * 收到新弟子加入
         */
        public void AddNewList(Role role)
        {
            // Newest arrivals go to the front. Because only one role is added per call, removing
            // index 15 keeps the 15 newest and drops the oldest.
            role.MenPaiId = MenPai.NewRoleMenpaiID;
            NewRoleList.Insert(0, role);
            if (NewRoleList.Count > 15)
                NewRoleList.RemoveAt(15);
        }

        public int GetBuildingCost(int curLv)
        {
            // Cost is curLv² × 10000 + 10000, halved below level 3: level 2 gives 50000 / 2 =
            // 25000, and level 3 gives 100000.
            var total = (int)Math.Pow(curLv, 2) * 10000 + 10000;
            if (curLv < 3)
                total /= 2;
            return total;
        }

        public void AddNewEvent(int id,int rarity = 0)
        {
            // Throws if id is not a preloaded event.
            var newEvent = new EventEntity().NewEvent(PreloadEvent[id],rarity);
            CurrentEvents.Add(newEvent);
        }

        /**
         * 获取过滤后的列表
         */
       public List<int> GetListFilter<T>(Dictionary<int, T> data, Func<T, bool> filter = null)
        {
            // Returns keys whose value passes the filter, or every key when the filter is null, in
            // dictionary enumeration order.
            var res = new List<int>();
            foreach (var (k, v) in data)
            {
                if (filter == null || filter(v))
                    res.Add(k);
            }

            return res;
        }
        public List<List<int>> GetAllPreloadList<T>(Dictionary<int, T> data,Func<T, int> getRarityFunc, Func<T, bool> filter = null)
        {
            // Nine buckets indexed directly by rarity. Rarity 0 or below is skipped, so bucket 0
            // stays empty. Rarity 9 or above throws ArgumentOutOfRangeException.
            var res = new List<List<int>>
            {
                new List<int>(),
                new List<int>(),
                new List<int>(),
                new List<int>(),
                new List<int>(),
                new List<int>(),
                new List<int>(),
                new List<int>(),
                new List<int>(),
            };
            foreach (var (k, v) in data)
            {
                var r = getRarityFunc(v);
                if (filter == null || filter(v))
                {
                    if (r>=1)
                    {
                        res[r].Add(k);
                    }
                }
            }

            return res;
        }
        public Equip GetRandomStrengthEquipByRarity(int rarity, EquipPart part = EquipPart.全部, int strength = 0, int quality = 1)
        {
            
            // Collects equipment with exactly this rarity, taking every part when part is 全部.
            // Random.Range with integers excludes the upper bound, so the pick is uniform over the
            // list. An empty list makes the index access throw.
            var list = new List<EquipData>();
            foreach (var (_, v) in PreloadEquip)
            {
                if (part == EquipPart.全部 || v.equipPart == part)
                {
                    if (v.itemRarity == rarity)
                    {
                        list.Add(v);
                    }
                }
            }
            var equip = new Equip();
            equip.Load(list[UnityEngine.Random.Range(0, list.Count)],quality);
            equip.Upgrade(strength);
            return equip;
        }

        public void AddXianShi(int x)
        {
            // Forwards to GlobalSave, so InitData or a load must have set it first.
            GlobalSave.AddXianShi(x);
        }

        public List<RolePetData> GetPetDataList()
        {
            // Pets with index 0 or below are left out.
            var list = new List<RolePetData>();
            foreach (var (_, v) in PreloadPet)
            {
                if(v.index>0)
                    list.Add(v);
            }

            return list;
        }
    }
}
