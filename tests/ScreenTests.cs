/*
 * Tests fitting the interface to the screen: SafeAreaWindow against a simulated phone and its
 * overrides, font sizes on small screens, scaling markers with the camera's zoom, keeping messages
 * on their canvas plane, and two component setups. Each test sets the Screen values it needs, and
 * Dispose puts back a 1920 by 1080, 96 dpi screen with a full safe area.
 */
using AQUAS_Lite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Fitting to the screen: the safe area, small screens, the camera's zoom.
/// </summary>
public class ScreenTests : TestBase
{
    /// <summary>A 2400 x 1080 phone whose notches leave 120 pixels each side and 60 top and bottom.</summary>
    static void phone(float dpi = 96f)
    {
        // Height keeps the 1080 set by Dispose, so the safe area spans x 120 to 2280 and y 60 to
        // 1020.
        Screen.width = 2400;
        Screen.dpi = dpi;
        Screen.safeArea = new Rect(120, 60, 2160, 960);
    }

    public override void Dispose()
    {
        base.Dispose();
        (Screen.width, Screen.height, Screen.dpi) = (1920, 1080, 96f);
        Screen.safeArea = new Rect(0, 0, 1920, 1080);
    }

    SafeAreaWindow window(Vector2 offsetMin, Vector2 offsetMax)
    {
        // The window stretches over the canvas, and its offsets are then set to the given values.
        var rt = (RectTransform)Make.ui("Window", canvas).transform;
        Make.stretch(rt);
        (rt.offsetMin, rt.offsetMax) = (offsetMin, offsetMax);
        return rt.gameObject.AddComponent<SafeAreaWindow>();
    }

    [Fact]
    public void SafeAreaWindowCropsToTheSafeAreaOnAScaledCanvas()
    {
        phone();
        var rt = (RectTransform)canvas;
        // The canvas is resized and scaled by two, so the crop has to convert screen pixels into
        // canvas units; the world corners must still land on the safe area's corners.
        rt.sizeDelta = new Vector2(-1200, -540);
        rt.localScale = new Vector3(2, 2, 1);
        SafeAreaWindow safe = window(Vector2.zero, Vector2.zero);
        safe.crop = safe.left = safe.right = safe.top = safe.bottom = true;
        run(Host.frameTime);

        var corners = new Vector3[4];
        safe.rectTransform.GetWorldCorners(corners);
        Assert.Equal(new Vector3(120, 60), corners[0]);
        Assert.Equal(new Vector3(2280, 1020), corners[2]);
    }

    /// <summary>
    /// The window starts with offsets 10 and -10 horizontally. Left alone shifts it right by 120
    /// (130, 110), right alone shifts it left (-110, -130), and top alone moves it down 60. All
    /// four sides snap to the safe area instead of shifting, and crop with left sets only min x to
    /// 120 while max x keeps -10.
    /// </summary>
    [Theory]
    [InlineData("left", false, 130, 0, 110, 0)]
    [InlineData("right", false, -110, 0, -130, 0)]
    [InlineData("top", false, 10, -60, -10, -60)]
    [InlineData("left right top bottom", false, 120, 60, -120, -60)]
    [InlineData("left", true, 120, 0, -10, 0)]
    public void SafeAreaTranslateShiftsForOneSideSnapsForBothAndCropWins(string sides, bool crop, float minX, float minY, float maxX, float maxY)
    {
        phone();
        SafeAreaWindow safe = window(new Vector2(10, 0), new Vector2(-10, 0));
        safe.translate = true;
        safe.crop = crop;
        safe.left = sides.Contains("left");
        safe.right = sides.Contains("right");
        safe.top = sides.Contains("top");
        safe.bottom = sides.Contains("bottom");
        run(Host.frameTime);
        safe.UpdateSafeArea();
        Assert.Equal(new Vector2(minX, minY), safe.rectTransform.offsetMin);
        Assert.Equal(new Vector2(maxX, maxY), safe.rectTransform.offsetMax);
    }

    [Fact]
    public void SafeAreaWindowUsesTheSafeAreaAndResolutionOverrides()
    {
        SafeAreaWindow safe = window(Vector2.zero, Vector2.zero);
        safe.crop = safe.left = safe.right = safe.top = safe.bottom = true;
        (safe.useSafeAreaOverride, safe.safeAreaOverride) = (true, new Rect(100, 50, 1720, 980));
        run(Host.frameTime);
        Assert.Equal(new Vector2(100, 50), safe.rectTransform.offsetMin);
        Assert.Equal(new Vector2(-100, -50), safe.rectTransform.offsetMax);

        (safe.useResolutionOverride, safe.resolutionOverride) = (true, new Vector2(2020, 1130));
        safe.UpdateSafeArea();
        Assert.Equal(new Vector2(-200, -100), safe.rectTransform.offsetMax);
    }

    [Fact]
    public void AMessageOnACanvasAwayFromTheCameraStaysOnTheCanvasPlane()
    {
        new GameObject("Camera", typeof(CameraManager));
        // The canvas is 5 units deep; the shown message must keep that z.
        canvas.position = new Vector3(960, 540, 5);
        GameObject go = Make.ui("Message", canvas, typeof(CanvasGroup));
        ((RectTransform)go.transform).sizeDelta = new Vector2(400, 100);
        var message = add<InGameDynamicMessageWindow>(go, ("canvasRectTransform", canvas), ("containerRectTransform", go.transform), ("contentRectTransform", go.transform));
        message.text = Make.text("Text", go.transform);
        message.show("Bombed", Vector3.zero);
        run(0.2f);
        Assert.Equal(5f, message.transform.position.z);
    }

    [Fact]
    public void SmallScreensGiveTextsTheirSmallFontSize()
    {
        // At 400 dpi the screen counts as small, so both text kinds get size 10; lowering the
        // threshold to 5 leaves Tiny at its 14. At 96 dpi a new text also keeps 14.
        phone(400f);
        Text label = Make.text("Label", canvas);
        TextMeshProUGUI pro = Make.with<TextMeshProUGUI>("Pro", canvas);
        Text tiny = Make.text("Tiny", canvas);
        label.gameObject.AddComponent<GUITextSmallScreenAdapter>().smallScreenFontSize = 10;
        pro.gameObject.AddComponent<GUITextSmallScreenAdapter>().smallScreenFontSize = 10;
        GUITextSmallScreenAdapter under5 = tiny.gameObject.AddComponent<GUITextSmallScreenAdapter>();
        (under5.smallScreenFontSize, under5.smallScreenThresholdOverride) = (10, 5);
        run(Host.frameTime);
        Assert.Equal(10, label.fontSize);
        Assert.Equal(10f, pro.fontSize);
        Assert.Equal(14, tiny.fontSize);

        Screen.dpi = 96f;
        Text desktop = Make.text("Desktop", canvas);
        desktop.gameObject.AddComponent<GUITextSmallScreenAdapter>().smallScreenFontSize = 10;
        run(Host.frameTime);
        Assert.Equal(14, desktop.fontSize);
    }

    [Fact]
    public void MarkersFollowTheCameraZoomBetweenTheThresholds()
    {
        CameraManager cameras = new GameObject("Camera", typeof(CameraManager)).GetComponent<CameraManager>();
        // The scale follows the camera size without a frame passing. The results match size over
        // 500: 250 gives 0.5 and 400 gives 0.8, while 50 is held at minScale 0.3 and 800 at 1.
        cameras.orthographicSize = 250;
        Transform marker = add<OnZoomResizer>(Make.ui("Marker", canvas), ("cameraSizeMinThreshold", 100f), ("minScale", 0.3f)).transform;
        Assert.Equal(0.5f, marker.localScale.x, 4);
        cameras.orthographicSize = 400;
        Assert.Equal(0.8f, marker.localScale.y, 4);
        cameras.orthographicSize = 50;
        Assert.Equal(0.3f, marker.localScale.x, 4);
        cameras.orthographicSize = 800;
        Assert.Equal(Vector3.one, marker.localScale);
    }

    [Fact]
    public void OutlinedTextFindsItsOutlineAndTheWaterCameraAsksForDepth()
    {
        // The outline is found on the same object. A water camera with no depth mode gets Depth,
        // while one already asking for DepthNormals keeps it.
        OutlinedText label = Make.ui("Label", canvas, typeof(OutlinedText)).GetComponent<OutlinedText>();
        Assert.Same(label.GetComponent<Outline>(), label.outline);

        Camera water = new GameObject("Water", typeof(AQUAS_Lite_Camera)).GetComponent<Camera>();
        Camera chosen = new GameObject("Chosen", typeof(Camera)).GetComponent<Camera>();
        chosen.depthTextureMode = DepthTextureMode.DepthNormals;
        chosen.gameObject.AddComponent<AQUAS_Lite_Camera>();
        run(Host.frameTime);
        Assert.Equal(DepthTextureMode.Depth, water.depthTextureMode);
        Assert.Equal(DepthTextureMode.DepthNormals, chosen.depthTextureMode);
    }
}
