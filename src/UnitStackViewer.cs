using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A window listing the units of a pile that was clicked, each once; hiding it empties it.
/// </summary>
public class UnitStackViewer : MonoBehaviour
{
    public Text list;

    private readonly UnitStack units = new UnitStack();

    public void addUnits(UnitStack stack)
    {
        units.AddStack(stack);
        list.text = string.Join("\n", units.Select(u => L.str(u.name)));
    }

    public void show(bool visible = true)
    {
        if (!visible)
        {
            units.removeAll(u => true);
            list.text = string.Empty;
        }
        gameObject.SetActive(visible);
    }
}
