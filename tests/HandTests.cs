/*
 * Exercises the current player's hand in the game scene. The constructor loads a scenario, starts
 * the scene, creates cards A to E, hands them to the hand in play mode and records every played
 * card in a list. Each test drives the cards through the host's pointer and click commands,
 * addressed by path under the hand, and advances time with run. It then checks positions, sibling
 * order, hand rank and the type name of each card's current state. The message flag cleared in the
 * constructor is set back in Dispose before the base teardown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardsAnim;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The current player's hand in the game scene, five card views A to E in play mode, driven by
/// the pointer commands of the start.
/// </summary>
public class HandTests : TestBase
{
    /// <summary>
    /// Cards are children of this object named by their letter, so pointer, click and find all
    /// build paths from it.
    /// </summary>
    const string handPath = "HUDCanvas/Cards/Hand";
    /// <summary>
    /// playZone is where a playable dragged card is pulled and played; selectZone is where a
    /// tapped, selected card moves.
    /// </summary>
    static readonly Vector3 playZone = new Vector3(960, 720), selectZone = new Vector3(960, 430);
    readonly CardsHand hand;
    readonly List<CardView> cards;
    /// <summary>
    /// Filled by the play callback, so a test can tell whether a release played a card.
    /// </summary>
    readonly List<CardView> played = new List<CardView>();

    public HandTests()
    {
        // The events' messages at the phase start would fold the hand.
        GM.userProfile.showCardMessages = false;
        PathGameData.Init("Coastal Front");
        host.start(Scenes.gameScene);
        hand = GSM.guiCards.hand;
        // Each letter becomes a card name, and the list index matches the letter's place in
        // "ABCDE", which card relies on.
        cards = "ABCDE".Select(c => hand.createCard(c.ToString())).ToList();
        hand.play(cards, played.Add);
        // The first test asserts fanned positions straight after construction, so the cards are
        // given a second to reach them.
        run(1f);
    }

    public override void Dispose()
    {
        // The profile is not recreated per test, so the flag is put back to true.
        GM.userProfile.showCardMessages = true;
        base.Dispose();
    }

    /// <summary>
    /// IndexOf maps 'A' to 0 through 'E' to 4; any other letter gives -1 and the indexer throws.
    /// </summary>
    CardView card(char name) => cards["ABCDE".IndexOf(name)];

    List<CardView> some(string names) => names.Select(card).ToList();

    /// <summary>
    /// Coordinates are appended only when given, and formatted invariantly so the decimal separator
    /// is a dot in any culture; ('drag', 'C', 800,400) sends "pointer drag HUDCanvas/Cards/Hand/C
    /// 800 400".
    /// </summary>
    void pointer(string kind, char name, Vector3? at = null) =>
        host.execute($"pointer {kind} {handPath}/{name}" + (at is Vector3 p ? FormattableString.Invariant($" {p.x} {p.y}") : ""));

    void click(char name) => host.execute($"click {handPath}/{name}");

    /// <summary>Presses the card where it stands, drags it to the place and holds it there.</summary>
    void drag(char name, Vector3 to, float hold)
    {
        pointer("down", name);
        pointer("drag", name, to);
        // The hold time decides how the release is read: 0.2 s counts as a tap, 0.6 s as a drop.
        run(hold);
    }

    /// <summary>
    /// States are compared by type name, e.g. "CSSelected".
    /// </summary>
    static string state(CardView c) => c.CurrentState.GetType().Name;

    /// <summary>
    /// Cards with a negative rank are out of the hand, so after C is played the remaining ranks
    /// read "ABDE".
    /// </summary>
    string order => string.Concat(cards.Where(c => hand.getRank(c) >= 0).OrderBy(hand.getRank).Select(c => c.name));

    /// <summary>
    /// Only active children count, in sibling order, which is the drawing order; a raised card is
    /// moved last, as in "ABDEC".
    /// </summary>
    static string siblings => string.Concat(find(handPath).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name));

    static void near(Vector3 expected, Vector3 actual) =>
        Assert.True(Vector3.Distance(expected, actual) < 0.5f, $"expected {expected}, got {actual}");

    static TooltipManager tooltip => MonoSingleton<TooltipManager>.Instance;

    [Fact]
    public void TheHandFansOutFoldsAndUnfoldsOnAClickOrAHoverWithItsTooltipAndRaisesTheHoveredCard()
    {
        // Fanned rest positions: C centred at 130, A and E 220 to each side and 16 lower, A tilted
        // 8 degrees.
        near(new Vector3(960, 130), card('C').transform.position);
        near(new Vector3(740, 114), card('A').transform.position);
        near(new Vector3(1180, 114), card('E').transform.position);
        Assert.Equal(8f, card('A').transform.eulerAngles.z, 2);
        Assert.Equal("ABCDE", siblings);

        GSM.guiCards.foldPlayerHand();
        run(1f);
        // Folding lowers C by 150, from 130 to -20, and draws A in from x 740 to 900.
        near(new Vector3(960, -20), card('C').transform.position);
        near(new Vector3(900, -36), card('A').transform.position);
        // Hovering a folded card shows the unfold hint but does not raise it.
        pointer("enter", 'C');
        Assert.True(tooltip.isShown);
        Assert.Equal("Click to unfold your hand", tooltip.text);
        near(new Vector3(960, -20), card('C').transform.position);

        // A down and up unfolds the hand; the hovered C rises 80 to 210, grows to 1.25 and becomes
        // the last sibling so it draws on top.
        pointer("down", 'C');
        pointer("up", 'C');
        run(1f);
        Assert.False(hand.IsHidden);
        near(new Vector3(960, 210), card('C').transform.position);
        near(Vector3.one * 1.25f, card('C').transform.localScale);
        Assert.Equal("ABDEC", siblings);
        // Leaving hides the hint; a second later C is back at 130 and in its own sibling slot.
        pointer("exit", 'C');
        Assert.False(tooltip.isShown);
        run(1f);
        near(new Vector3(960, 130), card('C').transform.position);
        Assert.Equal("ABCDE", siblings);
        // An unfolded hand shows no hint on hover.
        pointer("enter", 'C');
        Assert.False(tooltip.isShown);
        pointer("exit", 'C');

        // With hoverToUnhide, entering a folded card is enough to unfold; B rises to 210 at its
        // own x of 850.
        hand.hoverToUnhide = true;
        GSM.guiCards.foldPlayerHand();
        run(1f);
        pointer("enter", 'B');
        run(1f);
        Assert.False(hand.IsHidden);
        near(new Vector3(850, 210), card('B').transform.position);
    }

    [Fact]
    public void ADraggedPlayableCardSnapsToThePlayZoneAndIsPlayedThereATapNearTheSelectedSpotDeselectsAndADragReorders()
    {
        // Highlighted C is treated as playable here: it snaps to the play zone and is played
        // below.
        card('C').setNotifier(CardNotifierState.HIGHLIGHTED);
        pointer("enter", 'C');
        // Pressing selects C and makes every other card inactive.
        pointer("down", 'C');
        Assert.Equal("CSSelected", state(card('C')));
        Assert.Equal("CSInactive", state(card('A')));
        // While dragged, C and its phantom both follow the pointer, and C's alpha is 0, so only
        // the phantom is seen.
        pointer("drag", 'C', new Vector3(800, 400));
        near(new Vector3(800, 400), card('C').transform.position);
        GameObject phantom = find("HUDCanvas/Cards/Phantom/C");
        near(new Vector3(800, 400), phantom.transform.position);
        Assert.Equal(0f, card('C').GetComponent<CanvasGroup>().alpha);

        // (990, 700) is close enough to the play zone that within half a second both are pulled to
        // (960, 720).
        pointer("drag", 'C', new Vector3(990, 700));
        run(0.5f);
        near(playZone, card('C').transform.position);
        near(playZone, phantom.transform.position);
        // Release there plays C once, takes it out of the rank order, destroys the phantom,
        // restores alpha and makes the rest hoverable.
        pointer("up", 'C', new Vector3(990, 700));
        Assert.Equal(new[] { card('C') }, played);
        Assert.Equal("ABDE", order);
        Assert.Null(find("HUDCanvas/Cards/Phantom/C"));
        Assert.Equal(1f, card('C').GetComponent<CanvasGroup>().alpha);
        Assert.Equal("CSNormalHoverable", state(card('A')));

        // A click selects E and sends it to selectZone; a second click deselects it and it returns
        // to its slot in the four-card fan, (1125, 121).
        click('E');
        run(0.5f);
        Assert.Equal("CSSelected", state(card('E')));
        near(selectZone, card('E').transform.position);
        click('E');
        run(0.5f);
        Assert.Equal("CSNormalHoverable", state(card('E')));
        near(new Vector3(1125, 121), card('E').transform.position);

        pointer("down", 'A');
        // Dragging A over D moves A after D in rank at once, giving "BDAE".
        pointer("enter", 'D');
        pointer("drag", 'A', card('D').transform.position);
        Assert.Equal("BDAE", order);
        pointer("exit", 'D');
        // Held 0.6 s, the release is a drop, so A stays in its new slot at (1015, 129). The played
        // C is stripped from the sibling string before comparing, and nothing more is played.
        run(0.6f);
        pointer("up", 'A', card('D').transform.position);
        run(0.5f);
        Assert.Equal("CSNormalHoverable", state(card('A')));
        near(new Vector3(1015, 129), card('A').transform.position);
        Assert.Equal("BDAE", siblings.Replace("C", ""));
        Assert.Single(played);
    }

    [Fact]
    public void TheHandShowsTheCardsToChooseForDrawDiscardOrderAndCollectAndExaminedCardsAreDraggedIntoPlace()
    {
        List<CardView> drawn = null, discarded = null, ordered = null, examined = null;
        var collected = new List<CardView>();

        // Only A, B and C are shown for the draw, so D is absent. Clicking A marks it chosen and
        // raises it to 210; clicking again unchooses it.
        hand.chooseForDraw(some("ABC"), 2, c => drawn = c);
        Assert.Null(find(handPath + "/D"));
        click('A');
        run(0.5f);
        Assert.Equal("CSChosenForDraw", state(card('A')));
        Assert.Equal(210f, card('A').transform.position.y, 1);
        click('A');
        Assert.Equal("CSWaitForDrawChoose", state(card('A')));
        // The callback fires once two cards are chosen, in click order C then B, and the unchosen
        // A becomes inactive.
        click('C');
        click('B');
        Assert.Equal(some("CB"), drawn);
        Assert.Equal("CSInactive", state(card('A')));

        // With a count of 1, a single click completes the discard.
        hand.chooseForDiscard(some("DE"), 1, c => discarded = c);
        click('E');
        Assert.Equal(some("E"), discarded);

        // The order is the click order; a click on a chosen card unchooses it, and the callback
        // waits until all three are chosen, giving "CAB".
        hand.chooseOrder(some("ABC"), c => ordered = c);
        click('C');
        click('A');
        Assert.Equal("CSExaminedChosenForReorder", state(card('A')));
        click('A');
        Assert.Equal("CSExaminedWaitForReorder", state(card('A')));
        click('A');
        Assert.Null(ordered);
        click('B');
        Assert.Equal(some("CAB"), ordered);

        hand.examine(some("ABC"), c => examined = c);
        // With no hold, A is already in CSDragged; passing over C puts it after C, and the release
        // reports "BCA".
        drag('A', card('C').transform.position, 0f);
        Assert.Equal("CSDragged", state(card('A')));
        pointer("enter", 'C');
        pointer("drag", 'A', card('C').transform.position);
        pointer("exit", 'C');
        run(0.6f);
        pointer("up", 'A');
        Assert.Equal(some("BCA"), examined);
        Assert.Equal("CSExamined", state(card('A')));

        hand.collect(some("DE"), collected.Add);
        // A second click on the same card adds nothing to the collected list.
        click('D');
        click('D');
        Assert.Equal(some("D"), collected);
    }

    [Fact]
    public void ACardPulsesGraysFlipsShakesPunchesDisappearsAndFadesAway()
    {
        CardView c = card('C');
        RawImage highlight = find(handPath + "/C/Highlight").GetComponent<RawImage>();
        c.setNotifier(CardNotifierState.HIGHLIGHTED);
        // min and max start inverted so the first sample sets both.
        float min = 1, max = 0;
        // Over 45 frames the highlight's alpha must pulse below 0.1 and above 0.9.
        for (int i = 0; i < 45; i++)
        {
            run(Host.frameTime);
            min = Math.Min(min, highlight.color.a);
            max = Math.Max(max, highlight.color.a);
        }
        Assert.True(min < 0.1f && max > 0.9f);
        Assert.Equal(1f, highlight.color.g);
        Assert.Null(find(handPath + "/C/GrayFilter"));
        // PLAYABLE_FORCED sets a fixed colour and FORBIDDEN adds a GrayFilter child. clearNotifier
        // removes the filter, and half a second later the highlight rests at a half-transparent
        // colour.
        c.setNotifier(CardNotifierState.PLAYABLE_FORCED);
        Assert.Equal(CardView.playableForcedNotifierColor, highlight.color);
        c.setNotifier(CardNotifierState.FORBIDDEN);
        Assert.NotNull(find(handPath + "/C/GrayFilter"));
        c.clearNotifier();
        run(0.5f);
        Assert.Equal(new Color(1, 0.85f, 0.4f, 0.5f), highlight.color);
        Assert.Null(find(handPath + "/C/GrayFilter"));

        // Folding is the next move, so the flip happens on it: Front goes from sibling index 2 to
        // 1 and the card turns 180 degrees about y to show its back.
        c.flipOnNextMove = true;
        GSM.guiCards.foldPlayerHand();
        Assert.Equal(2, find(handPath + "/C/Front").transform.GetSiblingIndex());
        run(1f);
        Assert.True(c.IsCardBackFace);
        Assert.Equal(180f, c.transform.eulerAngles.y, 1);
        Assert.Equal(1, find(handPath + "/C/Front").transform.GetSiblingIndex());

        Vector3 at = card('B').transform.position;
        // The punch moves B within 0.1 s, and it is back where it was within another 0.5 s.
        card('B').punch(Vector3.up);
        run(0.1f);
        Assert.NotEqual(at, card('B').transform.position);
        run(0.5f);
        near(at, card('B').transform.position);

        // Once out of the hand, D shrinks during the first half second and is destroyed by 1.1 s.
        hand.removeCard(card('D'));
        card('D').disappear(true);
        run(0.5f);
        Assert.InRange(card('D').transform.localScale.x, 0.01f, 0.99f);
        run(0.6f);
        Assert.Null(find(handPath + "/D"));

        int moved = 0;
        hand.removeCard(card('E'));
        // The Back child goes at once; the callback fires once on arrival within 0.4 s, then the
        // card fades and is gone by 0.9 s.
        card('E').moveAndDestroy(new Vector3(960, 900), Vector3.one, Quaternion.identity, () => moved++);
        Assert.Null(find(handPath + "/E/Back"));
        run(0.4f);
        Assert.Equal(1, moved);
        near(new Vector3(960, 900), card('E').transform.position);
        Assert.InRange(card('E').GetComponent<CanvasGroup>().alpha, 0.01f, 0.99f);
        run(0.5f);
        Assert.Null(find(handPath + "/E"));

        int stopped = 0;
        card('A').gotoSmooth(new Vector3(960, 900), Vector3.one, Quaternion.identity, () => stopped++);
        run(Host.frameTime);
        // Stopping after one frame calls the completion callback at once and freezes the card
        // short of its target.
        card('A').stopMotion();
        Assert.Equal(1, stopped);
        Vector3 stop = card('A').transform.position;
        run(0.5f);
        Assert.True(stop.y < 900);
        Assert.Equal(stop, card('A').transform.position);
    }

    [Fact]
    public void ADraggedCardTakesTheSlotAfterALowerCardItPassesButNotAfterTheOneJustBelow()
    {
        // Over B, E takes the slot right after it, "ABECD"; a further small move over B changes
        // nothing, and moving onto A gives "AEBCD".
        pointer("down", 'E');
        pointer("enter", 'B');
        pointer("drag", 'E', card('B').transform.position);
        Assert.Equal("ABECD", order);
        pointer("drag", 'E', card('B').transform.position + Vector3.right);
        Assert.Equal("ABECD", order);
        pointer("exit", 'B');
        pointer("enter", 'A');
        pointer("drag", 'E', card('A').transform.position);
        Assert.Equal("AEBCD", order);
    }

    [Fact]
    public void OnlyAPlayableCardSnapsToThePlayZoneAndIsPlayed()
    {
        // The same card B is tried with each notifier in turn. A card that does not snap ends
        // hoverable at the drop point, so the next round can drag it again; PLAYABLE_FORCED comes
        // last because it plays B.
        foreach (var (notifier, snaps) in new[] { (CardNotifierState.DEFAULT, false), (CardNotifierState.FORBIDDEN, false), (CardNotifierState.PLAYABLE_FORCED, true) })
        {
            card('B').setNotifier(notifier);
            drag('B', new Vector3(990, 700), 0.6f);
            near(snaps ? playZone : new Vector3(990, 700), card('B').transform.position);
            pointer("up", 'B', new Vector3(990, 700));
            Assert.Equal(snaps, played.Contains(card('B')));
            Assert.Equal(snaps ? "CSInactive" : "CSNormalHoverable", state(card('B')));
        }
    }

    [Fact]
    public void AQuickReleaseIsATapAndALongOneADrop()
    {
        // Released after 0.2 s the drag is a tap and selects B; released after 0.6 s it is a drop,
        // and B returns to its slot at (850, 126).
        drag('B', new Vector3(700, 500), 0.2f);
        pointer("up", 'B', new Vector3(700, 500));
        run(0.5f);
        Assert.Equal("CSSelected", state(card('B')));
        near(selectZone, card('B').transform.position);
        drag('B', new Vector3(700, 500), 0.6f);
        pointer("up", 'B', new Vector3(700, 500));
        run(0.5f);
        Assert.Equal("CSNormalHoverable", state(card('B')));
        near(new Vector3(850, 126), card('B').transform.position);

        List<CardView> examined = null;
        hand.examine(some("ABC"), c => examined = c);
        // In examine mode a click picks A up and a second click puts it down without changing the
        // order.
        click('A');
        Assert.Equal("CSDragged", state(card('A')));
        run(0.5f);
        click('A');
        Assert.Equal("CSExamined", state(card('A')));
        Assert.Equal(some("ABC"), examined);
    }

    [Fact]
    public void AStateOfTheCurrentTypeIsNotEnteredAgain()
    {
        pointer("down", 'B');
        CardState selected = card('B').CurrentState;
        // Assigning a new instance of the current state type is ignored: the old instance stays
        // and B keeps dragging, while a state of another type ends the drag.
        card('B').CurrentState = new CSSelected(card('B'));
        Assert.Same(selected, card('B').CurrentState);
        Assert.True(card('B').Dragging);
        card('B').CurrentState = new CSNormalHoverable(card('B'));
        Assert.False(card('B').Dragging);
    }

    [Fact]
    public void AMotionCallsBackOnceWhenItEnds()
    {
        int calls = 0;
        // This overload takes a 0.2 s duration; later calls to onMotionComplete and stopMotion
        // after the motion ended do not call back again.
        card('B').gotoSmooth(new Vector3(960, 900), Vector3.one, Quaternion.identity, 0.2f, () => calls++);
        run(0.5f);
        Assert.Equal(1, calls);
        card('B').onMotionComplete();
        card('B').stopMotion();
        Assert.Equal(1, calls);
    }
}
