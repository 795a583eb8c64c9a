/*
 * Runs the cards and scenario events of the Coastal Front scenario inside a started game scene.
 * The constructor loads the scenario and starts the scene, run() advances the game by a number of
 * seconds, and host.execute sends clicks and pointer gestures to objects named by their scene
 * path. Tests read the static message text, card and event flags and the hand's views. From these
 * they check when events fire and end, which cards can be played and why not, how playing,
 * cancelling and ending cards works, what survives a save, and how the message canvas shows,
 * queues and closes messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CardTests : TestBase
{
    /// <summary>
    /// Clicking this button closes the static message shown on screen.
    /// </summary>
    const string continueButton = "click MessageCanvas/StaticMessage/Continue";

    /// <summary>
    /// Every test begins in the game scene at the start of the first phase, with its events not yet
    /// shown.
    /// </summary>
    public CardTests()
    {
        PathGameData.Init("Coastal Front");
        host.start(Scenes.gameScene);
    }

    static Card card(string name) => GM.cards.toArray.Single(c => c.name == name);

    static ScenarioEvent evt(string name) => GM.sc.Events.toArray.Single(e => e.name == name);

    static Player north => GM.players[0];

    static Player south => GM.players[1];

    /// <summary>
    /// The text of the static message, so this always reads the message shown last.
    /// </summary>
    static string message => find("MessageCanvas/StaticMessage/Content/Text").GetComponent<TMPro.TMP_Text>().text;

    /// <summary>Closes the messages of the phase start, so that the phase goes on.</summary>
    void startPhase()
    {
        run(1f);
        // One click is enough: the parade's message blocks the phase and the storm warning after
        // it does not, as the first test shows through the map's drag handler.
        host.execute(continueButton);
        run(1f);
    }

    [Fact]
    public void EventsFireAtThePhaseStartHighestPriorityFirstAndTheBlockingOneWaits()
    {
        run(1f);
        Assert.Equal("The garrison of Harbor Town marches before the crowd.", message);
        Assert.True(evt("Event_HarborParade").isActive);
        Assert.False(evt("Event_StormWarning").isActive);
        // The phase waits for the events: the map takes no drag yet.
        Assert.Null(GSM.map.onUnitDragEnded);
        // The parade's message frames Harbor Town on the map.
        Assert.Equal("Harbor Town", string.Join(",", ((DisplayMessageEffect)evt("Event_HarborParade").mainEffects[0]).regionsToFrame.Select(r => r.name)));

        host.execute(continueButton);
        run(1f);
        Assert.Equal("A storm is coming in from the sea.", message);
        Assert.True(evt("Event_StormWarning").isActive);
        Assert.NotNull(GSM.map.onUnitDragEnded);
        // The South's event is not the current side's, and fires in its own turn.
        Assert.False(evt("Event_SouthernOffensive").isActive);
    }

    [Fact]
    public void EventsEndAtTheNextPhaseAndDelayedEffectsComeOnTheirTurn()
    {
        startPhase();
        // Ending the phase asks for confirmation, and the second click gives it.
        host.execute("click HUDCanvas/Panel/NextPhase");
        host.execute("click AlertCanvas/Window/Confirm");
        run(0.5f);
        // The storm warning ends with the next phase, and the parade's end is reported in the
        // dynamic message.
        Assert.False(evt("Event_StormWarning").isActive);
        Assert.Contains("Harbor parade has ended", find("MessageCanvas/DynamicMessage/Text").GetComponent<Text>().text);
        run(8f);
        // The convoy's second message is due a turn after it sails, so the event stays active.
        ScenarioEvent convoy = evt("Event_SupplyConvoy");
        Assert.True(convoy.isActive);
        Assert.Equal("A convoy sets sail for the front.", message);
        Assert.False(convoy.mainEffects[1].applied);

        // Raising the phase start by hand at turn 2 gives the convoy's delayed message its turn.
        GM.sc.Current.currentTurn = 2;
        GM.sc.Events.OnNewPhaseStarted(null, null);
        run(1f);
        // The second effect is applied only now that its turn has come.
        Assert.True(convoy.mainEffects[1].applied);
        Assert.Equal("The supplies are unloaded at the harbor.", message);
        // Its first message ended, but not the event.
        Assert.DoesNotContain("Supply convoy", MonoSingleton<GEEFeedbackManager>.Instance.window.text.text);
    }

    [Fact]
    public void EachSideStartsWithItsHandAndDeck()
    {
        Assert.Equal(new[] { "Card_AirCover", "Card_Propaganda" }, north.cardsInHand.Select(c => c.name));
        Assert.Equal(new[] { "Card_Sabotage" }, south.cardsInHand.Select(c => c.name));
        Assert.Equal(3, north.deck.count);
        // Deck position 1 is the last card of the deck.
        Assert.Equal("Card_FieldHospital", north.deck[north.deck.count - 1].name);
        Assert.Equal(new[] { "Card_Entrenchment" }, south.deck.Select(c => c.name));
    }

    [Fact]
    public void CardsArePlayableByPhaseWithTheirMainOrAlternativeEffects()
    {
        startPhase();
        Card propaganda = card("Card_Propaganda");
        // The call returns true because at least one North card can be played in land movement.
        Assert.True(GM.cards.updatePlayableCards(north, GM.sc, null, GamePhaseType.LandMovement));
        Assert.True(card("Card_AirCover").isPlayable);
        // The fort is not the North's: the alternative effect is chosen.
        Assert.Equal(propaganda.altEffects, propaganda.EffectsToApply);
        Assert.False(GM.cards.hasForcedPlayCards(GM.sc));

        // Each refusal leaves its reason in reasonNotPlayable as text.
        Assert.False(propaganda.updatePlayableState(GM.sc, null, GamePhaseType.NavalMovement, false));
        Assert.Equal("Wrong phase", propaganda.reasonNotPlayable);
        Assert.False(card("Card_Sabotage").updatePlayableState(GM.sc, null, GamePhaseType.LandMovement, false));
        Assert.Equal("Side different from current one", card("Card_Sabotage").reasonNotPlayable);
        // The field hospital lies in the deck, not the hand, and cannot be played.
        Assert.False(card("Card_FieldHospital").updatePlayableState(GM.sc, null, GamePhaseType.LandMovement, true));

        // A permanent ForbidCardPlay malus on the North's side makes none of its cards playable.
        north.nationSide.AddModifier(new Modificator(ModificatorEffectType.ForbidCardPlay, ModificatorType.Malus, ModificatorDurationType.Permanent, "embargo"));
        Assert.False(GM.cards.updatePlayableCards(north, GM.sc, null, GamePhaseType.LandMovement));
        Assert.False(north.hasPlayableCards);
        // The refusal also clears the player's and the phase's flags for playable cards.
        Assert.False(GM.phases.getPhase(GamePhaseType.LandMovement).hasPlayableCards);
    }

    [Fact]
    public void TheHumanPlaysACardByDraggingItFromTheHandOnScreen()
    {
        startPhase();
        // The South holds back its sabotage, which would cancel the card at once.
        south.cardsInHand.removeCard(card("Card_Sabotage"));
        card("Card_Propaganda").setPlayableState(false);
        const string path = "HUDCanvas/Cards/Hand/Card_AirCover";
        Assert.Equal(CardsAnim.CardNotifierState.HIGHLIGHTED, find(path).GetComponent<CardsAnim.CardView>().NotifierState);
        // The first message framed the map and folded the hand: a click unfolds it.
        Assert.True(GSM.guiCards.hand.IsHidden);
        host.execute("click " + path);
        run(0.5f);
        // Pressing, dragging to screen point (960, 720) and releasing drops the card on the map,
        // which plays it.
        host.execute("pointer down " + path);
        host.execute($"pointer drag {path} 960 720");
        run(0.6f);
        host.execute($"pointer up {path} 960 720");
        run(1f);
        Assert.True(card("Card_AirCover").isActive);
        Assert.Equal("Fighters patrol above the front until next turn.", message);
        // The hand is shown again as it now stands: the card waits, unlit, in the row of the cards
        // in play, and shakes with the next phase.
        Assert.Equal(CardsAnim.CardNotifierState.HIGHLIGHTED, find("HUDCanvas/Cards/Hand/Card_Propaganda").GetComponent<CardsAnim.CardView>().NotifierState);
        Assert.Equal(CardsAnim.CardNotifierState.DEFAULT, find(path).GetComponent<CardsAnim.CardView>().NotifierState);
        // The scale is compared to two decimal places.
        Assert.Equal(0.6f, find(path).transform.localScale.x, 2);
        host.execute("click HUDCanvas/Panel/NextPhase");
        host.execute("click AlertCanvas/Window/Confirm");
        run(0.1f);
        // Once the next phase begins, the shake has changed the card's scale.
        Assert.NotEqual(Vector3.one * 0.6f, find(path).transform.localScale);

        // A card added to the recently active, then shaken as the battle screen does; the callback
        // runs once, when the shake ends.
        const string propaganda = "HUDCanvas/Cards/Hand/Card_Propaganda";
        run(1f);
        Vector3 scale = find(propaganda).transform.localScale;
        int shaken = 0;
        GM.cards.addToRecentlyActive(card("Card_Propaganda"));
        GSM.guiCards.shakeRecentlyActiveCards(() => shaken++);
        run(0.25f);
        // Halfway through the shake the scale differs from its resting value.
        Assert.NotEqual(scale, find(propaganda).transform.localScale);
        run(1f);
        // One second later the shake is over, the callback has run exactly once, and the scale is
        // back to what it was.
        Assert.Equal(1, shaken);
        Assert.Equal(scale, find(propaganda).transform.localScale);
    }

    [Fact]
    public void APlayedCardLeavesTheHandActsAndMayBeCanceled()
    {
        startPhase();
        Card airCover = card("Card_AirCover");
        AbstractGameEvent played = null;
        // A successful play returns true and hands the played card to the callback.
        Assert.True(north.playCard(airCover, null, e => played = e));
        Assert.Same(airCover, played);
        Assert.DoesNotContain(airCover, north.cardsInHand);
        Assert.Equal("Fighters patrol above the front until next turn.", message);
        Assert.Contains(airCover, GM.cards.recentlyActiveCards);
        Assert.Same(airCover, GM.cards.cardsPlayed(1, north).Single());
        Assert.False(GM.cards.allCardsPlayedForSide(north.nationSide, 1));
        // A card no longer in the hand cannot be played a second time.
        Assert.False(north.playCard(airCover, null, null));

        // The South, a computer, plays at once its sabotage that cancels it, and the one-shot card
        // leaves the game.
        Card sabotage = card("Card_Sabotage");
        Assert.Same(sabotage, GM.cards.cardsPlayed(south.nationSide, 1, GamePhaseType.LandMovement, true, true).Single());
        Assert.False(airCover.isActive);
        Assert.True(airCover.isRemovedFromGame);
        // With the sabotage already played, the South has no cancelling card left.
        Assert.Null(GM.cards.getCancellingCard(south, sabotage, null));
    }

    [Fact]
    public void ActiveCardsEndWithTheirEffectsAndGoBackToTheDeck()
    {
        startPhase();
        south.cardsInHand.removeCard(card("Card_Sabotage"));
        Card propaganda = card("Card_Propaganda");
        Card airCover = card("Card_AirCover");
        north.playCard(propaganda, null, null);
        north.playCard(airCover, null, null);
        host.execute("click HUDCanvas/Panel/NextPhase");
        host.execute("click AlertCanvas/Window/Confirm");
        // The eight seconds let the phase change play out, ending the phase-long propaganda.
        run(8f);
        // The propaganda lasted its phase and is back in the deck; the air cover lasts the turn.
        Assert.False(propaganda.isActive);
        Assert.True(propaganda.inDeck);
        Assert.Contains(propaganda, north.deck);
        Assert.True(airCover.isActive);
        // Raising the turn change and then updating the active cards ends the turn-long air cover,
        // which the update reports in ended.
        GM.sc.raiseTurnChanged();
        CardDeck withNewEffects, ended;
        GM.cards.updateActiveCards(GM.sc, null, out withNewEffects, out ended);
        Assert.Same(airCover, ended.Single());
        Assert.True(airCover.isRemovedFromGame);
    }

    [Fact]
    public void APhaseOnlyCardEndsWithItsPhase()
    {
        startPhase();
        south.cardsInHand.removeCard(card("Card_Sabotage"));
        Card airCover = card("Card_AirCover");
        // The phaseOnly flag of the card's first effect is set by reflection, making the effect
        // end with its phase.
        typeof(GameEventEffect).GetProperty("phaseOnly").SetValue(airCover.mainEffects[0], true);
        north.playCard(airCover, null, null);
        host.execute("click HUDCanvas/Panel/NextPhase");
        host.execute("click AlertCanvas/Window/Confirm");
        run(0.5f);
        Assert.False(airCover.isActive);
        Assert.Contains("Air cover has ended", find("MessageCanvas/DynamicMessage/Text").GetComponent<Text>().text);
    }

    [Fact]
    public void CardsAndEventsGoThroughTheSave()
    {
        startPhase();
        south.cardsInHand.removeCard(card("Card_Sabotage"));
        Card airCover = card("Card_AirCover");
        north.playCard(airCover, null, null);
        // The save goes through JSON and back, so it holds only what survives serialisation.
        var save = throughJson(GM.sc.toDictionary());

        // Reloading the scenario puts the card back to its starting state before the save is
        // applied.
        GM.sc.loadScenario();
        Assert.False(card("Card_AirCover").isActive);
        GM.sc.fromDictionary(save, true);
        airCover = card("Card_AirCover");
        Assert.True(airCover.isActive);
        // After the load, the private effectsToApply field holds the main effects list itself.
        Assert.Same(airCover.mainEffects, typeof(AbstractGameEvent).GetField("effectsToApply", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(airCover));
        Assert.True(airCover.mainEffects[0].active);
        Assert.Same(north, airCover.lastPlayCurrentPlayer);
        Assert.DoesNotContain(airCover, north.cardsInHand);
        Assert.True(evt("Event_StormWarning").isActive);
        // Two events have been numbered so far.
        Assert.Equal(2, GM.sc.Events.NextEventNumber() - 1);
    }

    [Fact]
    public void ConditionsCombineWithAllOrAny()
    {
        string fort = GM.regions.toArray.Single(r => r.name == "Old Fort").id.ToString();
        string harbor = GM.regions.toArray.Single(r => r.name == "Harbor Town").id.ToString();
        // The local function builds a North card with two ownership conditions, one for the fort
        // and one for the harbor, and asks whether it can be played in land movement.
        bool playable(string op)
        {
            var c = new Card(Guid.NewGuid());
            c.fromDictionary(new Dictionary<string, object>
            {
                { "sideId", north.nationSide.id.ToString() }, { "inHandAtStart", true }, { "conditionsOp", op },
                { "playablePhases", new List<object> { "LandMovement" } },
                { "conditions", new List<object> { condition(fort), condition(harbor) } },
                { "effects", new List<object> { new Dictionary<string, object> { { "id", Guid.NewGuid().ToString() }, { "type", "CE_DisplayMessage" }, { "content", "x" } } } }
            }, false);
            c.updateIdModels(GM.sc);
            return c.updatePlayableState(GM.sc, null, GamePhaseType.LandMovement, true);
        }
        // The fort is not the North's, so All fails. Any succeeds, which means the harbor is the
        // North's.
        Assert.False(playable("AllConditions"));
        Assert.True(playable("AnyCondition"));
    }

    /// <summary>
    /// Builds a condition that a region, given by its id, is owned.
    /// </summary>
    static Dictionary<string, object> condition(string region) =>
        new Dictionary<string, object> { { "type", "CC_RegionOwned" }, { "conditionParameters", new Dictionary<string, object> { { "region", region } } } };

    [Fact]
    public void TheMessageCanvasShowsBlocksMinimizesAndCallsBackOnClose()
    {
        startPhase();
        InGameStaticMessageCanvas canvas = MonoSingleton<InGameMessageManager>.Instance.staticCanvas;
        int closed = 0;
        canvas.show("Card_AirCover_Title", "Card_AirCover_Text", "missing.png", new Vector4(0, 80, 100, 100), new Vector4(10, 20, 90, 80), true, true, () => closed++);
        run(1f);
        Assert.Equal("AIR COVER", canvas.title.text);
        // The content position (10, 20, 90, 80) is read as percentages: 10/100 and 20/100 give the
        // anchorMin of (0.1, 0.2).
        Assert.Equal(new Vector2(0.1f, 0.2f), canvas.contentRectTransform.anchorMin);
        // The texture is named after the image path without its .png extension.
        Assert.Equal("missing", canvas.image.texture.name);
        Assert.Equal(1f, canvas.darkFilterCanvasGroup.alpha);
        Assert.Equal(1f, canvas.mainCanvasGroup.alpha);

        // Minimising fades the minimisable group to alpha 0 and makes the maximise button glow.
        host.execute("click MessageCanvas/StaticMessage/Minimize");
        run(0.5f);
        Assert.Equal(0f, canvas.minimizableGroup.alpha);
        Assert.True(canvas.maximizeButton.isGlowing);
        host.execute("click MessageCanvas/StaticMessage/Maximize");
        run(0.5f);
        Assert.Equal(1f, canvas.minimizableGroup.alpha);

        host.execute(continueButton);
        run(0.5f);
        // Closing calls the callback once and deactivates the canvas.
        Assert.Equal(1, closed);
        Assert.False(canvas.gameObject.activeSelf);
        // Hiding the canvas after it has closed does not call the callback again.
        canvas.hide();
        run(0.5f);
        Assert.Equal(1, closed);
    }

    [Fact]
    public void CardMessagesPlayInTurnAfterTheirDelays()
    {
        startPhase();
        InGameStaticMessageCanvas canvas = MonoSingleton<InGameMessageManager>.Instance.staticCanvas;
        var effects = new List<DisplayMessageEffect>();
        foreach (var (text, delay, block) in new[] { ("First", 0, false), ("Second", 2, true), ("Third", 0, false) })
        {
            var e = new DisplayMessageEffect();
            e.fromDictionary(new Dictionary<string, object> { { "content", text }, { "showDelay", delay }, { "blockUI", block } });
            effects.Add(e);
        }
        bool done = false;
        canvas.displayCardMessages(effects, () => done = true);
        Assert.Equal("First", canvas.text.text);
        // The second message's 2-second delay holds it back, so after one second the first message
        // is still shown.
        run(1f);
        Assert.Equal("First", canvas.text.text);
        run(1.5f);
        // The second message blocks, so the queue waits on it and the done callback has not run
        // yet.
        Assert.Equal("Second", canvas.text.text);
        Assert.False(done);
        host.execute(continueButton);
        run(0.5f);
        // Closing the blocking message lets the third message show without delay. It does not
        // block, so the queue finishes and calls back.
        Assert.Equal("Third", canvas.text.text);
        Assert.True(done);

        // With card messages turned off, both methods call back at once and show nothing.
        GM.userProfile.showCardMessages = false;
        try
        {
            bool skippedOne = false, skippedAll = false;
            canvas.displayCardMessage(new DisplayMessageEffect(), () => skippedOne = true);
            canvas.displayCardMessages(new List<DisplayMessageEffect> { new DisplayMessageEffect() }, () => skippedAll = true);
            Assert.True(skippedOne);
            Assert.True(skippedAll);
        }
        finally
        {
            // The profile setting is shared by the other tests, so it is always restored.
            GM.userProfile.showCardMessages = true;
        }
    }

    [Fact]
    public void DeactivatingACardGivesBackItsActiveAlternativeEffects()
    {
        startPhase();
        Card propaganda = card("Card_Propaganda");
        // Applying an alternative effect makes it active, and deactivating the card returns the
        // alternative effects list.
        propaganda.altEffects[0].apply(GM.sc, null, () => { });
        Assert.Equal(propaganda.altEffects, propaganda.deactivate());
    }

    [Fact]
    public void QueuedCardMessagesShowTheirOwnTitleAndGoOnPastAnEmptyOne()
    {
        startPhase();
        InGameStaticMessageCanvas canvas = MonoSingleton<InGameMessageManager>.Instance.staticCanvas;
        var effects = new List<DisplayMessageEffect>();
        foreach (var (name, content, top) in new[] { ("Card_AirCover", "Card_AirCover_Text", 80), ("Card_Propaganda", "", 80), ("Card_FieldHospital", "Card_FieldHospital_Text", 60) })
        {
            var e = new DisplayMessageEffect();
            e.fromDictionary(new Dictionary<string, object> { { "title", name + "_Title" }, { "content", content }, { "contentPosition", new List<object> { 10, 20, 90, top } }, { "autoFrame", true } });
            effects.Add(e);
        }
        bool done = false;
        float size = MonoSingleton<CameraManager>.Instance.orthographicSize;
        canvas.displayCardMessages(effects, () => done = true);
        // None of the three messages blocks, so the queue, including the one with empty content,
        // runs straight through and calls back at once.
        Assert.True(done);
        Assert.Equal("FIELD HOSPITAL", canvas.title.text);
        // The last message's position (10, 20, 90, 60) sets anchorMax to (0.9, 0.6).
        Assert.Equal(new Vector2(0.9f, 0.6f), canvas.contentRectTransform.anchorMax);
        // Nothing to frame leaves the camera as it was.
        Assert.Equal(size, MonoSingleton<CameraManager>.Instance.orthographicSize);

        bool closed = false;
        // Showing a message with empty content calls back at once.
        canvas.show("Card_AirCover_Title", "", Vector4.zero, Vector4.zero, true, true, () => closed = true);
        Assert.True(closed);
    }

    [Fact]
    public void TheMessageCanvasKeepsTheLocalizeFlagAndDropsTheOldPicture()
    {
        startPhase();
        InGameStaticMessageCanvas canvas = MonoSingleton<InGameMessageManager>.Instance.staticCanvas;
        canvas.show("Card_AirCover_Title", "Card_AirCover_Text", "missing.png", Vector4.zero, Vector4.zero, false, false);
        canvas.append("Card_Propaganda_Text", false);
        // With localisation turned off, the title is shown as its key in capitals.
        Assert.Equal("CARD_AIRCOVER_TITLE", canvas.title.text);
        // Appended text goes on a new line below the existing text.
        Assert.Equal("Card_AirCover_Text\nCard_Propaganda_Text", canvas.text.text);
        Assert.True(canvas.image.gameObject.activeSelf);
        canvas.show("Card_Propaganda_Title", "Card_Propaganda_Text", Vector4.zero, Vector4.zero, false);
        // Showing a message without a picture hides the image left from the previous one.
        Assert.False(canvas.image.gameObject.activeSelf);
    }
}
