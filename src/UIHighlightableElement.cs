/// <summary>
/// Parts of the game screen that a message can point the player to.
/// </summary>
public enum UIHighlightableElement
{
    None,
    CardBuyButton,
    ReplacementBuyButton,
    PurchasableUnit,
    MobileUnit
}
