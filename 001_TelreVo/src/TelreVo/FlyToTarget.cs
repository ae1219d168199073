/*
 * Moves an entity toward its target in one of two modes chosen at construction. Seeking mode
 * advances along a three-point spline from the start centre to a point above the target,
 * refreshing the bend and the end each tick while the target stays visible, and succeeds when the
 * spline parameter reaches 1. Otherwise the entity waits through a short prediction window,
 * extrapolates the target's drift, then climbs at a fixed rate while sliding horizontally in
 * proportion to its height, succeeding at targetHeight. After either mode's movement step, the
 * Shadow child is placed on the ground beneath the entity.
 */
using System;
using UnityEngine;
using TelreVo.Math;

namespace TelreVo
{
	public class FlyToTarget : Task
	{
		private const float predictDuration = 0.35f;
		private const float risingSpeed = 3.0f;
		private const float seekingSpeed = 5.0f;
		private const float TrajHeightOffset = 100.0f;

		private Entity entity;
		private Transform shadow;

        private float targetHeight;
		private Vector3 targetOffset;
		private Vector3 startPosition;

		private float predictTimer = predictDuration;
        private Vector3 predictOffset;

		private bool  isSeekingTarget;
		private float splineT;
		private Vector3[] splinePoints;

		public FlyToTarget(Entity entity, bool seeking)
		{
			this.entity = entity;
			this.isSeekingTarget = seeking;
		}

		public override void OnInitialize()
		{
			base.OnInitialize();
			
			this.Status = RunStatus.Running;
			// Requires a child named Shadow and a non-null Target; both are used without null
			// checks.
			this.shadow = entity.transform.FindChild("Shadow");

			targetHeight  = entity.Target.WorldCentre.y + Isometric.Max3DTileToUnityTileHalf;            
			targetOffset = entity.Target.WorldCentre - entity.WorldCentre;
			targetOffset.y = 0.0f;

			startPosition = entity.WorldPosition;
			startPosition.y = 0.0f;

			predictOffset = Vector3.zero;
			predictTimer = predictDuration;

			if (isSeekingTarget)
			{
				Vector3 tarPos = entity.Target.WorldCentre;
				tarPos.y += Isometric.Max3DTileToUnityTileHalf;
				Vector3 lineVec = tarPos - entity.WorldCentre;

				Vector3 trajVertex = entity.WorldCentre + (lineVec * 0.5f);
				lineVec.y = 0.0f;
				lineVec.Normalize();
				// This is the horizontal perpendicular to the line, so the control point is pushed
				// sideways by TrajHeightOffset rather than upward.
				Vector3 offsetVec = new Vector3(lineVec.z, 0, -lineVec.x);
				trajVertex += offsetVec * TrajHeightOffset;

				splinePoints = new Vector3[] { entity.WorldCentre, trajVertex, tarPos };
			}
			splineT = 0.0f;

			// Destroys only the first child tagged BuildingBase.
			GameObject baseGo = null;
			foreach (Transform child in entity.transform)
			{
				if (child.gameObject.tag == "BuildingBase")
				{
					baseGo = child.gameObject;
					break;
				}
			}
			if (baseGo != null)
			{
				UnityEngine.Object.Destroy(baseGo);
			}
		}

		protected override RunStatus Run()
		{
			float deltaTime = Time.fixedDeltaTime;
			if (isSeekingTarget)
			{
				// If the target is missing, destroyed or stealthed to this entity, the last spline
				// points are kept and the flight ends at the old spot.
				if ((entity.Target != null) && !entity.Target.IsDestroyed && !entity.Target.IsInStealth(entity))
				{
					Vector3 tarPos = entity.Target.WorldCentre;
					tarPos.y += Isometric.Max3DTileToUnityTileHalf;
					// Measured from the fixed start point, so the curve keeps its origin while its
					// bend and end follow the target.
					Vector3 lineVec = tarPos - splinePoints[0];

					Vector3 trajVertex = splinePoints[0] + (lineVec * 0.5f);
					lineVec.y = 0.0f;
					lineVec.Normalize();
					Vector3 offsetVec = new Vector3(lineVec.z, 0, -lineVec.x);
					trajVertex += offsetVec * TrajHeightOffset;

					splinePoints[1] = trajVertex;
					splinePoints[2] = tarPos;
				}
				
				Vector3 seekPos = entity.WorldCentre;
				seekPos = Spline.MoveOnPath(splinePoints, seekPos, deltaTime, ref splineT, seekingSpeed * Isometric.GridX, 25.0f, EasingType.EaseInOut, constantSpeed: false, doReverse: false);
				// MoveOnPath works on the centre; subtracting half the ground footprint turns it
				// back into WorldPosition.
				seekPos.x -= entity.mGroundSizeX * 0.5f * Isometric.GridX;
				seekPos.z -= entity.mGroundSizeZ * 0.5f * Isometric.GridZ;
				entity.WorldPosition = seekPos;

				if (splineT >= 1.0f)
				{
					Status = RunStatus.Success;
				}
			}
			else
			{
				// For predictDuration seconds of fixed ticks the entity does not move and the
				// shadow is not updated.
				if (predictTimer > 0)
				{
					predictTimer -= Time.fixedDeltaTime;
					if ( (predictTimer <= 0) && (entity.Target != null) && !entity.Target.IsDestroyed && !entity.Target.IsInStealth(entity) )
					{
						predictOffset = entity.Target.WorldCentre - (entity.WorldCentre + targetOffset);
						predictOffset.y = 0;
						// Scales the observed drift by climb time over elapsed time, plus 1 for
						// the drift already seen; targetHeight/(3*GridX) is the time to climb from
						// ground level at risingSpeed. Example: a climb time of 2 s and 0.35 s
						// elapsed give 2/0.35+1 ≈ 6.71, so 1 unit of drift becomes about 6.71.
						predictOffset *= (targetHeight / (3.0f * Isometric.GridX) / (predictDuration - predictTimer)) + 1.0f;
						targetOffset += predictOffset;
					}
					
					//on rising
					return Status;
				}

				Vector3 worldPos    = entity.WorldPosition;
				worldPos.y          += risingSpeed * Isometric.GridX * deltaTime;

				// Horizontal progress follows the fraction of targetHeight reached: halfway up,
				// the entity sits at half of targetOffset from startPosition.
				Vector3 calOffset   = (worldPos.y / targetHeight) * targetOffset;
				worldPos.x          = startPosition.x + calOffset.x;
				worldPos.z          = startPosition.z + calOffset.z;

				// Clamped so that the final frame lands exactly at targetHeight.
				if (worldPos.y >= targetHeight)
				{
					worldPos.y      = targetHeight;
					Status          = RunStatus.Success;
				}

				entity.WorldPosition = worldPos;
			}

			Vector3 shadowPos = entity.WorldCentre;
			shadowPos.y = 0;
			float val = Isometric.CalculatePriority(shadowPos, 4f, 4f);
			shadow.localPosition = -shadow.forward * val;
			shadow.position = shadowPos;

			return Status;
		}
	}
}
