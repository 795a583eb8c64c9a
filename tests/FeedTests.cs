/*
 * Drives the main menu's news reader against an in-process HTTP listener and checks what it lists,
 * flags and remembers. The constructor points the web base URL at that listener and fills its feed
 * table before any test starts the menu. startMenu then loads the scene and hooks the reader's two
 * events, which the tests count and wait on through runUntil. The views, text and picture helpers
 * read the scroller's cell views by child name. FeedServer answers each request on its own task,
 * so its request log is locked, and its pictures gate lets a test hold image replies until it has
 * checked the placeholders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using ZalviVan.FeedReader;

/// <summary>
/// The main menu's news feed, read from a local server that stands in for the store's feed host.
/// </summary>
public class FeedTests : TestBase
{
    /// <summary>
    /// PlayerPrefs key under which the reader keeps the date of the newest item it has seen; the
    /// flagging tests seed it and read it back directly.
    /// </summary>
    const string dateKey = "ZalviVan.FeedReader.LastItemDate";

    /// <summary>
    /// Created per test instance, so each test gets its own free port and its own feed table.
    /// </summary>
    readonly FeedServer server = new FeedServer();

    public FeedTests()
    {
        // Set before any test calls host.start, so the menu's requests reach this listener;
        // Dispose clears it so later tests do not inherit the address.
        Environment.SetEnvironmentVariable("UNITY_WEB_BASE_URL", server.url);
        host.realTime = true;
        // The two feeds are deliberately out of date order. One item carries its picture as an
        // enclosure, one inside escaped description HTML, and one has no picture at all, which is
        // the row the first test expects to show the default picture.
        server.rss[1000010] = FeedServer.feed(
            ("Patch 1.2", "https://news.example/patch", "Fri, 01 Mar 2024 12:00:00 +0000", "<enclosure url=\"https://cdn.example/patch.png\" type=\"image/png\"/>"),
            ("Launch", "https://news.example/launch", "Wed, 10 Jan 2024 12:00:00 +0000", ""));
        server.rss[1000020] = FeedServer.feed(
            ("New studio", "https://news.example/studio", "Thu, 15 Feb 2024 12:00:00 +0000", "<description>&lt;img src=\"https://cdn.example/studio.png\"&gt;</description>"));
    }

    /// <summary>
    /// The base teardown runs first, then the server closes; the server's Dispose opens the
    /// pictures gate, so no held answer task waits out its timeout.
    /// </summary>
    public override void Dispose()
    {
        base.Dispose();
        server.Dispose();
        Environment.SetEnvironmentVariable("UNITY_WEB_BASE_URL", null);
    }

    /// <summary>
    /// Handlers are attached only after host.start returns. A null onNew leaves the event
    /// unchanged, because combining a delegate with null adds nothing.
    /// </summary>
    void startMenu(Action onItems, Action onNew = null)
    {
        host.start(Scenes.mainMenu);
        FeedReaderGUI reader = find("MainMenuCanvas/NewsFeed").GetComponent<FeedReaderGUI>();
        reader.OnItemsReceived += onItems;
        reader.OnNewFeedItemReceived += onNew;
    }

    /// <summary>
    /// Reads the live cell views on every use, so assertions made after a refresh see the current
    /// rows.
    /// </summary>
    static IReadOnlyList<EnhancedScrollerCellView> views => find("MainMenuCanvas/NewsFeed/Items").GetComponent<EnhancedScroller>().cellViews;

    static string text(Component view, string child) => view.transform.Find(child).GetComponent<Text>().text;

    static Texture picture(Component view) => view.transform.Find("Picture").GetComponent<RawImage>().texture;

    [Fact]
    public void TheMenuListsEveryFeedNewestFirstThenThePicturesAndOpensAClickedItem()
    {
        // Resetting the gate holds every image answer, so the rows can be checked before any
        // picture arrives.
        server.pictures.Reset();
        bool received = false;
        startMenu(() => received = true);
        runUntil(() => received);

        // Items from both feeds are merged into one list sorted newest first, whichever feed they
        // came from.
        Assert.Equal(new[] { "Patch 1.2", "New studio", "Launch" }, views.Select(v => text(v, "Title")));
        Assert.Equal("Game news - Friday, March 1, 2024", text(views[0], "Date"));
        // The item without an image link gets the default picture at once, while the two rows with
        // image links stay empty until the gate opens.
        Assert.Equal("default news picture", picture(views[2]).name);
        Assert.Null(picture(views[0]));
        Assert.Null(picture(views[1]));
        Assert.Contains("/feeds/news/app/1000020/?cc=EN&l=english", server.asked);

        // Opening the gate releases the held answers; runUntil then waits until both rows have a
        // texture.
        server.pictures.Set();
        runUntil(() => picture(views[0]) != null && picture(views[1]) != null);
        Assert.Equal(64, picture(views[1]).width);

        // Clicking the third row must open that item's link.
        host.execute("click MainMenuCanvas/NewsFeed/Items/" + views[2].name);
        Assert.Equal("https://news.example/launch", Application.openedURLs.Last());
    }

    [Fact]
    public void NewsIsFlaggedOnlyForAnItemNewerThanTheKeptDate()
    {
        // The seeded date falls between the newest item and the other two, so exactly one item
        // counts as new and flagged becomes 1.
        PlayerPrefs.SetString(dateKey, "Tue, 20 Feb 2024 00:00:00 +00:00");
        int flagged = 0, received = 0;
        startMenu(() => received++, () => flagged++);
        runUntil(() => received == 1);
        Assert.Equal(1, flagged);
        // After reading the feeds, the kept date has moved up to the newest item's date.
        Assert.StartsWith("Fri, 01 Mar 2024", PlayerPrefs.GetString(dateKey));

        // The next run keeps the newest date, so the same news is not flagged again.
        PlayerPrefs.reload();
        // flagged is not reset, so it staying at 1 shows the second run flagged nothing.
        received = 0;
        startMenu(() => received++, () => flagged++);
        runUntil(() => received == 1);
        Assert.Equal(1, flagged);
    }

    [Fact]
    public void TheKeptDateReadsBackOnAFrenchMachine()
    {
        // The culture is saved here and restored in finally, because CurrentCulture would
        // otherwise stay French for the rest of the thread.
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
        try
        {
            // No date is seeded, so the first run flags the newest item and stores its date while
            // the culture is French. The second run must parse that stored text back and flag
            // nothing, which leaves flagged at 1.
            int flagged = 0, received = 0;
            startMenu(() => received++, () => flagged++);
            runUntil(() => received == 1);
            PlayerPrefs.reload();
            // received is not reset, so the second run is awaited at 2.
            startMenu(() => received++, () => flagged++);
            runUntil(() => received == 2);
            Assert.Equal(1, flagged);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void ShowingTheFeedAgainListsEachItemOnce()
    {
        int received = 0;
        startMenu(() => received++);
        runUntil(() => received == 1);
        GameObject news = find("MainMenuCanvas/NewsFeed");
        // Disabling and re-enabling the feed object makes the reader fetch again; the list must
        // still hold three titles, not six.
        news.SetActive(false);
        news.SetActive(true);
        runUntil(() => received == 2);
        Assert.Equal(new[] { "Patch 1.2", "New studio", "Launch" }, views.Select(v => text(v, "Title")));
    }

    [Fact]
    public void ItemsAreReceivedOnceEveryFeedAnsweredAFailingOneIncluded()
    {
        // A null entry makes the server answer 500 for this feed.
        server.rss[1000020] = null;
        int received = 0;
        startMenu(() => received++);
        runUntil(() => received > 0);
        // Runs on for half a second after the first event to show that the failing feed does not
        // raise a second one.
        run(0.5f);
        Assert.Equal(1, received);
        Assert.Equal(new[] { "Patch 1.2", "Launch" }, views.Select(v => text(v, "Title")));
    }

    [Fact]
    public void AFeedThatIsNotXmlIsLoggedAndTheOtherFeedStillShows()
    {
        // Truncated XML for the first feed: the test expects exactly one logged exception and only
        // the other feed's item in the list.
        server.rss[1000010] = "<rss><channel>";
        startMenu(null);
        runUntil(() => exceptions.Count == 1 && views.Count == 1);
        Assert.Equal("New studio", text(views[0], "Title"));
        // The exception was expected, so it is removed from the list once it has been checked.
        exceptions.Clear();
    }

    /// <summary>Serves each app's RSS at /feeds/news/app/ID/ (a null feed answers 500, a missing
    /// one 404) and a 64x32 PNG for any .png path, held back while pictures is reset.</summary>
    sealed class FeedServer : IDisposable
    {
        static readonly byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 64, 0, 0, 0, 32, 8, 6, 0, 0, 0 };

        readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<int, string> rss = new Dictionary<int, string>();
        /// <summary>
        /// Starts set, so pictures are served at once unless a test resets the gate; answer waits
        /// on it for at most ten seconds.
        /// </summary>
        public readonly ManualResetEventSlim pictures = new ManualResetEventSlim(true);
        /// <summary>
        /// Holds the path and query of every request; answer adds to it under a lock because
        /// requests run on separate tasks.
        /// </summary>
        public readonly List<string> asked = new List<string>();
        public readonly string url;

        public FeedServer()
        {
            // Binding to port 0 lets the system pick a free port, which is released again for
            // HttpListener to take.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener requires every prefix to end with a slash.
            listener.Prefixes.Add(url + "/");
            listener.Start();
            // serve runs on the thread pool and is never awaited; it ends once the listener is
            // closed.
            Task.Run(serve);
        }

        /// <summary>
        /// Values go in without escaping, so each more fragment is inserted as raw XML. That is how
        /// the enclosure element and the already escaped description reach the item.
        /// </summary>
        public static string feed(params (string title, string link, string date, string more)[] items)
        {
            return "<?xml version=\"1.0\"?><rss version=\"2.0\"><channel><title>News</title>"
                + string.Concat(items.Select(i => $"<item><title>{i.title}</title><link>{i.link}</link><pubDate>{i.date}</pubDate>{i.more}</item>"))
                + "</channel></rss>";
        }

        async Task serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes GetContextAsync throw, and the catch then ends
                    // the loop.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                // Each request is answered on its own task, so a held picture reply never blocks
                // the feed replies.
                _ = Task.Run(() => answer(context));
            }
        }

        void answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            lock (asked)
                asked.Add(context.Request.Url.PathAndQuery);
            byte[] body = new byte[0];
            // Any path that is neither a picture nor a known app id keeps this empty 404. For a
            // known id the prefix and trailing slash are stripped, so /feeds/news/app/1000020/
            // yields 1000020; a null feed text gives 500 with an empty body.
            int status = 404;
            if (path.EndsWith(".png"))
            {
                // The wait's result is not checked, so after ten seconds the picture is sent
                // either way.
                pictures.Wait(TimeSpan.FromSeconds(10));
                (status, body) = (200, png);
            }
            else if (int.TryParse(path.Replace("/feeds/news/app/", "").TrimEnd('/'), out int appId) && rss.TryGetValue(appId, out string text))
            {
                (status, body) = text == null ? (500, body) : (200, Encoding.UTF8.GetBytes(text));
            }
            // The status is set before the body is written, because the response headers go out
            // with the first write.
            context.Response.StatusCode = status;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose()
        {
            // Opening the gate first lets any answer still waiting finish before the listener
            // closes.
            pictures.Set();
            listener.Close();
        }
    }
}
