/*
 * Two ambient-character tasks that move a character frame by frame while Status is Running.
 * WalkOutOfBuilding slides the character in a straight line from its ground position to the centre
 * of an edge tile of the building it stands on, or finishes at once if it is not on an obstacle
 * cell. WalkOutOfMap finds a clear cell on grid row zero and drives a Sequence that walks out of
 * the building, searches and waits for a path there, clears the target and follows the path. It
 * then removes the character through AmbientCharacterManager.
 */
namespace TelreVo
{
    public class WalkOutOfBuilding : Task
    {
        // Member data.
        private CharacterEntity     entity;
        private UnityEngine.Vector3 startPosition;
        private UnityEngine.Vector3 targetPosition = UnityEngine.Vector3.zero;
        private UnityEngine.Vector3 direction;
        private float currentDistance;
        private float totalDistance;
        private float speed;

        public WalkOutOfBuilding(CharacterEntity entity)
        {
            this.entity = entity;
        }

        public override void OnInitialize()
        {
            base.OnInitialize();
            this.Status = RunStatus.Running;

            // Calculate target position
            var start = this.entity.GroundPosition;
            int currX = Math.Isometric.WorldToGridX(start.x);
            int currZ = Math.Isometric.WorldToGridZ(start.z);
            targetPosition = start;
            // Only a cell whose average cost reaches ObstacleValue and that maps to a building
            // gets a new target; otherwise targetPosition stays at start.
            if (World.Instance.mCollisionMap.GetAverageCost(currX, currZ) >= WorldPathCollisionMap.ObstacleValue)
            {
                BuildingEntity building = World.Instance.mCollisionMap.GetBuilding(currX, currZ);
                if (building != null)
                {
                    var endPoint = new Point2();
                    PathHelper.FindGoalOnBuildingEdge(ref endPoint, entity, building);

                    // Adding 0.5 aims at the centre of the edge tile rather than its corner.
                    targetPosition = Math.Isometric.GridToWorld(endPoint.x + 0.5f, endPoint.y + 0.5f);
                }
            }

            // Orient to path
            this.startPosition = start;
            this.direction     = targetPosition - start;

            // 57.29578 converts radians to degrees; for a direction along +x the angle is 0 and
            // the orientation passed is 360.
            this.entity.Representation.SetOrientation(360 - 57.29578f * UnityEngine.Mathf.Atan2(this.direction.z, this.direction.x));
            this.currentDistance = 0;
            // totalDistance is taken before normalizing. If start equals target it is 0, Normalize
            // leaves a zero vector, and the first Run reports Success.
            this.totalDistance   = this.direction.magnitude;

            this.direction.Normalize();

            // Animate
            this.entity.PlayAnimation(Ninja.Animation.eAnimation.Walk);
            // Speed in world units per second, scaled by the same multiplier that sets animation
            // playback speed below.
            this.speed = this.entity.MoveSpeedMultiplier * this.entity.Props.distancePerSec * Math.Isometric.Max3DTileToUnityTile;

            entity.Representation.SetCurrentAnimationSpeed(this.entity.MoveSpeedMultiplier);

            this.entity.SetVisible(true);
        }

        protected override RunStatus Run()
        {
            if (this.Status != RunStatus.Running)
            {
                return this.Status;
            }

            float dt = UnityEngine.Time.fixedDeltaTime;
            if (World.Instance.IsUsingTickDeltaTime)
            {
                dt = UnityEngine.Time.deltaTime;
            }

            this.currentDistance += this.speed * dt;

            UnityEngine.Vector3 point = this.startPosition + this.currentDistance * this.direction;
            // Snap to the target once the distance is covered so the character never overshoots;
            // with total 2, speed 3 and dt 0.8, currentDistance reaches 2.4 and the point is
            // clamped to the target.
            if (this.currentDistance >= this.totalDistance)
            {
                point       = this.targetPosition;
                this.Status = RunStatus.Success;
            }

            this.entity.GroundPosition = point;
            return this.Status;
        }
    }

    public class WalkOutOfMap : Task
    {
        // Member data.
        private CharacterEntity entity;
        private Sequence      behaviorWalk;

        public WalkOutOfMap(CharacterEntity entity)
        {
            this.entity = entity;
        }

        public override void OnInitialize()
        {
            base.OnInitialize();
            this.Status    = RunStatus.Running;
            behaviorWalk   = null;

            UnityEngine.Vector3 target_pos = UnityEngine.Vector3.zero;
            // Scan row 0 from the highest grid x downward. The first cell with ClearValue becomes
            // the goal and the scan stops. With no clear cell, behaviorWalk stays null and Run
            // reports Failure.
            for (int i = Math.Isometric.MapSizeInGrid - 1; i >= 0; i--)
            {
                int cost = World.Instance.mCollisionMap.GetAverageCost(i, 0);
                if (cost == WorldPathCollisionMap.ClearValue)
                {
                    this.entity.Target = null;
                    FollowPath follow_path_bhvr = new FollowPath(this.entity, 90);
                    follow_path_bhvr.DisableHitObstacle();
                    target_pos = Math.Isometric.GridToWorld(i, 0f);
                    // target_pos is captured by the search lambda, so the path search aims at the
                    // cell found here when that step runs.
                    behaviorWalk = new Sequence(new Behaviour[] {
                                    new WalkOutOfBuilding(this.entity),
                                    new Task(() => { PathHelper.StartSearchToPosition(this.entity, target_pos, false); }),
                                    new Task(() => { return PathHelper.WaitForSearch(this.entity); }),
                                    new Task(() => { this.entity.Target = null; }),
                                    follow_path_bhvr,
                    });
                    break;
                }
            }
        }

        protected override RunStatus Run()
        {
            if (this.Status != RunStatus.Running)
            {
                return this.Status;
            }

            if (behaviorWalk != null)
            {
                behaviorWalk.Update();

                // The character is removed whenever the sequence terminates, whatever its result,
                // and this task then reports Success.
                if (behaviorWalk.IsTerminated)
                {
                    AmbientCharacterManager.Instance.RemoveCharacterEntity(this.entity);
                    this.Status = RunStatus.Success;
                }
            }
            else
            {
                this.Status = RunStatus.Failure;
            }

            return this.Status;
        }
    }

}
