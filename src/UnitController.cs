using System;

/// <summary>
/// Every unit of the scenario, wherever it is.
/// </summary>
public class UnitController : CoreModelController<Unit>
{
    protected override string dataKey
    {
        get { return "units"; }
    }

    protected override Unit create(Guid id)
    {
        return new Unit(id);
    }

    public UnitStack ToStack
    {
        get { return new UnitStack(models); }
    }

    public override void updateIdModels(ScenarioController sc, bool fromSave)
    {
        foreach (Unit u in models)
            u.updateIdModels(sc);
    }
}
