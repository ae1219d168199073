/*
 * Holds and runs one loaded base in a Unity scene: its building and character entities, collision
 * map, clock, path finder and the queue of player commands sent to the server. Awake builds the
 * empty containers and Start finds the camera; only then can InitializeFromServer or Load run,
 * since Load calls MainCamera.Init. Load turns each WorldDto entry into a BuildingEntity, places
 * it in Buildings and the collision map, caches key buildings and, on the home base, hooks their
 * upgrade events. TickUpdate fires due timed events and sends batched commands every few seconds,
 * while SimulationUpdate drives battle entities, barrier spells and spell effects. The mode field
 * and VisitFlag decide which of these steps run.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Net;
using TelreVo.Math;
using TelreVo.PathFinding;

public class World : MonoBehaviour
{
    /// <summary>
    /// Seconds between send attempts: UpdateSendCommands counts TimeLeftToSend down by frame time
    /// and adds this back once it runs out, so at 60 frames per second roughly 180 frames pass
    /// between attempts.
    /// </summary>
    private const float commandBufferTime = 3f;
	/// <summary>
	/// Multiplier on the camera-forward offset of the attack range rings; at 0 the offset vector is
	/// zero and each ring sits exactly on the given position.
	/// </summary>
	private const float AttackRangePriorityOffset = 0;
    /// <summary>
    /// Number of send periods that go through the endpoint health check before a period sends the
    /// queue directly; see UpdateSendCommands.
    /// </summary>
    private const int CheckHealthMax = 10;

    /// <summary>
    /// Aliases share the value of one of the four base members, so they can't be told apart at
    /// runtime: mode == World.eMode.PVP is also true when mode was set to REPLAY or PvP_Enemy.
    /// </summary>
    public enum eMode
    {
        normalonline = 0,
        sandboxoffline = 1,
        PVE = 2,
        PVP = 3,
        // Other names the code uses; the home base is normalonline, also when it is loaded
        // back after a battle or a replay.
        NORMAL = normalonline,
        VISIT = normalonline,
        NONE = normalonline,
        PvP = normalonline,
        OFFLINE = sandboxoffline,
        DEMO = sandboxoffline,
        Ghost = PVE,
        PvP_Enemy = PVP,
        REPLAY = PVP,
    }

    /// <summary>
    /// Raised by SetDestroyedState before any other work; attacker is null when the call comes from
    /// DestroyBuilding or RemoveAllSpectreBuildings.
    /// </summary>
    public delegate void onBuildingDestroyed(BuildingEntity e, Entity attacker);

    public onBuildingDestroyed OnBuildingDestroyed;
    /// <summary>
    /// Only characters made through CreateCharacterEntity forward their damage here;
    /// NewCharacterEntity alone leaves it unhooked.
    /// </summary>
    public EntityNotify.onDamage OnCharacterDamage;

    #region private propertys
    /// <summary>
    /// Countdown in seconds to the next send attempt; FlushCommands(command, ticks) sets it to
    /// zero.
    /// </summary>
    private float TimeLeftToSend { get; set; }

    /// <summary>
    /// Commands waiting for the next batch. QueueCommand fills it only on the home base,
    /// FlushCommands(command, ticks) adds in any mode, and SendCommands empties it after handing it
    /// to the server.
    /// </summary>
    private List<CommandDto> commandQueue = new List<CommandDto>();
    /// <summary>
    /// Generates the id for each new building from the current Dto.Entities list in
    /// CreateBuildingEntity.
    /// </summary>
    private IdGenerator BuildingEntityIdGenerator { get; set; }
    #endregion

    #region public properties

    /// <summary>
    /// Set by the first World to wake; a second one logs an error but doesn't replace it.
    /// </summary>
    public static World Instance { get; private set; }

    /// <summary>
    /// Rebuilt from Dto on every Load.
    /// </summary>
    public InfluenceMap InfluenceMap { get; set; }
    public DRCamera MainCamera { get; private set; }
    public WorldClock Clock { get; private set; }
    public PathFinder PathFinder { get; private set; }
    public WorldDto Dto { get; set; }
    /// <summary>
    /// Buildings added by Load, CreateBuildingEntity and the rating decorations; spectre buildings
    /// live in SpectreBuildings instead and are not part of this list.
    /// </summary>
    public List<BuildingEntity> Buildings { get; private set; }
    public List<CharacterEntity> Characters { get; private set; }
    public List<SpellEntity> SpellEntities { get; private set; }
    public List<BuildingEntity> SpectreBuildings { get; private set; }
    /// <summary>
    /// Raised by other code; UpdateInfluences reads it once per TickUpdate (when not visiting),
    /// lets every building react, then clears it.
    /// </summary>
    public bool InfluenceChanged { get; set; }
    public SimulationRandom SimulationRand { get; set; }
    public BuildingBoundary mBuildingBoundary { get; private set; }
	
    /// <summary>
    /// While true, UpdateSendCommands does nothing and IsCommandSynced always reports true.
    /// </summary>
    public bool PauseCommandQueue {get; set;} // This variable is provided for replay

    public BuildingEntity TreeOfLife { get; private set; }
    public int ArmyFortCapacity { get; private set; }
    public GuildFort GuildFort { get; private set; }
    /// <summary>
    /// Training shed with the highest level; set in Load and recomputed by OnTrainingShedUpgrade.
    /// GetCharLevel reads it.
    /// </summary>
    public BuildingEntity MaxLevelTrainingShed { get; private set; }
    public BuildingEntity CachedResearchLab { get; private set; }
    public BuildingEntity CachedSpellForge { get; private set; }
    public BuildingEntity CachedHeroPortal { get; private set; }

    /// <summary>
    /// Training sheds plus the spell forge. Load rebuilds it; on the home base CreateBuildingEntity
    /// adds to it and DestroyBuilding removes from it.
    /// </summary>
    public List<BuildingEntity> CachedTrainingBuildings = new List<BuildingEntity>();

    /// <summary>
    /// Counts cached training buildings not currently upgrading; two sheds and a forge with one
    /// shed upgrading gives 2.
    /// </summary>
    public int AvailableTrainingBuilingNum
    {
        get
        {
            int count = 0;
            foreach (BuildingEntity building in CachedTrainingBuildings)
            {
                if (building.Dto.State != WorldEntityState.Upgrading)
                {
                    count++;
                }
            }
            return count;
        }
    }

    public bool VisitFlag { get; set; }
    public bool RevengeFlag { get; set; }
    public bool ReplayFlag { get; set; }

    /// <summary>
    /// True on the home base, and when visiting any mode with the PVP value, which includes REPLAY
    /// and PvP_Enemy.
    /// </summary>
    public bool IsUsingTickDeltaTime
    {
        get
        {
            return mode == World.eMode.normalonline || (VisitFlag && mode == World.eMode.PVP);
        }
    }
    #endregion

    /// <summary>
    /// Not assigned in this class; it is set from outside and picks the branches in Load,
    /// QueueCommand, CreateBuildingEntity and DestroyBuilding.
    /// </summary>
    public eMode mode;

    #region engine config
    /// <summary>
    /// Assigned outside this class; Load writes building footprints into it and publishes it
    /// through MapNode.MapCollision.
    /// </summary>
    public CollisionMap mCollisionMap;
    #endregion

    /// <summary>
    /// Creates every per-world container and resets VisitFlag and ReplayFlag; RevengeFlag is left
    /// as it was. All later methods depend on these lists being non-null.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            UniversalLogger.LogError("More than 1 instance of World!");
        }

        SimulationRand = new SimulationRandom();
        Clock = new WorldClock();
        TimeLeftToSend = commandBufferTime;
        PathFinder = new PathFinder();
        BuildingEntityIdGenerator = new IdGenerator();
        Buildings = new List<BuildingEntity>();
        Characters = new List<CharacterEntity>();
        SpellEntities = new List<SpellEntity>();
        SpectreBuildings = new List<BuildingEntity>();
        mBuildingBoundary = GetComponent<BuildingBoundary>();
        pendingRemoval = new List<Entity>();
        VisitFlag = false;
        ReplayFlag = false;
    }

    /// <summary>
    /// The camera is found by its tag here, so Load and InitializeFromServer only work after Start
    /// has run.
    /// </summary>
    void Start()
    {
        MainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<DRCamera>();
    }

    /// <summary>
    /// Characters subscribe this method rather than the public delegate, so whatever
    /// OnCharacterDamage holds at the moment of the hit is called, even if it was reassigned after
    /// the character was made.
    /// </summary>
    void OnCharacterDamageHandler(Entity target, Entity attacker, float hitpoints)
    {
        if (OnCharacterDamage != null)
        {
            OnCharacterDamage(target, attacker, hitpoints);
        }
    }

    /// <summary>
    /// Casts the camera's forward ray against the ground plane. If the ray misses, groundPos stays
    /// at the origin, so the result is the grid cell of the world origin; otherwise the hit point
    /// is snapped and converted to grid X and Z.
    /// </summary>
    public Point2 GetCameraGridPosition()
    {
        var ray = new Ray(MainCamera.transform.position, MainCamera.transform.forward);
        float d = 0;

        Vector3 groundPos = new Vector3(0.0f, 0.0f, 0.0f);

        if (mCollisionMap.GroundPlane.Raycast(ray, out d))
        {
            groundPos = ray.GetPoint(d);
        }

        Isometric.SnapToGrid(ref groundPos);

        return new Point2(Isometric.WorldToGridX(groundPos.x),
                  Isometric.WorldToGridZ(groundPos.z));
    }

    /// <summary>
    /// Obstacle, tomb and decoration types; outside the home base Load keeps these out of the
    /// collision map and mostly out of Buildings.
    /// </summary>
    private bool CanDeployOverType(eEntityTypeId type)
    {
        return (type == eEntityTypeId.BTY_OBS_OBS || type == eEntityTypeId.BTY_OBS_TOMB || type == eEntityTypeId.BTY_OBS_DECO);
    }

    /// <summary>
    /// Unloading assets and collecting garbage happen before the null check, so a null argument
    /// still triggers the cleanup but returns leaving Dto and every list as they were.
    /// </summary>
    public void Load(WorldDto data)
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect(0);
        System.GC.WaitForPendingFinalizers();

        if (data == null)
        {
            return;
        }

        Dto = data;

        Player player = Player.Instance;

        MainCamera.Init();
        MaxLevelTrainingShed = null;
        CachedResearchLab = null;
        CachedSpellForge = null;
        CachedHeroPortal = null;

        // Each hero gets a null slot so GetHeroThrone looks its throne up again in the new world
        // instead of keeping a throne from the last one.
        CachedHeroThrones.Clear();
        
		foreach (eEntityAssetId heroId in eEntityAssetIdEnums.Heroes)
        {
            CachedHeroThrones.Add(heroId, null);
        }

        CachedTrainingBuildings.Clear();

        foreach (var item in data.Entities)
        {
            // Entries the factory can't create are skipped completely: no collision, no cache, no
            // Buildings entry.
            BuildingEntity entity = EntityFactory.Instance.CreateBuildingEntity(item, player.MapState.Dto.Id);
            if (entity == null)
                continue;

            entity.transform.parent = transform;
            entity.SetDto(entity.Dto, player.MapState.Dto);

            if (mode == World.eMode.normalonline)
            {
                entity.SetBoostVfx();
            }

            // On the home base every building, obstacles included, is marked as structure. In
            // other modes deploy-over types are skipped; the three rating decorations still go
            // into Buildings, but without collision, caching or GetBuildFuncData, and stealth
            // buildings stay off the structure mask.
            if (mode == World.eMode.normalonline)
            {
                // For OwnBase
                mCollisionMap.Set(entity, WorldCollisionMap.Mask.structure, true);
            }
            else
            {
                if (CanDeployOverType(entity.type))
                {
                    if (entity.assetId == eEntityAssetId.BBS_RATING_AOI_DECO00_CHAMPION ||
                        entity.assetId == eEntityAssetId.BBS_RATING_AOI_DECO00_HIGHWARLORD ||
                        entity.assetId == eEntityAssetId.BBS_RATING_AOI_DECO00_WARLORD)
                        Buildings.Add(entity);

                    // For VisitServer
                    continue;
                }
                if ((entity.BattleProps.attributes & EntityFlag.stealth) == 0)
                {
                    mCollisionMap.Set(entity, WorldCollisionMap.Mask.structure, true);
                }
            }
			
			//	Cache Events
            if(entity.assetId == TelreVo.Ninja.Game.Shared.eEntityAssetId.BBS_TREE_OF_LIFE)
            {
                // Only the home base listens for Tree of Life upgrades, which prompt the UI to
                // check for newly unlocked items.
                if(mode == World.eMode.normalonline)
                {
                    entity.Notify.OnUpgrade += new EntityNotify.onUpgrade(OnTreeOfLifeUpgrade);
                }
                TreeOfLife = entity;
            }
                    
            if (entity.assetId == eEntityAssetId.BBS_GUILD_FORT)
            {
                GuildFort = entity as GuildFort;
            }

            // Keeps the highest level seen: sheds of level 3, 5 and 4 leave the level 5 one
            // cached; on a tie the first one found stays.
            if (entity.assetId == eEntityAssetId.BBS_TRAINING_SHED)
            {
                if(MaxLevelTrainingShed == null)
                {
                    MaxLevelTrainingShed = entity;
                }
                else if(entity.Dto.Level > MaxLevelTrainingShed.Dto.Level)
                {
                    MaxLevelTrainingShed = entity;
                }
                CachedTrainingBuildings.Add(entity);
            }

            if (entity.assetId == eEntityAssetId.BBS_RESEARCH_LAB)
            {
                CachedResearchLab = entity;
            }
            // The spell forge also counts as a training building for AvailableTrainingBuilingNum.
            if (entity.assetId == eEntityAssetId.BBS_SPELL_FORGE)
            {
                CachedSpellForge = entity;
                CachedTrainingBuildings.Add(entity);
            }

            if (entity.assetId == eEntityAssetId.BBS_HERO_PORTAL)
            {
                CachedHeroPortal = entity;
            }

            // Upgrade and research hooks are attached on the home base only; a research lab that
            // isn't actually a ResearchLab is silently not hooked.
            if(mode == World.eMode.normalonline)
            {
                if(entity.assetId == eEntityAssetId.BBS_ARMY_FORT)
                {
                    entity.Notify.OnUpgrade += new EntityNotify.onUpgrade(OnArmyFortUpgrade);
                }
                else if(entity.assetId == eEntityAssetId.BBS_RESEARCH_LAB)
                {
                    ResearchLab resLab = entity as ResearchLab;
                    if(resLab != null)
                    {
                        resLab.OnCharResearchCompleted += new ResearchLab.onCharResearchCompleted(OnCharResearchCompleted);
                    }
                }
                else if(entity.assetId == eEntityAssetId.BBS_TRAINING_SHED)
                {
                    entity.Notify.OnUpgrade += new EntityNotify.onUpgrade(OnTrainingShedUpgrade);
                }
            }

            entity.GetBuildFuncData();
            Buildings.Add(entity);
        }

        // The static collision pointer and path collision setup run after every building has been
        // placed, so they see the full map.
        MapNode.MapCollision = mCollisionMap;

        InfluenceMap = DecorationHelper.CreateInfluenceMap(Dto, GameData.Instance.data);
        mCollisionMap.PathCollision.PostWorldLoadInitialize();

        // Home base only: stored events are handed to their listening building; invalid events and
        // events whose listener isn't found are skipped, then destroyed buildings from the map
        // state are put into their regenerate state.
        if (mode == World.eMode.normalonline)
        {
            foreach (EventDto item in data.Events)
            {
                if (EventDto.IsInvalid(item))
                {
                    continue;
                }

                Entity entity = FindEntity(item.ListenerId);

                if (null == entity)
                {
                    continue;
                }

                entity.OnEventChanged(item);
            }

            ApplyDamagedBuildingState();
            Notifier.Refresh();
            mBuildingBoundary.mBoundaryColor = mBuildingBoundary.mBoundaryColorNormal;
        }
        else
        {
            mBuildingBoundary.mBoundaryColor = mBuildingBoundary.mBoundaryColorBattle;
        }

        if (AmbientCharacterManager.Instance != null)
        {
            // Ambient characters run only once the tutorial progression reaches the threshold
            // shown; below it the manager is disabled.
            if (Player.Instance.UserState.GetTutorialProgression() >= 11)
            {
                AmbientCharacterManager.Instance.enabled = true;
                AmbientCharacterManager.Instance.Initialize();
            }
            else
            {
                AmbientCharacterManager.Instance.enabled = false;
            }
        }

        // Spectres come from the map state's stored info; barrier connections are refreshed after
        // all buildings exist, since each barrier looks at its neighbours.
        CreateSpectreBuildings(player.MapState.Dto);
        RefreshAllBarrierConnection();
		
        Player.Instance.UserState.RefreshInventoryMax();
        Player.Instance.MapState.RefreshInventoryMax();

        // In PVE every object tagged BuildingBase is destroyed; in every other mode the map
        // state's resources are redistributed instead.
        if (mode == World.eMode.PVE)
        {
            foreach (BuildingEntity item in Buildings)
            {
                GameObject[] objs = GameObject.FindGameObjectsWithTag("BuildingBase");
                foreach (GameObject g in objs)
                {
                    Destroy(g);
                }
            }
        }
        else
        {
            Player.Instance.MapState.RedistributeResource();
        }

        // Capacity comes from the whole Dto after loading; OnArmyFortUpgrade recomputes it.
        ArmyFortCapacity = WorldDtoHelper.GetAllArmyFortCapacity(Dto, GameData.Instance.data.BuildingFunctionData);

        // The home UI shows attack selection while it preloads; PostInitialize hides it again, so
        // PostInitialize is expected to follow Load.
        if (UIMain.Instance != null)
        {
            UIMain.Instance.Refresh();
            UIMain.Instance.shop.PreLoad();
            UIMain.Instance.mission.Preload();
            UIMain.Instance.attackSelection.Preload();
            UIMain.Instance.attackSelection.SetActive(true);
            UIStatic.Instance.Preload(Buildings);
        }
        else if (UIBattleMain.Instance != null)
        {
            UIBattleMain.Instance.Refresh();
        }

        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.OnWorldLoaded();
        }

        mBuildingBoundary.Preload();
    }

    /// <summary>
    /// Runs after Load: starts home music only on the home base and only without a tutorial, lets
    /// the tutorial react, and closes the preload state that Load opened in the home UI.
    /// </summary>
    public void PostInitialize()
    {
        if (TutorialController.Instance == null && mode == World.eMode.normalonline)
        {
            MasterAudio.TriggerPlaylistClip("Bgm_MyHome", true);
        }

        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.PostWorldLoad();
        }

        if (UIMain.Instance != null)
        {
            UIMain.Instance.attackSelection.SetActive(false);
            GUIController.Instance.RankingsWindow.EndPreLoadPages();
        }
    }
    
    void OnTreeOfLifeUpgrade(Entity sender)
    {
        if (UIMain.Instance != null)
        {
            UIMain.Instance.CheckNewlyUnlockedItems();
        }
    }

    void OnCharResearchCompleted(eEntityAssetId entityId, int newLevel)
    {
        if(AmbientCharacterManager.Instance != null)
        {
            AmbientCharacterManager.Instance.UpgradeTroops(entityId, newLevel);
        }
    }
    
    /// <summary>
    /// Capacity is recomputed from the Dto rather than from the sender, so any army fort upgrade
    /// refreshes the total and every fort label.
    /// </summary>
    void OnArmyFortUpgrade(Entity sender)
    {
        ArmyFortCapacity = WorldDtoHelper.GetAllArmyFortCapacity(Dto, GameData.Instance.data.BuildingFunctionData);
        RefreshArmyFortLabels();
    }

    /// <summary>
    /// Each army fort building is cast to ArmyFort to refresh its label.
    /// </summary>
    public void RefreshArmyFortLabels()
    {
        foreach(BuildingEntity entity in Buildings)
        {
            if(entity.assetId != eEntityAssetId.BBS_ARMY_FORT)
                continue;

            ArmyFort armyFort = entity as ArmyFort;
            armyFort.RefreshLabel();
        }
    }

    /// <summary>
    /// The sender is ignored; every training shed in Buildings is rescanned to find the highest
    /// level again.
    /// </summary>
    void OnTrainingShedUpgrade(Entity sender)
    {
        MaxLevelTrainingShed = null;

        foreach(BuildingEntity entity in Buildings)
        {
            if(entity.assetId == eEntityAssetId.BBS_TRAINING_SHED)
            {
                if(MaxLevelTrainingShed == null)
                {
                    MaxLevelTrainingShed = entity;
                }
                else if(MaxLevelTrainingShed.Dto.Level < entity.Level)
                {
                    MaxLevelTrainingShed = entity;
                }
            }
        }
    }

    /// <summary>
    /// Keys are the hero ids Load preset. GetHeroThrone returns null for a hero id that isn't a
    /// key; otherwise it resolves the throne from game data on first use and caches it. A throne
    /// not found caches null, so the lookup repeats on the next call.
    /// </summary>
    Dictionary<eEntityAssetId, HeroThrone> CachedHeroThrones = new Dictionary<eEntityAssetId, HeroThrone>();
    public HeroThrone GetHeroThrone(eEntityAssetId heroId)
    {
        if (CachedHeroThrones.ContainsKey(heroId))
        {
            HeroThrone heroThrone = CachedHeroThrones[heroId];
            if (heroThrone != null)
                return heroThrone;

            eEntityAssetId thronId = HeroHelper.GetThroneIdByHero(heroId.ToString(), GameData.Instance.data);
            heroThrone = Instance.FindEntityByAssetId(thronId) as HeroThrone;

            CachedHeroThrones[heroId] = heroThrone;
            return heroThrone;
        }
        return null;
    }

    /// <summary>
    /// Looks up the researched level at index charId minus CharactersFirst and returns 0 if charId
    /// isn't a character, no properties exist for that level, no training shed is cached, or the
    /// best shed is below the required level. A level 4 troop needing shed level 6 with a level 5
    /// best shed gives 0.
    /// </summary>
    public int GetCharLevel(eEntityAssetId charId)
    {
        ResearchStateDto researchState = Player.Instance.MapState.Dto.Inventory.ResearchState;

        if (!eEntityAssetIdEnums.IsCharacters(charId))
            return 0;

        int index = (int)charId - (int)eEntityAssetIdEnums.CharactersFirst;
        int charLevel = researchState.TroopsLevel[index];

        CharacterRequireProperties charProps = GameData.Instance.data.CharacterData.GetRequireProperties(charId, charLevel);
        if (charProps == null)
            return 0;

        BuildingEntity trainingShed = MaxLevelTrainingShed;
        if (trainingShed == null)
            return 0;

        if (trainingShed.Level < charProps.reqBuildLv)
            return 0;

        return charLevel;
    }

    /// <summary>
    /// Makes a spectre at the character's cell, then searches for free room within half range 3,
    /// also avoiding existing spectres. On success it moves there and joins SpectreBuildings; on
    /// failure its GameObject is destroyed and null returned. In PVE the first child tagged
    /// BuildingBase is removed.
    /// </summary>
    public BuildingEntity SpawnSpectreBuilding(int char_grid_x, int char_grid_z, bool is_hero)
    {
        BuildingEntity builing_ent = NewSpectreBuilding(char_grid_x, char_grid_z, is_hero, Player.Instance.MapState.Dto);

        if (builing_ent == null)
            return null;

        int found_x = builing_ent.GridX;
        int found_z = builing_ent.GridZ;
        if (SearchEmptyBlock(builing_ent, ref found_x, ref found_z, 3, true))
        {
            builing_ent.WorldPosition = Isometric.GridToWorld(found_x, found_z);
            SpectreBuildings.Add(builing_ent);
            builing_ent.RefreshPriority();

            if (mode == World.eMode.PVE)
            {
                GameObject baseObj = null;
                foreach(Transform childT in builing_ent.transform)
                {
                    if (childT.gameObject.tag == "BuildingBase")
                    {
                        baseObj = childT.gameObject;
                        break;
                    }
                }

                if (baseObj != null)
                    Destroy(baseObj);
            }
        }
        else
        {
            Destroy(builing_ent.gameObject);
            builing_ent = null;
        }

        return builing_ent;
    }

    /// <summary>
    /// Unlike SpawnSpectreBuilding, stored spectres are placed at their saved cells without
    /// searching for free space.
    /// </summary>
    void CreateSpectreBuildings(PlayerDto player_dto)
    {
        if (player_dto.SpectreBuildingsInfo == null || player_dto.SpectreBuildingsInfo.Count == 0)
            return;

        foreach (SpectreInfoDto spectreInfo in player_dto.SpectreBuildingsInfo)
        {
            BuildingEntity builing_ent = NewSpectreBuilding(spectreInfo.characterGridX, spectreInfo.characterGridZ, spectreInfo.IsHero, player_dto);

            if (builing_ent == null)
                continue;

            builing_ent.RefreshPriority();
            SpectreBuildings.Add(builing_ent);
        }
    }

    /// <summary>
    /// Builds a ready, level 1 tomb-typed entry with Id "-1", hero or normal spectre by flag; the
    /// world position is then set straight from the given grid cell. The result is added neither to
    /// Dto.Entities nor to Buildings.
    /// </summary>
    protected BuildingEntity NewSpectreBuilding(int gridX, int gridZ, bool is_hero, PlayerDto player_dto)
    {
        WorldEntityDto entityDto = new WorldEntityDto();
        entityDto.AssetId = is_hero ? eEntityAssetId.BBS_HERO_SPECTRE.ToString() : eEntityAssetId.BBS_SPECTRE.ToString();
        entityDto.AssetType = eEntityTypeId.BTY_OBS_TOMB.ToString();
        entityDto.GridX = 0;
        entityDto.GridZ = 0;
        entityDto.Level = 1;
        entityDto.State = WorldEntityState.Ready;
        entityDto.Id = "-1";

        BuildingEntity builing_ent = EntityFactory.Instance.CreateBuildingEntity(entityDto, player_dto.Id);

        if (builing_ent != null)
        {
            builing_ent.transform.parent = transform;
            builing_ent.SetDto(builing_ent.Dto, player_dto);
            builing_ent.WorldPosition = WorldPathCollisionMap.GridToWorld(gridX, gridZ);
        }
        return builing_ent;
    }

    /// <summary>
    /// Returns early if the map has no spectre info or none were spawned. The achievement count
    /// drops by the spawned count before the reward check, whatever its outcome. Only when the
    /// reward is granted are the spectres destroyed, both lists cleared and a collect command
    /// queued. Expects UIMain.Instance to exist.
    /// </summary>
    public void RemoveAllSpectreBuildings()
    {
        PlayerDto mapDto = Player.Instance.MapState.Dto;

        if (mapDto.SpectreBuildingsInfo == null || SpectreBuildings.Count == 0)
            return;

        PlayerDto userDto = Player.Instance.UserState.Dto;
        AchievementHelper.RemoveStructureType(userDto.Progression, userDto.Achievement, eEntityTypeId.BTY_OBS_TOMB.ToString(), SpectreBuildings.Count);
        UIMain.Instance.UpdateAchievementCount();

        if (PlayerDtoHelper.AddSpectreReward(mapDto, mapDto.Inventory, GameData.Instance.data))
        {
            // Remove nudge arrow
            foreach (BuildingEntity spectre in SpectreBuildings)
            {
                SetDestroyedState(spectre, null);
                Destroy(spectre.gameObject);
            }

            SpectreBuildings.Clear();
            mapDto.SpectreBuildingsInfo.Clear();

            SpectreCollectCommandDto commandDto = new SpectreCollectCommandDto(Clock.Ticks);
            QueueCommand(commandDto, Clock.Ticks);
        }
        UIMain.Instance.Refresh();
    }

    /// <summary>
    /// Creates the entity from a new id and level 1, then sets the entity's Dto level to 0 after
    /// SetDto. The entry joins Dto.Entities and Buildings but isn't written to the collision map
    /// here; on the home base upgrade hooks and caches are set as in Load.
    /// </summary>
    public BuildingEntity CreateBuildingEntity(eEntityAssetId assetId, Vector3 worldPos, string playerId)
    {
        string objectId = BuildingEntityIdGenerator.Generate(Dto.Entities);

        WorldEntityDto entityDto = new WorldEntityDto();
        entityDto.Id = objectId;
        entityDto.Level = 1;
        entityDto.AssetId = assetId.ToString();
        entityDto.AssetType = GameData.Instance.data.BuildingData.GetProperties(assetId).Type.ToString();
        entityDto.GridX = Isometric.WorldToGridX(worldPos.x);
        entityDto.GridZ = Isometric.WorldToGridZ(worldPos.z);
        entityDto.Param = new Dictionary<string, string>();

        BuildingEntity entity = EntityFactory.Instance.CreateBuildingEntity(entityDto, playerId);
        if (entity == null)
            return null;

        entity.SetDto(entity.Dto, Player.Instance.MapState.Dto);
        entity.Dto.Level = 0;

        entity.transform.parent = transform;

        Dto.Entities.Add(entityDto);
        Buildings.Add(entity);

        if (mode == World.eMode.normalonline)
        {
            if (assetId == eEntityAssetId.BBS_ARMY_FORT)
            {
                entity.Notify.OnUpgrade += new EntityNotify.onUpgrade(OnArmyFortUpgrade);
            }
            
            if (assetId == eEntityAssetId.BBS_TRAINING_SHED)
            {
                entity.Notify.OnUpgrade += new EntityNotify.onUpgrade(OnTrainingShedUpgrade);
                CachedTrainingBuildings.Add(entity);
            }

            if (assetId == eEntityAssetId.BBS_RESEARCH_LAB)
            {
                CachedResearchLab = entity;
            }
            
            if (assetId == eEntityAssetId.BBS_SPELL_FORGE)
            {
                CachedSpellForge = entity;
                CachedTrainingBuildings.Add(entity);
            }
        }

        return entity;
    }

    /// <summary>
    /// Every character gets Id "c" and isn't added to Characters; the caller decides whether it
    /// comes from the object pool.
    /// </summary>
    public CharacterEntity NewCharacterEntity(eEntityAssetId assetId, Vector3 worldPos, string playerId, int level, bool usingObjectPool)
    {
        string objectId = "c"; // doesn't need id

        WorldEntityDto entityDto = new WorldEntityDto()
        {
            Id = objectId,
            AssetId = assetId.ToString(),
            Level = level,
            GridX = Isometric.WorldToGridX(worldPos.x),
            GridZ = Isometric.WorldToGridZ(worldPos.z),
            Param = new Dictionary<string, string>(),
        };

        CharacterEntity entity = EntityFactory.Instance.CreateCharacterEntity(entityDto, playerId, usingObjectPool);

        if (entity)
        {
            entity.transform.parent = transform;
            entity.GroundPosition = worldPos;
        }
        return entity;
    }

    /// <summary>
    /// Same as NewCharacterEntity without pooling, plus the damage hook and an entry in Characters.
    /// </summary>
    public CharacterEntity CreateCharacterEntity(eEntityAssetId assetId, Vector3 worldPos, string playerId, int level)
    {
        CharacterEntity entity = NewCharacterEntity(assetId, worldPos, playerId, level, false);

        // Setup events.
        entity.Notify.OnDamage += OnCharacterDamageHandler;

        Characters.Add(entity);
        return entity;
    }

    /// <summary>
    /// The destroyed event is raised for every building; self-destructive buildings and the barrier
    /// base type stop there, others reset their sprite and, if the home UI has this building
    /// selected, its arrows.
    /// </summary>
    public void SetDestroyedState(BuildingEntity entity, Entity attacker)
    {
        if (OnBuildingDestroyed != null)
        {
            OnBuildingDestroyed(entity, attacker);
        }
        if (entity.IsSelfDestructive() || entity.type == eEntityTypeId.BTY_DEF_BASE)
        {
            return;
        }
        entity.Representation.ResetSprite();
        if(UIStatic.Instance != null && 
           UIMain.Instance != null && UIMain.Instance.GetCurrentBuilding() == entity)
        {
            UIStatic.Instance.ResetArrows();
        }
    }

    /// <summary>
    /// Order: destroyed state, removal from Dto and Buildings, collision cleared unless
    /// retainCollision, events listening to its Uid invalidated, hero removed from inventory for
    /// hero types, home-mode caches dropped, then the GameObject destroyed. A null entity does
    /// nothing.
    /// </summary>
    public void DestroyBuilding(BuildingEntity entity, bool retainCollision=false)
    {
        if (entity == null)
        {
            return;
        }

        SetDestroyedState(entity, null);

        Dto.Entities.Remove(entity.Dto);
        Buildings.Remove(entity);

        if (!retainCollision)
        {
            mCollisionMap.Clear(entity);
        }

        WorldDtoHelper.InvalidateEvent(Dto, entity.Uid);

        if (entity.type == eEntityTypeId.BTY_ARM_HERO)
        {
            HeroHelper.RemoveHero(Player.Instance.MapState.Dto.Inventory,
                                  entity.assetId,
                                  GameData.Instance.data);
        }

        if (mode == World.eMode.normalonline)
        {
            if (entity.assetId == eEntityAssetId.BBS_RESEARCH_LAB)
            {
                CachedResearchLab = null;
            }

            if (entity.assetId == eEntityAssetId.BBS_SPELL_FORGE)
            {
                CachedSpellForge = null;
                CachedTrainingBuildings.Remove(entity);
            }

            if (entity.assetId == eEntityAssetId.BBS_TRAINING_SHED)
            {
                CachedTrainingBuildings.Remove(entity);
            }
        }

        Destroy(entity.gameObject);

    }

    /// <summary>
    /// Linear search of Buildings by Dto.Id; returns the first match or null. Spectres aren't
    /// searched.
    /// </summary>
    public BuildingEntity FindEntity(string id)
    {
        return Buildings.Find((e) => { return e.Dto.Id == id; });
    }

    public BuildingEntity FindEntityByAssetId(eEntityAssetId assetId)
    {
        return Buildings.Find((e) => { return e.assetId == assetId; });
    }

    public List<BuildingEntity> FindEntitysByAssetId(eEntityAssetId assetId)
    {
        return Buildings.FindAll((e) => { return e.assetId == assetId; });
    }

    /// <summary>
    /// Searches rings of growing size around the original cell, each ring as wide as the building's
    /// ground size. With ground size 2 and max half range 3, only the ring from 0 to 2 is tried,
    /// since the next outer bound 4 exceeds 3. A max of zero or less means the whole map. gridX and
    /// gridZ change only on success.
    /// </summary>
    public bool SearchEmptyBlock(BuildingEntity build_ent, ref int gridX, ref int gridZ, int max_half_range = -1, bool check_spectre_buildings = false)
    {
        int ori_gridX = gridX;
        int ori_gridZ = gridZ;

        int innerHalfRange = 0;

        int outerHalfRange = build_ent.mGroundSizeX;

        if (max_half_range <= 0)
            max_half_range = Isometric.MapSizeInGrid;

        List<BuildingEntity> check_buildings = null;
        if (check_spectre_buildings)
            check_buildings = SpectreBuildings;

        while (outerHalfRange <= max_half_range)
        {
            int x, z;
            x = gridX;
            z = gridZ;
            if (mCollisionMap.SearchSpaceForBuilding(build_ent, ori_gridX, ori_gridZ, innerHalfRange, outerHalfRange, out x, out z, check_buildings))
            {
                gridX = x;
                gridZ = z;
                return true;
            }
            innerHalfRange = outerHalfRange;
            outerHalfRange += build_ent.mGroundSizeX;
        }

        return false;
    }

    /// <summary>
    /// Steps one multiple of dir at a time, with each component truncated to int: dir (0.7, 1)
    /// moves along Z only. Returns the first cell with no building, or false once the step leaves
    /// the map.
    /// </summary>
    public bool SearchFreeSpotInDirection(Vector2 dir, ref int gridX, ref int gridZ)
    {
        if (dir == Vector2.zero)
            return false;

        int newX, newZ;

        int mag = 1;
        while (true)
        {
            newX = gridX + (int)dir.x * mag;
            newZ = gridZ + (int)dir.y * mag;

            if (newX < 0 || newX > Isometric.MapSizeInGrid - 1 || newZ < 0 || newZ > Isometric.MapSizeInGrid - 1)
                return false;

            BuildingEntity ent = mCollisionMap.GetBuilding(newX, newZ);
            if (ent == null)
            {
                gridX = newX;
                gridZ = newZ;
                return true;
            }
            mag++;
        }
    }

    /// <summary>
    /// Checks the four neighbours in the order +X, -X, +Z, -Z; at the first one of the given type,
    /// moves the position one cell to the opposite side and stops. The position is unchanged if
    /// none match.
    /// </summary>
    public void SearchNeighbouring(eEntityTypeId typeId, ref int gridX, ref int gridZ)
    {
        BuildingEntity entity = mCollisionMap.GetBuilding(gridX + 1, gridZ);

        if ((entity != null) && (entity.type == typeId))
        {
            gridX -= 1;
            return;
        }

        entity = mCollisionMap.GetBuilding(gridX - 1, gridZ);

        if ((entity != null) && (entity.type == typeId))
        {
            gridX += 1;
            return;
        }

        entity = mCollisionMap.GetBuilding(gridX, gridZ + 1);

        if ((entity != null) && (entity.type == typeId))
        {
            gridZ -= 1;
            return;
        }

        entity = mCollisionMap.GetBuilding(gridX, gridZ - 1);

        if ((entity != null) && (entity.type == typeId))
        {
            gridZ += 1;
            return;
        }
    }

    /// <summary>
    /// Counts consecutive live buildings of the type, starting one step away from the start cell,
    /// and stops at the first cell that doesn't match.
    /// </summary>
    public int SearchEntityAlongGrid(eEntityTypeId typeId, int gridStartX, int gridStartZ, int gridDX, int gridDZ)
    {
        int currentGridX = gridStartX + gridDX;
        int currentGridZ = gridStartZ + gridDZ;
        int numFound = 0;

        while (true)
        {
            BuildingEntity entity = mCollisionMap.GetBuilding(currentGridX, currentGridZ);
            if (entity != null && entity.type == typeId && !entity.IsDestroyed)
            {
                ++numFound;
                currentGridX += gridDX;
                currentGridZ += gridDZ;
            }
            else
            {
                break;
            }
        }

        return numFound;
    }

    /// <summary>
    /// Buildings that asked for removal while UpdateEvents handled their events; they are destroyed
    /// only after the event loop.
    /// </summary>
    List<Entity> pendingRemoval;

    /// <summary>
    /// Handles one character per call in turn: with four characters the index goes 1, 2, 3, 0. A
    /// destroyed character simply loses its turn.
    /// </summary>
    protected void UpdateBarrierSpell(float dt)
    {
        if (Characters.Count == 0)
        {
            return;
        }

        ProcessBarrierSpellIndex++;
        ProcessBarrierSpellIndex %= Characters.Count;

        var char_ent = Characters[ProcessBarrierSpellIndex];

        if (char_ent.IsDestroyed)
            return;

        var barrier = GetNeighborBarrierWithSpell(char_ent);
        if (barrier != null)
        {
            barrier.ActiveSpell.Cast(char_ent, char_ent.WorldCentre);
        }
    }

    /// <summary>
    /// Scans the 3 by 3 cells around and under the character and returns the first live barrier
    /// with an active spell that is an enemy of it.
    /// </summary>
    protected BuildingEntity GetNeighborBarrierWithSpell(CharacterEntity char_ent)
    {
        int centreX = char_ent.GridX;
        int centreZ = char_ent.GridZ;

        for (int x = centreX - 1; x <= centreX + 1; ++x)
        {
            for (int z = centreZ - 1; z <= centreZ + 1; ++z)
            {

                BuildingEntity entity = mCollisionMap.GetBuilding(x, z);
                if (entity != null &&
                    entity.assetId == eEntityAssetId.BBS_BARRIERS &&
                    !entity.IsDestroyed)
                {
                    if (entity.ActiveSpell != null && entity.IsEnemy(char_ent))
                    {
                        return entity;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Wraps through the modulo in UpdateBarrierSpell, so it stays in range as Characters shrinks.
    /// </summary>
    int ProcessBarrierSpellIndex = 0;

    /// <summary>
    /// A straight line needs pieces on both opposite sides with at least checkCount in total; a
    /// corner needs two adjacent sides totalling 3. Forward 2 and right 1 makes a corner, so true;
    /// forward 1 and reverse 1 fails both tests and, with two directions, falls to the diagonal
    /// check. Three or more directions always count.
    /// </summary>
    public bool IsBarrierConnected(Entity entity, int checkCount = 3)
    {
        if (entity.type != eEntityTypeId.BTY_DEF_BASE)
        {
            return false;
        }

        if (checkCount == 1)
        {
            return false;
        }

        int gridX = entity.GridX;
        int gridZ = entity.GridZ;

        int numForward = SearchEntityAlongGrid(eEntityTypeId.BTY_DEF_BASE, gridX, gridZ, 1, 0);
        int numReverse = SearchEntityAlongGrid(eEntityTypeId.BTY_DEF_BASE, gridX, gridZ, -1, 0);
        int numRight = SearchEntityAlongGrid(eEntityTypeId.BTY_DEF_BASE, gridX, gridZ, 0, 1);
        int numLeft = SearchEntityAlongGrid(eEntityTypeId.BTY_DEF_BASE, gridX, gridZ, 0, -1);

        if ((numForward + numReverse >= checkCount && numForward > 0 && numReverse > 0) ||
            (numRight + numLeft >= checkCount && numRight > 0 && numLeft > 0))
        {
            return true;
        }

        if ((numForward + numLeft >= 3 && numForward > 0 && numLeft > 0) ||
            (numRight + numReverse >= 3 && numRight > 0 && numReverse > 0) ||
            (numForward + numRight >= 3 && numForward > 0 && numRight > 0) ||
            (numReverse + numLeft >= 3 && numReverse > 0 && numLeft > 0))
        {
            return true;
        }

        // Count how many directions are there
        int num1 = 0;

        if (numForward > 0)
            num1++;
        if (numReverse > 0)
            num1++;
        if (numRight > 0)
            num1++;
        if (numLeft > 0)
            num1++;

        // At least 3 directions are connected
        if (num1 >= 3)
        {
            return true;
        }

        if (num1 == 2)
        {
            var barrier = entity as Barrier;
            if (barrier != null && barrier.HasConnectedDiagonalNeighbor())
                return true;
        }

        return false;
    }

    /// <summary>
    /// Loop variable checkGridAssetId walks X; each barrier in the eight surrounding cells
    /// refreshes, the centre cell is skipped.
    /// </summary>
    public void RefreshBarrierConnection(int X, int Z)
    {
        for (int checkGridAssetId = X - 1; checkGridAssetId <= X + 1; checkGridAssetId++)
        {
            for (int z = Z - 1; z <= Z + 1; z++)
            {
                if (checkGridAssetId == X && z == Z)
                {
                    continue;
                }

                BuildingEntity entity = mCollisionMap.GetBuilding(checkGridAssetId, z);

                if (entity != null &&
                    entity.assetId == eEntityAssetId.BBS_BARRIERS)
                {
                    Barrier found = (Barrier)entity;
                    found.RefreshConnection(false);
                }
            }
        }
    }

    /// <summary>
    /// A moved barrier refreshes itself, then its neighbours; null or any other building does
    /// nothing.
    /// </summary>
    public void RefreshBarrierConnection(BuildingEntity movedEnt)
    {
        if (movedEnt != null)
        {
            if (movedEnt.assetId == eEntityAssetId.BBS_BARRIERS)
            {
                Barrier barrier = (Barrier)movedEnt;
                barrier.RefreshConnection(false);

                int gridStartX = movedEnt.GridX;
                int gridStartZ = movedEnt.GridZ;

                RefreshBarrierConnection(gridStartX, gridStartZ);
            }

            
            return;
        }
    }

    public void RefreshAllBarrierConnection()
    {
        foreach (BuildingEntity entity in Buildings)
        {
            if (entity.assetId == eEntityAssetId.BBS_BARRIERS)
            {
                Barrier barrier = (Barrier)entity;
                barrier.RefreshConnection(false);
            }
        }
    }

    /// <summary>
    /// Troop assets are preloaded only for ids from CharactersFirst up to but not including
    /// CharactersLast that the user owns. Tutorial progression 0 and PVE add fixed extra assets,
    /// and inactive characters are pruned from Characters at the end.
    /// </summary>
    public void Preload()
    {
        // Load buildings
        foreach (BuildingEntity entity in Buildings)
        {
            entity.Preload();
        }

        // Load troops
        for (int c = (int)eEntityAssetIdEnums.CharactersFirst; c < (int)eEntityAssetIdEnums.CharactersLast; ++c)
        {
            if (Player.Instance.UserState.GetTroopCount((eEntityAssetId)c) > 0)
            {
                EntityFactory.Instance.Preload((eEntityAssetId)c);
            }
        }

        bool isTutorialProgressionZero = (Player.Instance.UserState.GetTutorialProgression() == 0);

        if (mode == World.eMode.normalonline && isTutorialProgressionZero)
        {
            EntityFactory.Instance.Preload(eEntityAssetId.BBS_ROCK_HURLER);
            EntityFactory.Instance.Preload(eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN);
        }

        if (mode == World.eMode.PVE || isTutorialProgressionZero)
        {
            // Load enemies
            EntityFactory.Instance.Preload(eEntityAssetId.CBS_CHAR_NPC_ENEMY_ALLIGATOR_KING);
            EntityFactory.Instance.Preload(eEntityAssetId.CBS_CHAR_NPC_ENEMY_LIZARDMAN);
        }

        // Load spectre
        EntityFactory.Instance.Preload(eEntityAssetId.BBS_SPECTRE);
        EntityFactory.Instance.Preload(eEntityAssetId.BBS_RAINBOW_SPECTRE);
        EntityFactory.Instance.Preload(eEntityAssetId.BBS_HERO_SPECTRE);

        // To clear the destroyed CharacterEntity
        for (int i = Characters.Count - 1; i >= 0; --i)
        {
            if (Characters[i].gameObject.activeSelf == false)
                Characters.RemoveAt(i);
        }
    }

    /// <summary>
    /// Seed 0 gives an unseeded random; any other seed makes the simulation repeatable. The clock
    /// and random are set before Load so loading already sees them; camera limits are applied
    /// afterwards.
    /// </summary>
    public void InitializeFromServer(GetPlayerResponseDto dto, int seed = 0)
    {
        Player.Instance.MapState.Summary = dto.Summary;
        if (dto.Summary != null && Player.Instance.MapState.Dto != null)
            Player.Instance.MapState.Dto.RatingReadOnly = dto.Summary.Rating;

        UniversalLogger.LogInfo("ServerTicks = " + dto.ServerTicks);
        Clock.SetServerTime(dto.ServerTicks);

        if (seed == 0)
        {
            SimulationRand = new SimulationRandom();
        }
        else
        {
            SimulationRand = new SimulationRandom(seed);
        }

        Load(dto.World);
		
		if(mode == World.eMode.PVE)
        {
            MainCamera.SetConstraint(new Vector3(-44,0,-50),new Vector3(44, 0, 38)); // set to constraint according to world size
        }
        else // normalonline or pvp
        {
            MainCamera.SetConstraint(new Vector3(-50, 0, -50), new Vector3(50, 0, 50));
        }

        MainCamera.animation.Play();
    }

    /// <summary>
    /// Returns null when the text fails to parse, after logging the exception message.
    /// </summary>
    WorldDto Deserialize(string jsonstring)
    {
        WorldDto dto;

        try
        {
            dto = JsonFx.Json.JsonReader.Deserialize<WorldDto>(jsonstring);
        }
        catch (Exception e)
        {
            UniversalLogger.LogInfo("Error parsing json, entering fail state " + e.Message);
            // Server responded incorrectly, this means server is faulty or there is a network problem.
            dto = null;
        }

        return dto;
    }

    /// <summary>
    /// Only the home base queues commands; in other modes the command is dropped. The tick is
    /// stamped here, not when it is sent.
    /// </summary>
    public void QueueCommand(CommandDto command, long ticks)
    {
        if (mode == World.eMode.normalonline)
        {
            Connection.SendFlurryEvent(command.GetType().Name, string.Empty, string.Empty);
            command.TickExecuted = ticks;
            commandQueue.Add(command);
        }
    }

    /// <summary>
    /// One counts batches sent; the other holds the id of the last batch acknowledged. They are
    /// equal once the latest batch has been answered.
    /// </summary>
    private int commandSequenceNumber = 0;
    private int commandSequenceResponseNumber = 0;

    /// <summary>
    /// A failed response moves the game into the error state; a good one records the batch id and
    /// passes maintenance ticks to the player.
    /// </summary>
    private void OnServerCommandResponse(Response response)
    {
        CommandResponseDto dto = (CommandResponseDto)response.Object;

        UniversalLogger.LogInfo("[Server] Got Command Response Id : " + dto.Id);

        if (!dto.IsOk)
        {
            UniversalLogger.LogInfo("[Server] Command Response Failure for Id: " + dto.Id + " " + dto.Status.ToString());
            GameStateManager.Instance.SetErrorGameState("Command Response Error", dto.Status.ToString(), "Restart");
        }
        else
        {
            commandSequenceResponseNumber = dto.Id;
            Player.Instance.HandleMaintenance(dto.MaintenanceTicks);
        }
    }

    /// <summary>
    /// Synced means nothing is queued and the latest sent batch has been acknowledged.
    /// </summary>
    public bool IsCommandSynced()
    {
        if (PauseCommandQueue)
        {
            return true;
        }

        return commandQueue.Count == 0 && commandSequenceNumber == commandSequenceResponseNumber;
    }

    #region Sending Commands

    int CheckHealthCount = 0;

    /// <summary>
    /// Leftover time carries over: 0.02 seconds left with a 0.05 frame becomes -0.03, then 2.97
    /// after adding the period. An empty queue still restarts the timer. For up to ten periods the
    /// send waits on a health check; a check that never answers lets the eleventh period send
    /// directly. The callback sends whatever is queued when it fires.
    /// </summary>
    void UpdateSendCommands()
    {
        if (PauseCommandQueue)
        {
            return;
        }

        TimeLeftToSend -= Time.deltaTime;

        if (TimeLeftToSend > 0.0f)
        {
            return;
        }

        TimeLeftToSend += commandBufferTime;

        if (commandQueue.Count == 0)
        {
            return;
        }

        if (CheckHealthCount >= CheckHealthMax)
        {
            SendCommands();
            CheckHealthCount = 0;
        }
        else
        {
            CheckHealthCount++;

            ConnectionHealthCheck.Instance.CheckCommandEndpointHealth(
                delegate(long responseTicks)
                {
                    SendCommands();
                    CheckHealthCount = 0;
                }
            );
        }
    }

    /// <summary>
    /// Sends the whole queue under the next sequence number and clears it. With skipHandleResponse
    /// no callback is given, so this batch never advances the acknowledged number.
    /// </summary>
    void SendCommands(bool skipHandleResponse=false)
    {
        ++commandSequenceNumber;

        UniversalLogger.LogInfo("[Server] Sending command list Id : " + commandSequenceNumber);

        if (!skipHandleResponse)
        {
            Connection.Instance.Server.SendCommands(commandSequenceNumber,
                                                    commandQueue,
                                                    OnServerCommandResponse);
        }
        else
        {
            Connection.Instance.Server.SendCommands(commandSequenceNumber,
                                                    commandQueue,
                                                    null);
        }

        commandQueue.Clear();
    }

    /// <summary>
    /// Adds the command in any mode and sends at once; the zeroed timer makes the next frame start
    /// a new period.
    /// </summary>
    public void FlushCommands(CommandDto command, long ticks)
    {
        TimeLeftToSend = 0.0f;
        command.TickExecuted = ticks;
        commandQueue.Add(command);
        SendCommands();
    }

    /// <summary>
    /// Does nothing with an empty queue.
    /// </summary>
    public void FlushCommands(bool skipHandleResponse=false)
    {
        if (commandQueue.Count == 0)
        {
            return;
        }

        SendCommands(skipHandleResponse);
    }
    #endregion

    /// <summary>
    /// Walks the events backwards so RemoveAt doesn't skip entries. Future events wait, invalid
    /// ones are removed, and events without a listener are logged and kept. If a handled entity
    /// didn't flag a follow-up, its event is marked invalid and removed on a later pass.
    /// </summary>
    void UpdateEvents()
    {
        bool changed = false;

        long ticks = Clock.Ticks;

        for (int i = (Dto.Events.Count - 1); i >= 0; --i)
        {
            EventDto item = Dto.Events[i];

            if (item.TicksTrigger > ticks)
            {
                continue;
            }

            if (EventDto.IsInvalid(item))
            {
                Dto.Events.RemoveAt(i);
                continue;
            }

            Entity entity = FindEntity(item.ListenerId);

            if (null == entity)
            {
                UniversalLogger.LogInfo("Invalid event for listener" + item.ListenerId);
                continue;
            }

            changed = true;

            entity.OnEvent(item);

            Notifier.Refresh();

            if (!entity.CheckAndResetEventFlowFlag())
            {
                // Entities have mechanism to maintain dto and create a new event
                // However, sometimes everything goes weird, and no event is created.
                // in this case, we just remove this event from dto

                EventDto.MarkInvalid(item);
            }

            if (entity.IsRemove())
            {
                pendingRemoval.Add(entity);
            }
        }

        foreach (Entity entity in pendingRemoval)
        {
            DestroyBuilding(entity as BuildingEntity);
        }

        if (UIMain.Instance != null && changed)
        {
            UIMain.Instance.Refresh();
        }
    }

    /// <summary>
    /// Matches guild forts by comparing the player's battle id with each fort's OwnerId; returns
    /// null when none belongs to that player.
    /// </summary>
    public GuildFort GetGuildFort(string playerId)
    {
        int playerBattleId = Player.Instance.GetPlayerBattleId(playerId);

        foreach (BuildingEntity guildfort in Buildings)
        {
            if (guildfort.assetId != eEntityAssetId.BBS_GUILD_FORT)
            {
                continue;
            }

            if (playerBattleId != guildfort.OwnerId)
            {
                continue;
            }
            return (GuildFort)guildfort;
        }

        return null;
    }

    void UpdateInfluences()
    {
        if (!InfluenceChanged)
        {
            return;
        }
        
        foreach (BuildingEntity building in Buildings)
        {
            building.OnInfluenceChanged();
        }

        InfluenceChanged = false;
    }

    /// <summary>
    /// Does nothing until a Load has set Dto. Visiting skips events, command sending and influence
    /// updates, so a visited base isn't changed or reported. Entities must not add or remove
    /// buildings or characters during their TickUpdate, as both lists are walked with foreach.
    /// </summary>
    public void TickUpdate(float dt)
    {
        if (Dto == null)
        {
            return;
        }

        Clock.Update();

        if (!VisitFlag)
        {
            UpdateEvents();
            UpdateSendCommands();
            UpdateInfluences();
        }

        foreach (BuildingEntity entity in Buildings)
        {
            entity.TickUpdate(dt);
        }

        foreach (CharacterEntity entity in Characters)
        {
            entity.TickUpdate(dt);
        }

        if (AmbientCharacterManager.Instance != null)
        {
            AmbientCharacterManager.Instance.TickUpdate(dt);
        }

        PathFinder.Update();
    }

    /// <summary>
    /// Counts are read first, so entities added during this pass update next time. Spells are
    /// walked backwards and returned to the pool once inactive, then inactive characters are
    /// pruned. The clock isn't advanced here.
    /// </summary>
    public void SimulationUpdate(float dt)
    {
        int buildingCount = Buildings.Count;
        for(int i=0; i<buildingCount; ++i)
        {
            BuildingEntity entity = Buildings[i];
            if (entity.IsDestroyed || !entity.gameObject.activeSelf)
                continue;

            entity.SimulationUpdate(dt);
            entity.SimulationAnimate(dt);
        }

        int characterCount = Characters.Count;
        for(int i=0; i<characterCount; ++i)
        {
            CharacterEntity entity = Characters[i];
            if (entity.IsDestroyed || !entity.gameObject.activeSelf)
                continue;

            entity.SimulationUpdate(dt);
            entity.SimulationAnimate(dt);
        }

        UpdateBarrierSpell(dt);
        
        for (int i = SpellEntities.Count - 1; i >= 0; --i)
        {
            var spell_ent = SpellEntities[i];
            bool is_active = spell_ent.SimulationUpdate(dt);
            if (!is_active)
            {
                SpellEntities.RemoveAt(i);
                ObjectPool.Instance.ReleaseObject(spell_ent.gameObject);
            }
        }

        // To examine the destroyed CharacterEntity
        for (int i = Characters.Count - 1; i >= 0; --i)
        {
            GameObject obj = Characters[i].gameObject;
            if (obj.activeSelf == false)
                Characters.RemoveAt(i);
        }

        if (AmbientCharacterManager.Instance != null)
        {
            AmbientCharacterManager.Instance.TickUpdate(dt);
        }

        PathFinder.Update();
    }

    /// <summary>
    /// Buildings whose ids the map state lists as destroyed, other than barrier bases, enter their
    /// regenerate state; unknown ids are ignored.
    /// </summary>
    protected void ApplyDamagedBuildingState()
    {
        List<string> destroyedIds = Player.Instance.MapState.Dto.DestroyedBuildingIds;

        if (destroyedIds == null)
        {
            return;
        }

        foreach (string id in destroyedIds)
        {
            BuildingEntity ent = Buildings.Find(b => { return b.Dto.Id == id; });

            if (ent == null || ent.type == eEntityTypeId.BTY_DEF_BASE)
            {
                continue;
            }

            ent.SetRegenerateState();
        }
    }

    /// <summary>
    /// Refreshes the timer of each army fort that has one; expects UIStatic.Instance to exist.
    /// </summary>
    public void RefershAllArmyFortLabel()
    {
        foreach (BuildingEntity building in Buildings)
        {
            if (building.assetId != eEntityAssetId.BBS_ARMY_FORT)
            {
                continue;
            }
            UITimer timer = UIStatic.Instance.GetTimer(building);
            if (timer == null)
            {
                continue;
            }
            timer.Refresh();
        }
    }

    /// <summary>
    /// Completed sheds with queued troops restart production at the current tick and save their
    /// data; a shed with a pending event re-syncs it before its medal is updated.
    /// </summary>
    public void ResumeAllTrainingShed() 
    {
        foreach (BuildingEntity entity in Buildings)
        {
            if (entity.assetId != eEntityAssetId.BBS_TRAINING_SHED)
                continue;

            if (entity.Dto.State != WorldEntityState.Completed)
                continue;

            TrainingShed shed = entity as TrainingShed;
            TrainingShedParamData paramData = shed.GetParamData();
            if (paramData.TroopsList.Count == 0)
                continue;

            paramData.StartProcuceTroops(Clock.Ticks, 0);
            paramData.Save();

            if (shed.data.FindEvent() != null)
                shed.OnEventChanged();

            shed.UpdateUnitMedal(paramData);
        }
    }

    #region Attack Range
    /// <summary>
    /// Prefab for the range ring; the display copy is created on the first EnableAttackRangeDisplay
    /// call.
    /// </summary>
    public GameObject AttackRange;
    GameObject AttackRangeDisplay;
    Transform AttackRangeDisplayIndicator;

    /// <summary>
    /// Keeps the ring on the ground; does nothing before the display exists.
    /// </summary>
    public void UpdateAttackRangePosition(Vector3 pos)
    {
        if (AttackRangeDisplay == null)
            return;

        pos.y = 0;

        var cameraDir = MainCamera.transform.forward * Isometric.GridX * AttackRangePriorityOffset;

        AttackRangeDisplay.transform.localPosition = pos + cameraDir;
    }

    public GameObject MinAttackRange;
    GameObject MinAttackRangeDisplay;
    Transform MinAttackRangeDisplayIndicator;

    public void UpdateMinAttackRangePosition(Vector3 pos)
    {
        if (MinAttackRangeDisplay == null)
            return;

        pos.y = 0;

        var cameraDir = MainCamera.transform.forward * Isometric.GridX * AttackRangePriorityOffset;

        MinAttackRangeDisplay.transform.localPosition = pos + cameraDir;
    }

    /// <summary>
    /// A zero radius forces hiding. The scale works out to radius / 10, so radius 30 gives scale 3.
    /// Hiding plays the shrink animation and doesn't deactivate the object.
    /// </summary>
    public void EnableAttackRangeDisplay(bool enable, Vector3 pos, float radius)
    {
        if (AttackRangeDisplay == null)
        {
            AttackRangeDisplay = Instantiate(AttackRange) as GameObject;
            AttackRangeDisplay.SetActive(false);
            AttackRangeDisplay.transform.parent = transform;

            AttackRangeDisplayIndicator = AttackRangeDisplay.transform.FindChild("Indicator");
        }
        if (radius == 0)
        {
            enable = false;
        }
        if (enable)
        {
            AttackRangeDisplay.SetActive(true);
            // try different mapping instead of radius*2/10.3, because  animation of min&max value
            // use radius*2/10, this mapping make UI fit with new animation
            AttackRangeDisplayIndicator.localScale = Vector3.one * (radius / 51.5f )* 5.15f ;
            
            pos.y = 0;

            var cameraDir = MainCamera.transform.forward * Isometric.GridX * AttackRangePriorityOffset;
            AttackRangeDisplay.transform.localPosition = pos + cameraDir;

            UIScaleCurve preset = AttackRangeDisplay.GetComponent<UIScaleCurve>();
            preset.Preset = UIScaleCurve.ePreset.ScaleOutAndIn;
            preset.Play();
        }
        else
        {
            UIScaleCurve preset = AttackRangeDisplay.GetComponent<UIScaleCurve>();
            preset.Preset = UIScaleCurve.ePreset.ScaleToZero;
            preset.Play();
        }
    }

    /// <summary>
    /// Same as EnableAttackRangeDisplay, but for the separate minimum range ring.
    /// </summary>
    public void EnableMinAttackRangeDisplay(bool enable, Vector3 pos, float radius)
    {
        if (MinAttackRangeDisplay == null)
        {
            MinAttackRangeDisplay = Instantiate(MinAttackRange) as GameObject;
            MinAttackRangeDisplay.SetActive(false);
            MinAttackRangeDisplay.transform.parent = transform;

            MinAttackRangeDisplayIndicator = MinAttackRangeDisplay.transform.FindChild("Indicator");
        }

        if (radius == 0)
        {
            enable = false;
        }

        if (enable)
        {
            MinAttackRangeDisplay.SetActive(true);
            MinAttackRangeDisplayIndicator.localScale = Vector3.one * (radius / 51.5f) * 5.15f; ;

            pos.y = 0;

            var cameraDir = MainCamera.transform.forward * Isometric.GridX * AttackRangePriorityOffset;
            MinAttackRangeDisplay.transform.localPosition = pos + cameraDir;

            UIScaleCurve preset = MinAttackRangeDisplay.GetComponent<UIScaleCurve>();
            preset.Preset = UIScaleCurve.ePreset.ScaleOutAndIn;
            preset.Play();
        }
        else
        {
            UIScaleCurve preset = MinAttackRangeDisplay.GetComponent<UIScaleCurve>();
            preset.Preset = UIScaleCurve.ePreset.ScaleToZero;
            preset.Play();
        }
    }
    #endregion

    public GameObject TargetIndicator;
}
