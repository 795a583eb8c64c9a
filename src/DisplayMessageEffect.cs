using System;

/// <summary>
/// An effect that shows a message.
/// </summary>
public class DisplayMessageEffect : CoreModel
{
    public DisplayMessageEffect(Guid id) : base(id)
    {
    }
}
