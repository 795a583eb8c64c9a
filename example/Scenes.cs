// The scenes, as their scene files would hold them: each builder makes a scene's objects, their
// components and their serialized references, with blank placeholder art.
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ZalviVan.FeedReader;

public static partial class Scenes
{
    public const string splashScreen = "SplashScreen";
    /// <summary>
    /// The main menu name comes from GlobalManager, so both refer to the same string.
    /// </summary>
    public const string mainMenu = GlobalManager.mainMenuSceneName;

    /// <summary>The news feeds that the main menu reads.</summary>
    public static readonly (string name, int appId)[] feeds = { ("Game news", 1000010), ("Studio news", 1000020) };

    /// <summary>
    /// Pairs every scene name with its builder: the splash screen, the main menu, the game scenes
    /// and the battle scene.
    /// </summary>
    public static void registerAll()
    {
        SceneManager.register(splashScreen, buildSplashScreen);
        SceneManager.register(mainMenu, buildMainMenu);
        registerGameScenes();
        registerBattleScene();
    }

    /// <summary>The managers that live across scenes.</summary>
    public static void buildManagers()
    {
        // All these managers share one GameObject, and the UIManager gets a fresh Theme instance
        // made in memory.
        var go = new GameObject("Managers");
        go.AddComponent<GlobalManager>();
        go.AddComponent<StatisticManager>();
        go.AddComponent<UIManager>().Theme = ScriptableObject.CreateInstance<Theme>();
    }

    static void buildSplashScreen()
    {
        // The splash screen's three title images are children of its canvas.
        Transform canvas = Make.canvas("SplashCanvas").transform;
        SplashScreen splash = canvas.gameObject.AddComponent<SplashScreen>();
        splash.editorTitle = Make.with<Image>("EditorTitle", canvas);
        splash.teamTitle = Make.with<Image>("TeamTitle", canvas);
        splash.gameTitle = Make.with<Image>("GameTitle", canvas);
    }

    static void buildMainMenu()
    {
        Transform canvas = Make.canvas("MainMenuCanvas").transform;
        // The background and the version label sit on the menu canvas; the label carries only its
        // InitGameVersionLabel component.
        Make.ui("Background", canvas, typeof(RawImage)).GetComponent<RawImage>().texture = Make.blank("background");
        Make.ui("Version", canvas, typeof(InitGameVersionLabel));

        WelcomeMesage welcome = Make.with<WelcomeMesage>("Welcome", canvas);
        welcome.mainMenuProfileMsg = Make.text("Message", welcome.transform);

        Make.ui("LaunchLastGame", canvas, typeof(Button), typeof(LaunchLastGameButton));

        // The loading, load and save windows all start inactive.
        GameObject loading = Make.ui("Loading", canvas, typeof(Loading));
        loading.SetActive(false);
        LoadGameStrings load = Make.with<LoadGameStrings>("LoadWindow", canvas);
        load.title = Make.text("Title", load.transform);
        load.gameObject.SetActive(false);
        SaveGameStrings save = Make.with<SaveGameStrings>("SaveWindow", canvas);
        save.title = Make.text("Title", save.transform);
        save.newSaveLabel = Make.text("NewSave", save.transform);
        save.gameObject.SetActive(false);

        buildNewsFeed(canvas);
    }

    static void buildNewsFeed(Transform canvas)
    {
        // The news item prefab has its button, picture, title and date wired into RssItemView by
        // member name.
        GameObject itemPrefab = Engine.prefab("NewsItem", typeof(RectTransform), typeof(Button), typeof(RssItemView));
        RssItemView itemView = itemPrefab.GetComponent<RssItemView>();
        Make.set(itemView, "button", itemPrefab.GetComponent<Button>());
        Make.set(itemView, "image", Make.with<RawImage>("Picture", itemPrefab.transform));
        Make.set(itemView, "title", Make.text("Title", itemPrefab.transform));
        Make.set(itemView, "date", Make.text("Date", itemPrefab.transform));

        // RssItemsScroller sits on the feed root and is handed the EnhancedScroller child and the
        // item prefab.
        GameObject news = Make.ui("NewsFeed", canvas);
        EnhancedScroller scroller = Make.with<EnhancedScroller>("Items", news.transform);
        RssItemsScroller items = news.AddComponent<RssItemsScroller>();
        Make.set(items, "itemScroller", scroller);
        Make.set(items, "itemViewPrefab", itemView);

        var apps = new List<AppInfo>();
        // Each feed pair becomes one AppInfo instance. Its object name and appName are both the
        // feed name, and it gets the pair's appId and a blank default picture.
        foreach (var (name, appId) in feeds)
        {
            AppInfo app = ScriptableObject.CreateInstance<AppInfo>();
            app.name = app.appName = name;
            app.appId = appId;
            app.defaultImage = Make.blank("default news picture");
            apps.Add(app);
        }
        // FeedReaderGUI gets the AppInfo list, one per feed in order, and the items scroller.
        FeedReaderGUI reader = news.AddComponent<FeedReaderGUI>();
        Make.set(reader, "feeds", apps);
        Make.set(reader, "scroller", items);
    }
}
