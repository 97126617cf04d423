// Stand-in for Unity's UnityWebRequest, UnityWebRequestMultimedia and download handlers (UnityEngine.Networking):
// reads file:/// URIs from disk and decodes audio with NVorbis (OGG) and NLayer (MP3). Plain replacement written for
// this mod's tests; not Unity's code.
using System;
using System.IO;
using NLayer;
using NVorbis;

namespace UnityEngine.Networking
{
    public partial class UnityWebRequest : IDisposable
    {
        public enum Result
        {
            InProgress, Success, ConnectionError, ProtocolError, DataProcessingError,
        }

        internal UnityWebRequest(string url, DownloadHandler downloadHandler)
        {
            this.url = url;
            this.downloadHandler = downloadHandler;
        }

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone => result != Result.InProgress;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            const string scheme = "file:///";
            if (url == null || !url.StartsWith(scheme, StringComparison.OrdinalIgnoreCase))
            {
                Finish(Result.ConnectionError, "Cannot connect to destination host");
            }
            else
            {
                string path = url.Substring(scheme.Length);
                if (!File.Exists(path))
                {
                    Finish(Result.ConnectionError, $"Cannot connect to destination host: file not found '{path}'");
                }
                else
                {
                    string problem = downloadHandler?.Receive(path, File.ReadAllBytes(path));
                    Finish(problem == null ? Result.Success : Result.DataProcessingError, problem);
                }
            }
            op.isDone = true;
            return op;
        }

        void Finish(Result r, string message)
        {
            result = r;
            error = message;
        }

        public void Dispose()
        {
        }
    }

    public partial class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public static partial class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) =>
            new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType));
    }

    public abstract partial class DownloadHandler : IDisposable
    {
        internal abstract string Receive(string path, byte[] bytes);

        public void Dispose()
        {
        }
    }

    public sealed partial class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly AudioType type;

        public DownloadHandlerAudioClip(string uri, AudioType audioType)
        {
            type = audioType;
        }

        string clipName;
        long clipFrames;
        int clipChannels, clipRate;
        AudioClip clip;

        /// <summary>
        /// The clip is built from name, frame count, channel count and rate only, with no decoded
        /// samples passed in, whereas Unity's clip holds the downloaded audio.
        /// </summary>
        public AudioClip audioClip => clip ??= clipName == null ? null : AudioClip.Create(clipName, (int)clipFrames, clipChannels, clipRate, false);

        public static AudioClip GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerAudioClip)?.audioClip;

        internal override string Receive(string path, byte[] bytes)
        {
            try
            {
                long frames;
                int channels, rate;
                if (type == AudioType.OGGVORBIS)
                {
                    using var reader = new VorbisReader(new MemoryStream(bytes), true);
                    (channels, rate) = (reader.Channels, reader.SampleRate);
                    frames = CountFrames(reader.ReadSamples, channels);
                }
                else if (type == AudioType.MPEG)
                {
                    using var mp3 = new MpegFile(new MemoryStream(bytes));
                    (channels, rate) = (mp3.Channels, mp3.SampleRate);
                    frames = CountFrames(mp3.ReadSamples, channels);
                }
                else
                {
                    // Only OGGVORBIS and MPEG are decoded here; other types such as WAV, which
                    // Unity loads, make the request end as DataProcessingError with this message.
                    return $"Audio type {type} is not supported by this stand-in";
                }
                if (frames <= 0 || rate <= 0) return "Audio data could not be decoded: no samples";
                (clipName, clipFrames, clipChannels, clipRate) = (Path.GetFileNameWithoutExtension(path), frames, channels, rate);
                return null;
            }
            catch (Exception e)
            {
                return "Audio data could not be decoded: " + e.Message;
            }
        }

        static long CountFrames(Func<float[], int, int, int> readSamples, int channels)
        {
            var buffer = new float[8192];
            long total = 0;
            int n;
            while ((n = readSamples(buffer, 0, buffer.Length)) > 0) total += n;
            return total / Math.Max(1, channels);
        }
    }
}
