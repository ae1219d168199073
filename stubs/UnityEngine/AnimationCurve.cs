// Stand-in for UnityEngine.AnimationCurve, Keyframe and Gradient: keys evaluated with linear interpolation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        readonly List<Keyframe> mKeys = new List<Keyframe>();

        public AnimationCurve() { }

        public AnimationCurve(params Keyframe[] keys)
        {
            foreach (var k in keys) AddKey(k.time, k.value);
        }

        public WrapMode postWrapMode { get; set; }

        public Keyframe[] keys { get { return mKeys.ToArray(); } }

        public int length { get { return mKeys.Count; } }

        /// <summary>Adds a key kept in time order and returns its index.</summary>
        public int AddKey(float time, float value)
        {
            int i = 0;
            while (i < mKeys.Count && mKeys[i].time < time) i++;
            if (i < mKeys.Count && mKeys[i].time == time) return -1;
            mKeys.Insert(i, new Keyframe(time, value));
            return i;
        }

        /// <summary>
        /// Unity blends between keys along each key's tangents (smooth by default), but this stub
        /// interpolates linearly.
        /// </summary>
        public float Evaluate(float time)
        {
            if (mKeys.Count == 0) return 0f;
            Keyframe first = mKeys[0];
            Keyframe last = mKeys[mKeys.Count - 1];
            float span = last.time - first.time;
            if (span > 0f)
            {
                // Only Loop after the last key wraps here; Unity also handles PingPong and a
                // separate pre-wrap mode before the first key.
                if (time > last.time && (postWrapMode == WrapMode.Loop)) time = first.time + Repeat(time - first.time, span);
            }
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;
            for (int i = 1; i < mKeys.Count; i++)
            {
                Keyframe b = mKeys[i];
                if (time <= b.time)
                {
                    Keyframe a = mKeys[i - 1];
                    float t = (time - a.time) / (b.time - a.time);
                    return a.value + (b.value - a.value) * t;
                }
            }
            return last.value;
        }

        static float Repeat(float t, float length)
        {
            return t - (float)Math.Floor(t / length) * length;
        }
    }

    /// <summary>Colour keys are set in the editor only, so every gradient is the default plain white.</summary>
    public class Gradient
    {
        public Color Evaluate(float time) { return Color.white; }
    }
}
