/*
 * Records the outcome of one battle: how much of the defender's gold dust, essence and rainbow
 * essence the attacker takes, per-building damage, rating change and lists of deployed units,
 * fallen characters, hero damage and guild troop damage. The constructor snapshots the health of
 * every counted building in World.Instance.Buildings. During the battle the Add and Tracker
 * methods update that snapshot and the lists. OnBattleEnd fills in the rating change. The integer
 * properties turn the fractional resource totals into whole amounts that never exceed what the
 * defender had available.
 */
using System;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using Exception = System.Exception;
using Math = System.Math;

public class BattleResult
{
    /// <summary>
    /// Fractional running totals of loot taken; the Int properties below turn them into whole
    /// amounts.
    /// </summary>
    public float StolenGoldDust = 0;
    public float StolenEssence = 0;
    public float StolenREssence = 0;

    public int RatingDelta = 0;

    /// <summary>
    /// Upper bounds for the integer views, set once in the constructor.
    /// </summary>
    public int AvailGoldDust;
    public int AvailEssence;
    public int AvailREssence;

    public float DefenderLostGoldDust;
    public float DefenderLostEssence;
    public float DefenderLostREssence;

    public long BattleStartTime;
    public int BattleEndFrame;

    /// <summary>
    /// Rounds up, then clamps to the available amount: StolenGoldDust 12.2 with AvailGoldDust 10
    /// gives 13, clamped to 10; a negative total gives 0.
    /// </summary>
    public int StolenGoldDustInt { get { return Mathf.Clamp(Mathf.CeilToInt(StolenGoldDust), 0, AvailGoldDust); } }
    public int StolenEssenceInt { get { return Mathf.Clamp(Mathf.CeilToInt(StolenEssence), 0, AvailEssence); } }
    public int StolenREssenceInt { get { return Mathf.Clamp(Mathf.CeilToInt(StolenREssence), 0, AvailREssence); } }

    /// <summary>
    /// What the defender keeps, never below zero: AvailGoldDust 10 minus a clamped
    /// StolenGoldDustInt of 10 gives 0.
    /// </summary>
    public int GoldDustLeft { get { return Mathf.Clamp(AvailGoldDust - StolenGoldDustInt, 0, Int32.MaxValue); } }
    public int EssenceLeft { get { return Mathf.Clamp(AvailEssence - StolenEssenceInt, 0, Int32.MaxValue); } }
    public int REssenceLeft { get { return Mathf.Clamp(AvailREssence - StolenREssenceInt, 0, Int32.MaxValue); } }

    /// <summary>
    /// Kept apart from the Stolen totals but rounded and clamped to the same Avail bounds.
    /// </summary>
    public int DefenderLostGoldDustInt { get { return Mathf.Clamp(Mathf.CeilToInt(DefenderLostGoldDust), 0, AvailGoldDust); } }
    public int DefenderLostEssenceInt { get { return Mathf.Clamp(Mathf.CeilToInt(DefenderLostEssence), 0, AvailEssence); } }
    public int DefenderLostREssenceInt { get { return Mathf.Clamp(Mathf.CeilToInt(DefenderLostREssence), 0, AvailREssence); } }

    public List<DamagedBuildingInfoDto> DamagedBuildings { get; private set; }
    public List<DamagedBuildingInfoDto> DestroyedBarriers { get; private set; }
    public List<string> RemovedTraps { get; private set; }
    public List<DeployInfoDto> DeployInfos { get; private set; }
    public List<SpectreInfoDto> DestroyedCharacters { get; private set; }
    /// <summary>
    /// TotalWorldHealth is fixed after construction; CurrentWorldHealth starts equal to it and
    /// falls with each tracked hit.
    /// </summary>
    public float TotalWorldHealth { get; private set; }
    public float CurrentWorldHealth { get; private set; }
    public int XPOnDestroyed { get; private set; }
    public int Stars { get; set; }
    public eMapModeId MapMode { get; private set; }
    public eMapId MapId { get; private set; }

    public List<HeroDamageInfoDto> AttackerHeroInfo { get; set; }
    public List<HeroDamageInfoDto> OpponentHeroInfo { get; set; }
    public List<GuildTroopsDamageInfoDto> AttackerGuildTroopsDamageInfo { get; set; }
    public List<GuildTroopsDamageInfoDto> OpponentGuildTroopsDamageInfo { get; set; }

    /// <summary>
    /// Must run after World.Instance.Buildings holds the defender's buildings, because
    /// DamagedBuildingTracker only updates entries created here.
    /// </summary>
    public BattleResult(long startTimeTicks, int availGoldDust, int availEssence, int availREssence,eMapId mapId, eMapModeId mode)
    {
        DamagedBuildings = new List<DamagedBuildingInfoDto>();
        DestroyedBarriers = new List<DamagedBuildingInfoDto>();
        DeployInfos = new List<DeployInfoDto>();
        DestroyedCharacters = new List<SpectreInfoDto>();
        RemovedTraps = new List<string>();
        BattleStartTime = startTimeTicks;
        TotalWorldHealth = 0;
        MapId = mapId;
        MapMode = mode;
        AttackerHeroInfo = new List<HeroDamageInfoDto>();
        OpponentHeroInfo = new List<HeroDamageInfoDto>();
        AttackerGuildTroopsDamageInfo = new List<GuildTroopsDamageInfoDto>();
        OpponentGuildTroopsDamageInfo = new List<GuildTroopsDamageInfoDto>();

        AvailGoldDust = availGoldDust;
        AvailEssence = availEssence;
        AvailREssence = availREssence;

        foreach (BuildingEntity e in World.Instance.Buildings)
        {
            // Buildings skipped here (excluded types, level 0 or stealth) get no entry, so hits on
            // them are ignored later and they add nothing to world health.
            if (BattleDefinition.Instance.IsExcluded(e.type) || e.Level == 0) continue;
            if ( e.StealthMode) continue;

            var fn = e.data.GetBuildFunData();

            DamagedBuildings.Add(new DamagedBuildingInfoDto
            {
                Id = e.Uid,
                IsProduction = fn != null && fn.IsResourceProduction(),
                Health = e.Health.Max,
                HealthRemain = e.Health.Amount
            });

            // Adds remaining health, not Max: a building with Max 500 and Amount 300 adds 300,
            // while its entry's Health records 500.
            TotalWorldHealth += e.Health.Amount;
        }

        CurrentWorldHealth = TotalWorldHealth;
        
        XPOnDestroyed = 0;
    }

    /// <summary>
    /// Only PVP battles change RatingDelta; in PVE it stays 0. The calculation reads Stars, so
    /// Stars must be set before this call.
    /// </summary>
    public void OnBattleEnd(bool isPVE)
    {
        if (!isPVE)
        {
            int attackerRating = Player.Instance.UserState.Summary.Rating;
            int defenderRating = Player.Instance.MapState.Summary.Rating;

            GameData.Instance.data.PlayerData.CalculateAttackerRatingDelta(attackerRating, defenderRating, Stars, 
                                                                            out RatingDelta);
        }
    }

    /// <summary>
    /// Appends one entry per call, recording the barrier as fully destroyed whatever its health
    /// was.
    /// </summary>
    public void DestroyedBarrierTracker(Entity entity)
    {
        DestroyedBarriers.Add(new DamagedBuildingInfoDto
        {
            Health = entity.Health.Max,
            HealthRemain = 0,
            Id = entity.Dto.Id,
            IsProduction = false
        });
    }

    /// <summary>
    /// Hits on null entities or on buildings without a constructor entry change nothing. Otherwise
    /// both the entry and the world total lose the full hitpoints: HealthRemain 50 hit for 80 drops
    /// to -30, which awards destroyXp. The entry is then clamped to 0, but CurrentWorldHealth keeps
    /// the whole 80.
    /// </summary>
    public void DamagedBuildingTracker(BuildingEntity entity, float hitpoints)
    {
        if (entity == null) return;

        var building = DamagedBuildings.Find(e => e.Id == entity.Uid);

        if (building == null) return;

        CurrentWorldHealth -= hitpoints;
        building.HealthRemain -= hitpoints;

        if (building.HealthRemain <= 0)
        {
            var data = entity.GetBuildFuncData();

            if (data != null && data.destroyXp > 0) XPOnDestroyed += data.destroyXp;
        }

        building.HealthRemain = Mathf.Clamp(building.HealthRemain, 0, float.MaxValue);
    }

    /// <summary>
    /// Total 1000 and current 333 give 100 - 33.3 = 66.7, rounded up to 67. The clamp keeps the
    /// result within 0..100 when CurrentWorldHealth goes below zero after overkill hits.
    /// </summary>
    public float GetWorldPercentageDestroyed()
    {
        return Mathf.Ceil(Mathf.Clamp(100f - (CurrentWorldHealth / TotalWorldHealth) * 100f, 0, 100));
    }

    public void AddOpponentGuildTroopsDamage(eEntityAssetId id, int level)
    {
        OpponentGuildTroopsDamageInfo.Add(new GuildTroopsDamageInfoDto(){CharId = id.ToString(), Level = level});
    }

    public void AddAttackerGuildTroopsDamage(eEntityAssetId id, int level)
    {
        AttackerGuildTroopsDamageInfo.Add(new GuildTroopsDamageInfoDto() { CharId = id.ToString(), Level = level });
    }

    /// <summary>
    /// Entries are keyed by type and id, so a repeated deploy only raises Count. The level is
    /// looked up once, from the attacker's inventory. Types other than 6 and 8 are stored with
    /// level 0.
    /// </summary>
    public void AddDeployInfo(int type, int id)
    {
        var info = DeployInfos.Find(e => e.Id == id && e.Type == type);
        if( info != null)
        {
            info.Count++;
            return;
        }

        InventoryDto inv = Player.Instance.UserState.Dto.Inventory;
        ResearchStateDto research = Player.Instance.UserState.Dto.Inventory.ResearchState;
        int level = 0;

        //deployed character
        if (type == 6)
        {
            // Heroes take their level from their inventory entry; other characters take it from
            // research.
            eEntityAssetId enumId = (eEntityAssetId) id;
            level = enumId.IsHeroes() ? 
                HeroHelper.GetHero(inv, enumId).Level :
                ResearchHelper.GetCharLevel(enumId, research);
        }

        //spells
        if (type == 8)
        {
            eSpellId enumId = (eSpellId)id;
            level = ResearchHelper.GetAvailableSpellLevel(enumId, research);
        }

        DeployInfos.Add(new DeployInfoDto()
        {
            Id = id,
            Type = type,
            Count = 1,
            Level = level
        });
    }

    /// <summary>
    /// Self-destructive and air characters leave nothing. For the others, the spectre building
    /// spawned at the character's grid cell decides the result. If none spawns, nothing is
    /// recorded. If one does, the stored coordinates are replaced by the building's grid position
    /// times 2.
    /// </summary>
    public void AddSpectreInfo(Entity character)
    {
        if (character.IsSelfDestructive() || character.IsAir())
        {
            return;
        }

        var info = new SpectreInfoDto();

        info.characterGridX = WorldPathCollisionMap.WorldToGridX(character.GroundPosition.x);
        info.characterGridZ = WorldPathCollisionMap.WorldToGridZ(character.GroundPosition.z);
        info.IsHero = character.assetId.IsHeroes();

        var b = World.Instance.SpawnSpectreBuilding(info.characterGridX, info.characterGridZ,info.IsHero);
        if (b != null)
        {
            info.characterGridX = b.GridX * 2;
            info.characterGridZ = b.GridZ * 2;
            DestroyedCharacters.Add(info);

            // On low-performance devices the spawned object is removed at once, but its info stays
            // in DestroyedCharacters for the result.
            if (Environment.IsLowPerformance())
                UnityEngine.Object.Destroy(b.gameObject);
        }
    }

    /// <summary>
    /// isAttacker picks the attacker's or the defender's inventory. Damage is the stored hero
    /// Health minus the given health: 500 and 320 give 180. Heroes not found in that inventory are
    /// not recorded.
    /// </summary>
    public void AddHeroHealthInfo(eEntityAssetId id, float health, bool isAttacker)
    {
        HeroDamageInfoDto heroDmg = new HeroDamageInfoDto();
        heroDmg.Id = id.ToString();

        InventoryDto inv = isAttacker ? Player.Instance.UserState.Dto.Inventory : Player.Instance.MapState.Dto.Inventory;
        HeroDto hero = HeroHelper.GetHero(inv, id);

        if (hero == null)
        {
            return;
        }

        heroDmg.Damage = hero.Health - health;

        if (isAttacker)
        {
            AttackerHeroInfo.Add(heroDmg);
        }
        else
        {
            OpponentHeroInfo.Add(heroDmg);
        }
    }

    /// <summary>
    /// Unlike the constructor, this filters only by excluded type, so level-0 and stealth buildings
    /// are checked too. AddAmmoInfo then drops buildings with unlimited or unused ammo.
    /// </summary>
    public List<AmmoInfoDto> GetAmmoInfos()
    {
        List<AmmoInfoDto> ammoInfos = new List<AmmoInfoDto>();
        foreach (BuildingEntity e in World.Instance.Buildings)
        {
            if (BattleDefinition.Instance.IsExcluded(e.type)) continue;


            AddAmmoInfo(ammoInfos, e);
        }

        return ammoInfos;
    }

    void AddAmmoInfo(List<AmmoInfoDto> ammoInfos, BuildingEntity building)
    {
        if (building.HasUnlimitedAmmo()) return;

        var usedAmmo = building.UsedAmmoCount;
        if (usedAmmo <= 0) return;

        ammoInfos.Add(new AmmoInfoDto() { Id = building.Dto.Id, UsedAmmo = usedAmmo });
    }
}
