/*
 * Drives the text effects through scripted game time and checks what their labels show: the
 * typewriter's per-character timing, its reuse of a shared prefix, the number scramble, the
 * split-flap board's flip order, and how pausing the game model freezes typing. Each test builds
 * its UI under the shared canvas, starts an effect, advances time with run or runUntil, then
 * compares the visible text.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The text effects, each on a UI object made as the host makes one.
/// </summary>
public class TextTests : TestBase
{
    /// <summary>
    /// Zero delay randomness makes every character delay fixed, so the tests can assert exact text
    /// at exact times.
    /// </summary>
    TypeWriter writer(GameObject label, bool avoidRetype = false) =>
        add<TypeWriter>(label, ("delayRandomness", 0), ("avoidRetype", avoidRetype));

    [Fact]
    public void TypeWriterTypesACharacterAtATimePausingLongerBeforeASpace()
    {
        Text label = Make.text("Label", canvas);
        writer(label.gameObject).type("AB C");
        var seen = new List<string> { label.text };
        // Elapsed times are 0.1, 0.3, 0.5, 0.7 and 0.9 seconds: B arrives by 0.3, the space only
        // by 0.7, then C 0.2 later, so the gap before the space is the longer one.
        foreach (float wait in new[] { 0.1f, 0.2f, 0.2f, 0.2f, 0.2f })
        {
            run(wait);
            seen.Add(label.text);
        }
        Assert.Equal(new[] { "A", "A", "AB", "AB", "AB ", "AB C" }, seen);
    }

    [Fact]
    public void AvoidRetypeKeepsTheSharedPrefixOfATextMeshPro()
    {
        TextMeshProUGUI label = Make.with<TextMeshProUGUI>("Label", canvas);
        label.text = "HELLO WORLD";
        TypeWriter typing = writer(label.gameObject, true);
        // The old and new texts share "HELLO ", so typing resumes from there and the very first
        // step already shows the T.
        typing.type("HELLO THERE");
        Assert.Equal("HELLO T", label.text);
        run(2f);
        Assert.Equal("HELLO THERE", label.text);
        // BYE shares no prefix with HELLO THERE, so the label is cut back and typing starts over
        // from B.
        typing.type("BYE");
        Assert.Equal("B", label.text);
    }

    [Fact]
    public void ScrambleShowsRandomNumbersForItsDurationThenTheEndValue()
    {
        ScrambleText score = Make.ui("Score", canvas, typeof(ScrambleText)).GetComponent<ScrambleText>();
        var seen = new HashSet<string>();
        int called = 0;
        score.StartCoroutine(score.Scramble(1, 3, 42, 0.3f, () => called++));
        // Records every frame's text until the completion callback fires; the extra half second
        // afterwards shows the callback does not repeat and 42 stays.
        runUntil(() =>
        {
            seen.Add(score.text);
            return called > 0;
        });
        run(0.5f);
        Assert.Equal(1, called);
        Assert.Equal("42", score.text);
        seen.Remove("42");
        // Apart from the end value, every shown number lies in 1 to 3, and at least two different
        // ones appeared.
        Assert.Subset(new HashSet<string> { "1", "2", "3" }, seen);
        Assert.True(seen.Count > 1);
    }

    (SplitFlap flap, Text top, Text bottom) board(int length)
    {
        Text top = Make.text("Top", canvas), bottom = Make.text("Bottom", canvas);
        SplitFlap flap = add<SplitFlap>(Make.ui("Board", canvas), ("displayLength", length), ("topText", top), ("bottomText", bottom));
        // One frame passes so the board is set up before display is called.
        run(Host.frameTime);
        return (flap, top, bottom);
    }

    [Fact]
    public void SplitFlapFlapsEachPositionToItsSignTheBottomHalfLagging()
    {
        var (flap, top, bottom) = board(6);
        flap.display("go 2 day!");
        // Input is upper-cased and cut to six positions; each lettered position starts on A at
        // once, blanks stay blank, and the bottom half is still empty.
        Assert.Equal("AA A A", top.text);
        Assert.Equal("      ", bottom.text);
        run(3f);
        Assert.Equal("GO 2 D", top.text);
        Assert.Equal("GO 2 D", bottom.text);
    }

    [Fact]
    public void SplitFlapGoesForwardAndWrapsAroundThroughTheBlank()
    {
        var (flap, top, _) = board(1);
        flap.display("C");
        run(1f);
        flap.display("A");
        var shown = new List<string> { top.text };
        for (int i = 0; i < 120; i++)
        {
            run(Host.frameTime);
            if (top.text != shown.Last())
                shown.Add(top.text);
        }
        // From C to A the flap only moves forward: D to Z is 23 letters, then the ten digits, the
        // blank and A, giving 35 distinct texts.
        Assert.Equal(35, shown.Count);
        Assert.Equal(new[] { "D", "E" }, shown.Take(2));
        Assert.Equal(new[] { "8", "9", " ", "A" }, shown.Skip(31));
    }

    [Fact]
    public void PauseStopsGameTimeUntilResumeWhichGivesNormalSpeed()
    {
        Text label = Make.text("Label", canvas);
        Time.timeScale = 0.5f;
        var model = new GameModel();
        writer(label.gameObject).type("ABC");
        model.pause();
        run(2f);
        Assert.Equal("A", label.text);
        Assert.True(model.gamePaused);
        // Resume sets the time scale to 1 rather than the recorded 0.5, which is why half a second
        // is enough to finish ABC.
        Assert.Equal(0.5f, model.previousTimeScale);
        model.resume();
        run(0.5f);
        Assert.Equal("ABC", label.text);
        Assert.Equal(1f, Time.timeScale);
    }
}
