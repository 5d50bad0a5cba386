// Stand-in for the game engine, not the engine: audio is a device, so a clip is a name and a length
// and a source reports each sound that starts to Engine.ReportSound (which prints it and keeps it
// for the host). No samples are ever played.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        /// <summary>A blank clip of the given size; the stand-in keeps no sample data.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0f
            };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public bool mute;
        public float spatialBlend;

        [System.NonSerialized] private bool playing;
        [System.NonSerialized] private float startTime;
        [System.NonSerialized] private float pausedAt = -1f;

        /// <summary>
        /// True from Play until Stop; a clip that does not loop ends after its length in unscaled
        /// time, since sound runs on while the game is paused.
        /// </summary>
        public bool isPlaying => playing && pausedAt < 0f && (loop || Time.unscaledTime - startTime < clip.length);

        public void Play()
        {
            if (clip == null)
            {
                return;
            }

            playing = true;
            pausedAt = -1f;
            startTime = Time.unscaledTime;
            Engine.ReportSound(clip.name, volume);
        }

        public void Stop()
        {
            playing = false;
            pausedAt = -1f;
        }

        public void Pause()
        {
            if (playing && pausedAt < 0f)
            {
                pausedAt = Time.unscaledTime;
            }
        }

        public void UnPause()
        {
            if (pausedAt >= 0f)
            {
                startTime += Time.unscaledTime - pausedAt;
                pausedAt = -1f;
            }
        }

        public void PlayOneShot(AudioClip oneShotClip) => PlayOneShot(oneShotClip, 1f);

        public void PlayOneShot(AudioClip oneShotClip, float volumeScale)
        {
            if (oneShotClip != null)
            {
                Engine.ReportSound(oneShotClip.name, volume * volumeScale);
            }
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) => PlayClipAtPoint(clip, position, 1f);

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip != null)
            {
                Engine.ReportSound(clip.name, volume);
            }
        }
    }
}
