using System.Collections.Generic;
using UnityEngine;
using EnhancedUI.EnhancedScroller;
using Script.Model;
using Script.Scene.Scroller;
using Script.Common;
using Script.UI.Scroller.CellViews;
using Script.Global;

namespace Script.UI.Scroller.Controller
{
	public class LogScrollerController : MonoBehaviour, IEnhancedScrollerDelegate
	{
		private List<LogData> _data;
		public EnhancedScroller myScroller;
		public BaseCellView cellViewPrefab;
		private bool _calculateLayout;
		private int testIndex;
		// Use this for initialization
		void Start ()
		{
			Application.targetFrameRate = 60;
			myScroller.Delegate = this;
			_data = new List<LogData>();
			GlobalUI.Instance.LogScrollerJs = this;
		}

		public void AddNewRow(LogData log)
		{
			myScroller.ClearAll();
			myScroller.ScrollPosition = 0;
			_data.Add(log);
			if (_data.Count>500)
			{
				_data.RemoveRange(0,_data.Count-300);
			}
			myScroller.ReloadData();
			myScroller.JumpToDataIndex(_data.Count-1);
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
			return 40;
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
			BaseCellView cellView = scroller.GetCellView(cellViewPrefab) as BaseCellView;
			cellView.SetData(_data[dataIndex], _calculateLayout);

			// return the cell to the scroller
			return cellView;
		}

		#endregion

		public void ClearLog()
		{
			_data.Clear();
			myScroller.ClearAll();
			myScroller.ReloadData();
		}

	}
}
