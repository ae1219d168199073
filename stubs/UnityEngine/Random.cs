// Stand-in for UnityEngine.Random: one shared System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static readonly System.Random sRandom = new System.Random();

        /// <summary>A float in [0, 1].</summary>
        public static float value
        {
            get
            {
                lock (sRandom) return (float)sRandom.NextDouble();
            }
        }

        /// <summary>A float between min and max, both included.</summary>
        public static float Range(float min, float max) { return min + (max - min) * value; }

        /// <summary>An int from min (included) to max (excluded); min when max is not above it.</summary>
        public static int Range(int min, int max)
        {
            if (max <= min) return min;
            lock (sRandom) return sRandom.Next(min, max);
        }

        public static Vector3 insideUnitSphere
        {
            get
            {
                while (true)
                {
                    var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
