// Stands in for EnhancedScroller (EnhancedUI.EnhancedScroller), the recycling list view. Nothing is
// laid out: ReloadData makes one active cell per data index, as a direct child of the scroller in
// data order, named "<prefab name><dataIndex>" (prefab "Cell" gives Scroller/Cell0, Scroller/Cell1…).
// Released cells wait, inactive, outside the scene until GetCellView reuses them for the same prefab.
// ScrollPosition is in the cells' size units (sum of GetCellViewSize before a cell).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace EnhancedUI.EnhancedScroller
{
    public interface IEnhancedScrollerDelegate
    {
        int GetNumberOfCells(EnhancedScroller scroller);
        float GetCellViewSize(EnhancedScroller scroller, int dataIndex);
        EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex);
    }

    public class EnhancedScrollerCellView : MonoBehaviour
    {
        public string cellIdentifier;
        public int dataIndex, cellIndex;
        public bool active;
        internal EnhancedScrollerCellView prefab;

        public virtual void RefreshCellView() { }
    }

    public class EnhancedScroller : MonoBehaviour
    {
        readonly List<EnhancedScrollerCellView> activeCells = new(), recycled = new();
        readonly List<float> sizes = new();
        GameObject holder;

        IEnhancedScrollerDelegate _delegate;
        bool reloadPending;

        // Setting the delegate asks for a reload on the scroller's next Update, as the real scroller does.
        public IEnhancedScrollerDelegate Delegate { get => _delegate; set { _delegate = value; reloadPending = true; } }

        void Update() { if (reloadPending) ReloadData(); }
        public float ScrollPosition { get; set; }

        Transform Holder
        {
            get
            {
                if (holder == null)
                {
                    holder = new GameObject("_RecycledCells");
                    holder.SetActive(false);
                    Engine.roots.Remove(holder);
                }
                return holder.transform;
            }
        }

        public void ReloadData(float scrollPositionFactor = 0)
        {
            reloadPending = false;
            Release();
            sizes.Clear();
            if (Delegate == null) return;
            int count = Delegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++)
            {
                sizes.Add(Delegate.GetCellViewSize(this, i));
                var cell = Delegate.GetCellView(this, i, i);
                cell.dataIndex = cell.cellIndex = i;
                cell.active = true;
                cell.name = cell.prefab.name + i;
                activeCells.Add(cell);
            }
            ScrollPosition = scrollPositionFactor * sizes.Sum();
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            var cell = recycled.FirstOrDefault(c => c.prefab == cellPrefab);
            if (cell != null) recycled.Remove(cell);
            else (cell = Instantiate(cellPrefab)).prefab = cellPrefab;
            cell.gameObject.SetActive(true);
            cell.transform.SetParent(transform, false);
            return cell;
        }

        public void RefreshActiveCellViews()
        {
            foreach (var cell in activeCells.ToArray()) cell.RefreshCellView();
        }

        public void ClearAll()
        {
            Release();
            recycled.Clear();
            holder = null;
        }

        public void JumpToDataIndex(int dataIndex) => ScrollPosition = sizes.Take(dataIndex).Sum();

        void Release()
        {
            foreach (var cell in activeCells)
            {
                cell.active = false;
                cell.transform.SetParent(Holder, false);
                recycled.Add(cell);
            }
            activeCells.Clear();
        }
    }
}
