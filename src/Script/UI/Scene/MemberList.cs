using Script.Common;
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
