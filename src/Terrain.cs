using System;

/// <summary>
/// The ground of a region (plains, hills, city...).
/// </summary>
public class Terrain : CoreModel
{
    public Terrain(Guid id) : base(id)
    {
    }
}
