using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Steps the camera from stack to stack of the current side, in the order of the cycle.
/// </summary>
public class CameraControls : MonoBehaviour
{
    protected readonly List<Unit> stackCycle = new List<Unit>();
    protected int cycleIndex = -1;

    /// <summary>
    /// Puts the unit in the cycle right after the other one (at the end when that one is not in it).
    /// </summary>
    public void stackCycleInsert(Unit after, Unit unit)
    {
        stackCycle.Remove(unit);
        int index = stackCycle.IndexOf(after);
        stackCycle.Insert(index < 0 ? stackCycle.Count : index + 1, unit);
    }

    /// <summary>
    /// Frames the next stack of the current side on the map, the cycle made from its units first.
    /// </summary>
    public void focusNextStack()
    {
        stackCycle.RemoveAll(u => u.IsDead || u.PoolStatus != UnitStatusType.On_Map || u.Side() != GM.currentSide);
        foreach (Unit u in GM.units.ToStack.withStatus(UnitStatusType.On_Map).withSide(GM.currentSide).withoutDead())
        {
            if (!stackCycle.Contains(u))
                stackCycle.Add(u);
        }
        if (stackCycle.Count == 0)
            return;
        cycleIndex = (cycleIndex + 1) % stackCycle.Count;
        Vector3 p = GSM.map.getUnitMapPosition(stackCycle[cycleIndex]);
        GSM.map.fitCamera(p.x - 6, p.x + 6, p.y - 4, p.y + 4, 0.2f);
    }
}
