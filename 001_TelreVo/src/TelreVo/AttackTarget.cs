/*
 * Runs one entity's attack on its current target as a behaviour node, one OnUpdate per frame.
 * OnInitialize checks the target and resets per-run state. It faces the target and, for
 * characters, subscribes to world damage events; OnTerminate undoes the subscription and returns
 * to Idle. Each update first checks self-destruct and any hero melee wait or hero skill attack,
 * then checks whether the target is still valid. With no attack pending, RunNormal starts an
 * attack clip; with one pending, RunFire casts once the clip passes its release time. Cast aims
 * and fires the spell and clears the pending flag so the next attack can start.
 */
using UnityEngine;
using TelreVo;
using TelreVo.PathFinding;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;

using TelreVo.Math;

namespace TelreVo {
public class AttackTarget : Behaviour {
    private Entity              entity;
    /// <summary>
    /// Set only when the entity has an active spell at construction, otherwise left at 0;
    /// OnCharacterDamage uses it as the retarget radius.
    /// </summary>
    private float               maxHitRange;
    /// <summary>
    /// True from the start of an attack clip until Cast runs; OnUpdate uses it to choose RunFire
    /// over RunNormal.
    /// </summary>
    private bool                castRequest;
    /// <summary>
    /// Aim point taken when the attack starts; Cast falls back to it if the target is gone or out
    /// of range by release time.
    /// </summary>
    private Vector3             castLocation;
    /// <summary>
    /// Normalized clip time of the AtkOnFire event, compared against GetAnimationTime to decide
    /// when to cast.
    /// </summary>
    private float               releaseTiming;
    private float               attAnimEndTime;
    /// <summary>
    /// Marks an attack clip as playing, so the switch back to Idle after the clip ends happens
    /// once.
    /// </summary>
    private bool                attacking;
    private eAnimation          attackAnimationId;
    /// <summary>
    /// Set for a melee hero whose target died; OnUpdate then holds Running until the attack clip
    /// ends or is replaced.
    /// </summary>
    private bool                isWaitingForAnimationFinish;
    /// <summary>
    /// While non-null, OnUpdate hands every frame to this skill attack and switches back to the
    /// spell once it terminates.
    /// </summary>
    private SkillAttack         heroSkillAttack = null;
	// fix Character has false idle animation for scrat after fix timing issue
	private bool				isAllowIdleDuringAttack = false;
    // fix infinte loop on vs hero
    private int numFramesUntilAbort;
    
    public AttackTarget(Entity entity) {
        this.entity = entity;
        castRequest = false;
        // Buildings play the Trigg clip and every other item type plays Att.
        attackAnimationId = entity.itemType == eItemTypeId.ITY_BUILD
                          ? eAnimation.Trigg
                          : eAnimation.Att;

        // note : to cache max hit range
        if (null != entity.ActiveSpell) {
            // Grid range converted to world units so it can be compared with ground positions.
            maxHitRange = entity.MaxGridRange() * Isometric.GridX;
        }
    }
    
    public override void OnInitialize() {
        base.OnInitialize();
        entity.PathSearchPriority = SearchPriority.Normal;

        if (null == entity.Target) {
            Status = RunStatus.Failure;
            return;
        }
        
        // A target that is already destroyed ends the node as Success on its first update without
        // attacking.
        Status                                  = entity.Target.IsDestroyed ? RunStatus.Success : RunStatus.Running;
        castRequest 			                = false;
        isWaitingForAnimationFinish             = false;
        heroSkillAttack 		                = null;
        isAllowIdleDuringAttack                 = false;        // fix Character has false idle animation for scrat after fix timing issue

        if (entity.itemType == eItemTypeId.ITY_CHAR) {
            attackAnimationId = eAnimation.Att;              // fix Character has false idle animation for scrat after fix timing issue
            CharacterEntity character = entity as CharacterEntity;
            if (character != null) {
                // A positive cooldown delta lets a grounded character fall back to Idle between
                // shots (see the check in RunNormal).
                isAllowIdleDuringAttack = character.GetAttackAnimationCooldownTimeDelta() > 0.0f;
            }
        }
        
        // fix infinte loop on vs hero
        numFramesUntilAbort = 0;
        // Ordinary units get 1 to 39 updates (Next's upper bound is exclusive) of repeat attacks
        // on a destroyed target before succeeding. Buildings keep 0, so the first decrement gives
        // -1 and they succeed at once.
        if (entity.itemType != eItemTypeId.ITY_BUILD &&
            entity.type     != eEntityTypeId.CTY_CHARHERO_MELEE &&
            entity.type     != eEntityTypeId.CTY_CHARHERO_RANGE) {
            numFramesUntilAbort = World.Instance.SimulationRand.Rand.Next(1, 40);
        }
        
		// fix for hero after stealth mode
		if (eEntityAssetIdEnums.IsHeroes(entity.assetId)) {
			entity.SwitchToSpell();
		}
        
        OrientTowardsTarget();

        if (entity.itemType == eItemTypeId.ITY_CHAR) {
            // Must stay paired with the unsubscribe in OnTerminate, which uses the same itemType
            // test.
            World.Instance.OnCharacterDamage += OnCharacterDamage;
        }
    }
    private void OrientTowardsTarget() {
        if ((null == entity.Target) || (entity.Target == entity)) {
            return;
        }
        
        OrientTowardsLocation(entity.Target.WorldCentre);
    }
    
    private void OrientTowardsLocation(Vector3 position) {
        // Without this, Atan2(0, 0) returns 0 and the entity would snap to 360 degrees.
        if (position == entity.WorldCentre) {
            return;
        }
        Vector3 delta = position - entity.WorldCentre;
        // Angle from +x toward +z in degrees, subtracted from 360; for example delta (0, 0, 1)
        // gives 90 and orientation 270.
        entity.Representation.SetOrientation(360.0f - Mathf.Rad2Deg * Mathf.Atan2(delta.z, delta.x));
    }
    
    private RunStatus RunNormal() {
        if(Status != RunStatus.Running) {
            return Status;
        }
        if (CheckAbortOnTargetOrEntityDestroyed()) {
            return Status;
        }
        
        Spell spell = entity.ActiveSpell;
        if (null == spell) {
            return RunStatus.Failure;
        }

        if (!entity.HasTargetInRange()) {
            Status = RunStatus.Failure;
            return Status;
        }
        
        // A new attack starts only when none is pending and attack is not disabled by spell
        // influence.
        if (!castRequest && !entity.SpellInfluence.AttackDisabled) {
            // A hero able to cast a skill hands control to SkillAttack and returns; OnUpdate
            // drives it from the next frame.
            if (entity.itemType != eItemTypeId.ITY_BUILD &&	eEntityAssetIdEnums.IsHeroes(entity.assetId) 
				&& !castRequest && entity.CanCastSpell() && entity.SwitchToSkill()) {
                heroSkillAttack = new SkillAttack(entity);
                return Status;
            }
            else if (spell.CanCast()) {
                // Self-destructive entities aim at their own centre.
                castLocation = entity.IsSelfDestructive()
                             ? entity.WorldCentre
                             : entity.Target.WorldCentre;
                
                OrientTowardsTarget();

                // Without an attack clip there is no release point to wait for, so the spell is
                // cast at once and castRequest stays false.
                if (entity.IsAnimationClipAvailable(attackAnimationId)) {
                    castRequest   = true;
                    attacking     = true;
                    entity.StopAnimation();
                    entity.PlayAnimation(attackAnimationId);
                    entity.SetCurrentAnimationSpeed(entity.AttackSpeedMultiplier * entity.baseAttackAnimationSpeed);
                    releaseTiming = entity.GetAnimationEventTime(eAnimationEvent.AtkOnFire);
                }
                else {
                    Cast();
                }
            }
        }
        
        // The switch back to Idle after a finished attack clip happens only when airborne or when
        // cooldown allows idling; otherwise the clip's last frame holds.
        if (entity.WorldPosition.y > 0f || isAllowIdleDuringAttack) {        // fix Character has false idle animation for scrat after fix timing issue
            if (entity.IsCurrentAnimationReachedEnd() && attacking) {
                entity.PlayAnimation(eAnimation.Idle);
                attacking = false;
            }
        }
        
        return Status;
    }
    
    private RunStatus RunFire() {
        // Speed 0 freezes the clip, so the release time is not reached and nothing fires until
        // attack is re-enabled.
        if (entity.SpellInfluence.AttackDisabled) {
            entity.SetCurrentAnimationSpeed(0);
        }
        else {
            entity.SetCurrentAnimationSpeed(entity.AttackSpeedMultiplier * entity.baseAttackAnimationSpeed);
        }
        
        float normalizedTime = entity.GetAnimationTime();
        
        // Cast clears castRequest, so OnUpdate returns to RunNormal and this fires once per clip.
        if (normalizedTime > releaseTiming) {
            MasterAudio.PlaySound(
                GameData.Instance.sfxResource.Get(entity.assetId, attackAnimationId),
                entity.WorldCentre
            );

            Cast();
        }
        
        if (CheckSelfDestruct()) {
            Status = RunStatus.Success;
            return Status;
        }
        
        return Status;
    }
    
    private void Cast() {
        entity.Notify.SendOnTrapRemoved();
        
        Vector3 position;
        // Any loss of target, destruction or range uses the stored castLocation instead of the
        // live target.
        if (entity.Target == null || entity.Target.IsDestroyed || !entity.HasTargetInRange()) {
            position = castLocation; // missed target or suicided
        }
        else {
            // The target's speed-based direction vector is added to its centre as a lead on a
            // moving target.
            Vector3 predictedMovementOffset =
              entity.Target.Representation.GetDirectionBaseSpeedMS();

            position = entity.IsSelfDestructive()
                     ? entity.WorldCentre
                     : entity.Target.WorldCentre + predictedMovementOffset;
        }
        
        Spell spell = entity.ActiveSpell;
        spell.Cast(entity.Target, position);
        castRequest = false;
    }
    
    private bool CheckSelfDestruct() {
        // Self-inflicted damage of health + 1 brings health below zero in one hit.
        if (entity.IsHitCountReachedMax() && entity.IsSelfDestructive()) {
            // self destruct
            entity.OnDamage(entity, entity.Health.Amount + 1, null);
            return true;
        }

        return false;
    }
    
    /// <summary>
    /// Checks run in order: self-destruct, hero melee wait, active skill attack, target validity,
    /// then fire or normal attack.
    /// </summary>
    public override RunStatus OnUpdate() {
        if (CheckSelfDestruct()) {
            Status = RunStatus.Success;
            return Status;
        }
        
        if (isWaitingForAnimationFinish) {
            if (entity.Representation.AnimationId != attackAnimationId ||
                entity.IsCurrentAnimationReachedEnd()) {
                isWaitingForAnimationFinish = false;
                if (heroSkillAttack == null) {
                    Status = RunStatus.Success;
                }
                // If a skill attack exists, Status is returned unchanged rather than set to
                // Success.
                return Status;
            }
            return RunStatus.Running;
        }
        
        if (heroSkillAttack != null) {
            heroSkillAttack.Update();
            if (heroSkillAttack.IsTerminated) {
                heroSkillAttack = null;
                entity.SwitchToSpell();
            }
            return Status;
        }
        
        if (CheckAbortOnTargetOrEntityDestroyed()) {
            return Status;
        }
        
        if (castRequest) {
            return RunFire();
        }
        else {
            return RunNormal();
        }
    }
    
    public override void OnTerminate(RunStatus status) {
        entity.PlayAnimation(eAnimation.Idle);

        if (entity.itemType == eItemTypeId.ITY_CHAR) {
            World.Instance.OnCharacterDamage -= OnCharacterDamage;
        }
    }
    
    /// <summary>
    /// Returns true when OnUpdate should stop and return Status. It fails on a missing, stealthed,
    /// out-of-range or full-health friendly target, or when the entity itself is destroyed. A live
    /// target returns false. A destroyed target either ends the node or keeps attack clips looping
    /// while numFramesUntilAbort counts down.
    /// </summary>
    private bool CheckAbortOnTargetOrEntityDestroyed() {
        Entity target = entity.Target;
        bool isTargetFriendlySOS = entity.ActiveSpell != null && entity.ActiveSpell.Props.isTargetFriendlySOS;
        if (null == target ||
            target.IsInStealth(entity) ||
            entity.IsDestroyed || 
            !entity.HasTargetInRange() ||
            (isTargetFriendlySOS && target.Health.IsFull)) {
            Status = RunStatus.Failure;
            return true; 
        }
        else if (!target.IsDestroyed) {
            return false;
        }
        else if (eEntityAssetIdEnums.IsHeroes(entity.assetId)) {
            if (entity.type == eEntityTypeId.CTY_CHARHERO_MELEE) {
                isWaitingForAnimationFinish = true;
            }
            else {
                Status = RunStatus.Success;
            }
            heroSkillAttack = null;
            return true;
        } else if (target.type == eEntityTypeId.BTY_DEF_BASE) {
            Status = RunStatus.Success;
            return true;
        }
        else if (--numFramesUntilAbort <= 0) {
            Status = RunStatus.Success;
            return true;
        }

        // repeat animation
        Spell spell = entity.ActiveSpell;
        // Restarts the attack clip each time the previous one ends, so the unit keeps swinging
        // during the countdown.
        if (spell != null && !castRequest && spell.CanCast() &&
            entity.IsCurrentAnimationReachedEnd()) {
            entity.PlayAnimation(attackAnimationId);
            castRequest = true;
            attacking = true;
        }
        if (entity.WorldPosition.y > 0f || isAllowIdleDuringAttack) {        // fix Character has false idle animation for scrat after fix timing issue
            if (entity.IsCurrentAnimationReachedEnd() && attacking) {
                entity.PlayAnimation(eAnimation.Idle);
                attacking = false;
            }
        }
        // note : 발사 시점에서 놓쳤을 경우 다음 프레임에서 강제로 시점을 맞춰 쏜다.
        if (castRequest && entity.GetAnimationTime() > releaseTiming) {
            Cast();
            castRequest = false;
        }

        Status = RunStatus.Running;
        return true;
    }

    /// <summary>
    /// Handles the world's character-damage event. A building-targeting or targetless attacker
    /// switches to whoever hurt a same-owner character. The attacker must match its target flags
    /// and stand within maxHitRange.
    /// </summary>
    private void OnCharacterDamage(Entity target, Entity attacker, float hitpoints) {
        if(Status != RunStatus.Running) {
            return;
        }
        if(null == attacker) {
            return;
        }
        // Only damage to another entity of the same owner counts, not damage to this entity
        // itself.
        if (target.OwnerId != entity.OwnerId || entity == target) {
            return;
        }
        if (entity.assetId == eEntityAssetId.CBS_CHAR_T2_VANDAL) {
            return;
        }
        
        // An entity already fighting a non-building target keeps it.
        if (null != entity.Target &&
            entity.Target.itemType != eItemTypeId.ITY_BUILD) {
            return;
        }
        
        // The attacker's attributes must share a bit with this entity's targetFlags, otherwise it
        // cannot be targeted.
        if ((attacker.BattleProps.attributes & entity.BattleProps.targetFlags) == 0) {
            return;
        }
        
        if (Utils.PointInSphere(entity.GroundPosition, maxHitRange, attacker.GroundPosition)) {
            entity.PlayAnimation(eAnimation.Idle);
            entity.Target = attacker;
        }
    }
} // end of AttackTarget
} // end of namespace
