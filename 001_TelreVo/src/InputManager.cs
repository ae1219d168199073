/*
 * Turns raw Unity touches into gesture callbacks and routes them through a fixed list of input
 * modes in the order GUI, game, camera. Each frame GameStateUpdate first runs an inactivity timer,
 * then copies one or two touches into reusable MyTouch arrays. OnTouchEvent sorts them into begin,
 * hold, drag, end/tap, pinch zoom or two-finger pan, and every mode's OnUpdate is then ticked.
 * Drag, multi-touch, zoom, pan and switch-back events go to the capturing mode first, then to the
 * other modes in list order, stopping at the first that returns true. Touches are ignored until
 * SetEnable(true) is called.
 */
using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

public class InputManager : MonoBehaviour {
    /// <summary>
    /// Seconds a stationary finger must accumulate before OnHold is raised; the test is strictly
    /// greater than.
    /// </summary>
    public const float miniumOnHoldTime = 0.2f;

    public LayerMask selectableMask;
    public LayerMask GUIMask;

    /// <summary>
    /// Assigned by the first Awake only; a second instance logs an error but still builds its own
    /// modes, while Instance keeps pointing at the first.
    /// </summary>
    private static InputManager _instance;
    /// <summary>
    /// Gates touch processing and mode updates in GameStateUpdate, but not the inactivity check,
    /// which runs even while input is disabled.
    /// </summary>
    private bool _enabled;

    public GameObject hudObject;

    public Camera GUICamera;
    public Camera sceneCamera;
    public TelreVo.DRCamera drCamera;

    public InputModeGUI modeGUI;
    public InputModeGame modeGame;
    public InputModeCamera modeCamera;

    /// <summary>
    /// The order of the Add calls in Awake is the dispatch priority: GUI, then game, then camera.
    /// </summary>
    private List<InputModeBase> inputModes = new List<InputModeBase> ();
    public UIKeyboard keyboard = new UIKeyboard ();

    /// <summary>
    /// The mode holding capture, or null. It gets first refusal on drag, multi-touch, zoom, pan and
    /// switch-back events and is the only mode asked on touch end.
    /// </summary>
    private InputModeBase _currMode;

    /// <summary>
    /// Static and shared, so changing it affects every instance; 240 seconds is four minutes
    /// without a touch.
    /// </summary>
    public static float InactivityLimitSec = 240f;
    private float lastTouchTime = 0f;
    /// <summary>
    /// Set once the prompt has been raised so the error state is entered once rather than on every
    /// frame past the limit.
    /// </summary>
    private bool promptActive = false;

    /// <summary>
    /// Suppresses only the prompt; the timer keeps running, so an already expired timer raises the
    /// prompt on the first update after this is cleared.
    /// </summary>
    public bool blockPromptActive = false;

    public static InputManager Instance { get { return _instance; } }

    public void SetEnable(bool b) { _enabled = b; }

    /// <summary>
    /// Capture is a single slot: setting replaces any holder, and releaseCapture clears it no
    /// matter which mode calls it.
    /// </summary>
    public void setCapture(InputModeBase m) { _currMode = m; }
    public void releaseCapture() { _currMode= null; }
    public bool isCapturing(InputModeBase m) { return (_currMode == m); }

    /// <summary>
    /// _instance must be assigned before the modes are built, because the InputModeGUI constructor
    /// reads InputManager.Instance.GUICamera. The InputModeCamera constructor needs Camera.main
    /// with a DRCamera component.
    /// </summary>
    void Awake ()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else
        {
            UniversalLogger.LogError("More than 1 instance of " + name);
        }

        _enabled = false;

        modeGUI = new InputModeGUI();
        inputModes.Add (modeGUI);

        modeGame = new InputModeGame();
        inputModes.Add (modeGame);

        modeCamera = new InputModeCamera();
        inputModes.Add(modeCamera);

        promptActive = false;
        isMultiTouch = false;
    }

    public void SetUIModalLock(bool locked)
    {
        modeCamera.locked = locked;
    }

    void Start() {
        // sceneCamera must be assigned and carry a DRCamera, otherwise the next line throws.
        drCamera = sceneCamera.GetComponent< TelreVo.DRCamera >();
        drCamera.UpdateAudioListener();

        // Starts the inactivity clock from the moment the scene begins.
        lastTouchTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Looks up the localized title, message and button text, then switches the game state to an
    /// error screen carrying them.
    /// </summary>
    private void ShowInactivityPrompt() {
        if (promptActive)
            return;

        var title = GameData.Instance.data.Localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_ERROR_POP_UP_AUTO_DISCONNECTED_TITLE);
        var message = GameData.Instance.data.Localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_ERROR_POP_UP_AUTO_DISCONNECTED);
        var button = GameData.Instance.data.Localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_ERROR_POP_UP_AUTO_DISCONNECTED_BTN);

        GameStateManager.Instance.SetErrorGameState(title, message, button);
        promptActive = true;
    }

    /// <summary>
    /// Lets code outside this class reset the inactivity clock for activity that is not a screen
    /// touch.
    /// </summary>
    public void KeepAlive() {
        lastTouchTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Example: if the last touch was at t=100 s and none follow, at t=340.1 s the gap of 240.1
    /// exceeds 240 and the prompt is raised. deltaT is passed unchanged to each mode's OnUpdate.
    /// </summary>
    public void GameStateUpdate( float deltaT ) {
        if (Input.touchCount > 0) {
            lastTouchTime = Time.realtimeSinceStartup;
        }
        // realtimeSinceStartup is unaffected by Time.timeScale, so pausing the game does not stop
        // the inactivity clock.
        if ((Time.realtimeSinceStartup - lastTouchTime) > InactivityLimitSec && !blockPromptActive) {
            ShowInactivityPrompt();
        }

        if ( !_enabled )
            return;

        // With three or more fingers only the first two touches are used.
        if (Input.touchCount != 0) {
            // currently only support 1 finger + 1 virtual finger for multi finger
            if (Input.touchCount == 1) {
                // Single finger
                touches1[0].set(Input.touches[0]);
                OnTouchEvent(touches1);
            } else {
                // Multi finger
                touches2[0].set(Input.touches[0]);
                touches2[1].set(Input.touches[1]);
                OnTouchEvent(touches2);
            }
        }

        // Modes are updated every enabled frame, with or without touches, and after this frame's
        // touch events, so camera smoothing sees the deltas just added.
        foreach (var mode in inputModes) {
            mode.OnUpdate(deltaT);
        }
    }

    /// <summary>
    /// Switches InputModeGame's tap handling to visit behavior and restarts the inactivity clock.
    /// </summary>
    public void SetVisitMode() {
        modeGame.VisitMode = true;
        lastTouchTime = Time.realtimeSinceStartup;
    }

    public void SetGamePlayMode() {
        modeGame.VisitMode = false;
        lastTouchTime = Time.realtimeSinceStartup;
    }

    /// <summary>
    /// The arrays and their MyTouch objects are reused every frame, which is what lets _holeTime
    /// keep accumulating across frames of the same finger.
    /// </summary>
    private MyTouch[] touches1 = new MyTouch[1];
    private MyTouch[] touches2 = new MyTouch[2];

    /// <summary>
    /// Field initializers run before this body, so the arrays exist here and only their elements
    /// need creating.
    /// </summary>
    public InputManager() {
        touches1[0] = new MyTouch();
        touches2[0] = new MyTouch();
        touches2[1] = new MyTouch();
    }

    /// <summary>
    /// Mutable copy of a Unity Touch; set overwrites only the copied Unity fields and leaves
    /// _holeTime as it was.
    /// </summary>
    public class MyTouch {
        public Vector2 pos;
        public Vector2 deltaPos;
        public float deltaTime;
        public TouchPhase phase;
        public int fingerId;

        public Vector2 _beginPos;
        public float _holeTime;

        public void set(Touch t) {
            this.pos = t.position;
            this.deltaPos = t.deltaPosition;
            this.deltaTime = t.deltaTime;
            this.phase = t.phase;
            this.fingerId = t.fingerId;
        }
    }

    /// <summary>
    /// isMultiTouch is true after any two-finger frame, so the next single-finger frame triggers
    /// the switch-back. isMoved records a drag or multi-touch since the last Began and suppresses
    /// the tap on release.
    /// </summary>
    private bool isMultiTouch = false;
    private bool isMoved = false;

    private void OnTouchEvent(MyTouch[] touches) {
        if (touches.Length == 0) {
            return;
        }

        if (touches.Length == 1) {
            // single finger
            var touch = touches[0];

            // When two fingers drop to one, modes re-anchor at the remaining finger and the hold
            // timer restarts. That frame's phase is still handled below.
            if (isMultiTouch) {
                OnSwitchFromMultiTouch(touch.pos);
                isMultiTouch = false;
                touch._holeTime = 0f;
            }

            switch (touch.phase) {
                case TouchPhase.Began: {
                    // Cleared here so that a press and release with no Moved frame in between
                    // produces a tap.
                    isMoved = false;
                    touch._holeTime = 0f;
                    OnTouchBegin(touch.pos);
                    break;
                }
                case TouchPhase.Stationary: {
                    // Only Began and the switch back from multi-touch reset the hold time, so Moved
                    // frames pause it rather than clear it. Past 0.2 s, OnHold fires on every further
                    // stationary frame.
                    touch._holeTime += touch.deltaTime;
                    if (touch._holeTime > miniumOnHoldTime) {
                        OnHold(touch.pos, touch._holeTime);
                    }
                    break;
                }
                case TouchPhase.Ended: {
                    // Only the capturing mode sees the end. Example: a GUI press whose OnUp_
                    // returns false, with no movement, is then offered to all modes as a tap.
                    bool isCapture = OnTouchEnd(touch.pos);
                    if (!isMoved && !isCapture) {
                        OnTap(touch.pos);
                    }
                    break;
                }
                case TouchPhase.Moved: {
                    isMoved = true;
                    OnDrag(touch.pos, touch.deltaPos);
                    break;
                }
                // A cancelled touch releases no capture and raises no event.
                case TouchPhase.Canceled: {
                    break;
                }
            }
        } else {
            // multi finger
            var touch0 = touches[0];
            var touch1 = touches[1];

            OnMultiTouch(touches);

            // The dot product of the normalized deltas is negative when the fingers move more than
            // 90 degrees apart in direction, which is treated as a pinch. A still finger
            // normalizes to zero, giving 0, which is treated as a pan.
            Vector3 dir0 = (Vector3) touch0.deltaPos.normalized;
            Vector3 dir1 = (Vector3) touch1.deltaPos.normalized;
            float dot = Vector2.Dot(dir0, dir1);

            // not moving in same direction during scroll
            if (dot < 0) {
                // zoom: (pinch)
                float delta = Vector2.Distance(touch0.pos + touch0.deltaPos, touch1.pos + touch1.deltaPos);
                float diff = Vector2.Distance(touch0.pos, touch1.pos);
                OnZoom(diff - delta, touches);
            } else {
                // touch pan: (2 fingers)
                Vector2 direction;
                // Each axis takes the larger of the two deltas. Example: (3,-5) and (4,-2) give
                // (4,-2).
                direction.x = System.Math.Max(touch0.deltaPos.x, touch1.deltaPos.x);
                direction.y = System.Math.Max(touch0.deltaPos.y, touch1.deltaPos.y);
                OnPan(touch0.pos, direction);
            }
            // Set after dispatch so the next single-finger frame sees the change to one finger.
            isMultiTouch = true;
            isMoved = true;
        }
    }

    /// <summary>
    /// Touch begin ignores capture and asks the modes in list order; the mode that claims it
    /// normally takes capture itself.
    /// </summary>
    private void OnTouchBegin(Vector2 pos) {
        // switch to the right mode depend on touch location
        foreach(var mode in inputModes) {
            if (mode.OnTouchBegin(pos))
                return;
        }
    }

    private void OnMultiTouch(MyTouch[] touches) {
        // Capture-first pattern: the capturing mode is asked once, then skipped in the loop so it
        // is not asked twice.
        if (_currMode != null && _currMode.OnMultiTouch(touches))
            return;

        foreach(var mode in inputModes) {
            if (mode == _currMode)
                continue;
            if (mode.OnMultiTouch(touches))
                return;
        }
    }

    private void OnDrag(Vector2 pos, Vector2 delta) {
        if (_currMode != null && _currMode.OnDrag(pos, delta))
            return;

        foreach(var mode in inputModes) {
            if (mode == _currMode)
                continue;
            if (mode.OnDrag(pos, delta))
                return;
        }
    }

    /// <summary>
    /// With no capture the end counts as unclaimed, so the tap decision rests on isMoved alone.
    /// </summary>
    private bool OnTouchEnd(Vector2 pos) {
        if(_currMode == null)
            return false;

        return _currMode.OnTouchEnd(pos);
    }

    /// <summary>
    /// Taps and holds ignore capture and go strictly by list order.
    /// </summary>
    private void OnTap(Vector2 pos) {
        foreach(var mode in inputModes) {
            if (mode.OnTap(pos))
                return;
        }
    }

    private void OnDoubleTap(Vector2 pos) {
        foreach(var mode in inputModes) {
            if (mode.OnDoubleTap(pos))
                return;
        }
    }

    private void OnHold(Vector2 pos, float dur) {
        foreach(var mode in inputModes) {
            if (mode.OnHold(pos, dur))
                return;
        }
    }

    private void OnZoom(float delta, MyTouch[] touches) {
        if (_currMode != null && _currMode.OnZoom(delta, touches))
            return;

        foreach(var mode in inputModes) {
            if (mode == _currMode)
                continue;
            if (mode.OnZoom(delta, touches))
                return;
        }
    }

    private void OnWheel(Vector2 pos, float delta) {
        if (_currMode != null && _currMode.OnWheel(pos, delta))
            return;

        foreach(var mode in inputModes) {
            if (mode == _currMode)
                continue;
            if (mode.OnWheel(pos, delta))
                return;
        }
    }

    private void OnPan(Vector2 pos, Vector2 delta) {
        if (_currMode != null && _currMode.OnPan(pos, delta))
            return;

        foreach(var mode in inputModes) {
            if (mode == _currMode)
                continue;

            if (mode.OnPan(pos, delta))
                return;
        }
    }

    private void OnFingerChanged(Vector2 pos) {
        foreach (var mode in inputModes) {
            if (mode == _currMode)
                continue;

            mode.OnFingerChanged(pos);
        }
    }

    private void OnSwitchFromMultiTouch(Vector2 pos) {
        if (_currMode != null && _currMode.OnSwitchFromMultiTouch(pos))
            return;

        foreach (var mode in inputModes) {
            if (mode == _currMode)
                continue;

            if (mode.OnSwitchFromMultiTouch(pos))
                return;
        }
    }

    /// <summary>
    /// Returns a default Ray, with zero origin and direction, when no scene camera is set.
    /// </summary>
    public Ray GetScreenToWorldRay(Vector2 screenPos) {
        if (sceneCamera == null) {
            return new Ray();
        }
        return sceneCamera.ScreenPointToRay(screenPos);
    }
}
