using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The count of a side's support that stays out of the battle (see
/// BattleController.numVirtualArtilleryUnits), on the side's colour.
/// </summary>
public class VirtualSupportUnitView : MonoBehaviour
{
    public Text bonusLabel;
    public Image background;

    public void setBonus(int count)
    {
        bonusLabel.text = "+" + count;
    }

    public void setColor(Color color)
    {
        background.color = color;
    }
}
