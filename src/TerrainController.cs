using System;

/// <summary>
/// The kinds of ground of the map's regions.
/// </summary>
public class TerrainController : CoreModelController<Terrain>
{
    protected override string dataKey
    {
        get { return "terrains"; }
    }

    protected override Terrain create(Guid id)
    {
        return new Terrain(id);
    }
}
