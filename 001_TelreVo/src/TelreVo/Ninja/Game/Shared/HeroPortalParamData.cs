/*
 * Runs the hero upgrade flow of a hero portal building, keeping the hero being upgraded as an enum
 * name under the entity's Param key so it survives between calls. SetData must be called first,
 * since every method goes through the building it supplies. OnUpgradeHero checks, charges and
 * schedules an upgrade and marks the building busy; OnEvent later applies the upgrade and marks it
 * ready again.
 */
using System;

using JsonFx;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo.Ninja.Game.Shared {
public class HeroPortalParamData {
	public const string UpgradingHeroIdKey = "UpgradingHeroId";

	private BuildingEntityCommon data;
	private eEntityAssetId mUpgradingHeroId;

	public HeroPortalParamData() {
		mUpgradingHeroId = eEntityAssetId.CBS_NULL;
	}

	/// <summary>
	/// Parses the stored name back to the enum; when the key is missing it returns CBS_NULL and
	/// also writes CBS_NULL under the key, so a read can change Param.
	/// </summary>
	public eEntityAssetId GetUpgradingHeroId() {
		string str = string.Empty;
		eEntityAssetId heroId = eEntityAssetId.CBS_NULL;
		if (data.entity.Param.TryGetValue(UpgradingHeroIdKey, out str)) {
			heroId = (eEntityAssetId)Enum.Parse(typeof(eEntityAssetId), str);
		} else {
			data.entity.Param.Add(UpgradingHeroIdKey, eEntityAssetId.CBS_NULL.ToString());
		}
		return heroId;
	}

	public void SetUpgradingHeroId(eEntityAssetId heroId) {
		string str = string.Empty;
		if (!data.entity.Param.TryGetValue(UpgradingHeroIdKey, out str)) {
			data.entity.Param.Add(UpgradingHeroIdKey, heroId.ToString());
		} else {
			data.entity.Param[UpgradingHeroIdKey] = heroId.ToString();
		}
	}

	public void SetData(BuildingEntityCommon d) {
		this.data = d;
	}

	/// <summary>
	/// Checks run in order: nothing already upgrading, hero owned, next-level requirements present,
	/// unlock condition met, relic set complete. Only then is the cost taken, passed as a negative
	/// amount.
	/// </summary>
	public bool OnUpgradeHero(eEntityAssetId heroId, long ticksNow) {
		mUpgradingHeroId = GetUpgradingHeroId();
		if (mUpgradingHeroId != eEntityAssetId.CBS_NULL) {
			this.LogError(mUpgradingHeroId.ToString() + " is upgrading now");
			return false;
		}

		PlayerDto player = this.data.player;

		// hero data
		HeroDto heroDto = HeroHelper.GetHero(player.Inventory, heroId);
		if (heroDto == null) {
			this.LogError(heroId.ToString() + " Dto data not created");
			return false;
		}

		GameDataCommon gameDataCommon = this.data.GetGameData();

		// hero require data to upgrade
		CharacterRequireProperties requireData = gameDataCommon.CharacterData.GetRequireProperties(heroId, heroDto.Level + 1);
		if (requireData == null) {
			this.LogError(heroId.ToString() + " require data not available");
			return false;
		}

		// can unlock
		if (!PlayerDtoHelper.CanUnlock(player, this.data.world, requireData.unlockReqType, requireData.unlockReqValue)) {
			this.LogError(heroId.ToString() + " can not be unlocked");
			return false;
		}

		// check relics
		RelicCollectionProperties relicCollection = gameDataCommon.HeroData.GetRelicCollectionPropertiesByReward(heroId, heroDto.Level + 1);
		if (relicCollection == null || !HeroHelper.IsRelicCollectionComplete(player.Inventory, relicCollection)) {
			this.LogError(heroId.ToString() + " can not take relics from inventory");
			return false;
		}

		// template require data
		bool result = InventoryHelper.Add(player.Id, player.Inventory, this.data.GetInventoryMax(), requireData.unlockPayType, -requireData.unlockPayAmt, "HeroPortalParamData_OnUpgradeHero", false, string.Empty, string.Empty);
		if(!result) {
			this.LogError(heroId.ToString() + " can not take resource from inventory");
			return false;
		}

		// upgrade event add
		result = WorldDtoHelper.AddEvent(this.data.world, ticksNow, requireData.unlockTimeSec, this.data.entity.Id, ticksNow);
		if (!result) {
			this.LogError(heroId.ToString() + " add event");
			InventoryHelper.Add(player.Id, player.Inventory, this.data.GetInventoryMax(), requireData.unlockPayType, requireData.unlockPayAmt, "HeroPortalParamData_OnUpgradeHero", false, string.Empty, string.Empty);
			return false;
		}

		HeroHelper.RemoveRelicCollection(player.Inventory, relicCollection);

		// 업그레이드 된 아이디 저장
		mUpgradingHeroId = heroId;

		// 상태 갱신
		this.UpdateState();

		return true;
	}

	/// <summary>
	/// Derives READY or BUSY from mUpgradingHeroId and writes the id to Param, which is how the
	/// choice persists.
	/// </summary>
	public void UpdateState() {
		if (mUpgradingHeroId == eEntityAssetId.CBS_NULL) {
			this.data.entity.State = WorldEntityState.READY;
		} else {
			this.data.entity.State = WorldEntityState.BUSY;
		}
		this.SetUpgradingHeroId(mUpgradingHeroId);
	}

	/// <summary>
	/// Reads the id from Param rather than the field, applies the upgrade, then clears it and sets
	/// READY.
	/// </summary>
	public void OnEvent(long ticksNow) {
		mUpgradingHeroId = GetUpgradingHeroId();
		if (mUpgradingHeroId == eEntityAssetId.CBS_NULL) {
			return;
		}

		HeroHelper.UpgradeHero(this.data.player.World, this.data.player.Inventory, mUpgradingHeroId, this.data.GetGameData(), ticksNow);

		mUpgradingHeroId = eEntityAssetId.CBS_NULL;
		this.UpdateState();
	}

	protected void LogError(string msg) {
		this.data.LogError("HeroPortal.ParamData(" + this.data.entity.Id + ") " + msg);
	}
}
}
