using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The one place that turns sound ids into clips and volumes, so gameplay scripts only name the
/// event. Also runs the footsteps loop and the scene's music.
/// </summary>
public class GameAudioController : MonoBehaviour
{
    [SerializeField] private GameAudioConfig audioConfig;
    [SerializeField] private List<GameSoundClip> soundClips = new List<GameSoundClip>();

    private AudioSource sfxSource;
    private AudioSource footstepsSource;
    private AudioSource musicSource;
    private bool footstepsActive;
    /// <summary>
    /// True while a clip that does not loop is playing and the next game track must follow it.
    /// </summary>
    private bool musicAdvancesWhenDone;
    private int playlistIndex;

    /// <summary>
    /// Each scene brings its own controller; the newest one takes over when a scene loads.
    /// </summary>
    public static GameAudioController Instance { get; private set; }

    /// <summary>
    /// Silent when the scene has no controller, so scripts can play sounds without checking.
    /// </summary>
    public static void PlaySound(GameSoundId id, float volume = 1f)
    {
        if (Instance != null)
        {
            Instance.Play(id, volume);
        }
    }

    /// <summary>
    /// The game is 2D and heard from the camera, so a sound's place does not change how it
    /// sounds.
    /// </summary>
    public static void PlaySoundAt(GameSoundId id, Vector3 position)
    {
        PlaySound(id);
    }

    /// <summary>
    /// Called every frame with the walking state, so the loop starts and stops only on a change.
    /// </summary>
    public void SetFootstepsActive(bool active)
    {
        if (footstepsActive == active)
        {
            return;
        }

        footstepsActive = active;

        if (!active)
        {
            footstepsSource.Stop();
            return;
        }

        GameSoundClip entry = FindEntry(GameSoundId.Footsteps);
        if (entry == null || entry.Clip == null)
        {
            return;
        }

        footstepsSource.clip = entry.Clip;
        footstepsSource.volume = entry.Volume * GetSfxVolumeScale();
        footstepsSource.Play();
    }

    private void Awake()
    {
        Instance = this;

        if (audioConfig == null)
        {
            audioConfig = GameAudioConfig.LoadDefault();
        }

        if (audioConfig == null)
        {
            audioConfig = ScriptableObject.CreateInstance<GameAudioConfig>();
        }

        sfxSource = gameObject.AddComponent<AudioSource>();
        footstepsSource = gameObject.AddComponent<AudioSource>();
        footstepsSource.loop = true;
        musicSource = gameObject.AddComponent<AudioSource>();
    }

    /// <summary>
    /// A scene with GameSettings is a run and gets the game music; any other scene is a menu.
    /// </summary>
    private void Start()
    {
        if (!audioConfig.PlayMusicOnStart)
        {
            return;
        }

        if (FindAnyObjectByType<GameSettings>() == null)
        {
            PlayMusic(audioConfig.MenuMusic, true);
            return;
        }

        if (audioConfig.MusicIntro != null)
        {
            PlayMusic(audioConfig.MusicIntro, false);
            musicAdvancesWhenDone = true;
            return;
        }

        PlayNextGameTrack();
    }

    private void Update()
    {
        if (musicAdvancesWhenDone && !musicSource.isPlaying)
        {
            PlayNextGameTrack();
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Play(GameSoundId id, float volume)
    {
        AudioClip clip = null;
        float entryVolume = 1f;

        GameSoundClip entry = FindEntry(id);
        if (entry != null)
        {
            clip = entry.Clip;
            entryVolume = entry.Volume;
        }
        else if (id == GameSoundId.UiClick)
        {
            clip = audioConfig.UiClick;
        }
        else if (id == GameSoundId.UiHover)
        {
            clip = audioConfig.UiHover;
        }

        if (clip == null)
        {
            return;
        }

        sfxSource.PlayOneShot(clip, entryVolume * volume * GetSfxVolumeScale());
    }

    /// <summary>
    /// After the intro the loop clip plays forever; without one the playlist plays in turn,
    /// starting over after its last track.
    /// </summary>
    private void PlayNextGameTrack()
    {
        musicAdvancesWhenDone = false;

        if (audioConfig.MusicLoop != null)
        {
            PlayMusic(audioConfig.MusicLoop, true);
            return;
        }

        AudioClip[] playlist = audioConfig.MusicPlaylist;
        if (playlist == null || playlist.Length == 0)
        {
            return;
        }

        // An empty slot plays nothing, so the next frame moves on to the following track.
        AudioClip track = playlist[playlistIndex % playlist.Length];
        playlistIndex++;
        PlayMusic(track, false);
        musicAdvancesWhenDone = true;
    }

    private void PlayMusic(AudioClip clip, bool loop)
    {
        if (clip == null)
        {
            return;
        }

        musicSource.clip = clip;
        musicSource.loop = loop;
        musicSource.volume = audioConfig.MusicVolume * audioConfig.MasterVolume;
        musicSource.Play();
    }

    private GameSoundClip FindEntry(GameSoundId id)
    {
        foreach (GameSoundClip entry in soundClips)
        {
            if (entry != null && entry.Id == id)
            {
                return entry;
            }
        }

        return null;
    }

    private float GetSfxVolumeScale()
    {
        return audioConfig.SfxVolume * audioConfig.MasterVolume;
    }
}

/// <summary>
/// One sound id's clip and its own loudness, so clips recorded at different levels can be evened
/// out without touching the scripts that play them.
/// </summary>
[Serializable]
public class GameSoundClip
{
    [SerializeField] private GameSoundId id;
    [SerializeField] private AudioClip clip;
    [Range(0f, 1f)]
    [SerializeField] private float volume = 1f;

    public GameSoundClip(GameSoundId id, AudioClip clip, float volume = 1f)
    {
        this.id = id;
        this.clip = clip;
        this.volume = volume;
    }

    public GameSoundId Id => id;
    public AudioClip Clip => clip;
    public float Volume => volume;
}
