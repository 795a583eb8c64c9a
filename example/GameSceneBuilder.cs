// The game scene, as its scene file would hold it: the camera, the map with its prefabs, the HUD,
// the card hand, the alert box, the tooltip window and the dynamic message window; and the scene
// of the air battle results.
using AQUAS_Lite;
using CardsAnim;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    public const string gameScene = "GameScene";

    static void registerGameScenes()
    {
        SceneManager.register(gameScene, buildGameScene);
        // The air battle results scene is named by SharedData's phase scene prefix plus
        // "PhaseAerialBattleDetails", the same string buildAerialBattleDetails gives its canvas.
        SceneManager.register(SharedData.guiPhaseScenePrefix + "PhaseAerialBattleDetails", buildAerialBattleDetails);
    }

    /// <summary>The air battle results: their text and the button that passes the phase.</summary>
    static void buildAerialBattleDetails()
    {
        // The canvas carries the details component, and Continue calls its onContinueClicked.
        GUIPhaseAerialBattleDetails details = Make.canvas(SharedData.guiPhaseScenePrefix + "PhaseAerialBattleDetails").AddComponent<GUIPhaseAerialBattleDetails>();
        details.battlesText = Make.text("Battles", details.transform);
        Make.with<Button>("Continue", details.transform).onClick.AddListener(details.onContinueClicked);
    }

    /// <summary>
    /// Builds in dependency order. The dynamic message window comes before the map, which keeps a
    /// reference to it. The map comes before the HUD, which puts the stack viewer and action
    /// buttons on it. The HUD comes before the cards, which are parented under the HUD canvas. The
    /// alert and the tooltip stand alone on their own canvases.
    /// </summary>
    static void buildGameScene()
    {
        // The camera is tagged MainCamera, so Camera.main finds it. It sits at z -10, in front of
        // objects at z 0 along its forward axis.
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraManager), typeof(AQUAS_Lite_Camera)) { tag = "MainCamera" };
        camera.transform.position = new Vector3(0, 0, -10);

        // One GameObject holds the scene's managers: assets, event activation, phase messages, the
        // scene itself, and later sound, in-game messages and feedback.
        GameScene scene = new GameObject("GameScene", typeof(AssetManager), typeof(GameEventActivator), typeof(PhaseMessageManager)).AddComponent<GameScene>();
        buildSound(scene.gameObject);
        // One message canvas holds both the dynamic window and the static message.
        Transform messages = Make.canvas("MessageCanvas").transform;
        InGameDynamicMessageWindow dynamicMessage = buildDynamicMessage(messages);
        // The same dynamic window goes to the map, the message manager and the feedback manager.
        scene.map = buildMap(dynamicMessage);
        InGameMessageManager messageManager = scene.gameObject.AddComponent<InGameMessageManager>();
        messageManager.dynamicWindow = dynamicMessage;
        messageManager.staticCanvas = buildStaticMessage(messages);
        scene.gameObject.AddComponent<GEEFeedbackManager>().window = dynamicMessage;
        scene.hud = buildHUD(scene.map);
        // scene.hud.transform is the HUD canvas, because buildHUD adds HUD to the canvas object.
        scene.guiCards = buildCards(scene.hud.transform);
        buildAlert();
        buildTooltip();
    }

    /// <summary>
    /// Builds the region and unit view prefabs and hands them to a new Map, together with its
    /// hidden AI arrow and highlight mark and the message window.
    /// </summary>
    static Map buildMap(InGameDynamicMessageWindow messageWindow)
    {
        GameObject regionPrefab = Engine.prefab("Region", typeof(RegionView));
        RegionView region = regionPrefab.GetComponent<RegionView>();
        // The region name text sits 3 units above the region origin, and the anchor text 3 below.
        region.label = worldText("Name", regionPrefab.transform, new Vector3(0, 3, 0));
        region.anchorsOut = worldText("Out", regionPrefab.transform, new Vector3(0, -3, 0));

        GameObject unitPrefab = Engine.prefab("Units", typeof(RegionAnchorUnitView), typeof(OnZoomResizer));
        RegionAnchorUnitView units = unitPrefab.GetComponent<RegionAnchorUnitView>();
        // The unit view's label is a Text added straight to the prefab object.
        units.label = unitPrefab.AddComponent<Text>();
        OnZoomResizer resizer = unitPrefab.GetComponent<OnZoomResizer>();
        // Set through Make.set by member name: camera size bounds of 30 and 6, and a minimum scale
        // of 0.2.
        Make.set(resizer, "cameraSizeMaxThreshold", 30f);
        Make.set(resizer, "cameraSizeMinThreshold", 6f);
        Make.set(resizer, "minScale", 0.2f);

        Map map = new GameObject("Map").AddComponent<Map>();
        map.regionViewPrefab = region;
        map.unitViewPrefab = units;
        // The AI arrow and the highlight mark are world texts at the map origin that start
        // inactive.
        map.aiArrow = worldText("AIArrow", map.transform, Vector3.zero);
        map.aiArrow.gameObject.SetActive(false);
        map.highlightMark = worldText("Highlight", map.transform, Vector3.zero);
        map.highlightMark.gameObject.SetActive(false);
        map.messageWindow = messageWindow;
        return map;
    }

    /// <summary>
    /// Passing false to SetParent keeps the new object's local values instead of its world
    /// position, so the offset set next is relative to the parent.
    /// </summary>
    static Text worldText(string name, Transform parent, Vector3 local)
    {
        var go = new GameObject(name, typeof(Text));
        go.transform.SetParent(parent, false);
        go.transform.localPosition = local;
        return go.GetComponent<Text>();
    }

    /// <summary>
    /// Makes a stretched safe-area panel that crops on the top, left and right but not the bottom.
    /// It then fills in HUD's texts and buttons and the map's on-screen controls.
    /// </summary>
    static HUD buildHUD(Map map)
    {
        Transform canvas = Make.canvas("HUDCanvas").transform;
        GameObject panel = Make.ui("Panel", canvas, typeof(SafeAreaWindow));
        Make.stretch((RectTransform)panel.transform);
        SafeAreaWindow safeArea = panel.GetComponent<SafeAreaWindow>();
        safeArea.crop = safeArea.top = safeArea.left = safeArea.right = true;

        HUD hud = canvas.gameObject.AddComponent<HUD>();
        hud.turnText = smallScreenText("Turn", panel.transform);
        hud.playerText = smallScreenText("Player", panel.transform);
        hud.phaseText = smallScreenText("Phase", panel.transform);

        // The nation flag and the next-phase button each carry a TooltipComponent; the button's is
        // given the key "Tooltip_NextPhase".
        hud.nationFlag = Make.ui("NationFlag", panel.transform, typeof(GUIWawNationFlag), typeof(TooltipComponent)).GetComponent<GUIWawNationFlag>();

        GameObject next = Make.ui("NextPhase", panel.transform, typeof(NextPhaseButton), typeof(TooltipComponent));
        hud.nextPhaseButton = next.GetComponent<NextPhaseButton>();
        hud.nextPhaseButton.glowImage = Make.with<Image>("Glow", next.transform);
        Make.set(next.GetComponent<TooltipComponent>(), "text", "Tooltip_NextPhase");
        Make.text("Label", next.transform, "Next phase");

        hud.cameraControls = Make.with<CameraControls>("CameraControls", panel.transform);
        // NextStack is a child of the camera controls and calls their focusNextStack.
        Button nextStack = Make.with<Button>("NextStack", hud.cameraControls.transform);
        nextStack.onClick.AddListener(hud.cameraControls.focusNextStack);

        // The map's stack viewer text and action buttons live on the HUD panel and start hidden.
        // Launch sits inside the action buttons, so deactivating them hides it too.
        map.unitStackViewer = Make.text("StackViewer", panel.transform);
        map.unitStackViewer.gameObject.SetActive(false);
        map.actionButtons = Make.ui("Actions", panel.transform);
        map.launchButton = Make.with<Button>("Launch", map.actionButtons.transform);
        Make.text("Label", map.launchButton.transform, "Launch");
        map.actionButtons.SetActive(false);
        return hud;
    }

    /// <summary>The hand at the bottom of the screen, over its background; above it the selected
    /// spot, then the play zone; the phantom card's layer over them all.</summary>
    static GUICards buildCards(Transform canvas)
    {
        // Every x here is half of Screen.width, read once at build time; at 1920 pixels wide, each
        // part is centred at x 960.
        GUICards cards = Make.with<GUICards>("Cards", canvas);
        Make.stretch((RectTransform)cards.transform);
        cards.handBackground = Make.ui("HandBackground", cards.transform, typeof(Image));
        // The background sits at y 100 and measures 1100 by 200; the hand sits at y 130, just
        // above the background's centre.
        cards.handBackground.transform.position = new Vector3(Screen.width / 2f, 100);
        ((RectTransform)cards.handBackground.transform).sizeDelta = new Vector2(1100, 200);

        GameObject hand = Make.ui("Hand", cards.transform, typeof(CardPlacer), typeof(CardsHand));
        hand.transform.position = new Vector3(Screen.width / 2f, 130);
        CardPlacer placer = hand.GetComponent<CardPlacer>();
        // The select zone is at y 430 with scale 1.25, and the play zone at y 720 with scale 1.5.
        // zone makes both as children of Cards.
        Make.set(placer, "selectZone", zone("SelectZone", cards.transform, 430, 1.25f));
        Make.set(placer, "playZone", zone("PlayZone", cards.transform, 720, 1.5f));
        // The phantom layer is made after the zones, so as a later sibling it draws over them. It
        // stretches to cover the whole Cards area.
        GameObject phantoms = Make.ui("Phantom", cards.transform);
        Make.stretch((RectTransform)phantoms.transform);

        cards.hand = hand.GetComponent<CardsHand>();
        // The hand gets the placer from its own object, the card prefab and the phantom layer.
        Make.set(cards.hand, "placer", placer);
        Make.set(cards.hand, "cardPrefab", buildCardPrefab());
        Make.set(cards.hand, "phantomLayer", (RectTransform)phantoms.transform);
        // Pass calls passBattleCards on GUICards.
        Make.with<Button>("Pass", cards.transform).onClick.AddListener(cards.passBattleCards);
        return cards;
    }

    /// <summary>
    /// Places an empty rect centred across the screen at height y with a uniform scale; scale 1.5
    /// gives a localScale of (1.5, 1.5, 1.5).
    /// </summary>
    static RectTransform zone(string name, Transform parent, float y, float scale)
    {
        RectTransform spot = (RectTransform)Make.ui(name, parent).transform;
        spot.position = new Vector3(Screen.width / 2f, y);
        spot.localScale = Vector3.one * scale;
        return spot;
    }

    /// <summary>The card view prefab: highlight, back, front and gray filter, in the sibling order
    /// its face swap relies on, and the tooltip that the view gives its text.</summary>
    static CardView buildCardPrefab()
    {
        // The card is 140 by 200 and carries its view, CanvasGroup and tooltip from creation.
        GameObject card = Engine.prefab("Card", typeof(RectTransform), typeof(CardView), typeof(CanvasGroup), typeof(TooltipComponent));
        ((RectTransform)card.transform).sizeDelta = new Vector2(140, 200);
        CardView view = card.GetComponent<CardView>();
        // Unity UI draws later siblings on top, so the back covers the highlight, the front covers
        // the back, and the gray filter covers the front.
        RawImage highlight = Make.with<RawImage>("Highlight", card.transform);
        highlight.color = new Color(1, 0.85f, 0.4f, 0.5f);
        RawImage back = Make.with<RawImage>("Back", card.transform);
        back.texture = Make.blank("card_back");
        Make.set(view, "highlightRenderer", highlight);
        Make.set(view, "cardBack", back);
        Make.set(view, "cardFront", Make.ui("Front", card.transform));
        Make.set(view, "grayFilter", Make.ui("GrayFilter", card.transform, typeof(Image)));
        Make.set(view, "canvasGroup", card.GetComponent<CanvasGroup>());
        // The card's tooltip takes its content from the CardView itself.
        Make.set(card.GetComponent<TooltipComponent>(), "contentProvider", view);
        return view;
    }

    /// <summary>
    /// Makes a text with a GUITextSmallScreenAdapter whose small-screen font size is 10; used for
    /// the turn, player and phase texts.
    /// </summary>
    static Text smallScreenText(string name, Transform parent)
    {
        Text text = Make.text(name, parent);
        GUITextSmallScreenAdapter adapter = text.gameObject.AddComponent<GUITextSmallScreenAdapter>();
        adapter.smallScreenFontSize = 10;
        return text;
    }

    static void buildAlert()
    {
        // The alert has its own canvas: a window holding a message and confirm and cancel buttons,
        // with no listeners attached here.
        AlertManager alert = Make.canvas("AlertCanvas").AddComponent<AlertManager>();
        alert.window = Make.ui("Window", alert.transform);
        alert.message = Make.text("Message", alert.window.transform);
        alert.confirmButton = Make.with<Button>("Confirm", alert.window.transform);
        alert.cancelButton = Make.with<Button>("Cancel", alert.window.transform);
    }

    static void buildTooltip()
    {
        // The tooltip window lives on its own canvas with a TooltipManager, and inScreen binds the
        // window, the canvas and the text rect.
        GameObject canvas = Make.canvas("TooltipCanvas");
        TooltipWindow window = Make.with<TooltipWindow>("Tooltip", canvas.transform);
        window.canvasGroup = window.GetComponent<CanvasGroup>();
        window.text = Make.with<TextMeshProUGUI>("Text", window.transform);
        inScreen(window, canvas, (RectTransform)window.text.transform);
        canvas.AddComponent<TooltipManager>().window = window;
    }

    static InGameDynamicMessageWindow buildDynamicMessage(Transform canvas)
    {
        // The dynamic window is made on the given canvas and, like the tooltip, bound to it by
        // inScreen with its text as content.
        InGameDynamicMessageWindow window = Make.with<InGameDynamicMessageWindow>("DynamicMessage", canvas);
        window.text = Make.text("Text", window.transform);
        inScreen(window, canvas.gameObject, (RectTransform)window.text.transform);
        return window;
    }

    static void buildSound(GameObject managers)
    {
        // Three AudioSources for ambient, effects and UI sound are children of the managers object
        // and wired into one SoundManager.
        SoundManager sound = managers.AddComponent<SoundManager>();
        sound.ambientSource = Make.with<AudioSource>("Ambient", managers.transform);
        sound.fxSource = Make.with<AudioSource>("FX", managers.transform);
        sound.uiSource = Make.with<AudioSource>("UI", managers.transform);
    }

    /// <summary>The framed message window, closed, behind its dark filter.</summary>
    static InGameStaticMessageCanvas buildStaticMessage(Transform canvas)
    {
        // The dark filter is made before the window, so the window is the later sibling and draws
        // over it. The filter starts at alpha 0 and lets clicks through.
        CanvasGroup filter = Make.with<CanvasGroup>("DarkFilter", canvas);
        Make.stretch((RectTransform)filter.transform);
        filter.alpha = 0;
        filter.blocksRaycasts = filter.interactable = false;

        // The window starts transparent. The title, the content group, the text and the picture
        // all hang under it, with the picture hidden.
        InGameStaticMessageCanvas window = Make.with<InGameStaticMessageCanvas>("StaticMessage", canvas);
        window.mainCanvasGroup = window.GetComponent<CanvasGroup>();
        window.mainCanvasGroup.alpha = 0;
        window.darkFilterCanvasGroup = filter;
        window.title = Make.text("Title", window.transform);
        window.titleRectTransform = (RectTransform)window.title.transform;
        // The text and picture sit in the minimizable group, while the title and the buttons stay
        // outside it.
        window.minimizableGroup = Make.with<CanvasGroup>("Content", window.transform);
        window.text = Make.with<TextMeshProUGUI>("Text", window.minimizableGroup.transform);
        window.contentRectTransform = (RectTransform)window.text.transform;
        window.image = Make.with<RawImage>("Picture", window.minimizableGroup.transform);
        window.image.gameObject.SetActive(false);

        // Minimize and maximize each call the window's matching handler. The maximize button
        // starts hidden, and the window keeps both the component and the GameObject of each
        // button.
        Button minimize = Make.with<Button>("Minimize", window.transform);
        minimize.onClick.AddListener(window.onMinimizeClicked);
        window.minimizeButtonGO = minimize.gameObject;
        GameObject maximize = Make.ui("Maximize", window.transform, typeof(Button), typeof(GlowButton));
        maximize.GetComponent<Button>().onClick.AddListener(window.onMaximizeClicked);
        window.maximizeButton = maximize.GetComponent<GlowButton>();
        window.maximizeButton.glowImage = Make.with<Image>("Glow", maximize.transform);
        window.maximizeButtonGO = maximize;
        maximize.SetActive(false);

        // Continue calls hide on the window and starts hidden.
        GameObject next = Make.ui("Continue", window.transform, typeof(NextPhaseButton));
        next.GetComponent<Button>().onClick.AddListener(window.hide);
        window.continueButton = next.GetComponent<NextPhaseButton>();
        window.continueButton.glowImage = Make.with<Image>("Glow", next.transform);
        window.continueButtonGO = next;
        next.SetActive(false);
        // The whole window is deactivated only after all its children are made.
        window.gameObject.SetActive(false);
        return window;
    }

    /// <summary>The rects an InScreenRectTransform keeps inside its canvas.</summary>
    static void inScreen(InScreenRectTransform panel, GameObject canvas, RectTransform content)
    {
        // Gives the panel the canvas rect, its own rect as the container and the content rect, all
        // by member name.
        Make.set(panel, "canvasRectTransform", (RectTransform)canvas.transform);
        Make.set(panel, "containerRectTransform", (RectTransform)panel.transform);
        Make.set(panel, "contentRectTransform", content);
    }
}
