// Stands in for ex2D's exSpriteAnimation: plays sprite clips by time; no frame is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimation : MonoBehaviour
{
    public List<exSpriteAnimClip> animations = new List<exSpriteAnimClip>();

    private readonly Dictionary<exSpriteAnimClip, exSpriteAnimState> states = new Dictionary<exSpriteAnimClip, exSpriteAnimState>();
    private exSpriteAnimState current;
    private bool playing;

    /// <summary>
    /// The state of the named clip; null when the animation holds no such clip.
    /// </summary>
    public exSpriteAnimState GetAnimation(string name)
    {
        exSpriteAnimClip clip = animations.Find(c => c != null && c.name == name);
        if (clip == null)
            return null;
        exSpriteAnimState state;
        if (!states.TryGetValue(clip, out state))
        {
            state = new exSpriteAnimState(clip);
            states.Add(clip, state);
        }
        return state;
    }

    public exSpriteAnimState GetCurrentAnimation()
    {
        return current;
    }

    public void Play(string name)
    {
        Play(name, 0);
    }

    /// <summary>
    /// Plays the named clip from the start of the given frame; an unknown name leaves nothing
    /// playing.
    /// </summary>
    public void Play(string name, int frame)
    {
        current = GetAnimation(name);
        playing = current != null;
        if (current != null)
            current.time = FrameStart(current, frame);
    }

    /// <summary>
    /// Makes the named clip current at the start of the given frame without changing whether it
    /// plays.
    /// </summary>
    public void SetFrame(string name, int frame)
    {
        exSpriteAnimState state = GetAnimation(name);
        if (state == null)
            return;
        current = state;
        current.time = FrameStart(current, frame);
    }

    /// <summary>
    /// An empty name asks whether any clip plays.
    /// </summary>
    public bool IsPlaying(string name)
    {
        return playing && current != null && (string.IsNullOrEmpty(name) || current.name == name);
    }

    public int GetCurFrameIndex()
    {
        if (current == null || current.frameTimes.Count == 0)
            return 0;
        float t = current.clip.WrapSeconds(current.time, current.wrapMode);
        for (int i = 0; i < current.frameTimes.Count; i++)
        {
            if (t < current.frameTimes[i])
                return i;
        }
        return current.frameTimes.Count - 1;
    }

    /// <summary>
    /// Stops playing and keeps the current clip at its frame.
    /// </summary>
    public void Stop()
    {
        playing = false;
    }

    /// <summary>
    /// Advances the playing clip by dt times its speed. A clip that doesn't loop stops at its end.
    /// </summary>
    public void SimulationUpdate(float dt)
    {
        if (!playing || current == null)
            return;
        current.time += dt * current.speed;
        if (current.wrapMode != WrapMode.Loop && current.time >= current.length)
        {
            current.time = current.length;
            playing = false;
        }
    }

    private static float FrameStart(exSpriteAnimState state, int frame)
    {
        if (frame <= 0 || state.frameTimes.Count == 0)
            return 0f;
        return state.frameTimes[Math.Min(frame, state.frameTimes.Count) - 1];
    }
}
