/*
 * Sizes and positions a thumb sprite inside a background sprite to show a percentage. Setting
 * value runs OnUpdateValue, which clamps it to 0..100, recomputes the thumb width and aligns the
 * thumb to the background's anchor from the side chosen by startFrom.
 */
using UnityEngine;

using TelreVo.Ninja.Game.Shared;

public class UIProgressBar : UIEntity {

    public override string debugName()
    {
        return "ProgressBar";
    }

    public enum BarStart
    {
        Left,
        Right
    }

    [SerializeField]
    float _value = 100f;

    public float value
    {
        get { return _value; }
        set {
            _value = value;
            OnUpdateValue();
        }
    }

    public BarStart startFrom;
    public exSpriteBorder sp_bg;
    public exSpriteBorder sp_thumb;
    public UITextMeshShadow text;
    public float margin = 2f;

    void OnUpdateValue()
    {
        var real_len = sp_thumb.guiBorder.border.left + sp_thumb.guiBorder.border.right;
        _value = Mathf.Clamp(_value, 0f, 100f);
        // The thumb never shrinks below its two border widths. Example: borders 4 + 4, background
        // width 108, margin 2 give an inner 104; at value 50 the width is 8 + (104 - 8) * 50 / 100
        // = 56.
        sp_thumb.width = real_len + (Mathf.Max((sp_bg.width - margin * 2f), 0f) - real_len) * _value / 100f;
        sp_thumb.anchor = sp_bg.anchor;

        if(sp_bg.anchor == exPlane.Anchor.TopLeft)
        {
            if(startFrom == BarStart.Right)
            {
                // Right start under a TopLeft anchor pushes the thumb to the far end: with widths
                // 108 and 56 and margin 2 the offset is 50 times the thumb's x scale.
                sp_thumb.offset = new Vector2((sp_bg.width - sp_thumb.width - margin) * sp_thumb.scale.x, 0f);
            }
            else
            {
                sp_thumb.offset = new Vector2(margin, 0f);
            }
        }
        else if(sp_bg.anchor == exPlane.Anchor.TopRight)
        {
            if(startFrom == BarStart.Left)
            {
                sp_thumb.offset = new Vector2((sp_thumb.width - sp_bg.width - margin) * sp_thumb.scale.x, 0f);
                UniversalLogger.LogInfo("off " + sp_thumb.offset);
            }
            else
            {
                sp_thumb.offset = new Vector2(margin, 0f);
            }
        }
        else
        {
            // Any other anchor is forced to TopLeft and the method runs again; that call copies
            // TopLeft onto the thumb as well, so the TopRight set here does not last.
            sp_bg.anchor = exPlane.Anchor.TopLeft;
            sp_thumb.anchor = exPlane.Anchor.TopRight;
            OnUpdateValue();
        }
    }
}
