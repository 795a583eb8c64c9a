/*
 * Acts as an EnhancedScroller delegate, reporting the item count and a fixed cell height and
 * filling a cell view for each visible index. Callers set the items, then call UpdateDisplay to
 * make the scroller rebuild.
 */
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;

namespace ZalviVan.FeedReader
{
    public class RssItemsScroller : MonoBehaviour, IEnhancedScrollerDelegate
    {
        [SerializeField] private EnhancedScroller itemScroller;
        [SerializeField] private RssItemView itemViewPrefab;

        [SerializeField] private float cellHeight = 230;
        /// <summary>
        /// Holds its own copy, so changes to the caller's list show only after another SetItems.
        /// </summary>
        private readonly List<RssItemViewData> items = new List<RssItemViewData>();

        void Awake()
        {
            itemScroller.Delegate = this;
        }

        public void SetItems(List<RssItemViewData> list)
        {
            items.Clear();
            if (list != null)
            {
                items.AddRange(list);
            }
        }

        public void UpdateDisplay()
        {
            itemScroller.ReloadData();
        }

        public int GetNumberOfCells(EnhancedScroller scroller)
        {
            return items.Count;
        }

        public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
        {
            return cellHeight;
        }

        public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
        {
            RssItemView cellView = itemScroller.GetCellView(itemViewPrefab) as RssItemView;
            cellView.Init(items[dataIndex]);
            return cellView;
        }
    }
}
