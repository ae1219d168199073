/*
 * Runs one battle's scoring through a singleton. Initialize subscribes to building and hero
 * events, builds a LootCalculator and a BattleResult, and fills the attacker and defender labels.
 * Each damage event takes loot, clamps it to what is available, adds it to the attacker's
 * inventory, shows floating text and awards a star when destruction crosses 50%. Destroying a tree
 * of life or an alligator king den also awards a star. CheckWin and CheckLose test the serialized
 * condition arrays. UI changes set a dirty flag that Update flushes once per frame.
 */
using System;
using UnityEngine;

using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class BattleController : MonoBehaviour
{
	/// <summary>
	/// Set by the first Awake; any later instance only logs an error and leaves the first in place.
	/// </summary>
	public static BattleController Instance { get; private set; }
	
	public BattleCondition[] WinCondition;
	public BattleCondition[] LoseCondition;

	public BattleResult Result { get; private set; }
	public LootCalculator LootCalculator { get; private set; }

	/// <summary>
	/// Decoration loot multiplier, reset to 1 in Awake and read from the player's decorations at
	/// the end of Initialize.
	/// </summary>
	private float LootBoost = 1.0f;
	
	public float PreparationTimeS;
	public float BattleDurationS;
	
	public UIResultFlasher ResultFlasher;
	/// <summary>
	/// Indexed by Stars - 1, so star counts 1 to 3 map to these prompts.
	/// </summary>
	private UIBattleText.eResource[] StarPrompts = new UIBattleText.eResource[] {	UIBattleText.eResource.RaidOneTrophy, 
																					UIBattleText.eResource.RaidTwoTrophy, 
		                                                                            UIBattleText.eResource.RaidThreeTrophy};
	
	private bool UIDirty;
	/// <summary>
	/// Destruction percentage after the previous damage event, kept to detect the moment it crosses
	/// 50%.
	/// </summary>
	private float prevWorldDamagePercent;
	private InventoryMax userStateInvMax;
	
	void Awake()
	{
		if (Instance == null)
			Instance = this;
		else
			UniversalLogger.LogError("More than 1 instance of " + gameObject.name);
		
		LootCalculator = new LootCalculator();
		LootBoost = 1.0f;

		UIDirty = false;
	}

	private bool isPVE = false;

	public void Initialize(long battleStartTicks, bool isPVE, eMapModeId mode)
	{
		foreach(BattleCondition condition in WinCondition)
		{
			condition.Initialize();
		}

		foreach(BattleCondition condition in LoseCondition)
		{
			condition.Initialize();
		}
		
		// Barrier and trap events are subscribed before the exclusion filters, so those buildings
		// are tracked even when they get no damage handler. The damage handler needs a
		// non-excluded type, a level above 0 and no stealth.
		foreach(BuildingEntity buildingEntity in World.Instance.Buildings)
		{
			if (buildingEntity.type == eEntityTypeId.BTY_DEF_BASE)
				buildingEntity.Notify.OnDestroyed += OnBarrierDestroyed;			
			
			if (buildingEntity.type == eEntityTypeId.BTY_DEF_TRAP)
				buildingEntity.Notify.OnTrapRemoved +=OnTrapRemoved;

			// early out
			if (BattleDefinition.Instance.IsExcluded(buildingEntity.type))
				continue;

			// filter out level 0
			if (buildingEntity.Level == 0)
				continue;

			//skip stealth
			if (buildingEntity.StealthMode)
				continue;

			buildingEntity.Notify.OnDamage 	   += OnBuildingDamage;
				
			if (buildingEntity.assetId == eEntityAssetId.BBS_TREE_OF_LIFE || buildingEntity.assetId == eEntityAssetId.BBS_ENEMY_ALLIGATOR_KING_DEN)
					buildingEntity.Notify.OnDestroyed 	+= OnTreeOfLifeDestroyed;
		}


		UniversalLogger.LogInfo("Setting player name as " + Player.Instance.UserState.Dto.Name);
		GUIController.Instance.BattleLoot.SetAttacker(Player.Instance.UserState.Dto.Name, Player.Instance.UserState.Summary);

		this.isPVE = isPVE;

		eMapId targetMapId;
		if (this.isPVE)
		{
			// PVE: the map id is parsed from the map state DTO id, and the map name and mode label
			// come from localization. Modes other than the three listed keep the normal label.
			targetMapId = (eMapId) Enum.Parse(typeof(eMapId), Player.Instance.MapState.Dto.Id);
			ProgressionData.LandBaseProperties mapData = GameData.Instance.data.ProgressionData.Get(targetMapId);
			string mapName = GameData.Instance.data.Localization.Get(mapData.StringId);

			eLocalizationId modeNo1 = eLocalizationId.MSG_NAME_LMT_NORMAL;

			switch(mode)
			{
				case eMapModeId.LMT_NORMAL:
				{
					modeNo1 = eLocalizationId.MSG_NAME_LMT_NORMAL;
					break;
				}
				case eMapModeId.LMT_HEROIC:
				{
					modeNo1 = eLocalizationId.MSG_NAME_LMT_HEROIC;
					break;
				}
				case eMapModeId.LMT_LEGENDARY:
				{
					modeNo1 = eLocalizationId.MSG_NAME_LMT_LEGENDARY;
					break;
				}
			}

			string heroicString = GameData.Instance.data.Localization.Get(modeNo1);
			GUIController.Instance.BattleLoot.SetDefender(mapName, heroicString);
		}
		else
		{
			string defenderLabelString = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_RAID_DEFENDER_LABEL_TEXT);
			GUIController.Instance.BattleLoot.SetDefender(Player.Instance.MapState.Dto.Name, defenderLabelString, Player.Instance.MapState.Summary);
			targetMapId = eMapId.LBS_PLAYER_BASE_000;

			// PVP: every active hero not owned by the attacker's battle id reports its
			// destruction.
			foreach (var entity in World.Instance.Characters)
			{
				if (entity == null) continue;

				if (!entity.gameObject.activeSelf) continue;

				if (!entity.assetId.IsHeroes()) continue;
	
				if (entity.OwnerId == Player.Instance.GetPlayerBattleId(Player.Instance.UserState))
					continue;
	
				entity.Notify.OnDestroyed += OnCharacterDestroyed;
			}
		}
		
		
		// LootCalculator is initialized first because the BattleResult takes its available gold
		// dust and essence totals.
		LootCalculator.Initialize(battleStartTicks, isPVE);
		Result = new BattleResult(battleStartTicks, LootCalculator.AvailableGoldDust, LootCalculator.AvailableEssence, LootCalculator.AvailableREssence, targetMapId, mode);
		UIDirty = true;
		UIBattleMain.Instance.EnableInventory(true);
			
		prevWorldDamagePercent = 0;
		this.userStateInvMax = Player.Instance.UserState.InventoryMax;
		LootBoost = PlayerDtoHelper.GetDecorationLootUp(Player.Instance.UserState.Dto, GameData.Instance.data);
	}

	private void RefreshLootUI()
	{
		GUIController.Instance.BattleLoot.SetGoldDustLoot(Result.GoldDustLeft, LootCalculator.AvailableGoldDust);
		GUIController.Instance.BattleLoot.SetEssenceLoot(Result.EssenceLeft, LootCalculator.AvailableEssence);
		GUIController.Instance.BattleLoot.SetRainbowEssenceLoot(Result.REssenceLeft, LootCalculator.AvailableREssence);

		if (!isPVE)
		{
			int lose;
			int win;
			int attacking_rating = Player.Instance.UserState.Summary.Rating;
			int defender_rating = Player.Instance.MapState.Summary.Rating;
		
			// The rating deltas for 0 and 3 stars supply the lose and win values shown.
			GameData.Instance.data.PlayerData.CalculateAttackerRatingDelta(attacking_rating, defender_rating, 0, out lose);
			GameData.Instance.data.PlayerData.CalculateAttackerRatingDelta(attacking_rating, defender_rating, 3, out win);

			GUIController.Instance.BattleLoot.SetWinLoseRating(win, lose);
		}

		GUIController.Instance.BattleLoot.SetPercentDestroyed(Result.GetWorldPercentageDestroyed());	
	}

	public bool CheckWin()
	{
		foreach(BattleCondition condition in WinCondition)
		{
			// The first satisfied condition raises Stars to 3 and returns false so the prompt can
			// flash; later calls return true once the flasher is idle. A condition that is
			// satisfied while the flasher is busy falls through to the next condition.
			if (condition.Satisfied() && Result.Stars != 3)
			{
				Result.Stars = 3;
				FlashPrompt();
				GUIController.Instance.BattleLoot.SetStars(Result.Stars);
				GUIController.Instance.BattleLoot.Trophies.GetTrophy(Result.Stars - 1);
				return false; //Wait for flasher to finish first;
			}
			else if (condition.Satisfied() && !ResultFlasher.Busy())
			{
				return true;
			}
		}
		
		return false;
	}
	
	public bool CheckLose()
	{
		foreach(BattleCondition condition in LoseCondition)
		{
			if (condition.Satisfied())
			{
				return true;
			}
		}
		
		return false;
	}

	private void FlashPrompt()
	{
		ResultFlasher.BeginFlash(StarPrompts[Result.Stars - 1]);
		// Shake grows with the star count: 2 stars give an intensity of 20.
		float shakeIntensity = Result.Stars*10f;
		World.Instance.MainCamera.Shake(shakeIntensity);
	}
	
	void Update()
	{
		// The dirty flag batches loot UI refreshes from several damage events into a single
		// refresh per frame.
		if (UIDirty )
		{
			RefreshLootUI();
			UIBattleMain.Instance.Refresh();
			UIDirty = false;
		}
	}
	
	private void OnTreeOfLifeDestroyed(Entity building)
	{
		// Adds one star per destroyed tree of life or den, on top of the 50% star.
		Result.Stars++;
		FlashPrompt();
		GUIController.Instance.BattleLoot.SetStars(Result.Stars);
		GUIController.Instance.BattleLoot.Trophies.GetTrophy(Result.Stars - 1);
		
	}
	
	private void OnBarrierDestroyed(Entity barrier)
	{
		Result.DestroyedBarrierTracker(barrier);	
	}
	
	private void OnBuildingDamage(Entity building, Entity attacker, float hitpoints)
	{		
		var goldDust = 0.0f;
		var essence = 0.0f;
		var rEssence = 0.0f;
		
		BuildingEntity buildingEntity = building as BuildingEntity;
		if (buildingEntity == null)
			return;

		// Raw loot for this hit. Defender losses are recorded before the boost, and only for
		// buildings that are not resource producers.
		LootCalculator.Deduct(buildingEntity, hitpoints, out goldDust, out essence, out rEssence);
		Result.DamagedBuildingTracker(buildingEntity, hitpoints);
		if (!buildingEntity.GetBuildFuncData().IsResourceProduction())
		{
			Result.DefenderLostGoldDust += goldDust;
			Result.DefenderLostEssence += essence;
			Result.DefenderLostREssence += rEssence;
		}

		// Boost, then round up: 3.2 with a boost of 1.5 gives 4.8, which becomes 5.
		goldDust = Mathf.Ceil(goldDust * LootBoost);
		essence = Mathf.Ceil(essence * LootBoost);
		rEssence = Mathf.Ceil(rEssence * LootBoost);

		// NOTE: since we are only going to calculate 1 point, when we are at "extreme" cases where multiple upgraded buildings
		//          are damaged, it is possible for the computed loot to exceed how much loot the winner would get since its calculating
		//          multiple point values and adding it together instead of just 1 (e.g. Base Loot:  100, we are adding 99 + 99 + 99 instead)
		//          as such, we just make sure it doesn't exceed the total available loot value
		if (Result.StolenGoldDust + goldDust > LootCalculator.AvailableGoldDust)
			goldDust = LootCalculator.AvailableGoldDust - Result.StolenGoldDust;
		if (Result.StolenEssence + essence > LootCalculator.AvailableEssence)
			essence = LootCalculator.AvailableEssence - Result.StolenEssence;
		if (Result.StolenREssence + rEssence > LootCalculator.AvailableREssence)
			rEssence = LootCalculator.AvailableREssence - Result.StolenREssence;
		
		// After clamping, 100 available and 95 already stolen let a boosted 8 add only 5.
		Result.StolenGoldDust += goldDust;
		Result.StolenEssence += essence;
		Result.StolenREssence += rEssence;

		// SPAWN HERE 
		bool separateDisplay = true;
		
		// Gold dust text is drawn with the separate flag set; essence and rainbow essence get that
		// flag only when no gold text appeared for this hit. Amounts are truncated to int, so
		// values below 1 show nothing.
		if ((int)goldDust > 0)
		{
			UIStatic.Instance.SpawnFloatyText(buildingEntity.InGameUIAttachment.transform, 
                    						  (int)goldDust, 
                    						  eItemTypeId.ITY_GOLD_DUST, 
                    						  true);
			
			separateDisplay = false;
		} 
		
		if ((int)essence > 0)
		{
			UIStatic.Instance.SpawnFloatyText(buildingEntity.InGameUIAttachment.transform, 
                    						  (int)essence, 
                    						  eItemTypeId.ITY_ESSENCE, 
                    						  separateDisplay);
		}

		if ((int)rEssence > 0)
		{
			UIStatic.Instance.SpawnFloatyText(buildingEntity.InGameUIAttachment.transform, 
                    						  (int)rEssence, 
                    						  eItemTypeId.ITY_RAINBOWESSENCE, 
                    						  separateDisplay);
		}
		
		
		// ADD TO INVENTORY
		PlayerState playerState = Player.Instance.UserState;
		// Loot goes straight into the attacker's inventory, passing the inventory maximum captured
		// at Initialize.
		InventoryHelper.Add(playerState.Dto.Id, playerState.Dto.Inventory, this.userStateInvMax, eItemTypeId.ITY_GOLD_DUST, (int)goldDust, "BattleController_OnBuildingDamage");
		InventoryHelper.Add(playerState.Dto.Id, playerState.Dto.Inventory, this.userStateInvMax, eItemTypeId.ITY_ESSENCE, (int)essence, "BattleController_OnBuildingDamage");
		InventoryHelper.Add(playerState.Dto.Id, playerState.Dto.Inventory, this.userStateInvMax, eItemTypeId.ITY_RAINBOWESSENCE, (int)rEssence, "BattleController_OnBuildingDamage");

		UIDirty = true;

		float worldDamagePercent = Result.GetWorldPercentageDestroyed();
		
		// Awards one star only on the event that crosses from below 50% to 50% or more, for
		// example going from 48 to 53.
		if (prevWorldDamagePercent < 50 && worldDamagePercent >= 50)
		{
			Result.Stars += 1;	
			FlashPrompt();
			GUIController.Instance.BattleLoot.SetStars(Result.Stars);
			GUIController.Instance.BattleLoot.Trophies.GetTrophy(Result.Stars - 1);
		}
		
		prevWorldDamagePercent = worldDamagePercent;
	}
	
	public void OnTrapRemoved(Entity building)
	{
		BuildingEntity buildingEntity = (BuildingEntity) building;
		if (buildingEntity == null || buildingEntity.type != eEntityTypeId.BTY_DEF_TRAP)
			return;

		string buildingDtoId = buildingEntity.Dto.Id;
		// Each trap id is recorded once; repeats are ignored.
		if (Result.RemovedTraps.IndexOf(buildingDtoId) == -1)
			Result.RemovedTraps.Add(buildingDtoId);
	}
	
	public void OnCharacterDestroyed(Entity character)
	{
		// Characters with owner 0 get spectre info recorded. Destroyed heroes are logged with 0
		// health and a flag that is true for owner 0.
		if(character.OwnerId == 0)
		{
			Result.AddSpectreInfo(character);
		}

		eEntityAssetId assetId = character.assetId;
		
		if(assetId.IsHeroes())
		{
			Result.AddHeroHealthInfo(assetId, 0, character.OwnerId == 0);
		}
	}

	public void SaveHeroHealthInfo()
	{
		// Records the current health of every hero in World.Characters, whichever side owns it.
		foreach (var entity in World.Instance.Characters)
		{
			eEntityAssetId assetId = entity.assetId;
			if (assetId.IsHeroes() == false)
				continue;

			Result.AddHeroHealthInfo(assetId, entity.Health.Amount, entity.OwnerId == 0);
		}
	}

	public delegate void onUnitSelection(eItemTypeId type, int enumIndex);
    public onUnitSelection OnUnitSelection;
}
