/*
 * Plays a deploy entrance for a character: it is lifted MaxOffsetY above its spot and falls back
 * with accelerating speed. Its representation's y-scale then follows a bounce curve before it
 * switches to walking and the behaviour succeeds. OnInitialize sets up position, shadow, facing
 * and the drop state, and ends at once if the sprite is already enabled. OnUpdate drives the Drop
 * then Bounce states with a per-mode timestep. Ground units also listen for destroyed buildings,
 * which may set abort so the finished behaviour reports Failure instead of Success.
 */
using TelreVo;
using TelreVo.Math;
using TelreVo.Ninja;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

namespace TelreVo {
    public class DropAndBounce : Behaviour {
        private enum State {
            Drop,
            Bounce,
        }

        private bool abort;
        /// <summary>
        /// Shared by all instances; bounceCurve and bounceDuration are reloaded in each
        /// OnInitialize.
        /// </summary>
        private static float MaxOffsetY;
        private static float DropAcceleration;
        /// <summary>
        /// Drop speed in progress units per second; the initial 20 is replaced by 0 in
        /// OnInitialize.
        /// </summary>
        private float speed = 20f;
        private static float bounceDuration;
        private static AnimationCurve bounceCurve;

        private CharacterEntity entity;
        private State state;
        private Vector3 targetPoint;
        private float dropT;
        private Vector3 originalWorldPosition;
        private float bounceTimer;
        private Transform scaleTransform;
        private Transform posTransform;

        private Vector3 shadowOriginalPosition;

        //--------------------------------------------------------------------------------
        static DropAndBounce() {
            // Drop height is one and a half tiles, and the acceleration applies to normalized
            // progress. With dt 0.02, speed gains 1.6 per tick and dropT after n ticks is 0.032 *
            // n(n+1)/2, so it passes 1 after 8 ticks (about 0.16 s).
            MaxOffsetY = Isometric.GridX * 1.5f;
            DropAcceleration = 80;
        }

        public DropAndBounce(CharacterEntity entity) {
            this.entity = entity;
        }

        public override void OnInitialize() {
            base.OnInitialize();

            // An already enabled sprite is treated as already deployed, so the behaviour succeeds
            // at once, without the drop and without subscribing to events.
            bool skindropped = entity.Representation.exSprite.enabled;

            if (skindropped)
            {
                Status = RunStatus.Success;
                return;
            }

            Status = RunStatus.Running;
            abort = false;

            state = State.Drop;

            ObjectPool.Instance.SpawnObject(GameData.Instance.vfxResource.DefaultUnitDeploy, entity.GroundPosition, null);

            bounceCurve = CurveHelper.Instance.UnitDropScale;
            bounceDuration = CurveHelper.Instance.GetDuration(bounceCurve);

            bounceTimer = 0;

            state = State.Drop;
            dropT = 0;
            speed = 0f;

            if (entity.ShadowSprite != null)
                shadowOriginalPosition = entity.ShadowSprite.localPosition;

            scaleTransform = entity.Representation.transform;
            posTransform = entity.gameObject.transform;
            // originalWorldPosition is the landing spot. The shadow's local position is offset by
            // the same amount in the opposite direction.
            originalWorldPosition = posTransform.position;
            posTransform.position = originalWorldPosition + Vector3.up * MaxOffsetY;
            if (entity.ShadowSprite != null)
                entity.ShadowSprite.localPosition = shadowOriginalPosition - MaxOffsetY * Vector3.up;

            entity.SetVisible(true);
            entity.PlayAnimation(eAnimation.Idle);

            // Facing uses the path start. For the InvalidStartPos sentinel it falls back to
            // TreeOfLife, then the BBS_ENEMY_ALLIGATOR_KING_DEN entity, then the map centre.
            targetPoint = entity.Path.StartPosition;
            if(targetPoint == CharacterPath.InvalidStartPos) {
                Entity freezeCastle = World.Instance.TreeOfLife != null? World.Instance.TreeOfLife: World.Instance.FindEntityByAssetId(eEntityAssetId.BBS_ENEMY_ALLIGATOR_KING_DEN);
                targetPoint = freezeCastle != null? freezeCastle.GroundPosition: Isometric.WorldCentre;
            }
            OrientToTarget ();

            // OnTerminate checks IsAir the same way, so the subscription and its removal stay
            // paired.
            if (!entity.IsAir()) {
                World.Instance.OnBuildingDestroyed += OnBuildingDestroyed;
            }
        }

        public override void OnTerminate(RunStatus status) {
            if (!entity.IsAir()) {
                World.Instance.OnBuildingDestroyed -= OnBuildingDestroyed;
            }
        }

        public override RunStatus OnUpdate() {
            if (Status != RunStatus.Running) {
                return Status;
            }

            float dt = Time.fixedDeltaTime;
            if (World.Instance.mode == World.eMode.OFFLINE) {
                dt = Time.deltaTime;
            }

            switch (state) {
                case State.Drop:
                    UpdateDrop (dt);
                    break;
                case State.Bounce:
                    UpdateBounce (dt);
                    break;
                default:
                    Status = RunStatus.Failure;
                    break;
            }

            // abort does not cut the animation short. It only turns a finished result, such as
            // Success after the bounce, into Failure.
            if (abort && Status != RunStatus.Running) {
                Status = RunStatus.Failure;
            }
            return Status;
        }

        public void UpdateDrop (float dt) {
            speed += (DropAcceleration * dt);
            dropT += speed * dt;
            if (dropT >= 1) {
                posTransform.position = originalWorldPosition;
                if (entity.ShadowSprite != null)
                    entity.ShadowSprite.localPosition = shadowOriginalPosition;
                state = State.Bounce;
            } else {
                // Height shrinks linearly with progress while progress grows quadratically in
                // time, so the fall speeds up.
                posTransform.position = originalWorldPosition + MaxOffsetY * (1 - dropT) * Vector3.up;
                if (entity.ShadowSprite != null)
                    entity.ShadowSprite.localPosition = shadowOriginalPosition - MaxOffsetY * (1 - dropT) * Vector3.up;
            }
        }

        public void UpdateBounce (float dt) {
            bounceTimer += dt;
            // At the end the scale is reset to one. Before that, only y follows the curve, sampled
            // by elapsed time.
            if (bounceTimer >= bounceDuration) {
                entity.PlayerAnimationRandomFrame (eAnimation.Walk);
                scaleTransform.localScale = Vector3.one;
                Status = RunStatus.Success;
            } else {
                Vector3 curScale = scaleTransform.localScale;
                curScale.y = bounceCurve.Evaluate (bounceTimer);
                scaleTransform.localScale = curScale;
            }
        }

        private void OrientToTarget() {
            Vector3 targetVector = targetPoint;
            Vector3 deltaDistance = targetVector - entity.GroundPosition;
            Vector3 direction = deltaDistance.normalized;
            entity.Representation.SetOrientation(360 - (180 / Mathf.PI) * Mathf.Atan2(direction.z, direction.x));
        }

        /// <summary>
        /// Acts only while running, when the target is not the destroyed building, the attacker is
        /// known and the building is a defence base. It aborts if the character shares the
        /// attacker's final target or the building is within five tiles of it, cancelling any
        /// pending path search first.
        /// </summary>
        private void OnBuildingDestroyed(BuildingEntity building, Entity attacker) {
            if (Status != RunStatus.Running) {
                return;
            }

            if (null == entity.Target || entity.Target == building || attacker == null) {
                return;
            }

            if (building.type != eEntityTypeId.BTY_DEF_BASE)
            {
                return;
            }

            if (entity.FinalTarget == attacker.FinalTarget || Utils.PointInSphere(building.WorldCentre, Isometric.GridX * 5f, entity.WorldCentre)) {
                World.Instance.PathFinder.CancelSearch(entity.Path.SearchId);
                entity.Path.Reset(false);
                abort = true;
            }
        }
    }
}
