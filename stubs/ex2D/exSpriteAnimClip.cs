// Stands in for ex2D's exSpriteAnimClip: one sprite animation's frame timing.
using System;
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimClip : ScriptableObject
{
    public WrapMode wrapMode = WrapMode.ClampForever;

    /// <summary>
    /// The time each frame ends, in seconds from the start of the clip, ascending.
    /// </summary>
    public List<float> frameTimes = new List<float>();

    public float length
    {
        get { return frameTimes.Count == 0 ? 0f : frameTimes[frameTimes.Count - 1]; }
    }

    /// <summary>
    /// Maps a play time into the clip: Loop wraps it around the length, any other mode clamps it.
    /// </summary>
    public float WrapSeconds(float seconds, WrapMode wrapMode)
    {
        float len = length;
        if (len <= 0f)
            return 0f;
        if (wrapMode == WrapMode.Loop)
        {
            float t = seconds % len;
            return t < 0f ? t + len : t;
        }
        return Math.Min(Math.Max(seconds, 0f), len);
    }
}
