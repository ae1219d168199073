/*
 * Moves an ambient character through three states. It walks to a building site, paces around the
 * site while constructing, then walks home, and is removed from the ambient manager on arrival.
 * During construction it alternates a random 1 to 3 second wait with a straight walk to the next
 * corner. During the wait it plays the attack clip facing the building. Walking to the site or
 * home uses a Sequence: leave the current building, start a path search, wait for it, then follow
 * the path. Any sign that the site is finished sends the character home.
 */
using UnityEngine;
using System.Collections.Generic;

using TelreVo;

using TelreVo.PathFinding;
using TelreVo.Ninja.Animation;

using TelreVo.Ninja.Game.Shared;
using TelreVo.Math;

namespace TelreVo {
public class ConstructBuilding : Task {
    private const float WaitMin = 1;
    private const float WaitMax = 3;
    
    private enum eState {
        ON_THE_WAY,
        CONSTRUCTING,
        GO_HOME,
    }
    
    private CharacterEntity                     entity;
    
	public 	BuildingEntity						homeEnt;
    private BuildingEntity                      constructionEnt;
    private List<Vector3>                       constructionPoints;
    private int                                 constructionPointIndex;
    private eState                              currentState;
    private float                               waitTimer = WaitMax;
    
    private float                               speed;
    private Vector3                             targetPoint;
    private Vector3                             startPoint;
    private float                               currentDistance;
    private float                               totalDistance;
    private Vector3                             direction;

    /// <summary>
    /// True only once the character is heading home.
    /// </summary>
    public bool IsFariyAvailable {
        get {
            return currentState == eState.GO_HOME;
        }
    }
    
    public ConstructBuilding(
        CharacterEntity     entity,
        BuildingEntity      home,
        BuildingEntity      construction_ent,
        bool                reached,
        bool                hurry_home
    ) {
        this.entity                     = entity;

        // Public, so other code can read or change the home building.
        homeEnt            = home;
        constructionEnt                 = construction_ent;
        
        constructionPoints          = new List<Vector3>();        
        // Half the footprint in world units; a 2 by 2 footprint gives corner offsets of plus or
        // minus one grid cell on each axis.
        float halfX = constructionEnt.mGroundSizeX * 0.5f * Isometric.GridX;
        float halfZ = constructionEnt.mGroundSizeZ * 0.5f * Isometric.GridZ;
        // Corners are offsets from the building centre, added to WorldCentre when used.
        Vector3 point_LB            = new Vector3(-halfX, 0f, -halfZ);
        Vector3 point_LF            = new Vector3(-halfX, 0f, halfZ);
        Vector3 point_RF            = new Vector3(halfX, 0f, halfZ);
        Vector3 point_RB            = new Vector3(halfX, 0f, -halfZ);
        
        constructionPoints.Add(point_LB);
        constructionPoints.Add(point_LF);
        constructionPoints.Add(point_RF);
        constructionPoints.Add(point_RB);
        
        // Unity's integer Random.Range excludes the maximum, so the start index is 0, 1 or 2 and
        // never the fourth corner.
        constructionPointIndex      = Random.Range(0, 3);
        
        // An arrived character either constructs or, with hurry_home, goes home; otherwise it is
        // still on the way.
        if (reached) {
            if (hurry_home) {
                currentState = eState.GO_HOME;
            }
            else {
                currentState = eState.CONSTRUCTING;
            }
        } else {
            currentState = eState.ON_THE_WAY;
        }
    }
    
    public override void OnInitialize() {
        base.OnInitialize();
        Status                      = RunStatus.Running;
        // The float overload includes both ends, so the first wait lasts 1 to 3 seconds.
        waitTimer                   = Random.Range(WaitMin, WaitMax);
        
        // CONSTRUCTING starts with no path; the two states below build one.
        followPathBehavior          = null;
        
        if (currentState == eState.ON_THE_WAY) {
			StartFollowPath(constructionEnt);
        }
        if(currentState == eState.GO_HOME) {
			StartFollowPath(homeEnt);
        }
    }
    
    private bool IsConstructionFinished() {
		// Finished when the site is gone, a built level is destroyed, its state is no longer Idle,
		// or it is marked for removal.
		return constructionEnt == null || (constructionEnt.Dto.Level > 0 && constructionEnt.IsDestroyed) || constructionEnt.Dto.State != TelreVo.Ninja.Game.ServiceModel.Dtos.WorldEntityState.Idle
            || constructionEnt.IsRemove();
    }
    
    private Sequence followPathBehavior;
	private void StartFollowPath(BuildingEntity build_ent) {
		// FollowPath and the path search both work from entity.Target.
		entity.Target = build_ent;
		FollowPath fp = new FollowPath(entity, 90);
		fp.DisableHitObstacle();
        followPathBehavior = new Sequence(
            new WalkOutOfBuilding(entity),
            new Task(new TaskSucceedDelegate(() => {
                PathHelper.StartSearch(entity, build_ent, false);
            })),
            new Task(new TaskDelegate(() => {
                return PathHelper.WaitForSearch(entity);
            })),
            fp
        );
    }
    
    protected override RunStatus Run() {
        if(Status != RunStatus.Running) {
            return Status;
        }
		switch (currentState) {
		case eState.ON_THE_WAY:
			if (IsConstructionFinished ()) {
				StartFollowPath(homeEnt);
				currentState = eState.GO_HOME;
				return Status;
			}
			if (followPathBehavior != null) {
				followPathBehavior.Update ();
				// Any termination, success or failure, switches to constructing.
				if (followPathBehavior.IsTerminated) {
					currentState = eState.CONSTRUCTING;
					followPathBehavior = null;
				}
			}
                
			break;
		case eState.CONSTRUCTING:
			if (IsConstructionFinished ()) {
				StartFollowPath(homeEnt);
				currentState = eState.GO_HOME;
				return Status;
			}

			// Uses the per-frame delta when the world ticks by frame, otherwise the fixed step.
			float deltaTime = Time.fixedDeltaTime;
			if (World.Instance.IsUsingTickDeltaTime) {
				deltaTime = Time.deltaTime;
			}

			if (waitTimer > 0f) {
				entity.PlayAnimation (eAnimation.Att);
				Vector3 delta = constructionEnt.WorldCentre - entity.WorldPosition;
				entity.Representation.SetOrientation(360.0f - Mathf.Rad2Deg * Mathf.Atan2(delta.z, delta.x));
				waitTimer -= deltaTime;
				if (waitTimer <= 0f) {
					// Moves to a neighbouring corner either way at random.
					if (Random.value > 0.5f) {
						constructionPointIndex++;
					} else {
						constructionPointIndex--;
					}
					// Wraps around the four corners; for example, 0 minus 1 gives (-1 + 4) % 4 =
					// 3.
					constructionPointIndex = (constructionPointIndex + constructionPoints.Count) % constructionPoints.Count;

					targetPoint = constructionEnt.WorldCentre + constructionPoints [constructionPointIndex];
					direction = targetPoint - entity.GroundPosition;
					totalDistance = direction.magnitude;
					currentDistance = 0f;

					direction.Normalize ();
					entity.Representation.SetOrientation (360.0f - Mathf.Rad2Deg * Mathf.Atan2 (direction.z, direction.x));
					startPoint = entity.WorldPosition;

					entity.Representation.PlayAnimation (eAnimation.Walk, false);
					entity.Representation.SetCurrentAnimationSpeed (entity.MoveSpeedMultiplier);

				}
			} else {
				// Walking speed in world units per second, scaled by the move speed multiplier.
				speed = entity.MoveSpeedMultiplier * entity.Props.distancePerSec * Isometric.Max3DTileToUnityTile;
				currentDistance += speed * deltaTime;

				// Clamps at the corner and restarts the wait timer, so the next frame is a
				// construction wait.
				if (currentDistance > totalDistance) {
					waitTimer = Random.Range (WaitMin, WaitMax);
					currentDistance = totalDistance;
				}

				entity.WorldPosition = startPoint + direction * currentDistance;
			}
			break;
		case eState.GO_HOME:
			if (followPathBehavior != null) {
				followPathBehavior.Update ();

				if (followPathBehavior.IsTerminated) {
					// Status stays Running; the task ends when the character is removed.
					AmbientCharacterManager.Instance.RemoveCharacterEntity (entity);
				}
			}
			break;
		}
        return Status;
    }
} // end of ConstructBuilding
} // end of namespace
