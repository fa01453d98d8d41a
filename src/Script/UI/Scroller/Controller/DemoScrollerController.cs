/*
 * Shows a list of Role entries in an EnhancedScroller and acts as its delegate. Each row is a
 * MemberCellView given its role, this list's mlType and the mySelect callback. All rows are 180
 * units tall and are recycled by the scroller. The challenge button opens the global member list
 * panel.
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
namespace Script.UI.Scroller.Controller
{
    public class DemoScrollerController : MonoBehaviour, IEnhancedScrollerDelegate
    {
        private List<Role> _data;
        // note: this is an inspector hook to the scroller in the scene
        public EnhancedScroller myScroller;

        // note: this is an inspector hook to the cell view prefab
        public BaseCellView cellViewPrefab;
        /// <summary>
        /// Set in the Inspector; each cell receives it together with its role.
        /// </summary>
        public MemberListType mlType;
        private SelectRole mySelect;

        private void Start ()
        {
            // Set the application frame rate
            Application.targetFrameRate = 60;

            // Tell the scroller that this script will be the delegate
            myScroller.Delegate = this;

            // Called with no position argument, unlike the other list controllers, so the
            // scroller's default is used.
            myScroller.ReloadData();
        }

        /// <summary>
        /// This tells the scroller the number of cells that should have room allocated.
        /// </summary>
        /// <param name="scroller"></param>
        /// <returns></returns>
        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            // Reads _data directly, so it must hold a list before the scroller queries; otherwise
            // this throws.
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
            return 180f;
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
            MemberCellView cellView = scroller.GetCellView(cellViewPrefab) as MemberCellView;
            // The prefab must carry a MemberCellView, because the as cast yields null otherwise.
            cellView.SetData(_data[dataIndex], mlType);
            // Assigned on every fetch, because a recycled cell may still hold whatever was set for
            // another row.
            cellView.mySelect = mySelect;
            // return the cell to the scroller
            return cellView;
        }

        public void BtnChallenge_OnClick() {
            GlobalUI.Instance.MemberListJs.Show();
        }
    }
}
