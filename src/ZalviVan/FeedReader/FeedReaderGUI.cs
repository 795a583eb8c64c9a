/*
 * Fetches the news feed of every configured app each time the component is enabled, one coroutine
 * per app. All items are merged into one list sorted newest first, which is pushed to the scroller
 * after each feed arrives. Item images download separately and reach the views later through each
 * item's image-loaded event. The newest publication date seen is saved in PlayerPrefs, so
 * OnNewFeedItemReceived fires only when a feed brings something newer than that date.
 * OnItemsReceived fires when the count of pending requests drops back to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace ZalviVan.FeedReader
{
    public class FeedReaderGUI : MonoBehaviour
    {
        public event System.Action OnNewFeedItemReceived;
        public event System.Action OnItemsReceived;

        [SerializeField] List<AppInfo> feeds = new List<AppInfo>();

        private List<RssItemViewData> items = new List<RssItemViewData>();

        [SerializeField] private RssItemsScroller scroller;
        [SerializeField] private bool testingAlwaysNew;
        /// <summary>
        /// Dates are stored with the pattern used below: short day name, day, short month name,
        /// four-digit year, 24-hour time and offset.
        /// </summary>
        const string lastItemPubDatePrefsKey = "ZalviVan.FeedReader.LastItemDate";
        private DateTime lastItemPubDate;
        private int feedsToReceive = 0;

        private void Awake()
        {
            string lastDateString = PlayerPrefs.GetString(lastItemPubDatePrefsKey);
            try
            {
                // PlayerPrefs gives an empty string when the key is missing. ParseExact then
                // throws, and the catch falls back to the default DateTime (year 1), so any
                // fetched item counts as new.
                lastItemPubDate = DateTime.ParseExact(lastDateString,
                    "ddd, dd MMM yyyy HH:mm:ss zzz",
                    CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                lastItemPubDate = new DateTime();
            }

            // The testing flag resets the stored date on every Awake, and OnFeedRead skips saving
            // newer dates, so every run reports new items.
            if (testingAlwaysNew)
            {
                lastItemPubDate = new DateTime();
                PlayerPrefs.SetString(lastItemPubDatePrefsKey, lastItemPubDate.ToString("ddd, dd MMM yyyy HH:mm:ss zzz", CultureInfo.InvariantCulture));
            }
        }

        private void OnEnable()
        {
            // Each enable fetches every feed again, so the items of the last fetch are dropped.
            items.Clear();
            foreach (var app in feeds)
            {
                // Counts pending requests; with an empty feeds list no request starts and
                // OnItemsReceived never fires.
                feedsToReceive++;
                StartCoroutine(GetFeedData(app));
            }
        }

        IEnumerator GetFeedData(AppInfo appInfo)
        {
            string url = FeedReader.GetRssUrl(appInfo.appId, L.currentLocale);
            using UnityWebRequest www = UnityWebRequest.Get(url);
            yield return www.SendWebRequest();
            // Decremented on failure as well as success, so a failed feed does not hold back
            // OnItemsReceived.
            feedsToReceive--;

            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.Log(www.error);
            }
            else
            {
                SteamRssReader r = new SteamRssReader(new StringReader(www.downloadHandler.text));
                OnFeedRead(r, appInfo);
            }

            // when all are received, send event
            if (feedsToReceive == 0)
            {
                OnItemsReceived?.Invoke();
            }
        }

        private void OnFeedRead(SteamRssReader reader, AppInfo appInfo)
        {
            // A feed with no items leaves the list, the view and the saved date unchanged.
            if (reader.rowNews.items.isNotEmpty())
            {
                foreach (var i in reader.rowNews.items)
                {
                    RssItemViewData item = new RssItemViewData()
                    {
                        appName = appInfo.appName,
                        link = i.link,
                        pubDate = i.pubDate,
                        title = i.title
                    };

                    if (i.image.isNullOrEmpty())
                    {
                        item.image = appInfo.defaultImage;
                    }
                    else
                    {
                        // The item is added now with no image; the download sets it later and
                        // notifies any cell showing the item.
                        StartCoroutine(GetRssItemImage(item, i.image));
                    }

                    items.Add(item);
                }

                // sort by date, desc
                items = items
                        .OrderByDescending(item => item.pubDate)
                        .ToList();

                // update view
                scroller.SetItems(items);
                scroller.UpdateDisplay();

                // items[0] is the newest item across all feeds received so far. An equal date does
                // not count as new, so a re-fetch of the same feed raises no event.
                if (items[0].pubDate > lastItemPubDate)
                {
                    lastItemPubDate = items[0].pubDate;
                    if (!testingAlwaysNew)
                    {
                        PlayerPrefs.SetString(lastItemPubDatePrefsKey, lastItemPubDate.ToString("ddd, dd MMM yyyy HH:mm:ss zzz", CultureInfo.InvariantCulture));
                    }
                    OnNewFeedItemReceived?.Invoke();
                }
            }
        }

        IEnumerator GetRssItemImage(RssItemViewData item, string imageUrl)
        {
            using UnityWebRequest www = UnityWebRequestTexture.GetTexture(imageUrl);
            yield return www.SendWebRequest();

            // On failure the item keeps no image and its cell is never notified.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                Texture2D texture = ((DownloadHandlerTexture) www.downloadHandler).texture;
                if (texture != null)
                {
                    item.NotifyImageLoaded(texture);
                }
            }
        }
    }
}
