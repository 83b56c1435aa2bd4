// Stand-in for the sound-manager plug-in: PlaySFX records each clip name and prints "Sound: NAME" through Engine.Output; nothing is heard.
using System.Collections.Generic;
using UnityEngine;

/// <summary>How a sound lowers the music while it plays.</summary>
public enum SoundDuckingSetting
{
    DoNotDuck,
}

public class SoundManager : MonoBehaviour
{
    private static readonly List<string> mPlayedSFX = new List<string>();

    /// <summary>Every clip name PlaySFX was given, in order (muted ones too).</summary>
    public static List<string> PlayedSFX
    {
        get { return mPlayedSFX; }
    }

    public static bool IsMusicMuted { get; private set; }

    public static bool IsSFXMuted { get; private set; }

    /// <summary>
    /// Plays a sound effect: records the clip name and, unless sound effects are muted, prints
    /// "Sound: NAME". The other arguments are taken and ignored; there is no audio source.
    /// </summary>
    public static AudioSource PlaySFX(string clipName, bool looping = false, float delay = 0f, float volume = 1f,
        float pitch = 1f, Vector3 position = default(Vector3), System.Action runOnEndFunction = null,
        SoundDuckingSetting newDuckingSetting = SoundDuckingSetting.DoNotDuck, float duckVolume = 0f, float duckPitch = 1f)
    {
        mPlayedSFX.Add(clipName);
        if (!IsSFXMuted)
        {
            System.Action<string> output = Engine.Output;
            if (output != null)
            {
                output("Sound: " + clipName);
            }
        }
        return null;
    }

    public static void MuteMusic(bool toggle)
    {
        IsMusicMuted = toggle;
    }

    public static void MuteSFX(bool toggle)
    {
        IsSFXMuted = toggle;
    }
}
