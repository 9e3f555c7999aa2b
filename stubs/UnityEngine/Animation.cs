// Stand-in for the Unity engine's Animation, AnimationClip, AnimationState, Animator, ParticleSystem, AudioSource and
// AudioClip: they animate and sound nothing, but keep their state, and their time runs on Time's clock (a played
// clip or sound plays until stopped or until its length has passed).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }

    public class AnimationState
    {
        internal AnimationClip clip;
        internal bool playing;
        float t, sp = 1;
        double at;

        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            this.clip = clip;
        }

        public string name { get; }
        public float length => clip.length;

        // Brings the time up to now; a clip that has run past either end stops there.
        void Sync()
        {
            if (playing)
            {
                t += (float)(Time.now - at) * sp;
                if (t > length || t < 0)
                {
                    t = Mathf.Clamp(t, 0, length);
                    playing = false;
                }
            }
            at = Time.now;
        }

        public float speed
        {
            get => sp;
            set
            {
                Sync();
                sp = value;
            }
        }

        public float time
        {
            get
            {
                Sync();
                return t;
            }
            set
            {
                Sync();
                t = value;
            }
        }

        public float normalizedTime
        {
            get => length > 0 ? time / length : 0;
            set => time = value * length;
        }

        internal bool isPlaying
        {
            get
            {
                Sync();
                return playing;
            }
        }

        internal void Play()
        {
            if (isPlaying) return;
            t = sp < 0 ? length : 0;
            playing = true;
        }

        internal void Stop()
        {
            playing = false;
            t = 0;
        }

        internal AnimationState Copy() => (AnimationState)MemberwiseClone();
    }

    public class Animation : Behaviour
    {
        AnimationClip defaultClip;
        List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip
        {
            get => defaultClip;
            set
            {
                defaultClip = value;
                if (value != null && this[value.name] == null) states.Add(new AnimationState(value.name, value));
            }
        }

        // The state of the clip added under that name, or null.
        public AnimationState this[string name] => states.Find(s => s.name == name);

        // Plays the default clip (from its start, unless it is playing) and stops the others.
        public bool Play()
        {
            if (defaultClip == null) return false;
            foreach (AnimationState s in states)
                if (s.name != defaultClip.name) s.Stop();
            this[defaultClip.name].Play();
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState s in states)
                s.Stop();
        }

        internal override void Cloned() => states = states.ConvertAll(s => s.Copy());
    }

    public class Animator : Behaviour
    {
        Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>
        /// Parameters are only stored here, and nothing reads them but GetFloat, unlike Unity's
        /// Animator, whose controller uses them to drive its state transitions.
        /// </summary>
        public void SetFloat(string name, float value) => values[name] = value;
        public void SetBool(string name, bool value) => values[name] = value;
        public void SetInteger(string name, int value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;
        internal override void Cloned() => values = new Dictionary<string, object>(values);
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Does nothing in this stub; in Unity it stops the particle system from emitting new
        /// particles.
        /// </summary>
        public void Stop() { }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        [NonSerialized] double playingUntil = double.NegativeInfinity, oneShotUntil = double.NegativeInfinity;

        public bool isPlaying => Time.now < Math.Max(playingUntil, oneShotUntil);

        public void Play()
        {
            if (clip != null) playingUntil = loop ? double.PositiveInfinity : Time.now + clip.length;
        }

        public void Stop() => playingUntil = oneShotUntil = double.NegativeInfinity;

        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null) oneShotUntil = Math.Max(oneShotUntil, Time.now + clip.length);
        }
    }
}
