/*
 * Wraps a member scroller in a panel: the show methods fill the scroller and then show the panel,
 * and the reload methods pass refreshes straight through to it.
 */
using System.Linq;
using Script.Common;
using Script.Global;
using Script.UI.Scroller.Controller;

namespace Script.UI.Scene
{
    public class MemberList : BaseUI
    {
        public MemberScrollerController scrollerController;

        public void ShowByType(MemberListType type, int mid, SelectRole sr)
        {
            scrollerController.ShowByType(type, mid, sr);
            Show();
        }

        //新弟子列表：选择后收入本门
        public void ShowNewRoleList()
        {
            var data = GlobalData.Instance;
            // The scroller gets a copy of NewRoleList, so the removal below does not change the
            // list it is showing.
            scrollerController.ShowByType(MemberListType.新弟子, data.NewRoleList.ToList(), role =>
            {
                // The role enters RoleIndex before Join; a refused join removes it again and
                // leaves it among the candidates, while a success drops it from NewRoleList and
                // redraws the list.
                data.AddRole(role);
                if (!data.GetPlayerMenPai().Join(role))
                {
                    data.RoleIndex.Remove(role.RoleId);
                    return;
                }

                data.NewRoleList.Remove(role);
                ShowNewRoleList();
            });
            Show();
        }

        //成员变化时刷新
        public void ReloadByMid(int mid)
        {
            scrollerController.Reload(mid);
        }

        public void ReloadData()
        {
            scrollerController.ReloadData();
        }
    }
}
