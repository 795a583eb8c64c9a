using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A controller of one kind of model, kept in the scenario data under one key as a list. Loading
/// scenario data creates the models; loading a save only updates those that exist.
/// </summary>
public abstract class CoreModelController<T> : CoreController where T : CoreModel
{
    protected readonly List<T> models = new List<T>();

    /// <summary>
    /// The key of the models' list in the scenario data.
    /// </summary>
    protected abstract string dataKey { get; }

    protected abstract T create(Guid id);

    public int count
    {
        get { return models.Count; }
    }

    public T this[int index]
    {
        get { return index < 0 || index >= models.Count ? null : models[index]; }
    }

    public T this[Guid id]
    {
        get { return models.FirstOrDefault(m => m.id == id); }
    }

    public T[] toArray
    {
        get { return models.ToArray(); }
    }

    public override void reset()
    {
        models.Clear();
    }

    public override Dictionary<string, object> toDictionary()
    {
        Dictionary<string, object> dict = base.toDictionary();
        dict[dataKey] = models.Select(m => (object)m.toDictionary()).ToList();
        return dict;
    }

    public override bool fromDictionary(Dictionary<string, object> parser, bool fromSave)
    {
        List<object> data = ParserUtil.GetGeneric<List<object>>(parser, dataKey);
        if (data == null)
            return false;

        // Entries without an id are skipped.
        foreach (Dictionary<string, object> d in data.OfType<Dictionary<string, object>>())
        {
            Guid id = CoreModel.idFromDictionary(d);
            if (id == Guid.Empty)
                continue;
            T model = this[id];
            if (model == null)
            {
                if (fromSave)
                    continue;
                model = create(id);
                models.Add(model);
            }
            model.fromDictionary(d, fromSave);
        }
        return true;
    }
}
