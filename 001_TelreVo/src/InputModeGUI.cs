/*
 * Routes touches to UIEntity components found by raycasting through the GUI camera against
 * GUIMask, and ticks active HUD entities every frame. A press stores the hit entity in hitUI and
 * takes capture. Drags go to that entity with the delta recomputed in GUI world units, and release
 * calls OnUp_ with whether the finger is still over it. Taps, holds and wheel events hit-test
 * afresh. Zoom and pan end any press in progress and are claimed when a finger is over UI, so the
 * modes after this one never see them there.
 */
using UnityEngine;

// handle input from UIEntity
public class InputModeGUI : InputModeBase {
    /// <summary>
    /// Built in the constructor from InputManager.Instance.GUICamera, so the manager and its GUI
    /// camera must exist when this mode is created.
    /// </summary>
    private Plane hitPlane;
    /// <summary>
    /// Vector3.zero means no previous sample; it is reset on every touch end.
    /// </summary>
    private Vector3 prevTouchWorld;
    private UIEntity hitUI = null;
    private UIEntity[] cacheUIElements = null;
    /// <summary>
    /// When false, OnUpdate re-collects the HUD entities every frame; when true, it reuses the
    /// array from Refresh or from the last uncached update.
    /// </summary>
    public bool cacheUI = false;

    private Vector2 lastPos;

    public InputModeGUI() {
        hitPlane = new Plane(
            -(InputManager.Instance.GUICamera.transform.forward),
            Vector3.zero
            );

        prevTouchWorld = Vector3.zero;
        cacheUI = false;
    }

    public override string name() { return "GUI"; }

    public UIEntity GetHitUI() {
        return hitUI;
    }

    /// <summary>
    /// Accepts a UIEntity on the hit collider or on its direct parent only. Example: a collider on
    /// a child of the entity is found, but one on a grandchild yields null.
    /// </summary>
    private UIEntity HitTest(Vector2 pos) {
        var imm = InputManager.Instance;
        Ray ray = imm.GUICamera.ScreenPointToRay(pos);
        RaycastHit hit ;
        if (Physics.Raycast(ray, out hit, float.PositiveInfinity, imm.GUIMask.value)) {
            GameObject obj = hit.collider.gameObject;
            UIEntity entity = obj.GetComponent<UIEntity>();
            if (entity != null) {
                return entity;
            } else {
                GameObject parentObj = obj.transform.parent != null ? obj.transform.parent.gameObject : null;
                if (parentObj == null) {
                    return null;
                }
                entity = parentObj.GetComponent<UIEntity>();
                if (entity != null) {
                    return entity;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Claims every multi-touch event it is offered, whether or not an entity is pressed.
    /// </summary>
    public override bool OnMultiTouch(InputManager.MyTouch[] touches) {
        if (hitUI != null) {
            hitUI.OnMultiTouch_(touches);
        }
        return true;
    }

    public override bool OnTouchBegin(Vector2 pos) {
        bool ret = true;

        // A press that never received an end is closed first, and its OnUp_ result becomes the
        // return value if the new touch hits UI. If the new touch misses UI, false is returned
        // regardless.
        if (hitUI != null) {
            // check if still hit last selected UI
            ret = hitUI.OnUp_(pos, (HitTest(pos) == hitUI));
        }
        hitUI = null;

        var tmp = HitTest(pos);
        if (tmp == null) {
            return false;
        }
        setCapture();
        hitUI = tmp;
        tmp.OnDown_(pos);
        lastPos = pos;
        return ret;
    }

    public override bool OnDrag(Vector2 pos, Vector2 delta) {
        if (hitUI == null) {
            return false;
        }

        Ray ray = InputManager.Instance.GUICamera.ScreenPointToRay(pos);
        float dist;
        if (hitPlane.Raycast(ray, out dist)) {
            var touchWorld = ray.GetPoint(dist);
            // The first drag sample after a release keeps the screen-space delta. After that the
            // delta is the world difference. Example: (1,2,0) to (1.5,1.8,0) gives (0.5,-0.2).
            if (prevTouchWorld != Vector3.zero) {
                var diff = touchWorld - prevTouchWorld;
                delta.x = diff.x;
                delta.y = diff.y;
            }
            prevTouchWorld = touchWorld;
        }

        hitUI.OnDrag_(pos, delta);
        lastPos = pos;
        return true;
    }

    /// <summary>
    /// Releases whichever mode holds capture. The result is OnUp_'s value, which InputManager uses
    /// to decide whether a tap follows.
    /// </summary>
    public override bool OnTouchEnd(Vector2 pos) {
        bool ret = false;
        var imm = InputManager.Instance;
        imm.releaseCapture();
        if (hitUI != null) {
            ret = hitUI.OnUp_(pos, (HitTest(pos) == hitUI));
        }
        prevTouchWorld = Vector3.zero;
        lastPos = pos;

        hitUI = null;

        return ret;
    }

    public override bool OnTap(Vector2 pos) {
        UIEntity tmp = HitTest(pos);
        if (tmp == null) {
            return false;
        }
        tmp.OnTap_(pos);
        return true;
    }

    public override bool OnHold(Vector2 pos, float dur) {
        UIEntity tmp = HitTest(pos);

        if (tmp == null) {
            return false;
        }

        tmp.OnHold_(pos, dur);
        return true;
    }

    public override bool OnWheel(Vector2 pos, float delta) {

        UIEntity tmp = HitTest(pos);

        if (tmp == null) {
            return false;
        }

        tmp.OnWheel_(pos, delta);
        return true;
    }

    /// <summary>
    /// Fills the entity cache on demand; it only matters while cacheUI is true.
    /// </summary>
    public void Refresh()
    {
        cacheUIElements = InputManager.Instance.hudObject.GetComponentsInChildren<UIEntity>();
    }

    public override void OnUpdate(float deltaT) {
        var imm = InputManager.Instance;
        if(imm.hudObject == null)
            return;

        if(!cacheUI)
        {
            cacheUIElements = imm.hudObject.GetComponentsInChildren<UIEntity>();
        }

        if(cacheUIElements != null)
        {
            foreach(var entity in cacheUIElements) {
                // UnityEngine.Object's equality treats destroyed components as null, so entities
                // destroyed since the cache was filled are skipped.
                if(entity == null || entity.gameObject == null) {
                    continue;
                }
                if(!entity.gameObject.activeInHierarchy) {
                    continue;
                }
                entity.OnUpdate(deltaT);
            }
        }
    }

    /// <summary>
    /// Ends any press at its last known position, then claims the zoom if either finger is over UI.
    /// It reads touches[0] and touches[1], so it needs at least two entries.
    /// </summary>
    public override bool OnZoom(float delta, InputManager.MyTouch[] touches) {
        if (isCapturing()) {
            OnTouchEnd(lastPos);
        }

        var entity = HitTest(touches[0].pos);
        if (entity != null) {
            return true;
        }

        entity = HitTest(touches[1].pos);
        if (entity != null) {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Like OnZoom, but only the pan position given by InputManager, which is the first finger's,
    /// is hit-tested.
    /// </summary>
    public override bool OnPan(Vector2 pos, Vector2 delta) {
        if (isCapturing()) {
            OnTouchEnd(lastPos);
        }

        var entity = HitTest(pos);
        if (entity != null) {
            return true;
        }

        return false;
    }
}
