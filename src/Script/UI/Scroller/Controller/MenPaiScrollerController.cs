using System.Collections.Generic;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using Script.Model;
using Script.Scene.Scroller;
using Script.Common;
using System.Linq;
using Script.UI.Scroller.CellViews;
using Script.Global;

namespace Script.UI.Scroller.Controller
{
    public class MenPaiScrollerController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        private List<MenPai> _data;
        public EnhancedScroller myScroller;
        public BaseCellView cellViewPrefab;
        private int testIndex;
        private MenPaiListType mplType;
        private SelectMenPai mySelect;

        // Use this for initialization
        void Start()
        {
            myScroller.Delegate = this;
            myScroller.ReloadData();
        }

        public void Reload()
        {
            ReloadByType(this.mplType, this.mySelect);
        }

        public void ReloadByType(MenPaiListType menPaiListType = MenPaiListType.查看, SelectMenPai sr = null)
        {
            mySelect = sr;
            this.mplType = menPaiListType;
            this._data = new List<MenPai>();
            switch (menPaiListType)
            {
                case MenPaiListType.查看:
                    foreach (var item in GlobalData.Instance.MenPaiDic)
                    {
                        if (item.Value.IsShow)
                        {
                            this._data.Add(item.Value);
                        }
                    }
                    break;
                default:
                    foreach (var item in GlobalData.Instance.MenPaiDic)
                    {
                        if (item.Value.IsShow)
                        {
                            if ( item.Value.Surrender >= MenPai.MinSendSurrender || item.Key == GlobalData.Instance.PlayerMenPaiId)
                            {
                                this._data.Add(item.Value);
                            }
                        }
                    }
                    break;
            }

            _data = _data.OrderByDescending(o => o.ZhanLi).ToList();

            var rank = 1;
            foreach (var item in _data)
            {
                item.Rank = rank;
                rank++;
            }
            myScroller.ReloadData();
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
            return 250;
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
            MenPaiCellView cellView = scroller.GetCellView(cellViewPrefab) as MenPaiCellView;
            cellView.SetData(_data[dataIndex], this.mplType);
            cellView.mySelect = mySelect;
            // return the cell to the scroller
            return cellView;
        }

        #endregion
    }
}
