/*
 * Lets the player pick up a straight run of barriers around the tapped one and move and rotate it
 * as a single unit, built on the single-building move mode. The constructor measures how far the
 * run reaches in each of the four grid directions. SelectBarriers then fills mSelectedBarriers
 * with the row cells first and the column cells after, skipping the tapped cell.
 * UpdateBarrierPositions depends on that same order to place each member. Drags and rotations move
 * the members around the tapped anchor and test them for collisions. A valid drop sets them back
 * into the collision map and queues one row-move command carrying the extents and the
 * quarter-turns since the last command.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Math;

/// <summary>
/// 장애물 줄 이동 모드. 선택된 장애물과 인접한 장애물들이 함께 선택되어 함께 이동하고 회전한다.
/// 좌우위아래 한칸씩 넓히기가 가능하다.
/// </summary>
public class InputGame_MoveBarrier : InputGame_MoveEntity
{
    List<Barrier> mSelectedBarriers;

    /// <summary>
    /// Offsets are cells relative to the anchor: Start values are zero or negative (left/down) and
    /// End values zero or positive, so a row reaching two cells left and one right is Start -2, End
    /// 1.
    /// </summary>
    int mXOffsetStart   = 0;
    int mXOffsetEnd     = 0;
    int mRotation       = 0;
    int mZOffsetStart   = 0;
    int mZOffsetEnd     = 0;
    bool mIsIncrementalMode = false;
    
    /// <summary>
    /// Full extent found by the grid search; incremental growth never passes these.
    /// </summary>
    int mMaxXOffsetStart = 0;
    int mMaxXOffsetEnd   = 0;
    int mMaxZOffsetStart = 0;
    int mMaxZOffsetEnd   = 0;

    /// <summary>
    /// Extents as magnitudes (Start stored negated) for the barrier layout that the next command
    /// will describe, already rotated to match the last command sent.
    /// </summary>
    int mServerXOffsetStart = 0;
    int mServerXOffsetEnd   = 0;
    int mServerZOffsetStart = 0;
    int mServerZOffsetEnd   = 0;
    /// <summary>
    /// Rotation, 0 to 3 quarter turns, at the last committed drop; OnRestore returns to it.
    /// </summary>
    int mRestoreRotation    = 0;
    /// <summary>
    /// Rotation already reported to the server, so the next command sends only the difference.
    /// </summary>
    int mLastRotation       = 0;

    public bool isIncrementalMode { get { return mIsIncrementalMode; } }

    public InputGame_MoveBarrier(Entity target,bool inc_mode):base(target)
    {
        mSelectedBarriers = new List<Barrier>();

        var x = selectedEntity.GridX;
        var z = selectedEntity.GridZ;

        // Each search result is used as a count of cells in that direction; the -1 steps are
        // negated into Start offsets below.
        var mx = World.Instance.SearchEntityAlongGrid(eEntityTypeId.BTY_DEF_BASE, x, z, -1,  0);
        var px = World.Instance.SearchEntityAlongGrid(eEntityTypeId.BTY_DEF_BASE, x, z,  1,  0);
        var my = World.Instance.SearchEntityAlongGrid(eEntityTypeId.BTY_DEF_BASE, x, z,  0, -1);
        var py = World.Instance.SearchEntityAlongGrid(eEntityTypeId.BTY_DEF_BASE, x, z,  0,  1);

        mSelectedBarriers.Clear();

        mMaxXOffsetStart = mXOffsetStart = -mx;
        mMaxXOffsetEnd   = mXOffsetEnd   =  px;
        mMaxZOffsetStart = mZOffsetStart = -my;
        mMaxZOffsetEnd   = mZOffsetEnd   =  py;
        mIsIncrementalMode = inc_mode;

        // Incremental mode starts from the anchor alone and grows one cell per side per call, so
        // the first OnIncreaseSelection selects the neighbours at distance 1.
        if (inc_mode)
        {
            mXOffsetStart   = 0;
            mXOffsetEnd     = 0;
            mZOffsetStart   = 0;
            mZOffsetEnd     = 0;

            OnIncreaseSelection();
        }
        else
        {
            SelectBarriers();
        }
        
    }

    public override string name()
    {
        return "InputGame_MoveBarrier";
    }

    /// <summary>
    /// Widens every side by one cell, clamped to the searched maximum. Once all four sides reach
    /// it, incremental mode turns off and later calls do nothing. Example: maximum X range -2..1
    /// grows -1..1 then -2..1.
    /// </summary>
    public void OnIncreaseSelection()
    {
        if (mIsIncrementalMode)
        {
            mXOffsetStart--;
            mXOffsetEnd++;
            mZOffsetStart--;
            mZOffsetEnd++;

            mXOffsetStart = Mathf.Max(mXOffsetStart, mMaxXOffsetStart);
            mXOffsetEnd   = Mathf.Min(mXOffsetEnd, mMaxXOffsetEnd);
            mZOffsetStart = Mathf.Max(mZOffsetStart, mMaxZOffsetStart);
            mZOffsetEnd   = Mathf.Min(mZOffsetEnd, mMaxZOffsetEnd);

            if(   mXOffsetStart == mMaxXOffsetStart
            && mXOffsetEnd   == mMaxXOffsetEnd
            && mZOffsetStart == mMaxZOffsetStart
            && mZOffsetEnd   == mMaxZOffsetEnd)
            {
                mIsIncrementalMode = false;
            }

            // Members that are already selected get their structure mask unset before the list is
            // rebuilt from the wider offsets.
            foreach (Barrier b in mSelectedBarriers)
            {
                World.Instance.mCollisionMap.Set(b, WorldCollisionMap.Mask.structure, false);
            }

            mSelectedBarriers.Clear();
            SelectBarriers();
        }
    }

    /// <summary>
    /// Rebuilds the member list from the current offsets: the row through the anchor in X order,
    /// then the column in Z order, anchor excluded. It resets the server extents and mLastRotation,
    /// because the new layout is unrotated. Members are removed from the collision map so they
    /// cannot block themselves while moving.
    /// </summary>
    private void SelectBarriers()
    {
        var gridX = selectedEntity.GridX;
        var gridZ = selectedEntity.GridZ;

        mSelectedBarriers.Clear();

        mServerXOffsetStart =   - mXOffsetStart;
        mServerXOffsetEnd   =     mXOffsetEnd;
        mServerZOffsetStart =   - mZOffsetStart;
        mServerZOffsetEnd   =     mZOffsetEnd;
        mLastRotation   = 0;

        for (var x = mXOffsetStart + gridX; x <= gridX + mXOffsetEnd; ++x)
        {
            if (x == gridX)
                continue;

            var b = World.Instance.mCollisionMap.GetBuilding(x,gridZ) as Barrier;
            mSelectedBarriers.Add(b);
        }

        for (var z = mZOffsetStart + gridZ; z <= gridZ + mZOffsetEnd; ++z)
        {
            if (z == gridZ)
                continue;

            var b = World.Instance.mCollisionMap.GetBuilding(gridX,z) as Barrier;
            mSelectedBarriers.Add(b);
        }


        foreach (Barrier b in mSelectedBarriers)
        { 
            b.ForceUpdateSelectionStatus(true);
            World.Instance.mCollisionMap.Clear(b);
        }

        // Connections are refreshed only after every member has been cleared, so each refresh sees
        // the whole row already lifted.
        foreach (Barrier b in mSelectedBarriers)
        {
            World.Instance.RefreshBarrierConnection(b);
        }


        var arrows = selectedEntity.attachedMoveArrows;

        if (arrows != null)
        {            
            arrows.enableDynamicBase = true;
            arrows.UpdateBarrierBases(mXOffsetStart,mXOffsetEnd,mZOffsetStart,mZOffsetEnd);
        }
    }

    /// <summary>
    /// A hit on any member is treated as a hit on the anchor, so touching anywhere on the row drags
    /// the whole row.
    /// </summary>
    protected override BuildingEntity BuildingCast(Vector2 pos)
    {
        var im = InputManager.Instance;

        var target = im.modeGame.EntityRaycast(pos) as BuildingEntity;

        if(target != null && mSelectedBarriers.IndexOf(target as Barrier) != -1)
        {
            return selectedEntity;
        }

        return target;
    }


    /// <summary>
    /// When the last move was valid the members are still set in the collision map, so they are
    /// lifted out of it before the anchor is handled by the base.
    /// </summary>
    public override void ClearSelectedCollision()
    {
        foreach (Barrier b in mSelectedBarriers)
            b.SetMaxPriority();

        if (lastMoveValid)
        {
            foreach (Barrier b in mSelectedBarriers)
            {
                World.Instance.mCollisionMap.Clear(b);
                World.Instance.RefreshBarrierConnection(b);
            }
        }

        base.ClearSelectedCollision();
    }


    public override void DropTarget()
    {
        base.DropTarget();

        // An invalid drop back on the starting spot, rotation included, also restores the members'
        // normal priority, not just the anchor's.
        if(!lastMoveValid && selectedEntity != null && IsSamePosition())
        {
            foreach (Barrier b in mSelectedBarriers)
                b.RefreshPriority();
        }
    }

    /// <summary>
    /// Rotation counts as movement: a row turned in place is not at the same position.
    /// </summary>
    protected override bool IsSamePosition()
    {
        return restorePosition == selectedEntity.WorldPosition && mRestoreRotation == mRotation;
    }

    public override bool OnTouchBegin(Vector2 pos)
    {
        bool before = isDragMode;

        bool r = base.OnTouchBegin(pos);

        // Runs only on the touch that starts a drag. Members lift out of the collision map just as
        // the base lifts the anchor.
        if(before == false && isDragMode == true)
        {
            if (lastMoveValid)
            {
                foreach (Barrier b in mSelectedBarriers)
                {
                    World.Instance.mCollisionMap.Clear(b);
                    World.Instance.RefreshBarrierConnection(b);
                }
            }

            foreach (Barrier b in mSelectedBarriers)
                b.SetMaxPriority();
        }


        return r;
    }
    
    /// <summary>
    /// Turns the row a quarter turn around the anchor, repositions and validates the members, then
    /// drops at once. The drop commits the turn when no cell collides.
    /// </summary>
    public void OnRotate()
    {
        mIsIncrementalMode = false;
        ClearSelectedCollision();
        mRotation = (mRotation + 1) % 4;

        UpdateBarrierPositions();        
        ValidateBarrierPositions();
        
        if (selectedEntity != null)
        {
            var arrows = selectedEntity.attachedMoveArrows;
            if (arrows != null)
            {                
                arrows.enableDynamicBase = true;

                int xms = - mXOffsetStart;
                int xps =   mXOffsetEnd;
                int zms = - mZOffsetStart;
                int zps =   mZOffsetEnd;

                // Each quarter turn cycles the four extents: -X takes -Z, -Z takes +X, +X takes
                // +Z, +Z takes -X. Example: (xms 2, xps 1, zms 0, zps 3) after one turn is (xms 0,
                // xps 3, zms 1, zps 2).
                for(int r = 0; r < mRotation; r++)
                {
                    var temp = xms;
                    xms = zms;
                    zms = xps;
                    xps = zps;
                    zps = temp;
                }

                arrows.UpdateBarrierBases(-xms,xps,-zms,zps);
            }
        }

        DropTarget();
    }
    

    /// <summary>
    /// Places each member at its offset rotated by mRotation around the anchor's current cell. It
    /// walks offsets in the same row-then-column order SelectBarriers used, so index lines up with
    /// the list.
    /// </summary>
    private void UpdateBarrierPositions()
    {      
        var gridX = selectedEntity.GridX;
        var gridZ = selectedEntity.GridZ;

        int index = 0;
        
        for (var x = mXOffsetStart; x <= mXOffsetEnd; ++x)
        {
            int rotated_x = x;
            int rotated_z = 0;

            DrUtils.RotateGridXZ(x, 0, mRotation, out rotated_x, out rotated_z);

            int realX = rotated_x + gridX;
            int realZ = rotated_z + gridZ;

            // The anchor's own offset is skipped after rotating, so index advances only for real
            // members.
            if (x == 0)
                continue;

            var b = mSelectedBarriers[index];
            b.WorldPosition = Isometric.GridToWorld(realX,realZ);
            index++;
        }
        
        for (var z = mZOffsetStart; z <= mZOffsetEnd; ++z)
        {
            int rotated_x = 0;
            int rotated_z = z;

            DrUtils.RotateGridXZ(0, z, mRotation, out rotated_x, out rotated_z);

            int realX = rotated_x + gridX;
            int realZ = rotated_z + gridZ;

            if (z == 0)
                continue;

            var b = mSelectedBarriers[index];
            b.WorldPosition = Isometric.GridToWorld(realX,realZ);
            index++;
        }        
    }

    /// <summary>
    /// The move is valid only if neither the anchor nor any member collides; every piece then shows
    /// the same can-move state.
    /// </summary>
    private void ValidateBarrierPositions()
    {
        bool va = !World.Instance.mCollisionMap.IsCollided(selectedEntity);

        if (va)
        {
            foreach (Barrier e in mSelectedBarriers)
                if (World.Instance.mCollisionMap.IsCollided(e))
                {
                    va = false;
                    break;
                }
        }

        this.lastMoveValid = va;

        selectedEntity.PlayCanMoveAnimation(lastMoveValid,true);

        foreach (var t in mSelectedBarriers)
            t.PlayCanMoveAnimation(lastMoveValid, false);
    }

    public override void OnDragToPosition(Vector3 groundHitWorld) {
        
        mIsIncrementalMode = false;

        int srcGridX = selectedEntity.GridX;
        int srcGridZ = selectedEntity.GridZ;

        base.OnDragToPosition(groundHitWorld);

        // The base moves the anchor only when the pointer enters a new cell, so the members are
        // repositioned only when the anchor's grid cell changed.
        int diffGridX = selectedEntity.GridX - srcGridX;
        int diffGridZ = selectedEntity.GridZ - srcGridZ; 

        if(diffGridX != 0 || diffGridZ != 0)
        {
            UpdateBarrierPositions();
            ValidateBarrierPositions();
        }
    }

    public override bool SwitchTarget(Entity e)
    {
        if (selectedEntity == null)
            return false;

        var entity = e as BuildingEntity;

        if (entity == selectedEntity)
            return true;


        // Tapping a member of the current row keeps this mode and the row selection.
        if(e != null && e.assetId == eEntityAssetId.BBS_BARRIERS)        
        {
            var b = e as Barrier;
            if(b != null)
            {
                if(mSelectedBarriers.IndexOf(b) != -1)
                {
                    return true;
                }
            }
        }
        

        foreach (Barrier b in mSelectedBarriers)
        {
            b.ForceUpdateSelectionStatus(false);
        }

        var ma = selectedEntity.attachedMoveArrows;
        if (ma != null)
        {
            ma.ClearBarrierBases();
            ma.enableDynamicBase = false;
        }

        // Passing null makes the base commit or restore the row and release capture; with an
        // anchor present it returns false here.
        var result = base.SwitchTarget(null);
        mSelectedBarriers.Clear();

        // Any other tapped entity hands control to a new single-building move mode on that entity.
        if (e != null)
        {
            e.OnSelected(false);
            var m = new InputGame_MoveEntity(e);
            m.init();
        }


        return result;
    }

    /// <summary>
    /// On a valid drop every member and the anchor are set in the collision map. A real change in
    /// position or rotation queues one command.
    /// </summary>
    protected override void OnMoveComplete()
    {        
        World w = World.Instance;

        if (lastMoveValid)
        {


            foreach (Barrier b in mSelectedBarriers)
            {
                w.mCollisionMap.Set(b, WorldCollisionMap.Mask.structure, true);
            }

            w.mCollisionMap.Set(selectedEntity, WorldCollisionMap.Mask.structure, true);
            

            if (restorePosition != selectedEntity.WorldPosition || mRestoreRotation != mRotation)
            {
                // Quarter turns since the last command, kept in 0..3: mRotation 1 after
                // mLastRotation 3 gives (4+1-3)%4 = 2.
                int diff = (4 + mRotation - mLastRotation) % 4;


                BarrierRowMoveCommandDto cmd = new BarrierRowMoveCommandDto(
                    selectedEntity.Uid,
                    selectedEntity.GridX, selectedEntity.GridZ,
                    -mServerXOffsetStart,mServerXOffsetEnd,
                    -mServerZOffsetStart,mServerZOffsetEnd,
                    diff);

                World.Instance.QueueCommand(cmd, World.Instance.Clock.Ticks);
                
                // After sending, the server extents are recomputed from the unrotated offsets
                // turned mRotation times, the same cycle as the arrows. The next command then
                // describes the row as it now lies.
                mServerXOffsetStart = - mXOffsetStart;
                mServerXOffsetEnd   =   mXOffsetEnd;
                mServerZOffsetStart = - mZOffsetStart;
                mServerZOffsetEnd   =   mZOffsetEnd;

                for(int r = 0; r < mRotation; r++)
                {
                    var temp = mServerXOffsetStart;
                    mServerXOffsetStart = mServerZOffsetStart;
                    mServerZOffsetStart = mServerXOffsetEnd;
                    mServerXOffsetEnd = mServerZOffsetEnd;
                    mServerZOffsetEnd = temp;
                }
                
                mLastRotation = mRotation;

                foreach (Barrier b in mSelectedBarriers)
                {
                    // Each member's and the anchor's stored grid cell is updated from its new
                    // world position.
                    b.Dto.GridX = Isometric.WorldToGridX(b.WorldPosition.x);
                    b.Dto.GridZ = Isometric.WorldToGridZ(b.WorldPosition.z);
                }

                selectedEntity.Dto.GridX = Isometric.WorldToGridX(selectedEntity.WorldPosition.x);
                selectedEntity.Dto.GridZ = Isometric.WorldToGridZ(selectedEntity.WorldPosition.z);
                
            }

            foreach (Barrier b in mSelectedBarriers)
            {
                b.RefreshPriority();
                w.RefreshBarrierConnection(b);
            }

            selectedEntity.RefreshPriority();
            World.Instance.RefreshBarrierConnection(selectedEntity);

            // The committed pose becomes the new restore point for position and rotation.
            restorePosition = selectedEntity.transform.position;
            mRestoreRotation = mRotation;
        }
    }

    protected override void OnRestore()
    {
        // The anchor position is read before the base moves the anchor back, to detect whether
        // anything changed.
        Vector3 pos = selectedEntity.WorldPosition;

        base.OnRestore();

        if(mRestoreRotation != mRotation || pos != restorePosition)
        {
            // Members return to the committed rotation around the restored anchor.
            mRotation       = mRestoreRotation;
            UpdateBarrierPositions();
        }

        World w = World.Instance;

        foreach(Barrier b in mSelectedBarriers)
        {
            w.mCollisionMap.Set(b, WorldCollisionMap.Mask.structure, true);
        }

        foreach(Barrier b in mSelectedBarriers)
        {
            b.RefreshPriority();
            w.RefreshBarrierConnection(b);
        }
    }

    public override void OnCancel()
    {
        // Arrow bases are cleared before base.OnCancel, which sets selectedEntity to null.
        if (selectedEntity != null)
        {
            var ma = selectedEntity.attachedMoveArrows;
            if (ma != null)
            {
                ma.ClearBarrierBases();
                ma.enableDynamicBase = false;
            }
        }

        base.OnCancel();
        foreach (Barrier b in mSelectedBarriers)
        {
            b.ForceUpdateSelectionStatus(false);
        }

        mSelectedBarriers.Clear();
    }
    
}
