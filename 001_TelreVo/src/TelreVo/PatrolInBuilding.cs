/*
 * Moves a character in straight lines between random spots inside a building's ground footprint,
 * idling 5 to 10 seconds at each. No pathfinding is used: PickSpot aims the character, and Run
 * steps it by speed times frame delta until the spot's distance is covered. OnInitialize records
 * the footprint and must come before Run. The task never fails. It succeeds only after the
 * building was selected and then, once deselected, sits at a different grid origin.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Animation;
using TelreVo.Math;

namespace TelreVo
{
    public class PatrolInBuilding : Task
    {
        private const float WaitMin = 5.0f;
        private const float WaitMax = 10.0f;

        private enum eState {Wait, Pickspot, Move}

        private BuildingEntity target = null;
        private CharacterEntity character = null;
        private Vector2 patrolGridMin;
        private Vector2 patrolGridMax;
        /// <summary>
        /// World units per second, from the character's move multiplier, its base distance per
        /// second and the tile conversion factor.
        /// </summary>
        private float speed;        

        private Vector2 favouriteSpot;
        private Vector3 moveDir;
        /// <summary>
        /// totalDistanceSq receives the plain straight-line distance to the spot and moveDistanceSq
        /// sums plain step lengths, so the two compare like for like.
        /// </summary>
        private float totalDistanceSq;
        private float moveDistanceSq;
        private float waitTimer;
        /// <summary>
        /// Set once the building is seen selected, which arms the move check in Run.
        /// </summary>
        private bool pendingMove;

        private eState state = eState.Move;
        
        public PatrolInBuilding(BuildingEntity target, CharacterEntity character)
        {
            this.target = target;
            this.character = character;
            this.pendingMove = false;
            this.favouriteSpot = new Vector2();
            this.speed = character.MoveSpeedMultiplier * character.Props.distancePerSec * Isometric.Max3DTileToUnityTile;     
        }

        /// <summary>
        /// Reports no move while the building is still selected. Afterwards it compares the
        /// building's grid origin with the one recorded in OnInitialize.
        /// </summary>
        private bool HasBuildingMoved()
        {
            if (target.IsSelected)
                return false;
            return patrolGridMin.x != target.GridX || patrolGridMin.y != target.GridZ;
        }

        /// <summary>
        /// Picks a random grid spot within the recorded bounds, converts it to world space, stores
        /// the direction and distance to it, resets the walked distance and turns the character
        /// toward it.
        /// </summary>
        private void PickSpot()
        {
            float distX, distZ;
            AmbientCharacterManager.RandPosWithinArmyFort(out distX, out distZ, patrolGridMin.x, patrolGridMax.x, patrolGridMin.y, patrolGridMax.y);
            favouriteSpot.x = distX;
            favouriteSpot.y = distZ;

            Vector3 chosenPos = Isometric.GridToWorld(favouriteSpot.x, favouriteSpot.y);            
            moveDir = chosenPos - character.GroundPosition;
            moveDistanceSq = 0.0f;
            totalDistanceSq = moveDir.magnitude;            
            moveDir.Normalize();

            OrientToPath();
        }

        public override void OnInitialize()
        {
            base.OnInitialize();

            patrolGridMin = new Vector2(target.GridX, target.GridZ);
            patrolGridMax = new Vector2(target.GridX + target.mGroundSizeX, target.GridZ + target.mGroundSizeZ);
            pendingMove = false;

            PickSpot();
            state = eState.Move;
            character.PlayAnimation(eAnimation.Walk);
        }

        private void OrientToPath()
        {
            // 57.29578 converts radians to degrees; subtracting from 360 turns the XZ direction
            // angle into the orientation's opposite sense of rotation.
            character.Representation.SetOrientation(360.0f - 57.29578f * Mathf.Atan2 (moveDir.z, moveDir.x)); 
        }

        protected override RunStatus Run()
        {
            // While the building is being moved, the character keeps patrolling; the task ends
            // only after deselection at a new origin.
            if(pendingMove && !target.IsSelected && HasBuildingMoved())
            {
                Status = RunStatus.Success;
                return Status;
            }            

            if(target.IsSelected)
            {
                pendingMove = true;
            }

            switch (state)
            {
                case eState.Move:
                    {
                        float moveDist = speed * Time.deltaTime;
                        character.GroundPosition += moveDir * moveDist;
                        moveDistanceSq += moveDist;

                        // Position is not clamped, so the character can overshoot by up to one
                        // step. Speed 2 and delta 0.5 give steps of 1, so a 2.5 distance ends
                        // after 3 steps, 0.5 beyond the spot.
                        if(moveDistanceSq >= totalDistanceSq)
                        {
                            state = eState.Wait;
                            // Uses Unity's global Random, not the world's simulation random.
                            waitTimer = Random.Range(WaitMin, WaitMax);
                            character.PlayAnimation(eAnimation.Idle);
                        }

                        character.RefreshPriority();
                        
                        break;
                    }
                case eState.Wait:
                    {
                        waitTimer -= Time.deltaTime;
                        if(waitTimer <= 0.0f)
                        {
                            PickSpot();
                            state = eState.Move;
                            character.PlayAnimation(eAnimation.Walk);
                        }
                        break;
                    }
                default:
                    break;
            }

            Status = RunStatus.Running;
            return Status;
        }
    }    
}
