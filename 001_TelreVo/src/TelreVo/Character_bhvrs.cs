using UnityEngine;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
    // Find a path to the start of the targeted building. If unsuccessful, fail this behavior.
    // If we get a path, walk along it.
    public class WalkToPathStart : Behaviour
    {
        // Member data.
        private CharacterEntity     entity;
        /// <summary>
        /// Set by OnBuildingDestroyed. It is checked first in OnUpdate so the walk fails on the
        /// next update.
        /// </summary>
        private bool                abort;
        private UnityEngine.Vector3 startPoint;
        private UnityEngine.Vector3 targetPoint;
        private UnityEngine.Vector3 direction;
        private float               currentDistance;
        private float               totalDistance;

        /*
         ***************** PUBLIC INTERFACE : BEHAVIOUR (OVERRIDEN) *****************
         */
        public WalkToPathStart(CharacterEntity entity)
        {
            this.entity = entity;
        }

        // Request a path for this character. If path exists, set up to walk along it.
        public override void OnInitialize()
        {
            base.OnInitialize();
            this.Status = RunStatus.Running;
            this.entity.SetVisible(true);
            
            this.abort = false;

            // This can still be CharacterPath.InvalidStartPos while the search is pending.
            // OrientToPath then skips orientation, and UpdateWalkTowardsTarget does not advance
            // until the start is valid.
            this.targetPoint = this.entity.Path.StartPosition;
            SetupSegment();

            // The subscribe here and the unsubscribe in OnTerminate must test the same condition,
            // or the handler stays attached to World.
            if( !entity.IsAir() ) // This change is important for Air Units, as they could be moved due to other air units
                World.Instance.OnBuildingDestroyed += OnBuildingDestroyed;
        }

        // Swap to idle if we didn't really complete.
        public override void OnTerminate(RunStatus status)
        {
            // A SearchId of zero or less means no search is outstanding, so the walk animation is
            // replaced with idle.
            if (this.entity.Path.SearchId <= 0)
            {
                this.entity.PlayAnimation(Ninja.Animation.eAnimation.Idle);
            }

            // If we're at our target, no longer need to be considered a high priority search.
            this.entity.PathSearchPriority = PathFinding.SearchPriority.Normal;

            if( !entity.IsAir() ) // This change is important for Air Units, as they could be moved due to other air units
                World.Instance.OnBuildingDestroyed -= OnBuildingDestroyed;
        }

        // Walk along the path until we approach the end.
        public override RunStatus OnUpdate()
        {
            if (this.abort)
            {
                this.Status = RunStatus.Failure;
                return this.Status;
            }

            if (this.Status != RunStatus.Running)
            {
                return this.Status;
            }

            if (this.entity.Path == null)
            {
                this.Status = RunStatus.Failure;
                return RunStatus.Failure;
            }

            // Only DEMO mode uses the frame delta. Every other mode steps by the fixed timestep.
            float dt = UnityEngine.Time.fixedDeltaTime;
            if (World.Instance.mode == World.eMode.DEMO)
            {
                dt = UnityEngine.Time.deltaTime;
            }

            UpdateWalkTowardsTarget(dt);

            return this.Status;
        }

        // Return the point on the line that we're at.
        public UnityEngine.Vector3 GetPosition()
        {
            return this.startPoint + this.direction * this.currentDistance;
        }

        /*
         ***************** PUBLIC INTERFACE *****************
         */

        // Update whether we've reached our destination and whether to progress along it.
        public void UpdateWalkTowardsTarget(float dt)
        {
            // The walk to the path start runs at 80% speed. The animation is scaled by the same
            // 0.8 so the feet match ground movement.
            float speed = 0.8f * entity.MoveSpeedMultiplier * this.entity.Props.distancePerSec * Math.Isometric.Max3DTileToUnityTile;

            this.entity.Representation.SetCurrentAnimationSpeed(0.8f * this.entity.MoveSpeedMultiplier);

            // Check if the building is Destroyed
            if (this.entity.Target != null && this.entity.Target.IsDestroyed)
            {
                // Cancel search
                this.Status = RunStatus.Failure;
                // The target is gone, so drop the pending search and the path. Failing here lets
                // the enclosing tree choose a new target.
                World.Instance.PathFinder.CancelSearch(this.entity.Path.SearchId);
                this.entity.Path.Reset(false);
                this.entity.PathSearchPriority = PathFinding.SearchPriority.Normal;
                return;
            }

            // The path start is unknown until the search supplies it. Without it the character
            // does not move.
            bool hasTarget = this.entity.Path.StartPosition != CharacterPath.InvalidStartPos;
            if (hasTarget && this.targetPoint != this.entity.Path.StartPosition)
            {
                this.targetPoint = this.entity.Path.StartPosition;
                SetupSegment();
            }

            // If the search has completed and we're at the start of our path and
            // have a valid target, then we should be high priority still.
            if (this.entity.PathSearchPriority == PathFinding.SearchPriority.High && hasTarget
                && this.currentDistance < this.totalDistance)
            {
                // Progress along path.
                this.currentDistance      += speed * dt;
                // The character advances only while high priority, with a known start and before
                // reaching totalDistance as measured when the segment was set up.
                this.entity.GroundPosition = GetPosition();
            }
            else
            {
                // We're no longer high priority as we're at the start of our path
                this.entity.PathSearchPriority = PathFinding.SearchPriority.Normal;

                // At the path start, this behaviour's result becomes the search result, so it
                // stays Running until the search completes.
                this.Status = PathHelper.WaitForSearch(this.entity);
                if (this.Status != RunStatus.Success)
                {
                    this.entity.PlayAnimation(Ninja.Animation.eAnimation.Idle);
                }
                return;
            }
        }
        // Set up the next segment of our walk.
        private void SetupSegment()
        {
            this.startPoint            = this.entity.GroundPosition;
            UnityEngine.Vector3 target = this.targetPoint;
            UnityEngine.Vector3 vector = target - this.entity.GroundPosition;
            this.currentDistance = 0;
            this.totalDistance   = vector.magnitude;

            OrientToPath();
        }

        // Orient this character to the move along the current segment.
        private void OrientToPath()
        {
            if (this.targetPoint == CharacterPath.InvalidStartPos)    // Not set yet
            {
                return;
            }

            UnityEngine.Vector3 target = this.targetPoint;
            UnityEngine.Vector3 vector = target - this.entity.GroundPosition;
            this.direction = vector.normalized;

            this.entity.Representation.SetOrientation(360 - 57.29578f * UnityEngine.Mathf.Atan2(this.direction.z, this.direction.x));
        }

        /// <summary>
        /// Aborts the walk when a BTY_DEF_BASE other than our own target is destroyed by an
        /// attacker. It applies if that attacker shared our final target or the building was within
        /// 5 grid cells of us.
        /// </summary>
        private void OnBuildingDestroyed(BuildingEntity building, Entity attacker)
        {
            // don't do anything if already processing an event
            if (Status != RunStatus.Running)
                    return;

            // A null attacker is returned early, before attacker.FinalTarget is read below.
            if( null == this.entity.Target || (this.entity.Target == building) || attacker == null )
                return;

            if (building.type != eEntityTypeId.BTY_DEF_BASE)
                return;
           
            
            if (this.entity.FinalTarget == attacker.FinalTarget || Math.Utils.PointInSphere(building.WorldCentre, Math.Isometric.GridX * 5f, entity.WorldCentre))   // 5 grids is decent enough for blast radius of any explosive defense
            {
                World.Instance.PathFinder.CancelSearch(this.entity.Path.SearchId);
                this.entity.Path.Reset(false);
                this.abort = true;
            }
        }
    }

    /// <summary>
    /// Visits several buildings, pausing WaitMin to WaitMax seconds after each, then heads home and
    /// is removed.
    /// </summary>
    public class Wander : Task
    {
        private const float    WaitMin = 1f;
        private const float    WaitMax = 3f;
        private const int      MinBuildingCount = 4;
        private const int      MaxBuildingCount = 8;

        // Member data.
        private CharacterEntity entity;
        private Sequence       followPathBehavior;
        private float          waitTimer          = 3f;
        /// <summary>
        /// If randomVisitCount is never set, the character makes four legs, the last one home.
        /// </summary>
        private int            visitedBuildingNum = MinBuildingCount;

        public Wander(CharacterEntity entity)
        {
            this.entity = entity;
        }

        /// <summary>
        /// Setting this false leaves one leg, so the next destination chosen is home.
        /// </summary>
        public bool randomVisitCount
        {
            set
            {
                if (value)
                {
                    visitedBuildingNum = World.Instance.SimulationRand.Rand.Next(MinBuildingCount, MaxBuildingCount);
                }
                else
                {
                    visitedBuildingNum = 1;
                }
            }
        }

        public override void OnInitialize()
        {
            base.OnInitialize();
            this.Status = RunStatus.Running;
            this.waitTimer = World.Instance.SimulationRand.Range(WaitMin, WaitMax);
        }

        private BuildingEntity GetHomeBuilding()
        {
            if (World.Instance.mode == World.eMode.DEMO || World.Instance.mode == World.eMode.PVP)
            {
                return World.Instance.TreeOfLife;
            }
            else
            {
                System.Collections.Generic.List<BuildingEntity> drHuts = new System.Collections.Generic.List<BuildingEntity>();
                foreach (var building in World.Instance.Buildings)
                {
                    if (building.assetId == eEntityAssetId.BBS_ENEMY_LIZARDMAN_HUT)
                        drHuts.Add(building);
                }

                if (drHuts.Count > 0)
                    return drHuts[World.Instance.SimulationRand.Rand.Next(0, drHuts.Count)];

                // With no lizardman huts, any building can be home. An empty Buildings list throws
                // here.
                return World.Instance.Buildings[World.Instance.SimulationRand.Rand.Next(0, World.Instance.Buildings.Count)];
            }
        }

        /// <summary>
        /// The count is decremented before choosing. When it reaches zero the destination is home,
        /// so the final leg always walks home.
        /// </summary>
        private BuildingEntity GetNextDestination()
        {
            var home   = GetHomeBuilding();
            var target = home;
            visitedBuildingNum--;
            if (visitedBuildingNum <= 0)
            {
                return target;
            }

            // Up to 40 random picks try to avoid home and defence bases. If all of them miss, the
            // last pick is used anyway.
            const int kAttemptLimit = 40;
            for (int idx = 0; idx < kAttemptLimit; idx++)
            {
                int building_num = World.Instance.SimulationRand.Rand.Next(0, World.Instance.Buildings.Count);
                target = World.Instance.Buildings[building_num];
                if ((target != home) && (target.type != eEntityTypeId.BTY_DEF_BASE))
                {
                    break;
                }
            }
            return target;
        }

        protected override RunStatus Run()
        {
            if (this.Status != RunStatus.Running)
            {
                return this.Status;
            }

            if (this.followPathBehavior == null)
            {
                BuildingEntity target_ent = GetNextDestination();
                entity.Target = target_ent;

                FollowPath follow_path_bhvr = new FollowPath(entity, 90);
                follow_path_bhvr.DisableHitObstacle();
                this.followPathBehavior = new Sequence(new Behaviour[] 
                { 
                    new WalkOutOfBuilding(this.entity), 
                    new Task(() => { PathHelper.StartSearch(this.entity, target_ent, false); }), 
                    new Task(() => { return PathHelper.WaitForSearch(this.entity); }),
                    follow_path_bhvr,
                });
            }
            else if (this.followPathBehavior.IsTerminated)
            {
                // Removal happens here, but this call still continues into the wait branch below.
                if (this.visitedBuildingNum <= 0)
                {
                    AmbientCharacterManager.Instance.RemoveCharacterEntity(this.entity);
                }

                if (this.waitTimer > 0f) // Hold in place for a while.
                {
                    // We don't have an "idle" per se. "Att" is currently a decent stopgap.
                    this.entity.PlayAnimation(Ninja.Animation.eAnimation.Att);
                    float dt = UnityEngine.Time.fixedDeltaTime;
                    if (World.Instance.IsUsingTickDeltaTime)
                    {
                        dt = UnityEngine.Time.deltaTime;
                    }
                    this.waitTimer -= dt;
                }
                else
                {
                    // Clearing the sequence makes the next Run pick a fresh destination.
                    this.followPathBehavior = null;
                    this.waitTimer = World.Instance.SimulationRand.Range(WaitMin, WaitMax);
                }
            }
            else
            {
                this.followPathBehavior.Update();
            }
            return this.Status;
        }
    }
}
