/*
 * Turns a building into an enemy troop source that holds a stock of characters read from the
 * server record. Once per detection interval it looks for ground and air targets near it, and
 * releases one stocked troop able to hit a detected target type. That troop is created at the
 * building's grid cell with the stored level, and the building is recorded as its base camp.
 */
using System.Collections.Generic;
using TelreVo.Ninja;
using TelreVo.Ninja.Game;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using JsonFx.Json;
using UnityEngine;
using TelreVo.Math;

public class EnemyBuilding : BuildingEntity
{
    public class EnemyTroop
    {
        public eEntityAssetId charId;
        public int count;
        public int level;
    }

    private float detectTimer;
    /// <summary>
    /// Seconds between detection checks.
    /// </summary>
    private float detectInterval = 1f;
    private List<EnemyTroop> troopsList;

    public override void Initialize(WorldEntityDto serverData)
    {
        base.Initialize(serverData);

        // Without parameters troopsList stays null, and SimulationUpdate then does nothing beyond
        // the base update.
        if (serverData.Param == null || serverData.Param.Count == 0) return;

        troopsList = null;
        foreach (var item in serverData.Param)
        {
            if (troopsList == null)
            {
                troopsList = new List<EnemyTroop>();
            }
            // Each parameter key is a numeric asset id, and its value is JSON holding count and
            // level; the key overwrites charId after deserializing.
            eEntityAssetId id = (eEntityAssetId)(int.Parse(item.Key));
            EnemyTroop e = JsonReader.Deserialize<EnemyTroop>(item.Value);
            e.charId = id;
            troopsList.Add(e);
        }
    }

    public override void SimulationUpdate(float dt)
    {
        base.SimulationUpdate(dt);

        if (troopsList == null) return;

        if (IsDestroyed)
            return;

        PlayerState mapState = Player.Instance.MapState;

        bool detected = false;

        detectTimer += dt;
        if (detectTimer >= detectInterval)
        {
            // Subtracting the interval keeps the extra time; with 0.4 s steps, the check fires at
            // 1.2 s and leaves 0.2 s toward the next one.
            detectTimer -= detectInterval;
            detected = true;
        }

        if (detected)
        {
            CharacterEntity airCharacter;
            CharacterEntity groundCharacter;

            GameUtils.DetectTarget(out groundCharacter, out airCharacter, this);

            Vector3 spawnLocation = Isometric.GridToWorld(Dto.GridX, Dto.GridZ);

            // At most one troop is released per check: the first entry with stock left, known
            // properties and target flags matching a detected target.
            for (int i = 0; i < troopsList.Count; ++i)
            {
                if (troopsList[i].count <= 0) continue;

                eEntityAssetId id = troopsList[i].charId;

                CharacterProperties charProps = GameData.Instance.data.CharacterData.GetProperties(id);

                if (charProps == null) continue;

                bool shouldSpawn = false;

                if (groundCharacter != null)
                {
                    shouldSpawn = ((charProps.battleProps.targetFlags & EntityFlag.ground) == EntityFlag.ground);
                }
                if (airCharacter != null && shouldSpawn == false)
                {
                    shouldSpawn = ((charProps.battleProps.targetFlags & EntityFlag.air) == EntityFlag.air);
                }

                if (shouldSpawn == false) continue;

                // The stock drops by one before the character is created, and the building is set
                // as its base camp.
                troopsList[i].count--;
                CharacterEntity charenemy = World.Instance.CreateCharacterEntity(id, spawnLocation, mapState.Dto.Id, troopsList[i].level);
                charenemy.baseCampEntity = this;
                break;
            }
        }
    }
}
