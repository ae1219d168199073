/*
 * Button that raises evRepeat once on press and again on each UI update callback while it stays
 * held, moving uiUpdateInterval from a longer first value to a shorter repeat value.
 */
using UnityEngine;

public class UIRepeatButton : UIButton {

    public override string debugName()
    {
        return "RepeatButton";
    }

    new public event ButtonEventHandler evRepeat;

    protected bool isPressed = false;

    protected float pressTimeThreshold = 0.8f;
    protected float pressTimeInterval = 0.08f;
    
    public override bool OnDown(Vector2 pos)
    {
        isEnableUpdateUICallBack = true;
        uiUpdatetTimer = 0;
        // isPressed stops a second OnDown during the same press from raising an extra repeat.
        if(!isPressed && evRepeat != null) evRepeat(this);
        isPressed = true;
        return base.OnDown(pos);
    }

    public override bool OnMultiTouch(InputManager.MyTouch[] touches)
    {
        // A second finger counts as a release, taken at the first touch's position.
        OnUp(touches[0].pos, false);
        return base.OnMultiTouch(touches);
    }

    public override bool OnUp(Vector2 pos, bool retainHit)
    {
        isPressed = false;
        isEnableUpdateUICallBack = false;
        // Resetting to pressTimeThreshold makes the next press start from the 0.8 value;
        // OnUIUpdate drops it to 0.08 after each repeat.
        uiUpdateInterval = pressTimeThreshold;
        return base.OnUp(pos,true);
    }

    /// <summary>
    /// Clears the held state like OnUp but does not call the base release handling.
    /// </summary>
    public void ForceOnUp()
    {
        isPressed = false;
        isEnableUpdateUICallBack = false;
        uiUpdateInterval = pressTimeThreshold;
    }

    public override void OnUIUpdate ()
    {
        if(isPressed )
        {
            if(evRepeat != null) evRepeat(this);
            uiUpdateInterval = pressTimeInterval;
        }
        base.OnUIUpdate ();
    }
}
