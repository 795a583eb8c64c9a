using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Loads the pictures of the game's data, kept once loaded when asked.
/// </summary>
public class AssetManager : MonoSingleton<AssetManager>
{
    private readonly Dictionary<string, Texture2D> cache = new Dictionary<string, Texture2D>();

    /// <summary>
    /// The picture at the path, or a blank placeholder named after it when the file is missing or
    /// is no picture.
    /// </summary>
    public Texture2D loadTexture(string path, bool mipChain, bool linear, bool compress, bool keepInCache, bool readable)
    {
        Texture2D texture;
        if (path != null && cache.TryGetValue(path, out texture))
            return texture;

        texture = new Texture2D(2, 2) { name = path == null ? "blank" : Path.GetFileNameWithoutExtension(path) };
        if (SystemUtil.fileExists(path) && !texture.LoadImage(File.ReadAllBytes(path)))
            Debug.LogWarning("Not a picture: " + path);
        if (path != null && keepInCache)
            cache[path] = texture;
        return texture;
    }
}
