/*
 * Moves a hit entity and applies the hit's damage when the movement ends. If the damage is at
 * least its health, the entity flies along a three-point spline, up by ejectHeight and out to a
 * random horizontal point at that height, while spinning and growing. Otherwise it is pushed one
 * tile opposite its facing, following the PushBackSpeed curve. Both branches use splineT as
 * progress, and damage is applied once it reaches 1.
 */
using TelreVo;
using TelreVo.Math;
using TelreVo.Ninja;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

namespace TelreVo {
    public class EjectTarget : Task {

        const float durationSec = 1f;
        const float ejectHeight = 300f;
        const float ejectSpeed = 500f;

        private Entity entity;
        private float splineT;
        private Vector3[] splinePoints;
        private Transform repTransform;
        private float damage;
        private bool canKill;

        Vector3 startPosition;
        Vector3 destinationDelta;

        #region tempdata
        AnimationCurve pushBackSpeed;

        #endregion tempdata

        public EjectTarget(Entity attacker, Entity entity, float damage) {
            this.entity = entity;
            splineT = 0;
            this.damage = damage;
            // Health equal to the damage counts as lethal.
            canKill = entity.Health.Amount <= damage;

            Vector3 entityPosition = this.entity.WorldPosition;

            entityPosition.y += ejectHeight;
            if (canKill) {
                // Random yaw in degrees from the world's simulation random source. For example, 90
                // turns Vector3.forward (0,0,1) into (1,0,0), putting the end point 300 units
                // along x from the raised point.
                float rand = (float)World.Instance.SimulationRand.Rand.NextDouble() * 360;
                Vector3 randPos = (Quaternion.Euler(0f, rand, 0f) * Vector3.forward) * ejectHeight + entityPosition;
                splinePoints = new Vector3[] { this.entity.WorldPosition, entityPosition, randPos };
                this.entity.PlayAnimation(eAnimation.Idle);
            }
            else {
                startPosition = this.entity.WorldPosition;
                // One tile opposite the representation's facing.
                destinationDelta = -this.entity.Representation.Direction * Isometric.GridX;
            }
 
            repTransform = entity.Representation.transform;
        }

        private Vector3 FindFlyBackSpot(Vector3 directionVector) {
            int tileCheckCount = 5;

            Transform trans = entity.transform;
            Vector3 testPos = trans.position + directionVector;
            while (tileCheckCount-- > 0) {
                int gridX = Isometric.WorldToGridX(testPos.x);
                int gridZ = Isometric.WorldToGridZ(testPos.z);
                if (!World.Instance.mCollisionMap.collision.IsInBound(gridX, gridZ)) {
                    break;
                }

                bool collision = World.Instance.mCollisionMap.collision.IsCollided(gridX, gridZ, 1, 1);
                if (collision) {
                    break;
                }

                return Isometric.GridToWorld(gridX, gridZ) * 10;
            }

            return trans.position;
        }

        public override void OnInitialize() {
            base.OnInitialize();
            Status = RunStatus.Running;
        }

        protected override RunStatus Run() {
            if (canKill) {
                entity.CanLevitate = false;
                // splineT is passed by ref to the spline step and is the value checked against 1
                // below.
                entity.WorldPosition = Spline.MoveOnPath(splinePoints, entity.WorldPosition, Time.fixedDeltaTime, ref splineT, ejectSpeed);
                // Scale compounds by 2% per tick, reaching about 1.22 after 10 ticks. Rotation
                // spins around the z axis at 360 degrees per second.
                repTransform.localScale *= 1.02f;
                repTransform.localEulerAngles += Vector3.forward * 360 * Time.deltaTime;
            }
            else {
                // The curve is sampled before splineT grows by the fixed timestep, so the push
                // lasts about one second of fixed steps, for example 50 ticks at 0.02.
                float distPercentSpeed = CurveHelper.Instance.PushBackSpeed.Evaluate(splineT);
                entity.WorldPosition = startPosition + destinationDelta * distPercentSpeed;
                splineT += Time.fixedDeltaTime;
            }

            if (splineT >= 1f) {
                // Damage is applied only here, with no attacker, after the movement finishes.
                entity.OnDamage(null, damage, null);
                Status = RunStatus.Success;
            }

            return Status;
        }
    }
}
