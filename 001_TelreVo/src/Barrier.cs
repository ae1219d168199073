/*
 * Handles wall segments on the grid. Each segment picks one of four sprite frames depending on
 * whether a barrier sits at its -X and +Z neighbours. That choice is refreshed on initialization,
 * after an event that leaves the Creating state, on regeneration and, through World, when the
 * segment is destroyed. Neighbour queries go through World's collision map. Upgrading can hand a
 * single-entity move over to a lower-level adjacent segment, and moving refreshes command buttons
 * when the segment gains its first neighbour or loses its last. Simulation is limited to spell
 * affectors.
 */
using System;
using UnityEngine;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class Barrier : BuildingEntity
{
    /// <summary>
    /// Cache of the connection state last shown; mIsConnectionInit stays false until the first
    /// SetConnectionVisual call, so that first call always applies.
    /// </summary>
    private bool mIsConnectionInit = false;
    private bool mIsXConnected = false;
    private bool mIsZConnected = false;
    
	// (-1, 0), (0, 1), (1, 0), (0, -1)
    /* this are the diagonal vectors that would satisfy the connection check:
     * (0, 0) -> (0, 1) and (1, 0)
     * (0, 0) -> (0, 1) and (-1, 0)
     * (0, 0) -> (0, -1) and (1, 0)
     * (0, 0) -> (0, -1) and (-1, 0)
    */
    private static int[,]  mNeighborOffsets = new int[,]  {{-1, 0}, {0, 1}, {1, 0}, {0, -1}};
    /// <summary>
    /// Diagonal offsets; HasConnectedDiagonalNeighbor pairs each one with the two orthogonal cells
    /// it shares with this segment.
    /// </summary>
    private static int[,]  mDiagonalNeighborOffsets = new int[,]  {{-1, -1}, {-1, 1}, {1, 1}, {1, -1}};
    
    public void RefreshConnection(bool force = false)
    {
		if (Representation == null)
			return;

		if (IsDestroyed)
			return;

        bool bXConnected = false;
        bool bZConnected = false;
        
        // Connections are looked for only when the collision map has a building at this segment's
        // own cell; otherwise both stay false and frame 0 is shown. Only the cells at X-1 and Z+1
        // are checked, and each counts when it holds a non-destroyed BBS_BARRIERS asset.
        if(World.Instance.mCollisionMap.GetBuilding(GridX, GridZ) != null)
		{
	        BuildingEntity buildEnt = null;
	        buildEnt = World.Instance.mCollisionMap.GetBuilding(GridX - 1, GridZ);
	        bXConnected = buildEnt != null && buildEnt.IsDestroyed == false && buildEnt.assetId == eEntityAssetId.BBS_BARRIERS;
			buildEnt = World.Instance.mCollisionMap.GetBuilding(GridX, GridZ + 1);
	        bZConnected = buildEnt != null && buildEnt.IsDestroyed == false && buildEnt.assetId == eEntityAssetId.BBS_BARRIERS;
		}

        SetConnectionVisual(bXConnected, bZConnected, force);
    }
    
    public void SetConnectionVisual(bool is_x_connected, bool is_z_connected, bool force = false)
    {
        // The update is skipped only when it is not forced, the cache is already initialized and
        // both flags are unchanged.
        if ((force || mIsConnectionInit == false) == false)
        {
            if (mIsXConnected == is_x_connected && mIsZConnected == is_z_connected)
            {
                return;
            }
        }

        mIsConnectionInit = true;
        mIsXConnected = is_x_connected;
        mIsZConnected = is_z_connected;

        // Idle is started to obtain the current clip, then a frame is chosen and the animation is
        // stopped, so the chosen frame holds still.
        Representation.PlayAnimation(eAnimation.Idle, false);

        exSpriteAnimation spriteAnimation = Representation.SpriteAnimation;
        exSpriteAnimState currentAnimation = spriteAnimation.GetCurrentAnimation();
        if (currentAnimation == null)
            return;
        
        String currentAnimationName = currentAnimation.name;


        // Frame mapping: neither side connected gives 0, Z only gives 1, X only gives 2, both give
        // 3.
        if (is_x_connected == false && is_z_connected == false)
        {
            spriteAnimation.SetFrame(currentAnimationName, 0);
        }

        if (is_x_connected == false && is_z_connected == true)
        {
            spriteAnimation.SetFrame(currentAnimationName, 1);
        }

        if (is_x_connected == true && is_z_connected == false)
        {
            spriteAnimation.SetFrame(currentAnimationName, 2);
        }

        if (is_x_connected == true && is_z_connected == true)
        {
            spriteAnimation.SetFrame(currentAnimationName, 3);
        }

        spriteAnimation.Stop();
    }
    
    /// <summary>
    /// Counts valid barriers in the four orthogonal cells, so the result runs from 0 to 4.
    /// </summary>
    public int GetNeighborCount()
    {
        int count = 0;
        for (int i = 0; i < 4; i++)
        {
            BuildingEntity buildingEntity = World.Instance.mCollisionMap.GetBuilding(GridX + mNeighborOffsets[i, 0], GridZ + mNeighborOffsets[i, 1]);
            if (IsBarrierValid(buildingEntity) == false)
                continue;
            count++;
        }
        return count;
    }

    /// <summary>
    /// Returns true when a diagonal cell holds a valid barrier and one of the two cells it shares
    /// with this segment also holds one. For example, from (5,5) the diagonal (4,4) counts if (5,4)
    /// or (4,5) holds a valid barrier.
    /// </summary>
    public bool HasConnectedDiagonalNeighbor()
    {
        for (int i = 0; i < 4; i++)
        {
            int x = GridX + mDiagonalNeighborOffsets[i, 0];
			int z = GridZ + mDiagonalNeighborOffsets[i, 1];

            BuildingEntity diagonalEntity = World.Instance.mCollisionMap.GetBuilding(x, z);
            if (IsBarrierValid(diagonalEntity) == false)
                continue;

            if (IsBarrierValid(World.Instance.mCollisionMap.GetBuilding(GridX, z))
			    || IsBarrierValid(World.Instance.mCollisionMap.GetBuilding(x, GridZ)) )
			{
				return true;
			}
        }
        return false;
    }

    
    /// <summary>
    /// Here a valid barrier is any non-null BTY_DEF_BASE building whose game object is active and
    /// that is not destroyed. This test differs from the asset id check in RefreshConnection.
    /// </summary>
    private bool IsBarrierValid(BuildingEntity buildEnt)
    {
        if (buildEnt == null)
            return false;
        if (buildEnt.type !=  eEntityTypeId.BTY_DEF_BASE)
            return false;
        if (buildEnt.gameObject.activeSelf == false || buildEnt.IsDestroyed)
            return false; 
        return true;
    }
    
		
	public override void SimulationUpdate(float dt)
	{
		if(gameObject.activeSelf == false || IsDestroyed)
		{
			return;
		}

		SpellInfluence.UpdateSpellAffectors(dt);
	}

	/// <summary>
	/// These are empty overrides without base calls, so the base animate and tick work does not run
	/// for barriers.
	/// </summary>
	public override void SimulationAnimate(float dt)
	{

	}

	public override void TickUpdate(float dt)
	{

	}
    
	public override bool SetDto(WorldEntityDto entity, PlayerDto player)
    {
        bool result = base.SetDto(entity, player);
        // After a successful DTO load with an active spell, a zero spell radius defaults to 0.55
        // and the segment targets both ground and air.
        if (result && ActiveSpell != null)
        {
            if (ActiveSpell.Props.radius == 0.0f)
            {
                ActiveSpell.Props.radius = 0.55f;
            }

			BattleProps.targetFlags |= EntityFlag.ground;
            BattleProps.targetFlags |= EntityFlag.air;
        }
        return result;
    }
    
    public override void OnEvent(TelreVo.Ninja.Game.ServiceModel.Dtos.EventDto eventDto)
    {
        // The state is read before the base call so the refresh responds to the state the event
        // moved the segment out of.
        WorldEntityState prevState = Dto.State;
        
        base.OnEvent(eventDto);
        
        if (prevState == WorldEntityState.Creating)
	    {
            RefreshConnection(true);
	    }
    }
    
    public override void Initialize(WorldEntityDto serverData)
    {
        base.Initialize(serverData);
        RefreshConnection(true);
    }

    protected override void OnUpgrade()
    {
        base.OnUpgrade();
        
        //check if any neighbors are push forward
        BuildingEntity pushForwardBarrier = null; 
        // Scans left, +Z, right and -Z in that order and keeps the first BTY_DEF_BASE neighbour
        // whose level is below this segment's new level.
        for (int i = 0; i < 4; i++)
        {
            int x = mNeighborOffsets[i, 0];
            int z = mNeighborOffsets[i, 1];
            BuildingEntity buildEnt = World.Instance.mCollisionMap.GetBuilding(GridX + x, GridZ + z);
            if (buildEnt == null)   
                continue;
            if (buildEnt.type != eEntityTypeId.BTY_DEF_BASE)
                continue;
            if (buildEnt.Level >= Level)
                continue;
            pushForwardBarrier = buildEnt;
            break;
        }
        
        // Acts only when this segment is the building shown in the UI. MoveBarrier (multi-select)
        // mode is left as it is; single MoveEntity mode switches its target to that neighbour.
        if (pushForwardBarrier != null && UIMain.Instance.GetCurrentBuilding() == this)
        {
            InputModeBase mode = InputManager.Instance.modeGame.currMode;
            InputGame_MoveBarrier moveBarrier = mode as InputGame_MoveBarrier;
            if (moveBarrier != null)
            {
                // no need to check for closest barrier if it is multiple select mode (simply drag)
                return;
            }

            InputGame_MoveEntity moveEntity = mode as InputGame_MoveEntity;
            if (moveEntity != null)
            {
                moveEntity.SwitchTarget(pushForwardBarrier);
            }
        }
    }

	protected override void OnRegenerated(Entity entity)
	{
		base.OnRegenerated(entity);
        RefreshConnection(true);
	}

    protected override void OnObjectDestroyed()
	{
		base.OnObjectDestroyed();
        
        if (World.Instance != null)
            World.Instance.RefreshBarrierConnection(this);
	}

    public void ForceUpdateSelectionStatus(bool is_selected)
    {
        if (is_selected)
        {
            // The selected animation plays once with its loop queued after it; deselecting stops
            // animation, resets the sprite and shrinks the selection collider.
            animation.Play(selectedAnimation.name);
            animation.PlayQueued(selectedAnimationLoop.name);	
            UpdateSelectionCollider(true);
        }
        else
        {
            animation.Stop();
            Representation.ResetSprite();
            UpdateSelectionCollider(false);
        }
    }
    
    public override bool OnTryMove(Vector3 newPosition)
    {
        InputModeBase mode = InputManager.Instance.modeGame.currMode;
        // Buttons are refreshed only for single-entity moves (MoveEntity but not MoveBarrier), and
        // only when the base move takes the segment from no neighbours to some, or from some to
        // none.
        var checkCollider = (mode is InputGame_MoveBarrier == false && mode as InputGame_MoveEntity != null);
        bool beforeMove = GetNeighborCount() >= 1;
        bool retVal = base.OnTryMove(newPosition);
        bool afterMove = GetNeighborCount() >= 1;
        if (checkCollider == true &&  beforeMove != afterMove)
        {
            RefreshCommandButtons();
        }
        return retVal;
    }
}
