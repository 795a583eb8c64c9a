/// <summary>
/// What carries modifiers: units, sides, phases and battles.
/// </summary>
public interface IModifiable
{
    void AddModifier(Modificator mod);

    void RemoveModifier(Modificator mod, bool force = false);

    ModificatorList GetModifiers();
}
