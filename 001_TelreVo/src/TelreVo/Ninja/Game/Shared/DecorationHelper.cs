using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// Static helpers that turn decoration aura spells into influence data stored in each entity's
    /// Param, then read that data back as stat factors.
    /// </summary>
    public class DecorationHelper
    {
        public const string NonBattleAOESpellCasterId = "NonBattleAOE";

        #region Simulation Helpers

        /// <summary>
        /// Succeeds only when the building function for this asset and level names a spell base,
        /// and that spell is either a non-battle AOE template at that level or the warlord rating
        /// effect.
        /// </summary>
        public static bool GetInfluencerSpell( string assetId, int level, GameDataCommon gameData, out eSpellId spellId, out int spellLevel )
        {
            // Outputs are set first so every false return leaves them at NULL and 0.
            spellId = eSpellId.NULL;
            spellLevel = 0;
            
            // find af for decoration

            BuildingFunctionData.Data afData = gameData.BuildingFunctionData.Get( assetId, level );
            if ( afData == null )
                return false;

            // need spell base
            if ( afData.spellBaseID == eSpellId.NULL )
                return false;

            // find spell data
            SpellProperties spellProperties = gameData.SpellData.GetProperties( afData.spellBaseID );
            if ( spellProperties == null )
                return false;

            // check spell props level is not null
            if ( spellProperties.levelProps.Count <= afData.spellBaseLv )
                return false;
            
            // check spell type, there is no specific spell type for rating aura yet
            if ( spellProperties.levelProps[ afData.spellBaseLv ].spellTemplate != NonBattleAOESpellCasterId && spellProperties.id != eSpellId.SPB_RATING_AOI_EFFECT00_WARLORD )
                return false;

            // set output and return true if all validations are passed
            spellId = afData.spellBaseID;
            spellLevel = afData.spellBaseLv;
            return true;
        }

        /// <summary>
        /// No stored param means no influence. Otherwise any health-up percent above zero for this
        /// rating counts.
        /// </summary>
        public static bool IsUnderHealthInfluence( WorldEntityDto eDto, int playerRating )
        {
            // find param
            InfluenceParamData param = InfluenceParamData.Get( eDto );
            if ( param == null )
                return false;

            // this is supposed to be a compound calculation, but we just compare health directly
            // returns 0.0f if not found
            return param.GetCompoundValue( eSpellPartId.SPP_BUILD_HP_UP_PERCENT, playerRating ) > 0.0f;
        }
        
        /// <summary>
        /// Returns a factor to multiply damage by. It is 1 with no param or no bonus; 25 percent
        /// gives 0.25 + 1 = 1.25.
        /// </summary>
        public static float GetDamageInfluenceMultiplier( WorldEntityDto eDto, GameDataCommon gameData, int playerRating )
        {
            // find param
            InfluenceParamData param = InfluenceParamData.Get( eDto );
            if ( param == null )
                return 1f; // always return 1, because projectile uses this method. Nobody calls with null param.

            // returns 0.0f if not found
            float percent = param.GetCompoundValue( eSpellPartId.SPP_BUILD_DMG_UP_PERCENT, playerRating );
            if ( percent == 0.0f )
                return 1f; // return 1, this is a multipler

            return percent / 100f + 1f;
        }

        /// <summary>
        /// Unlike the other three getters, this returns an additive rate, not a multiplier. It is 0
        /// with no param or no bonus; 20 percent gives 0.2.
        /// </summary>
        public static float GetHealthInfluenceMultiplier( WorldEntityDto eDto, GameDataCommon gameData, int playerRating )
        {
            // find param
            InfluenceParamData param = InfluenceParamData.Get( eDto );
            if ( param == null )
                return 0.0f; // always return 0, this is an additive rate

            // this is supposed to be a compound calculation, but we just compare health directly
            // returns 0.0f if not found
            float percent = param.GetCompoundValue( eSpellPartId.SPP_BUILD_HP_UP_PERCENT, playerRating );
            if ( percent == 0.0f )
                return 0f; // return 0, additive

            return percent / 100f;
        }

        /// <summary>
        /// Resource collection factor, shaped like the damage one: 1 with no bonus, 50 percent
        /// gives 1.5.
        /// </summary>
        public static float GetCollectInfluenceMultiplier( WorldEntityDto eDto, GameDataCommon gameData, int playerRating )
        {
            // find param
            InfluenceParamData param = InfluenceParamData.Get( eDto );
            if ( param == null )
                return 1f; // always return 1, because projectile uses this method. Nobody calls with null param.
            
            // returns 0.0f if not found
            float percent = param.GetCompoundValue( eSpellPartId.SPP_BUILD_RESOURCE_UP_PERCENT, playerRating );
            if ( percent == 0.0f )
                return 1f; // return 1, this is a multipler

            return percent / 100f + 1f;
        }

        /// <summary>
        /// Range factor, shaped like the damage one: 1 with no bonus, 10 percent gives 1.1.
        /// </summary>
        public static float GetRangeInfluenceMultiplier( WorldEntityDto eDto, GameDataCommon gameData, int playerRating )
        {
            // find param
            InfluenceParamData param = InfluenceParamData.Get( eDto );
            if ( param == null )
                return 1f; // always return 1, because projectile uses this method. Nobody calls with null param.
             
            // returns 0.0f if not found
            float percent = param.GetCompoundValue( eSpellPartId.SPP_BUILD_RANGE_UP_PERCENT, playerRating );
            if ( percent == 0.0f )
                return 1f; // return 1, this is a multipler

            return percent / 100f + 1f;
        }
        
        /// <summary>
        /// Applies an already built map to every world entity. An entity with no nodes over its
        /// footprint has its influence param cleared, so bonuses from decorations no longer
        /// covering it do not linger.
        /// </summary>
        public static void UpdateInfluence( InfluenceMap influenceMap, WorldDto worldDto, GameDataCommon gameData )
        {
            foreach ( WorldEntityDto eDto in worldDto.Entities )
            {
                // get influences
                List<InfluenceMap.InfluenceNode> influences = influenceMap.GetInfluence( eDto, gameData.BuildingData );

                // only clear, do not add - it should not be possible, since influence map handles minimum rating requirement logic
                if ( influences == null )
                {
                    InfluenceParamData.Clear( eDto );
                    continue;
                }
                
                ResolveInfluence( influences, eDto, gameData.SpellData );
            }

            // Raised once, after every entity is processed, whether or not any value actually
            // changed. The server, which runs these rules too, has no World.
            if (World.Instance != null)
                World.Instance.InfluenceChanged = true;
        }
        
        /// <summary>
        /// Creates an influence map, does not apply it to world dto - use UpdateInfluence for that
        /// </summary>
        /// <param name="worldDto"></param>
        /// <param name="gameData"></param>
        /// <returns></returns>
        public static InfluenceMap CreateInfluenceMap( WorldDto worldDto, GameDataCommon gameData )
        {
            // defining map of influences, this is not exactly a map as it represents the number of elements, not the actual value
            int gridSize = WorldSettings.MapSize;
            // The map is 40 by 40 cells. Auras and footprints are only recorded inside that
            // square.
            InfluenceMap influenceMap = new InfluenceMap( gridSize );
            UpdateInfluenceMap( influenceMap, worldDto, gameData );
            return influenceMap;
        }

        /// <summary>
        /// Only entities whose AssetType equals the decoration type string become casters. Nothing
        /// is reset, so running this twice on one map adds duplicate nodes; GetInfluence keeps one
        /// node per caster, so results do not double.
        /// </summary>
        public static void UpdateInfluenceMap( InfluenceMap influenceMap, WorldDto worldDto, GameDataCommon gameData )
        {
            // iterate only for decorations
            string assetType = eEntityTypeId.BTY_OBS_DECO.ToString();

            foreach ( WorldEntityDto eDto in worldDto.Entities )
            {
                if ( eDto.AssetType != assetType )
                    continue;
                
                // add to the map
                eSpellId spell;
                int spellLevel;
                if ( !GetInfluencerSpell( eDto.AssetId, eDto.Level, gameData, out spell, out spellLevel ) )
                    continue;
                influenceMap.Add( eDto, gameData, spell, spellLevel );
            }
        }

        /// <summary>
        /// Recalculate influence for all the buildings, and update necessary values in dtos
        /// </summary>
        /// <param name="worldDto"></param>
        /// <param name="gameData"></param>
        public static void UpdateInfluence( WorldDto worldDto, GameDataCommon gameData )
        {
            // A fresh map on every call means decorations removed since the last pass leave no
            // nodes behind.
            InfluenceMap influenceMap = CreateInfluenceMap( worldDto, gameData );

            UpdateInfluence( influenceMap, worldDto, gameData );
        }


        /// <summary>
        /// Merges every node covering this entity into its influence param. A node counts only if
        /// its spell level has exactly one part, that part targets friendly splash, and the part's
        /// first string parameter matches the entity's asset type. The value stored is the part's
        /// second numeric parameter.
        /// </summary>
        private static void ResolveInfluence( List<InfluenceMap.InfluenceNode> influences, WorldEntityDto edto, SpellData spellData )
        {
            InfluenceParamData param = InfluenceParamData.Get( edto );

            // check each influence node, and add them, iterate all spells
            foreach ( InfluenceMap.InfluenceNode influence in influences )
            {
                // Only consider one splash for spells there is no logical reason to have two splashes
                SpellProperties properties = spellData.GetProperties( influence.spellId );
                SpellLevelProperties spellLevelProperties = properties.levelProps[ influence.spellLevel ];

                if ( spellLevelProperties.partProps.Count != 1 )
                {
                    UniversalLogger.LogWarning( "Influence spell has more than 1 part! Skipping" + influence.spellId );
                    continue;
                }

                if ( !IsInfluenceSpellPart( spellLevelProperties.partProps[ 0 ] ) )
                    continue;

                // single spell part only for now
                if ( edto.AssetType != spellLevelProperties.partProps[ 0 ].strparameters[ 0 ] )
                {
                    // A mismatched asset type is still accepted for one case: the warlord rating
                    // spell landing on a general defense building.
                    if ( properties.id != eSpellId.SPB_RATING_AOI_EFFECT00_WARLORD || edto.AssetType != eEntityTypeId.BTY_DEF_GENERAL.ToString() )
                        continue;
                }

                // Created lazily, so an entity reached by no qualifying spell gets no param at
                // all.
                if ( param == null )
                {
                    param = InfluenceParamData.Create( edto );
                }

                // add the nubmer of affectors, track casters.
                param.Add( influence.entityId, spellLevelProperties.partProps[ 0 ].id, spellLevelProperties.partProps[ 0 ].parameters[ 1 ], influence.ratingReq );
            }
            
            // not necessary I just do not want to trigger null pointer
            if ( param == null )
                return;

            // check and remove not encountered, save param for new and existing
            param.CheckAndRemove( influences );
            // Saved only after pruning against this pass's nodes, so the stored param matches the
            // current casters.
            param.Save( edto );
        }

        private static bool IsInfluenceSpellPart( SpellPartProperties spellPart )
        {
            return spellPart.targetType == eSpellTargetTypeId.STT_FRIEND_SPLASH;
        }

        #endregion
        
        /// <summary>
        /// Checks whether the target entity dto reachable by AOE from spell source
        /// </summary>
        /// <param name="spellId"></param>
        /// <param name="targetDto"></param>
        /// <param name="spellData"></param>
        /// <returns></returns>
        public static bool IsInRange( eSpellId spellId, WorldEntityDto targetDto, SpellData spellData )
        {
            return false;
        }
        
        /// <summary>
        /// Used to block teleporting for a shared battle replay
        /// </summary>
        /// <param name="eDto"></param>
        /// <returns></returns>
        public static bool IsUnderInfluence( WorldEntityDto eDto )
        {
            // A missing Param and a Param without the influence key both mean no influence.
            if ( eDto.Param == null )
                return false;

            if ( !eDto.Param.ContainsKey( InfluenceParamData.name ) )
                return false;
            
            return InfluenceParamData.Get( eDto ).Affectors.Count > 0;
        }

        /// <summary>
        /// Appends, without clearing, each distinct spell base id from casters affecting this
        /// entity whose rating requirement the player meets. Caster building functions are read at
        /// level 1 whatever the caster's level. Casters no longer in the world are skipped.
        /// </summary>
        public static void GetInfluenceSpellList( PlayerDto playerDto, WorldDto wldDto, WorldEntityDto eDto, BuildingFunctionData buildFuncData, ref List<eSpellId> spell_list )
        {
            if ( eDto.Param == null )
                return;

            if ( !eDto.Param.ContainsKey( InfluenceParamData.name ) )
                return;
            
            foreach ( InfluenceParamData.Affector affector in InfluenceParamData.Get( eDto ).Affectors )
            {
                // get source dto
                WorldEntityDto sourceDto = wldDto.Entities.Find( delegate(WorldEntityDto e) { return e.Id == affector.sid; } );
                if ( sourceDto == null )
                    continue;

                eEntityAssetId eAssetId = (eEntityAssetId)Enum.Parse( typeof( eEntityAssetId ), sourceDto.AssetId );
                BuildingFunctionData.Data dataAF = buildFuncData.Get( eAssetId, 1 );
                
                // spell base - this is by design so it does not check spell base lv
                eSpellId spellID = dataAF.spellBaseID;
                    
                // common validation
                // also considered rating
                if ( spellID != eSpellId.NULL && spell_list.IndexOf( spellID ) == -1 && playerDto.RatingReadOnly >= affector.ratingReq )
                {
                    spell_list.Add( spellID );
                }
            }
        }
    } // class
} // namespace
