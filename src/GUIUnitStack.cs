using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// A pile of units on the battle screen, such as a side's panicked or dead units: one counter with
/// their number. A click, when interactable, calls onClickStackCallback.
/// </summary>
public class GUIUnitStack : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// The prefab create copies; GUIBattleSettings.Init sets it.
    /// </summary>
    public static GUIUnitStack prefab;

    public Text countLabel;

    public Action<GUIUnitStack, PointerEventData> onClickStackCallback;

    public UnitStack stack { get; private set; }

    private bool interactable;

    /// <summary>
    /// A pile of the units (none when null) under the root.
    /// </summary>
    public static GUIUnitStack create(UnitStack units, RectTransform root)
    {
        GUIUnitStack pile = Instantiate(prefab, root);
        pile.stack = new UnitStack(units);
        pile.refresh();
        return pile;
    }

    public void addUnit(Unit unit)
    {
        stack.addUnit(unit);
        refresh();
    }

    public void remove(UnitStack units)
    {
        foreach (Unit u in units)
            stack.remove(u);
        refresh();
    }

    public void setSize(Vector2 size)
    {
        ((RectTransform)transform).sizeDelta = size;
    }

    public void setInteractable(bool value)
    {
        interactable = value;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (interactable && onClickStackCallback != null)
            onClickStackCallback(this, eventData);
    }

    private void refresh()
    {
        countLabel.text = stack.count.ToString();
    }
}
