/*
 * Moves a character along its computed waypoint path one simulation step at a time, and stops it
 * to fight enemy walls or nearby attackers on the way. FollowPath.OnUpdate picks the time step and
 * calls Update. Update first lets the optional AttackTarget behaviour strike a blocking wall, then
 * advances a distance along the current straight segment. SetupSegment and OrientToPath begin each
 * new segment. The walk ends with Success at the last waypoint or when the target is in range, and
 * with Failure when the target is lost or keeps moving. Two world events, subscribed in
 * OnInitialize and removed in OnTerminate, can reset the path and retarget the entity mid-walk.
 * HideAndRemove walks a character straight to a point beside its army fort and then removes it,
 * while HitBuilding casts the active spell at the current target until the target is destroyed.
 */
using System;
using System.Linq;
using UnityEngine;
using TelreVo.PathFinding;
using TelreVo.Ninja.Animation;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
	/// <summary>
	/// FollowPath Task.
	/// 
	/// </summary>
	public class FollowPath : Behaviour
	{
		/// <summary>
		/// maxHitRange_ turns the entity's grid range into world units. When tick delta time is in
		/// use, hitObstacle_ stays null, so walls are jumped over instead of attacked.
		/// </summary>
		public FollowPath(CharacterEntity entity, int maxNumFramesUntilAbort = 90)
		{
			maxNumFramesUntilAbort_ = maxNumFramesUntilAbort;
			
			mEntity = entity;
			
			maxHitRange_ = mEntity.MaxGridRange() * Isometric.GridX;
			
			if (World.Instance.IsUsingTickDeltaTime)
			{
				hitObstacle_ = null;
			}
			else
			{
				hitObstacle_ = new AttackTarget(mEntity);
			}
		}
		
		/// <summary>
		/// With hitObstacle_ null, CheckForObstacle only sets jumpingWall_, and Update then runs
		/// UpdateJumpingWall.
		/// </summary>
		public void DisableHitObstacle()
		{
			hitObstacle_ = null;
		}
		
		public override void OnInitialize()
		{
			base.OnInitialize();

			Status = RunStatus.Running;
			
			// Without a ready path the behaviour fails here, before any event handler is
			// subscribed.
			if (false == mEntity.Path.IsInitialized)
			{
				Status = RunStatus.Failure;
				return;
			}
			
			// FinalTarget keeps the real destination, so Target can be swapped to a wall or an
			// attacker and restored afterwards.
			mEntity.FinalTarget = mEntity.Target;
			
			if (null != hitObstacle_)
			{
				hitObstacle_.Reset();
			}
			
			mEntity.PlayerAnimationRandomFrame(eAnimation.Walk);
			
			// Next's upper bound is exclusive, so the default of 90 gives a grace count from 0 to
			// 89. It is spent only after the target is destroyed or comes into range.
			numFramesUntilAbort_ = World.Instance.SimulationRand.Rand.Next(0, maxNumFramesUntilAbort_);
			
			currentPoint_ = 0;
			// Net effect: with two or more waypoints the walk starts toward index 1, and with a
			// single waypoint it stays at index 0.
			if (mEntity.Path.Waypoints.Count > 1 || mEntity.GroundPosition == mEntity.Path.Waypoints[0])
			{
				currentPoint_ = 1 == mEntity.Path.Waypoints.Count ? 0 : 1;
			}
			
			
			SetupSegment();
			
			mEntity.SetVisible(true);
			
			// These conditions must match the ones in OnTerminate exactly, or the handler would
			// stay attached to World after the behaviour ends.
			if (false == mEntity.IsAir() && World.eMode.normalonline != World.Instance.mode)
			{
				World.Instance.OnBuildingDestroyed+= this.OnBuildingDestroyed;
			}
			
			World.Instance.OnCharacterDamage += this.OnCharacterDamage;
		}
		public override void OnTerminate(RunStatus status)
		{
			mEntity.PlayAnimation(eAnimation.Idle);
			mEntity.Path.Reset(true);
			
			if (false == mEntity.IsAir() && World.eMode.normalonline != World.Instance.mode)
			{
				World.Instance.OnBuildingDestroyed -= this.OnBuildingDestroyed;
			}
			
			World.Instance.OnCharacterDamage -= this.OnCharacterDamage;
		}
		
		public override RunStatus OnUpdate()
		{
			// Once Status has left Running, every later call returns it unchanged and the entity
			// no longer moves.
			if (Status != RunStatus.Running)
			{
				return Status;
			}
			
			if (null == mEntity.Path)
			{
				Status = RunStatus.Failure;
				return RunStatus.Failure;
			}
			
			if (false == mEntity.Path.IsInitialized)
			{
				Status = RunStatus.Failure;
				return RunStatus.Failure;
			}
			
			// The fixed step is the default, and the frame delta is used in tick mode;
			// HideAndRemove chooses its step the same way.
			float dt = Time.fixedDeltaTime;
			if (World.Instance.IsUsingTickDeltaTime)
			{
				dt = Time.deltaTime;
			}
			
			Update(dt);
			
			
			return Status;
		}
		
		public Vector3 GetPosition()
		{
			// direction_ is a unit vector, so currentDistance_ is a world distance along the
			// segment. For example, a start of (0,0,0), a direction of (1,0,0) and a distance of
			// 2.5 give (2.5,0,0).
			return (segmentStartPoint_ + direction_ * currentDistance_);
		}

        //Updates the movement.  This function moves the player along the path, such as switching from one waypoint to the next, updating the animation, etc
		public void Update(float dt)
		{
			// While a wall attack is still running, the entity does not move this frame.
			if (UpdateHitWall())
			{
				return;
			}
			
			 
			UpdateLevitate();
			
			 
			
			// Speed is recomputed every frame from the current multiplier, and the walk animation
			// is scaled by that same multiplier.
			float speed = mEntity.MoveSpeedMultiplier * mEntity.Props.distancePerSec * Isometric.Max3DTileToUnityTile;
			
			mEntity.Representation.SetCurrentAnimationSpeed(mEntity.MoveSpeedMultiplier);
			
			Update(speed, dt);
		}
		
		/// <summary>
		/// Updates the hit wall.
		/// </summary>
		/// <returns>
		/// The hit wall this update cycle? <c>true</c> : <c>false.</c>
		/// </returns>
		bool UpdateHitWall()
		{
			
			// Returns true only while an attack is running and the final target still exists. Each
			// false exit after an active attack points Target back at FinalTarget and resumes the
			// walk animation.
			if (null == hitObstacle_)
			{
				return false;
			}
			
			
			if (false == hitObstacle_.IsRunning)
			{
				return false;
			}
			
			
			
			// Levitating units stop attacking walls and carry on walking.
			if (mEntity.IsLevitating)
			{
				hitObstacle_.Reset();
				
				mEntity.Target = mEntity.FinalTarget;
				
				mEntity.PlayerAnimationRandomFrame(eAnimation.Walk);
				
				return false;
			}
			
			if (null != mEntity.Target && mEntity.Target.IsDestroyed)
			{
				mEntity.Target = mEntity.FinalTarget;
			
				mEntity.PlayerAnimationRandomFrame(eAnimation.Walk);
			
				return false;
			}
			
			RunStatus s = hitObstacle_.Update();
			
			bool targetDestroyed = (null != mEntity.FinalTarget && mEntity.FinalTarget.IsDestroyed);
			if( s == RunStatus.Running && !targetDestroyed)
			{
				return true;
			}
			// Zeroing the counter makes the next movement step, which sees the restored but
			// destroyed Target, fail at once.
			if (targetDestroyed)
			{
				numFramesUntilAbort_ = 0;
			}
			mEntity.Target = mEntity.FinalTarget;
			
			mEntity.PlayerAnimationRandomFrame(eAnimation.Walk);
			
			return false;
			
		}

		void UpdateLevitate()
		{
			if (!mEntity.IsLevitating)
			{
				return;
			}
		}

		/// <summary>
		/// Update entity along path.
		/// </summary>
		void Update(float speed, float dt)
		{
			// An index past the end also returns without changing Status, so the behaviour keeps
			// reporting Running.
			if (null == mEntity.Path.Waypoints || currentPoint_ >= mEntity.Path.Waypoints.Count)//occasionally for mages this path will be released after received a callback for a damage event
			{
				return;
			}
			
			// This is a grace period after the target dies: the count drops by one per step and
			// fails at zero. A count of 40 fails on the 40th step, and a count of 0 fails on the
			// first.
			if (null != mEntity.Target && mEntity.Target.IsDestroyed)
			{
				numFramesUntilAbort_--;
				if (numFramesUntilAbort_ <= 0)
				{
					mEntity.Path.Reset(false);
					Status = RunStatus.Failure;
					return;
				}
			}
		
		
			
			if (mEntity.HasTargetInRange())
			{
				// Non-ranged units drop to -30 and succeed at once. A ranged unit keeps its count
				// minus 30 per step, so a count of 75 goes 45, 15, -15 and succeeds on its third
				// step in range.
				numFramesUntilAbort_ = eEntityTypeId.CTY_CHAR_RANGE == mEntity.type ? numFramesUntilAbort_ : 0;
				numFramesUntilAbort_ -= 30;
				
				if (numFramesUntilAbort_ <= 0)
				{
					mEntity.Path.Reset(true);
					Status = RunStatus.Success;
					return;
				}
			}
			
			// A character target that has not yet reached its own path destination makes this walk
			// fail.
			if (null != mEntity.Target && mEntity.Target.itemType == eItemTypeId.ITY_CHAR)
			{
				CharacterEntity targetChar = mEntity.Target as CharacterEntity;
				if (null != targetChar && false == targetChar.Path.ReachedDestination)
				{
					mEntity.Path.Reset(false);
					Status = RunStatus.Failure;
					return;
				}
			}
			
		
			currentDistance_ += speed * dt;
			// Jumping a wall adds the step twice, so the unit moves at double speed.
			if (jumpingWall_)
			{
				currentDistance_ += speed * dt;
			}
			// Any distance beyond the segment end is dropped, because SetupSegment restarts at
			// zero from the waypoint just reached.
			if (currentDistance_ >= totalDistance_)
			{
				// Move to next waypoint
				++currentPoint_;
				
				if (currentPoint_ >= mEntity.Path.Waypoints.Count)
				{
					currentDistance_ = 0;
					mEntity.GroundPosition = mEntity.Path.Waypoints[currentPoint_ - 1];
					mEntity.Path.Reset(true);
					Status = RunStatus.Success;
					return;
				}
				// Snapping to the reached waypoint comes first, because SetupSegment measures the
				// next segment from GroundPosition.
				mEntity.GroundPosition = mEntity.Path.Waypoints[currentPoint_ - 1];
				
				SetupSegment();
			}
			
			mEntity.GroundPosition = GetPosition();
			
			// The obstacle test looks at the waypoint being approached, not at the entity's
			// current cell.
			CheckForObstacle(mEntity.Path.Waypoints[currentPoint_]);
			if (null == hitObstacle_)
			{
				UpdateJumpingWall(dt);
			}
		}
		
		void SetupSegment()
		{
			Vector3 nextPoint = mEntity.Path.Waypoints[currentPoint_];
			Vector3 dir = nextPoint - mEntity.GroundPosition;
			
			currentDistance_ = 0;
			// If the next waypoint equals the current position, the length is 0. The next step
			// then completes this segment at once.
			totalDistance_ = dir.magnitude;
			segmentStartPoint_ = mEntity.GroundPosition;
			
			OrientToPath();
		}
		
		/// <summary>
		///	Face entity to direction of next waypoint.
		/// </summary>
		void OrientToPath()
		{
			Vector3 nextPoint = mEntity.Path.Waypoints[currentPoint_];
			Vector3 dir = nextPoint - mEntity.GroundPosition;
			direction_ = dir.normalized;
			
			// 57.29578 converts radians to degrees. For example, a direction of (0,0,1) gives
			// atan2 = π/2, which is 90°, so the orientation is 270.
			mEntity.Representation.SetOrientation((float)(360F - 57.29578F * Mathf.Atan2(direction_.z, direction_.x)));
		}
		
		/// <summary>
		/// Update for a unit which is jumping over a wall.
		/// With sufficient refactoring this behaviour could be plugged into the update after finding out where these
		/// mechanics are required.
		/// </summary>
		/// <param name='dt'>
		/// Delta time.
		/// </param>
		void UpdateJumpingWall(float dt)
		{
			if (mEntity.IsAir())
			{
				return;
			}
			if (jumpingWall_)
			{
				if (mEntity.WorldPosition.y < mEntity.LevitateMaxHeight)
				{
					Vector3 pos = mEntity.WorldPosition;
					// The rise slows as the height nears the peak. With a maximum of 2 and y = 1,
					// the factor is 0.5; at y = 0 it is 1.
					float yNorm = 1.0f - pos.y / mEntity.LevitateMaxHeight; // reach peak y slowly
					pos.y += yNorm * mEntity.LevitateSpeed * dt;
					if (pos.y >= mEntity.LevitateMaxHeight)
					{
						pos.y = mEntity.LevitateMaxHeight;
					}
					mEntity.WorldPosition = pos;
				}
			}
			else
			{
				if (mEntity.WorldPosition.y > 0)
				{
					Vector3 pos = mEntity.WorldPosition;
					// The 1.1 keeps the factor at 0.1 or more even at the peak, so the descent
					// cannot stall; the height is then clamped at 0.
					float yNorm = 1.1f - pos.y / mEntity.LevitateMaxHeight; // get to sea level slowly
					pos.y -= yNorm * mEntity.LevitateSpeed * dt;
					if (pos.y <= 0)
					{
						pos.y = 0;
					}
					mEntity.WorldPosition = pos;
				}
			}
		}
		
		/// <summary>
		/// Checks if the next waypoint is occupied by an enemy wall.
		/// If it is and the wall is in range, the entity attacks it before moving on.
		/// </summary>
		void CheckForObstacle(Vector3 worldPos)
		{


			if (mEntity.IsAir())
			{
				return;
			}

			int x = Isometric.WorldToGridX(worldPos.x);
			int z = Isometric.WorldToGridZ(worldPos.z);
			
			BuildingEntity building = World.Instance.mCollisionMap.GetBuilding(x, z);
			
			// In jump mode, any BTY_DEF_BASE building in the next cell counts, whatever its owner
			// or state.
			if (null == hitObstacle_)
			{
				if (null != building && eEntityTypeId.BTY_DEF_BASE == building.type)
				{
					jumpingWall_ = true;
				}
				else
				{
					jumpingWall_ = false;
				}
				
				return;
			}
			
			if (mEntity.IsLevitating)
			{
				return;
			}
			
			if (null != building && 
			    eEntityTypeId.BTY_DEF_BASE == building.type && 
			    false == building.IsDestroyed &&
			    building.OwnerId != mEntity.OwnerId)
		   
			{
				// cheesy - check if mage is in range to pound a unit already, then stop it
				
				if ( eEntityTypeId.CTY_CHAR_RANGE == mEntity.type && mEntity.HasTargetInRange())
				{
					mEntity.Path.Reset(true);
					Status = RunStatus.Success;
					return;
				}
				
				// Target is set to the wall so that HasTargetInRange measures against it, and it
				// is restored if the wall is out of range.
				mEntity.Target = building;
				
				if (false == mEntity.HasTargetInRange())
				{
					mEntity.Target = mEntity.FinalTarget;
					return;
				}
				// If this call leaves the attack running, UpdateHitWall takes over on later frames
				// and holds the entity in place.
				RunStatus s = hitObstacle_.Update();
				
				bool targetDestroyed = (null != mEntity.FinalTarget && mEntity.FinalTarget.IsDestroyed);
				if( s != RunStatus.Running || targetDestroyed)
				{
					if (targetDestroyed)
					{
						numFramesUntilAbort_ = 0;
					}
					mEntity.Target = mEntity.FinalTarget;
					
					mEntity.PlayerAnimationRandomFrame(eAnimation.Walk);
					hitObstacle_.Reset();
				
					// Recomputes direction_ from the current position and restores the facing
					// after the attack turned the entity.
					OrientToPath();
					
				}
			}
		}
		
		void OnBuildingDestroyed(BuildingEntity building, Entity attacker)
		{
			// The entity stops when the attacker shares its final target, when its wall target
			// lies in the same row or column as the destroyed wall, or when that wall is within 8
			// grid cells.
			if (mEntity.IsDestroyed || Status != RunStatus.Running || false == mEntity.Path.IsInitialized)
			{
				return;
			}
			
			if (null == mEntity.Target || mEntity.Target == building || null == attacker)
			{
				return;
			}
			if (eEntityTypeId.BTY_DEF_BASE != building.type)
			{
				return;//only buildings can block
			}
			
			bool targetClumpedWithAttacker = false;
			if(eEntityTypeId.BTY_DEF_BASE == mEntity.Target.type)
			{
				int targetGridX =  mEntity.Target.GridX - building.GridX;
				int targetGridZ =  mEntity.Target.GridZ - building.GridZ;
				
				// For example, a target at (5,3) and a building at (5,7) give (0,-4), which is
				// true. A diagonal offset such as (1,-3) is false, and so is the same cell.
				targetClumpedWithAttacker = (0 != targetGridX && targetGridZ == 0) ||  (0 == targetGridX && 0 != targetGridZ);
			}
			if(mEntity.FinalTarget == attacker.FinalTarget
			   || targetClumpedWithAttacker
			  	|| Utils.PointInSphere(building.WorldCentre, Isometric.GridX * 8, mEntity.WorldCentre))
			{
				mEntity.PlayAnimation(eAnimation.Idle);
				
				mEntity.Target = null;			
				if (null != hitObstacle_)
				{
					hitObstacle_.Reset();
				}
				mEntity.Path.Reset(false);
				
				numFramesUntilAbort_ = 0;
			}
		}
		
		void OnCharacterDamage(Entity target, Entity attacker, float hitpoints)
		{
			// The entity reacts only to damage done to another unit of its own owner.
			if (mEntity.IsDestroyed || Status != RunStatus.Running || false == mEntity.Path.IsInitialized)
			{
				return;
			}
			if (null == attacker)
			{
				return;
			}
			if (target.OwnerId != mEntity.OwnerId || mEntity == target)
			{
				return;
			}
			if (mEntity.assetId == eEntityAssetId.CBS_CHAR_T2_VANDAL)
			{
				return;
			}
			if (null != hitObstacle_ && hitObstacle_.IsRunning)
			{
				return;
			}
			
			
			if (null != attacker && eItemTypeId.ITY_CHAR != attacker.itemType)
			{
				// don't stop for attacks by large units
				return;
			}
			
			// The attacker's attributes must share a bit with this entity's target flags. For
			// example, 0b0101 & 0b0010 is 0, so that attacker is ignored.
			if ((attacker.BattleProps.attributes & mEntity.BattleProps.targetFlags) == 0u)
			{
				return;
			}
			
			// Within range, the attacker becomes the target and the walk stops. The zeroed counter
			// ends any destroyed-target grace period at once.
			if (Utils.PointInSphere(mEntity.GroundPosition, maxHitRange_, attacker.GroundPosition))
			{
				
				mEntity.PlayAnimation(eAnimation.Idle);
				
				mEntity.Target = attacker;			
				if (null != hitObstacle_)
				{
					hitObstacle_.Reset();
				}
				
				
				
				mEntity.Path.Reset(false);
				
				numFramesUntilAbort_ = 0;
			}
		}
		
		CharacterEntity mEntity = null;
		
		
		/// <summary>
		/// Null means wall-jumping mode instead of wall attacking.
		/// </summary>
		AttackTarget hitObstacle_ = null;
		
		/// <summary>
		/// Index of the waypoint being walked toward.
		/// </summary>
		int currentPoint_ = 0;
		Vector3 direction_;
		float currentDistance_ = 0;
		float totalDistance_ = 0;
		public AnimationCurve speedCurve;

		Vector3 segmentStartPoint_;
		
		/// <summary>
		/// Grace steps left after the target is destroyed or comes into range.
		/// </summary>
		private int numFramesUntilAbort_ = 0;
		private int maxNumFramesUntilAbort_ = 0;

		bool jumpingWall_ = false;
		
		float maxHitRange_ = 0;
	}
	
	/// <summary>
	/// Entity follows a straight line from current position to a specified target.
	/// </summary>
	public class HideAndRemove : Task
	{
		public HideAndRemove(CharacterEntity entity)
		{
			mEntity = entity;
		}
		
		Vector3 targetPosition = new Vector3();
		public override void OnInitialize()
		{
			base.OnInitialize();
			
			Status = RunStatus.Running;

			Vector3 pos = mEntity.GroundPosition;
			startPosition_ = pos;
			
			
			// A character that is not in a fort fails and is removed from the ambient manager
			// straight away.
			BuildingEntity army = AmbientCharacterManager.Instance.IsInArmyFort(mEntity);
			if (null == army)
			{
				// shouldn't happen
				Status = RunStatus.Failure;
				AmbientCharacterManager.Instance.RemoveCharacterEntity(mEntity);
				return;
			}

			// Grid coordinates: for example, a centre X of 10 and a size of 4 give 10 - (2 - 1) =
			// 9. Z is placed at the far edge, centre + size/2. Both are scaled by GridX.
			targetPosition.x = (army.GridCentreX - ((army.mGroundSizeX * 0.5f) - 1)) * Isometric.GridX;
			targetPosition.z = (army.GridCentreZ + (army.mGroundSizeZ * 0.5f)) * Isometric.GridX;
			targetPosition.y = 0f;

			direction_ = targetPosition - pos;
			mEntity.Representation.SetOrientation((float)(360F - 57.29578F * Mathf.Atan2(direction_.z, direction_.x)));
			
			currentDistance_ = 0;
			totalDistance_ = direction_.magnitude;
			direction_.Normalize();
			mEntity.PlayAnimation(eAnimation.Walk);
			// Unlike FollowPath, speed is fixed once, at the start.
			speed_ = mEntity.MoveSpeedMultiplier * mEntity.Props.distancePerSec * Isometric.Max3DTileToUnityTile;
			
			mEntity.Representation.SetCurrentAnimationSpeed(mEntity.MoveSpeedMultiplier);
			
			mEntity.SetVisible(true);
		}
		
		protected override RunStatus Run()
		{
			if (Status != RunStatus.Running)
			{
				return Status;
			}
			
			float dt = Time.fixedDeltaTime;
			if (World.Instance.IsUsingTickDeltaTime)
			{
				dt = Time.deltaTime;
			}

			currentDistance_ += speed_ * dt;
			
			Vector3 pos = startPosition_ + currentDistance_ * direction_;
			
			// Any overshoot is clamped to the target. Removal and Success happen in the same
			// frame, and the final position is still written afterwards.
			if (currentDistance_ >= totalDistance_)
			{
				pos = targetPosition;
				AmbientCharacterManager.Instance.RemoveCharacterEntity(mEntity);
				Status = RunStatus.Success;
			}
			
			mEntity.GroundPosition = pos;
			
			return Status;
		}
		
		private CharacterEntity mEntity;
		private Vector3 startPosition_;
		private Vector3 direction_;
		private float currentDistance_;
		private float totalDistance_;
		private float speed_;

	}

	
	/// <summary>
	/// Commands the entity to continually attack target until it is destroyed 
	/// or the timer expires.
	/// </summary>
	public class HitBuilding : Task
	{
		public HitBuilding(CharacterEntity entity)
		{
			mEntity = entity;
		}
		
		public override void OnInitialize()
		{
			base.OnInitialize();
			
			if (null == mEntity.Target)
			{
				Status = RunStatus.Failure;
				return;
			}
			
			
			// The entity faces the target only once, here, and not again while attacking.
			Status = (mEntity.Target.IsDestroyed) ? RunStatus.Failure : RunStatus.Running;
			
			OrientTowardsTarget();
		}
		
		/// <summary>
		/// Orient the entity 
		/// </summary>
		void OrientTowardsTarget()
		{
			Vector3 dir = mEntity.Target.WorldCentre - mEntity.WorldCentre;
			dir.Normalize();
			
			mEntity.Representation.SetOrientation((float)(360F - 57.29578F * Mathf.Atan2(dir.z, dir.x)));
		}
		
		
		protected override RunStatus Run()
		{
			// Check status
			if (Status != RunStatus.Running)
			{
				return Status;
			}
			
			Entity target = mEntity.Target;
			if (null == target || target.IsDestroyed)
			{
				Status = RunStatus.Failure;
				return Status;
			}
			

			// A character target that is still walking its path makes the attack fail.
			if (eItemTypeId.ITY_CHAR == target.itemType)
			{
				CharacterEntity targetChar = target as CharacterEntity;
				if (null != targetChar && false == targetChar.Path.ReachedDestination)
				{
					Status = RunStatus.Failure;
					return Status;
				}
			}
			
			// Attack target
			Spell spell = mEntity.ActiveSpell;
			// Without an active spell this call reports Failure, while Status itself stays
			// Running.
			if (null == spell)
			{
				return RunStatus.Failure;
			}
			
			// When the spell cannot cast yet, the task stays Running and retries next frame. It
			// succeeds only once the target is gone or destroyed after a cast.
			if (spell.CanCast())
			{	
				mEntity.PlayAnimation(eAnimation.Att);
				spell.Cast(mEntity.Target, mEntity.WorldCentre);			
				if (null == mEntity.Target || mEntity.Target.IsDestroyed)
				{
					Status = RunStatus.Success;
				}
			}			
			
			return Status;
		}
		
		public override void OnTerminate(RunStatus status)
		{
			mEntity.PlayAnimation(eAnimation.Idle);
		}
		
		CharacterEntity mEntity = null;
	}
}
