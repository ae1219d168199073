/*
 * Represents one placed building in the world as a Unity component, pairing a nested Data object
 * (the shared building rules in BuildingEntityCommon) with the building's visuals, labels,
 * selection, moving, combat setup and resource actions. Initialize replicates server data,
 * registers the selection clips, creates the in-game UI attachment and picks a starting visual
 * from the entity state. SetDto then binds Data to the player and transaction and derives battle
 * props, health, active spell, stealth and ammo capacity. Player actions such as boost, collect,
 * upgrade, finish now, cancel, reload and mode switch first change Data, and only on success
 * update visuals and queue a matching command DTO on World at the current clock ticks. Selection
 * and deselection switch the base tile, shadow, move arrows, range circles and collider height as
 * a pair.
 */
using UnityEngine;
using System.Linq;
using Debug = UnityEngine.Debug;
using System;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

/// <summary>
/// An Animation component is required because Initialize adds clips to it, and selection,
/// collecting and move feedback play those clips through `animation`.
/// </summary>
[RequireComponent(typeof(Animation))]
public class BuildingEntity : Entity
{
    /// <summary>
    /// Client-side building rule state; SetDto must succeed before any member that reads entity,
    /// world, player or transaction is used.
    /// </summary>
    public class Data : 
        BuildingEntityCommon
    {
        public Data() {        
        }        

        /// <summary>
        /// Points the shared rule code at the client's global game tables, so its lookups read the
        /// same data as the rest of this class.
        /// </summary>
        public override GameDataCommon GetGameData()
        {
            return GameData.Instance.data;
        }

        /// <summary>
        /// Any null argument returns false before a field is assigned, so a failed call keeps the
        /// previous binding intact. On success world is taken from player.World rather than from
        /// the entity.
        /// </summary>
        public bool SetDto(WorldEntityDto entity, PlayerDto player, TransactionData transaction)
        {
            if(entity == null)
                return false;            
            if(player == null)
                return false;
            if(transaction == null)
                return false;
            this.entity = entity;
            this.world = player.World;
            this.player = player;
            this.transaction = transaction;
            return true;
        }      
    }
    public Data data = new Data();
    public int BuildingLevel = 1;

    /// <summary>
    /// Initialize registers each of these clips under its own name. OnSelected and Collect play
    /// selectedAnimation by name and OnSelected queues selectedAnimationLoop without a null check,
    /// so selectable buildings need both assigned; the move methods swap between
    /// selectedAnimationLoop and badAnimationLoop.
    /// </summary>
    public AnimationClip selectedAnimation;
    public AnimationClip selectedAnimationLoop;
    public AnimationClip badAnimationLoop;

    #region UI management
    /// <summary>
    /// Created once in Initialize from the UIAttachment prefab. Timer, name, ok/cancel labels,
    /// floaty text, move widget and priority calls all use its transform, so they rely on
    /// Initialize having run with a prefab set.
    /// </summary>
    public UIWorldAttachment InGameUIAttachment
    {
        get;
        private set;
    }

    public GameObject UIAttachment;
    #endregion

    /// <summary>
    /// Adds nothing to the base replication; Initialize calls it before base.Initialize.
    /// </summary>
    public override void OnReplicate(WorldEntityDto serverData)
    {
        base.OnReplicate(serverData);
    }

    /// <summary>
    /// Filled once in Initialize, and the only set that SetVisible toggles; sprites added as
    /// children later are not included.
    /// </summary>
    exSprite[] childExSprites;

    /// <summary>
    /// The cached function data and the level it was fetched for; GetBuildFuncData compares this
    /// level with Level to decide when to refetch.
    /// </summary>
    BuildingFunctionData.Data cacheFuncData;
    int cacheFuncLevel;

    /// <summary>
    /// Refetches when nothing is cached or Level changed since the last fetch: with data cached at
    /// level 2, an upgrade to 3 makes the next call fetch again. If GetBuildFunData returns null,
    /// the cache stays null and every call fetches again.
    /// </summary>
    public BuildingFunctionData.Data GetBuildFuncData()
    {
        if (cacheFuncData == null || Level != cacheFuncLevel)
        {
            cacheFuncData = data.GetBuildFunData();
            cacheFuncLevel = Level;
        }
        return cacheFuncData;
    }

    #region Init 
    /// <summary>
    /// Clamped to the maximum level from Data: with a maximum of 10, Level 9 gives 10 and Level 10
    /// also gives 10, so callers can compare NextLevel with Level to detect the cap.
    /// </summary>
    public int NextLevel
    {
        get 
        {
            if(Level + 1 > data.GetBuildingMaxLevel())
                return Level;
            return Level + 1;
        }
    }

    //! OnReplicate must be called before Initialize
    public override void Initialize(WorldEntityDto serverData)
    {
        // Replication comes first so base.Initialize and the state checks below see the server's
        // values.
        OnReplicate(serverData);
        base.Initialize(serverData);

        // Range tests for this entity use the circular check, and buildings are marked as unable
        // to levitate.
        IsInRange = IsInRangeCircle;
        CanLevitate = false;

        childExSprites = GetComponentsInChildren<exSprite>();            

        // Registering a clip under its own name lets later Play(name) and PlayQueued(name) calls
        // find it.
        if (null != selectedAnimation)
        {
            animation.AddClip(selectedAnimation, selectedAnimation.name);
        }
        if (null != selectedAnimationLoop)
        {
            animation.AddClip(selectedAnimationLoop, selectedAnimationLoop.name);
        }
        if (null != badAnimationLoop)
        {
            animation.AddClip(badAnimationLoop, badAnimationLoop.name);
        }
		
		// Attach the UI to the player
        if (InGameUIAttachment == null && null != UIAttachment)
		{
            //Instanciate the in game UI attachment
			GameObject instance = Instantiate(UIAttachment, WorldCentre, Quaternion.identity) as GameObject;
            // Only one attachment is ever created; it is spawned at WorldCentre and initialized
            // with the cached transform.
            InGameUIAttachment = instance.GetComponent<UIWorldAttachment>();
            InGameUIAttachment.Initialize(mCacheTransform);
		}
        // Passing false lets the start state show timer labels; TickUpdate passes true to restore
        // visuals without them.
        InitializeVisualStartState(false);
    }

    /// <summary>
    /// Empty hook; subclasses may override it.
    /// </summary>
    public virtual void Preload()
    {
    }

    /// <summary>
    /// baseTile is shrunk in Start and hidden while the move widget is shown; shadowTile is found
    /// in Start as the child named "Shadow".
    /// </summary>
    public GameObject baseTile;
    protected GameObject shadowTile;
    /// <summary>
    /// At most one pooled boost effect is held at a time; SetBoostVfx creates it and ClearBoostVfx
    /// releases it.
    /// </summary>
    GameObject boostVfx;
   
    /// <summary>
    /// Binds Data to the DTOs and the current transaction, then rebuilds the battle setup from the
    /// tables. Returns false only when Data rejects the arguments; the later steps run on every
    /// successful call, including the rebind OnEvent does after construction ends.
    /// </summary>
    public virtual bool SetDto(WorldEntityDto entity, PlayerDto player)
    {      
        if(false == data.SetDto(entity, player, Player.Instance.UserState.Transaction))
        {
            UniversalLogger.LogInfo("Cannot Dto!!!");
            return false;
        }
        // BattleProps is replaced with fresh table values on every call, so the trap hit count and
        // removeOnHit flag below are reapplied each time.
        BattleProps = data.GetBuildingProp().BattleProps;
        // Level 0 means the building is not built yet, so health and the active spell are only set
        // for built levels.
        if (data.entity.Level > 0)
        {
            BuildingFunctionData.Data buildFuncData = GetBuildFuncData();
			if(null != buildFuncData)
			{	
				CalculateHealth();
                // A computed health of exactly zero marks the building as indestructible.
                Indestructable = (Health.Amount == 0f);
                // The active spell is set up only in PVP or PVE, or when the building has an alt
                // mode and its DTO is in alt mode.
                if(World.Instance.mode == World.eMode.PVP || World.Instance.mode == World.eMode.PVE ||
                    (HasAltMode() && AltModeParamData.IsAltMode(this.Dto)))
                {
                    SetupActiveSpell();
                }
			}
        }

        // Every trap gets exactly one hit; the four bomb assets below are also removed once they
        // hit.
        if (type == eEntityTypeId.BTY_DEF_TRAP)
        {
            this.BattleProps.hitsNum = 1;

            if (this.assetId == eEntityAssetId.BBS_DYNA_BOMB ||
                this.assetId == eEntityAssetId.BBS_HUGE_DYNA_BOMB ||
                this.assetId == eEntityAssetId.BBS_DANDY_LION_SEEKERS ||
                this.assetId == eEntityAssetId.BBS_DEADLY_DANDY_LIONS)
            {
                this.BattleProps.attributes |= EntityFlag.removeOnHit;
            }
        }

        // Stealth buildings are hidden except in OFFLINE mode, on a guild member's map, or while
        // under construction.
        if((this.BattleProps.attributes & TelreVo.Ninja.Game.Shared.EntityFlag.stealth) > 0
            && World.Instance.mode != World.eMode.OFFLINE
            && !Player.Instance.IsViewingGuildMemberMap()
            && this.Dto.State != WorldEntityState.Constructing)
        {
            this.StealthMode = true;
            SetVisible(false);
        }

        // Refreshed on each bind because UpdateAmmoBar divides the current ammo count by it.
        this.MaxAmmoCount = this.data.GetMaxAmmoCount();

        return true;
    }
    /// <summary>
    /// Invoked by name from SetBoostVfx. An effect with OnParticleEndDelete only has its particles
    /// stopped, so the emitted particles can finish; other effects go straight back to the pool.
    /// The field is cleared in both cases.
    /// </summary>
    void ClearBoostVfx()
    {
        if(boostVfx == null)
            return;

        var onParticleEnd = boostVfx.GetComponent<OnParticleEndDelete>();
        if(onParticleEnd)
        {
            onParticleEnd.particle.Stop(true);
        }
        else
            ObjectPool.Instance.ReleaseObject(boostVfx);

        boostVfx = null;        
    }
    /// <summary>
    /// Keeps the boost effect in step with the remaining boost time. With no time left it clears
    /// any effect; otherwise it spawns one when missing and reschedules its removal.
    /// </summary>
    public void SetBoostVfx()
    {
        if(!CanBoost())
            return;

        // Remaining boost time in ticks, measured against the world clock.
        var remainTicks = data.GetBoostRemainTicks(World.Instance.Clock.Ticks);
        if(remainTicks == 0)
        {
            if(boostVfx != null)
            {
                ClearBoostVfx();
            }
            return;
        }

        //delay one life time of particle
        float lifeTime = 0;

        // A new effect reads its particle lifetime so removal can start early; when an effect
        // already exists, lifeTime stays 0 and the clear is scheduled for the full remaining time.
        if(boostVfx == null)
        {
            // Parented to the representation so the effect follows the building.
            boostVfx = ObjectPool.Instance.SpawnObject(GameData.Instance.vfxResource.DefaultBoost, Representation.transform.position, Representation.transform);
            var onParticleEnd = boostVfx.GetComponent<OnParticleEndDelete>();
            if(onParticleEnd)
            {
                lifeTime = onParticleEnd.particle.startLifetime;                              
            }
        }

        // Drops any earlier scheduled clear so only the newest schedule runs.
        CancelInvoke("ClearBoostVfx");
        // TimeSpan ticks are 10,000,000 per second: 6,000,000,000 remaining ticks with a 2-second
        // particle lifetime gives a clear after 598 seconds, so the last particles fade as the
        // boost ends.
        Invoke("ClearBoostVfx", (float)TimeSpan.FromTicks(remainTicks).TotalSeconds - lifeTime);
    }
    /// <summary>
    /// Picks the animation, state effects and timer label for the current DTO state. Tick-delta
    /// mode handles each state; the other branch only treats Constructing specially.
    /// destroyRecovery true, or VisitFlag set, suppresses the timer labels.
    /// </summary>
    protected virtual void InitializeVisualStartState(bool destroyRecovery = false) {       
        if(World.Instance.IsUsingTickDeltaTime)
        {
            switch (this.Dto.State)
            {
                case WorldEntityState.Destroyed:
                    // A destroyed building only gets a zero-length timer label when HasActionLabel
                    // allows it.
                    if (destroyRecovery == false  && World.Instance.VisitFlag == false)
                    {
                        this.SetUIAttachment(UIStatic.eLabelType.Timer, HasActionLabel(), 0, 0);
                    }
                    this.PlayerAnimationRandomFrame(TelreVo.Ninja.Animation.eAnimation.Idle);
                    break;
                case WorldEntityState.TraveRemoving:
                    this.PlayerAnimationRandomFrame(TelreVo.Ninja.Animation.eAnimation.Idle);
                    break;
                case WorldEntityState.Destroying:
                    if (destroyRecovery == false && World.Instance.VisitFlag == false)
                    {
                        this.SetUIAttachment(UIStatic.eLabelType.Timer, true, 0, 0);
                    }
                    this.PlayerAnimationRandomFrame(TelreVo.Ninja.Animation.eAnimation.Idle);
                    break;
                case WorldEntityState.Active:
                    // Busy is used when the representation has that clip, otherwise Idle.
                    if(this.Representation.IsAnimationClipAvailable(TelreVo.Ninja.Animation.eAnimation.Busy))
                        this.PlayerAnimationRandomFrame(TelreVo.Ninja.Animation.eAnimation.Busy);
                    else                  
                        this.PlayerAnimationRandomFrame(TelreVo.Ninja.Animation.eAnimation.Idle);

                    if (destroyRecovery == false && World.Instance.VisitFlag == false)
                    {
                        // Only buildings whose function data produces nothing (produceType NULL)
                        // show a countdown for their pending event in the Active state.
                        BuildingFunctionData.Data funcData = GameData.Instance.data.BuildingFunctionData.Get(assetId, Dto.Level);
                        if(null != funcData && funcData.produceType == eItemTypeId.NULL)
                        {
                            EventDto evt = WorldDtoHelper.FindEvent(World.Instance.Dto, this.Dto.Id);
                            if (evt != null)
                                this.SetUIAttachment(UIStatic.eLabelType.Timer, true, evt.TicksTrigger, evt.TicksStarted, null, null, null);
                        }
                    }
                    break;
                case WorldEntityState.Constructing:                    
                    // Level is raised to at least 1 only for the idle animation: Mathf.Clamp(0, 1,
                    // 0) yields 1, and any Level of 1 or more is unchanged. The state effect is
                    // for oldLevel + 1, Constr when building from 0 (level 1) and LvlUp otherwise
                    // (level 3 gives the effect for 4).
                    int oldLevel = Level;
                    Level = Mathf.Clamp(Level, 1, Level);
                    this.PlayAnimation(TelreVo.Ninja.Animation.eAnimation.Idle);         
                    VFXResource.eAnimationVfx vfx = VFXResource.eAnimationVfx.LvlUp;
                    if (oldLevel == 0)
                        vfx = VFXResource.eAnimationVfx.Constr;
                    GameObject gameObject = GameData.Instance.vfxResource.GetStateVfx(assetId, oldLevel + 1, vfx);
                    this.Representation.SpawnStateVfx(gameObject);
	                // Restores the real level so nothing after the animation sees the temporary
	                // value.
	                Level = oldLevel;
                    if (destroyRecovery == false && World.Instance.VisitFlag == false)
                    {
                        EventDto evt = WorldDtoHelper.FindEvent(World.Instance.Dto, this.Dto.Id);
                        if (evt != null)
                            this.SetUIAttachment(UIStatic.eLabelType.Timer, true, evt.TicksTrigger, evt.TicksStarted, null, null, null);
                    }
                    break;
                case WorldEntityState.Undefined:
                    this.PlayAnimation(TelreVo.Ninja.Animation.eAnimation.Idle);
                    break;               
            }
        }
        else // Simulation
        {
            // Outside tick-delta mode only Constructing gets state effects; every other state
            // plays Idle from a random frame and shows no timer.
            switch (this.Dto.State)
            {
                case WorldEntityState.Constructing:
                    int oldLevel = Level;
                    Level = Mathf.Clamp(Level, 1, Level);
                    this.PlayAnimation(TelreVo.Ninja.Animation.eAnimation.Idle);
                    VFXResource.eAnimationVfx vfx = VFXResource.eAnimationVfx.LvlUp;
                    if (oldLevel == 0)
                        vfx = VFXResource.eAnimationVfx.Constr;
                    GameObject gameObject = GameData.Instance.vfxResource.GetStateVfx(assetId, oldLevel + 1, vfx);
                    this.Representation.SpawnStateVfx(gameObject);
                    Level = oldLevel;
                    break;
                default:
                    this.PlayerAnimationRandomFrame(TelreVo.Ninja.Animation.eAnimation.Idle);
                    break;
            }           
        }

        // Deco buildings whose level-1 requirement is not met lose their AOE particles here, after
        // the state visuals.
        UpdateDecoNonBattleVfx();

        // There are buildings with animation linked to events (e.g.: ENE stages)
        // which we need to opt out from them which "PureStorage" such are Hero Spectres        

        if (assetId != eEntityAssetId.BBS_TREE_OF_LIFE && InventoryCommon.IsPureStorage(assetId,Level,GameData.Instance.data.BuildingFunctionData))
            this.StopAnimation();

    }
    #endregion

    #region Interface, functions called from the outside

    /// <summary>
    /// Only the cached child sprites are switched, null entries are skipped, and the base
    /// implementation is not called.
    /// </summary>
    public override void SetVisible(bool visible)
    {
        foreach (exSprite childExsprite in childExSprites)
        {
            if (childExsprite != null)
                childExsprite.enabled = visible;
        }
    }
    #endregion    

    #region IBattleEntity interface    
    /// <summary>
    /// Shrinks the base tile slightly and shifts it so the smaller tile stays centred on the
    /// footprint. Army forts keep their scale, but every base tile gets its sort priority.
    /// </summary>
    protected override void Start()
    {
	    base.Start();

        if (null != baseTile)
        {
            if (assetId != eEntityAssetId.BBS_ARMY_FORT)
            {
                if(this.mGroundSizeX != 0)
                {
                    // With mGroundSizeX 4 the scale is 1 - 0.16 / 4 = 0.96, and the position moves
                    // by 0.04 × 4 × 0.5 = 0.08 GridX on x. The scale uses only the X size; the z
                    // shift uses mGroundSizeZ.
                    float scale = 1f - (0.16f / this.mGroundSizeX);
                    baseTile.transform.localScale = new Vector3(scale, scale, scale);
                    Vector3 pos = baseTile.transform.localPosition;
                    pos.x += (1f - scale) * this.mGroundSizeX * 0.5f * TelreVo.Math.Isometric.GridX;
                    pos.z += (1f - scale) * this.mGroundSizeZ * 0.5f * TelreVo.Math.Isometric.GridZ;
                    baseTile.transform.localPosition = pos;
                }
            }
            TelreVo.Math.Isometric.SetEntityBasePriority(baseTile.transform);
        }

        // The shadow is looked up by the child name "Shadow" and disabled on low-performance
        // devices.
        Transform shadow = mCacheTransform.FindChild("Shadow");
        if(shadow != null)
        {
            this.shadowTile = shadow.gameObject;
            if(Environment.IsLowPerformance())
            {
                this.shadowTile.gameObject.SetActive(false);
            }
        }        
    }
    /// <summary>
    /// Taps during regeneration are ignored; otherwise collection goes through TryCollect's checks.
    /// </summary>
    public void OnCalloutClick()
    {
        if(IsRegenerating())
            return;
        
        TryCollect();            
    }
   
	/// <summary>
	/// Arrow moves apply only while the current input mode is the move-entity mode and allows arrow
	/// moves. The delta is one grid step scaled by GridX on every axis, and the collision clear,
	/// drag and drop run in that order so the move is applied as a full drag.
	/// </summary>
	private void Move(Vector3 delta)
	{
		InputGame_MoveEntity inputMode = InputManager.Instance.modeGame.currMode as InputGame_MoveEntity;
		if (null == inputMode || false == inputMode.isAllowArrowMove)
		{
			return;
		}

		Vector3 oldPos = this.WorldPosition;
		Vector3 newPos = oldPos + delta * TelreVo.Math.Isometric.GridX;
		inputMode.ClearSelectedCollision();
		inputMode.OnDragToPosition(newPos);
		inputMode.DropTarget();
	}


	/// <summary>
	/// These four handlers are wired to the arrow buttons by SetupArrows.
	/// </summary>
	private void MoveLeft ()
	{
	    Move(Vector3.left);
	}

	private void MoveRight ()
	{
        Move(Vector3.right);
	}

    private void MoveUp()
    {
        Move(Vector3.forward);
    }

	private void MoveDown()
	{
        Move(-Vector3.forward);
	}

    /// <summary>
    /// Null when no UI attachment exists; otherwise the first UIMoveArrows among its children.
    /// </summary>
    public UIMoveArrows attachedMoveArrows
    {
        get
        {
            if (this.InGameUIAttachment == null)
                return null;
            return this.InGameUIAttachment.GetComponentInChildren<UIMoveArrows>();
        }
    }
    /// <summary>
    /// true wires the four arrow buttons to the move handlers and false clears them. It reads
    /// InGameUIAttachment without a null check, so the attachment must exist.
    /// </summary>
    void SetupArrows(bool onClick = true)
    {
        var arrows = this.InGameUIAttachment.GetComponentInChildren<UIMoveArrows>();
        if (arrows != null)
        {
            if (onClick == true)
            {
                arrows.bLeft.OnClick = new UIOkCancel.onClick(MoveLeft);
                arrows.bRight.OnClick = new UIOkCancel.onClick(MoveRight);
                arrows.bUp.OnClick = new UIOkCancel.onClick(MoveUp);
                arrows.bDown.OnClick = new UIOkCancel.onClick(MoveDown);
            }
            else
            {
                arrows.bLeft.OnClick = null;
                arrows.bRight.OnClick = null;
                arrows.bUp.OnClick = null;
                arrows.bDown.OnClick = null;
            }
        }
    }
	
	/// <summary>
	/// Both branches centre the collider at half its size with y at half a grid height. Selection
	/// doubles the height to 2 × GridY and pulls the centre toward the camera by 5 GridX;
	/// deselection restores height GridY and drops the camera offset.
	/// </summary>
	protected void UpdateSelectionCollider(bool is_selected)
	{
		if (is_selected)
		{
			BoxCollider collider = base.gameObject.GetComponent<BoxCollider>();
			if (collider != null)
			{
				Vector3 size = collider.size;
				Vector3 center = size * 0.5f;
				center.y = TelreVo.Math.Isometric.GridY * 0.5f;
				center -= World.Instance.MainCamera.transform.forward * TelreVo.Math.Isometric.GridX * 5;

				size.y = 2 * TelreVo.Math.Isometric.GridY;
				
				collider.size = size;
				collider.center = center;
			}
		}
		else
		{
			BoxCollider collider = base.gameObject.GetComponent<BoxCollider>();
			if (collider != null)
			{
				Vector3 size = collider.size;
				Vector3 center = size * 0.5f;
                center.y = TelreVo.Math.Isometric.GridY * 0.5f;
                size.y = TelreVo.Math.Isometric.GridY;
				
				collider.size = size;
				collider.center = center;
			}
		}
	}

    /// <summary>
    /// Plays the selected clip then its loop, shows the attack range, name label and ammo bar, and
    /// in the player's own world also sets up the move widget, arrows and collider.
    /// </summary>
    public override void OnSelected(bool hideArrows = false)
    {
		base.OnSelected(hideArrows);

		// PlayQueued starts the loop after the one-shot selection clip ends.
		this.animation.Play(selectedAnimation.name);
		this.animation.PlayQueued(selectedAnimationLoop.name);

        RefreshAttackRange();

        SetUIAttachment(UIStatic.eLabelType.Name, true);
        ShowAmmoBar(true);

        // With VisitFlag set, selection stops here, so no move widget appears and the collider
        // keeps its unselected size.
        if (World.Instance.VisitFlag)
        {
            return;
        }

        if (this.CanMove() == true)
        {
            // The move widget is requested for movable buildings even when hideArrows is true;
            // only the tile hiding and arrow wiring depend on hideArrows.
            UIStatic.Instance.RequestMoveWidget(this, this.InGameUIAttachment.transform, hideArrows);

            if (hideArrows == false)
            {
                if (null != baseTile)
                {
                    baseTile.SetActive(false);
                }
                if (null != shadowTile)
                {
                    shadowTile.SetActive(false);
                }

                // Unbuilt buildings (level 0) get their arrow handlers cleared instead of wired.
                if (this.Level > 0)
                    SetupArrows(true);
                else
                    SetupArrows(false);
            }
		}

		UpdateSelectionCollider(true);
    }

    /// <summary>
    /// Does nothing for unlimited-ammo or unbuilt buildings. Hiding only deactivates an existing
    /// bar; showing creates the bar on first use, updates the mode icon for alt-mode buildings and
    /// refreshes the fill.
    /// </summary>
    public void ShowAmmoBar(bool show)
    {
        if (this.HasUnlimitedAmmo())
            return;
        if (this.Level == 0)
            return;

        if (!show)
        {
            if (this.ammoBarObj != null && this.ammoBarObj.activeSelf)
                this.ammoBarObj.SetActive(false);
            return;
        }

        if (this.HasUnlimitedAmmo() == false && this.Level > 0)
        {
            if (this.ammoBarObj == null)
            {
                EnsureAmmoBar();
            }
            else
            {
                this.ammoBarObj.SetActive(true);
            }
            if(this.HasAltMode())
                this.ammoBar.ShowModeIcon(AltModeParamData.IsAltMode(this.Dto));
            UpdateAmmoBar();
        }
    }

    /// <summary>
    /// Created together by EnsureAmmoBar and reused afterwards through SetActive.
    /// </summary>
    GameObject ammoBarObj;
    UIAmmoBar ammoBar;
    /// <summary>
    /// Instantiates the bar, gives it the same colour at min and max so the fill keeps one colour,
    /// parents it under the representation 50 units toward the camera, and sets a 999-second show
    /// duration.
    /// </summary>
    private void EnsureAmmoBar()
    {
        this.ammoBarObj = UnityEngine.GameObject.Instantiate(UIStatic.Instance.ammoBarPrefab) as GameObject;
        this.ammoBar = this.ammoBarObj.GetComponent<UIAmmoBar>();
        this.ammoBar.Initialize(false, true);
        //set ammo bar color to green
        this.ammoBar.minHealth = this.ammoBar.maxHealth = new Color(0.090f, 0.9f, 0.57f);
        this.ammoBar.transform.parent = this.Representation.transform;
        this.ammoBar.transform.localPosition = Vector3.zero - Vector3.forward * 50;
        this.ammoBar.showDuration = 999.0f;
    }
    /// <summary>
    /// Fill is current ammo over MaxAmmoCount: 3 rounds of 5 shows 0.6. The bar is created first if
    /// it does not exist yet.
    /// </summary>
    private void UpdateAmmoBar()
    {
        if (this.ammoBarObj == null)
        {
            EnsureAmmoBar();
        }
        if (this.ammoBar != null)
            this.ammoBar.Show((float)AmmoParamData.GetAmmoCount(this.Dto) / (float)this.MaxAmmoCount, true);
    }
    /// <summary>
    /// Replaces any earlier mode icon with one for the current mode, spawned unparented at the
    /// representation's position, and updates the ammo bar's mode icon for alt-mode buildings.
    /// </summary>
    private void ShowAttackMode()
    {
        if (this.attackModeIcon != null)
        {
            UnityEngine.Object.Destroy(attackModeIcon);
        }
        if (AltModeParamData.IsAltMode(Dto))
            this.attackModeIcon = ObjectPool.Instance.SpawnObject(GameData.Instance.vfxResource.IconAirGroundMode, this.Representation.transform.position, null);
        else
            this.attackModeIcon = ObjectPool.Instance.SpawnObject(GameData.Instance.vfxResource.IconGroundMode, this.Representation.transform.position, null);

        if (this.HasAltMode())
        {
            if (this.ammoBar == null)
            {
                EnsureAmmoBar();
            }
            this.ammoBar.ShowModeIcon(AltModeParamData.IsAltMode(this.Dto));
        }
    }

    /// <summary>
    /// isDisplayingTarget lets OnTargeted show only one indicator until DisableDisplayingTarget
    /// resets it.
    /// </summary>
    GameObject attackModeIcon;
    bool isDisplayingTarget = false;
    /// <summary>
    /// Places a target indicator at the building centre, half a grid high, pulled toward the camera
    /// by the representation depth plus 5 GridX, then plays its scale-out-and-in curve and links
    /// the fade to this building.
    /// </summary>
    public void OnTargeted()
    {
        if (isDisplayingTarget)
            return;

        GameObject indicator = Instantiate(World.Instance.TargetIndicator) as GameObject;
        Vector3 position = this.WorldCentre;
        position.y = TelreVo.Math.Isometric.GridY * 0.5f;
        Vector3 zoom = World.Instance.MainCamera.transform.forward * (Representation.depth + (TelreVo.Math.Isometric.GridX * 5f));
        indicator.transform.position = position - zoom;
        UIScaleCurve scaleCurve = indicator.GetComponent<UIScaleCurve>();
        scaleCurve.Preset = UIScaleCurve.ePreset.ScaleOutAndIn;
        scaleCurve.Play();
        UIFadeOut fade = indicator.GetComponent<UIFadeOut>();
        fade.attachedEntity = this;
        isDisplayingTarget = true;
    }
    public void DisableDisplayingTarget()
    {
        isDisplayingTarget = false;
    }
    /// <summary>
    /// Only general defences, traps, decos and guild forts show range circles; every other type
    /// returns without touching the display.
    /// </summary>
    public virtual void RefreshAttackRange()
    {
        if (type != eEntityTypeId.BTY_DEF_GENERAL && type != eEntityTypeId.BTY_DEF_TRAP && type != eEntityTypeId.BTY_OBS_DECO && type != eEntityTypeId.BTY_ARM_GUILDFORT)
        {
            return;
        }

        float fRange, fMinRange;

        // Guild forts use the trigger radius as their range and show no minimum range.
        if (type == eEntityTypeId.BTY_ARM_GUILDFORT)
        {
            //Guild forts has no valid attack range so we use the trigger radius here instead             
            fRange = GetTriggerRadius();
            fMinRange = 0f;
        }
        else
        {
            fRange = GetAttackRange();
            fMinRange = GetMinAttackRange();
        }
        
        World.Instance.EnableAttackRangeDisplay(true, WorldCentre, fRange);
        World.Instance.EnableMinAttackRangeDisplay(true, WorldCentre, fMinRange);
    }

    /// <summary>
    /// Enabling shows the move widget and hides the base tile and shadow; disabling resets the
    /// widget and shows them again.
    /// </summary>
    public void SetMoveWidget(bool enable)
    {
        if(enable)
            UIStatic.Instance.RequestMoveWidget(this, this.InGameUIAttachment.transform, false);
        else
            UIStatic.Instance.ResetMoveWidget();

        if(this.baseTile != null)
            baseTile.SetActive(!enable);
        if(this.shadowTile != null)
            shadowTile.SetActive(!enable);
    }
    /// <summary>
    /// Reverses OnSelected: stops animation, resets the sprite, hides range circles, the name label
    /// and the ammo bar, and in the player's own world also clears the arrows and widget, restores
    /// the tiles, collider height and sort priority.
    /// </summary>
    public override void OnDeselected()
    {
        base.OnDeselected();

        animation.Stop();
        Representation.ResetSprite();      
        
        // The range circles are also turned off for BTY_ARM_HERO, a type RefreshAttackRange never
        // turns them on for.
        if (type == eEntityTypeId.BTY_DEF_GENERAL || type == eEntityTypeId.BTY_DEF_TRAP || type == eEntityTypeId.BTY_OBS_DECO || type == eEntityTypeId.BTY_ARM_GUILDFORT || type == eEntityTypeId.BTY_ARM_HERO )
        {
            World.Instance.EnableAttackRangeDisplay(false, WorldCentre, 1f);
            World.Instance.EnableMinAttackRangeDisplay(false, WorldCentre, 0);
        }
		
		SetUIAttachment(UIStatic.eLabelType.Name, false);
        ShowAmmoBar(false);

		// With VisitFlag set, deselection stops here, matching the early return in OnSelected.
		if (World.Instance.VisitFlag)
        {
            return;
        }

		UIMoveArrows arrows = this.InGameUIAttachment.GetComponent<UIMoveArrows>();

		if (arrows != null)
		{
			arrows.bLeft.OnClick = null;
			arrows.bRight.OnClick = null;
			arrows.bUp.OnClick = null;
			arrows.bDown.OnClick = null;
		}
		UIStatic.Instance.ResetMoveWidget();

        if (null != baseTile)
        {
            baseTile.SetActive(true);
        }
        if (null != shadowTile)
        {
            shadowTile.SetActive(true);
        }

		// The collider goes back to normal height before the priority is refreshed.
		UpdateSelectionCollider(false);
        RefreshPriority();
    }
    /// <summary>
    /// Uses the event Data currently holds for this building.
    /// </summary>
    public void OnEventChanged()
    {
        OnEventChanged(data.FindEvent());

    }
    /// <summary>
    /// Updates animation and timer label when the building's event changes. Destroying always shows
    /// a zero timer with Idle and returns. Otherwise Active plays Busy and Constructing stops
    /// animation, then the label is set from the event.
    /// </summary>
    public override void OnEventChanged(EventDto eventDto) 
    {
        if (this.Dto.State == WorldEntityState.Destroying)
        {
            SetUIAttachment(UIStatic.eLabelType.Timer, true, 0, 0);
            PlayAnimation(TelreVo.Ninja.Animation.eAnimation.Idle);

            return;
        }

        if (this.Dto.State == WorldEntityState.Active)
        {
            this.PlayAnimation(TelreVo.Ninja.Animation.eAnimation.Busy);
        }
        else if (this.Dto.State == WorldEntityState.Constructing)
        {
            this.StopAnimation();
        }

        // With no event, Idle replaces Busy except for pure storage buildings, and the timer label
        // follows HasActionLabel.
        if (eventDto == null)
        {            
            if (!InventoryCommon.IsPureStorage(assetId,Level,GameData.Instance.data.BuildingFunctionData))
                PlayAnimation(TelreVo.Ninja.Animation.eAnimation.Idle);

			SetUIAttachment(UIStatic.eLabelType.Timer, HasActionLabel(), 0, 0);      
        }
        else
            SetUIAttachment(UIStatic.eLabelType.Timer, true, eventDto.TicksTrigger, eventDto.TicksStarted);        
    }
    /// <summary>
    /// Selling is decided entirely by Data.
    /// </summary>
    public override bool CanSell()
    {
        return this.data.CanSell();
    }
    /// <summary>
    /// The base sell runs first; only when Data accepts the sale is the building removed and a sell
    /// command queued at the current ticks.
    /// </summary>
    public override void OnSell()
    {
        base.OnSell();
        if(this.data.OnSell())
        {
            World.Instance.DestroyBuilding(this, false);
            World.Instance.QueueCommand(new TelreVo.Ninja.Game.ServiceModel.Dtos.BuildingSellCommandDto(this.Dto.Id), World.Instance.Clock.Ticks);
        }
    }
    public bool CanBoost()
    {
        return this.data.CanBoost();
    }
    /// <summary>
    /// Charges the boost cost in crystals first and returns false if the deduction fails. When Data
    /// then applies the boost, it plays a sound, queues a boost command carrying the cost, and
    /// refreshes the event label, main UI and boost effect.
    /// </summary>
    public bool OnBoostApplied(long ticksNow)
    {        
        int cost = this.data.GetBoostCost();

        // A negative amount through InventoryAdd is how costs are charged; the string names the
        // caller for the inventory change.
        bool deducted = this.data.InventoryAdd(eItemTypeId.ITY_CRYSTAL, -cost, "BuildingEntity_OnBoostApplied");
        if (!deducted)
        {
            return false;
        }

        var applied = this.data.OnBoostApplied(ticksNow);
        if (applied == true)
        {
            MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_CompRelic, WorldCentre);
            
            BuildingBoostCommandDto dto = new BuildingBoostCommandDto(Dto.Id, true, ticksNow );
            dto.Crystal = cost;
            World.Instance.QueueCommand(dto, ticksNow);

            OnEventChanged();
            UIMain.Instance.Refresh();         
            
            SetBoostVfx();
        }
        return applied;
    }
    /// <summary>
    /// Removal refreshes the event label and main UI but queues no command.
    /// </summary>
    public bool OnBoostRemoved(long ticksNow)
    {
        var applied = this.data.OnBoostRemoved(ticksNow);
        if(applied == true)
        {
            OnEventChanged();
            UIMain.Instance.Refresh();
        }

        return applied;
    }
    /// <summary>
    /// Restarts a clip only when it differs from the current one, so repeated calls keep the loop
    /// running; change_arrow_color also tints the move arrows.
    /// </summary>
    public void PlayCanMoveAnimation(bool canMove, bool change_arrow_color = false)
    {
        if (canMove == false)
        {
            if (this.animation.clip == null || animation.clip.name != this.badAnimationLoop.name)
            {
                this.animation.clip = this.badAnimationLoop;
                this.animation.Play();
            }
            if(change_arrow_color)
                UIStatic.Instance.OnIllegalMove();
        }
        else
        {
            if (animation.clip == null || animation.clip.name != this.selectedAnimationLoop.name)
            {
                this.animation.clip = this.selectedAnimationLoop;
                this.animation.Play();
            }
            if(change_arrow_color)
                UIStatic.Instance.OnLegalMove();
        }
    }
    /// <summary>
    /// The new position is valid when the collision map reports no overlap. The red or normal loop
    /// and arrow colour are shown to match, and the range circles follow the building for the four
    /// ranged types.
    /// </summary>
    public override bool OnTryMove(Vector3 newPosition)
    {
        base.OnTryMove(newPosition);
        bool isValid = World.Instance.mCollisionMap.IsCollided(this) == false;

        if (isValid == false)
        {
            if (this.animation.clip == null || animation.clip.name != this.badAnimationLoop.name)
            {
                this.animation.clip = this.badAnimationLoop;
                this.animation.Play();
            }
            UIStatic.Instance.OnIllegalMove();
        }
        else
        {
            if (animation.clip == null || animation.clip.name != this.selectedAnimationLoop.name)
            {
                this.animation.clip = this.selectedAnimationLoop;
                this.animation.Play();
            }
            UIStatic.Instance.OnLegalMove();
        }

        if (type == eEntityTypeId.BTY_DEF_GENERAL || type == eEntityTypeId.BTY_DEF_TRAP || type == eEntityTypeId.BTY_OBS_DECO || type == eEntityTypeId.BTY_ARM_GUILDFORT)
        {
            World.Instance.UpdateAttackRangePosition(WorldCentre);
            World.Instance.UpdateMinAttackRangePosition(WorldCentre);
        }

        return isValid;
    }

    /// <summary>
    /// Unbuilt buildings ignore damage. After the base applies it, a building counts as destroyed
    /// only when its health crossed from above zero to zero or below; a trap counts whenever its
    /// health is at or below zero.
    /// </summary>
    public override void OnDamage(Entity attacker, float hitPoints, GameObject hitVfxTemplate = null)
    {
        if (this.Level == 0)
            return;
        
        float oldHealth = Health.Amount;
        base.OnDamage(attacker, hitPoints, hitVfxTemplate);

        // Old 10 and 15 damage leaves -5, so destroyed; a non-trap already at 0 is not destroyed
        // again.
        bool isDstroyed = (Health.Amount <= 0f && oldHealth > 0);
        if(type == eEntityTypeId.BTY_DEF_TRAP)//traps are immediately  destroyed
            isDstroyed = Health.Amount <= 0f;
        if(isDstroyed)
        {
            // Self-destructive buildings, walls (BTY_DEF_BASE) and traps play a destroy effect and
            // deactivate; other buildings play damage, shake the camera and play a sound but stay
            // active.
            if (this.IsSelfDestructive() || type == eEntityTypeId.BTY_DEF_BASE || type == eEntityTypeId.BTY_DEF_TRAP)
            {
                #region destroy
                if (type == eEntityTypeId.BTY_DEF_BASE)
                    Representation.SpawnVfx(GameData.Instance.vfxResource.DefaultDestroyWall);
                else
                    Representation.SpawnVfx(GameData.Instance.vfxResource.DefaultDestroyTrap);

                gameObject.SetActive(false);
                #endregion
            }
            else
            {
                PlayAnimation(TelreVo.Ninja.Animation.eAnimation.Dmg);
                World.Instance.MainCamera.Shake(5f);
                MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.NULL, SFXResource.eEvent.Dmg), WorldCentre);
            }

            // Every destroyed building frees its collision cells and enters the destroyed state,
            // crediting the attacker.
            World.Instance.mCollisionMap.Clear(this);
            World.Instance.SetDestroyedState(this, attacker);
        }
    }

    /// <summary>
    /// Records the label flag in LabelSlot, then shows or hides the matching UI element; timer and
    /// startTimer are tick values. RepositionUI runs after every change, including for label types
    /// with no case here.
    /// </summary>
    public void SetUIAttachment(UIStatic.eLabelType type, bool enable, long timer = 0, long startTimer = 0, UIOkCancel.onClick ok = null, UIOkCancel.onClick cancel = null, TimerTimeoutCallback cb = null)
    {
        LabelSlot[(int)type] = enable;
		
		switch(type)
		{
			case UIStatic.eLabelType.Timer:
				if (enable)
				{
                    UIStatic.Instance.RequestTimer(this, InGameUIAttachment.transform, timer, startTimer, cb);
				}
				else
				{
                    UIStatic.Instance.CancelTimer(this);
				}
				break;
			case UIStatic.eLabelType.Name:
				if (enable)
				{
					UIStatic.Instance.buildingName.Show(this, InGameUIAttachment.transform);
				}
				else
				{				
					UIStatic.Instance.ResetBuildingName();
				}
				break;
			case UIStatic.eLabelType.OKCancel:
				if (enable)
				{
					UIStatic.Instance.okCancelOption.Show(this, InGameUIAttachment.transform, ok, cancel);
				}
				else
				{
					UIStatic.Instance.ResetOKCancel();
				}
				break;
		}
        UIStatic.Instance.RepositionUI(this);
    }

    /// <summary>
    /// Needs function data with a non-zero regenTotalSec. It starts a timer ending regenTotalSec
    /// from now that calls OnRegenerated, drops health to minimum and plays the damage animation:
    /// 60 seconds gives an end 600,000,000 ticks after the current clock.
    /// </summary>
    public virtual void SetRegenerateState()
    {
        BuildingFunctionData.Data funcData = GetBuildFuncData();
        if (funcData == null || funcData.regenTotalSec == 0)
            return;
        this.SetUIAttachment(UIStatic.eLabelType.Timer, true, World.Instance.Clock.Ticks + TimeSpan.FromSeconds(funcData.regenTotalSec).Ticks, World.Instance.Clock.Ticks, null, null, OnRegenerated);
        Health.SetMin();
        PlayAnimation(TelreVo.Ninja.Animation.eAnimation.Dmg);
        Representation.ClearStateVfx();
    }
    /// <summary>
    /// Reads InGameUIAttachment without a null check, so the attachment must exist.
    /// </summary>
    public override void RefreshPriority()
    {
        // Update the priority of the building UI
        // This shoud only be done once when a building is selected in order to elevate it above anything else
        // Or at the end of a move of a building
		base.RefreshPriority();
        InGameUIAttachment.RefreshPriority();
        if(null != baseTile)
            TelreVo.Math.Isometric.SetEntityBasePriority(baseTile.transform);
        
    }
    /// <summary>
    /// Unlike RefreshPriority, a missing UI attachment is tolerated here.
    /// </summary>
    public override void SetMaxPriority()
    {
        base.SetMaxPriority();

        if(InGameUIAttachment != null)
            InGameUIAttachment.SetMaxPriority();
    }
    /// <summary>
    /// Applies a triggered event to Data and reacts to the change. State and level are saved first
    /// so the before and after values can be compared. If Data rejects the event, it is only
    /// logged.
    /// </summary>
    public override void OnEvent(EventDto eventDto)
    {
        World world = World.Instance;
        WorldEntityState oldState = Dto.State;
        int oldLevel = Dto.Level;
        long now = world.Clock.Ticks;

        bool applied = data.OnEvent(now, eventDto.TicksTrigger);

        if (applied)
        {
            // Construction just finished, so SetDto rebuilds battle props, health and spell for
            // the new level; a first build from level 0 also records the structure type for
            // achievements and missions and checks unlocks.
            if (oldState == WorldEntityState.Constructing)
            {
                this.SetDto(Dto, Player.Instance.UserState.Dto);
                if(oldLevel == 0)
                {
                    var player = Player.Instance.UserState.Dto;
                    AchievementHelper.MakeStructureType(player.Progression, player.Achievement, type.ToString());
                    UIMain.Instance.mission.CheckAllType(PlayerMissionTypeId.PAT_BUILD_MAKE_STRUCTURE_TYPE_COUNT);
                    UIMain.Instance.mission.CheckAllType(PlayerMissionTypeId.PAT_BUILD_REPAIR_STRUCTURE);

                    UIMain.Instance.CheckNewlyUnlockedItems();
                }
            }

            // KeepEventFlag is set when the building stays Active across the event.
            if( oldState == WorldEntityState.Active && Dto.State == WorldEntityState.Active)
            {
                // Tell Production or Defence to wait is last received update to give it to em 
                // We don't need to replace it as its health has not been changed as it was only collecting
                // or reloading, not firing!
                this.KeepEventFlag = true;
            }
			
            // A level change runs the upgrade reaction and awards the level's build XP when it is
            // above zero.
            if ( oldLevel != Level)
            {
                OnUpgrade();
                BuildingFunctionData.Data funcData = GetBuildFuncData();
                if(funcData != null && funcData.buildXp > 0)
                {
                    Player.Instance.UserState.AwardXP(funcData.buildXp);
                }
                UIMain.Instance.mission.CheckAllType(PlayerMissionTypeId.PAT_BUILD_ENHANCE_STRUCTURE);
            }

            UIMain.Instance.UpdateAchievementCount();
            UIMain.Instance.Refresh();

        }
        else
        {
            UniversalLogger.LogInfo("OnEvent: Error in BuildingEntityCommon.OnEvent ");
        }
    }

    /// <summary>
    /// Tombs are always collectable with a zero amount; destroyed buildings never are; everything
    /// else asks Data with the current ticks and the cached function data.
    /// </summary>
    public override bool IsCanCollect(out float producedAmount)
    {
        if(type == eEntityTypeId.BTY_OBS_TOMB)
        {
            //must be able to collect even if there is no produced amount
            producedAmount = 0;
            return true;
        }

        if(IsDestroyed)
        {
            producedAmount = 0;
            return false;
        }


		World world = World.Instance;
        return data.IsCanCollect(world.Clock.Ticks, out producedAmount, GetBuildFuncData());
    }

    /// <summary>
    /// Reads the level-1 destroy reward pack of the plain or hero spectre and returns the item
    /// count of its first reward, or 0 when the pack has no rewards.
    /// </summary>
    protected int GetSpectreReward(bool is_hero)
    {
        GameDataCommon gameData = data.GetGameData();
        if (!is_hero)
        {
            BuildingFunctionData.Data buildFunc = gameData.BuildingFunctionData.Get(eEntityAssetId.BBS_SPECTRE, 1);
            RewardPackProperties properties = gameData.RewardPackData.GetProperties(buildFunc.destoryRewardID);
            if (properties.rewards.Count > 0)
            {
                return properties.rewards[0].itemNum;
            }
        }
        else
        {
            BuildingFunctionData.Data buildFunc = gameData.BuildingFunctionData.Get(eEntityAssetId.BBS_HERO_SPECTRE, 1);
            RewardPackProperties properties = gameData.RewardPackData.GetProperties(buildFunc.destoryRewardID);
            if (properties.rewards.Count > 0)
            {
                return properties.rewards[0].itemNum;
            }
        }
        return 0;
    }

    /// <summary>
    /// Collecting a tomb clears every spectre in the world at once. Each spectre gets the clear
    /// effect and floaty text; hero spectres show rainbow essence and the rest essence. Then every
    /// spectre is removed, resources are redistributed and one structure of this type is taken off
    /// the achievement count.
    /// </summary>
    protected void CollectSpectre()
    {
        World world = World.Instance;
        GameObject collectVfx = GameData.Instance.vfxResource.Get("Build/Vfx/Common/Clear_Spectre");
        int reward = GetSpectreReward(false);
        int hero_reward = GetSpectreReward(true);
        foreach (BuildingEntity spectre in world.SpectreBuildings)
        {
            if (collectVfx != null)
            {
                spectre.Representation.SpawnVfx(collectVfx);
            }
            if (spectre.assetId == eEntityAssetId.BBS_HERO_SPECTRE)
				UIStatic.Instance.SpawnFloatyText(spectre.InGameUIAttachment.transform, hero_reward, eItemTypeId.ITY_RAINBOWESSENCE);
			else
                UIStatic.Instance.SpawnFloatyText(spectre.InGameUIAttachment.transform, reward, eItemTypeId.ITY_ESSENCE);
        }
        MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.NULL, SFXResource.eEvent.ClearSpectre), TelreVo.Math.Isometric.WorldCentre);
        world.RemoveAllSpectreBuildings();
        
        // Call RedistributeResource to display changes on the Production Resource Cap UI!
        Player.Instance.MapState.RedistributeResource();

        //Decrease Achievement Count Structure
        AchievementHelper.RemoveStructureType(data.player.Progression, data.player.Achievement, type.ToString());
        UIMain.Instance.UpdateAchievementCount();
        UIMain.Instance.Refresh();
    }


    /// <summary>
    /// Full means the inventory of this building's produce type has reached the player's maximum.
    /// </summary>
    public override bool IsCollectTypeFull()
    {
        InventoryMax max = Player.Instance.UserState.InventoryMax;
        eItemTypeId productType = this.GetBuildFuncData().produceType;
        return InventoryHelper.IsResourceFull(productType, Player.Instance.UserState.Dto.Inventory, max);

    }

    /// <summary>
    /// Collects when something is collectable and either the resource is not full or the status
    /// popup for this building is open; in the full case Collect shows the cap message instead of
    /// collecting.
    /// </summary>
    public bool TryCollect()
    {
        if (IsCanCollect() == true)
        {
            if (!IsCollectTypeFull())
            {
                Collect();
                return true;
            }
            else
            {
                if(UIStatic.Instance.IsStatusActive(this))
                {
                    Collect();
                    return true;
                }
            }

        }
        return false;
    }

    /// <summary>
    /// Tombs go to CollectSpectre. When the resource is full, a cap message for the produce type is
    /// logged and any timer is cancelled. Otherwise Data collects, and feedback, the collect
    /// command and the UI refresh follow.
    /// </summary>
    public override void Collect()
    {
        World world = World.Instance;
        if (type == eEntityTypeId.BTY_OBS_TOMB)
        {
            CollectSpectre();
            return;
        }

        long now = world.Clock.Ticks;

        eItemTypeId produceType = GetBuildFuncData().produceType;
        if ( IsCollectTypeFull())
        {
            UITimer timer = UIStatic.Instance.GetTimer(this);
            eLocalizationId msgId = eLocalizationId.MSG_NULL;
            switch (produceType)
            {
                case eItemTypeId.ITY_GOLD_DUST:
                    msgId = eLocalizationId.MSG_GEN_RESOURCE_CAP_FULL_GOLDDUST;
                    break;
                case eItemTypeId.ITY_ESSENCE:
                    msgId = eLocalizationId.MSG_GEN_RESOURCE_CAP_FULL_ESSENCE;
                    break;
                case eItemTypeId.ITY_RAINBOWESSENCE:
                    msgId = eLocalizationId.MSG_GEN_RESOURCE_CAP_FULL_RAINBOW_ESSENCE;
                    break;
            }

            // Produce types outside the three listed keep MSG_NULL as the message.
            UIStatic.Instance.logger.LogError(GameData.Instance.data.Localization.Get(msgId));

            if (timer != null)
            {
                UIStatic.Instance.CancelTimer(this);
            }
            return;
        }

        // The inventory is read before and after CollectProduct, so the floaty text shows the real
        // change: 120 before and 170 after shows 50.
        InventoryDto inventoryDto = Player.Instance.UserState.Dto.Inventory;
        int beforeInventory = InventoryHelper.GetInventoryByProduceType(inventoryDto, produceType);


        bool isCompleted = data.CollectProduct(now, GetBuildFuncData());

        int afterProduced = InventoryHelper.GetInventoryByProduceType(inventoryDto, produceType) - beforeInventory;

        // The floaty text appears even when CollectProduct reports failure below.
        UIStatic.Instance.SpawnFloatyText(this.InGameUIAttachment.transform, afterProduced, produceType);

        // On failure no effect, event refresh or command follows.
        if (isCompleted == false)
        {
            //We did not update event trigger. It's a gamehacker!
            UniversalLogger.LogInfo("Cannot CollectProduct");
            return;
        }

        // Collection effect vfx and sfx
        GameObject collectVfx = null;
        switch (produceType)
        {
            case eItemTypeId.ITY_GOLD_DUST:
                collectVfx = GameData.Instance.vfxResource.Get("Game/Vfx/Stats/Gen_GetGoldDust");
                MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.NULL, SFXResource.eEvent.CollectGold), WorldCentre);
                break;
            case eItemTypeId.ITY_ESSENCE:
                collectVfx = GameData.Instance.vfxResource.Get("Game/Vfx/Stats/Gen_GetEssence");
                MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.NULL, SFXResource.eEvent.CollectEssence), WorldCentre);
                break;
            case eItemTypeId.ITY_RAINBOWESSENCE:
                collectVfx = GameData.Instance.vfxResource.Get("Game/Vfx/Stats/Gen_GetRainbowEss");
                MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.NULL, SFXResource.eEvent.CollectRainbowEssence), WorldCentre);
                break;
        }
        if (collectVfx != null)
        {
            Representation.SpawnVfx(collectVfx);
        }

        // Collecting plays the selection clip and refreshes the event label, because collecting
        // changes the building's event.
        this.animation.Play(selectedAnimation.name);
        this.OnEventChanged(data.FindEvent());
        
        // send command to the server
        BuildingCollectCommandDto dto = new BuildingCollectCommandDto(this.Dto.Id);
        // A mission id is attached only when this collection advanced a mission.
        PlayerMissionBaseId missionId = UIMain.Instance.mission.CollectResource(assetId);
        if (missionId != PlayerMissionBaseId.NULL)
        {
            dto.MissionId = missionId.ToString();
        }
        World.Instance.QueueCommand(dto, now);

        // Call RedistributeResource to display changes on the Production Resource Cap UI!
        Player.Instance.MapState.RedistributeResource();
        UIMain.Instance.Refresh();
    }
    public bool CanUpgrade()
    {
        return data.CanUpgrade();
    }
    /// <summary>
    /// When Data starts the upgrade, it spawns the upgrade effect for the next level, plays the
    /// build sound, removes the boost effect and requests a fairy if the ambient manager exists.
    /// </summary>
    public virtual bool OnStartUpgrade(long ticksNow)
    { 
        bool applied = data.OnStartUpgrade(ticksNow);
        if(applied)
        {
            GameObject upgVfx = GameData.Instance.vfxResource.GetStateVfx(assetId,Level + 1, VFXResource.eAnimationVfx.Upg);
            Representation.SpawnStateVfx(upgVfx);
            MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.NULL, SFXResource.eEvent.Build), WorldCentre);
            UIMain.Instance.Refresh();
            ClearBoostVfx();

            if (AmbientCharacterManager.Instance != null)
            {
                AmbientCharacterManager.Instance.OnUnitRequested(this, eEntityAssetId.CBS_CHAR_NPC_FAIRY);
            }
        }
        return applied;
    }
    /// <summary>
    /// Runs after a level change. It unlocks titles, refreshes inventory limits and resource
    /// distribution, rebuilds the start visuals and boost effect, and plays the
    /// construction-complete effect for level 1 or the upgrade-complete effect otherwise.
    /// </summary>
    protected override void OnUpgrade()
    {
        base.OnUpgrade();
        int unlockedTitle = PlayerDtoHelper.UnlockTitleOnUpgrade(type, data.player, GameData.Instance.data);

        if (unlockedTitle > 0)
        {
            Player.Instance.UserState.Dto.NewUnlockedTitleCount += unlockedTitle;
            Player.Instance.UserState.CheckUnlockedTitles();
        }
        Representation.ClearStateVfx();
        Player.Instance.UserState.RefreshInventoryMax();

        // Call RedistributeResource to display changes on the Production Resource Cap UI!
        Player.Instance.UserState.RedistributeResource();

        InitializeVisualStartState(false);
        SetBoostVfx();
        MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.NULL, SFXResource.eEvent.Upgrade), WorldCentre);
        if (Level == 1)
        {
            Representation.SpawnVfx(GameData.Instance.vfxResource.DefaultConstructionComplete);
        }
        else
        {
            Representation.SpawnVfx(GameData.Instance.vfxResource.DefaultUpgradeComplete);
        }        
        // A selected building is deselected and reselected so its command buttons match the new
        // level; the name label is shown again if its slot is still set.
        if(UIMain.Instance.GetCurrentBuilding() == this)
        {
            UIMain.Instance.OnSelectBuilding(null);
            UIMain.Instance.OnSelectBuilding(this);
            if(LabelSlot[(int)UIStatic.eLabelType.Name] == true)
                SetUIAttachment(UIStatic.eLabelType.Name, true);
        }
        UIMain.Instance.Refresh();
    }

    /// <summary>
    /// Works only during construction. It charges the crystal amount the caller passes, queues a
    /// finish-now command with that amount and any mission for the next level, completes the event
    /// locally, and logs a message with the building name.
    /// </summary>
    public void FinishUpgradeNow(long ticksNow, int crystal)
    {
        if(data.entity.State != WorldEntityState.Constructing)
        {
            return;
        }

        bool deducted = this.data.InventoryAdd(eItemTypeId.ITY_CRYSTAL, -crystal, "BuildingEntity_FinishUpgradeNow");
        if(!deducted)
        {
            return;
        }

        BuildingFinishUpgradeNowCommandDto dto = new BuildingFinishUpgradeNowCommandDto(Dto.Id);
        dto.Crystal = crystal;
        PlayerMissionBaseId missionId =
            UIMain.Instance.mission.BuildCompleteNow(assetId, Level + 1);
        if (missionId != PlayerMissionBaseId.NULL)
        {
            dto.MissionId = missionId.ToString();
        }
        World.Instance.QueueCommand(dto, World.Instance.Clock.Ticks);

        // Completion runs locally after the command is queued, through the same OnEvent path as a
        // natural finish.
        OnFinishNow(ticksNow);
        var buildingProperties = data.GetBuildingProp();
        if (buildingProperties != null)
        {
            var localization = GameData.Instance.data.Localization;
            string msg = localization.Get(eLocalizationId.MSG_GEN_UPGRADE_FINISH_NOW) + string.Empty + localization.Get(buildingProperties.Name);
            UIStatic.Instance.logger.LogInfo(msg);
        }
    }

    /// <summary>
    /// True only while the building is under construction.
    /// </summary>
    public virtual bool CanFinishNow()
    {
        return this.data.entity.State == WorldEntityState.Constructing;
    }
    protected virtual void OnFinishNow(long ticksNow)
    {
        data.InvalidateEvent();
        EventDto finishNow = new EventDto(ticksNow, this.Dto.Id, ticksNow);
        OnEvent(finishNow);
    }
    /// <summary>
    /// Charges the speed-up price for the time left before the pending event triggers, after Data's
    /// multiplier. Returns false without charging when no event exists.
    /// </summary>
    protected bool DeductFinishNowCost(long ticksNow)
    {
        EventDto eventDto = data.FindEvent();
        if (eventDto == null)
        {
            return false;
        }

        int cost = TelreVo.Ninja.Game.Shared.CrystalHelper.CalculateSpeedupCost(
            ticksNow, eventDto.TicksTrigger);
        cost = data.ApplySpeedupCostMultiplier(cost);
        return data.InventoryAdd(eItemTypeId.ITY_CRYSTAL, -cost, "BuildingEntity_DeductFinishNowCost");
    }
    /// <summary>
    /// State effects are cleared even when Data rejects the cancel. A cancelled build at level 0
    /// removes the building, since it never existed at a real level.
    /// </summary>
    public virtual bool OnCancel(long ticksNow)
    {
        bool applied = data.OnCancel(ticksNow);

        Representation.ClearStateVfx();
        
        if(applied == true && this.Dto.Level == 0)
        {
            World.Instance.DestroyBuilding(this, false);
        }

        return applied;
    }

    /// <summary>
    /// Deselects and reselects the building only when it is the current selection, so its command
    /// buttons are rebuilt.
    /// </summary>
    public void RefreshCommandButtons()
    {
        if (UIMain.Instance.GetCurrentBuilding() == this)
        {
            UIMain.Instance.OnSelectBuilding(null);
            UIMain.Instance.OnSelectBuilding(this);
        }
    }

    /// <summary>
    /// After Data switches the mode, it shows the mode icon, rebuilds the active spell and range
    /// circles for the new mode, and queues a switch command at the current ticks.
    /// </summary>
    public virtual bool OnSwitchMode()
    {
        bool applied = data.OnSwitchMode();
        if (!applied)
        {
            return false;
        }

        this.ShowAttackMode();
        SetupActiveSpell();
        RefreshAttackRange();
        World.Instance.QueueCommand(new TelreVo.Ninja.Game.ServiceModel.Dtos.BuildingSwitchModeCommandDto(Dto.Id, World.Instance.Clock.Ticks), World.Instance.Clock.Ticks);

        return true;
    }
    /// <summary>
    /// Inactive or destroyed buildings skip updates. A behaviour is attached only once: when none
    /// exists, a spell is set and the building is not under construction.
    /// </summary>
    public override void SimulationUpdate(float dt)
    {
        if(this.gameObject.activeSelf == false || this.IsDestroyed)
            return;

        base.SimulationUpdate(dt);//this method performs attack as well
        
        if(Behaviour == null && ActiveSpell != null && !IsDestroyed && this.Dto.State != WorldEntityState.Constructing)
        {                
            // Stealth buildings spring when something enters the trigger radius; decos get an AOE
            // attack only if CanDecoAttack allows it; every other building attacks targets. A deco
            // that cannot attack stays without a behaviour and is checked again next update.
            if((BattleProps.attributes & TelreVo.Ninja.Game.Shared.EntityFlag.stealth) > 0)
            {
                SetBehaviour(TelreVo.EntityBehaviours.SpringTrap(this, GetTriggerRadius()));
            }
	        else if( this.type == eEntityTypeId.BTY_OBS_DECO )
	        {
		        // This is AOE type of Defence
                if (this.CanDecoAttack()) 
		        {
                    SetBehaviour(new TelreVo.AOEAttack(this));
                }
	        }
            else
            {
                SetBehaviour(TelreVo.EntityBehaviours.AttackTargets(this));
            }
        }

    }
    /// <summary>
    /// Only the three rating decos can attack. In PVE and sandboxoffline they always can; elsewhere
    /// their level-1 unlock requirement must be met.
    /// </summary>
    public bool CanDecoAttack()
    {
        if (this.assetId == eEntityAssetId.BBS_RATING_AOI_DECO00_CHAMPION ||
            this.assetId == eEntityAssetId.BBS_RATING_AOI_DECO00_HIGHWARLORD ||
            this.assetId == eEntityAssetId.BBS_RATING_AOI_DECO00_WARLORD)
        {
            if (World.Instance.mode == World.eMode.PVE || World.Instance.mode == World.eMode.sandboxoffline)
                return true;
            var levelProp = this.data.GetBuildingLevelProp(1);
            if (levelProp != null)
                return this.data.CanUnlock(levelProp);
        }
        return false;
    }
    /// <summary>
    /// For the five non-battle rating decos whose level-1 unlock is not met on the player's map,
    /// the first direct child whose name contains "AOE" and that carries a ParticleSystem is
    /// deactivated.
    /// </summary>
    private void UpdateDecoNonBattleVfx()
    {
        if (this.assetId == eEntityAssetId.BBS_RATING_AOI_DECO00_GRUNT ||
            this.assetId == eEntityAssetId.BBS_RATING_AOI_DECO00_GUARD ||
            this.assetId == eEntityAssetId.BBS_RATING_AOI_DECO00_KNIGHT ||
            this.assetId == eEntityAssetId.BBS_RATING_AOI_DECO00_LEGIONNAIRE ||
            this.assetId == eEntityAssetId.BBS_RATING_AOI_DECO00_CENTURION)
        {
            var buildingProp = GameData.Instance.data.BuildingData.GetProperties(this.assetId);
            if (buildingProp == null)
                return;
            var levelProp = buildingProp.GetLevelData(1);
            if (levelProp != null &&
                !PlayerDtoHelper.CanUnlock(Player.Instance.MapState.Dto, World.Instance.Dto,
                levelProp.unlockReqType, levelProp.unlockReqValue))
            {
                foreach (Transform child in this.transform)
                {
                    if (child.name.Contains("AOE"))
                    {
                        var particleComp = child.gameObject.GetComponent<ParticleSystem>();
                        if (particleComp != null)
                        {
                            child.gameObject.SetActive(false);
                            break;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Regeneration lasts while health is below full or the damage animation is still showing.
    /// </summary>
    public bool IsRegenerating()
    {
        return Health.IsFull == false || this.Representation.AnimationId == TelreVo.Ninja.Animation.eAnimation.Dmg;
    }
    /// <summary>
    /// While the damage animation shows, normal visuals return once the regen timer has less left
    /// than a fixed share of regenTotalSec. The destroyRecovery flag keeps the running timer: 90
    /// seconds at 25% truncates to 22, so visuals return with under 22 seconds left.
    /// </summary>
    public override void TickUpdate(float dt)
    {
        base.TickUpdate(dt);
        if(this.IsRegenerating())
        {
            if(this.Representation.AnimationId == TelreVo.Ninja.Animation.eAnimation.Dmg)
            {
                //stop showing damanged state UI
                UITimer uiTimer = UIStatic.Instance.GetTimer(this);
                if (uiTimer != null && uiTimer.GetLeftSec() < (int)(GetBuildFuncData().regenTotalSec * (GameDefinitions.DEF_GENERAL_BUILD_REPAIR_NO_SHOW_DMG_PERCENT / 100f)))
                {
                    InitializeVisualStartState(true);
                    RefreshSpriteOffset();
                }
            }
            
        }
        Representation.SimulationUpdate(dt);
    }
    /// <summary>
    /// Base buildings cannot be cleared; subclasses may override this.
    /// </summary>
    public virtual bool CanClear()
    {
        return false;
    }
    /// <summary>
    /// Unbuilt buildings read properties from the static building table. Info is shown only when a
    /// description id exists and its localized text is not the literal "Null".
    /// </summary>
    public bool CanDisplayInfo()
    {
        BuildingProperties prop = this.data.GetBuildingProp();
        if (this.Level == 0)
            prop = GameData.Instance.data.BuildingData.GetProperties(this.assetId);
        if(prop == null)
            return false;
        eLocalizationId desc = prop.Desc;
        
        return desc != eLocalizationId.NULL && desc != eLocalizationId.MSG_NULL && GameData.Instance.data.Localization.Get(desc) != "Null";
    }
    /// <summary>
    /// Converts the table's grid radius to world units: a triggerRadius of 3 gives 3 × GridX; 0
    /// when there is no function data.
    /// </summary>
    public float GetTriggerRadius()
    {
        BuildingFunctionData.Data func = GetBuildFuncData();
        if(func == null)
            return 0;

        return func.triggerRadius * TelreVo.Math.Isometric.GridX;
    }
    /// <summary>
    /// Traps use their trigger radius. Other types read the base or alt-mode spell: decos use the
    /// spell radius, and the rest use maxHitRange for the spell level, treating 0 or int.MaxValue
    /// as no range.
    /// </summary>
    public float GetAttackRange()
    {
        BuildingFunctionData.Data func = this.GetBuildFuncData();
        if(func == null)
            return 0;

        if(this.type == eEntityTypeId.BTY_DEF_TRAP)
        {
            return func.triggerRadius * TelreVo.Math.Isometric.GridX;
        }

        eSpellId spellId = func.spellBaseID;
        int spellLevel = func.spellBaseLv;
        if (AltModeParamData.IsAltMode(this.Dto))
        {
            spellId = func.altSpellBaseID;
            spellLevel = func.altSpellBaseLv;
        }

        SpellProperties spell_data = GameData.Instance.data.SpellData.GetProperties(spellId);
        if (spell_data == null)
        {
            return 0;
        }

        if (this.type == eEntityTypeId.BTY_OBS_DECO)
		{
			return spell_data.radius * TelreVo.Math.Isometric.GridX;
		}

        SpellLevelProperties data = spell_data.levelProps[spellLevel];

        int rangeVal = (int)data.maxHitRange;        
        // The check truncates but the return keeps the fraction: 5.5 passes and returns 5.5 ×
        // GridX, while 0.5 truncates to 0 and returns 0.
        if (rangeVal != 0 && rangeVal != int.MaxValue)
        {
            float rangeMultiplier = 1;

            // Only general defences scale their range by decoration influence on the map rating.
            if(type == eEntityTypeId.BTY_DEF_GENERAL)
                rangeMultiplier = DecorationHelper.GetRangeInfluenceMultiplier(this.Dto, GameData.Instance.data, Player.Instance.MapState.Dto.RatingReadOnly);

            return data.maxHitRange * TelreVo.Math.Isometric.GridX * rangeMultiplier;
        }

        return 0;
    }

    /// <summary>
    /// Traps and decos have no minimum range. The returned value is truncated to a whole number: a
    /// minHitRange of 2.7 gives 2 × GridX.
    /// </summary>
    public float GetMinAttackRange()
    {
        if(this.type == eEntityTypeId.BTY_DEF_TRAP)
        {
            return 0;
        }
        BuildingFunctionData.Data func = this.GetBuildFuncData();
        if (func == null)
        {
            return 0;
        }

        eSpellId spellId = func.spellBaseID;
        int spellLevel = func.spellBaseLv;
        if (AltModeParamData.IsAltMode(this.Dto))
        {
            spellId = func.altSpellBaseID;
            spellLevel = func.altSpellBaseLv;
        }

        var spell_data = GameData.Instance.data.SpellData.GetProperties(spellId);
        if(spell_data == null)
        {
            return 0;
        }

        if (this.type == eEntityTypeId.BTY_OBS_DECO)
        {
            return 0f;
        }

        var data = spell_data.levelProps[spellLevel];
        int rangeVal = (int)data.minHitRange;
        if (rangeVal != 0 && rangeVal != int.MaxValue)
        {
            return (rangeVal * TelreVo.Math.Isometric.GridX);
        }

        return 0;
    }

    /// <summary>
    /// Called when the regen timer ends. It restores full health, rebuilds visuals and boost
    /// effect, and redistributes resources for pure storage buildings other than the Tree of Life.
    /// </summary>
    protected virtual void OnRegenerated(Entity entity)
    {
        Health.SetMax();
        InitializeVisualStartState(false);
        SetBoostVfx();

        if (assetId != eEntityAssetId.BBS_TREE_OF_LIFE && InventoryCommon.IsPureStorage(assetId,Level, GameData.Instance.data.BuildingFunctionData))
            Player.Instance.UserState.RedistributeResource();
    }

    /// <summary>
    /// A building with a zero collision footprint in both directions does not block movement.
    /// </summary>
    public bool CanWalkThrough()
    {
        return mCollisionSizeX == 0 && mCollisionSizeZ == 0;
    }
    /// <summary>
    /// When Data accepts the build, it plays Idle with the level-1 construction effect and build
    /// sound. A Fairy's Nest notifies the ambient manager, and a fairy is requested when the next
    /// level has a non-zero build time.
    /// </summary>
    public virtual bool OnBuild(long ticksNow)
    {
        bool applied = data.OnBuild(ticksNow);
        if(applied == true)
        {
            GameObject constVfx = GameData.Instance.vfxResource.GetStateVfx(assetId, 1, VFXResource.eAnimationVfx.Constr);
            PlayAnimation(TelreVo.Ninja.Animation.eAnimation.Idle);
            Representation.SpawnStateVfx(constVfx);
            MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.NULL, SFXResource.eEvent.Build), WorldCentre);

            if (AmbientCharacterManager.Instance != null)
            {
                if (assetId == eEntityAssetId.BBS_FAIRYS_NEST)
                {
                    AmbientCharacterManager.Instance.OnBuildingPlaced();
                }

                var levelData = this.data.GetBuildingLevelProp(Level + 1);
                if (levelData != null && levelData.TotalBuildTimeSecs != 0)
                {
                    AmbientCharacterManager.Instance.OnUnitRequested(this, eEntityAssetId.CBS_CHAR_NPC_FAIRY);
                }
            }
        }

        return applied;
    }
    /// <summary>
    /// Movable when the building table allows moving and the building is not in TraveRemoving.
    /// </summary>
    public bool CanMove()
    {
        return data.GetBuildingProp().NoMove == false
            && this.Dto.State != WorldEntityState.TraveRemoving;
    }
    /// <summary>
    /// Passes the table's base HP and the base HP scaled by decoration influence to Health.Set:
    /// 1000 with a multiplier of 1.2 passes 1000 and 1200. Needs non-null function data.
    /// </summary>
    void CalculateHealth()
    {
        BuildingFunctionData.Data data = this.GetBuildFuncData();
        float healthMultiplier = DecorationHelper.GetHealthInfluenceMultiplier(this.Dto, GameData.Instance.data, this.data.player.RatingReadOnly);
        
        Health.Set(data.buildBaseHP, data.buildBaseHP * healthMultiplier, IsRegenerating());
	}

    /// <summary>
    /// Influence only changes health and hit ranges for built levels.
    /// </summary>
    public virtual void OnInfluenceChanged()
    {
        if(Level > 0)
        {
            CalculateHealth();
            UpdateHitRanges();
        }
    }

    public bool HasAltMode()
    {
        return this.data.HasAltMode();
    }
    public bool HasUnlimitedAmmo()
    {
        return this.data.HasUnlimitedAmmo();
    }
    /// <summary>
    /// Checks reload, charges the reload cost in its pay type, then applies the reload in Data.
    /// Each step returns false on failure. On success it copies the ammo count from the DTO, queues
    /// a reload command and refreshes the bar.
    /// </summary>
    public bool OnReload()
    {
        if(!this.data.CanReload())
            return false;
        bool deducted = this.data.InventoryAdd(this.data.GetReloadPayType(),-this.data.GetReloadCost(),"BuildingEntity_OnReload");
        if(!deducted)
            return false;
        bool reloaded = this.data.OnReload();
		if(!reloaded)
        	return false;
        this.AmmoCount = AmmoParamData.GetAmmoCount(this.Dto);
        BuildingReloadCommandDto dto = new BuildingReloadCommandDto(this.Dto.Id, World.Instance.Clock.Ticks);
        World.Instance.QueueCommand(dto, World.Instance.Clock.Ticks);
        this.UpdateAmmoBar();
        return true;
	}

	/// <summary>
	/// Controls whether the timer label shows when there is no event and in the Destroyed state;
	/// false here, overridable.
	/// </summary>
	protected virtual bool HasActionLabel()
	{
		return false;
	}
	/// <summary>
	/// Target flags go back to their defaults before the alt-mode check, so switching out of alt
	/// mode restores them. Needs non-null function data, which SetDto guarantees before calling it.
	/// </summary>
	public void SetupActiveSpell()
	{
		var funcData = GetBuildFuncData();
        eSpellId spellId = funcData.spellBaseID;
        int spellLevel = funcData.spellBaseLv;
        BattleProps.targetFlags = BattleProps.defaultTargetFlags;
        if (AltModeParamData.IsAltMode(this.Dto))
        {
            spellId = funcData.altSpellBaseID;
            spellLevel = funcData.altSpellBaseLv;
            BattleProps.targetFlags = BattleProps.altTargetFlags;
        }
        ActiveSpell = TelreVo.Spell.Create(GameData.Instance.data.SpellData,spellId, spellLevel, this);
	}
    #endregion
}
