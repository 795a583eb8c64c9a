using UnityEngine;

/// <summary>
/// Gives a TooltipComponent its texts (localization keys) for the object under the pointer.
/// </summary>
public interface ITooltipContentProvider
{
    string GetTooltipText(GameObject o);

    string GetAdvancedTooltipText(GameObject o);
}
