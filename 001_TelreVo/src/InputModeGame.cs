/*
 * Handles game-world taps and holds, in-game buttons, and a nested capture slot for sub-modes
 * derived from InputModeGameBase. In normal play a tap raycasts the selectable mask, plays a pick
 * sound and effect, and then either collects from the entity or selects it and starts
 * InputGame_MoveEntity. In visit mode a tap selects the building in the visit UI. While currMode
 * is set, taps, holds, touch begin and end, drags, double taps and zoom are forwarded to it. A
 * button press stored in optionActive comes before the sub-mode on touch end.
 */
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

// common logic for working with InputModeBase
public class InputModeGameBase : InputModeBase {
    /// <summary>
    /// Routes capture through modeGame, so modeGame.currMode and InputManager's capture slot both
    /// point at the sub-mode.
    /// </summary>
    public override void setCapture() {
        var imm = InputManager.Instance;
        imm.modeGame.setCapture(this);
    }
    public override void releaseCapture() {
        var imm = InputManager.Instance;
        imm.modeGame.releaseCapture();
    }
}

public class InputModeGame : InputModeBase {
    /// <summary>
    /// NULL disables filtering; any other value makes gameplay taps ignore entities of other asset
    /// ids.
    /// </summary>
    public eEntityAssetId filter = eEntityAssetId.NULL;

    public InputModeGame() {
        VisitMode = false;
        filter = TelreVo.Ninja.Game.Shared.eEntityAssetId.NULL;
    }

    public override string name() { return "Game"; }

    public bool VisitMode { get; set ; }
    public InputModeBase currMode { get; private set; }

    public void setCapture(InputModeGameBase m) {
        currMode = m;

        var imm = InputManager.Instance;
        imm.setCapture(m);
    }

    /// <summary>
    /// Clears the sub-mode and then the global capture slot.
    /// </summary>
    public override void releaseCapture() {
        currMode = null;
        base.releaseCapture();
    }

    /// <summary>
    /// A hit whose collider has no Entity component returns null. Melee and ranged hero characters
    /// are replaced by their throne, found by asset id.
    /// </summary>
    public Entity EntityRaycast(Vector2 screenPos) {
        var imm = InputManager.Instance;
        Ray ray = imm.GetScreenToWorldRay(screenPos);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, float.PositiveInfinity, imm.selectableMask.value)) {
            GameObject obj = hit.collider.gameObject;
            Entity entity = obj.GetComponent<Entity>();
            if(entity != null) {

                if(entity.type == eEntityTypeId.CTY_CHARHERO_MELEE || entity.type == eEntityTypeId.CTY_CHARHERO_RANGE)
                {
                    entity = World.Instance.GetHeroThrone(entity.assetId);
                }
            }
            return entity;
        }
        return null;
    }

    public override bool OnTap(Vector2 pos) {
        if (currMode != null) {
            return currMode.OnTap(pos);
        }

        if (!VisitMode) {
            return GameplayTap(pos);
        } else {
            return VisitTap(pos);
        }
    }

    private bool GameplayTap(Vector2 pos) {
        var imm = InputManager.Instance;

        Entity entity = imm.modeGame.EntityRaycast(pos);
        if (entity == null) {
            return false;
        }

        // Filtered-out entities are declined before any sound or effect plays.
        if(filter!=eEntityAssetId.NULL && entity.assetId != filter) {
            return false;
        }

        MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(entity.assetId, SFXResource.eEvent.Pick), entity.WorldCentre);

        {
            var building = entity as BuildingEntity;
            // A regenerating building still plays the pick sound, then declines the tap; the
            // camera mode after this one does not override OnTap, so nothing else claims it.
            if (building != null && building.IsRegenerating()) {
                return false;
            }
        }

        {
            // The clamp only raises levels below 1. Example: level 0 becomes 1 and level 3 stays
            // 3.
            GameObject go2 = GameData.Instance.vfxResource.GetStateVfx(entity.assetId, Mathf.Clamp(entity.Level, 1, entity.Level), VFXResource.eAnimationVfx.Pickup);
            if (go2 != null) {
                entity.Representation.SpawnVfx(go2, false);
            }
        }

        // Collects when storage is not full, or when it is full but its status display is active.
        // Otherwise the entity falls through to selection and a move.
        if (entity.IsCanCollect()) {
            if (!entity.IsCollectTypeFull()) {
                entity.Collect();
                return true;
            }
            else if (UIStatic.Instance.IsStatusActive(entity as BuildingEntity))
            {
                entity.Collect();
                return true;
            }
        }

        entity.OnSelected(false);
        // The selected entity gets a new InputGame_MoveEntity, initialized here.
        InputGame_MoveEntity input = new InputGame_MoveEntity(entity);
        input.init();
        return true;
    }

    /// <summary>
    /// Takes a Vector3, so the Vector2 tap position arrives with z=0.
    /// </summary>
    private bool VisitTap(Vector3 pos) {
        var imm = InputManager.Instance;

        Entity entity = imm.modeGame.EntityRaycast(pos);
        // A miss or a stealthed entity clears the visit selection and declines the tap.
        if (entity == null || entity.StealthMode) {
            if (UIVisitMain.Instance != null) {
                UIVisitMain.Instance.SelectBuilding(null);
            }
            return false;
        }

        if (UIVisitMain.Instance == null) {
            return true;
        }

        BuildingEntity building = entity as BuildingEntity;

        // Re-tapping the selected building is claimed silently. A non-building entity yields null
        // here, which also matches when nothing is selected.
        if(building == UIVisitMain.Instance.CurrentBuilding)
            return true;

        MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(entity.assetId, SFXResource.eEvent.Pick), entity.WorldCentre);

        {
            GameObject go2 = GameData.Instance.vfxResource.GetStateVfx(entity.assetId, Mathf.Clamp(entity.Level, 1, entity.Level), VFXResource.eAnimationVfx.Pickup);
            if (go2 != null) {
                entity.Representation.SpawnVfx(go2, false);
            }
        }

        UIVisitMain.Instance.SelectBuilding(building);
        entity.OnVisitQuery();

        return true;
    }

    /// <summary>
    /// Holds repeat on every stationary frame past the threshold. With no sub-mode a hold acts as a
    /// tap, and if claimed, a touch begin follows. If a sub-mode is set by then, it receives the
    /// begin with drag mode on.
    /// </summary>
    public override bool OnHold(Vector2 pos, float dur) {
        if (currMode != null) {
            return currMode.OnHold(pos, dur);
        }

        // pass on to other mode if available
        if(OnTap(pos)) {
            OnTouchBegin(pos);
            return true;
        }

        return false;
    }

    public override bool OnTouchBegin(Vector2 pos) {
        // touching different button has different meaning, need to be clear
        UIInGameButton button = UIStatic.Instance.EntityRaycast(pos);

        if (button != null) {
            button.OnTouchBegin();
            optionActive = button;
            setCapture();
            dragMode = false;
            return true;
        } else if (currMode != null) {
            dragMode = true;
            return currMode.OnTouchBegin(pos);
        }

        return false;
    }

    public override bool OnTouchEnd(Vector2 pos) {
        // The button is told whether the finger was still over it on release. Returning true stops
        // InputManager from also raising a tap.
        if (optionActive != null) {
            UIInGameButton button = UIStatic.Instance.EntityRaycast(pos);
            optionActive.OnTouchEnd(button == optionActive);
            optionActive = null;
            dragMode = false;

            return true;
        }

        if (currMode != null) {
            dragMode = false;
            return currMode.OnTouchEnd(pos);
        }

        return false;
    }

    public override bool OnDrag(Vector2 pos, Vector2 delta) {
        // Drags are swallowed while not in drag mode during a button press or an active sub-mode,
        // so the camera stays still during a button press.
        if (!dragMode && (optionActive != null || currMode != null)) {
            return true;
        }

        if (currMode == null) {
            return false;
        }

        return currMode.OnDrag(pos, delta);
    }

    public override bool OnDoubleTap(Vector2 pos) {
        if (currMode == null) {
            return false;
        }

        return currMode.OnDoubleTap(pos);
    }

    /// <summary>
    /// locked is only checked when a sub-mode exists; without one, zoom is declined either way.
    /// </summary>
    public override bool OnZoom(float delta, InputManager.MyTouch[] touches) {
        if (currMode == null) {
            return false;
        }

        if (locked)
            return false;

        return currMode.OnZoom(delta, touches);
    }

    private UIInGameButton optionActive = null;

    /// <summary>
    /// True only after a touch begin has been forwarded to a sub-mode; cleared on every touch end
    /// this mode handles.
    /// </summary>
    private bool dragMode = false;
}
