using System;
using System.Collections.Generic;

/// <summary>
/// Base for game data models, identified by a Guid.
/// </summary>
public class CoreModel
{
    public Guid id { get; protected set; }
    public String name { get; set; }

    protected CoreModel()
    {
        // Every model made this way gets a fresh Guid and uses its runtime type name as its
        // default name.
        id = Guid.NewGuid();
        this.name = this.GetType().ToString();
    }

    /// <summary>
    /// Create an object with the ID inputted.
    /// CAUTION: Should only be used by controller.
    /// </summary>
    /// <param name="id">The Identification Key.</param>
    public CoreModel(Guid id)
    {
        this.id = id;
        this.name = this.GetType().ToString();
    }

    protected CoreModel(CoreModel c)
    {
        // Copies the identity, so the new model and the source share the same id.
        this.id = c.id;
        this.name = c.name;
    }

    /// <summary>
    /// Creates a shallow copy of the base model.
    /// </summary>
    /// <typeparam name="T">The type of CoreModel.</typeparam>
    /// <param name="baseModel">The base model that we want to copy.</param>
    /// <returns>Return a shallow copy of the core model</returns>
    public static T shallowCopy<T>(T baseModel) where T : CoreModel
    {
        if (baseModel == null)
            return null;

        // MemberwiseClone copies only the top level, so reference fields stay shared with the
        // original.
        return (T)baseModel.MemberwiseClone();
    }

    /// <summary>
    /// Sets the identification key of a model.
    /// DEV NOTE: This should be only call by the controller when creating a model.
    /// </summary>
    /// <param name="id">The Identification Key.</param>
    public void setId(Guid id)
    {
        this.id = id;
    }

    /// <summary>
    /// True if the core model found has an identification key otherwise, false.
    /// </summary>
    /// <returns>True if it has a valid Identification key otherwise, False.</returns>
    public bool hasValidID()
    {
        // Guid.Empty marks a model whose id has not been set.
        return !id.Equals(Guid.Empty);
    }

    public virtual Dictionary<string, object> toDictionary()
    {
        // Only the id is written, but fromDictionary also reads "name", so a subclass must add it
        // for the name to round-trip.
        return new Dictionary<string, object>()
        {
            { "id", id.ToString() }
        };
    }

    public virtual bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        if (parser == null)
            return false;

        // A missing key keeps the current value.
        id = ParserUtil.GetGuid(parser, "id", id);
        name = ParserUtil.GetString(parser, "name", name);

        return true;
    }

    /// <summary>
    /// Gets the guid from dictionary.
    /// </summary>
    /// <returns>The from dictionary.</returns>
    /// <param name="parser">Parser.</param>
    public static Guid idFromDictionary(Dictionary<string, object> parser)
    {
        // Returns Guid.Empty when there is no id.
        return ParserUtil.GetGuid(parser, "id", Guid.Empty);
    }

    public override String ToString()
    {
        return String.Format("[Model {0} id={1} type={2}", name, id, GetType());
    }

    public override int GetHashCode()
    {
        // The hash mixes the id and the base hash, not the name, so renaming a model keeps its hash.
        return id.GetHashCode() ^ base.GetHashCode();
    }
}
