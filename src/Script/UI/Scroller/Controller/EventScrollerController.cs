/*
 * Lists the current events in an EnhancedScroller, acts as its delegate, and registers itself on
 * GlobalUI so other code can call Reload. Start begins with an empty list, so the first reload
 * shows no rows. Reload switches to GlobalData's current event list. The scroller then pulls the
 * count, the fixed 80-unit height and filled EventCellView rows through the delegate methods.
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
namespace Script.UI.Scroller.Controller
{
    public class EventScrollerController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        private List<EventEntity> _data;
        // note: this is an inspector hook to the scroller in the scene
        public EnhancedScroller myScroller;

        // note: this is an inspector hook to the cell view prefab
        public BaseCellView cellViewPrefab;
        private SelectRole mySelect;

        void Start ()
        {
            // Tell the scroller that this script will be the delegate
            myScroller.Delegate = this;
            // Must be set before ReloadData, which immediately calls GetNumberOfCells; the empty
            // list yields zero rows instead of a null dereference.
            _data = new List<EventEntity>();
            myScroller.ReloadData(0);
            // Registered only in Start, so calls through GlobalUI.EventScrollerJs reach this
            // controller only after its Start has run.
            GlobalUI.Instance.EventScrollerJs = this;
        }


        // note: this method is here if you wish to reload the data to the scroller. Call this method from wherever
        // you are getting new incoming data.
        public void Reload()
        {
            // Keeps a reference to the shared list, not a copy.
            _data = GlobalData.Instance.CurrentEvents;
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
            return 80f;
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
            EventCellView cellView = scroller.GetCellView(cellViewPrefab) as EventCellView;
            // The prefab must carry an EventCellView; otherwise the as cast yields null and
            // SetData throws.
            cellView.SetData(_data[dataIndex]);
            // Set on every fetch, because recycled cells keep whatever was assigned for their
            // previous row.
            cellView.mySelect = mySelect;
            // return the cell to the scroller
            return cellView;
        }
    }
}
