// Stand-in for Unity's UnityEngine.AudioSource, AudioClip and AudioListener (no sound is made): sources keep their
// settings; Play makes isPlaying true until Stop, or until the clip's length has passed (scaled by pitch) when not
// looping.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; set; }
    }

    public sealed class AudioListener : Behaviour { }

    public sealed class AudioSource : Behaviour
    {
        float m_end = float.NegativeInfinity;

        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public bool isPlaying => enabled && Time.time < m_end;

        float Length(AudioClip c) => c == null ? 0f : c.length / Math.Max(0.01f, Math.Abs(pitch));

        public void Play() => m_end = clip == null ? float.NegativeInfinity : loop ? float.PositiveInfinity : Time.time + Length(clip);
        public void Stop() => m_end = float.NegativeInfinity;
        public void PlayOneShot(AudioClip clip) { if (clip != null) m_end = Math.Max(m_end, Time.time + Length(clip)); }
    }
}
