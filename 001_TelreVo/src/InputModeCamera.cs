/*
 * Pans and zooms the scene camera from touch gestures, smoothing both over the following frames.
 * Drag points are raycast through a hidden clone of the main camera onto a world plane; the
 * world-space movement is summed into scrollDelta, which OnUpdate eases the camera toward. Pinches
 * add to zoomDelta, which OnUpdate uses up a fraction per frame. Touch begin records a world
 * anchor and takes capture, touch end releases it, and a two-finger pan is replayed as a begin,
 * drag, end sequence.
 */
using System;
using UnityEngine;

public class InputModeCamera : InputModeBase {
    /// <summary>
    /// Per-frame lerp fraction is deltaT * 8.1. At 60 fps that is about 0.135 for zoom, and twice
    /// that, about 0.27, for scrolling.
    /// </summary>
    private const float kDampening = 8.1f;

    // touch point in world position
    private Vector3 beginTouchWorld;
    private Vector3 oldTouchWorld;

    // modified copy of the main camera
    private Camera projCamera;

    // main camera script
    private TelreVo.DRCamera mainCamera;

    /// <summary>
    /// Horizontal plane through the world origin, used for drag rays; begin and switch-back anchors
    /// use the collision map's GroundPlane instead.
    /// </summary>
    private Plane raycastPlane;

    private bool dragged;
    private float zoomDelta;
    private bool zoomed;
    private Vector3 scrollDelta;

    private Transform mainCameraTransform;

    private InputManager.MyTouch[] tmpTouchs = new InputManager.MyTouch[1];

    public InputModeCamera() {
        mainCamera = Camera.main.GetComponent< TelreVo.DRCamera >();
        mainCameraTransform = mainCamera.transform;

        raycastPlane = new Plane(Vector3.up, Vector3.zero);

        // The clone is disabled so it renders nothing; only its ScreenPointToRay is used, with
        // orthographicSize copied in on each update.
        projCamera = (Camera)UnityEngine.Object.Instantiate(Camera.main);
        projCamera.enabled = false;
        projCamera.gameObject.hideFlags = HideFlags.HideInHierarchy;
    }

    public override string name() { return "Camera"; }

    public override void OnUpdate(float deltaT) {
        // stay synced with main camera since we need copy for ray casting
        projCamera.orthographicSize = mainCamera.cacheCamera.orthographicSize;

        if (!zoomed && !dragged) {
            return;
        }

        mainCamera.UpdateAudioListener();

        bool dummy;
        if (zoomed) {
            // Example: zoomDelta=10 at 60 fps gives s of about 1.35, and zoomDelta drops to about
            // 8.65. Zooming stops once the remainder is 0.1 or less.
            if (Mathf.Abs(zoomDelta) > 0.1f) {
                float s = Mathf.Lerp(0, zoomDelta, deltaT * kDampening);
                // Below MinOrthoSize the step is pulled toward half of the shortfall. While the
                // size is still under the minimum after the step, zoomDelta is replaced by s
                // instead of being reduced.
                if (mainCamera.camera.orthographicSize < mainCamera.MinOrthoSize)
                {
                    float diff = mainCamera.MinOrthoSize - mainCamera.camera.orthographicSize;
                    s = Mathf.Lerp(s, diff / 2, deltaT * kDampening);
                }
                mainCamera.SetZoom(s, out dummy);

                if (mainCamera.camera.orthographicSize < mainCamera.MinOrthoSize)
                {
                    zoomDelta = s;
                }
                else
                {
                    zoomDelta -= s;
                }
            } else {
                zoomed = false;
            }
        }

        if (!dragged) {
            return;
        }

        Vector3 startPos = mainCameraTransform.position;
        // Eases the camera toward startPos - scrollDelta at twice the zoom rate.
        Vector3 endPos = Vector3.Lerp(startPos, startPos - scrollDelta, deltaT * kDampening * 2);
        mainCamera.SetPosition(endPos, out dummy);

        // Adding the movement back uses up scrollDelta. Example: scrollDelta (10,0,0) with a 0.27
        // step moves the camera by (-2.7,0,0) and leaves (7.3,0,0) pending.
        scrollDelta += endPos - startPos;

        if (endPos.sqrMagnitude < 1) {
            dragged = false;
        }
    }

    public override bool OnTouchEnd(Vector2 pos) {
        var imm = InputManager.Instance;
        imm.releaseCapture();

        // Doubling the pending scroll on release makes the camera keep gliding beyond where the
        // finger stopped.
        scrollDelta *= 2;

        // always allow other input to handle touch end
        return false;
    }

    /// <summary>
    /// Claims every hold it is offered, which only happens after the GUI and game modes decline it.
    /// </summary>
    public override bool OnHold(Vector2 pos, float dur) {
        // block other input if handled
        return true;
    }

    public override bool OnTouchBegin(Vector2 pos) {
        // Cleared before the lock check, so a locked camera also drops pending scroll on each new
        // press.
        scrollDelta = Vector3.zero;

        if (locked)
            return false;

        // A zero delta adds nothing but sets zoomed, so OnUpdate re-checks any leftover zoomDelta.
        // This override does not read the touches array.
        OnZoom(0, tmpTouchs);

        Ray ray = projCamera.ScreenPointToRay(pos);
        float dist = float.PositiveInfinity;
        // The anchor only moves when the ray hits the ground; capture is taken even on a miss.
        if (World.Instance.mCollisionMap.GroundPlane.Raycast(ray, out dist))
        {
            beginTouchWorld = ray.GetPoint(dist);
            oldTouchWorld = beginTouchWorld;
        }

        setCapture();
        return true;
    }

    public override bool OnDrag(Vector2 pos, Vector2 delta) {
        if (locked)
            return false;

        Ray ray = projCamera.ScreenPointToRay(pos);
        float dist = float.PositiveInfinity;
        if(raycastPlane.Raycast(ray, out dist)) {
            var touchWorld = ray.GetPoint(dist);
            scrollDelta += touchWorld - oldTouchWorld;
            oldTouchWorld = touchWorld;
            dragged = true;
            // If applying the pending scroll would hit the camera bounds, the anchor is reset at
            // the current finger. OnTouchBegin clears scrollDelta, so the value is saved and
            // restored around it.
            if (mainCamera.WasConstrained(mainCameraTransform.position - scrollDelta)) {
                Vector3 tmp = scrollDelta;
                OnTouchBegin(pos);
                scrollDelta = tmp;
            }
        }
        return true;
    }

    public override bool OnZoom(float delta, InputManager.MyTouch[] touches) {
        if (locked)
            return false;

        zoomDelta += delta;
        zoomed = true;
        return true;
    }

    public override bool OnPan(Vector2 pos, Vector2 delta) {
        if (locked)
            return false;

        // Rebuilds the frame's starting point from the pan delta so a single pan frame acts as a
        // full press-drag-release.
        Vector2 beginPos = pos - delta;
        OnTouchBegin(beginPos);
        OnDrag(pos, delta);
        OnTouchEnd(pos);
        return true;
    }

    /// <summary>
    /// Re-anchors on the remaining finger without checking locked, and claims the event so later
    /// modes are not asked.
    /// </summary>
    public override bool OnSwitchFromMultiTouch(Vector2 pos) {
        scrollDelta = Vector3.zero;

        Ray ray = projCamera.ScreenPointToRay(pos);
        float dist = float.PositiveInfinity;
        if (World.Instance.mCollisionMap.GroundPlane.Raycast(ray, out dist))
        {
            beginTouchWorld = ray.GetPoint(dist);
            oldTouchWorld = beginTouchWorld;
        }
        return true;
    }
}
