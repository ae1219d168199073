/*
 * Finds a target among buildings and characters, using the same strategy order as the
 * building-only search and running it synchronously in OnUpdate. On success it resets a
 * character's path and copies entity.Target into entity.FinalTarget. The building and character
 * searches share their ref target and priority variables, so the character search starts from
 * whatever the building search left there. Every successful branch calls OnTargetFound, which
 * marks a building target as targeted once when the character has asked for it.
 */
using System;
using UnityEngine;

namespace TelreVo
{
	/// <summary>
	/// Finds a target and resets the entity's path if the target was found. This will call the task implementations that are decalared in class
	/// TargetingHelper depending upon the entity's preference. The final target is set to entity.Target.
	/// </summary>
	public class FindTarget : Behaviour
	{
		#region PrivateMembers
		private Entity entity;
		/// <summary>
		/// Passed only to the character searches.
		/// </summary>
		private bool findOnlyStationary;
		private System.Action RunSearch;
		#endregion

		public FindTarget(Entity entity, bool findOnlyStationary = false)
		{
			this.entity = entity;
			this.findOnlyStationary = findOnlyStationary;
		}

		public override void OnInitialize()
		{
			base.OnInitialize();

			var battleProps = entity.BattleProps;
			// BTY_DEF_BASE is tested before the NULL and preferModOnly cases, so a base preference
			// always tries connected barriers first.
			if (battleProps.preferEntityType == Ninja.Game.Shared.eEntityTypeId.BTY_DEF_BASE)
			{
				RunSearch = SearchConnectedBarriers;
			}
			else if ( (battleProps.preferEntityType == Ninja.Game.Shared.eEntityTypeId.NULL) 
				|| (battleProps.attributes & Ninja.Game.Shared.EntityFlag.preferModOnly) != 0)
			{
				RunSearch = SearchAnyNearest;
			}
			else if (battleProps.preferEntityAsset == Ninja.Game.Shared.eEntityAssetId.NULL)
			{
				RunSearch = SearchPreferredTypeId;
			}
			else
			{
				RunSearch = SearchPreferredAssetId;
			}

			Status = RunStatus.Running;
		}

		public override RunStatus OnUpdate()
		{
			if (Status != RunStatus.Running)
			{
				return Status;
			}

			do
			{
				RunSearch();
			} while (Status == RunStatus.Running);

			// FinalTarget is only updated on success; on Failure it keeps its previous value.
			if (Status == RunStatus.Success)
			{
				if (entity.itemType == Ninja.Game.Shared.eItemTypeId.ITY_CHAR)
				{
					((CharacterEntity)entity).Path.Reset(false);
					((CharacterEntity)entity).Path.Reset(entity.HasTargetInRange());
				
				}

				entity.FinalTarget = entity.Target;
			}

			return Status;
		}

		#region PrivateMethods

		/// <summary>
		/// OnTargetFound reads entity.Target after the helper call, since this method does not
		/// assign the target itself; on failure it falls back to SearchAnyNearest within the same
		/// call.
		/// </summary>
		void SearchConnectedBarriers() {
			if (TargetingHelper.FindConnectedBarriers(entity)) {
				OnTargetFound();
				Status = RunStatus.Success;
			} else {
				SearchAnyNearest();
			}
		}

		private void SearchAnyNearest()
		{
			int minPriority = int.MaxValue;
			Entity targetEntity = null;

			var battleProps = entity.BattleProps;

			bool searchSuccess = false;

			// Buildings are searched only when ground targets are allowed, while the character
			// search always runs with the full targetFlags.
			if ((battleProps.targetFlags & Ninja.Game.Shared.EntityFlag.ground) != 0)
			{
				searchSuccess = TargetingHelper.FindAnyNearestBuildingTarget(entity, 
						ref targetEntity,
						ref minPriority,
						null );				
			}

			// The |= keeps a building hit even when the character search finds nothing, and the
			// shared refs mean the character search sees the building candidate and its priority.
			searchSuccess |= TargetingHelper.FindAnyNearestCharacterTarget(entity, 
						ref targetEntity, 
						ref minPriority, 
						battleProps.targetFlags, 
						findOnlyStationary);

			if (!searchSuccess)
			{
				Status = RunStatus.Failure;
				return;
			}

			entity.Target = targetEntity;
			OnTargetFound();

			Status = RunStatus.Success;
		}

		private void SearchPreferredTypeId()
		{
			var battleProps = entity.BattleProps;

			bool groundSearchSuccess = false;
			bool airSearchSuccess = false;
			int groundMinPriority = int.MaxValue;
			Entity groundTargetEntity = null;
			int airMinPriority = int.MaxValue;
			Entity airTargetEntity = null;

			if ( (battleProps.targetFlags & Ninja.Game.Shared.EntityFlag.ground) != 0 )
			{
				// Ground candidates from buildings and from ground characters accumulate in the
				// same ground ref pair, which then competes with the air result below.
				groundSearchSuccess = TargetingHelper.FindNearestPreferredBuildingTarget(entity, 
					ref groundTargetEntity,
					ref groundMinPriority, 
					battleProps.preferEntityType, 
					battleProps.preferEntityAsset,
					0,
					null );

				groundSearchSuccess |= TargetingHelper.FindNearestPreferredCharacterTarget(entity, 
					ref groundTargetEntity,
					ref groundMinPriority, 
					battleProps.preferEntityType, 
					battleProps.preferEntityAsset, 
					Ninja.Game.Shared.EntityFlag.ground, 
					findOnlyStationary );
			}

			if ( (battleProps.targetFlags & Ninja.Game.Shared.EntityFlag.air) != 0 )
			{
				airSearchSuccess = TargetingHelper.FindNearestPreferredCharacterTarget(entity, 
					ref airTargetEntity,
					ref airMinPriority, 
					battleProps.preferEntityType, 
					battleProps.preferEntityAsset, 
					Ninja.Game.Shared.EntityFlag.air, 
					findOnlyStationary );
			}

			if ( ( !groundSearchSuccess ) && ( !airSearchSuccess ) )
			{
				Status = RunStatus.Failure;
				return;
			}


			// target the closest target if only one search was successful
			if ( groundSearchSuccess && (!airSearchSuccess) )
			{
				entity.Target = groundTargetEntity;
			}
			else if ( (!groundSearchSuccess) && airSearchSuccess )
			{
				entity.Target = airTargetEntity;
			}
			else if ( groundTargetEntity.type == battleProps.preferEntityType
				&& airTargetEntity.type != battleProps.preferEntityType )
			{
				entity.Target = groundTargetEntity;
			}
			else if ( groundTargetEntity.type != battleProps.preferEntityType
				&& airTargetEntity.type == battleProps.preferEntityType )
			{
				entity.Target = airTargetEntity;
			}
			else
			{
				entity.Target = (groundMinPriority <= airMinPriority) ? groundTargetEntity : airTargetEntity;
			}

			// Runs before Status is set and does nothing if the target is null or is not a
			// building.
			OnTargetFound();
			Status = (entity.Target == null) ? RunStatus.Failure : RunStatus.Success;
		}

		private void SearchPreferredAssetId()
		{
			// there hardly would be a case where we'd have 2 buildings with the same asset id.
			// regardless, we're just run the typeid version since it is more general
			RunSearch = SearchPreferredTypeId;
		}

		/// <summary>
		/// Fires only for a character targeting a building while CauseDisplayingTarget is set, and
		/// clears the flag first so that OnTargeted runs once per raised flag.
		/// </summary>
		void OnTargetFound()
		{
			
			if (entity.itemType == Ninja.Game.Shared.eItemTypeId.ITY_CHAR
				&& entity.Target != null && entity.Target.itemType == Ninja.Game.Shared.eItemTypeId.ITY_BUILD)
			{
				CharacterEntity charEntity = entity as CharacterEntity;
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
		#endregion
	}
}
