/*
 * Steers a character toward its target in short straight segments of about one tile. It plans a
 * new segment each time one ends, and reports Success once the target is in range or Failure when
 * the target or the character is lost. OnInitialize plans the first segment and subscribes to the
 * world's character-damage event, which OnTerminate removes. Each Run picks a timestep for Update,
 * which moves the character along the segment. SetupSegment lets CheckForObstacle either mark a
 * defence base to climb over or swap the segment end for a detour from FindPathAroundBuilding.
 */
using System;

using UnityEngine;

using TelreVo;
using TelreVo.Math;
using TelreVo.Ninja;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo {
    /// <summary>
    /// Osetrovatel pozice posunuti.
    /// </summary>
    public class DirectPath : Task {
        //--------------------------------------------------------------------------------
        #region Fields
        private CharacterEntity entity;

        /// <summary>
        /// Segment state: the character is placed at startPoint + direction * currentDistance. A
        /// new segment is planned once currentDistance reaches totalDistance.
        /// </summary>
        private Vector3 startPoint;
        private Vector3 targetPoint;
        private Vector3 direction;
        private float currentDistance;
        private float totalDistance;
        private float maxHitRange;
        /// <summary>
        /// Set by CheckForObstacle for each new segment. While true, the segment is covered at
        /// double speed and UpdateJumpingWall raises the character toward its levitation height.
        /// </summary>
        private bool jumpingWall = false;

        /// <summary>
        /// When false, a target that only sets shouldReturnSuccess in Update does not end the task,
        /// so the character keeps moving.
        /// </summary>
        private bool stopAndAttack = true;

        //--------------------------------------------------------------------------------
        #endregion Fields
        //--------------------------------------------------------------------------------
        public DirectPath(CharacterEntity entity, bool stopAndAttack = true) {
            this.entity = entity;
            this.stopAndAttack = stopAndAttack;
            // Attack reach converted from grid cells to world units, used as the sphere radius in
            // OnCharacterDamage; for example, a range of 3 cells gives 3 * GridX.
            this.maxHitRange = entity.MaxGridRange() * Isometric.GridX;
        }

        public override void OnInitialize() {
            base.OnInitialize();
            Status = RunStatus.Running;

            entity.Representation.SetVisible(true);
            entity.PlayerAnimationRandomFrame(eAnimation.Walk);

            // UpdateTargetPoint must run first because SetupSegment reads targetPoint to set the
            // distance and facing.
            UpdateTargetPoint();
            SetupSegment();

            // This subscription is paired with the unsubscribe in OnTerminate, so the handler is
            // detached once the task ends.
            World.Instance.OnCharacterDamage += OnCharacterDamage;
        }

        public override void OnTerminate(RunStatus status) {
            entity.PlayAnimation(eAnimation.Idle);
            // OnTerminate can follow a Run that failed because Path was null, hence the check.
            if (entity.Path != null) { entity.Path.Reset(true); }

            World.Instance.OnCharacterDamage -= OnCharacterDamage;
        }

        //--------------------------------------------------------------------------------
        protected override RunStatus Run() {
            // Once Status leaves Running it is returned unchanged, so a finished task never moves
            // the character again.
            if (Status != RunStatus.Running) {
                return Status;
            }

            // Fails the task when the character is missing, inactive or destroyed, or has no path.
            if (entity == null || !entity.gameObject.activeSelf || entity.IsDestroyed || entity.Path == null) {
                Status = RunStatus.Failure;
                return Status;
            }

            // Non-OFFLINE modes step by the fixed timestep; OFFLINE mode uses the frame time
            // instead.
            float dt = Time.fixedDeltaTime;
            if (World.Instance.mode == World.eMode.OFFLINE) {
                dt = Time.deltaTime;
            }

            Update (dt);

            return Status;
        }

        //--------------------------------------------------------------------------------
        public Vector3 GetPosition() {
            // Linear position along the segment. direction is a unit vector, so currentDistance is
            // in world units; startPoint (0,0,0), direction (1,0,0) and currentDistance 5 give
            // (5,0,0).
            return startPoint + (direction * currentDistance);
        }

        //--------------------------------------------------------------------------------
        public void Update (float dt) {
            // World units per second: move multiplier times distancePerSec times
            // Max3DTileToUnityTile. The walk animation speed follows the same multiplier.
            float speed = entity.MoveSpeedMultiplier * entity.Props.distancePerSec * Isometric.Max3DTileToUnityTile;
            entity.Representation.SetCurrentAnimationSpeed (entity.MoveSpeedMultiplier);
            Update (speed, dt);
        }

        //--------------------------------------------------------------------------------
        private void Update (float speed, float dt) {
            // A missing or destroyed target resets the path with false and fails the task.
            // OnCharacterDamage relies on this by clearing Target, which stops the walk on the
            // next tick.
            if (entity.Target == null || ((entity.Target != null) && entity.Target.IsDestroyed)) {
                entity.Path.Reset (false);
                Status = RunStatus.Failure;
                return;
            }

            // In range, the path is reset and the outcome depends on the target. When the target
            // is not a character of another owner, shouldReturnSuccess stays false and the task
            // succeeds.
            if (entity.HasTargetInRange()) {
                entity.Path.Reset(true);

                bool shouldReturnSuccess = false;
                if (
                    entity.OwnerId != entity.Target.OwnerId
                    && entity.Target.itemType == eItemTypeId.ITY_CHAR
                ) {
                    // The two bit masks must overlap and the target must not be
                    // CBS_CHAR_T2_VANDAL. For example, targetFlags 0b0110 & attributes 0b0010 = 2,
                    // so canKilled is true.
                    bool canKilled = (entity.Target.BattleProps.targetFlags & entity.BattleProps.attributes) != 0
                                    && entity.Target.assetId != eEntityAssetId.CBS_CHAR_T2_VANDAL;

                    CharacterEntity targetCharacter = entity.Target as CharacterEntity;
                    // Makes the target stop its own path, aim at this character and abort its
                    // behaviour, so it turns to face this attacker.
                    if (targetCharacter != null && canKilled) {
                        targetCharacter.Path.Reset(false);
                        targetCharacter.Target = entity;
                        targetCharacter.Behaviour.Abort();
                    } else {
                        shouldReturnSuccess = true;
                    }
                }

                // Success unless shouldReturnSuccess is true and stopAndAttack is false. In that
                // case the character keeps walking, even though its path was already reset above.
                if (!shouldReturnSuccess || stopAndAttack) {
                    Status = RunStatus.Success;
                    return;
                }
            }

            // Distance moved this tick. With jumpingWall the addition happens twice, so wall
            // segments take half the time.
            currentDistance += speed * dt;

            if (jumpingWall) {
                currentDistance += speed * dt;
            }

            // On reaching the end, the character is snapped to targetPoint and a new segment is
            // planned from there. Any overshoot is discarded because SetupSegment restarts
            // currentDistance at 0, so the next GetPosition returns exactly the new startPoint.
            if(currentDistance >= totalDistance) {
                entity.GroundPosition = targetPoint;
                UpdateTargetPoint();
                SetupSegment();
            }

            entity.GroundPosition = GetPosition();
            UpdateJumpingWall(dt);
        }

        /// <summary>
        /// Only x and z of targetPoint are written, and nothing changes when Target is null. Within
        /// one GridX of horizontal distance, the step aims straight at the target centre; otherwise
        /// it is one tile along the normalized horizontal delta, scaled by GridX for x and GridZ
        /// for z. Example: delta (30,0,40) normalizes to (0.6,0,0.8), so with GridX = GridZ = 10
        /// the step is +6 on x and +8 on z.
        /// </summary>
        private void UpdateTargetPoint() {
            if (entity.Target != null) {
                var delta = entity.Target.WorldCentre - entity.GroundPosition;
                delta.y = 0;
                if(delta.magnitude <= Isometric.GridX) {
                    targetPoint.x = entity.Target.WorldCentre.x;
                    targetPoint.z = entity.Target.WorldCentre.z;
                }
                else {
                    delta.Normalize();
                    targetPoint.x = entity.GroundPosition.x + delta.x * Isometric.GridX;
                    targetPoint.z = entity.GroundPosition.z + delta.z * Isometric.GridZ;
                }    
            }
        }

        /// <summary>
        /// startPoint is taken before CheckForObstacle because that call may replace targetPoint
        /// with a detour. totalDistance and direction are computed afterwards, so they match the
        /// final point.
        /// </summary>
        private void SetupSegment() {
            startPoint = entity.GroundPosition;
            CheckForObstacle (targetPoint);
            Vector3 targetVector = targetPoint;
            Vector3 deltaDistance = targetVector - entity.GroundPosition;
            currentDistance = 0;
            totalDistance = deltaDistance.magnitude;
            OrientToPath();
        }

        private void OrientToPath() {
            Vector3 targetVector = targetPoint;
            Vector3 deltaDistance = targetVector - entity.GroundPosition;
            direction = deltaDistance.normalized;
            // Converts the direction to degrees and subtracts it from 360: (1,0,0) gives 360 - 0 =
            // 360, and (0,0,1) gives 360 - 90 = 270.
            entity.Representation.SetOrientation (360 - (180 / Mathf.PI) * Mathf.Atan2 (direction.z, direction.x));
        }

        /// <summary>
        /// Ground units only. While jumpingWall, height rises with speed scaled by 1 - y/max,
        /// slowing near the top and clamped to LevitateMaxHeight; max 10 and y 5 gives half speed.
        /// Otherwise any height above 0 drops using 1.1 - y/max, which is still 0.1 at the top so
        /// the descent can start there, clamped to 0.
        /// </summary>
        private void UpdateJumpingWall(float dt) {
            if (entity.IsAir ()) {
                return;
            }

            if (jumpingWall) {
                if (entity.WorldPosition.y < entity.LevitateMaxHeight) {
                    Vector3 currentPos = entity.WorldPosition;
                    float speedRatio = 1f - (currentPos.y / entity.LevitateMaxHeight);
                    currentPos.y += speedRatio * entity.LevitateSpeed * dt;
                    if (currentPos.y >= entity.LevitateMaxHeight) {
                        currentPos.y = entity.LevitateMaxHeight;
                    }
                    entity.WorldPosition = currentPos;
                }
            } else if (entity.WorldPosition.y > 0) {
                Vector3 currentPos = entity.WorldPosition;
                float speedRatio = 1.1f - (currentPos.y / entity.LevitateMaxHeight);
                currentPos.y -= speedRatio * entity.LevitateSpeed * dt;
                if (currentPos.y <= 0) {
                    currentPos.y = 0;
                }
                entity.WorldPosition = currentPos;
            }
        }

        /// <summary>
        /// Air units keep the previous jumpingWall and targetPoint. For ground units, jumpingWall
        /// is reassigned on each call and is true only for an intact defence base in the target's
        /// grid cell, which the character climbs over instead of going around.
        /// </summary>
        private void CheckForObstacle(Vector3 worldPos) {
            if (entity.IsAir () == true) {
                return;
            }

            int worldGridX = Isometric.WorldToGridX(worldPos.x);
            int worldGridZ = Isometric.WorldToGridZ(worldPos.z);
            var building = World.Instance.mCollisionMap.GetBuilding(worldGridX, worldGridZ);
            jumpingWall = building != null && !building.IsDestroyed && building.type == eEntityTypeId.BTY_DEF_BASE;
            if(jumpingWall) {
                return;
            }

            // Any other intact building blocks unless it is the character's own guild fort. Even
            // then, the finer path-collision cell must hold ObstacleValue before a detour is
            // computed, and the returned path-grid cell is converted back to world space.
            if(building != null && !building.IsDestroyed) {
                // Trying to move on castle => must change targetPoint to get around the wall.
                if (building.assetId != eEntityAssetId.BBS_GUILD_FORT || building.OwnerId != entity.OwnerId) {
                    int pathGridX = WorldPathCollisionMap.WorldToGridX(worldPos.x);
                    int pathGridZ = WorldPathCollisionMap.WorldToGridZ(worldPos.z);
                    int pathValue = World.Instance.mCollisionMap.PathCollision.Value(pathGridX, pathGridZ);
                    if(pathValue != WorldPathCollisionMap.ObstacleValue) {
                        return;
                    }

                    int nextPathGridX, nextPathGridZ;
                    FindPathAroundBuilding(entity.GroundPosition, worldGridX, worldGridZ, pathGridX, pathGridZ, out nextPathGridX, out nextPathGridZ);
                    targetPoint = WorldPathCollisionMap.GridToWorld(nextPathGridX, nextPathGridZ);
                }
            }
        }

        /// <summary>
        /// Tries three probes. A blocking building at (next X, current Z) means the obstacle lies
        /// sideways, so the detour moves along Z only. One at (current X, next Z) gives a detour
        /// along X only. Otherwise the building in the next cell is used, and the axis with the
        /// larger direction component is chosen.
        /// </summary>
        private void FindPathAroundBuilding(Vector3 currWorldPos, int nextWorldGridX, int nextWorldGridZ, int nextPathGridX, int nextPathGridZ, out int targetGridX, out int targetGridZ) {
            int currWorldGridX = Isometric.WorldToGridX(currWorldPos.x);
            int currWorldGridZ = Isometric.WorldToGridZ(currWorldPos.z);
            int currPathGridX = WorldPathCollisionMap.WorldToGridX(currWorldPos.x);
            int currPathGridZ = WorldPathCollisionMap.WorldToGridZ(currWorldPos.z);
            BuildingEntity building;

            building = GetBuildingOnPathGrid(nextWorldGridX, currWorldGridZ, nextPathGridX, currPathGridZ);
            if (building != null) {
                if (direction.z > 0) {
                    targetGridX = currPathGridX;
                    // currPathGridZ cancels out, leaving 2*GridZ + mGroundSizeZ + mCollisionSizeZ
                    // + 1. For example, GridZ 10, ground 4 and collision 3 give 28, while the
                    // negative branch gives 2*GridZ - mGroundSizeZ + mCollisionSizeZ - 1 = 18.
                    targetGridZ = currPathGridZ + 2 * building.mGroundSizeZ - (currPathGridZ - 2 * building.GridZ) - (building.mGroundSizeZ - building.mCollisionSizeZ) + 1;
                }
                else {
                    targetGridX = currPathGridX;
                    targetGridZ = currPathGridZ - (currPathGridZ - 2 * building.GridZ) - (building.mGroundSizeZ - building.mCollisionSizeZ) - 1;
                }
                return;
            }

            building = GetBuildingOnPathGrid(currWorldGridX, nextWorldGridZ, currPathGridX, nextPathGridZ);
            if (building != null) {
                if (direction.x > 0) {
                    // The same cancellation applies on the X axis: the positive side is 2*GridX +
                    // mGroundSizeX + mCollisionSizeX + 1 and the negative side is 2*GridX -
                    // mGroundSizeX + mCollisionSizeX - 1, independent of the current column.
                    targetGridX = currPathGridX + 2 * building.mGroundSizeX - (currPathGridX - 2 * building.GridX) - (building.mGroundSizeX - building.mCollisionSizeX) + 1;
                    targetGridZ = currPathGridZ;
                }
                else {
                    targetGridX = currPathGridX - (currPathGridX - 2 * building.GridX) - (building.mGroundSizeX - building.mCollisionSizeX) - 1;
                    targetGridZ = currPathGridZ;
                }
                return;
            }

            building = GetBuildingOnPathGrid(nextWorldGridX, nextWorldGridZ, nextPathGridX, nextPathGridZ);
            // Third probe: the axis follows the larger absolute component of direction, using the
            // same edge formulas as the first two probes.
            if (System.Math.Abs(direction.x) > System.Math.Abs(direction.z)) {
                // forward is +-X
                if (direction.x > 0) {
                    // Forward is +X
                    targetGridX = currPathGridX + 2 * building.mGroundSizeX - (currPathGridX - 2 * building.GridX) - (building.mGroundSizeX - building.mCollisionSizeX) + 1;
                    targetGridZ = currPathGridZ;
                }
                else {
                    // Forward is -X
                    targetGridX = currPathGridX - (currPathGridX - 2 * building.GridX) - (building.mGroundSizeX - building.mCollisionSizeX) - 1;
                    targetGridZ = currPathGridZ;
                }
            }
            else {
                // forward is +-Z
                if (direction.z > 0) {
                    // Forward is +Z
                    targetGridX = currPathGridX;
                    targetGridZ = currPathGridZ + 2 * building.mGroundSizeZ - (currPathGridZ - 2 * building.GridZ) - (building.mGroundSizeZ - building.mCollisionSizeZ) + 1;
                }
                else {
                    // Forward is -Z
                    targetGridX = currPathGridX;
                    targetGridZ = currPathGridZ - (currPathGridZ - 2 * building.GridZ) - (building.mGroundSizeZ - building.mCollisionSizeZ) - 1;
                }
            }
        }

        /// <summary>
        /// Returns the building only when the world grid cell holds one and the matching path-grid
        /// cell is marked ObstacleValue; otherwise returns null.
        /// </summary>
        private BuildingEntity GetBuildingOnPathGrid(int worldGridX, int worldGridZ, int pathGridX, int pathGridZ) {
            CollisionMap collisionMap = World.Instance.mCollisionMap;
            BuildingEntity building = collisionMap.GetBuilding(worldGridX, worldGridZ);
            if (null == building) {
                return null;
            }

            int pathValue = World.Instance.mCollisionMap.PathCollision.Value(pathGridX, pathGridZ);
            if (pathValue != WorldPathCollisionMap.ObstacleValue) {
                return null;
            }
            return building;
        }

        //--------------------------------------------------------------------------------
        private void OnCharacterDamage (Entity target, Entity attacker, float hitpoints) {
            if (Status != RunStatus.Running) {
                return;
            }

            if (entity.Path.IsInitialized == false) {
                return;
            }

            if (attacker == null) {
                return;
            }

            if (entity == null) {
                return;
            }

            if (entity.assetId == eEntityAssetId.CBS_CHAR_T2_VANDAL) {
                return;
            }

            if (target.OwnerId != entity.OwnerId || entity == target) {
                return;
            }

            if (attacker  != null && attacker.itemType != eItemTypeId.ITY_CHAR) {
                return;
            }

            if ((attacker.BattleProps.attributes & entity.BattleProps.targetFlags) == 0) {
                return;
            }

            // If that attacker is within maxHitRange, the character idles, clears Target and
            // resets its path. The next Update then sees no target and ends the task with Failure.
            if (Utils.PointInSphere (entity.GroundPosition, maxHitRange, attacker.GroundPosition)) {
                entity.PlayAnimation (eAnimation.Idle);
                entity.Target = null;
                entity.Path.Reset (false);
            }
        }
    }
}
