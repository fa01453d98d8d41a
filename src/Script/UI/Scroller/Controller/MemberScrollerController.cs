using System.Collections.Generic;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using Script.Model;
using Script.Scene.Scroller;
using Script.Common;
using Script.UI.Scroller.CellViews;
using Script.Global;
using System.Linq;

namespace Script.UI.Scroller.Controller
{
    public class MemberScrollerController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        private List<Role> _data;
        public EnhancedScroller myScroller;
        public BaseCellView cellViewPrefab;
        public MemberListType mlType;
        private SelectRole mySelect;
        // Use this for initialization
        void Start()
        {
            Application.targetFrameRate = 60;
            myScroller.Delegate = this;
        }

        public void ShowByType(MemberListType type, int mid, SelectRole sr)
        {
            mlType = type;
            this.mySelect = sr;
            LoadDataFilter(mid,type);

            ReloadData();
        }

        public void SortByType(MemberListSortType type)
        {
            switch (type)
            {
                case MemberListSortType.境界:
                    _data.Sort((l,r)=>{return -l.Lv.CompareTo(r.Lv);});
                    break;
                case MemberListSortType.战力:
                    _data.Sort((l, r) => { return -l.ZhanLi.CompareTo(r.ZhanLi); });
                    break;
                case MemberListSortType.总先天资质:
                    _data.Sort((l, r) => { return -(l.QiLi+l.WuXing+l.TiZhi+l.LingQiao).CompareTo(r.QiLi + r.WuXing + r.TiZhi + r.LingQiao); });
                    break;
                case MemberListSortType.剩余寿命:
                    _data.Sort((l, r) => { return (l.MaxAge - l.Age).CompareTo(r.MaxAge - r.Age); });
                    break;
                case MemberListSortType.灵根数量:
                    _data.Sort((l, r) => { return (l.LingGen.Count).CompareTo(r.LingGen.Count); });
                    break;
            }

        }

        public void ShowByType(MemberListType type,List<Role> list, SelectRole sr)
        {
            _data = list;
            mlType = type;
            this.mySelect = sr;

            ReloadData();
        }

        /// <summary>
        /// 成员数据变化时刷新
        /// </summary>
        /// <param name="mid"></param>
        public void Reload(int mid)
        {
            LoadData(mid);
            ReloadData();
        }

        public void ReloadData()
        {
            SortByType(GlobalData.Instance.CommonSave.SortType);
            myScroller.ReloadData();
            GlobalData.Instance.CurRoles = _data;
        }

        public void ShowRank()
        {
            this.mlType = MemberListType.查看;
            _data = new List<Role>();
            foreach (var item in GlobalData.Instance.RoleIndex)
            {
                _data.Add(item.Value); 
            }
            SortByType(MemberListSortType.战力);
            var length = System.Math.Min(_data.Count, 20);
            _data = _data.GetRange(0,length);
            myScroller.ReloadData();
            GlobalData.Instance.CurRoles = _data;
        }

        private void LoadData(int mid)
        {
            _data = new List<Role>();
            foreach (var item in GlobalData.Instance.GetMenPaiById(mid).MemberList)
            {
                GlobalData.Instance.RoleIndex[item].CalZhanLi();
                _data.Add(GlobalData.Instance.RoleIndex[item]);
            }
        }

        private void LoadDataFilter(int mid, MemberListType type)
        {
            _data = new List<Role>();
            foreach (var item in GlobalData.Instance.GetMenPaiById(mid).MemberList)
            {
                GlobalData.Instance.RoleIndex[item].CalZhanLi();
                var role = GlobalData.Instance.RoleIndex[item];
                var flag = false;
                switch (type)
                {
                    case MemberListType.男方:
                        if (role.Gender != 1 ||role.Age < 18 || GlobalData.Instance.RoleIndex.ContainsKey(role.Spouse))
                        {
                            flag = true;
                        }
                        break;
                    case MemberListType.女方:
                        if (role.Gender != 0 ||role.Age < 18 || GlobalData.Instance.RoleIndex.ContainsKey(role.Spouse))
                        {
                            flag = true;
                        }
                        break;
                    case MemberListType.师傅:
                        if (role.Pupils.Count >= Role.MaxPupilCount)
                        {
                            flag = true;
                        }
                        break;
                    case MemberListType.徒弟:
                        if (role.Master != 0)
                        {
                            flag = true;
                        }
                        break;
                }
                if (!flag)
                {
                    _data.Add(role);
                }
            }
        }

        #region EnhancedScroller Handlers

        /// <summary>
        /// This tells the scroller the number of cells that should have room allocated. This should be the length of your data array.
        /// </summary>
        /// <param name="scroller">The scroller that is requesting the data size</param>
        /// <returns>The number of cells</returns>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // in this example, we just pass the number of our data elements
            return _data.Count;
        }

        /// <summary>
        /// This tells the scroller what the size of a given cell will be. Cells can be any size and do not have
        /// to be uniform. For vertical scrollers the cell size will be the height. For horizontal scrollers the
        /// cell size will be the width.
        /// </summary>
        /// <param name="scroller">The scroller requesting the cell size</param>
        /// <param name="dataIndex">The index of the data that the scroller is requesting</param>
        /// <returns>The size of the cell</returns>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return 220;
        }


        /// <summary>
        /// Gets the cell to be displayed. You can have numerous cell types, allowing variety in your list.
        /// Some examples of this would be headers, footers, and other grouping cells.
        /// </summary>
        /// <param name="scroller">The scroller requesting the cell</param>
        /// <param name="dataIndex">The index of the data that the scroller is requesting</param>
        /// <param name="cellIndex">The index of the list. This will likely be different from the dataIndex if the scroller is looping</param>
        /// <returns>The cell for the scroller to use</returns>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // first, we get a cell from the scroller by passing a prefab.
            // if the scroller finds one it can recycle it will do so, otherwise
            // it will create a new cell.
            MemberCellView cellView = scroller.GetCellView(cellViewPrefab) as MemberCellView;
            cellView.SetData(_data[dataIndex], this.mlType);
            cellView.mySelect = mySelect;
            // return the cell to the scroller
            return cellView;
        }
        #endregion

        #region 点击事件
        public void BtnChallenge_OnClick()
        {
            GlobalUI.Instance.MemberListJs.Show();
        }

        #endregion
    }
}
