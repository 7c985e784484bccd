// Stand-in for the engine's audio (AudioSource, AudioClip, AudioLowPassFilter, UnityEngine.Audio.AudioMixer): state is kept, nothing is played.
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }

        // Seconds.
        public float length { get; private set; }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool m_playing;
        private bool m_paused;

        public AudioSource()
        {
            volume = 1f;
            pitch = 1f;
            playOnAwake = true;
        }

        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; }
        public float pitch { get; set; }
        public float panStereo { get; set; }
        public float spatialBlend { get; set; }
        public bool playOnAwake { get; set; }
        public AudioMixerGroup outputAudioMixerGroup { get; set; }

        /// <summary>
        /// True from Play until Pause or Stop, since no clip time passes here; the engine's
        /// isPlaying also turns false when a clip that does not loop reaches its end.
        /// </summary>
        public bool isPlaying { get { return m_playing && !m_paused; } }

        public void Play()
        {
            m_playing = true;
            m_paused = false;
        }

        public void Pause()
        {
            m_paused = true;
        }

        public void UnPause()
        {
            m_paused = false;
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
        }

        /// <summary>
        /// Does nothing here; the engine plays the clip once.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
        }
    }

    public sealed class AudioLowPassFilter : Behaviour
    {
        public AudioLowPassFilter()
        {
            cutoffFrequency = 5000f;
        }

        public float cutoffFrequency { get; set; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, AudioMixerGroup> m_groups = new Dictionary<string, AudioMixerGroup>();

        internal AudioMixer()
        {
        }

        // The stand-in mixer holds every group asked for: one group named by the path.
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            AudioMixerGroup group;
            if (!m_groups.TryGetValue(subPath, out group))
            {
                group = new AudioMixerGroup(subPath);
                m_groups[subPath] = group;
            }
            return new AudioMixerGroup[] { group };
        }
    }

    public class AudioMixerGroup : Object
    {
        internal AudioMixerGroup(string name)
        {
            this.name = name;
        }
    }
}
