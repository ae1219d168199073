/*
 * Chooses a character-search strategy from the active spell and BattleProps, runs it synchronously
 * until Status leaves Running, and on success resets the character's path. A friendly low-health
 * search takes precedence over any preference. Otherwise a nearest-any or preferred-type search
 * fills entity.Target, and an asset preference is routed to the type search.
 */
using System;

namespace TelreVo
{	
	/// <summary>
	/// Finds a target and resets the entity's path if the target was found
	/// </summary>
	public class FindCharacterTarget : Task
	{
		#region PrivateMembers
		private Entity entity;
		/// <summary>
		/// Forwarded to the any-nearest and preferred searches; the friendly search does not use
		/// it.
		/// </summary>
		private bool findOnlyStationary;
		private Action RunSearch;
		#endregion

		public FindCharacterTarget(Entity entity, bool findOnlyStationary = false)
		{
			this.entity = entity;
			this.findOnlyStationary = findOnlyStationary;
		}

		public override void OnInitialize()
		{
			base.OnInitialize();

			var battleProps = entity.BattleProps;
			// Checked first, so a spell flagged isTargetFriendlySOS overrides every preference in
			// BattleProps.
			if (entity.ActiveSpell.Props.isTargetFriendlySOS)
			{
				RunSearch = SearchFriendlyLowHealth;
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

		protected override RunStatus Run()
		{
			if (Status != RunStatus.Running)
			{
				return Status;
			}

			do
			{
				RunSearch();
			} while (Status == RunStatus.Running);

			// The hard cast relies on item type ITY_CHAR meaning the entity is a CharacterEntity.
			// The argument of the second Reset depends on whether the newly set target is already
			// in range.
			if (Status == RunStatus.Success && entity.itemType == Ninja.Game.Shared.eItemTypeId.ITY_CHAR)
			{
				((CharacterEntity)entity).Path.Reset(false);
				((CharacterEntity)entity).Path.Reset(entity.HasTargetInRange());
			}

			return Status;
		}

		#region PrivateMethods
		private void SearchAnyNearest()
		{
			int minPriority = int.MaxValue;
			Entity targetEntity = null;

			var battleProps = entity.BattleProps;

			bool searchSuccess = TargetingHelper.FindAnyNearestCharacterTarget(entity, 
						ref targetEntity, 
						ref minPriority, 
						battleProps.targetFlags, 
						findOnlyStationary);

			if ( !searchSuccess )
			{
				Status = RunStatus.Failure;
				return;
			}

			entity.Target = targetEntity;
			Status = RunStatus.Success;
		}

		private void SearchFriendlyLowHealth()
		{
			Entity targetEntity = null;

			bool searchSuccess = TargetingHelper.FindFriendlyLowHealthCharacter(entity, 
				ref targetEntity,
				true );

			if (!searchSuccess)
			{
				Status = RunStatus.Failure;
				return;
			}

			entity.Target = targetEntity;
			Status = RunStatus.Success;
		}

		/// <summary>
		/// Runs separate ground and air searches, each only if targetFlags contains that layer;
		/// with neither flag set, both stay false and the result is Failure.
		/// </summary>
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
				groundSearchSuccess = TargetingHelper.FindNearestPreferredCharacterTarget(entity, 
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

			// This can only be Failure if the chosen search reported success together with a null
			// entity.
			Status = (entity.Target == null) ? RunStatus.Failure : RunStatus.Success;
		}

		private void SearchPreferredAssetId()
		{
			// Leaves Status Running so that Run's loop calls SearchPreferredTypeId in the same
			// tick; the asset preference still reaches that search through BattleProps.
			RunSearch = SearchPreferredTypeId;
		}
		#endregion


	}
}
