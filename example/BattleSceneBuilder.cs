// The battle scene, as its scene file would hold it: the battle window over the game scene, each
// side's unit roots, texts and retreat button, the card anchors, the phase title, the log, the
// pile viewer, the range dialog, the test-unit buttons, and the prefabs of the unit views and
// piles. The attacker is on the left, the defender on the right.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>
    /// Pairs the scene name held by PhaseBattle with buildBattleScene.
    /// </summary>
    static void registerBattleScene()
    {
        SceneManager.register(PhaseBattle.battleSceneName, buildBattleScene);
    }

    /// <summary>
    /// Builds every part under one canvas and wires the GUIBattle fields last. GUIBattle is added
    /// first because the buttons made along the way register its methods as click listeners, and
    /// that needs the instance to exist.
    /// </summary>
    static void buildBattleScene()
    {
        GameObject canvas = Make.canvas("BattleCanvas");
        GUIBattle battle = canvas.AddComponent<GUIBattle>();
        Transform window = Make.ui("Window", canvas.transform).transform;

        GUIBattleSettings settings = canvas.AddComponent<GUIBattleSettings>();
        // Both prefabs go on the settings object, which GUIBattle receives below. The pile prefab
        // gets its count label as a child made after the prefab itself.
        settings.unitViewPrefab = unitViewPrefab();
        settings.unitStackPrefab = Engine.prefab("Pile", typeof(RectTransform), typeof(GUIUnitStack)).GetComponent<GUIUnitStack>();
        settings.unitStackPrefab.countLabel = Make.text("Count", settings.unitStackPrefab.transform);

        GUIBattleHUD hud = Make.with<GUIBattleHUD>("HUD", window);
        hud.title = Make.text("Title", hud.transform);
        hud.geoInfo = Make.text("Geo", hud.transform);
        hud.statusTitle = Make.text("StatusTitle", hud.transform);
        hud.statusDesc = Make.text("StatusDesc", hud.transform);
        hud.fightButton = Make.with<Button>("Fight", hud.transform);
        hud.fightLabel = Make.text("Label", hud.fightButton.transform);
        // The fight button calls into GUIBattle and starts hidden.
        hud.fightButton.onClick.AddListener(battle.onFightButtonClicked);
        hud.fightButton.gameObject.SetActive(false);

        // Builds Left with dir -1 and Right with dir 1. buildBattleSide uses the sign to mirror
        // positions and to choose between the attacker and defender members.
        foreach (string side in new[] { "Left", "Right" })
            buildBattleSide(battle, hud, Make.ui(side, window).transform, side == "Left" ? -1 : 1);

        GUIBattleBattlefield field = Make.with<GUIBattleBattlefield>("Battlefield", window);
        field.background = field.gameObject.AddComponent<RawImage>();
        field.background.texture = Make.blank("battlefield");

        GUIBattlePhaseTitle title = Make.with<GUIBattlePhaseTitle>("PhaseTitle", window);
        title.canvasGroup = title.gameObject.AddComponent<CanvasGroup>();
        // The phase title starts at alpha 0, fully transparent.
        title.canvasGroup.alpha = 0;
        title.title = Make.text("Title", title.transform);
        title.subtitle = Make.text("Subtitle", title.transform);

        GUIBattleLogViewer log = Make.with<GUIBattleLogViewer>("Log", window);
        log.text = Make.text("Text", log.transform);

        UnitStackViewer viewer = Make.with<UnitStackViewer>("StackViewer", window);
        viewer.list = Make.text("List", viewer.transform);
        // Closing the pile viewer calls show(false) on the viewer built here, which the lambda
        // captures.
        Make.with<Button>("Close", viewer.transform).onClick.AddListener(() => viewer.show(false));

        GameObject range = Make.ui("RangeDialog", window);
        // The range dialog is only shown or hidden: its Close button deactivates it, and it starts
        // inactive.
        Make.with<Button>("Close", range.transform).onClick.AddListener(() => range.SetActive(false));
        range.SetActive(false);

        var test = Make.ui("Test", window).transform;
        // Each pair names a test button and the GUIBattle method it calls. Five are for the player
        // and five for the enemy, covering combat, support, plane, panic and dead units.
        var buttons = new (string, Action)[]
        {
            ("CombatPlayer", battle.addCombatUnitsPlayer), ("SupportPlayer", battle.addSupportUnitsPlayer), ("PlanePlayer", battle.addPlaneUnitsPlayer),
            ("PanicPlayer", battle.addPanicUnitsPlayer), ("DeadPlayer", battle.addDeadUnitsPlayer), ("CombatEnemy", battle.addCombatUnitsEnemy),
            ("SupportEnemy", battle.addSupportUnitsEnemy), ("PlaneEnemy", battle.addPlaneUnitsEnemy), ("PanicEnemy", battle.addPanicUnitsEnemy),
            ("DeadEnemy", battle.addDeadUnitsEnemy)
        };
        // Each pass of a foreach gets fresh name and action variables, so every lambda calls the
        // method of its own pair rather than that of the last pair.
        foreach (var (name, action) in buttons)
            Make.with<Button>(name, test).onClick.AddListener(() => action());

        var clips = new GUIBattleAudioClips();
        // The six side and leader clips and the dice clip are two-channel, 44100 Hz clips of zero
        // samples made with AudioClip.Create. The same string names both the clip and the member
        // Make.set puts it on.
        foreach (string clip in new[] { "sideWinsClip", "sideLoosesClip", "sideRoutedClip", "pursuitClip", "leaderKilledClip", "leaderWoundedClip" })
            Make.set(clips, clip, AudioClip.Create(clip, 0, 2, 44100, false));
        battle.audioClips = clips;
        battle.onDiceLaunchClip = AudioClip.Create("dice", 0, 2, 44100, false);
        battle.canvasGroup = canvas.AddComponent<CanvasGroup>();
        // cardsPlayAnchor is an empty child of the window; the attacker and defender card anchors
        // were already set by buildBattleSide.
        battle.window = window;
        battle.cardsPlayAnchor = (RectTransform)Make.ui("CardsPlay", window).transform;
        battle.settings = settings;
        battle.guiBattlefield = field;
        battle.battleHUD = hud;
        battle.phaseTitle = title;
        battle.stackViewer = viewer;
        battle.logView = log;
        battle.chooseRangeDialog = range;
    }

    /// <summary>A side's roots, texts, retreat button, support count and card anchor, set on the
    /// screen's fields for the attacker (left, dir -1) or the defender (right, dir 1).</summary>
    static void buildBattleSide(GUIBattle battle, GUIBattleHUD hud, Transform side, int dir)
    {
        // s is "Left" or "Right" and enters every member name, either as is, as in
        // "unitLeftCombatARoot", or lowered, as in "leftMorale".
        string s = dir < 0 ? "Left" : "Right";
        // The side root sits 480 from the window's centre: x -480 for the attacker and 480 for the
        // defender.
        side.localPosition = new Vector3(dir * 480, 0, 0);
        // Makes a 90-wide root of the given height at (dir * x, y) inside the side and stores it
        // on GUIBattle under "unit" + s + name + "Root". Because x is mirrored, the Plane root at
        // x 300 lands at -780 from the window centre on the left and +780 on the right.
        RectTransform root(string name, float x, float y, float height)
        {
            var rt = (RectTransform)Make.ui(name, side).transform;
            rt.localPosition = new Vector3(dir * x, y, 0);
            rt.sizeDelta = new Vector2(90, height);
            Make.set(battle, "unit" + s + name + "Root", rt);
            return rt;
        }
        // CombatB sits nearest the centre at x 0, then CombatA at 100, HQ and Leader at 200 with
        // Leader 300 up, and Plane outermost at 300. Panic and Dead sit 350 below.
        root("CombatA", 100, 0, 500);
        root("CombatB", 0, 0, 500);
        root("HQ", 200, 0, 300);
        root("Leader", 200, 300, 100);
        root("Plane", 300, 0, 400);
        root("Panic", 100, -350, 90);
        root("Dead", 200, -350, 90);
        // dir decides whether the Cards child becomes the attacker's or the defender's card
        // anchor.
        Make.set(battle, "unit" + s + "ShotPos", (RectTransform)Make.ui("ShotPos", side).transform);
        Make.set(battle, dir < 0 ? "cardsAttackerAnchor" : "cardsDefenderAnchor", (RectTransform)Make.ui("Cards", side).transform);

        // The HUD texts go to lower-case members such as "leftMorale" or "rightPanicDeath", and
        // each is a child of the side root.
        Make.set(hud, s.ToLower() + "Side", Make.text("SideName", side));
        Make.set(hud, s.ToLower() + "Morale", Make.text("Morale", side));
        Make.set(hud, s.ToLower() + "Bonus", Make.text("Bonus", side));
        Text stepLost = Make.text("StepLost", side);
        Make.set(hud, s.ToLower() + "StepLost", stepLost);
        // The step-lost highlight is an Image child of the StepLost text and starts inactive.
        GameObject highlight = Make.ui("Highlight", stepLost.transform, typeof(Image));
        highlight.SetActive(false);
        Make.set(hud, s.ToLower() + "StepLostHighlight", highlight);
        Make.set(hud, s.ToLower() + "Panic", Make.text("Panics", side));
        Make.set(hud, s.ToLower() + "PanicDeath", Make.text("PanicDeathCount", side));
        // The retreat button calls the attacker's or the defender's handler according to dir,
        // starts hidden, and is stored under the matching retreat member.
        Button retreat = Make.with<Button>("Retreat", side);
        retreat.onClick.AddListener(dir < 0 ? battle.onAttackerClickedRetreat : battle.onDefenderClickedRetreat);
        retreat.gameObject.SetActive(false);
        Make.set(hud, dir < 0 ? "attackerRetreatButton" : "defenderRetreatButton", retreat);

        // The virtual support view gets a count label and an Image background, and is stored as
        // "leftVirtualSupport" or "rightVirtualSupport".
        VirtualSupportUnitView support = Make.with<VirtualSupportUnitView>("VirtualSupport", side);
        support.bonusLabel = Make.text("Count", support.transform);
        support.background = support.gameObject.AddComponent<Image>();
        Make.set(battle, s.ToLower() + "VirtualSupport", support);
    }

    /// <summary>The counter of a unit: its label, domain, die, loss, highlight and panic mark.</summary>
    static BattleUnitView unitViewPrefab()
    {
        // The prefab carries its RectTransform, CanvasGroup, Image and BattleUnitView from
        // creation, and the view's canvasGroup is that same CanvasGroup.
        GameObject go = Engine.prefab("BattleUnit", typeof(RectTransform), typeof(CanvasGroup), typeof(Image), typeof(BattleUnitView));
        BattleUnitView view = go.GetComponent<BattleUnitView>();
        view.canvasGroup = go.GetComponent<CanvasGroup>();
        view.label = Make.text("Label", go.transform);
        view.domainLabel = Make.text("Domain", go.transform);
        view.diceLabel = Make.text("Dice", go.transform);
        // The dice label and the highlight start inactive. The panic mark is a text reading P,
        // stored as its GameObject.
        view.diceLabel.gameObject.SetActive(false);
        view.lossLabel = Make.text("Loss", go.transform);
        view.highlight = Make.with<Image>("Highlight", go.transform);
        view.highlight.gameObject.SetActive(false);
        view.panicMark = Make.text("Panic", go.transform, "P").gameObject;
        // The wound and death clips are two-channel, 44100 Hz clips of zero samples.
        view.woundClip = AudioClip.Create("wound", 0, 2, 44100, false);
        view.deathClip = AudioClip.Create("death", 0, 2, 44100, false);
        return view;
    }
}
