/*
 * Pairs two members of the player's sect, either as partners (_type 1) or as master and pupil
 * (_type 2). ShowByType picks the sub-panel. SelectRole opens the member list and fills role1 or
 * role2 with the pick. BtnYesClick then links the pair through BanLv or BaiShi. Reset clears both
 * slots after a successful link or when the mode changes.
 */
using Script.Common;
using Script.Global;
using Script.Model;
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI.Scene
{
    public class Relation : BaseUI
    {
        public Button btnRole1;
        public Button btnRole2;
        public GameObject jieJunPanel;
        public GameObject baiShiPanel;
        /// <summary>
        /// Current mode: 1 shows the partner panel and 2 shows the master and pupil panel;
        /// BtnYesClick dispatches on it.
        /// </summary>
        private int _type = 1;
        private Role role1;
        private Role role2;
        public void ShowByType(int type)
        {
            // Selections are cleared only when the mode changes, so reopening the same mode keeps
            // the earlier picks.
            if (type != _type)
                Reset();
            _type = type;
            jieJunPanel.gameObject.SetActive(false);
            baiShiPanel.gameObject.SetActive(false);

            switch (type)
            {
                case 1:
                    jieJunPanel.gameObject.SetActive(true);
                    break;
                
                case 2:
                    baiShiPanel.gameObject.SetActive(true);
                    break;
            }
            Show();
        }

        public void SelectRole(int type)
        {
            MemberListType listType = MemberListType.男方;
            // Buttons pass 1 or 2. In master mode these shift to 3 or 4, so one switch covers both
            // modes. Slot role1 holds the male side or the master, and role2 holds the female side
            // or the pupil.
            if (_type == 2)
            {
                type = type + 2;
            }
            
            switch (type)
            {
                
                case 1:
                    listType = MemberListType.男方;
                    break;
                
                case 2:
                    listType = MemberListType.女方;
                    break;
                
                case 3:
                    listType = MemberListType.师傅;
                    break;
                
                case 4:
                    listType = MemberListType.徒弟;
                    break;
                
            }
            GlobalUI.Instance.MemberListJs.ShowByType(listType, GlobalData.Instance.PlayerMenPaiId, ((myRole) =>
            {
                switch (type)
                {
                    case 1:
                    case 3:
                        // A member already in the other slot is rejected and this slot keeps its
                        // previous choice; the member list is hidden in every case.
                        if (role2 != null && role2.RoleId == myRole.RoleId)
                        {
                            GlobalUI.Instance.TipJs.ShowAlert("师傅/徒弟不能相同");
                        }
                        else
                        {
                            role1 = myRole;
                            btnRole1.GetComponentInChildren<Text>().text = myRole.Name;
                        }
                        break;
                    case 2:
                    case 4:
                        if (role1 != null && role1.RoleId == myRole.RoleId)
                        {
                            GlobalUI.Instance.TipJs.ShowAlert("师傅/徒弟不能相同");
                        }
                        else
                        {
                            role2 = myRole;
                            btnRole2.GetComponentInChildren<Text>().text = myRole.Name;
                        }
                        break;
                }
                GlobalUI.Instance.MemberListJs.Hide();
            }));
        }

        public void BtnYesClick()
        {
            switch (_type)
            {
                case 1:
                    BanLv();
                    break;
                
                case 2:
                    BaiShi();
                    break;
            }
        }

        private void Reset()
        {
            role1 = null;
            role2 = null;
            btnRole1.GetComponentInChildren<Text>().text = "选择";
            btnRole2.GetComponentInChildren<Text>().text = "选择";
        }
        public void BaiShi()
        {
            if (role1 == null || role2 == null)
            {
                GlobalUI.Instance.TipJs.ShowAlert("请选择师傅/徒弟");
                return;
            }

            // The pupil is first removed from the pupil list of the old master, when that master
            // is found in RoleIndex, so one pupil is not listed under two masters.
            if (GlobalData.Instance.RoleIndex.TryGetValue(role2.Master, out var oldMaster))
                oldMaster.Pupils.Remove(role2.RoleId);
            role1.Pupils.Add(role2.RoleId);
            role2.Master = role1.RoleId;
            
            GlobalUI.Instance.TipJs.ShowAlert("成功结为师徒");
            Reset();
        }
        
        public void BanLv()
        {
            if (role1 == null || role2 == null)
            {
                GlobalUI.Instance.TipJs.ShowAlert("请选择男/女方");
                return;
            }

            // Each role's old spouse has its link cleared only if that link still points back at
            // this role. The two roles are then linked to each other.
            if (GlobalData.Instance.RoleIndex.TryGetValue(role1.Spouse, out var oldSpouse1) && oldSpouse1.Spouse == role1.RoleId)
                oldSpouse1.Spouse = 0;
            if (GlobalData.Instance.RoleIndex.TryGetValue(role2.Spouse, out var oldSpouse2) && oldSpouse2.Spouse == role2.RoleId)
                oldSpouse2.Spouse = 0;
            role1.Spouse = role2.RoleId;
            role2.Spouse = role1.RoleId;
            GlobalUI.Instance.TipJs.ShowAlert("成功结为道侣");
            Reset();
        }
    }
}
