/*
 * Builds the tooltip and the in-game dynamic message as scene objects on the shared canvas, drives
 * pointer events and time through the host, and checks when each window appears, what text it
 * shows and where it sits. The window helper gives each window a CanvasGroup and a size and points
 * its container and content at its own transform. The tooltip helper then wires a text child, the
 * tooltip manager and one element carrying tooltip text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The tooltip and the dynamic message, made as the game scene holds them.
/// </summary>
public class WindowTests : TestBase
{
    /// <summary>A window of the given size kept inside the canvas, as the game scene holds one.</summary>
    T window<T>(string name, Vector2 size) where T : InScreenRectTransform
    {
        GameObject go = Make.ui(name, canvas, typeof(CanvasGroup));
        ((RectTransform)go.transform).sizeDelta = size;
        // Container and content are the window's own transform, so positioning works from the size
        // just set.
        return add<T>(go, ("canvasRectTransform", canvas), ("containerRectTransform", go.transform), ("contentRectTransform", go.transform));
    }

    TooltipWindow tooltips(string advancedText = "")
    {
        TooltipWindow w = window<TooltipWindow>("Tooltip", new Vector2(300, 100));
        w.text = Make.with<TextMeshProUGUI>("Text", w.transform);
        w.canvasGroup = w.GetComponent<CanvasGroup>();
        new GameObject("Tooltips", typeof(TooltipManager)).GetComponent<TooltipManager>().window = w;
        add<TooltipComponent>(Make.ui("Element", canvas), ("text", "Tip"), ("advancedText", advancedText));
        // Lets the new objects run their first frames before any pointer event arrives.
        run(0.5f);
        return w;
    }

    [Fact]
    public void ATooltipFadesInBesideThePointerAfterItsDelayAndOutOnExit()
    {
        TooltipWindow w = tooltips();
        host.execute("pointer enter Canvas/Element 200 300");
        // At 0.1 seconds the tooltip is still hidden; by 0.5 seconds it is fully shown.
        run(0.1f);
        Assert.False(w.gameObject.activeSelf);
        run(0.4f);
        Assert.Equal("Tip", w.text.text);
        Assert.Equal(1f, w.canvasGroup.alpha);
        // The expected position is the pointer plus (160, 60): half the 300 by 100 window plus 10
        // on each axis.
        Assert.Equal(new Vector3(360, 360), w.transform.position);

        host.execute("pointer exit Canvas/Element");
        run(0.3f);
        Assert.False(w.gameObject.activeSelf);
    }

    [Fact]
    public void TheAdvancedTextFollowsAndNewTextsShowAtOnceWhileThePointerStays()
    {
        TooltipWindow w = tooltips("More");
        host.execute("pointer enter Canvas/Element 200 300");
        run(1f);
        Assert.Equal("Tip", w.text.text);
        run(1f);
        Assert.Equal("Tip\nMore", w.text.text);
        // While the pointer stays over the element, new texts replace the shown ones without
        // waiting through the delays again.
        find("Canvas/Element").GetComponent<TooltipComponent>().SetText("New", "Extra");
        Assert.Equal("New\nExtra", w.text.text);
    }

    [Theory]
    [InlineData(1900, 1070, 1770, 1030)]
    [InlineData(-50, -50, 150, 50)]
    public void ATooltipNearAnEdgeStaysInsideTheCanvas(int x, int y, float centreX, float centreY)
    {
        TooltipWindow w = tooltips();
        host.execute($"pointer enter Canvas/Element {x} {y}");
        run(0.5f);
        Assert.Equal(new Vector3(centreX, centreY), w.transform.position);
    }

    [Fact]
    public void ADynamicMessageShowsInColourAtAWorldPointAndHidesAfterItsDelayUnlessShownAgain()
    {
        CameraManager cameras = new GameObject("Camera", typeof(CameraManager)).GetComponent<CameraManager>();
        cameras.transform.position = new Vector3(0, 0, -10);
        InGameDynamicMessageWindow message = window<InGameDynamicMessageWindow>("Message", new Vector2(400, 100));
        Text label = message.text = Make.text("Text", message.transform);
        // Before any show call the message is inactive.
        run(1.5f);
        Assert.False(message.gameObject.activeSelf);

        int hidden = 0;
        message.setColor(Color.red);
        message.show("Bombed", new Vector3(2, 1, 0), true, () => hidden++);
        run(0.2f);
        // The set colour wraps the text in a rich-text colour tag.
        Assert.Equal("<color=#FF0000FF>Bombed</color>", label.text);
        Assert.Equal(1f, message.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(new Vector3(1176, 648), message.transform.position);

        run(2f);
        // Showing again 2.2 seconds in restarts the hide delay: 2.5 seconds later it is still
        // visible, and by 4.5 seconds it has hidden, with only one of the two callbacks run.
        message.show(new Vector3(2, 1, 0), () => hidden++);
        run(2.5f);
        Assert.True(message.gameObject.activeSelf);
        Assert.Equal(0, hidden);
        run(2f);
        Assert.False(message.gameObject.activeSelf);
        Assert.Equal(1, hidden);
    }
}
