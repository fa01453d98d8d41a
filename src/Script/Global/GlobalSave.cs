/*
 * Saves and restores GlobalData's game state with the ES3 library under the key "myData".
 * createStruct gathers GlobalData's members into a private SaveStruct. SaveGame writes it to the
 * autosave file and SaveGameFile to a separate manual-save file. LoadGame reads either file back
 * and LoadStruct assigns each saved member into GlobalData.
 */
using System.Collections.Generic;
using Script.Scene.Scroller;
using Script.Common;
using Script.Model;
using Script.UI;
using Script.UI.Scene;
using UnityEngine;

namespace Script.Global
{
    public class GlobalSave : Singleton<GlobalSave>
    {
        private readonly string _saveName = "xxSave.es3";
        private readonly string _saveFileName = "xxSaveFile.es3";
        /// <summary>
        /// Serialized shape of a save; LoadStruct reads back only the members that createStruct
        /// fills.
        /// </summary>
        private class SaveStruct
        {
            public Dictionary<int, Role> RoleIndex;
            public Dictionary<int, MenPai> MenPaiDic;
            public List<EventEntity> CurrentEvents;
            public List<Role> NewRoleList;
            public Dictionary<string, int> CommonInt;
            public TileInfo[,] Maps;
            public List<ItemBase> ItemList;
            public CommonSaveData CommonSave;
            public GlobalSaveData GlobalSave;

            public int settingSort;
            public int gameMode;

            public string userId;

            public Dictionary<int, int> levels;
            public int leftTime;
            public int CurBossId;
             public bool defeated;
        }

        /// <summary>
        /// Also records the PlayerPrefs "nickname", which is an empty string when unset. Returns
        /// null when CommonInt is null, which SaveGame treats as nothing to save.
        /// </summary>
        private SaveStruct createStruct()
        {
            var s = new SaveStruct();
            s.RoleIndex = GlobalData.Instance.RoleIndex;
            s.MenPaiDic = GlobalData.Instance.MenPaiDic;
            s.CurrentEvents = GlobalData.Instance.CurrentEvents;
            s.NewRoleList = GlobalData.Instance.NewRoleList;
            s.ItemList = GlobalData.Instance.ItemList;
            s.Maps = GlobalData.Instance.Maps;
            s.userId = PlayerPrefs.GetString("nickname");
            s.CommonInt = GlobalData.Instance.CommonInt;
            s.CommonSave = GlobalData.Instance.CommonSave;
            s.GlobalSave = GlobalData.Instance.GlobalSave;

            if (s.CommonInt != null)
                return s;
            return null;
        }

        /**
         * 存档
         */
        public void SaveGame()
        {
            var s = createStruct();
            // An empty or missing sect dictionary means no game is in progress, so the autosave is
            // skipped rather than overwritten.
            if (s == null || s.MenPaiDic == null || (s.MenPaiDic != null && s.MenPaiDic.Count == 0))
            {
                Debug.Log("门派数据为空，不保存");
                return;
            }

            ES3.Save("myData", createStruct(), _saveName);
        }

        /**
         * 存档文件
         */
        public void SaveGameFile()
        {
            
            // The flag blocks repeat manual saves; it is set before writing, so later calls only
            // show the toast until something clears it.
            if(GlobalData.Instance.CommonSave.SaveLimit)
            {
                GlobalUI.Instance.MainJs.ShowToast("每20年可保存一次");
                return;
            }

            GlobalData.Instance.CommonSave.SaveLimit = true;
            ES3.Save("myData", createStruct(), _saveFileName);
        }

        /// <summary>
        /// Replaces GlobalData's collections wholesale with the loaded ones, without merging.
        /// </summary>
        private void LoadStruct(SaveStruct save, bool old = false)
        {
            GlobalData.Instance.MenPaiDic = save.MenPaiDic;
            GlobalData.Instance.RoleIndex = save.RoleIndex;
            GlobalData.Instance.CurrentEvents = save.CurrentEvents;
            GlobalData.Instance.NewRoleList = save.NewRoleList;
            GlobalData.Instance.ItemList = save.ItemList;
            GlobalData.Instance.Maps = save.Maps;
            GlobalData.Instance.CommonInt = save.CommonInt;
            GlobalData.Instance.CommonSave = save.CommonSave;
            GlobalData.Instance.GlobalSave = save.GlobalSave;
        }

        public bool LoadGameFile()
        {
            return LoadGame(_saveFileName);
        }
        /**
        * 读档
        */
        public bool LoadGame(string saveName = "")
        {
            // An empty name selects the autosave file; LoadGameFile passes the manual-save name
            // instead.
            var p = saveName == "" ? _saveName : saveName;
            if (!ES3.KeyExists("myData", p))
            {
                Debug.Log("存档缺失");
                return false;
            }

            // Returns false, leaving GlobalData untouched, when the key is absent or the save has
            // no sect dictionary.
            var save = (SaveStruct) ES3.Load("myData", p);
            if (save?.MenPaiDic == null)
            {
                Debug.Log("门派数据缺失");
                return false;
            }

            LoadStruct(save);
            return true;
        }
    }
}
