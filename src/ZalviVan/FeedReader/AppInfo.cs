/*
 * Editor-created asset holding an app's name, numeric id and fallback image.
 */
using UnityEngine;

namespace ZalviVan.FeedReader
{
    [CreateAssetMenu]
    public class AppInfo : ScriptableObject
    {
        public string appName;
        public int appId;
        public Texture2D defaultImage;
    }
}
