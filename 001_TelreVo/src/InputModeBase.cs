/*
 * Supplies the default do-nothing behavior for input modes: each gesture handler returns false,
 * meaning not handled, so InputManager keeps offering the event to later modes. Subclasses claim
 * an event by overriding its handler and returning true. The capture helpers forward to
 * InputManager's single capture slot.
 */
using UnityEngine;

public class InputModeBase {
    /// <summary>
    /// Not read by the base; the subclasses that check it decline gestures while it is true.
    /// </summary>
    public bool locked {get;set;}

    public virtual string name() { return "Base"; }
    public virtual void init() { }

    public virtual bool isCapturing() {
        var imm = InputManager.Instance;
        return imm.isCapturing(this);
    }
    public virtual void setCapture() {
        var imm = InputManager.Instance;
        imm.setCapture(this);
    }
    /// <summary>
    /// Clears the capture slot even if another mode holds it.
    /// </summary>
    public virtual void releaseCapture() {
        var imm = InputManager.Instance;
        imm.releaseCapture();
    }

    public virtual void OnCancel() {}
    public virtual void OnUpdate(float deltaT) {}
    public virtual void OnFingerChanged(Vector2 pos) {}

    public virtual bool OnMultiTouch(InputManager.MyTouch[] touches) { return false; }
    public virtual bool OnTouchBegin(Vector2 pos) { return false; }
    public virtual bool OnTouchEnd(Vector2 pos) { return false; }
    public virtual bool OnDrag(Vector2 pos, Vector2 delta) { return false; }
    public virtual bool OnTap(Vector2 pos) { return false; }
    public virtual bool OnDoubleTap(Vector2 pos) { return false; }
    public virtual bool OnHold(Vector2 pos, float dur) { return false; }
    public virtual bool OnZoom(float delta, InputManager.MyTouch[] touches) { return false; }
    public virtual bool OnPan(Vector2 pos, Vector2 delta) { return false; }
    public virtual bool OnWheel(Vector2 pos, float delta) { return false; }
    public virtual bool OnSwitchFromMultiTouch(Vector2 pos) { return false; }
}
