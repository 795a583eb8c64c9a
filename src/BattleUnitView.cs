using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public enum UnitSoundType
{
    Death,
    Wound
}

/// <summary>
/// An elite unit's second roll is a Trial.
/// </summary>
public enum ShotType
{
    Normal,
    Trial
}

public enum ShotResult
{
    Fail,
    Hit
}

/// <summary>
/// One roll of a unit on the battle screen: the die, its result, and what follows once the die
/// has been shown.
/// </summary>
public class DiceShot
{
    public int value;
    public ShotResult result;
    public ShotType type;
    public CommonDelegates.VoidDelegate callback;
}

/// <summary>
/// A unit's counter on the battle screen: its name, steps and combat factor in the domain it fires
/// in, its die, its losses, and its moves to the panic and dead piles. The view is named after
/// its unit.
/// </summary>
public class BattleUnitView : MonoBehaviour
{
    /// <summary>
    /// The prefab create copies; GUIBattleSettings.Init sets it.
    /// </summary>
    public static BattleUnitView prefab;

    public Text label;
    public Text domainLabel;
    public Text diceLabel;
    public Text lossLabel;
    public Image highlight;
    public GameObject panicMark;
    public CanvasGroup canvasGroup;
    public AudioClip woundClip;
    public AudioClip deathClip;
    public Color hitColor = Color.yellow;
    public Color missColor = new Color(0.3f, 0.3f, 0.3f);

    /// <summary>
    /// Seconds the die takes to show before its shot goes on.
    /// </summary>
    public float diceDuration = 0.6f;

    public Unit unit { get; private set; }
    public BattleRole battleRole { get; private set; }
    public bool sentToDeath { get; set; }

    /// <summary>
    /// The move of the last localMove.
    /// </summary>
    public Tweener moveTweener { get; private set; }

    public bool Interactable
    {
        get { return canvasGroup.interactable; }
        set { canvasGroup.interactable = value; }
    }

    private DomainType domain = DomainType.None;
    private DiceShot shot;

    public static BattleUnitView create(BattleRole role, Unit unit, RectTransform root)
    {
        BattleUnitView view = Instantiate(prefab, root);
        view.setBattleRole(role);
        view.setUnit(unit);
        return view;
    }

    public void setUnit(Unit u)
    {
        unit = u;
        gameObject.name = u == null ? "Empty" : u.name;
        update(false);
    }

    public void setBattleRole(BattleRole role)
    {
        battleRole = role;
    }

    public void setSize(Vector2 size)
    {
        ((RectTransform)transform).sizeDelta = size;
    }

    public void setScale(Vector3 scale)
    {
        transform.localScale = scale;
    }

    /// <summary>
    /// The domain the unit fires in, whose combat factor it shows; None shows none.
    /// </summary>
    public void showDomain(DomainType inDomain)
    {
        domain = inDomain;
        domainLabel.text = domain == DomainType.None ? string.Empty : L.str(LocalTypes.domainTypeLocaString(domain));
        update(false);
    }

    /// <summary>
    /// The highlight on or off; its colour stays when none is given.
    /// </summary>
    public void setHighlight(bool on, Color? color)
    {
        highlight.gameObject.SetActive(on);
        if (color.HasValue)
            highlight.color = color.Value;
    }

    /// <summary>
    /// Shows the unit as it is now; faded, it is out of the action.
    /// </summary>
    public void update(bool faded)
    {
        if (unit == null)
            return;
        label.text = string.Format("{0} {1}/{2}", L.str(unit.ShortName), unit.StepsCurrent, unit.StepsMax)
            + (domain == DomainType.None ? string.Empty : " CF " + unit.CombatFactor(domain, battleRole, true));
        panicMark.SetActive(unit.IsPanicked);
        canvasGroup.alpha = faded || unit.IsDead ? 0.4f : 1f;
    }

    /// <summary>
    /// The die of the unit's shot, coloured by its result; an elite unit's second roll is starred.
    /// </summary>
    public void setDiceResult(DiceShot diceShot)
    {
        shot = diceShot;
        diceLabel.text = diceShot.value + (diceShot.type == ShotType.Trial ? "*" : string.Empty);
        diceLabel.color = diceShot.result == ShotResult.Hit ? hitColor : missColor;
    }

    /// <summary>
    /// Shows the die, or hides it. Shown, the die pops up, and then the shot's callback runs once;
    /// the view takes no clicks meanwhile.
    /// </summary>
    public void showDiceResult(bool show)
    {
        diceLabel.gameObject.SetActive(show);
        if (!show)
            return;
        DiceShot shown = shot;
        shot = null;
        Interactable = false;
        diceLabel.transform.localScale = Vector3.zero;
        diceLabel.transform.DOScale(Vector3.one, diceDuration).OnComplete(() =>
        {
            if (shown != null && shown.callback != null)
                shown.callback();
        });
    }

    /// <summary>
    /// Puts the unit in panic, or takes it out. A unit going into panic loses a point of morale
    /// for the rest of the battle, unless declined.
    /// </summary>
    public void setOnPanic(bool panic, bool declineMoraleMalus)
    {
        if (panic && !unit.IsPanicked && !declineMoraleMalus)
            unit.AddModifier(new Modificator(ModificatorEffectType.MoraleModifier, ModificatorType.Malus, ModificatorDurationType.NextPhase, L.str("Modificator_Panic"), -1, GamePhaseType.Battle));
        unit.setOnPanic(panic);
        update(false);
    }

    /// <summary>
    /// The steps lost, shown a moment.
    /// </summary>
    public void displayLoss(int loss)
    {
        lossLabel.text = "-" + loss;
        lossLabel.color = SharedData.battleHUDDeathColor;
        lossLabel.DOFade(0f, 1.5f);
    }

    public Tweener panicAnimation(Vector3 to, float duration)
    {
        return moveTo(to, duration);
    }

    public Tweener dieAnimation(Vector3 to, float duration)
    {
        canvasGroup.DOFade(0.4f, duration);
        return moveTo(to, duration);
    }

    public Tweener woundAnimation()
    {
        return transform.DOShakeScale(0.5f, 0.2f);
    }

    /// <summary>
    /// Moves the counter in its parent; a move of its own still running stops where it is.
    /// </summary>
    public Tweener localMove(Vector3 to, float duration)
    {
        if (moveTweener != null)
            moveTweener.Kill();
        moveTweener = DOTween.To(() => transform.localPosition, p => transform.localPosition = p, to, duration);
        return moveTweener;
    }

    /// <summary>
    /// Changes the parent; the counter stays where it is on the screen.
    /// </summary>
    public void setParent(Transform parent)
    {
        transform.SetParent(parent, true);
    }

    public void playSound(UnitSoundType soundType)
    {
        SM.playFX(soundType == UnitSoundType.Death ? deathClip : woundClip);
    }

    private Tweener moveTo(Vector3 to, float duration)
    {
        if (moveTweener != null)
            moveTweener.Kill();
        return transform.DOMove(to, duration);
    }
}
