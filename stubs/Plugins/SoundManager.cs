// Stand-in for the sound-manager plug-in: PlaySFX prints "Sound: NAME" through Engine.Output; nothing is heard.
using UnityEngine;

/// <summary>How a sound lowers the music while it plays.</summary>
public enum SoundDuckingSetting
{
    DoNotDuck,
}

public static class SoundManager
{
    public static bool IsMusicMuted { get; private set; }

    public static bool IsSFXMuted { get; private set; }

    /// <summary>
    /// Plays a sound effect: prints "Sound: NAME" unless sound effects are muted. The other
    /// arguments are taken and ignored; there is no audio source.
    /// </summary>
    public static void PlaySFX(string clipName, bool looping = false, float delay = 0f, float volume = 1f,
        float pitch = 1f, Vector3 position = default(Vector3), System.Action runOnEndFunction = null,
        SoundDuckingSetting newDuckingSetting = SoundDuckingSetting.DoNotDuck, float duckVolume = 0f, float duckPitch = 1f)
    {
        if (!IsSFXMuted)
        {
            Engine.Output("Sound: " + clipName);
        }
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
