/*
 * Picks one building-search strategy from the entity's BattleProps in OnInitialize, runs it to
 * completion within a single Run call and writes the result to entity.Target. Strategies end the
 * loop by moving Status off Running. SearchPreferredAssetId instead swaps RunSearch, so the loop
 * retries at once with the type-based search.
 */
using System;

namespace TelreVo
{	
	/// <summary>
	/// Finds a building target
	/// </summary>
	public class FindBuildingTarget : Task
	{
		#region PrivateMembers
		private Entity entity;
		/// <summary>
		/// Chosen once per OnInitialize; each call must either leave Status non-Running or replace
		/// this delegate with one that does, otherwise Run keeps looping.
		/// </summary>
		private Action RunSearch;
		#endregion

		public FindBuildingTarget(Entity entity)
		{
			this.entity = entity;
		}

		public override void OnInitialize()
		{
			base.OnInitialize();

			var battleProps = entity.BattleProps;
			// Order matters: BTY_DEF_BASE is checked before the NULL-or-preferModOnly case, and
			// preferModOnly overrides any other preferred type.
			if (battleProps.preferEntityType == Ninja.Game.Shared.eEntityTypeId.BTY_DEF_BASE)
			{
				RunSearch = SearchConnectedBarriers;
			}
			else if ( (battleProps.preferEntityType == Ninja.Game.Shared.eEntityTypeId.NULL) 
				|| (battleProps.attributes & Ninja.Game.Shared.EntityFlag.preferModOnly) != 0 )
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

			return Status;
		}

		#region PrivateMethods
		private void SearchAnyNearest()
		{
			int minPriority = int.MaxValue;
			Entity targetEntity = null;

			bool searchSuccess = TargetingHelper.FindAnyNearestBuildingTarget(entity, 
						ref targetEntity,
						ref minPriority,
						null );

			if (!searchSuccess)
			{
				Status = RunStatus.Failure;
				return;
			}

			entity.Target = targetEntity;
			Status = RunStatus.Success;
		}

		private void SearchPreferredTypeId()
		{
			var battleProps = entity.BattleProps;

			bool searchSuccess = false;
			int minPriority = int.MaxValue;
			Entity targetEntity = null;

			searchSuccess = TargetingHelper.FindNearestPreferredBuildingTarget(entity, 
						ref targetEntity,
						ref minPriority, 
						battleProps.preferEntityType, 
						battleProps.preferEntityAsset,
						0,
						null );

			if (!searchSuccess)
			{
				Status = RunStatus.Failure;
				return;
			}

			entity.Target               = targetEntity;
			Status                      = (entity.Target == null) ? RunStatus.Failure : RunStatus.Success;
		}

		private void SearchPreferredAssetId()
		{
			// there hardly would be a case where we'd have 2 buildings with the same asset id.
			// regardless, we're just run the typeid version since it is more general
			RunSearch = SearchPreferredTypeId;
		}

		/// <summary>
		/// On failure this falls back to the nearest-building search within the same call; on
		/// success this method does not assign entity.Target itself.
		/// </summary>
		void SearchConnectedBarriers() {
			if (TargetingHelper.FindConnectedBarriers(entity)) {
				Status = RunStatus.Success;
			} else {
				SearchAnyNearest();
			}
		}
		#endregion
	}
}
