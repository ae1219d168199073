/*
 * Provides the base component for objects placed on the isometric grid. A server DTO is the source
 * of game-logic state, and positions are turned into grid cells and a footprint centre. The
 * component also tracks health, a primary and a secondary spell, cached hit ranges, one active
 * visual effect and levitation. Awake creates a local default DTO and caches the transform.
 * Initialize must run next: it creates Notify, Health and SpellInfluence, places the entity from
 * the DTO grid cell and initialises Representation, and all of these are used by later calls. Each
 * simulation tick advances the behaviour, then the spells scaled by attack speed, then the spell
 * affectors. Damage passes through SpellInfluence before it reaches Health and Notify.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Animation;
using TelreVo.Math;
using TelreVo.PathFinding;
using Behaviour = TelreVo.Behaviour;

public class Entity : MonoBehaviour
{
    /// <summary>
    /// Locator name that GetProjectilePoint asks Representation to resolve into a world position.
    /// </summary>
    protected const string ProjLocId = "projectilePoint";

    public BattleProperties BattleProps;

    /// <summary>
    /// Reads through to the current DTO, so the id follows whatever object OnReplicate or
    /// Initialize last assigned.
    /// </summary>
    public string Uid { get { return this.Dto.Id; } }

    public int GridX { get; private set; }
    public int GridZ { get; private set; }
    public int GridCentreX { get; private set; }
    public int GridCentreZ { get; private set; }
    public Vector3 WorldCentre { get; private set; }
    /// <summary>
    /// Level lives in the DTO; the setter writes into the DTO object currently held, not into a
    /// field of the entity.
    /// </summary>
    public int Level { get { return this.Dto.Level; } protected set { this.Dto.Level = value; } }

    /// <summary>
    /// Assigned from outside and invoked by HasTargetInRange, so it must be set before that is
    /// called; IsInRangeBoundingBox and IsInRangeCircle both match this signature.
    /// </summary>
    public Func<Entity, bool> IsInRange;

    private GameObject CurrentOnHitVfx = null;

    public bool IsDestroyed
    {
        // Destroyed means health is exactly zero; OnDamage clamps each hit to the remaining amount
        // so a lethal hit lands on zero. Indestructible entities never count as destroyed.
        get { return this.Health.Amount == 0 && !this.Indestructable; }
    }
    public EntityHealth Health { get; protected set; }

    public int AmmoCount { get; set; }
    /// <summary>
    /// Full ammo from the DTO minus what remains; e.g. a DTO allowing 10 with AmmoCount 7 gives 3
    /// used.
    /// </summary>
    public int UsedAmmoCount { get { return AmmoParamData.GetAmmoCount(this.Dto) - this.AmmoCount; } }
    public int MaxAmmoCount { get; set; }

    public List<SpellImmunity> SpellImmunities { get; set; }
    public bool Indestructable { get; protected set; }
    public bool CanLevitate { get; set; }

    public bool IsLevitating { get; set; } // use by building only, if it's levitating, it would be not over barrier
    public bool IsOverBarrier { get; set; }

    private float LevitateTimer { get; set; }
    private GameObject LevitateVfx { get; set; }

    public Entity Target { get; set; }
    public Entity FinalTarget { get; set; }
    public int OwnerId { get; set; }
    public bool IsSelected { get; set; } // mark if entity is selected
    public SearchPriority PathSearchPriority { get; set; }

    public Vector3 WorldPosition
    {
        get { return mCacheTransform.position; }
        // The setter keeps every derived position in step: the transform, WorldCentre from the
        // footprint offset, the grid cell of the corner, the grid cell of the centre, and the x/z
        // of groundPosition.
        set
        {
            mCacheTransform.position = value;
            this.WorldCentre = value + this.mWorldCentreOffset;

            int newX, newZ;
            Isometric.WorldToGrid(value.x, value.z, out newX, out newZ);
            this.GridX = newX;
            this.GridZ = newZ;

            Isometric.WorldToGrid(this.WorldCentre.x, this.WorldCentre.z, out newX, out newZ);
            this.GridCentreX = newX;
            this.GridCentreZ = newZ;

            // Only x and z are copied; groundPosition.y is never written, so GroundPosition always
            // reports height 0.
            this.groundPosition.x = value.x;
            this.groundPosition.z = value.z;
        }
    }

    public Vector3 GroundPosition
    {
        get { return groundPosition; }
        set
        {
            // Keeps the transform's current height, so a ground move does not cancel levitation
            // height; otherwise this matches the WorldPosition setter.
            value.y = mCacheTransform.position.y;
            mCacheTransform.position = value;
            this.WorldCentre = value + this.mWorldCentreOffset;

            int newX, newZ;
            Isometric.WorldToGrid(value.x, value.z, out newX, out newZ);
            this.GridX = newX;
            this.GridZ = newZ;

            Isometric.WorldToGrid(this.WorldCentre.x, this.WorldCentre.z, out newX, out newZ);
            this.GridCentreX = newX;
            this.GridCentreZ = newZ;

            this.groundPosition.x = value.x;
            this.groundPosition.z = value.z;
        }
    }

    private Vector3 groundPosition;

    private Vector3 _mWorldCentreOffset;

    /// <summary>
    /// Setting the offset re-derives WorldCentre at once from the cached transform, so
    /// mCacheTransform must already be set by Awake.
    /// </summary>
    protected Vector3 mWorldCentreOffset
    {
        get { return _mWorldCentreOffset; }
        set
        {
            _mWorldCentreOffset = value;
            this.WorldCentre = mCacheTransform.position + value;
        }
    }

    public eEntityAssetId assetId;
    public eEntityTypeId type;
    public eItemTypeId itemType;

    protected Transform mCacheTransform = null;

    public GameObject VfxActive { get; private set; }
    public GameObject VfxActiveTemplate { get; private set; }
    public int mGroundSizeX;
    public int mGroundSizeZ;
    public int mCollisionSizeX;
    public int mCollisionSizeZ;
    /// <summary>
    /// These four caches hold hit ranges in world units and their squares. UpdateHitRanges fills
    /// them, and they stay 0 until an active spell with level properties is set.
    /// </summary>
    private float minWorldHitRange = 0;
    private float maxWorldHitRange = 0;
    private float minWorldHitRange2 = 0;
    private float maxWorldHitRange2 = 0;

    /// <summary>
    /// Read and cleared in one step by CheckAndResetEventFlowFlag.
    /// </summary>
    protected bool KeepEventFlag = false;

    // Ability Fields
    protected float mBaseAttackAnimationSpeed = 1.0F;
    public float baseAttackAnimationSpeed { get { return mBaseAttackAnimationSpeed; } }
    /// <summary>
    /// Influence is a percentage change from 1, clamped at zero; e.g. an influence of -200 gives
    /// -1, clamped to 0, which freezes spell timers in SimulationUpdate.
    /// </summary>
    public float AttackSpeedMultiplier { get { return Mathf.Max(1 + ( SpellInfluence.AttackSpeedInfluence / 100), 0); } }
    public float MoveSpeedMultiplier
    {
        get
        {
            // A move-disable effect overrides any speed influence.
            if(SpellInfluence.MoveDisabled)
                return 0;
            else
                return Mathf.Max(1 + (SpellInfluence.MoveSpeedInfluence / 100), 0);
        }
    }
    public float SpellDamageMultipllier { get { return Mathf.Max(1 + (SpellInfluence.SpellDamageInfluence / 100), 0); } }
    public bool StealthMode { get; set; } // only battle entity can use this
    public float LevitateSpeed
    {
        get { return _LevitateSpeed; }

        set { _LevitateSpeed = value; }
    }
    /// <summary>
    /// Caps height while rising and divides the easing terms in UpdateLevitation, so it must not be
    /// zero.
    /// </summary>
    public float LevitateMaxHeight = 50;
    private float _LevitateSpeed = 200;

    public Transform ShadowSprite { get; set; }

    // The dto being used for game logic (i.e. targeting, range calc, etc)
    public WorldEntityDto Dto { get; set; }
    
    /// <summary>
    /// Builds a level-1 idle DTO at the grid cell under the transform, with asset id and type
    /// stored as enum names.
    /// </summary>
    public virtual WorldEntityDto CreateDefaultDto(string id)
    {
        var dto = new WorldEntityDto();
        dto.Level = 1;
        dto.Id = id;
        dto.State = WorldEntityState.Idle;
        dto.Param = null;        
        Vector3 worldPos = this.transform.position;        
        dto.GridX = Isometric.WorldToGridX(worldPos.x);
        dto.GridZ = Isometric.WorldToGridZ(worldPos.z);
        dto.AssetId = this.assetId.ToString();
        dto.AssetType = this.type.ToString();
        return dto;
    }

    // Active behaviour that the entity employ in current game state
    public Behaviour Behaviour { get; private set; }
    /// <summary>
    /// The previous behaviour is aborted before it is replaced; passing null just stops the current
    /// one.
    /// </summary>
    public void SetBehaviour(Behaviour behaviour) {
        if(Behaviour!=null) Behaviour.Abort();
        Behaviour = behaviour;
    }
    
	// This is called on a dto update. We keep the dto up-to-date so our game logic (i.e. range calc, targeting, etc) can be based off on the dto.
    public virtual void OnReplicate(WorldEntityDto serverData) {
        // Swaps in the server copy and restarts the hit counter used by IsHitCountReachedMax.
        Dto = serverData;
        this.HitCount = 0;
    }

	// Use this for initialization
	protected virtual void Awake()
	{
        // Three flags, allocated here so they exist before Initialize.
        LabelSlot = new bool[3];

        // Create a default dto if one does not exist
        if(Dto == null) Dto = CreateDefaultDto("local");  

        // The WorldPosition, GroundPosition and mWorldCentreOffset setters all read this cached
        // transform.
        mCacheTransform = this.transform;
	}

    /// <summary>
    /// Initialize dto with incoming serverData
    /// </summary>
    public virtual void Initialize(WorldEntityDto serverData)
    {
        // create notify
        Notify = new EntityNotify(this);

        // If health doesn't exist, create it from prefab
        if(Health==null) Health = new EntityHealth(this, UIStatic.Instance.healthBarPrefab);
        // Health is created only once, so a re-initialised entity keeps the same health object and
        // re-runs its Initialize.
        Health.Initialize();
        // A fresh influence object each time, so affectors from an earlier life are not carried
        // over.
        SpellInfluence = new EntitySpellInfluence(this);
        Dto = serverData;
        this.HitCount = 0;

        // Initialize spell fields
        AmmoCount = AmmoParamData.GetAmmoCount(serverData);
        
        // The offset is half the ground footprint; e.g. a 3x3 footprint puts the centre 1.5 cells
        // in on each axis. It is set before WorldPosition so the grid-centre cell uses the new
        // offset.
        mWorldCentreOffset = new Vector3(mGroundSizeX * 0.5F * Isometric.GridX, 0, mGroundSizeZ * 0.5F * Isometric.GridZ);
        this.WorldPosition = Isometric.GridToWorld(Dto.GridX, Dto.GridZ);     

        Representation.Initialize();

        ShadowSprite = mCacheTransform.FindChild("Shadow");
        if(ShadowSprite != null)
            Isometric.SetShadowPriority(ShadowSprite);
    }

    /// <summary>
    /// Runs from OnDamage when health reaches zero; the base only raises the notification.
    /// </summary>
    protected virtual void OnObjectDestroyed()
    {
        Notify.SendOnDestroyed();
    }

	// Called before running the first frame
	protected virtual void Start()
	{
	}

    // Called outside of simulation + events, used to update client side information (e.g. animation)
    public virtual void TickUpdate(float dt)
    {
        
    }

    // Called when the simulation is updated
    public virtual void SimulationUpdate(float dt) {
        
        // Update Behaviours if any
        if(Behaviour!=null) {
            var status = Behaviour.Update();
            // Any status other than Running ends the behaviour, and SetBehaviour(null) calls Abort
            // on it.
            if(status!=RunStatus.Running) SetBehaviour(null);
        }

        // Spell timers run on dt scaled by attack speed; e.g. a multiplier of 1.5 makes a 0.1 s
        // tick count as 0.15 s. Affectors below use unscaled dt.
        float attack_sped = dt*AttackSpeedMultiplier;
        // Spell updates
        if(mPrimarySpell!=null) { mPrimarySpell.Update(attack_sped); }
        if(mSecondarySpell!=null) { mSecondarySpell.Update(attack_sped);}

        SpellInfluence.UpdateSpellAffectors(dt);

        // Once the effect object has been deactivated, the references are dropped so that
        // PlayVfx's same-template check cannot match a stale object.
        if (VfxActive != null && !VfxActive.activeSelf)
        {
            VfxActive = null;
            VfxActiveTemplate = null;
        }
    }

    public virtual void SimulationAnimate(float dt)
    {
        Representation.SimulationUpdate(dt);
    }

    public bool SwitchToSkill()
    {
            // Moves to the secondary spell only from the primary and only when the secondary can
            // cast. The hit ranges are recomputed because the two spells can have different
            // ranges.
            if (mPrimarySpell!=null && mSecondarySpell!=null && mActiveSpell == mPrimarySpell && mSecondarySpell.CanCast())
            {
                mActiveSpell = mSecondarySpell;
                UpdateHitRanges();

                return true;
            }

        return false;
    }

    public void SwitchToSpell()
    {
        // If the primary is null, UpdateHitRanges returns early and the previously cached ranges
        // stay in place.
        mActiveSpell = mPrimarySpell;
        UpdateHitRanges();
    }

    public bool IsPrimarySpellActive() { return mActiveSpell!=null && mPrimarySpell==mActiveSpell; }
    /// <summary>
    /// True only when both spells exist and both can cast.
    /// </summary>
    public bool CanCastSpell() { return mPrimarySpell!=null && mPrimarySpell.CanCast() && mSecondarySpell!=null && mSecondarySpell.CanCast(); }
    
    public virtual void SetVisible(bool visible)
    {
        this.Representation.SetVisible(visible);
    }

    public bool IsEnemy(Entity ent)
    {
        if(this == ent)
            return false;
        // Confusion inverts the test so allies read as enemies; an entity is never its own enemy.
        if(this.SpellInfluence.SpellConfuseEnabled)
        {
            return OwnerId == ent.OwnerId;
        }
        else
        {
            return OwnerId != ent.OwnerId;
        }
    }

    public bool IsInStealth(Entity ent)
    {
        // An observer that detects stealth always sees through; a null observer only sees
        // StealthMode.
        if(ent != null && ent.SpellInfluence.SpellDetectStealthEnabled)
            return false;
        return StealthMode;
    }

    public bool IsAir()
    {
        return (BattleProps.attributes & EntityFlag.air) != 0;
    }

    public virtual void OnSelected(bool hideArrows = false)
    {
        this.IsSelected = true;
    }
    public virtual void OnVisitQuery()
    {
    }
    public virtual void OnDeselected()
    {
        this.IsSelected = false;
    }

    /// <summary>
    /// The base accepts every move and applies it through WorldPosition, updating grid cells.
    /// </summary>
    public virtual bool OnTryMove(Vector3 newPosition)
    {
        this.WorldPosition = newPosition;
        return true;
    }

    public virtual void OnDamage(Entity attacker, float hitPoints, GameObject hitVfxTemplate = null)
    {
        // Damage is ignored once health is gone, so death handling runs only once.
        if (Health.Amount <= 0)
            return;

        // SpellInfluence may change the incoming amount before it is applied.
        hitPoints = this.SpellInfluence.OnDamage(attacker, hitPoints, hitVfxTemplate);
        if (hitVfxTemplate != null)
        {
            // Because && binds before ||, the effect plays when the target is neither base, trap
            // nor self-destructive, or when there is no attacker, or when the attacker's active
            // spell has no splash radius.
            if (type != eEntityTypeId.BTY_DEF_BASE && type != eEntityTypeId.BTY_DEF_TRAP && !IsSelfDestructive() ||
                attacker == null || attacker.ActiveSpell.Props.radius <= 0)
            {
                PlayVfx(hitVfxTemplate);

            }
        }

        // e.g. 30 health and a 50-point hit subtract and report 30.
        hitPoints = Mathf.Min(hitPoints, Health.Amount);
        Health.Add(-hitPoints);
        
        Notify.SendOnDamage(attacker, hitPoints);
        if(Health.Amount<=0)
        {
            if (VfxActive != null)
            {
                // The dying entity's effect is detached from its hierarchy and its particles
                // stopped before the references are cleared.
                OnParticleEndDelete ope = VfxActive.GetComponent<OnParticleEndDelete>();
                if (ope != null && null != ope.particle)
                {
                    ope.transform.parent = null;
                    ope.particle.Stop();
                }
                
                VfxActive = null;
                VfxActiveTemplate = null;
            }
            OnObjectDestroyed();
        }
    }


    public virtual void OnHeal(Entity healer, float hitPoints)
    {
        // Adds directly with no destroyed-state check here.
        Health.Add(hitPoints);
    }

    public void SetActiveVfx(GameObject template, GameObject vfx)
    {
        // A null template matches any effect, so the current one is always stopped first.
        StopVfx(null);
        VfxActiveTemplate = template;
        VfxActive = vfx;
    }

    public void PlayVfx(GameObject vfx_template, bool attached = false)
    {
        if (vfx_template == null)
            return;

        // The call is skipped when the same template is already playing live, and the live
        // object's name must also contain the template's name.
        if (VfxActiveTemplate == vfx_template && VfxActive != null && VfxActive.activeSelf
            && VfxActive.name.Contains(vfx_template.name))
            return;

        // A different live effect is returned to the pool rather than merely stopped.
        if ( VfxActive != null && VfxActive.activeSelf)
        {
            ObjectPool.Instance.ReleaseObject(VfxActive);
            VfxActive = null;
        }

        var vfx_spawn_pos = this.WorldCentre;
        Isometric.WorldToPriorityPosition(ref vfx_spawn_pos);
        // Spawned at the footprint centre adjusted by the isometric priority position, and
        // parented to the entity only when attached is set.
        VfxActive = ObjectPool.Instance.SpawnObject(vfx_template, vfx_spawn_pos, attached ? this.gameObject.transform : null);
        VfxActiveTemplate = vfx_template;

        
        var ope = this.VfxActive.GetComponentInChildren<OnParticleEndDelete>();
        if (ope != null && null != ope.particle)
        {
            ope.particle.Play();
        }
    }

    public void StopVfx(GameObject vfx_template)
    {
        if (VfxActive != null)
        {
            // With a template given, only a matching active effect is stopped; with null, any
            // active effect is stopped. Particles are stopped, but the object is not released to
            // the pool here.
            if (vfx_template != null && !VfxActive.name.Contains(vfx_template.name))
                return;
            OnParticleEndDelete ope = VfxActive.GetComponentInChildren<OnParticleEndDelete>();
            if (ope != null && null != ope.particle)
            {
                ope.particle.Stop();
            }

            VfxActive = null;
            VfxActiveTemplate = null;
        }
    }

    public virtual void OnLevitate(Entity healer, float duration, GameObject hitVfxTemplate = null)
    {
        PlayVfx(hitVfxTemplate);

        // The levitation effect is spawned once and parented to the entity; later calls only reset
        // the timer.
        if (null == LevitateVfx)
        {
            var vfx_spawn_pos = this.WorldCentre;
            Isometric.WorldToPriorityPosition(ref vfx_spawn_pos);
            LevitateVfx = ObjectPool.Instance.SpawnObject(
                GameData.Instance.vfxResource.DefaultLevitate,
                vfx_spawn_pos,
                null);

            LevitateVfx.GetComponentInChildren<OnParticleEndDelete>().particle.Play();
            LevitateVfx.transform.parent = this.transform;
        }
        
        // The timer is replaced rather than extended; UpdateLevitation does the actual rising and
        // falling.
        LevitateTimer = duration;
        IsLevitating = true;
    }

    public virtual void OnEventChanged(EventDto eventDto)
    {
    }

    public virtual void OnEvent(EventDto eventDto)
    {
    }

    public virtual Vector3 GetProjectilePoint()
    {
        return this.Representation.GetLocatorPosition(ProjLocId);
    }

    // Animation frame random play when play animation clip in player window
    public virtual void PlayerAnimationRandomFrame(eAnimation animId)
    {
        this.Representation.PlayAnimation(animId, true);
    }

    public virtual void PlayAnimation(eAnimation animId)
    {
        this.Representation.PlayAnimation(animId, false);
    }

    public virtual void StopAnimation()
    {
        this.Representation.SpriteAnimation.Stop();
    }

    public virtual void SetCurrentAnimationSpeed(float speed)
    {
        this.Representation.SetCurrentAnimationSpeed(speed);
    }

    public virtual void RefreshSpriteOffset()
    {
        this.Representation.RefreshSpriteOffset();
    }

    public virtual bool IsAnimationClipAvailable(eAnimation animId)
    {
        return this.Representation.IsAnimationClipAvailable(animId);
    }

    public virtual float GetAnimationEventTime(eAnimationEvent key)
    {
        return this.Representation.GetAnimationEventTime(key);
    }

    public virtual float GetAnimationTime()
    {
        return Representation.GetAnimationTime();
    }

    public virtual bool IsCurrentAnimationReachedEnd()
    {
        return Representation.IsCurrentAnimationReachedEnd();
    }

    public virtual void RefreshPriority()
    {
        this.Representation.RefreshPriority();
        if (ShadowSprite != null)
            Isometric.SetShadowPriority(ShadowSprite);
    }

    public virtual void SetMaxPriority()
    {
        this.Representation.SetMaxPriority();
    }

    public virtual bool IsCollectTypeFull()
    {
        return false;
    }

    public bool IsCanCollect()
    {
        float producedAmount;
        // Convenience overload that drops the produced amount.
        return IsCanCollect(out producedAmount);
    }

    public virtual bool IsCanCollect(out float producedAmount)
    {
        producedAmount = 0;
        return false;
    }

    public virtual void Collect()
    {
    }

    public virtual bool CanSell()
    {
        return false;
    }

    public virtual void OnSell()
    {
    }

    protected virtual void OnUpgrade()
    {
        this.Notify.SendOnUpgrade();
    }

    public virtual bool CheckAndResetEventFlowFlag()
    {
        // Returns the flag and clears it, so a set flag is reported to one caller only.
        bool ret = this.KeepEventFlag;
        this.KeepEventFlag = false;
        return ret;
    }

    public bool IsSelfDestructive()
    {
        return (this.BattleProps.attributes & EntityFlag.removeOnHit) != 0;
    }

    public bool IsHitCountReachedMax()
    {
        // A hitsNum of zero means there is no hit limit.
        if (this.BattleProps.hitsNum == 0)
        {
            return false;
        }
        return HitCount >= this.BattleProps.hitsNum;
    }

    public bool HasTargetInRange()
    {
        return this.IsInRange(Target);
    }

    /// <summary>
    /// Tests the x and z axes separately, as a square rather than a circle. The maximum range is
    /// widened by the target's half collision size; e.g. a range of 60 and a half-size of 20
    /// accepts a target whose centre lies within 80 on both axes.
    /// </summary>
    public bool IsInRangeBoundingBox(Entity target)
    {
        if (mActiveSpell == null)
        {
            return false;
        }

        if (null == target || target.IsDestroyed)
        {
            return false;
        }

        // test spell immunity before checking anything, no need test location if this entity not affected by that spell anyway
        if (target.IsImmuneToSpell(mActiveSpell))
        {
            return false;
        }

        float myPosX = this.WorldCentre.x;
        float myPosZ = this.WorldCentre.z;
        float targetHalfSizeX = target.mCollisionSizeX * Isometric.HalfGridX;
        float targetHalfSizeZ = target.mCollisionSizeZ * Isometric.HalfGridZ;

        float targetPosX = target.WorldCentre.x;
        float targetPosZ = target.WorldCentre.z;

        float diffX = Mathf.Abs(targetPosX - myPosX);
        float diffZ = Mathf.Abs(targetPosZ - myPosZ);

        bool isInMaxRange = diffX <= maxWorldHitRange + targetHalfSizeX
            && diffZ <= maxWorldHitRange + targetHalfSizeZ;

        // A minimum range of at most half a cell means there is no dead zone. Otherwise the target
        // must lie outside the widened minimum square on at least one axis.
        bool isInMinRange = minWorldHitRange <= Isometric.HalfGridX || minWorldHitRange > Isometric.HalfGridX
            && !(diffX <= minWorldHitRange + targetHalfSizeX && diffZ <= minWorldHitRange + targetHalfSizeZ);

        return isInMaxRange && isInMinRange;
    }

    public bool IsInRangeCircle(Entity target)
    {
        if (mActiveSpell == null)
        {
            return false;
        }

        if (null == target || target.IsDestroyed)
        {
            return false;
        }

        // test spell immunity before checking anything, no need test location if this entity not affected by that spell anyway
        if (target.IsImmuneToSpell(mActiveSpell))
        {
            return false;
        }

        // Compares squared distances against the squared caches to avoid a square root; the
        // target's size is ignored.
        float sqrDistance = (this.WorldCentre - target.WorldCentre).sqrMagnitude;
        return sqrDistance >= minWorldHitRange2 && sqrDistance <= maxWorldHitRange2;
    }

    public float MaxGridRange()
    {
        if (mActiveSpell == null)
        {
            return 0;
        }

        // The level is used as an index into levelProps, so it must be a valid index.
        SpellLevelProperties props = mActiveSpell.Props.levelProps[mActiveSpell.Level];
        if (props == null)
        {
            return 0;
        }

        float multiplier = 1.0F;
        // Only the general defence type gets the decoration range multiplier; the result stays in
        // grid units.
        if (type == eEntityTypeId.BTY_DEF_GENERAL)
            multiplier = DecorationHelper.GetRangeInfluenceMultiplier(this.Dto, GameData.Instance.data, Player.Instance.MapState.Dto.RatingReadOnly);

        return props.maxHitRange * multiplier;
    }

    public virtual bool IsRemove()
    {
        return false;
    }

    // Additionally added to affector list in addition to entity default affectors
    public void AddSpellAffector(eSpellId spell_id, eSpellPartId spell_part_id, float para_value, float extra_para_value, float time, SpellPart spell_part, GameObject hitVfxTemplate)
    {
        // Inactive or destroyed entities take no new affectors.
        if (!gameObject.activeSelf || IsDestroyed)
            return;

        SpellInfluence.AddSpellAffector(spell_id, spell_part_id, para_value, extra_para_value, time, spell_part, hitVfxTemplate);
    }

    public bool IsImmuneToSpell(Spell spell)
    {
        if (null == SpellImmunities || null == spell)
        {
            return false;
        }

        eSpellId spell_id = spell.Props.id;

        foreach (var immunity in SpellImmunities)
        {
            // e.g. maxLvl 3 blocks this spell at levels 1 to 3 but not at 4.
            if (immunity.spellId == spell_id && spell.Level <= immunity.maxLvl)
            {
                return true;
            }
        }

        return false;
    }

    protected void UpdateLevitation(float dt)
    {
        // Nothing happens for entities that cannot levitate, or that are not levitating and
        // already on the ground.
        if ((!IsLevitating && WorldPosition.y <= 0) || !CanLevitate)
        {
            return;
        }

        int tileX = Isometric.WorldToGridX(WorldCentre.x);
        int tileZ = Isometric.WorldToGridZ(WorldCentre.z);

        BuildingEntity currentBuilding = World.Instance.mCollisionMap.GetBuilding(tileX, tileZ);

        // An intact base-type building under the centre keeps the entity airborne even after the
        // timer has run out.
        IsOverBarrier = currentBuilding != null 
            && currentBuilding.type == eEntityTypeId.BTY_DEF_BASE 
            && !currentBuilding.IsDestroyed;
        // The descent starts only once the timer is exactly 0, which the expiry branch below sets.
        if (0 == LevitateTimer && !IsOverBarrier)
        {
            // not currently levitating and no more levitation timer available
            IsLevitating = false;

            // go to ground
            Vector3 pos = WorldPosition;
            // The fall speeds up near the ground; e.g. with max 50 and speed 200, at y 25 the
            // factor is 0.6, a fall of 120 units per second, and at the top it is 0.1.
            float speedMultiplier = 1.1F - Mathf.Clamp(pos.y, 0, LevitateMaxHeight) / LevitateMaxHeight;
            pos.y -= speedMultiplier * LevitateSpeed * dt;
            if (pos.y < 0)
            {
                pos.y = 0;
            }

            WorldPosition = pos;
            
            if (ShadowSprite != null)
                ShadowSprite.localPosition = -Vector3.up * pos.y;
        }
        else
        {
            // Over a barrier with the timer at 0, this goes negative and resets to 0 each tick, so
            // the entity holds its height.
            LevitateTimer -= dt;
            if (LevitateTimer > 0)
            {
                //levitate
                Vector3 pos = WorldPosition;
                // The climb slows toward the cap; e.g. at y 25 of 50 the factor is 0.5, and it
                // reaches 0 at the cap.
                float speedMultiplier = 1.0F - pos.y / LevitateMaxHeight;
                pos.y += speedMultiplier * LevitateSpeed * dt;
                if (pos.y > LevitateMaxHeight)
                {
                    pos.y = LevitateMaxHeight;
                }

                WorldPosition = pos;

                if (ShadowSprite != null)
                    ShadowSprite.localPosition = -Vector3.up * pos.y;
            }
            else
            {
                LevitateTimer = 0;
                if (null != LevitateVfx)
                {
                    ObjectPool.Instance.ReleaseObject(LevitateVfx);
                    LevitateVfx = null;
                }
            }
        }
    }

    /// <summary>
    /// Must run whenever the active spell changes, and the switch methods and the ActiveSpell
    /// setter call it. Grid ranges become world units through GridX; e.g. a max range of 5 with
    /// GridX 20 gives 100 and a square of 10000. Only the maximum takes the decoration multiplier.
    /// </summary>
    protected void UpdateHitRanges()
    {
        if (mActiveSpell == null)
        {
            return;
        }

        SpellLevelProperties props = mActiveSpell.Props.levelProps[mActiveSpell.Level];
        if (props == null)
        {
            return;
        }

        float multiplier = 1.0F;
        if (type == eEntityTypeId.BTY_DEF_GENERAL)
            multiplier = DecorationHelper.GetRangeInfluenceMultiplier(Dto, GameData.Instance.data, Player.Instance.MapState.Dto.RatingReadOnly);

        maxWorldHitRange = props.maxHitRange * Isometric.GridX * multiplier;
        minWorldHitRange = props.minHitRange * Isometric.GridX;
        maxWorldHitRange2 = maxWorldHitRange * maxWorldHitRange;
        minWorldHitRange2 = minWorldHitRange * minWorldHitRange;
    }

    //Using in Entity Controllers
    protected Spell mActiveSpell = null; // active spell, could be PrimarySpell or SecondarySpell
    protected Spell mPrimarySpell = null;
    protected Spell mSecondarySpell = null;
    
    public EntitySpellInfluence SpellInfluence;
    /// <summary>
    /// Used by Initialize, so it must be assigned before Initialize runs.
    /// </summary>
    public EntityRepresentation Representation;

    public BuildingEntity baseCampEntity;

    public Spell ActiveSpell
    {
        get { return mActiveSpell; }
        // Assigning here also replaces the primary spell, and the hit ranges are recomputed for
        // it.
        set
        {
            this.mActiveSpell = value;
            this.mPrimarySpell = value;
            this.UpdateHitRanges();
        }
    }

    public EntityNotify Notify { get; set; }
    public bool[] LabelSlot { get; set; }
    /// <summary>
    /// Counts hits toward BattleProps.hitsNum; OnReplicate and Initialize reset it.
    /// </summary>
    public int HitCount { get; set; }
}
