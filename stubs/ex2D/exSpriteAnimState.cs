// Stands in for ex2D's exSpriteAnimState: the play state of one clip on a sprite animation.
using System.Collections.Generic;
using UnityEngine;

public class exSpriteAnimState
{
    public string name;
    public exSpriteAnimClip clip;
    public WrapMode wrapMode;
    public float length;
    public List<float> frameTimes;
    public float speed = 1f;
    public float time;

    public exSpriteAnimState(exSpriteAnimClip clip)
    {
        this.clip = clip;
        name = clip.name;
        wrapMode = clip.wrapMode;
        length = clip.length;
        frameTimes = clip.frameTimes;
    }
}
