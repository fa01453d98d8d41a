using System.Collections.Generic;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using Script.Common;
using Script.UI.Scroller.CellViews;
using Script.Global;

namespace Script.UI.Scroller.Controller
{
    public class LianQiScrollerController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        private List<int> _data;
        public EnhancedScroller myScroller;
        public Script.Scene.Scroller.BaseCellView cellViewPrefab;
        private SelectRole mySelect;
        public ProduceType pType;
        // Use this for initialization
        void Start()
        {
            Application.targetFrameRate = 60;
            myScroller.Delegate = this;

            Reload();
        }

        public void Reload(ProduceType type = ProduceType.炼器)
        {
            this.pType = type;
            switch (pType)
            {
                case ProduceType.炼器:
                    _data = GlobalData.Instance.CommonSave.LianQiList;
                    break;
                case ProduceType.炼丹:
                    _data = GlobalData.Instance.CommonSave.LianDanList;
                    break;
                default:
                    break;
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
            return 60;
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
            LianQiCellView cellView = scroller.GetCellView(cellViewPrefab) as LianQiCellView;
            cellView.SetData(_data[dataIndex], pType);

            // return the cell to the scroller
            return cellView;
        }

        #endregion

    }
}
