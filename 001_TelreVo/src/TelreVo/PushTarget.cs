/*
 * Slides an entity away from its attacker over one second. The constructor fixes the start, the
 * direction and a distance cut short at the last free half-cell along the way. Run then places the
 * entity at start plus direction times distance times a curve value on each fixed step, and ends
 * with Success.
 */
using UnityEngine;
using TelreVo.Math;
using TelreVo.Ninja.Animation;

using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
    public class PushTarget : Task
    {
        private const float durationSec = 1.0f;

        private Entity entity = null;
        private float pushDistance = 0.0f;
        private Vector3 startPosition = Vector3.zero;
        private Vector3 destinationDelta = Vector3.zero;
        private Vector3 pushDir = Vector3.zero;
        private float currentT = 0.0f;

        public PushTarget(Entity attacker, Entity entity, float distance)
        {
            this.entity = entity;
            this.pushDistance = distance * Isometric.GridX;
            this.startPosition = this.entity.GroundPosition;

            // Falls back to backing away from the entity's own facing when there is no attacker or
            // both stand on the same spot. With an attacker, the entity is pushed straight away
            // from it and turned to face it.
            pushDir = -entity.Representation.Direction;
            if(attacker != null && attacker.GroundPosition != entity.GroundPosition)
            {
                pushDir = entity.GroundPosition - attacker.GroundPosition;
                entity.Representation.SetOrientation(360.0f - 57.29578f * Mathf.Atan2 (-pushDir.z, -pushDir.x)); 
            }
            
            pushDir.Normalize();

            pushDistance = CheckCollisionAlongDir();

            currentT = 0f;
        }

        /// <summary>
        /// Probes every half grid cell beyond the current distance and stops before the first
        /// out-of-bounds or colliding cell, capping at pushDistance. With GridX 1 and pushDistance
        /// 1.2, probes sit at 0.5, 1.0 and 1.5; a blocked cell at 1.5 yields 1.0, and otherwise the
        /// cap gives 1.2.
        /// </summary>
        public float CheckCollisionAlongDir()
        {           
            float checkDist = 0.0f;
            float checkDistStep = Isometric.GridX * 0.5f;

            while (true)
            {
                Vector3 worldPos = startPosition + pushDir * (checkDist + checkDistStep);
                int gridX = Isometric.WorldToGridX (worldPos.x);
                int gridZ = Isometric.WorldToGridZ (worldPos.z);

                if (!World.Instance.mCollisionMap.collision.IsInBound (gridX, gridZ))
                    break;

                if(World.Instance.mCollisionMap.collision.IsCollided (gridX, gridZ, 1, 1))
                    break;

                checkDist += checkDistStep;
                if (checkDist >= pushDistance)
                {                    
                    checkDist = pushDistance;
                    break;
                }
            }

            return checkDist;
        }

        public override void OnInitialize()
        {            
            base.OnInitialize();

            Status = RunStatus.Running;
        }

        protected override RunStatus Run()
    	{
            currentT += Time.fixedDeltaTime;
            // The curve input runs from 0 to 0.5 over the one-second duration, and its output
            // scales the full push distance.
            float percentage = CurveHelper.Instance.PushBackSpeed.Evaluate(currentT / durationSec * 0.5f);

            // Position is recomputed from the start on each tick, not accumulated.
            entity.GroundPosition = startPosition + pushDistance * percentage * pushDir;; 

            if (currentT >= durationSec)
            {
                Status = RunStatus.Success;
            }

            return Status;
        }
    }
}
