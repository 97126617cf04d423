// Stand-in for Unity's AudioClip and AudioSource (UnityEngine): no sound device; what is played is recorded in
// Engine.PlayedSounds. Plain replacement written for this mod's tests; not Unity's code.
namespace UnityEngine
{
    public enum AudioRolloffMode
    {
        Logarithmic, Linear, Custom,
    }

    public enum AudioType
    {
        UNKNOWN = 0, MPEG = 13, OGGVORBIS = 14, WAV = 20,
    }

    public sealed partial class AudioClip : Object
    {
        [field: SerializeField] public int samples { get; private set; }
        [field: SerializeField] public int channels { get; private set; }
        [field: SerializeField] public int frequency { get; private set; }

        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        AudioClip()
        {
        }

        /// <summary>
        /// The stream argument is ignored and lengthSamples is not checked; Unity honours stream
        /// and rejects a length below one.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public partial class AudioSource : Behaviour
    {
        [field: SerializeField] public AudioClip clip { get; set; }
        [field: SerializeField] public float volume { get; set; } = 1f;
        [field: SerializeField] public float pitch { get; set; } = 1f;
        [field: SerializeField] public float minDistance { get; set; } = 1f;
        [field: SerializeField] public float maxDistance { get; set; } = 500f;
        [field: SerializeField] public float spatialBlend { get; set; }
        [field: SerializeField] public AudioRolloffMode rolloffMode { get; set; }
        [field: SerializeField] public float dopplerLevel { get; set; } = 1f;

        bool CanPlay(AudioClip c)
        {
            if (c is null) return false;
            if (isActiveAndEnabled) return true;
            System.Console.Error.WriteLine($"Can not play a disabled audio source ('{name}').");
            return false;
        }

        /// <summary>
        /// No sound plays and no playing state is kept, so a repeated Play only adds another record
        /// instead of restarting the clip.
        /// </summary>
        void Record(AudioClip c, float v) =>
            Engine.PlayedSounds.Add(new PlayedSound { clip = c, position = transform.position, volume = v, source = gameObject.name });

        public void Play()
        {
            if (CanPlay(clip)) Record(clip, volume);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (CanPlay(clip)) Record(clip, volume * volumeScale);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume)
        {
            if (clip is null) return;
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            var source = go.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 1f;
            source.volume = volume;
            source.Play();
            Destroy(go, clip.length);
        }
    }
}
