// Small replacement for EnhancedScroller (EnhancedUI.EnhancedScroller): ReloadData asks the
// delegate for the number of cells, each cell's size and its view, and lays the views out top to
// bottom under the scroller; GetCellView reuses a view that the last reload let go, or makes one
// from the prefab.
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
    }

    public class EnhancedScroller : MonoBehaviour
    {
        readonly List<EnhancedScrollerCellView> shown = new List<EnhancedScrollerCellView>();
        readonly List<EnhancedScrollerCellView> recycled = new List<EnhancedScrollerCellView>();

        public IEnhancedScrollerDelegate Delegate { get; set; }

        /// <summary>The views shown, in their order.</summary>
        public IReadOnlyList<EnhancedScrollerCellView> cellViews => shown;

        public void ReloadData(float scrollPositionFactor = 0)
        {
            foreach (EnhancedScrollerCellView view in shown)
            {
                view.gameObject.SetActive(false);
                recycled.Add(view);
            }
            shown.Clear();
            if (Delegate == null)
                return;

            float y = 0;
            int count = Delegate.GetNumberOfCells(this);
            for (int i = 0; i < count; i++)
            {
                float size = Delegate.GetCellViewSize(this, i);
                EnhancedScrollerCellView view = Delegate.GetCellView(this, i, i);
                view.transform.SetSiblingIndex(i);
                view.transform.localPosition = new Vector3(0, -y, 0);
                view.gameObject.SetActive(true);
                shown.Add(view);
                y += size;
            }
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScrollerCellView cellPrefab)
        {
            EnhancedScrollerCellView view = recycled.FirstOrDefault(v => v != null && v.cellIdentifier == cellPrefab.cellIdentifier);
            if (view != null)
            {
                recycled.Remove(view);
                return view;
            }
            view = Instantiate(cellPrefab, transform);
            view.name = cellPrefab.name + (shown.Count + recycled.Count);
            return view;
        }
    }
}
