/*
 * Data for one feed item. NotifyImageLoaded keeps the old image when given null, but still raises
 * OnImageLoaded for listening cells.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace ZalviVan.FeedReader
{
    public class RssItemViewData
    {
        public string title;
        public DateTime pubDate;
        public string link;
        public Texture2D image;
        public string appName;
        public event Action<RssItemViewData> OnImageLoaded;

        public void NotifyImageLoaded(Texture2D texture)
        {
            if (texture != null)
            {
                image = texture;
            }
            OnImageLoaded?.Invoke(this);
        }
        
    }
}
