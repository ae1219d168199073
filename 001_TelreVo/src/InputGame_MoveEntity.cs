/*
 * Lets the player select one building, drag it across the ground grid with the touch offset kept,
 * and drop it. A valid drop records the move and queues a move command; otherwise the last
 * committed position is restored. The selection is lifted out of the collision map while it is
 * being moved. lastMoveValid tells whether it must be lifted again, since only a valid commit sets
 * it back. Subclasses hook in through BuildingCast, IsSamePosition, OnMoveComplete and OnRestore.
 */
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using UnityEngine;
using TelreVo.Math;
using TelreVo;

public class InputGame_MoveEntity : InputModeGameBase
{
    BuildingEntity  _selectedEntity = null;


    /// <summary>
    /// True from a touch that starts on the selected, movable building until that touch ends.
    /// </summary>
    protected bool isDragMode = false;
    /// <summary>
    /// Screen-space distance from the touch to the building's screen point, subtracted while
    /// dragging so the building does not jump under the finger.
    /// </summary>
    Vector2     dragOffset;
    /// <summary>
    /// Last committed position; OnRestore returns the building here.
    /// </summary>
    protected Vector3 restorePosition;

    /// <summary>
    /// Whether the current position is free. Also, after a commit, whether the building is set in
    /// the collision map.
    /// </summary>
    protected bool lastMoveValid;
    /// <summary>
    /// Last grid cell tried, so the move test and sound run once per cell change rather than every
    /// drag event.
    /// </summary>
    int oldMoveGridX;
    int oldMoveGridZ;
    /// <summary>
    /// Only this building can start a drag; another one must be tapped to switch first.
    /// </summary>
    BuildingEntity lastSelected = null;

    public InputGame_MoveEntity(Entity target)
    {
        lastSelected = selectedEntity   = (BuildingEntity)target;

        locked = false;
        restorePosition = selectedEntity.WorldPosition;

        // The building is removed from the collision map so it cannot collide with its own old
        // cell.
        World.Instance.mCollisionMap.Clear(selectedEntity);
        World.Instance.RefreshBarrierConnection(selectedEntity);
        setCapture();
    }

    public override string name()
    {
        return "Game_MoveEntity";
    }

    public BuildingEntity selectedEntity
    {
        get { return _selectedEntity; }
        // Every assignment also notifies the UI, including null when deselecting.
        private set   { _selectedEntity = value; UIMain.Instance.OnSelectBuilding(value); }
    }

    public bool isAllowArrowMove
    {
        get
        {
            return !isDragMode && !locked;
        }
    }

    protected virtual BuildingEntity BuildingCast(Vector2 pos)
    {
        InputManager im = InputManager.Instance;

        BuildingEntity target = im.modeGame.EntityRaycast(pos) as BuildingEntity; 

        return target;
    }
    
    public override bool OnTouchBegin(Vector2 pos)
    {
        if (locked)
            return false;

        // A touch during an active drag is accepted without raycasting again.
        if (isDragMode)
        {
            return true;
        }

        BuildingEntity target = BuildingCast(pos);
        
        if (target != null 
            && target == lastSelected 
            && target.CanMove())
        {
            Vector3 objPos = InputManager.Instance.sceneCamera.WorldToScreenPoint(target.transform.position);

            dragOffset.x    = pos.x - objPos.x;
            dragOffset.y    = pos.y - objPos.y;        

            isDragMode      = true;

            setCapture();

            selectedEntity = target;

            // Lifted out of the collision map only if the last move left it set there.
            if(lastMoveValid)
            {
                World.Instance.mCollisionMap.Clear(selectedEntity);
                World.Instance.RefreshBarrierConnection(selectedEntity);
            }
                
            selectedEntity.SetMaxPriority();

            return true;
        }

        isDragMode = false;

        return false;
    }

    public virtual void ClearSelectedCollision()
    {
        selectedEntity.SetMaxPriority();

        if (lastMoveValid)
        {
            World.Instance.mCollisionMap.Clear(selectedEntity);
            World.Instance.RefreshBarrierConnection(selectedEntity);
        }
    }

    public override bool OnTouchEnd(Vector2 pos)
    {
        if (isDragMode)
        {
            DropTarget();
        }
        else
        {
            // A touch that ends without dragging deselects the building, committing or restoring
            // it.
            SwitchTarget(null);
        }
            
        isDragMode = false;

        return true;
    }


    public override bool OnDrag(Vector2 currentPosition, Vector2 delta)
    {
        if (selectedEntity == null)
            return false;

        if (!isDragMode)
            return false;

        // Subtracting dragOffset casts from the building's screen point rather than the finger,
        // and the ground plane hit is the new position.
        Ray ray = InputManager.Instance.GetScreenToWorldRay(currentPosition - dragOffset);

        float enter = 0.0f;
        if (World.Instance.mCollisionMap.GroundPlane.Raycast(ray, out enter))
        {
            Vector3 hitPoint = ray.GetPoint(enter);
            OnDragToPosition(hitPoint);
        }

        return true;
    }

    public virtual void OnDragToPosition(Vector3 groundHitWorld) {

        if (selectedEntity == null)
            return;

        Isometric.SnapToGrid(ref groundHitWorld);

        int moveGridX = Isometric.WorldToGridX(groundHitWorld.x);
        int moveGridZ = Isometric.WorldToGridZ(groundHitWorld.z);

        if (oldMoveGridX != moveGridX || oldMoveGridZ != moveGridZ)
        {
            MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_MoveItem, groundHitWorld);

            var moveTo = Isometric.GridToWorld(moveGridX, moveGridZ);

            // The building's own OnTryMove decides validity; its result is kept for the drop.
            lastMoveValid = selectedEntity.OnTryMove(moveTo);

            oldMoveGridX = Isometric.WorldToGridX(groundHitWorld.x);
            oldMoveGridZ = Isometric.WorldToGridZ(groundHitWorld.z);
        }

    }

    public override bool OnTap(Vector2 pos)
    {
        if (locked)
            return false;

        BuildingEntity target = BuildingCast(pos);

        if (target != null)
        {
            if (target.IsRegenerating())
                return false;

            // A building that collects on tap consumes the tap without a selection change; a
            // regenerating one ignores it.
            if (target.TryCollect())
            {
                return true;
            }
        }

        SwitchTarget(target);

        return true;
    }

    /// <summary>
    /// Commits a valid position with place sound, effect and boundary display. An invalid drop at
    /// the starting spot only restores priority; any other invalid drop leaves the building in
    /// place to be restored on deselection.
    /// </summary>
    public virtual void DropTarget()
    {
        if (lastMoveValid)
        {
            MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(selectedEntity.assetId, SFXResource.eEvent.Place), selectedEntity.WorldCentre);

            OnMoveComplete();

            var vfxPlace = GameData.Instance.vfxResource.GetStateVfx(selectedEntity.assetId, 
                Mathf.Clamp(selectedEntity.Level,1,selectedEntity.Level), VFXResource.eAnimationVfx.Place);

            if (vfxPlace != null)
                selectedEntity.Representation.SpawnVfx(vfxPlace, false);

            World.Instance.mBuildingBoundary.UpdateBoundaryDisplay();
            World.Instance.mBuildingBoundary.Enable(true, true);
        }
        else if (selectedEntity != null && IsSamePosition())
            selectedEntity.RefreshPriority();

    }


    protected virtual bool IsSamePosition()
    {
        return restorePosition == selectedEntity.WorldPosition;
    }

    /// <summary>
    /// Puts the building back at restorePosition and sets it back into the collision map.
    /// </summary>
    protected virtual void OnRestore()
    {
        selectedEntity.WorldPosition = restorePosition;
        selectedEntity.RefreshPriority();

        World.Instance.mCollisionMap.Set(
            selectedEntity, WorldCollisionMap.Mask.structure, true);

        World.Instance.RefreshBarrierConnection(selectedEntity);
    }


    /// <summary>
    /// Commits or restores the current building, deselects it, then selects e and lifts it out of
    /// the collision map. Reselecting the current building returns true without change; null
    /// releases capture and returns false.
    /// </summary>
    public virtual bool SwitchTarget(Entity e)
    {
        if (selectedEntity != null)
        {
            if ((bool)e)
            {
                MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(e.assetId, SFXResource.eEvent.Pick), e.WorldCentre);

                var vfxPickup = GameData.Instance.vfxResource.GetStateVfx(e.assetId, 
                    e.Level, VFXResource.eAnimationVfx.Pickup);

                if(vfxPickup != null)
                    e.Representation.SpawnVfx(vfxPickup, false);
            }

            BuildingEntity entity = e as BuildingEntity;

            if (selectedEntity == entity)
                return true;


            // Only a valid drag is committed; anything else restores the committed position.
            if (isDragMode && lastMoveValid)
                OnMoveComplete();
            else
                OnRestore();

            selectedEntity.OnDeselected();            
        }

        lastSelected = selectedEntity = (BuildingEntity)e;
        if (e == null)
        {
            releaseCapture();
            return false;
        }

        restorePosition = e.transform.position;
        isDragMode = false;

        World.Instance.mCollisionMap.Clear(selectedEntity);
        World.Instance.RefreshBarrierConnection(selectedEntity);

        e.OnSelected(false);

        return true;
    }



    /// <summary>
    /// Sets the building back in the collision map. When its position changed, it queues a move
    /// command with the new cell, updates the stored grid cell and recomputes influence.
    /// </summary>
    protected virtual void OnMoveComplete()
    {
        World w = World.Instance;

        if (lastMoveValid)
        {
            w.mCollisionMap.Set(
                selectedEntity, WorldCollisionMap.Mask.structure, true);

            if (restorePosition != selectedEntity.WorldPosition)
            {
                var cmd = new BuildingMoveCommandDto(
                    selectedEntity.Uid,
                    selectedEntity.GridX, selectedEntity.GridZ);

                World.Instance.QueueCommand(cmd, World.Instance.Clock.Ticks);

                selectedEntity.Dto.GridX = Isometric.WorldToGridX(selectedEntity.WorldPosition.x);
                selectedEntity.Dto.GridZ = Isometric.WorldToGridZ(selectedEntity.WorldPosition.z);

                ResolveInfluence();
            }


            selectedEntity.RefreshPriority();
            World.Instance.RefreshBarrierConnection(selectedEntity);

            restorePosition = selectedEntity.transform.position;
        }
    }

    /// <summary>
    /// Cancel always returns the building to its committed position, even mid-drag.
    /// </summary>
    public override void OnCancel()
    {
        if (selectedEntity != null)
        {
            OnRestore();
            selectedEntity.OnDeselected();
            selectedEntity = null;
        }

        releaseCapture();
    }

    /// <summary>
    /// The influence map is rebuilt only when the moved building's type and level provide an
    /// influencer spell, but influence is updated after every move.
    /// </summary>
    private void ResolveInfluence()
    {
        World w = World.Instance;

        GameDataCommon gameData = GameData.Instance.data;

        eSpellId spellId;
        int influenceRadius;
        if (DecorationHelper.GetInfluencerSpell(this.selectedEntity.assetId.ToString(), this.selectedEntity.Level, gameData, out spellId, out influenceRadius ))
        {
            World.Instance.InfluenceMap = 
                DecorationHelper.CreateInfluenceMap(w.Dto, gameData);
        }

        DecorationHelper.UpdateInfluence(w.InfluenceMap, w.Dto, gameData);
    }
}
