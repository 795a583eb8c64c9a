using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using UnityEngine;

public enum AudioType
{
    SOUND_AMBIENT,
    SOUND_FX,
    SOUND_UI
}

/// <summary>
/// Plays the game's sounds on one source a kind: ambient music, effects and interface sounds.
/// </summary>
public class SoundManager : MonoSingleton<SoundManager>
{
    public AudioSource ambientSource;
    public AudioSource fxSource;
    public AudioSource uiSource;

    /// <summary>
    /// Seconds a stop with a fade lasts.
    /// </summary>
    public float fadeOutTime = 1f;

    public bool loopAmbientSnd { get; set; }

    public AudioSource sourceFor(AudioType type)
    {
        switch (type)
        {
            case AudioType.SOUND_AMBIENT: return ambientSource;
            case AudioType.SOUND_FX: return fxSource;
            default: return uiSource;
        }
    }

    public void play(AudioClip clip, AudioType type)
    {
        AudioSource source = sourceFor(type);
        if (clip == null || source == null)
            return;
        if (type == AudioType.SOUND_AMBIENT)
        {
            source.clip = clip;
            source.loop = loopAmbientSnd;
            source.volume = 1f;
            source.Play();
        }
        else
        {
            source.PlayOneShot(clip);
        }
    }

    /// <summary>
    /// Plays one of the files, picked at random among those that exist (each path is prefix, file,
    /// extension), as ambient sound.
    /// </summary>
    public void playRandomAmbientSnd(List<string> files, string prefix, string extension)
    {
        List<string> paths = new List<string>();
        if (files != null)
        {
            foreach (string f in files)
            {
                string path = prefix + f + (f.EndsWith(extension) ? string.Empty : extension);
                if (File.Exists(path))
                    paths.Add(path);
            }
        }
        if (paths.Count == 0)
            return;
        string chosen = paths[SystemUtil.randomRange(0, paths.Count - 1)];
        play(AudioClip.Create(Path.GetFileNameWithoutExtension(chosen), 0, 2, 44100, true), AudioType.SOUND_AMBIENT);
    }

    /// <summary>
    /// Stops the kind of sound, at once or fading out; clearClip also forgets the clip.
    /// </summary>
    public void stop(AudioType type, bool fade, bool clearClip)
    {
        AudioSource source = sourceFor(type);
        if (source == null)
            return;
        if (!fade)
        {
            stopNow(source, clearClip);
            return;
        }
        DOTween.To(() => source.volume, v => source.volume = v, 0f, fadeOutTime).OnComplete(() => stopNow(source, clearClip));
    }

    private static void stopNow(AudioSource source, bool clearClip)
    {
        source.Stop();
        source.volume = 1f;
        if (clearClip)
            source.clip = null;
    }
}

/// <summary>
/// Shortcuts to the sound manager; silent when there is none.
/// </summary>
public static class SM
{
    public static void playFX(AudioClip clip)
    {
        play(clip, AudioType.SOUND_FX);
    }

    public static void playUI(AudioClip clip)
    {
        play(clip, AudioType.SOUND_UI);
    }

    public static void stop(AudioType type, bool fade = false, bool clearClip = false)
    {
        if (MonoSingleton<SoundManager>.Instance != null)
            MonoSingleton<SoundManager>.Instance.stop(type, fade, clearClip);
    }

    private static void play(AudioClip clip, AudioType type)
    {
        if (MonoSingleton<SoundManager>.Instance != null)
            MonoSingleton<SoundManager>.Instance.play(clip, type);
    }
}
