/*
 * Asset holding the music clips and playlist, UI sounds, master, effects and music volumes in the
 * 0–1 range, and a music-on-start flag, all exposed through read-only properties. LoadDefault
 * fetches the instance named GlobalAudioConfig.
 */
using UnityEngine;

/// <summary>
/// CreateAssetMenu lets instances be created from the editor's Create menu.
/// </summary>
[CreateAssetMenu(menuName = "Game/Audio Config")]
public class GameAudioConfig : ScriptableObject
{
    [SerializeField] private AudioClip menuMusic;
    [SerializeField] private AudioClip musicIntro;
    [SerializeField] private AudioClip musicLoop;
    [SerializeField] private AudioClip[] musicPlaylist;

    [Header("UI")]
    [SerializeField] private AudioClip uiClick;
    [SerializeField] private AudioClip uiHover;

    [Header("Global Volume")]
    [Range(0f, 1f)]
    [SerializeField] private float masterVolume = 1f;

    [Range(0f, 1f)]
    [SerializeField] private float sfxVolume = 1f;

    [Range(0f, 1f)]
    [SerializeField] private float musicVolume = 0.75f;

    [Header("Music")]
    [SerializeField] private bool playMusicOnStart = true;

    public float MasterVolume => masterVolume;
    public float SfxVolume => sfxVolume;
    public float MusicVolume => musicVolume;
    public bool PlayMusicOnStart => playMusicOnStart;
    public AudioClip MenuMusic => menuMusic;
    public AudioClip MusicIntro => musicIntro;
    public AudioClip MusicLoop => musicLoop;
    public AudioClip[] MusicPlaylist => musicPlaylist;
    public AudioClip UiClick => uiClick;
    public AudioClip UiHover => uiHover;

    public static GameAudioConfig LoadDefault()
    {
        // Resources.Load finds the asset only inside a Resources folder under this name, and
        // returns null when none exists.
        return Resources.Load<GameAudioConfig>("GlobalAudioConfig");
    }
}
