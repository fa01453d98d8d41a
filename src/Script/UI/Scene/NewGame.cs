/*
 * Runs the new-game screen, where the player browses the preset sects, names their own sect, picks
 * a game mode and builds the starting world. Start preselects the player's current sect if one
 * exists. Next and LoadData cycle through MenPaiInfos and set the mode toggles from the saved
 * mode. BeginGame checks the name, resets GlobalData, creates every sect and the starting
 * inventory, then hides the screen. GoodBegin runs BeginGame behind a reward ad and then adds one
 * extra member with fixed high stats.
 */
using System;
using System.Collections.Generic;
using Script.Common;
using Script.Global;
using Script.UI;
using UnityEngine;
using UnityEngine.UI;
using Script.Model;

namespace Script.UI.Scene
{
    public class NewGame : BaseUI
    {
        public Text textDes;
        public Text textName;
        public InputField textFieldName;
        public ToggleGroup toggleGroup;
        /// <summary>
        /// Zero-based index into MenPaiInfos and into the preset name table; the matching sect id
        /// is this index plus 1000.
        /// </summary>
        private int chooseId = 0;
        private int menPaiCount = 0;
        void Start()
        {
            if (GlobalData.Instance.PlayerMenPaiId != 0 && GlobalData.Instance.MenPaiDic.ContainsKey(GlobalData.Instance.PlayerMenPaiId))
            {
                // Sect ids start at 1000, so a saved id of 1003 selects index 3.
                chooseId = GlobalData.Instance.PlayerMenPaiId - 1000;
                textFieldName.text = GlobalData.Instance.GetPlayerMenPai().Name;
            }
            menPaiCount = GlobalData.Instance.MenPaiInfos.Count;
            LoadData(chooseId);
        }

        public void BeginGame()
        {
            if (GlobalUI.Instance.LogScrollerJs != null)
            {
                GlobalUI.Instance.LogScrollerJs.ClearLog();
            }
            // An empty name stops here, before InitData, so the existing game data is left
            // untouched.
            if (textFieldName.text == "")
            {
                GlobalUI.Instance.TipJs.ShowAlert("请填写门派名称");
                return;
            }
            GlobalData.Instance.InitData();
            string[] names =
            {
                "幻岛",
                "无忧谷",
                "血煞殿",
                "幽冥府",
                "丹鼎阁",
                "器宗",
                "迦蓝",
                "五行门"
            };
            GlobalData.Instance.CommonInt["playerMenPaiId"] = chooseId + 1000;
            string playerMenPai = textFieldName.text;

            // Builds sects with ids 1000 to 1007. At index chooseId the typed name replaces the
            // preset name but ComeFrom keeps the preset one. For example, chooseId 2 gives sect
            // 1002 with the player's name and the third preset as its origin.
            for (int i = 0; i < 8; ++i)
            {
                string menpaiName = i == chooseId ? playerMenPai : names[i];
                var menpai = new MenPai()
                {
                    MemberList = new List<int>(),
                    Id = i + 1000,
                    Name = menpaiName,
                    ComeFrom = names[i],
                    LingShi = 1000,
                    YaoCao = 1000,
                    ShouDan = 1000
                };
                // The sect is registered in MenPaiDic before AddRandom is called, and its master
                // id is taken from the role that AddRandom returns.
                GlobalData.Instance.MenPaiDic.Add(menpai.Id, menpai);
                menpai.MasterId = menpai.AddRandom(1).RoleId;
            }

            // Two extra sects with IsShow false use the id constants on MenPai rather than the
            // 1000 range, so the loop above cannot collide with them.
            MenPai newMenPai = new MenPai()
            {
                MemberList = new List<int>(), Id = MenPai.NewRoleMenpaiID, Name = "新弟子",
                ComeFrom = "新弟子", IsShow = false
            };
            GlobalData.Instance.MenPaiDic.Add(newMenPai.Id, newMenPai);

            MenPai mozu = new MenPai()
            {
                MemberList = new List<int>(),
                Id = MenPai.MozuMenpaiID,
                Name = "魔族",
                ComeFrom = "魔族",
                IsShow = false
            };
            GlobalData.Instance.MenPaiDic.Add(mozu.Id, mozu);


            GlobalUI.Instance.MainJs.CheckInit();
            
            // SetGameMode must run before the branch below, because the starting inventory depends
            // on the mode it writes from the toggles.
            SetGameMode();
            
            // Casual mode adds an extra random member and the stronger starting items. It raises
            // each resource from 1000 to 5000 and sets friendship 20 on every other sect in
            // MenPaiDic, including the two hidden ones.
            if (GlobalData.Instance.CommonSave.GameMode == GameModeType.休闲)
            {
                GlobalUI.Instance.StoreHouseJs.AddEquipById(1201, 1);
                GlobalUI.Instance.StoreHouseJs.AddEquipById(1202, 1);
                GlobalUI.Instance.StoreHouseJs.AddEquipById(2201, 1);
                GlobalUI.Instance.StoreHouseJs.AddEquipById(2202, 1);
                GlobalUI.Instance.StoreHouseJs.AddEquipById(3201, 1);
                GlobalUI.Instance.StoreHouseJs.AddEquipById(3202, 1);

                GlobalUI.Instance.StoreHouseJs.AddConsumeItemById(1101, 10);
                GlobalUI.Instance.StoreHouseJs.AddConsumeItemById(1102, 10);
                GlobalUI.Instance.StoreHouseJs.AddConsumeItemById(1103, 10);

                GlobalUI.Instance.StoreHouseJs.AddPetById( 1001,2,1);
                GlobalUI.Instance.StoreHouseJs.AddPetById( 1002,2,1);

                GlobalData.Instance.GetPlayerMenPai().AddRandom(1,99502);
                GlobalData.Instance.GetPlayerMenPai().LingShi += 4000;
                GlobalData.Instance.GetPlayerMenPai().ShouDan += 4000;
                GlobalData.Instance.GetPlayerMenPai().YaoCao += 4000;

                foreach (var menP in GlobalData.Instance.MenPaiDic)
                {
                    if(menP.Key != GlobalData.Instance.PlayerMenPaiId)
                        menP.Value.Friendship = 20;
                }
            }
            else
            {

                // Normal mode gives two copies of each basic item, five consumables and two pets
                // at the lower value passed as the second argument, and it leaves resources at
                // 1000.
                GlobalUI.Instance.StoreHouseJs.AddEquipById(1101, 1);
                GlobalUI.Instance.StoreHouseJs.AddEquipById(1101, 1);
                GlobalUI.Instance.StoreHouseJs.AddEquipById(2101, 1);
                GlobalUI.Instance.StoreHouseJs.AddEquipById(2101, 1);
                GlobalUI.Instance.StoreHouseJs.AddEquipById(3101, 1);
                GlobalUI.Instance.StoreHouseJs.AddEquipById(3101, 1);

                GlobalUI.Instance.StoreHouseJs.AddConsumeItemById(1101, 5);
                
                GlobalUI.Instance.StoreHouseJs.AddPetById( 1001,1,1);
                GlobalUI.Instance.StoreHouseJs.AddPetById( 1002,1,1);
            }
            

            GlobalData.Instance.AddNewEvent(310001);
            Hide();
        }

        public void GoodBegin()
        {
            // BeginGame and the extra member run only inside the ad callback, so nothing changes
            // unless that callback fires.
            GlobalUI.Instance.AdJs.ShowRewardAdWithFuc(()=>
            {
                BeginGame();
                // This repeats BeginGame's empty-name guard, so the member is added only when
                // BeginGame got past it and built the sects.
                if (textFieldName.text != "")
                    AddGoodMember();
            });
        }

        /// <summary>
        /// Starts from a random role, then sets the four main attributes to 30 and the second set
        /// to 5. It replaces the features with one random pick from each of three pools;
        /// Random.Range with int arguments excludes the upper bound, so every index is valid. Two
        /// fixed skills are added, GenerateQiYun runs after the stats are set, and the role then
        /// joins the player's sect.
        /// </summary>
        private void AddGoodMember()
        {
            Role role = new Role();
            role.GenerateRandomToRoleIndex();
            
            role.LingQiao = role.WuXing = role.TiZhi = role.QiLi = 30;
            role.LingQiao2 = role.WuXing2 = role.TiZhi2 = role.QiLi2 = 5;
            role.FeatureIds = new List<int>();
            int[] wunengxian = { 5009, 5010, 5005, 4018};
            role.FeatureIds.Add(wunengxian[UnityEngine.Random.Range(0, wunengxian.Length)]);
            int[] wuguan = { 4001, 4004, 4013, 4003, 3008 };
            role.FeatureIds.Add(wuguan[UnityEngine.Random.Range(0, wuguan.Length)]);
            int[] minjie = { 3015, 3035, 3032, 3007 };
            role.FeatureIds.Add(minjie[UnityEngine.Random.Range(0, minjie.Length)]);
            role.SkillIds.Add(2105);
            role.SkillIds.Add(3102);
            role.GenerateQiYun();
            GlobalData.Instance.GetPlayerMenPai().Join(role, false);
        }
        
        public void Next(int type)
        {
            // A type of 1 moves forward and any other value moves back, wrapping at both ends.
            // With a count of 8, index 7 goes to 0 and index 0 goes to 7.
            if (type == 1)
            {
                ++chooseId;
                if (chooseId == menPaiCount)
                {
                    chooseId = 0;
                }
            }
            else
            {
                --chooseId;
                if (chooseId == -1)
                {
                    chooseId += menPaiCount;
                }
            }
            
            LoadData(chooseId);
        }

        public void LoadData(int mid)
        {
            // mid must be a valid index into MenPaiInfos; Start and Next keep it between 0 and the
            // count minus 1.
            MenPaiInfo menpaiInfo = GlobalData.Instance.MenPaiInfos[mid];
            textDes.text = menpaiInfo.Des;
            textName.text = menpaiInfo.Name;
            GameModeType gameMode = GlobalData.Instance.CommonSave.GameMode;
            // Toggles are only switched on here. A saved mode other than these two leaves every
            // toggle as it was.
            foreach (var toggle in toggleGroup.GetComponentsInChildren<Toggle>())
            {
                if (gameMode == GameModeType.休闲 && toggle.name == "T1")
                {
                    toggle.isOn = true;
                }
                
                if (gameMode == GameModeType.普通 && toggle.name == "T2")
                {
                    toggle.isOn = true;
                }
            }
        }

        //通过控件设置游戏模式
        private void SetGameMode()
        {
            var toggles = toggleGroup.GetComponentsInChildren<Toggle>();

            // The first toggle that is on decides the mode: T1 sets casual and any other name sets
            // normal. If no toggle is on, the saved mode stays unchanged.
            foreach (var toggle in toggles)
            {   
                if (toggle.isOn)
                {
                    if (toggle.name == "T1")
                    {
                        GlobalData.Instance.CommonSave.GameMode = GameModeType.休闲;
                        return;
                    }
                    else
                    {
                        GlobalData.Instance.CommonSave.GameMode = GameModeType.普通;
                        return;
                    }
                }
            }
        }
        
        
        public void ShowGameModTip()
        {
            // Static rich-text help comparing the two modes, shown through the shared tip panel.
            GlobalUI.Instance.TipJs.ShowLongTip("<color=brown><size=40>休闲模式</size></color>" +
                                                "\n1、开局附送强力弟子，自带宠物" +
                                                "\n2、更多的基础资源" +
                                                "\n3、更好的开局装备" +
                                                "\n4、其他门派不会自动强化" +
                                                "\n5、剧情最高到达魔族结束" +
                                                "\n6、初始其他门派友好度20，降低被突袭概率" +
                                                "\n\n<color=brown><size=40>普通模式</size></color>" +
                                                "\n1、基础开局资源" +
                                                "\n2、其他门派每隔一段时间会自动强化" +
                                                "\n3、达到一定条件后，重新开始可获得仙石奖励（开发中）" +
                                                "\n4、可定制开局弟子（开发中）" +
                                                "\n6、更多的剧情\n");
        }
    }
}
