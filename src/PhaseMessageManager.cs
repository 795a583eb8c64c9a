using System.Collections.Generic;

/// <summary>
/// The messages of a tutorial at the start of a battle phase: the text of "Tutorial_Battle_" with
/// the domain and phase (e.g. "Tutorial_Battle_Land_Rout"), shown once a game in the static
/// message window. Outside a tutorial, or without such a text, there is none.
/// </summary>
public class PhaseMessageManager : MonoSingleton<PhaseMessageManager>
{
    private readonly HashSet<string> shown = new HashSet<string>();

    /// <summary>
    /// Shows the phase's message, if any, and calls back once it is closed; at once otherwise.
    /// </summary>
    public void displayMessagesOnBattlePhaseStart(BattlePhaseType phase, DomainType domain, CommonDelegates.VoidDelegate onDone)
    {
        string key = string.Format("Tutorial_Battle_{0}_{1}", domain, phase);
        InGameMessageManager messages = MonoSingleton<InGameMessageManager>.Instance;
        if (!GM.currentScenario.tutorial || L.str(key) == key || messages == null || !shown.Add(key))
        {
            if (onDone != null)
                onDone();
            return;
        }
        messages.staticCanvas.show("Tutorial_Battle_Title", key, UnityEngine.Vector4.zero, UnityEngine.Vector4.zero, true, true, onDone);
    }
}
