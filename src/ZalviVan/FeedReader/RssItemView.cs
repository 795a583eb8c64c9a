/*
 * Scroller cell that shows one feed item's title, its app name with the long-form date in the
 * current culture, and its image, and opens the item's link on click. Because the scroller reuses
 * cells, Init detaches from the previous item's image event before binding a new one. UpdateImage
 * ignores events from items the cell no longer shows.
 */
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace ZalviVan.FeedReader
{
    public class RssItemView : EnhancedScrollerCellView
    {
        [SerializeField] private Button button;
        [SerializeField] private RawImage image;
        [SerializeField] private Text title;
        [SerializeField] private Text date;
        RssItemViewData item;

        private void Awake()
        {
            if (button != null)
            {
                button.onClick.AddListener(OnClick);
            }
        }

        public void Init(RssItemViewData d)
        {
            if (item != null)
            {
                item.OnImageLoaded -= UpdateImage;
            }
            
            item = d;
            title.text = item.title;
            // "D" is the long date pattern of the given culture.
            date.text = item.appName + " - "+ item.pubDate.ToString("D", LocalizeManager.Instance.currentCulture);
            if (d.image != null)
            {
                image.texture = item.image;
            }
            else
            {
                // No texture yet, so the cell waits for the download to report one, showing no
                // picture meanwhile rather than the one of the item it showed before.
                image.texture = null;
                item.OnImageLoaded += UpdateImage;
            }
        }

        private void UpdateImage(RssItemViewData d)
        {
            if (d == null || d != item)
            {
                return;
            }
            image.texture = d.image;
        }

        void OnClick()
        {
            if (item != null && item.link.isNotEmpty())
            {
                Application.OpenURL(item.link);
            }
        }
    }
}
