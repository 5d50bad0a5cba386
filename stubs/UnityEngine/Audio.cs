// Stand-in for the game engine, not the engine: audio is a device, so a clip is a name and a length
// and a source reports each sound that starts to Engine.ReportSound (which prints it and keeps it
// for the host). No samples are ever played.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        /// <summary>A blank clip of the given size; the stand-in keeps no sample data.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                length = frequency > 0 ? (float)lengthSamples / frequency : 0f
            };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        [System.NonSerialized] private bool playing;
        [System.NonSerialized] private float startTime;

        /// <summary>
        /// True from Play until Stop; a clip that does not loop ends after its length in unscaled
        /// time, since sound runs on while the game is paused.
        /// </summary>
        public bool isPlaying => playing && (loop || Time.unscaledTime - startTime < clip.length);

        public void Play()
        {
            if (clip == null)
            {
                return;
            }

            playing = true;
            startTime = Time.unscaledTime;
            Engine.ReportSound(clip.name, volume);
        }

        public void Stop()
        {
            playing = false;
        }

        public void PlayOneShot(AudioClip oneShotClip, float volumeScale)
        {
            if (oneShotClip != null)
            {
                Engine.ReportSound(oneShotClip.name, volume * volumeScale);
            }
        }
    }
}
