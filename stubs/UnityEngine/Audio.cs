// Part of the engine stand-in: audio clips, sources, listeners and mixers. Nothing is heard;
// a source that starts a clip prints "[audio] clipName".
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip() { }
        public AudioClip(string name, float length = 0f) { this.name = name; this.length = length; }
        public float length { get; set; }
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public float spatialBlend;
        public bool playOnAwake = true;
        public bool mute;
        public AudioMixerGroup outputAudioMixerGroup;
        [NonSerialized] bool m_Playing;

        /// <summary>
        /// isPlaying stays true after Play until Stop or Pause, even once a non-looping clip has
        /// run out, while Unity clears it when playback ends.
        /// </summary>
        public bool isPlaying => m_Playing;

        bool Live => !m_IsAsset && !(gameObject is null) && !gameObject.m_IsAsset;

        public void Play()
        {
            m_Playing = true;
            if (clip != null && Live) Host.output("[audio] " + clip.name);
        }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
        {
            if (clip != null && Live) Host.output("[audio] " + clip.name);
        }
        public void Stop() => m_Playing = false;
        public void Pause() => m_Playing = false;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup(string name) { this.name = name; }
    }

    public class AudioMixer : Object
    {
        public List<AudioMixerGroup> groups = new List<AudioMixerGroup>();

        public AudioMixer() { }
        internal override Object CloneAsset() { var m = (AudioMixer)base.CloneAsset(); m.groups = new List<AudioMixerGroup>(groups); return m; }

        // The groups whose name starts with subPath, ignoring case.
        public AudioMixerGroup[] FindMatchingGroups(string subPath) =>
            groups.FindAll(g => g != null && g.name.StartsWith(subPath ?? "", StringComparison.OrdinalIgnoreCase)).ToArray();
    }
}
