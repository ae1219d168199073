/*
 * Fires an entity's active spell at its target at the AtkOnFire point of its animation. Items of
 * type ITY_BUILD play the Arm animation; all others play Att. Self-destructive entities deal
 * lethal damage to themselves after casting, or once their hit count is exhausted. Run returns
 * Running until one of these ends it.
 */
using UnityEngine;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
    public class SpringAttack : Task
    {
        private Entity entity = null;
        private eAnimation attackAnimationId = eAnimation.Att;
        private float releaseTiming = 0.0f;

        public SpringAttack(Entity entity)
        {            
            this.entity = entity;
            this.attackAnimationId = entity.itemType == eItemTypeId.ITY_BUILD ? eAnimation.Arm : eAnimation.Att;
        }

        public override void OnInitialize()
        {
            base.OnInitialize();

            OrientTowardsTarget();
            entity.PlayAnimation(attackAnimationId);

            releaseTiming = entity.Representation.GetAnimationEventTime(eAnimationEvent.AtkOnFire);
        }

        private void OrientTowardsTarget()
        {
            // Requires entity.Target to be set when the task starts.
            OrientTowardsLocation (entity.Target.WorldCentre);            
        }

        private void OrientTowardsLocation(Vector3 position)
        {
            Vector3 dir = position - entity.WorldCentre;
            entity.Representation.SetOrientation(360.0f - 57.29578f * Mathf.Atan2 (dir.z, dir.x)); 
        }

        protected override RunStatus Run()
        {   
            if(entity.IsHitCountReachedMax())
            {
                if(entity.IsSelfDestructive())
                {
                    // The self-inflicted damage is the remaining health plus one, so the hit
                    // exceeds what is left.
                    entity.OnDamage(entity, entity.Health.Amount + 1.0f, null);
                }

                Status = RunStatus.Success;
                return Status;
            }

            float time = entity.Representation.GetAnimationTime();
            // Without self-destruction, Cast repeats on every Run past the release time until
            // IsHitCountReachedMax reports true.
            if(time > releaseTiming)
            {
                Cast();

                if(entity.IsSelfDestructive())
                {
                    entity.OnDamage(entity, entity.Health.Amount + 1.0f, null);
                    return RunStatus.Success;
                }
            }

            return RunStatus.Running;
        }

        private void Cast()
        {
            Spell spell = entity.ActiveSpell;
            // Self-destructive entities cast centred on themselves; others cast on the target's
            // centre.
            spell.Cast(entity.Target, entity.IsSelfDestructive() ? entity.WorldCentre : entity.Target.WorldCentre);
            entity.Notify.SendOnTrapRemoved();
        }
    }
}
