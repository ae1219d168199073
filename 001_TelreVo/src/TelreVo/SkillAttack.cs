/*
 * Lets a hero cast its active spell in step with its attack animation. OnInitialize checks the
 * caster and target, faces the target and starts the clip at attack speed, or casts at once when
 * no attack clip exists. Run casts once the animation time passes the AtkOnFire event. It then
 * waits for the clip to end, returns to idle, switches to the spell and hands any leftover attack
 * cooldown to it.
 */
using UnityEngine;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
    public class SkillAttack : Task
    {
        private Entity entity = null;
        /// <summary>
        /// The target is captured at start, so later changes to entity.Target do not redirect the
        /// cast.
        /// </summary>
        private Entity entityTarget = null;
        private eAnimation attackAnimationId = eAnimation.Att;
        private float releaseTiming = 0.0f;  
        /// <summary>
        /// Prevents a second cast, and after release stops the target checks in Run from aborting
        /// the task.
        /// </summary>
        private bool isCasted = false;

        public SkillAttack(Entity entity)
        {            
            this.entity = entity;
            this.attackAnimationId = eAnimation.Att;
        }

        public override void OnInitialize()
        {
            base.OnInitialize();
            Status = RunStatus.Running;
            
            // Only hero assets may run this task; anything else fails immediately.
            if(!eEntityAssetIdEnums.IsHeroes(entity.assetId))
            {
                Status = RunStatus.Failure;
                return;
            }
            
            if(entity.IsDestroyed || entity.Target == null || entity.Target.IsDestroyed || entity.Target.IsInStealth(entity))
            {
                Status = RunStatus.Failure;
                return;
            }
            
            // An entity targeting itself keeps its current facing.
            if(entity.Target != null && entity.Target != entity)
            {                
                Vector3 dir = entity.Target.WorldCentre - entity.WorldCentre;
                entity.Representation.SetOrientation(360.0f - 57.29578f * Mathf.Atan2 (dir.z, dir.x)); 
            }   
            
            this.entityTarget = entity.Target;

            isCasted = false;
                
            if (entity.IsAnimationClipAvailable (attackAnimationId)) 
            {
                entity.StopAnimation();
                entity.PlayAnimation (attackAnimationId); 
                entity.SetCurrentAnimationSpeed (entity.AttackSpeedMultiplier * entity.baseAttackAnimationSpeed);   
                // Clip time of the fire event; Run casts once the animation time is strictly
                // greater.
                releaseTiming = entity.GetAnimationEventTime (eAnimationEvent.AtkOnFire);            
            } 
            else 
            {
                Cast (); 
                Status = RunStatus.Success;
                return;                
            }
        }

        protected override RunStatus Run()
        {
            if(Status != RunStatus.Running)
                return Status;

            // Spells flagged isTargetFriendlySOS are cast on the caster itself, so only the
            // caster's destruction aborts them. Other spells abort before release when the stored
            // target is gone, destroyed or hidden in stealth.
            if(entity.ActiveSpell.Props.isTargetFriendlySOS)
            {
                if(entity.IsDestroyed)
                {
                    Status = RunStatus.Failure;
                    return Status;
                }
            }
            else
            {
                if(!isCasted && (entity.IsDestroyed || entityTarget == null || entityTarget.IsDestroyed || entityTarget.IsInStealth(entity)))
                {
                    entity.PlayAnimation(eAnimation.Idle);

                    Status = RunStatus.Failure;
                    return Status;
                }
            }
            
            if(!isCasted)
            {
                float time = entity.GetAnimationTime ();
                if(time > releaseTiming)
                {
                    Cast();
                }
            }
            else
            {
                if(entity.IsCurrentAnimationReachedEnd ())
                {
                    entity.PlayAnimation(eAnimation.Idle);

                    entity.SwitchToSpell();
                    
                    CharacterEntity characterEntity = entity as CharacterEntity;
                    if(characterEntity != null)
                    {
                        // A negative value leaves the spell's cooldown untouched.
                        float remainingTime = characterEntity.GetAttackAnimationCooldownTimeDelta();
                        if(remainingTime >= 0.0f)
                        {
                            entity.ActiveSpell.SetCooldownTimer(remainingTime);
                        }
                    }
                    
                    Status = RunStatus.Success;
                    return Status;
                }
            }

            return Status;
        }
        
        /// <summary>
        /// Friendly-SOS spells target the caster at its own centre, and other spells target the
        /// stored target; the attack sound plays at that point. Setting isCasted here moves Run on
        /// to waiting for the end of the clip.
        /// </summary>
        private void Cast()
        {
            Spell spell = entity.ActiveSpell;

            if (spell.Props.isTargetFriendlySOS)
            {
                spell.Cast(entity, entity.WorldCentre);                
                MasterAudio.PlaySound (GameData.Instance.sfxResource.Get (entity.assetId, attackAnimationId), entity.WorldCentre);
            }
            else
            {
                if(entityTarget != null)
                {
                    spell.Cast(entityTarget, entityTarget.WorldCentre);
                }
                MasterAudio.PlaySound (GameData.Instance.sfxResource.Get (entity.assetId, attackAnimationId), entityTarget.WorldCentre);                
            }

            isCasted = true;

            CharacterEntity characterEntity = entity as CharacterEntity;
            if(characterEntity != null)
            {
                characterEntity.SpawnSkillIcon();
            }
        }
    }
}
