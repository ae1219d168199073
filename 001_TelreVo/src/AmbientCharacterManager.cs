/*
 * Spawns and tracks the ambient characters on the map: troops patrolling army forts, wandering
 * civilians and building fairies. Initialize seeds them according to the world mode, and
 * OnUnitCreated and OnUnitRequested append to a FIFO spawn queue. TickUpdate, fed an external
 * delta time, handles one queued request per SpawnRate, ticks each active character, periodically
 * retires surplus troops and returns characters marked for removal to the object pool. Troop and
 * fairy spawns read the ArmyForts and FairyNests lists, so InitializeBuildings (through Initialize
 * or OnBuildingPlaced) has to run before they can place anything.
 */
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AmbientCharacterManager : MonoBehaviour
{
    /// <summary>
    /// A pending spawn: the unit to create and its related building. For troops that building is
    /// the spawn point, and a null value means a random spot in a fort. For fairies it is the
    /// construction target.
    /// </summary>
    public class SpawnRequest
    {
        public eEntityAssetId unitId;
        public BuildingEntity source;
    }

    private const int SpawnRate = 1;
    /// <summary>
    /// Index of the next fort in SpawnTroop's round robin; it wraps modulo the fort count.
    /// </summary>
    private int ArmyFortIndex = 0;
    private List<BuildingEntity> ArmyForts;
    private List<BuildingEntity> FairyNests;
    private List<SpawnRequest> Queue;

    public static AmbientCharacterManager Instance { get; private set; }
    /// <summary>
    /// One slot per non-hero character type (HeroesFirst minus CharactersFirst), indexed by asset
    /// id minus CharactersFirst; holds how many of each troop type are on the map, and is refilled
    /// only when CheckTroopLimit finds the limit exceeded.
    /// </summary>
    private int[] mCharacterCounts;
    /// <summary>
    /// Store capacity per type from character data, filled by InitTroops; every entry stays zero
    /// until then.
    /// </summary>
    private int[] mTroopCapacitys;

    public List<CharacterEntity> Characters { get; private set; }

    public int MaxCharacters = 20;
    /// <summary>
    /// Starts at SpawnRate, so the first queued request is handled once that much dt has
    /// accumulated.
    /// </summary>
    private float mSpawnTimer = SpawnRate;

    /// <summary>
    /// Characters to drop at the end of the current TickUpdate; see the clear at the start of that
    /// method.
    /// </summary>
    private List<CharacterEntity> mPendingRemoval;
    private float mTroopRemoveTimer = 5.0f;
    private int MaxCivilianCount = 5;
    /// <summary>
    /// Singleton setup; a later instance only logs a warning, and Instance keeps pointing at the
    /// first one.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            ArmyFortIndex = 0;
            Queue = new List<SpawnRequest>();
            ArmyForts = new List<BuildingEntity>();
            FairyNests = new List<BuildingEntity>();

            Characters = new List<CharacterEntity>();
            mPendingRemoval = new List<CharacterEntity>();
            mCharacterCounts = new int[(int)eEntityAssetIdEnums.HeroesFirst - (int)eEntityAssetIdEnums.CharactersFirst];
            mTroopCapacitys = new int[(int)eEntityAssetIdEnums.HeroesFirst - (int)eEntityAssetIdEnums.CharactersFirst];
        }
        else
        {
            UniversalLogger.LogWarning("More than 1 instance of " + gameObject.name);
        }
    }

    private void Start()
    {
    }

    private void OnDestroy()
    {
    }
    public void OnBuildingPlaced()
    {
        InitializeBuildings();
    }
    public void OnUnitCreated(BuildingEntity source, eEntityAssetId unitId)
    {
        Queue.Add(new SpawnRequest() { source = source, unitId = unitId });

        // RemoveCharacterEntity queues pigs with a null source, so skipping the sound for them
        // avoids reading WorldCentre from a null building.
        if (unitId != eEntityAssetId.CBS_CHAR_NPC_PIG)
        {
            MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_TrainComp, source.WorldCentre);
        }
    }
    /// <summary>
    /// Queued like a created unit but with no training sound; for a fairy, the destination becomes
    /// the building it flies to.
    /// </summary>
    public void OnUnitRequested(BuildingEntity destination, eEntityAssetId unitId)
    {
        Queue.Add(new SpawnRequest() { source = destination, unitId = unitId });
    }
    /// <summary>
    /// Sends away at most one character: the first active one of the given type that is not already
    /// walking out of the map.
    /// </summary>
    public void OnDonateTroop(eEntityAssetId troopId)
    {
        foreach (var ch in Characters)
        {
            if (!ch.gameObject.activeSelf)
                continue;

            if (ch.assetId != troopId)
            {
                continue;
            }
            WalkOutOfMap aog = ch.Behaviour as WalkOutOfMap;
            if (aog != null)
                continue;
            ch.SetBehaviour(null);
            ch.SetBehaviour(new WalkOutOfMap(ch));
            break;
        }
    }
    /// <summary>
    /// The total may reach the troop cap plus the civilian count plus one per fairy nest; with 20,
    /// 5 and 2 nests that is 27, so 28 characters trips CheckTroopLimit.
    /// </summary>
    private bool WithinLimit()
    {
        return Characters.Count <= MaxCharacters + MaxCivilianCount + FairyNests.Count;
    }
    #region Army Fort related

    /// <summary>
    /// Draws a point in the rectangle but redraws, up to 20 extra times, while it lands in the
    /// quarter with low x and high z; after 20 redraws the last draw is kept wherever it falls.
    /// </summary>
    public static void RandPosWithinArmyFort(out float x, out float z, float start_x, float end_x, float start_z, float end_z)
    {
        int count = 0;
        SimulationRandom rand = World.Instance.SimulationRand;
        x = rand.Range(start_x, end_x);
        z = rand.Range(start_z, end_z);

        while (count < 20)
        {
            if (!(x >= start_x) || !(x <= (start_x + end_x) * 0.5f) || !(z >= (start_z + end_z) * 0.5f) || !(z <= end_z))
                break;
            x = rand.Range(start_x, end_x);
            z = rand.Range(start_z, end_z);

            count++;
        }
    }
    #endregion

    /// <summary>
    /// Chooses which troop type to retire. Candidates need at least 3 in inventory, at least 3 on
    /// the map and a capacity of at most 10. The one with the highest map-to-inventory ratio wins,
    /// and CBS_NULL is returned if none qualify. inventory.Troops must be at least as long as the
    /// count array.
    /// </summary>
    private eEntityAssetId GetTroopWithMaxCount()
    {
        InventoryDto inventory = Player.Instance.MapState.Dto.Inventory;

        int len = mCharacterCounts.Length;
        float maxRatio = -1;
        int selectedIndex = -1;
        for (int i = 0; i < len; i++)
        {
            int capacity = mTroopCapacitys[i];
            if (inventory.Troops[i] >= 3 && mCharacterCounts[i] >= 3)
            {
                if (capacity > 10)
                    continue;
                // Example: 6 on the map out of 8 owned gives 0.75; with a capacity from 4 to 10 it
                // is scaled by 0.4 to 0.3.
                float d = (float)mCharacterCounts[i] / inventory.Troops[i];
                if (capacity >= 4)
                {
                    d *= 0.4f;
                }
                if (d > maxRatio)
                {
                    maxRatio = d;
                    selectedIndex = i;
                }
            }
        }
        if (selectedIndex == -1)
            return eEntityAssetId.CBS_NULL;
        eEntityAssetId assetId = (eEntityAssetId)(selectedIndex + (int)eEntityAssetIdEnums.CharactersFirst);
        return assetId;
    }
    /// <summary>
    /// Forts are used in round-robin order. When ArmyForts is empty, no troop is spawned.
    /// </summary>
    private void SpawnTroop(BuildingEntity source, eEntityAssetId unitId)
    {
        int count = ArmyForts.Count;
        if (count == 0)
            return;
        BuildingEntity armyFort = ArmyForts[ArmyFortIndex];
        ArmyFortIndex++;
        ArmyFortIndex = ArmyFortIndex % count;

        Vector3 pos;
        if (source == null)
        {
            float x, z;
            // Converts the fort's collision footprint, offset by the gap between ground and
            // collision size, into cells at twice the building grid resolution. Example: GridX 10,
            // ground size 4, collision size 3 gives an adjust of 1, gridStartX 22 and gridEndX 27,
            // which are then scaled by WorldPathCollisionMap.GridX.
            int collision_adjust_size_x = armyFort.mGroundSizeX - armyFort.mCollisionSizeX, collision_adjust_size_z = armyFort.mGroundSizeZ - armyFort.mCollisionSizeZ;
            int gridStartX = 2 * armyFort.GridX + collision_adjust_size_x + 1,
                gridEndX = gridStartX + 2 * armyFort.mCollisionSizeX - 1,
                gridStartZ = 2 * armyFort.GridZ + collision_adjust_size_z + 1,
                gridEndZ = gridStartZ + 2 * armyFort.mCollisionSizeZ - 1;

            RandPosWithinArmyFort(out x, out z, gridStartX * WorldPathCollisionMap.GridX, gridEndX * WorldPathCollisionMap.GridX, gridStartZ * WorldPathCollisionMap.GridZ, gridEndZ * WorldPathCollisionMap.GridZ);


            pos = new Vector3(x, 0, z);
        }
        else
        {
            pos = TelreVo.Math.Isometric.GridToWorld(source.GridCentreX, source.GridCentreZ);
        }

        // The troop level comes from research state, using the same asset id minus CharactersFirst
        // index.
        int level = Player.Instance.MapState.Dto.Inventory.ResearchState.TroopsLevel[(int)unitId - (int)eEntityAssetIdEnums.CharactersFirst];
        CharacterEntity ch = CreateCharacterEntity(unitId, pos, Player.Instance.MapState.Dto.Id, level);
        if (source == null)
        {
            ch.SetVisible(true);
        }
        ch.SetBehaviour(null);
        ch.SetBehaviour(EntityBehaviours.CreatePatrolInArmyFort(ch, armyFort));
    }
    /// <summary>
    /// reached_target picks where the fairy appears: beside the target if it already got there,
    /// otherwise beside its home nest. Both buildings are passed to ConstructBuilding, and nothing
    /// spawns if either is null.
    /// </summary>
    private void SpawnFairy(BuildingEntity source, BuildingEntity target, bool reached_target, bool hurry_home)
    {
        if (target == null || source == null)
            return;

        BuildingEntity fly_source = null;
        if (reached_target)
        {
            fly_source = target;
        }
        else
        {
            fly_source = source;
        }
        Vector3 pos = fly_source.WorldCentre;
        // Offsets along x by half the collision width plus half a cell, just clear of the
        // footprint; a collision width of 3 gives 2 cells times Isometric.GridX.
        pos.x += ((fly_source.mCollisionSizeX * 0.5f) + 0.5f) * TelreVo.Math.Isometric.GridX;
        CharacterEntity ch = CreateCharacterEntity(eEntityAssetId.CBS_CHAR_NPC_FAIRY, pos, Player.Instance.MapState.Dto.Id, 1);
        ch.SetVisible(true);
        ch.SetBehaviour(new ConstructBuilding(ch, source, target, reached_target, hurry_home));
    }
    /// <summary>
    /// Non-random spawns start at the Tree of Life and random ones at any building in
    /// World.Instance.Buildings; nothing spawns when the chosen building is null.
    /// </summary>
    private void SpawnCivilian(eEntityAssetId unitId, bool is_random = false, bool hurry_home = false)
    {
        BuildingEntity source = null;
        if (!is_random)
        {
            source = World.Instance.TreeOfLife;
        }
        else
        {
            int index = World.Instance.SimulationRand.Rand.Next(0, World.Instance.Buildings.Count);
            source = World.Instance.Buildings[index];
        }
        if (source == null)
            return;
        Vector3 pos = source.WorldCentre;
        pos.x += ((source.mCollisionSizeX * 0.5f) + 0.5f) * TelreVo.Math.Isometric.GridX;
        CharacterEntity ch = CreateCharacterEntity(unitId, pos, Player.Instance.MapState.Dto.Id, 1);
        // Hurrying civilians get a move speed influence of 100 and wander without random visits.
        if (hurry_home)
        {
            ch.SpellInfluence.MoveSpeedInfluence = 100;
        }
        Wander wanderBehaviour = new Wander(ch);
        wanderBehaviour.randomVisitCount = !hurry_home;
        ch.SetBehaviour(wanderBehaviour);
    }
    /// <summary>
    /// Records each type's store capacity, then spawns fort troops one type at a time in rotation
    /// until MaxCharacters are out or the owned counts are spent. Example: owned counts 3, 1, 0
    /// spawn types 0, 1, 0, 0, so four troops.
    /// </summary>
    public void InitTroops()
    {
        InventoryDto inventory = Player.Instance.MapState.Dto.Inventory;
        // Works on a copy so counting down does not change the player's inventory.
        int[] troops_clone = new int[inventory.Troops.Length];
        System.Array.Copy(inventory.Troops, troops_clone, inventory.Troops.Length);
        int total_count = 0, troop_index = 0;
        // Covers only non-hero types; total_count sums these same entries, so the loop below ends
        // once they are used up.
        int len = eEntityAssetIdEnums.CharactersCount - eEntityAssetIdEnums.HeroesCount;
        for (int i = 0; i < len; i++)
        {
            total_count += inventory.Troops[i];
            CharacterProperties props = GameData.Instance.data.CharacterData.GetProperties((eEntityAssetId)(i + (int)eEntityAssetIdEnums.CharactersFirst));
            if (props != null)
            {
                mTroopCapacitys[i] = props.storeCapacity;
            }
            else
            {
                mTroopCapacitys[i] = 0;
            }
        }
        if (total_count > 0)
        {
            int t = 0;
            troop_index = 0;
            while (t < MaxCharacters && total_count > 0)
            {
                if (troops_clone[troop_index] > 0)
                {
                    troops_clone[troop_index] -= 1;
                    total_count -= 1;
                    t++;
                    SpawnTroop(null, (eEntityAssetId)(troop_index + (int)eEntityAssetIdEnums.CharactersFirst));
                }
                troop_index++;
                if (troop_index >= len)
                {
                    troop_index = 0;
                }
            }
        }


    }

    /// <summary>
    /// Promotes every tracked character of the type, inactive ones included, then replays its
    /// animation and spawns the upgrade effect.
    /// </summary>
    public void UpgradeTroops(eEntityAssetId unitId, int level)
    {
        foreach (CharacterEntity ch in Characters)
        {
            if (ch.assetId == unitId)
            {
                ch.FieldPromotion(level);
                ch.PlayAnimation(ch.Representation.AnimationId);
                ch.Representation.SpawnVfx(GameData.Instance.vfxResource.DefaultCharacterUpgrade, false);
            }
        }
    }
    /// <summary>
    /// In a visit, or in PVP with VisitFlag set, sets up forts and troops, MaxCivilianCount
    /// wandering pigs, and one fairy per nest that starts at a completed building in world order.
    /// Otherwise it spawns only hurrying civilians: lizardmen in PVE or sandboxoffline, pigs in
    /// other modes.
    /// </summary>
    public void Initialize()
    {
        if (World.Instance.mode == World.eMode.VISIT || (World.Instance.VisitFlag && World.Instance.mode == World.eMode.PVP))
        {
            InitializeBuildings();
            InitTroops();

            for (int i = 0; i < MaxCivilianCount; i++)
            {
                SpawnCivilian(eEntityAssetId.CBS_CHAR_NPC_PIG, true, false);
            }
            int index = 0;

            foreach (var building in World.Instance.Buildings)
            {
                if (building.Dto.State == WorldEntityState.Completed)
                {
                    if (index < FairyNests.Count)
                    {
                        SpawnFairy(FairyNests[index], building, true, false);
                        index++;
                    }
                }
            }
        }
        else
        {
            eEntityAssetId assetId = eEntityAssetId.CBS_CHAR_NPC_PIG;
            if (World.Instance.mode == World.eMode.PVE || World.Instance.mode == World.eMode.sandboxoffline)
                assetId = eEntityAssetId.CBS_CHAR_NPC_ENEMY_LIZARDMAN;
            for (int i = 0; i < MaxCivilianCount; i++)
            {
                SpawnCivilian(assetId, true, true);
            }
        }
    }

    public void TickUpdate(float dt)
    {
        // Does nothing while the component is disabled.
        if (!enabled)
            return;
        // Only removals requested during this tick, such as from a character's own TickUpdate,
        // reach the release loop below; entries added between ticks are discarded here.
        mPendingRemoval.Clear();

        // mSpawnTimer is reset to SpawnRate after each check, so this branch is always taken and
        // one request is handled per SpawnRate of accumulated dt.
        if (mSpawnTimer > 0)
        {
            mSpawnTimer -= dt;
            if (mSpawnTimer <= 0)
            {
                CheckSpawnQueue();
                mSpawnTimer = SpawnRate;

                // Cuts the removal countdown to SpawnRate after each spawn check, so the limit
                // check in practice runs about once per SpawnRate rather than every 5.
                if (mTroopRemoveTimer >= SpawnRate)
                    mTroopRemoveTimer = SpawnRate;
            }
        }

        foreach (Entity entity in Characters)
        {
            if (!entity.gameObject.activeSelf)
                continue;
            entity.TickUpdate(dt);
        }
        if (mTroopRemoveTimer > 0)
        {
            mTroopRemoveTimer -= dt;
            if (mTroopRemoveTimer <= 0)
            {
                CheckTroopLimit();
                mTroopRemoveTimer = 5;
            }
        }

        // Released after the character loop, so Characters is not modified while being enumerated.
        foreach (var char_ent in mPendingRemoval)
        {
            char_ent.SetBehaviour(null);
            Characters.Remove(char_ent);
            ObjectPool.Instance.ReleaseObject(char_ent.gameObject);
        }
    }

    /// <summary>
    /// Rebuilds both lists from the world; only forts above level 0 host troops, while every fairy
    /// nest counts.
    /// </summary>
    private void InitializeBuildings()
    {
        ArmyForts.Clear();
        FairyNests.Clear();

        foreach (var building in World.Instance.Buildings)
        {
            if (building.assetId == eEntityAssetId.BBS_ARMY_FORT && building.Level != 0)
            {

                ArmyForts.Add(building);
            }
            if (building.assetId == eEntityAssetId.BBS_FAIRYS_NEST)
            {
                FairyNests.Add(building);
            }
        }
    }

    /// <summary>
    /// Each character made here is tracked in Characters, which drives ticking, limit checks and
    /// removal.
    /// </summary>
    public CharacterEntity CreateCharacterEntity(eEntityAssetId assetId, Vector3 worldPos, string playerId, int level = 1)
    {

        CharacterEntity result = World.Instance.NewCharacterEntity(assetId, worldPos, playerId, level, true);


        Characters.Add(result);

        return result;
    }
    /// <summary>
    /// Removal is deferred to TickUpdate. When the world runs on tick delta time, a removed pig
    /// queues a new pig, so the civilian count is kept up.
    /// </summary>
    public void RemoveCharacterEntity(CharacterEntity entity)
    {
        if (entity == null)
            return;

        mPendingRemoval.Add(entity);
        if (World.Instance.IsUsingTickDeltaTime)
        {
            if (entity.assetId == eEntityAssetId.CBS_CHAR_NPC_PIG)
            {
                OnUnitCreated(null, entity.assetId);
            }
        }
    }
    /// <summary>
    /// Over the limit, it recounts troops on the map, skipping NPC pigs, fairies, lizardmen, ids
    /// beyond the count array and troops already hiding. It then starts HideAndRemove on one active
    /// troop of the chosen type standing in a fort, so at most one troop is retired per call.
    /// </summary>
    private void CheckTroopLimit()
    {
        if (!WithinLimit())
        {
            for (int i = 0; i < mCharacterCounts.Length; i++)
            {
                mCharacterCounts[i] = 0;
            }
            foreach (var ch in Characters)
            {
                if (ch.assetId == eEntityAssetId.CBS_CHAR_NPC_PIG
                    || ch.assetId == eEntityAssetId.CBS_CHAR_NPC_FAIRY
                    || ch.assetId == eEntityAssetId.CBS_CHAR_NPC_ENEMY_LIZARDMAN)
                    continue;
                int index = (int)ch.assetId - (int)eEntityAssetIdEnums.CharactersFirst;
                if (index >= mCharacterCounts.Length)
                    continue;
                HideAndRemove aog = ch.Behaviour as HideAndRemove;
                if (aog != null)
                    continue;
                mCharacterCounts[index]++;
            }
            eEntityAssetId assetId = GetTroopWithMaxCount();
            if (assetId == eEntityAssetId.CBS_NULL)
                return;

            foreach (var ch in Characters)
            {
                if (ch == null)
                    continue;
                if (!ch.gameObject.activeSelf)
                    continue;
                if (ch.assetId != assetId)
                    continue;
                BuildingEntity b = IsInArmyFort(ch);
                if (b == null)
                    continue;
                HideAndRemove aog = ch.Behaviour as HideAndRemove;
                if (aog != null)
                    continue;
                ch.SetBehaviour(null);
                ch.SetBehaviour(new HideAndRemove(ch));
                break;
            }
        }
    }
    /// <summary>
    /// Returns the first fort whose ground area contains the character's grid cell, or null. The
    /// bounds are inclusive, so the cell just past the far edge still counts.
    /// </summary>
    public BuildingEntity IsInArmyFort(CharacterEntity char_ent)
    {
        foreach (var b in ArmyForts)
        {
            if (char_ent.GridX >= b.GridX
            && char_ent.GridX <= b.GridX + b.mGroundSizeX
            && char_ent.GridZ >= b.GridZ
            && char_ent.GridZ <= b.GridZ + b.mGroundSizeZ)
            {
                return b;
            }
        }
        return null;
    }
    /// <summary>
    /// Handles only the head of the queue per call and removes it whether or not anything spawned.
    /// In VISIT mode, non-NPC ids become fort troops; every other non-fairy id spawns as a civilian
    /// at the Tree of Life.
    /// </summary>
    private void CheckSpawnQueue()
    {
        if (Queue.Count == 0)
            return;
        SpawnRequest effect = Queue[0];
        if (World.Instance.mode == World.eMode.VISIT
            && effect.unitId != eEntityAssetId.CBS_CHAR_NPC_PIG
            && effect.unitId != eEntityAssetId.CBS_CHAR_NPC_ENEMY_LIZARDMAN
            && effect.unitId != eEntityAssetId.CBS_CHAR_NPC_FAIRY)
        {
            SpawnTroop(effect.source, effect.unitId);
        }
        else if (effect.unitId != eEntityAssetId.CBS_CHAR_NPC_FAIRY)
        {
            SpawnCivilian(effect.unitId);
        }
        else
        {


            // A fairy whose ConstructBuilding reports it available is sent from its home nest to
            // the requested building. Busy fairies' nests drop out of the candidates, and
            // otherwise a new fairy spawns from the first nest left, if any.
            List<BuildingEntity> availableList = new List<BuildingEntity>();
            availableList.AddRange(FairyNests);
            foreach (var ch in Characters)
            {
                if (ch.assetId != eEntityAssetId.CBS_CHAR_NPC_FAIRY)
                    continue;
                ConstructBuilding c = ch.Behaviour as ConstructBuilding;
                if (c != null)
                {
                    BuildingEntity homeEnt = c.homeEnt;
                    if (c.IsFariyAvailable)
                    {
                        ch.SetBehaviour(null);
                        ch.SetBehaviour(new ConstructBuilding(ch, homeEnt, effect.source, false, false));
                        // Removes the request here because this path returns before the shared
                        // RemoveAt below.
                        Queue.RemoveAt(0);
                        return;
                    }
                    else
                    {
                        availableList.Remove(homeEnt);
                    }
                }
            }

            if (availableList.Count > 0)
            {
                SpawnFairy(availableList[0], effect.source, false, false);
            }

        }
        Queue.RemoveAt(0);
    }
}
