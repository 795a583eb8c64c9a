// Small replacement for Odin (Sirenix): SerializedMonoBehaviour, which lets Unity serialize
// interface fields, and the IsNullOrEmpty extension of Sirenix.Utilities.
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public class SerializedMonoBehaviour : MonoBehaviour { }
}

namespace Sirenix.Utilities
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IList<T> list) => list == null || list.Count == 0;
    }
}
