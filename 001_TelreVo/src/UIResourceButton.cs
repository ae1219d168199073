/*
 * Turns a resource label into a pressable button. A press plays a scale animation driven by a
 * curve; a release stops it, resets the scale and plays a sound; a tap raises evClick. When Enable
 * is false, all three return false and do nothing.
 */
using System.Collections;
using TelreVo;
using TelreVo.Ninja;
using UnityEngine;

public class UIResourceButton : UIResourceLabel
{
    //---Touch Interface
    public delegate void ResourceButtonEventHandler(UIResourceButton src);
    public event ResourceButtonEventHandler evClick;
    /// <summary>
    /// UIPurchaser switches this off after sending its command, which blocks presses and taps on
    /// the button.
    /// </summary>
    public bool Enable = true;

    protected Transform groupTransform;
    public override string debugName()
    {
        return "UIResourceButton";
    }

    public override void Start()
    {
        base.Start();

        groupTransform = transform;
    }

    public override bool OnDown(Vector2 pos)
    {
        if (!Enable)
        {
            return false;
        }
        // Stopping first keeps a new press from running alongside an unfinished animation.
        StopAllCoroutines();

        StartCoroutine(Animate(CurveHelper.Instance.UIButtonDown));

        return base.OnDown(pos);
    }

    public override bool OnUp(Vector2 pos, bool retainHit)
    {
        if (!Enable)
        {
            return false;
        }

        StopAllCoroutines();
        groupTransform.localScale = Vector3.one;
        MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_MoveItem);

        return base.OnUp(pos, retainHit);
    }

    public override bool OnTap(Vector2 pos)
    {
        if (!Enable)
        {
            return false;
        }

        // With no subscriber, the tap still counts as handled.
        if (evClick == null)
        {
            return true;
        }

        evClick(this);
        return true;
    }
    #region Curve Anim

    IEnumerator Animate(AnimationCurve curve)
    {
        float lengthSec = CurveHelper.Instance.GetDuration(curve);
        float t = 0f;

        // this is vector3 because i reused code from another class. sorry for the confusion. LOL.
        Vector3 scaler = Vector3.one;

        // Samples the curve with elapsed frame time until its duration runs out, waiting for the
        // end of the frame after each step.
        while (t < lengthSec)
        {
            scaler = Vector3.one * curve.Evaluate(t);

            // adjusted to not change Z. Dont' let things lost Z scale when animating up because you lose layering.
            scaler.z = 1;

            // scale anim Here
            groupTransform.localScale = scaler;

            t += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        groupTransform.localScale  = Vector3.one * CurveHelper.Instance.GetLastValue(curve);

        yield return null;
    }
    #endregion
}
