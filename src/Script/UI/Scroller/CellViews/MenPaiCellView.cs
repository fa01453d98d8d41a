/*
 * Shows one sect's rank, power, relations, headcount and resources, and offers actions on it
 * depending on the list it appears in. SetData first hides every action button, then enables a set
 * for the MenPaiListType. In 查看 mode the four actions appear on other sects. In 出战 mode a choose
 * button appears, labelled one way for the player's own sect and another way for others. TuXi,
 * LueDuo and Challenge do not act at once: they open a sect or member picker, run the action in
 * its callback, then hide the picker. BtnChooseOnClick hands the sect to the mySelect callback.
 */
using Script.Common;
using Script.Global;
using Script.Model;
using Script.Scene.Scroller;
using UnityEngine;
using UnityEngine.UI;

namespace Script.UI.Scroller.CellViews
{
    public class MenPaiCellView : BaseCellView
    {
        public Text textMenPaiName;
        public Text textRank;
        public Text textZhanLi;
        public Text textFriendship;
        public Text textSurrender;
        public Text textRoleNum;
        public Text textLingShi;
        public Text textShouDan;
        public Text textYaoCao;
        public Button btnTuXi;
        public Button btnLueDuo;
        public Button btnTiaoZhan;
        public Button btnZengYu;
        public Button btnChoose;
        private MenPai _data;
        public SelectMenPai mySelect;

        public void HideAll()
        {
            btnTuXi.gameObject.SetActive(false);
            btnLueDuo.gameObject.SetActive(false);
            btnTiaoZhan.gameObject.SetActive(false);
            btnZengYu.gameObject.SetActive(false);
            btnChoose.gameObject.SetActive(false);
        }
        public void SetData(MenPai data, MenPaiListType type)
        {
            // Cells are reused, so buttons enabled by a previous bind are cleared before this bind
            // chooses its own.
            HideAll();
            _data = data;
            textMenPaiName.text = data.Name;
            textRank.text = data.Rank.ToString();
            textZhanLi.text = data.ZhanLi.ToString();
            textFriendship.text = "友好：" + data.Friendship;
            textSurrender.text = "臣服：" + data.Surrender;
            textRoleNum.text = "人数：" + data.MemberList.Count;
            textLingShi.text = "灵石：" + data.LingShi;
            textShouDan.text = "兽丹：" + data.ShouDan;
            textYaoCao.text = "药草：" + data.YaoCao;
            switch (type)
            {
                case MenPaiListType.查看:
                    // The player's own sect gets none of the four action buttons.
                    if (!_data.IsPlayer())
                    {
                        btnTuXi.gameObject.SetActive(true);
                        btnLueDuo.gameObject.SetActive(true);
                        btnTiaoZhan.gameObject.SetActive(true);
                        btnZengYu.gameObject.SetActive(true);
                    }

                    break;
                case MenPaiListType.出战:
                    btnChoose.gameObject.SetActive(true);
                    if (_data.IsPlayer())
                    {
                        btnChoose.gameObject.GetComponentInChildren<Text>().text = "出战";
                    }
                    else
                    {
                        btnChoose.gameObject.GetComponentInChildren<Text>().text = "派遣";
                    }
                    break;
            }

        }


        public void TuXi()
        {
            // The target id is copied before the picker opens, so the callback acts on the sect
            // this cell showed when it was clicked.
            var targetMenPaiId=_data.Id;
            GlobalUI.Instance.MenPaiListJs.ShowListByType(MenPaiListType.出战,
                delegate(MenPai mp)
                {
                    // If the player's own sect is chosen, it runs TuXi itself; any other chosen
                    // sect is sent through SendTuXi against the target.
                    if (mp.IsPlayer())
                    {
                        mp.TuXi(targetMenPaiId);
                    }
                    else
                    {
                        mp.SendTuXi(targetMenPaiId);
                    }
                    
                    GlobalUI.Instance.MenPaiListJs.Hide();
                }
            );
        }

        public void LueDuo()
        {
            GlobalUI.Instance.MemberListJs.ShowByType(MemberListType.出战, GlobalData.Instance.PlayerMenPaiId,
                delegate(Role myRole)
                {

                        // Unlike TuXi, this callback reads _data.Id when the role is picked, not
                        // when the button is clicked.
                        GlobalData.Instance.GetPlayerMenPai().LueDuo(myRole, _data.Id);
                        GlobalUI.Instance.MemberListJs.Hide();
                    
                });
        }

        public void Challenge()
        {
            // The cap is checked when the picker opens, but the count rises only after a role is
            // chosen. For example, a count of 4 allows one more challenge, and the next click
            // shows the toast.
            if (GlobalData.Instance.CommonSave.CurChallengeCount < 5)
            {
                GlobalUI.Instance.MemberListJs.ShowByType(MemberListType.出战, GlobalData.Instance.PlayerMenPaiId,
                    delegate(Role myRole)
                    {
                        GlobalData.Instance.GetPlayerMenPai().Challenge(myRole, _data.Id);
                        GlobalData.Instance.CommonSave.CurChallengeCount++;
                        GlobalUI.Instance.MemberListJs.Hide();
                    });
            }
            else
            {
                GlobalUI.Instance.MainJs.ShowToast("已达到最大挑战次数，下个20年再来");
            }
        }

        public void ZengYu()
        {
            GlobalData.Instance.GetPlayerMenPai().MenPaiGive(_data.Id);
        }

        public void ShowMember()
        {
            if (_data.IsPlayer())
            {
                return;
            }
            // Another sect's members are listed only at a Surrender of 50 or more; at 49 a toast
            // is shown instead.
            if (_data.Surrender < 50)
            {
                GlobalUI.Instance.MainJs.ShowToast("臣服度不足50，无法查看成员");
                return;
            }
            // The member list opens in 查看 mode, where the select button is hidden, so the callback
            // is empty; Show is then called explicitly.
            GlobalUI.Instance.MemberListJs.ShowByType(MemberListType.查看, _data.Id, delegate(Role targetRole) {});
            GlobalUI.Instance.MemberListJs.Show();
        }

        public void BtnChooseOnClick()
        {
            mySelect.Invoke(_data);
        }
    }
}
