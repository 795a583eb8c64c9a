/*
 * Keeps a rolling battle log on screen. Each log method formats one line, localizing names through
 * L.str and filling localized templates, and hands it to add. add appends the line to a list
 * capped at maxLines and rewrites the whole Text from that list. Panic lines are first wrapped in
 * panicColor by TextUtil.toColor. show only toggles the GameObject, so the kept lines survive
 * hiding.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public enum BattleLogViewType
{
    Simple,
    Panic
}

/// <summary>
/// The battle's log on the battle screen: a line an event, the latest last, the oldest going past
/// maxLines.
/// </summary>
public class GUIBattleLogViewer : MonoBehaviour
{
    public Text text;
    /// <summary>
    /// Cap on kept lines. With 40, the 41st line pushes out the first.
    /// </summary>
    public int maxLines = 40;
    public Color panicColor = new Color(1f, 0.6f, 0.1f);

    private readonly List<string> lines = new List<string>();

    public void show(bool visible)
    {
        gameObject.SetActive(visible);
    }

    public void log(string line, BattleLogViewType type = BattleLogViewType.Simple)
    {
        add(type == BattleLogViewType.Panic ? TextUtil.toColor(line, panicColor) : line);
    }

    /// <summary>
    /// A line with the die that decided it.
    /// </summary>
    public void log(string line, string diceResult)
    {
        add(string.Format("[{0}] {1}", diceResult, line));
    }

    /// <summary>
    /// elite is "Elite" for an elite unit's shot, empty otherwise.
    /// </summary>
    public void logHit(int hits, string elite, string diceResult, string unitName, string combatFactor)
    {
        // The template receives the shooter as {0}, the die as {1}, the combat factor as {2} and
        // the hit count as {3}, and decides their order on screen.
        add(string.Format(L.str("Battle_Log_Hit"), shooter(unitName, elite), diceResult, combatFactor, hits));
    }

    public void logMiss(string elite, string diceResult, string unitName, string combatFactor)
    {
        add(string.Format(L.str("Battle_Log_Miss"), shooter(unitName, elite), diceResult, combatFactor));
    }

    public void logFriendlyFire(int hits, string elite, string diceResult, string unitName)
    {
        add(string.Format(L.str("Battle_Log_FriendlyFire"), shooter(unitName, elite), diceResult, hits));
    }

    public void logAvoidedHits(string unitName, string hits)
    {
        add(string.Format(L.str("Battle_Log_AvoidedHits"), L.str(unitName), hits));
    }

    public void logPhase(string phase)
    {
        add("== " + phase + " ==");
    }

    public void logCardPlayed(string cardName, string sideName)
    {
        add(string.Format(L.str("Battle_Log_CardPlayed"), L.str(cardName), L.str(sideName)));
    }

    private static string shooter(string unitName, string elite)
    {
        // A null or empty elite adds nothing. Otherwise the localized elite word follows the
        // localized unit name in brackets, as "Name (Elite)".
        return L.str(unitName) + (TextUtil.isNullOrEmpty(elite) ? string.Empty : " (" + L.str(elite) + ")");
    }

    private void add(string line)
    {
        lines.Add(line);
        // Each call adds one line and removes at most the oldest, so the newest line always stays
        // last.
        if (lines.Count > maxLines)
            lines.RemoveAt(0);
        // The Text is rebuilt from the entire list on every add, lines joined by newlines.
        text.text = string.Join("\n", lines);
    }
}
