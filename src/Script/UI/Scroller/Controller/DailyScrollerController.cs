/*
 * Lists the current daily tasks in an EnhancedScroller and acts as its delegate. Start registers
 * the delegate, and Reload points the rows at the saved daily event list and refreshes the
 * completion counter. The scroller then pulls the row count, the fixed row height and filled
 * DailyCellView rows back through the delegate methods. ShowTip opens the task rules in the shared
 * long-tip dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EnhancedUI.EnhancedScroller;
using Script.Scene.Scroller;
using UnityEngine.EventSystems;
using Script.Model;
using Script.Common;
using UnityEngine.UI;
using Script.Global;
using Script.UI;
using Script.UI.Scroller.CellViews;
using Script.OdinEditor.OdinAssets.Scripts.Character;
using Script.Extension;
namespace Script.UI.Scroller.Controller
{
    public class DailyScrollerController : BaseUI, IEnhancedScrollerDelegate
    {
        /// <summary>
        /// Stays null until Reload runs, and GetNumberOfCells reads it directly, so Reload has to
        /// have run before the scroller asks for cells.
        /// </summary>
        private List<EventEntity> _data;
        // note: this is an inspector hook to the scroller in the scene
        public EnhancedScroller myScroller;

        // note: this is an inspector hook to the cell view prefab
        public BaseCellView cellViewPrefab;

        public Text textCount;

        /// <summary>
        /// targetFrameRate is global, so setting it here caps the whole application, not just this
        /// list.
        /// </summary>
        void Start ()
        {
            // Set the application frame rate
            Application.targetFrameRate = 60;

            // Tell the scroller that this script will be the delegate
            myScroller.Delegate = this;

            // Passing 0 reloads with the scroll position at the start of the list.
            myScroller.ReloadData(0);
        }


        // note: this method is here if you wish to reload the data to the scroller. Call this method from wherever
        // you are getting new incoming data.
        public void Reload()
        {
            // Shows completed tasks over allowed ones; for example, 3 done out of 5 reads "完成
            // 3/5".
            textCount.text = "完成 " + GlobalData.Instance.CommonSave.CurDailyEventsCount + "/" + GlobalData.CanDoEventMaxNum;
            // Holds a reference to the saved list itself, not a copy, so later changes to that
            // list appear at the next reload.
            _data = GlobalData.Instance.CommonSave.DailyEvents;
            
            // here we are telling the scroller to reload it's data. The scroller will call us back
            // with GetNumberOfCells() and GetCellViewSize()
            myScroller.ReloadData();
        }

        /// <summary>
        /// This tells the scroller the number of cells that should have room allocated.
        /// </summary>
        /// <param name="scroller"></param>
        /// <returns></returns>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return _data.Count;
        }

        /// <summary>
        /// This tells the scroller what the size of a given cell will be.
        /// </summary>
        /// <param name="scroller"></param>
        /// <param name="dataIndex"></param>
        /// <returns></returns>
        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            // Every row is the same 250 units tall, whatever its content.
            return 250f;
        }

        /// <summary>
        /// Gets the cell to be displayed.
        /// </summary>
        /// <param name="scroller"></param>
        /// <param name="dataIndex"></param>
        /// <param name="cellIndex"></param>
        /// <returns></returns>
        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            // first, we get a cell from the scroller by passing a prefab.
            // if the scroller finds one it can recycle it will do so, otherwise
            // it will create a new cell.
            DailyCellView cellView = scroller.GetCellView(cellViewPrefab) as DailyCellView;
            // The prefab must carry a DailyCellView; otherwise the as cast yields null and SetData
            // throws.
            cellView.SetData(_data[dataIndex]);
            // return the cell to the scroller
            return cellView;
        }

        public void ShowTip() {
            string info = "<size=60>任务说明</size>\n\n·任务每10年刷新一次，每次最多完成5个。\n\n·参与弟子气运越高，获得的奖励上限越高。如果需要战斗，弟子气运越高，战斗难度越低，反之亦然。\n\n·星级/任务等级越高，奖励越高\n\n·任务奖励包含了任务所有可能获得的奖励，颜色代表奖励的加成，不代表实际奖励的等阶，颜色等级越高，奖励加成越高。后面的『。。』代表获得几率。不同选择获得的奖励种类不同。\n\n·带有战斗图标的选项表示可能遭遇战斗，奖励也略有提高";
		    // ShowLongTip first hides every other panel of the Tips dialog.
		    GlobalUI.Instance.TipJs.ShowLongTip(info);            
		}
    }
}
