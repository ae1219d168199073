/*
 * Steers a character toward a blocking barrier, or failing that toward a BTY_DEF_BASE building, by
 * queuing path searches while a DropAndBounce plays at the same time. OnInitialize collects nearby
 * buildings into allNearBuildings and reorders them so that those close to the line toward their
 * centroid come first. RunSearch then drains that list: it skips buildings reachable by an
 * L-shaped grid route free of connected barriers and ray-marches toward the others to find a
 * barrier to target. Run ticks the drop and the search together and only settles Status once the
 * drop has ended and the search is no longer running. For a ground entity, a nearby BTY_DEF_BASE
 * being destroyed sets abort, which cancels pathing and ends in Failure once the drop finishes.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;
using TelreVo.PathFinding;

namespace TelreVo
{
	/*
	 * find a barrier and reset target & path
	 */
	public class FindBarrierTarget: Task {

		CharacterEntity entity;
		/// <summary>
		/// Candidate buildings, consumed front to back by RunSearch; the order left by
		/// ApplyDirectionalPriority decides which blocked building is tried first.
		/// </summary>
		List<BuildingEntity> allNearBuildings = new List<BuildingEntity>();
		/// <summary>
		/// Non-null while a path search to entity.Target is pending; cleared when a nearby
		/// BTY_DEF_BASE is destroyed.
		/// </summary>
		Sequence findPathBehavior;
		/// <summary>
		/// RunDrop sets this to null once the drop has terminated, and Run uses that as the signal
		/// to let the search result become Status.
		/// </summary>
		DropAndBounce dropBehavior;

		RunStatus searchStatus = RunStatus.Running;
		/// <summary>
		/// True only for the fallback search toward a BTY_DEF_BASE; it makes RunSearch skip
		/// AdjustWaypointsToBarrier when the path search ends.
		/// </summary>
		bool searchNearestBarrier;
		/// <summary>
		/// Set by OnBuildingDestroyed; once true, Run only lets the drop finish and then fails.
		/// </summary>
		bool abort;

		public FindBarrierTarget(CharacterEntity entity) {
			this.entity = entity;
		}

		public override void OnInitialize ()
		{
			base.OnInitialize ();

			int prio = int.MaxValue;
            Entity targetEntity             = null;
            allNearBuildings.Clear();
			// The cleared list is handed to the helper so that its contents can be reordered here
			// and drained later; the target and priority found by this call are discarded.
			TargetingHelper.FindAnyNearestBuildingTarget (entity, ref targetEntity, ref prio, allNearBuildings);
			ApplyDirectionalPriority ();

			findPathBehavior = null;
			searchNearestBarrier = false;
			abort = false;
			searchStatus = RunStatus.Running;
			Status = RunStatus.Running;
			dropBehavior = new DropAndBounce (entity);

			// The same IsAir check guards the unsubscribe in OnTerminate, so the handler is only
			// attached for ground entities.
			if (!entity.IsAir()) {
				World.Instance.OnBuildingDestroyed += OnBuildingDestroyed;
			}
		}

		public override void OnTerminate (RunStatus status)
		{
			entity.PathSearchPriority = SearchPriority.Normal;

			if (!entity.IsAir()) {
				World.Instance.OnBuildingDestroyed -= OnBuildingDestroyed;
			}
		}

		protected override RunStatus Run ()
		{
			if (Status != RunStatus.Running)
				return Status;

			if (abort) {
				// Keeps returning Running while the drop is still playing, then fails once it has
				// ended.
				if (RunDrop ()) {
					return Status;
				} else {
					Status = RunStatus.Failure;
					return Status;
				}
			}

			// The drop is ticked before the search so that both advance in the same frame; its
			// return value is not needed on this path.
			RunDrop ();

			if (searchStatus == RunStatus.Running) {
				searchStatus = RunSearch ();
			}

			// A finished search waits for the drop to end, so a Success produced on this tick is
			// held in searchStatus and only reported on a later tick.
			if ((dropBehavior == null) && (searchStatus != RunStatus.Running)) {
				Status = searchStatus;
				return Status;
			}

			return Status;
		}

		/// <summary> Updates the drop behaviour if it exists </summary>
		/// <returns>false if the entity has finished dropping</returns>
		bool RunDrop () {

			if (dropBehavior != null)
			{
				dropBehavior.Update();

				if (dropBehavior.IsTerminated)
				{
					entity.PlayAnimation(Ninja.Animation.eAnimation.Idle);
					dropBehavior = null;
				}
			}

			return dropBehavior != null;
		}

		RunStatus RunSearch() {
			if (findPathBehavior != null) {
				findPathBehavior.Update ();
				// For a barrier found by the line scan, AdjustWaypointsToBarrier may return a
				// barrier on the path; that barrier becomes the new target and the result is
				// Success, whatever the path status was.
				if (findPathBehavior.IsTerminated) {
					if (!searchNearestBarrier) {
						BuildingEntity lastTarget = entity.Path.AdjustWaypointsToBarrier ();
						if (lastTarget != null) {
							entity.Target = lastTarget;
							OnTargetFound();
							return RunStatus.Success;
						}
					}

					OnTargetFound();
					return findPathBehavior.Status;
				}

				return RunStatus.Running;
			}

			// Each building is removed before it is tested, so a building is tried at most once
			// per initialization.
			while (allNearBuildings.Count > 0) {
                var build_ent = allNearBuildings[0];
                allNearBuildings.RemoveAt(0);

                // A building that is already reachable without crossing a connected barrier needs
                // no barrier target.
                if (IsBuildingAccessable(build_ent)) {
					continue;
				}
					
				// Only the first blocked building whose straight line hits a barrier starts a
				// search; blocked buildings with no barrier on that line are simply dropped.
				BuildingEntity barrier = CheckBarrierAlongDirectLine (build_ent);
				if (barrier != null) {
					entity.Target = barrier;
					findPathBehavior = new Sequence (
						new Task (() => {
							PathHelper.StartSearchToTarget (entity, true);
						}),
						new Task (() => {
							return PathHelper.WaitForSearch (entity);
						})
					);
					return RunStatus.Running;
                }
            }
				
			// Find HQ if nothing found
			int prio = int.MaxValue;
            Entity targetEntity             = null;

			// Reached only once the list is empty; because searchNearestBarrier is set, this path
			// is not trimmed to a barrier when it completes.
			if (TargetingHelper.FindNearestPreferredBuildingTarget(entity, ref targetEntity, ref prio, eEntityTypeId.BTY_DEF_BASE, eEntityAssetId.NULL, 3, null))
			{
				entity.Target           = targetEntity;
				
				findPathBehavior = new Sequence(
					new Task(()=> 
					{
						PathHelper.StartSearchToTarget(entity, true);
					}),
					new Task(()=> 
					{
						return PathHelper.WaitForSearch(entity);
					}) );

				searchNearestBarrier = true;
				return RunStatus.Running;
			}

			// This Failure becomes Status only after the drop has ended.
			return RunStatus.Failure;
		}

		/// <summary>
		/// Tests the two L-shaped grid routes from the entity's cell to the building's centre cell
		/// and returns true if either route has no connected barrier. Example: from (2,3) to (5,1),
		/// the first route scans (2,2),(2,1) then (3,1),(4,1),(5,1); the second scans
		/// (3,3),(4,3),(5,3) then (5,2),(5,1).
		/// </summary>
		bool IsBuildingAccessable(BuildingEntity build_ent) {
			int gridSX = entity.GridX;
			int gridSZ = entity.GridZ;
			int gridEX = build_ent.GridCentreX;
			int gridEZ = build_ent.GridCentreZ;

			if (gridSX == gridEX && gridSZ == gridEZ) {
				return true;
			}

			// A zero difference picks +1, but the leg along that axis then has a scan count of 0
			// and checks no cells.
			int gridDirX = gridEX >= gridSX ? 1 : -1;
			int gridDirZ = gridEZ >= gridSZ ? 1 : -1;

			int gridScanCountX = Mathf.Abs (gridEX - gridSX);
			int gridScanCountZ = Mathf.Abs (gridEZ - gridSZ);

			if (!CheckBarrierAlongXZ (gridSX, gridSZ, 0, gridDirZ, gridScanCountZ)
				&& !CheckBarrierAlongXZ (gridSX, gridEZ, gridDirX, 0, gridScanCountX)) {

				return true;
			}

			if (!CheckBarrierAlongXZ (gridSX, gridSZ, gridDirX, 0, gridScanCountX)
				&& !CheckBarrierAlongXZ (gridEX, gridSZ, 0, gridDirZ, gridScanCountZ)) {

				return true;
			}

			return false;
		}

		/// <summary>
		/// Scans num cells starting one step past the start cell, so the start cell itself is never
		/// checked, and a num of 0 scans nothing. A cell counts only if it holds an active,
		/// undestroyed BBS_BARRIERS building for which IsBarrierConnected(building, 3) holds.
		/// </summary>
		bool CheckBarrierAlongXZ(int gridStartX, int gridStartZ, int gridDX, int gridDZ, int num) {
			int gridPosX = gridStartX + gridDX;
			int gridPosZ = gridStartZ + gridDZ;
			for (int i = 0; i != num; ++i) {
				var building = World.Instance.mCollisionMap.GetBuilding(gridPosX, gridPosZ);
				if (building != null && (building.assetId == eEntityAssetId.BBS_BARRIERS
					&& building.gameObject.activeSelf && !building.IsDestroyed
					&& World.Instance.IsBarrierConnected(building, 3)))
				{
					return true;
				}

				gridPosX += gridDX;
				gridPosZ += gridDZ;
			}

			return false;
		}

		/// <summary>
		/// Ray-marches horizontally from the entity centre toward the building centre in half-cell
		/// steps h and returns the first connected barrier hit, or null. Samples sit at h, 2h, 3h
		/// and so on; for a distance of 2.2h it samples h, 2h and 3h, so the last sample can lie up
		/// to h past the building centre.
		/// </summary>
		BuildingEntity CheckBarrierAlongDirectLine(BuildingEntity build_ent) {
			Vector3 startPos = entity.WorldCentre;
			Vector3 toPos = build_ent.WorldCentre - startPos;
			toPos.y = 0f;
			float dist = toPos.magnitude;
			toPos.Normalize ();

			BuildingEntity res = null;

			float d = 0f;
			float gridX2 = Isometric.GridX * 0.5f;
			while (true) {
				Vector3 scanPos = startPos + toPos * (d + gridX2);
				int gridX = Isometric.WorldToGridX (scanPos.x);
				int gridZ = Isometric.WorldToGridZ (scanPos.z);
				var building = World.Instance.mCollisionMap.GetBuilding(gridX, gridZ);
				if (building != null && (building.assetId == eEntityAssetId.BBS_BARRIERS
					&& building.gameObject.activeSelf && !building.IsDestroyed
					&& World.Instance.IsBarrierConnected(building, 3)))
				{
					res = building;
					break;
				}
				d += gridX2;
				if (d > dist) {
					break;
				}
			}

			return res;
		}

		/// <summary>
		/// Ignores destructions that have no attacker, and any that happen after this task has
		/// stopped running.
		/// </summary>
		void OnBuildingDestroyed(BuildingEntity building, Entity attacker) {
			if (Status != RunStatus.Running || attacker == null)
				return;

			if (building.type != eEntityTypeId.BTY_DEF_BASE)
				return;

			// The radius is five grid widths around the entity's centre.
			if (Math.Utils.PointInSphere (building.WorldCentre, Isometric.GridX * 5, entity.WorldCentre)) {
				// Cancels the pending search and clears the path and target, so that abort, which
				// Run checks first, leaves nothing to resume.
				World.Instance.PathFinder.CancelSearch (entity.Path.SearchId);
				entity.Path.Reset (false);
				entity.Target = null;
				findPathBehavior = null;

				abort = true;
			}
		}

		/// <summary>
		/// Moves to the front the buildings whose perpendicular distance from the line running from
		/// the entity toward the buildings' centroid is within 2 grid widths, followed by those
		/// between 2 and 4, keeping the original order inside each band; all others follow. Example
		/// with a grid width of 1 and distances 0.5, 3, 1, 5 for A, B, C, D: the result is A, C, B,
		/// D.
		/// </summary>
		void ApplyDirectionalPriority() {
			// Zero or one building needs no reordering, and this also avoids dividing by a zero
			// count.
			if (allNearBuildings.Count <= 1)
				return;

			Vector3 total = Vector3.zero;
			foreach (var building in allNearBuildings) {
				total += building.WorldCentre;
			}
			total /= (float)allNearBuildings.Count;
			total.y = 0f;

			Vector3 pos = entity.GroundPosition;
			Vector3 dir = total - pos;
			dir.y = 0f;
			dir.Normalize ();

			List<BuildingEntity> newSortedNearBuildings = new List<BuildingEntity> ();
			// The outer band is collected first and the inner band is then inserted ahead of it; a
			// building exactly 2 grid widths off lands in the outer band.
			for (int i = 2; i >= 1; i--) { 
				float maxSqrRange = Isometric.GridX * i * 2.0f * Isometric.GridX * i * 2.0f;
				float minSqrRange = Isometric.GridX * (i-1) * 2.0f * Isometric.GridX * (i-1) * 2.0f;

				// Walking backward while inserting at index 0 keeps the original relative order
				// inside a band.
				for (int j = allNearBuildings.Count - 1; j >= 0; --j) {
					Vector3 toBuilding = allNearBuildings [j].WorldCentre - pos;
					float inProd = Vector3.Dot (toBuilding, dir);
					// Because dir has unit length, squared length minus squared projection gives
					// the squared distance to the line.
					float sqrDist = toBuilding.sqrMagnitude - inProd * inProd;
					if (sqrDist <= maxSqrRange && sqrDist >= minSqrRange) {
						newSortedNearBuildings.Insert (0, allNearBuildings [j]);
						allNearBuildings.RemoveAt (j);
					}
				}
			}

			allNearBuildings.InsertRange (0, newSortedNearBuildings);
		}

		/// <summary>
		/// Calls OnTargeted on a building target at most once per raised CauseDisplayingTarget
		/// flag, clearing the flag before the call.
		/// </summary>
		void OnTargetFound()
		{	
			if (entity.itemType == eItemTypeId.ITY_CHAR
				&& entity.Target != null && entity.Target.itemType == eItemTypeId.ITY_BUILD)
			{
				CharacterEntity charEntity = entity;
				BuildingEntity buildEntity = entity.Target as BuildingEntity;
				if (charEntity != null && buildEntity != null)
				{
					if (charEntity.CauseDisplayingTarget)
					{
						charEntity.CauseDisplayingTarget = false;
						buildEntity.OnTargeted();
					}
				}
			}
		}
	}
}
