/*
 * Loads a PvE battle map, or the player's own map when returning from battle, behind a fade and a
 * loader scene. OnBegin fades to black, and OnFadeOut sets a flag that Update turns into loading
 * the Loader scene and fading in; the fade-in callback then sets mBeginLoad. A returning player
 * requests its map from the server, while a PvE run builds the opponent locally from a map
 * template, and both paths end in OnBeginLoadLevel starting an additive async load held in
 * GameStateManager.Instance.async. Update polls that load, OnLoadComplete sets up player and
 * world, and a last fade calls OnFadeOutToExit to pop this state.
 */
using System;
using UnityEngine;
using JsonFx.Json;
using System.Collections.Generic;

using Net = TelreVo.Ninja.Net;
using Rest = TelreVo.Ninja.Game.ServiceModel.Dtos;
using Shared = TelreVo.Ninja.Game.Shared;

public class PvELoadGameState : GameState
{
    private string mNextScene;
    private Rest.GetPlayerResponseDto PlayerDto;

    /// <summary>
    /// True when loading the player's own map from the server, false for a PvE map; it picks the
    /// request path, the player initialization, the world mode and environment, and whether mode
    /// modifiers apply.
    /// </summary>
    private bool returnFromBattle;
    // PvE mode fields
    private Shared.eMapId mapToLoad;
    GameObject Loader;
    Shared.eMapModeId Mode;

    private bool mBeginLoad;
    private bool mWaitForCommandFlush;
    private GameState battleGameState;

    public PvELoadGameState(string nextScene, bool returnFromBattle, Shared.eMapId mapToLoad, Shared.eMapModeId mode, GameState battleGameState)
    {
        mNextScene = nextScene;
        this.returnFromBattle = returnFromBattle;

        // PvE mode fields
        this.mapToLoad = mapToLoad;
        this.Mode = mode;

        mBeginLoad = false;
        mWaitForCommandFlush = false;

        this.battleGameState = battleGameState;
    }

    public override void OnBegin()
    {
        GameStateManager.Instance.fader.FadeToBlack(OnFadeOut);
    }

    /// <summary>
    /// Clears the Connection callback so this handler runs for this one reply. Only Success starts
    /// the level load; Locked is only logged, so loading does not go on.
    /// </summary>
    private void OnGetPlayerComplete(Rest.GetPlayerResponseDto dto)
    {
        Connection.Instance.OnGetPlayerComplete = null;

        PlayerDto = dto;
        if (dto.Status == Rest.OperationStatus.Success)
        {
            OnBeginLoadLevel();
        }
        else if (dto.Status == Rest.OperationStatus.Locked)
        {
            Shared.UniversalLogger.LogInfo("Player state is locked");
        }
    }

    #region Battle
    /// <summary>
    /// Builds the opponent without a server call: the map's TemplateId names a JSON text asset
    /// under Resources/Maps, deserialized into a player DTO. Its currencies are replaced with the
    /// loot still available, and it is wrapped in a Success response whose PlayerId is the map id
    /// name and whose ServerTicks come from the local world clock.
    /// </summary>
    private void LoadOpponent()
    {
        Shared.UniversalLogger.LogInfo("Loading PvE map " + mapToLoad.ToString());

        ProgressionData.LandBaseProperties map = GameData.Instance.data.ProgressionData.Get(mapToLoad);

        String opponentJson = map.TemplateId;
        TextAsset opponentTextAsset = Resources.Load("Maps/" + opponentJson, typeof(TextAsset)) as TextAsset;
        Rest.PlayerDto oppPlayerDto = JsonReader.Deserialize<Rest.PlayerDto>(opponentTextAsset.text);
        LoadInventory(oppPlayerDto.Inventory);

        PlayerDto = new Rest.GetPlayerResponseDto()
        {
            PlayerId = mapToLoad.ToString(),
            World = oppPlayerDto.World,
            ServerTicks = World.Instance.Clock.Ticks,
            Inventory = oppPlayerDto.Inventory,
            Status = Rest.OperationStatus.Success,
            DestroyedBuildingIds = GetDestroyedBuildingList()
        };

        OnBeginLoadLevel();
    }

    /// <summary>
    /// Returns ids of buildings already destroyed on this map in the current mode; a daily map
    /// gives an empty list.
    /// </summary>
    List<string> GetDestroyedBuildingList()
    {
        List<string> destroyedBuildingIds = new List<string>();
        if (ProgressionDtoHelper.IsDailyMap(mapToLoad))
        {
            return destroyedBuildingIds;
        }

        // Get the player destroyed building ids for this game mode from the progression node
        String landBaseId = mapToLoad.ToString();
        Rest.ProgressionNode progressionWorldLand = Player.Instance.UserState.Dto.Progression.Loot.Find(
            delegate(Rest.ProgressionNode landNode)
            {
                return landNode.Id == landBaseId;
            });

        // The lists are indexed by the one-based mode value, so mode 1 reads index 0 and mode 2
        // reads index 1.
        List<Rest.BuildingState> destroyedBuildingIdList = progressionWorldLand.DestroyedBuildingIds[(int)this.Mode - 1];

        foreach (Rest.BuildingState destroyedBuildingState in destroyedBuildingIdList)
        {
            destroyedBuildingIds.Add(destroyedBuildingState.Id);
        }
        return destroyedBuildingIds;
    }

    /// <summary>
    /// Overwrites the template inventory's currencies with what GetProgressionLootAvailable reports
    /// as still lootable for this map and mode.
    /// </summary>
    void LoadInventory(Rest.InventoryDto inventory)
    {
        // Gold, Essence and Rainbow Essence are set to the land's remained reward

        Rest.ProgressionDto playerMapState = Player.Instance.UserState.Dto.Progression;
        ProgressionData progressionData = GameData.Instance.data.ProgressionData;
        Int32 availGold, availEssence;
        Int32 availREssence = 0;
        Shared.PlayerDtoHelper.GetProgressionLootAvailable(playerMapState, progressionData, this.mapToLoad,
            this.Mode, out availGold, out availEssence, out availREssence);

        // Set the available ones unconditionally
        inventory.GoldDust = availGold;
        inventory.Essence = availEssence;
        inventory.RainbowEssence = availREssence;
    }

    /// <summary>
    /// Only one async load may run through GameStateManager at a time; if one is pending, this logs
    /// and returns without loading.
    /// </summary>
    void OnBeginLoadLevel()
    {
        // Check just in case
        if (GameStateManager.Instance.async != null)
        {
            Shared.UniversalLogger.LogError("Failed to enter async load as there is already another in progress!");
            return;
        }
        GameStateManager.Instance.async = Application.LoadLevelAdditiveAsync(mNextScene);

        // Refresh loader link
        Loader = GameObject.FindGameObjectWithTag("Loader");
    }

    #endregion


  
    
    /// <summary>
    /// Each flag phase runs on a frame after its trigger. The load counts as finished only when
    /// isDone is set and World.Instance exists, so setup waits for the loaded scene's world.
    /// </summary>
    public override void Update(float deltaT)
    {
        if (GameStateManager.Instance.async != null)
        {
            if (GameStateManager.Instance.async.isDone && World.Instance != null)
            {
                OnLoadComplete();
                GameStateManager.Instance.async = null;
            }
        }

        if (mBeginLoad)
        {
            if (returnFromBattle)
            {
                // Handle re-load with network mode
                // disable until real-time token is available, now re-use the one from start
                Connection.Instance.OnGetPlayerComplete = OnGetPlayerComplete;
                Connection.Instance.GetPlayerMap(null);
            }
            else
            {
                // PvE mode
                // Handle reload game state in LoadOpponent
                LoadOpponent();
            }
            mBeginLoad = false;
        }

        if (mWaitForCommandFlush)
        {
            // The scene load is not additive; the fade-in callback arms mBeginLoad so the data
            // request starts only once the loader is visible.
            Application.LoadLevel("Loader");
            GameStateManager.Instance.fader.FadeIn(delegate()
            {
                this.mBeginLoad = true;
            });

            mWaitForCommandFlush = false;
        }
    }

    /// <summary>
    /// Order matters: player first, then world mode, then level modifiers on the raw world DTO,
    /// world initialization, and HP modifiers on the created buildings. A returning player gets
    /// local initialization and PvP mode; a PvE map gets remote initialization, Ghost mode and both
    /// modifiers.
    /// </summary>
    private void OnLoadComplete()
    {
        // init player & world
        if (returnFromBattle)
        {
            Player.Instance.InitializeFromServerLocal(PlayerDto);
        }
        else
        {
            Player.Instance.InitializeFromServerRemote(PlayerDto);
        }

        // set world's mode before initialize, on anim will read it
        World.Instance.mode = returnFromBattle ? World.eMode.PvP : World.eMode.Ghost;

        // Apply pre-init modifiers
        // Upgrade only affects remote user buildings
        if (!returnFromBattle)
        {
            // Must run before InitializeFromServer, because it edits levels in the DTO the world
            // is built from.
            ApplyModePreModifiers(PlayerDto.World);
        }

        World.Instance.InitializeFromServer(PlayerDto, 0);

         // Apply post-init modifiers
        // Building HP % affects everything
        if (!returnFromBattle)
        {
            ApplyModePostModifiers();
        }

        // Environment mode
        if (!returnFromBattle)
        {
            Environment.Instance.SetPVEMode();
        }
        else
        {
            Environment.Instance.SetPVPMode();
        }


        // set the PvE end battle pushed state here
        // This is to mitigate building/trap preloading delay between PvELoadGS and BattleGS
        battleGameState.Preload();

        GameStateManager.Instance.fader.FadeToBlack(OnFadeOutToExit);
    }

   
    #region Mode Modifier

    /// <summary>
    /// Raises each non-debris entity's level by BuildLevelUpMod, capped at the asset's max level;
    /// zero leaves the DTO unchanged. Example: increase 2 and max 6 turn level 3 into 5 and level 5
    /// into 6.
    /// </summary>
    private void ApplyModePreModifiers(Rest.WorldDto dto)
    {
        var mapRewardCurves = GameData.Instance.data.ProgressionData.GetFunc(mapToLoad, Mode);
        var buildingRequirement = GameData.Instance.data.BuildingFunctionData;

        int levelIncrease = mapRewardCurves.BuildLevelUpMod;
        if (levelIncrease == 0)
        {
            return;
        }

        foreach (Rest.WorldEntityDto entity in dto.Entities)
        {
            if (entity.State == Rest.WorldEntityState.Debris)
            {
                continue;
            }

            Shared.eEntityAssetId assetEnum = (Shared.eEntityAssetId)System.Enum.Parse(typeof(Shared.eEntityAssetId), entity.AssetId);

            var maxLevel = buildingRequirement.GetMaxLevel(assetEnum);

            if ((entity.Level + levelIncrease) <= maxLevel)
            {
                entity.Level += levelIncrease;
            }
            else
            {
                entity.Level = maxLevel;
            }
        }
    }

    /// <summary>
    /// Adds the mode's HPMultiplier as a bonus to every destructible building; Indestructable ones
    /// are skipped.
    /// </summary>
    void ApplyModePostModifiers()
    {
        var mapRewardCurves = GameData.Instance.data.ProgressionData.GetFunc(mapToLoad, Mode);
        var healthMultiplier = mapRewardCurves.HPMultiplier;

        foreach (BuildingEntity building in World.Instance.Buildings)
        {
            if (building.Indestructable)
            {
                continue;
            }

            building.Health.AppendBonusMultiplier(healthMultiplier);
        }
    }
    #endregion
   

    /// <summary>
    /// Post-initializes the world, removes the loader object found earlier and pops this state.
    /// </summary>
    void OnFadeOutToExit()
    {
        World.Instance.PostInitialize();

        GameObject.Destroy(Loader);       
        GameStateManager.Instance.Pop();
    }

    void OnFadeOut()
    {
        mWaitForCommandFlush = true;
    }
}
