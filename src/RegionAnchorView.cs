using UnityEngine;

/// <summary>
/// A place in a region where something of a domain is shown.
/// </summary>
public class RegionAnchorView : MonoBehaviour
{
    public RegionView regionView { get; protected set; }
    public DomainType domain { get; protected set; }
}
