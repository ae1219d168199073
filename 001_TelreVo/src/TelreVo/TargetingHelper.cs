/*
 * Static searches over World's character and building lists that pick a target for an attacker or
 * a healer. Each skips unfit candidates: wrong side, flags, destroyed, stealth, spell immunity
 * and, for attackers that are not ITY_CHAR, range. From the rest it keeps the one with the
 * smallest squared grid distance. closestEntity and closestDistance are in-out, and the caller's
 * values are the starting best: int.MaxValue finds the overall nearest, and a smaller value acts
 * as a cutoff. The preferred variants let a matching asset or type override the nearest.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo
{
    public static class TargetingHelper
    {
        /// <summary>
        /// Picks the friendly character with the lowest absolute Health.Amount, not a fraction of
        /// its maximum. The result is reset to null first, so false means no candidate was found.
        /// </summary>
        public static bool FindFriendlyLowHealthCharacter(Entity healer, ref Entity lowHealthEntity, bool findOnlyStationary)
        {
            List<CharacterEntity> characters = World.Instance.Characters;
            if (characters == null || characters.Count == 0)
                return false;

            // search lowest for healing
            lowHealthEntity = null;
            float lowestHealth = float.MaxValue;
            
            foreach (CharacterEntity friendlyEntity in characters)
            {
                if (healer.IsEnemy(friendlyEntity))
                    continue;

                // skip if self cannot heal the targets
                if ((friendlyEntity.BattleProps.attributes & healer.BattleProps.targetFlags) == 0)
                    continue;

                // skip if self healing
                if (healer == friendlyEntity)
                    continue;

                // skip if health is full
                if (friendlyEntity.Health.IsFull)
                    continue;

                if (friendlyEntity.IsDestroyed) 
                    continue;

                if (friendlyEntity.IsImmuneToSpell(healer.ActiveSpell)) 
                    continue;

                // Strict comparison, so an equal amount keeps the character found earlier in the
                // list.
                if (friendlyEntity.Health.Amount < lowestHealth)
                {
                    lowestHealth = friendlyEntity.Health.Amount;
                    lowHealthEntity = friendlyEntity;
                }
            }

            return lowHealthEntity != null;
        }

        /// <summary>
        /// Measures between grid centres. With the attacker at (10,10) and a candidate at (13,14),
        /// the distance is 9 + 16 = 25. A candidate wins only when strictly below the current
        /// closestDistance. Returns false early when the attacker has no active spell.
        /// </summary>
        public static bool FindAnyNearestCharacterTarget(Entity attacker, ref Entity closestEntity, ref int closestDistance, uint targetFlags, bool findOnlyStationary)
        {
            List<CharacterEntity> characters = World.Instance.Characters;
            if (characters == null || characters.Count == 0)
                return false;
            int attackerGridX = attacker.GridCentreX;
            int attackerGridZ = attacker.GridCentreZ;

            SpellLevelProperties spellProps = GetSpellLevelProperties(attacker);
            if(spellProps == null)
            {
                return false;
            }

            Spell spell = attacker.ActiveSpell;
            // Characters skip the range check and may pick any enemy; other attackers only
            // consider targets already in range.
            bool checkInRange = attacker.itemType != eItemTypeId.ITY_CHAR;

            foreach (CharacterEntity entity in characters)
            {
                if (!attacker.IsEnemy(entity))
                    continue;
                

                if ((entity.BattleProps.attributes & targetFlags) == 0) // cannot attack targets
                    continue;

                if (entity.IsDestroyed) 
                    continue;

                if(entity.IsInStealth(attacker))
                    continue;

                // With findOnlyStationary set, characters whose path has not reached its
                // destination are skipped.
                if( findOnlyStationary && !entity.Path.ReachedDestination ) 
                    continue;

                if (entity.IsImmuneToSpell(spell)) 
                    continue;

                if (checkInRange && !attacker.IsInRange(entity))
                    continue;

                int buildingGridX = entity.GridCentreX - attackerGridX;
                int buildingGridZ = entity.GridCentreZ - attackerGridZ;
                int distance = buildingGridX * buildingGridX + buildingGridZ * buildingGridZ;

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestEntity = entity;
                }
            }            

            return closestEntity != null;
        }

        /// <summary>
        /// Applies the same filters as FindAnyNearestCharacterTarget, but distances use grid
        /// origins (GridX, GridZ), not centres. A preferred match is tracked apart from the cutoff
        /// in closestDistance and replaces the nearest result. With the nearest enemy at 4 and a
        /// preferred asset at 25, the preferred one is returned with distance 25.
        /// </summary>
        public static bool FindNearestPreferredCharacterTarget(Entity attacker, ref Entity closestEntity, ref int closestDistance, eEntityTypeId preferredType, eEntityAssetId preferredAsset, uint targetFlags, bool findOnlyStationary)
        {
            List<CharacterEntity> characters = World.Instance.Characters;
            if (characters == null || characters.Count == 0)
                return false;
			
            int attackerGridX = attacker.GridX;
            int attackerGridZ = attacker.GridZ;

            SpellLevelProperties spellProps = GetSpellLevelProperties(attacker);

            if(spellProps == null)
            {
                return false;
            }

            bool checkInRange = attacker.itemType != eItemTypeId.ITY_CHAR;

            Spell spell = attacker.ActiveSpell;
            
            Entity preferredTarget = null;
            int preferredDistance = int.MaxValue;

            foreach (CharacterEntity entity in characters)
            {
                if (!attacker.IsEnemy(entity))
                    continue;
                

                if ((entity.BattleProps.attributes & targetFlags) == 0) // cannot attack targets
                    continue;

                if (entity.IsDestroyed) 
                    continue;

                if (entity.IsInStealth (attacker))
                    continue;

                if( findOnlyStationary && !entity.Path.ReachedDestination ) 
                    continue;

                if (entity.IsImmuneToSpell(spell)) 
                    continue;

                if (checkInRange && !attacker.IsInRange( entity))
                    continue;
                
                int gridX = entity.GridX - attackerGridX;
                int gridZ = entity.GridZ - attackerGridZ;
                int distance = gridX * gridX + gridZ * gridZ;

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestEntity = entity;
                }

                // The asset match is tested first, and the type test applies only when the asset
                // test fails; NULL disables either preference.
                if(preferredAsset != eEntityAssetId.NULL && entity.assetId == preferredAsset && distance < preferredDistance)
                {
                    preferredDistance = distance;
                    preferredTarget = entity;
                }
                else if(preferredType != eEntityTypeId.NULL && entity.type == preferredType && distance < preferredDistance)
                {
                    preferredDistance = distance;
                    preferredTarget = entity;
                }
            }
            
            if (null != preferredTarget)
            {
                closestEntity = preferredTarget;
                closestDistance = preferredDistance;
            }

            return closestEntity != null;
        }

        /// <summary>
        /// When allNearBuildings is given, it is cleared and refilled with every building that
        /// passes the filters, sorted by ascending distance regardless of closestDistance.
        /// Distances come from grid centres.
        /// </summary>
        public static bool FindAnyNearestBuildingTarget(Entity attacker, ref Entity closestEntity, ref int closestDistance, List<BuildingEntity> allNearBuildings = null)
        {
            List<BuildingEntity> buildings = World.Instance.Buildings;
            if (buildings == null || buildings.Count == 0)
                return false;
            
            List<int> allNearBuildingDistances = null;
            if(null != allNearBuildings)
            {
                allNearBuildings.Clear ();
                // Parallel list of distances, kept in step with allNearBuildings for the insertion
                // sort.
                allNearBuildingDistances = new List<int>();
            }

            int attackerGridX = attacker.GridCentreX;
            int attackerGridZ = attacker.GridCentreZ;

            SpellLevelProperties spellProps = GetSpellLevelProperties(attacker);

            if(spellProps == null)
            {
                return false;
            }
            
            bool checkInRange = attacker.itemType != eItemTypeId.ITY_CHAR;

            Spell spell = attacker.ActiveSpell;
            
            foreach (BuildingEntity entity in buildings)
            {
                if (!attacker.IsEnemy(entity))
                    continue;

                // Buildings at level 0 are skipped along with destroyed ones.
                if (entity.IsDestroyed || entity.Level == 0) 
                    continue;

                if(entity.IsInStealth (attacker))
                    continue;

                if(entity.Indestructable) 
                    continue;

                // BTY_DEF_BASE, obstacle, decoration, tomb and trap types are never targets in
                // this search.
                if (entity.type == eEntityTypeId.BTY_DEF_BASE                
                    || entity.type == eEntityTypeId.BTY_OBS_OBS
                    || entity.type == eEntityTypeId.BTY_OBS_DECO
                    || entity.type == eEntityTypeId.BTY_OBS_TOMB
                    || entity.type == eEntityTypeId.BTY_DEF_TRAP)
                    continue;

                if (entity.IsImmuneToSpell(spell)) 
                    continue;

                if (checkInRange && !attacker.IsInRange(entity))
                    continue;
                
                
                int buildingGridX = entity.GridCentreX - attackerGridX;
                int buildingGridZ = entity.GridCentreZ - attackerGridZ;
                int distance = buildingGridX * buildingGridX + buildingGridZ * buildingGridZ;

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestEntity = entity;
                }

                if(null != allNearBuildings)
                {
                    int count = 0;
                    // Inserts before the first strictly greater distance, so equal distances keep
                    // encounter order: with [4, 9], a new 9 lands at index 2.
                    for(; count < allNearBuildings.Count; ++count)
                    {
                        if(distance < allNearBuildingDistances[count])
                            break;
                    }
                    allNearBuildings.Insert(count, entity);
                    allNearBuildingDistances.Insert(count, distance);
                }
            }

            return closestEntity != null;
        }

        /// <summary>
        /// Distances use grid origins, and buildings listed in ignoreBuildings are skipped.
        /// BTY_DEF_BASE buildings are candidates only when searchWalls is non-zero and World
        /// reports them connected for that value.
        /// </summary>
        public static bool FindNearestPreferredBuildingTarget(Entity attacker, ref Entity closestEntity, ref int closestDistance, eEntityTypeId preferredType, eEntityAssetId preferredAsset, int searchWalls = 0, List<Entity> ignoreBuildings = null)
        {
            List<BuildingEntity> buildings = World.Instance.Buildings;
            if (buildings == null || buildings.Count == 0)
                return false;

            int attackerGridX = attacker.GridX;
            int attackerGridZ = attacker.GridZ;
			
            SpellLevelProperties spellProps = GetSpellLevelProperties(attacker);
			
            if(null == spellProps) {
                return false;
            }

            bool checkInRange = attacker.itemType != eItemTypeId.ITY_CHAR;

            Spell spell = attacker.ActiveSpell;

            Entity preferredTarget = null;
            int preferredDistance = int.MaxValue;
            
            foreach (BuildingEntity entity in buildings)
            {   
                if( null != ignoreBuildings && ignoreBuildings.IndexOf( entity ) != -1 )
                    continue;

                if (!attacker.IsEnemy(entity))
                    continue;

                if (entity.IsDestroyed) 
                    continue;

                if (entity.IsInStealth(attacker))
                    continue;

                if(entity.Indestructable || entity.Level == 0) 
                    continue;               

                if (entity.type == eEntityTypeId.BTY_DEF_BASE)
                { // search only connected base
                    if(searchWalls == 0) 
                        continue; 
                    if (!World.Instance.IsBarrierConnected(entity, searchWalls))
                        continue;
                }

                if (entity.type == eEntityTypeId.BTY_OBS_OBS
                    || entity.type == eEntityTypeId.BTY_OBS_DECO
                    || entity.type == eEntityTypeId.BTY_OBS_TOMB
                    || entity.type == eEntityTypeId.BTY_DEF_TRAP)
                    continue;//-- Ignore

                if (entity.IsImmuneToSpell(spell)) 
                    continue;

                if (checkInRange && !attacker.IsInRange(entity))
                    continue;

                int buildingGridX = entity.GridX - attackerGridX;
                int buildingGridZ = entity.GridZ - attackerGridZ;
                int distance = buildingGridX * buildingGridX + buildingGridZ * buildingGridZ;

                if(distance < closestDistance)
                {
                    closestDistance = distance;
                    closestEntity = entity;
                }

                if(preferredAsset != eEntityAssetId.NULL && entity.assetId == preferredAsset && distance < preferredDistance)
                {
                    preferredDistance = distance;
                    preferredTarget = entity;
                }
                else if(preferredType != eEntityTypeId.NULL && entity.type == preferredType && distance < preferredDistance)
                {
                    preferredDistance = distance;
                    preferredTarget = entity;
                }
                else if (preferredType != eEntityTypeId.NULL)
                {
                    // A BTY_RES_GENERAL preference also accepts BTY_ARM_TREEOFLIFE and
                    // BTY_OPP_ARM_CENTRAL buildings.
                    if (preferredType == eEntityTypeId.BTY_RES_GENERAL && entity.type == eEntityTypeId.BTY_ARM_TREEOFLIFE || 
                        preferredType == eEntityTypeId.BTY_RES_GENERAL && entity.type == eEntityTypeId.BTY_OPP_ARM_CENTRAL )
                    {
                        if (distance < preferredDistance)
                        {
                            preferredDistance = distance;
                            preferredTarget = entity;
                        }
                    }
                }
            }
            
            // Any preferred match wins over the plain nearest building.
            if (null != preferredTarget)
            {
                closestEntity = preferredTarget;
                closestDistance = preferredDistance;
            }

            return closestEntity != null;
        }

        /// <summary>
        /// Repeats the preferred search for BTY_DEF_BASE with searchWalls 3 and checks each
        /// returned building with IsBarrierConnected. A building that fails is added to the ignore
        /// list, and the best values are reset so the next search starts fresh. The first connected
        /// result becomes the attacker's target. Each round excludes one more building, so the loop
        /// ends once the search finds nothing.
        /// </summary>
        public static bool FindConnectedBarriers(Entity attacker)
        {
            bool found = false;
            int foundDist = int.MaxValue;
            Entity foundEntity = null;
            List<Entity> ignoreEntities = new List<Entity>();

            do 
            {
                // When no BTY_DEF_BASE matches, the search returns the plain nearest building,
                // which is then checked like any other.
                found = TargetingHelper.FindNearestPreferredBuildingTarget(attacker, ref foundEntity, ref foundDist, eEntityTypeId.BTY_DEF_BASE, eEntityAssetId.NULL, 3, ignoreEntities);
                if (found)
                {
                    if(null != foundEntity && World.Instance.IsBarrierConnected (foundEntity, 3))
                    {
                        attacker.Target = foundEntity;
                        return true;
                    }
                    ignoreEntities.Add( foundEntity );
                    foundDist = int.MaxValue;                   
                    foundEntity = null;
                }
            } while(found);

            return false;
        }

        /// <summary>
        /// Returns null when the entity has no active spell; the searches above use the result only
        /// to bail out on null. Otherwise it indexes levelProps by the spell's current level.
        /// </summary>
        private static SpellLevelProperties GetSpellLevelProperties(Entity entity)
        {
            Spell spell = entity.ActiveSpell;
            if(spell == null)
            {
                return null;
            }

            return spell.Props.levelProps[spell.Level];
        }
    }
}
