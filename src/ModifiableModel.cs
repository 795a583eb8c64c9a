/*
 * Gives a CoreModel a list of modifiers and saves it in the model's dictionary under
 * "modificators". Adds and removals go straight to the list, and force lets a caller remove
 * modifiers not marked removable. fromDictionary reads the base fields first and returns false if
 * they fail. A missing key leaves the current modifiers as they are.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// A model that carries modifiers, saved with it.
/// </summary>
public abstract class ModifiableModel : CoreModel, IModifiable
{
    protected ModificatorList modificators = new ModificatorList();

    protected ModifiableModel(Guid id) : base(id)
    {
    }

    public void AddModifier(Modificator mod)
    {
        modificators.add(mod);
    }

    public void RemoveModifier(Modificator mod, bool force = false)
    {
        modificators.remove(mod, force);
    }

    public void RemoveModifiers(ModificatorEffectType effect, bool force = false)
    {
        modificators.remove(effect, force);
    }

    /// <summary>
    /// A copy: changing it leaves the model's modifiers as they are.
    /// </summary>
    public ModificatorList GetModifiers()
    {
        // The copy holds the same Modificator objects, so editing one of them still changes the
        // model's modifier.
        return new ModificatorList(modificators);
    }

    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = base.toDictionary();
        dict["modificators"] = modificators.toDictionary();
        return dict;
    }

    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (!base.fromDictionary(parser, fromSave))
            return false;
        if (parser.ContainsKey("modificators"))
            modificators.fromDictionary(ParserUtil.GetGeneric<Dictionary<string, object>>(parser, "modificators"));
        return true;
    }
}
