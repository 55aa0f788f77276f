// Stand-in for UnityEngine's audio, written from the callers in src/: clips keep their samples, and
// the loudspeaker is the console, where each sound played prints "♪ <clip name>" while the
// listener's volume is above 0.
using System;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        float[] muestras;

        public int samples => muestras.Length / channels;
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, channels = channels, frequency = frequency, muestras = new float[lengthSamples * channels] };

        public bool SetData(float[] data, int offsetSamples)
        {
            Array.Copy(data, 0, muestras, offsetSamples * channels, Math.Min(data.Length, muestras.Length - offsetSamples * channels));
            return true;
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            Array.Copy(muestras, offsetSamples * channels, data, 0, Math.Min(data.Length, muestras.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float volume { get; set; } = 1f;
        public float spatialBlend { get; set; }

        /// <summary>
        /// Unlike Unity's AudioSource, the source's own volume, loop and spatialBlend change
        /// nothing here: a looping clip is reported once per Play.
        /// </summary>
        public void Play()
        {
            if (clip != null) AudioListener.Sonar(clip);
        }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;

        internal static void Sonar(AudioClip c)
        {
            if (volume > 0f) Console.WriteLine("♪ " + c.name);
        }
    }
}
