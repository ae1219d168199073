/*
 * Wanders a character between random points around a centre and ends with Success as soon as an
 * enemy comes within scan range or the entity stops belonging to the local player's battle id. The
 * centre starts at the entity's own centre and moves to its hero throne once World finds one. Each
 * Run counts down a half-second scan timer. It then builds a walk Sequence to a new point, idles
 * between walks, or advances the current walk. OnInitialize must run first, because Run returns
 * early unless Status is Running.
 */
using UnityEngine;
using System.Collections.Generic;

using TelreVo.Math;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
    public class Patrol : Task
    {
        /// <summary>
        /// Number of tries GetNextPatrolPoint makes to find a point far enough from the character
        /// before it settles for the last one.
        /// </summary>
        private const int RandomPositionCountMax = 5;
        /// <summary>
        /// Bounds, in seconds, of the idle pause drawn from the world's simulation random
        /// generator.
        /// </summary>
        private const float WaitMin = 1.0f;
        private const float WaitMax= 4.0f;

        private CharacterEntity entity = null;

        /// <summary>
        /// The current walk. Null means a new one is built on the next Run; a terminated one means
        /// the character is pausing.
        /// </summary>
        private Sequence behaviorWalk = null;
        private Vector3 patrolCenter = Vector3.zero;
        private float patrolRadius = 0.0f;
        private float scanRadius = 0.0f;
        
        /// <summary>
        /// Starts at zero, so the first finished walk is followed at once by a new walk. The pause
        /// drawn at that moment is spent after the second walk, and so on.
        /// </summary>
        private float waitTimer = 0.0f;
        private float scanTimer = 0.0f;

        private HeroThrone throne = null; 

        public Patrol(CharacterEntity entity)
        {
            this.entity = entity;

            this.patrolCenter = entity.WorldCentre;
            this.throne = null;

            // Radii come from level data in grid units and are scaled by Isometric.GridX. If no
            // properties exist, both radii stay zero and every patrol point collapses onto the
            // centre.
            CharacterLevelProperties characterProps = GameData.Instance.data.CharacterData.GetLevelProperties(entity.assetId, entity.Level);          
            if(characterProps != null)
            {
                this.patrolRadius = characterProps.patrolRadius * Isometric.GridX;
                this.scanRadius = characterProps.scanRadius * Isometric.GridX;
            }
        }

        private void FindThrone()
        {
            eEntityAssetId heroId = entity.assetId;
            throne = World.Instance.GetHeroThrone(heroId);
            if(null != throne)
            {
                patrolCenter = throne.WorldCentre;
            }
        }

        /// <summary>
        /// Draws a candidate on the XZ plane at a uniform random distance up to patrolRadius and a
        /// uniform random angle, keeping the centre's y. The first candidate at least 0.8 ×
        /// patrolRadius from the character's ground position wins; with radius 10 that means 8 or
        /// more units away. After five misses the fifth candidate is returned anyway.
        /// </summary>
        protected Vector3 GetNextPatrolPoint()
        {
            if(null == throne)
            {
                FindThrone();
            }

            // Refreshes the centre on every call so that a moved throne is followed.
            if(null != throne)
            {
                patrolCenter = throne.WorldCentre;                
            }

            int randomPositionCount = 0;
            Vector3 currentPos = entity.GroundPosition;
            Vector3 nextPoint = patrolCenter;
            while(randomPositionCount < RandomPositionCountMax)
            {
                randomPositionCount++;
                float randomDist = (float)World.Instance.SimulationRand.Rand.NextDouble() * patrolRadius;
                float randomAngle = (float)World.Instance.SimulationRand.Rand.NextDouble() * Mathf.PI * 2.0f;

                nextPoint = patrolCenter;
                nextPoint.x += randomDist * Mathf.Cos(randomAngle);
                nextPoint.z += randomDist * Mathf.Sin(randomAngle);

                float distanceToMove = (currentPos - nextPoint).magnitude;

                if(distanceToMove >= patrolRadius * 0.8f )
                {
                    return nextPoint;
                }
            }

            return nextPoint;
        }

        /// <summary>
        /// Besides side, state and stealth, filters by the patroller's own target flags: a ground
        /// or air character is rejected when this entity cannot target that layer.
        /// </summary>
        private bool IsValid(CharacterEntity chara)
        {
            if(null == chara || !chara.gameObject.activeSelf)
                return false;

            BattleProperties battleProps = entity.BattleProps;
            
            if (!entity.IsEnemy(chara))
                return false;

            if (chara.IsDestroyed || chara.IsInStealth(entity))
                return false;

            if ((battleProps.targetFlags & EntityFlag.ground) == 0 && (chara.BattleProps.attributes & EntityFlag.ground) != 0)
                return false;

            if ((battleProps.targetFlags & EntityFlag.air) == 0 && (chara.BattleProps.attributes & EntityFlag.air) != 0)
                return false;
            
            return true;
        }

        /// <summary>
        /// Always false while the world runs on tick delta time, so in that mode the patrol never
        /// ends through scanning. Otherwise it is true for the first valid enemy whose centre lies
        /// within scanRadius of this entity's centre.
        /// </summary>
        private bool ScanEnemy()
        {
            if (World.Instance.IsUsingTickDeltaTime)
                return false;

            List<CharacterEntity> characters = World.Instance.Characters;

            foreach (CharacterEntity chara in characters)
            {
                if(!IsValid(chara))
                    continue;

                if(Utils.PointInSphere(entity.WorldCentre, scanRadius, chara.WorldCentre))
                {
                    return true;
                }            
            }

            return false;
        }

        public override void OnInitialize()
        {
            base.OnInitialize();

            // An entity not owned by the local player's battle id does not patrol; the task
            // finishes at once with Success.
            if (entity.OwnerId != Player.Instance.GetPlayerBattleId(Player.Instance.MapState))
            {
                Status = RunStatus.Success;
                return;
            }

            entity.Target = null;

            Status = RunStatus.Running;

        }

        public override void OnTerminate(RunStatus status)
        {
            base.OnTerminate(status);
        }

        protected override RunStatus Run()
        {
            if(Status != RunStatus.Running)
                return Status;

            // Ownership is checked again on every tick, so a change of owner ends the patrol.
            if (entity.OwnerId != Player.Instance.GetPlayerBattleId(Player.Instance.MapState))
            {
                Status = RunStatus.Success;
                return Status;
            }

            if(null == throne)
            {
                FindThrone();
            }

            // Uses the fixed timestep by default and the frame delta while the world uses tick
            // delta time, the same mode in which ScanEnemy is skipped.
            float dt = Time.fixedDeltaTime;
            if (World.Instance.IsUsingTickDeltaTime)
            {
                dt = Time.deltaTime;
            }

            scanTimer -= dt;
            // Scans at most every 0.5 seconds. Finding an enemy drops the walk, so a later restart
            // builds a fresh one.
            if (scanTimer <= 0.0f)
            {
                if (ScanEnemy())
                {
                    Status = RunStatus.Success;
                    behaviorWalk = null;
                    return Status;
                }
                scanTimer = 0.5f;
            }
            
            if (behaviorWalk == null)
            {            
                // The lambdas below capture this point, so the whole walk heads for this one
                // position.
                var patrol_point = GetNextPatrolPoint();
                entity.Target = null;                

                FollowPath followPath = new FollowPath(entity, 90);
                followPath.DisableHitObstacle();

                // Steps run in order: leave any building, start the path search, wait for it to
                // finish, clear the target again, then follow the path.
                behaviorWalk = new Sequence(
                    new WalkOutOfBuilding (entity),
                    new Task (() => PathHelper.StartSearchToPosition (entity, patrol_point, false)),
                    new Task(() => { return PathHelper.WaitForSearch(entity); }),
                    new Task(() => { entity.Target = null; }),                    
                    followPath
                );
            }
            else if (behaviorWalk.IsTerminated)
            {
                // While the pause lasts, the character idles. Once the pause is spent, the walk is
                // cleared and the next pause is drawn, so a new walk is built on the next Run.
                if(waitTimer > 0.0f)
                {
                    entity.PlayAnimation(eAnimation.Idle);
                    waitTimer -= dt;
                }
                else
                {
                    behaviorWalk = null;
                    waitTimer = World.Instance.SimulationRand.Range(WaitMin, WaitMax);
                }                
            }
            else
            {
                behaviorWalk.Update();
            }
            return Status;

        }


    }
}
