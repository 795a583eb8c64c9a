using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The battle screen's texts and buttons: the title, the sides with their morale and bonuses, the
/// geography, each side's step losses and panics boxes and panic and death count, the status, and
/// the fight and retreat buttons, whose clicks the scene sends to the screen. The attacker's texts
/// are on the left, the defender's on the right.
/// </summary>
public class GUIBattleHUD : MonoBehaviour
{
    public Text title;
    public Text geoInfo;
    public Text statusTitle;
    public Text statusDesc;
    public Text leftSide;
    public Text rightSide;
    public Text leftMorale;
    public Text rightMorale;
    public Text leftBonus;
    public Text rightBonus;
    public Text leftStepLost;
    public Text rightStepLost;
    public GameObject leftStepLostHighlight;
    public GameObject rightStepLostHighlight;
    public Text leftPanic;
    public Text rightPanic;
    public Text leftPanicDeath;
    public Text rightPanicDeath;
    public Button fightButton;
    public Text fightLabel;
    public Button attackerRetreatButton;
    public Button defenderRetreatButton;

    private BattleController battle;

    public void init(BattleController bc)
    {
        battle = bc;
        setStatusTitle(string.Empty);
        setStatusDesc(string.Empty);
        showBonus();
    }

    /// <summary>
    /// A new battle phase: the bonuses are shown as they are now, and the phase goes to the log
    /// file when there is one.
    /// </summary>
    public void onPhaseStarted(BattleController bc, FileLogger logFile)
    {
        battle = bc;
        showBonus();
        if (logFile != null)
            logFile.write("Phase " + bc.currentBattlePhase);
    }

    public void setTitle(string text)
    {
        title.text = text;
    }

    public void setSides(NationSide attacker, NationSide defender)
    {
        setSide(leftSide, attacker);
        setSide(rightSide, defender);
    }

    /// <summary>
    /// Where the attack comes from and the ground it is fought on.
    /// </summary>
    public void setGeoInfo(Region from, Terrain terrain)
    {
        geoInfo.text = string.Format(L.str("Battle_HUD_Geo"), from == null ? "-" : L.str(from.name), terrain == null ? "-" : L.str(terrain.name));
    }

    public void setMoralePlayer(int morale, Direction position)
    {
        setText(leftMorale, rightMorale, position, morale.ToString());
    }

    /// <summary>
    /// The hits waiting on the side, or those its elite units cancelled; with highlight, the box
    /// lights up while there are some.
    /// </summary>
    public void setPlayerStepLost(int count, Direction position, bool highlight = false)
    {
        setText(leftStepLost, rightStepLost, position, count.ToString());
        setPlayerStepLostHighlight(highlight && count > 0, position);
    }

    public void setPlayerStepLostHighlight(bool on, Direction position)
    {
        GameObject box = position == Direction.Left ? leftStepLostHighlight : position == Direction.Right ? rightStepLostHighlight : null;
        if (box != null)
            box.SetActive(on);
    }

    public void setPlayerPanic(int count, Direction position)
    {
        setText(leftPanic, rightPanic, position, count.ToString());
    }

    public void setPanicDeathCount(BattleRole role, int count)
    {
        setText(leftPanicDeath, rightPanicDeath, role == BattleRole.Attacker ? Direction.Left : role == BattleRole.Defender ? Direction.Right : Direction.Undefined, TextUtil.toColor(count.ToString(), SharedData.battleHUDDeathColor));
    }

    public void setStatusTitle(string text)
    {
        statusTitle.text = text;
    }

    public void setStatusDesc(string text)
    {
        statusDesc.text = text;
    }

    /// <summary>
    /// Shows or hides the fight button; shown, it reads the label's text (the round's action when
    /// none is given).
    /// </summary>
    public void activateFightButton(bool on, string labelKey)
    {
        fightButton.gameObject.SetActive(on);
        if (on)
            fightLabel.text = L.str(labelKey ?? BattleRoundType.defautActionLabelLocaKey);
    }

    public void activateRetreatButton(BattleRole role, bool on)
    {
        Button b = role == BattleRole.Attacker ? attackerRetreatButton : role == BattleRole.Defender ? defenderRetreatButton : null;
        if (b != null)
            b.gameObject.SetActive(on);
    }

    private void showBonus()
    {
        leftBonus.text = bonusText(BattleRole.Attacker);
        rightBonus.text = bonusText(BattleRole.Defender);
    }

    private string bonusText(BattleRole role)
    {
        return battle == null ? string.Empty : string.Join("\n", battle.bonusList(role).Select(m => m.toString()));
    }

    private static void setSide(Text text, NationSide side)
    {
        text.text = side == null ? string.Empty : L.str(side.DisplayName);
        if (side != null)
            text.color = side.sideColor;
    }

    private static void setText(Text left, Text right, Direction position, string value)
    {
        Text text = position == Direction.Left ? left : position == Direction.Right ? right : null;
        if (text != null)
            text.text = value;
    }
}
