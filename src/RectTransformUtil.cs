using UnityEngine;

public static class RectTransformUtil
{
    /// <summary>
    /// The rect's children that are active themselves.
    /// </summary>
    public static int ChildCountActive(RectTransform rect)
    {
        int count = 0;
        foreach (Transform child in rect)
        {
            if (child.gameObject.activeSelf)
                count++;
        }
        return count;
    }
}
