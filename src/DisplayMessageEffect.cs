/*
 * Holds the data of a message event. fromDictionary reads each field and keeps the constructor's
 * defaults where a key is missing. updateIdModels then swaps the parsed units and regions for the
 * scenario's own. applyImpl hands the whole effect and the callback to the static message canvas,
 * which reads the positions, framing and highlight fields from the effect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Shows a message in the message canvas: a title, a text and a picture, where the data places
/// them, framing units and regions and highlighting a part of the screen. A blocking message waits
/// for Continue.
/// </summary>
public class DisplayMessageEffect : GameEventEffect
{
    public string title { get; protected set; }
    public string content { get; protected set; }
    public string picturePath { get; protected set; }

    /// <summary>
    /// Lower-left (x, y) and upper-right (z, w) corners, in percent of the window.
    /// </summary>
    public Vector4 titlePosition { get; protected set; }
    public Vector4 contentPosition { get; protected set; }

    public bool blockUI { get; protected set; }

    /// <summary>
    /// Seconds before the message shows.
    /// </summary>
    public int showDelay { get; protected set; }

    public bool autoFrame { get; protected set; }
    public UnitStack unitsToFrame { get; protected set; }
    public List<Region> regionsToFrame { get; protected set; }

    public UIHighlightableElement highlightType { get; protected set; }
    public Unit highlightedUnit { get; protected set; }
    public Region highlightRegion { get; protected set; }
    public List<Region> highlightPath { get; protected set; }
    public Region pathEndpoint { get; protected set; }
    public Unit pathEndpointUnit { get; protected set; }

    public DisplayMessageEffect()
    {
        title = content = string.Empty;
        // Default boxes: the title spans 10% to 90% across and 85% to 95% up, and the content
        // spans 10% to 90% across and 10% to 80% up.
        titlePosition = new Vector4(10, 85, 90, 95);
        contentPosition = new Vector4(10, 10, 90, 80);
        targetType = GameEventEffectTargetType.None;
    }

    protected override void applyImpl(ScenarioController sc, BattleController bc, CommonDelegates.VoidDelegate callback)
    {
        InGameMessageManager messages = MonoSingleton<InGameMessageManager>.Instance;
        // With no message manager the callback runs at once, so the event sequence goes on;
        // otherwise the callback goes to the canvas along with the effect.
        if (messages == null)
            callback();
        else
            messages.staticCanvas.displayCardMessage(this, callback);
    }

    public override bool fromDictionary(Dictionary<string, object> parser)
    {
        if (!base.fromDictionary(parser))
            return false;
        // Each read falls back to the current value, so keys the data leaves out keep the
        // constructor's defaults. picturePath has no default and stays null.
        title = ParserUtil.GetString(parser, "title", title);
        content = ParserUtil.GetString(parser, "content", content);
        picturePath = ParserUtil.GetString(parser, "picture", picturePath);
        titlePosition = vector(parser, "titlePosition", titlePosition);
        contentPosition = vector(parser, "contentPosition", contentPosition);
        blockUI = ParserUtil.GetBoolean(parser, "blockUI", blockUI);
        showDelay = ParserUtil.GetInt32(parser, "showDelay", showDelay);
        autoFrame = ParserUtil.GetBoolean(parser, "autoFrame", autoFrame);
        // The lists and unitsToFrame are always new objects, empty when their key is missing;
        // single units and regions are null when absent.
        unitsToFrame = new UnitStack(Util.createModelListFromDict(parser, "unitsToFrame", new List<Unit>()));
        regionsToFrame = Util.createModelListFromDict(parser, "regionsToFrame", new List<Region>());
        // The current highlightType is passed as the fallback of the conversion.
        highlightType = EnumTypes.str2EnumType(ParserUtil.GetString(parser, "highlight"), highlightType);
        highlightedUnit = Util.createModelFromDict<Unit>(parser, "highlightedUnit");
        highlightRegion = Util.createModelFromDict<Region>(parser, "highlightRegion");
        highlightPath = Util.createModelListFromDict(parser, "highlightPath", new List<Region>());
        pathEndpoint = Util.createModelFromDict<Region>(parser, "pathEndpoint");
        pathEndpointUnit = Util.createModelFromDict<Unit>(parser, "pathEndpointUnit");
        return true;
    }

    private static Vector4 vector(Dictionary<string, object> parser, string key, Vector4 defaultValue)
    {
        float[] f = ParserUtil.GetFloatList(parser, key);
        // Only a list of exactly four floats replaces the default. [5, 5, 95, 50] gives x 5, y 5,
        // z 95 and w 50, while three or five values are ignored.
        return f == null || f.Length != 4 ? defaultValue : new Vector4(f[0], f[1], f[2], f[3]);
    }

    public override void updateIdModels(ScenarioController sc)
    {
        // Expects fromDictionary to have run, since the lists and unitsToFrame are only set there.
        // List entries whose lookup yields null are dropped, and single references that were null
        // stay null.
        unitsToFrame.updateIdModels(sc);
        regionsToFrame = regionsToFrame.Select(r => sc.Regions[r.id]).Where(r => r != null).ToList();
        highlightPath = highlightPath.Select(r => sc.Regions[r.id]).Where(r => r != null).ToList();
        highlightedUnit = highlightedUnit == null ? null : sc.Units[highlightedUnit.id];
        pathEndpointUnit = pathEndpointUnit == null ? null : sc.Units[pathEndpointUnit.id];
        highlightRegion = highlightRegion == null ? null : sc.Regions[highlightRegion.id];
        pathEndpoint = pathEndpoint == null ? null : sc.Regions[pathEndpoint.id];
    }
}
