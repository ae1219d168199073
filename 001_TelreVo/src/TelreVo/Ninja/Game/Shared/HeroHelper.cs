using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// Hero lifecycle helpers. A hero's health and healing state are tied to its throne building
    /// and to a regen event on that throne.
    /// </summary>
    public static class HeroHelper
    {
        /// <summary>
        /// Applies battle damage to every owned hero, then starts or ends healing. Troop slots for
        /// all heroes are reset to 0 first and set to 1 for each owned hero, so heroes missing from
        /// the inventory end at 0. The slot index is the hero asset id minus CharactersFirst.
        /// </summary>
        public static void ReviveAllHeroes( List<HeroDamageInfoDto> healthInfo, WorldDto world, InventoryDto inventory, GameDataCommon gameData, long ticksNow )
        {
            // RESET TROOP INVENTORY
            // set original value - 0 (no troops)
            foreach ( eEntityAssetId heroId in eEntityAssetIdEnums.Heroes )
                inventory.Troops[ (int)heroId - (int)eEntityAssetIdEnums.CharactersFirst ] = 0;
            
            // iterate heroes and update stats
            foreach ( HeroDto hero in inventory.Heroes )
            {
                // parse asset id for this hero
                eEntityAssetId heroId = (eEntityAssetId)Enum.Parse( typeof( eEntityAssetId ), hero.Id );

                // update inventory as well
                inventory.Troops[ (int)heroId - (int)eEntityAssetIdEnums.CharactersFirst ] = 1;

                // get max health
                CharacterLevelProperties levelProps = gameData.CharacterData.GetLevelProperties( heroId, hero.Level );

                HeroDamageInfoDto heroDamageInfo = healthInfo.Find( delegate (HeroDamageInfoDto h) { return ( h.Id == hero.Id ); }  );
                if ( heroDamageInfo != null )
                {
                    // Damage is clamped into 0 to max health. Example: 300 health and 450 damage
                    // gives -150, which is clamped to 0.
                    hero.Health -= heroDamageInfo.Damage;
                    
                    if ( hero.Health < 0f  )
                    {
                        hero.Health = 0f;
                    }

                    if ( hero.Health >= levelProps.healthPoints )
                    {
                        hero.Health = levelProps.healthPoints;
                    }
                }

                // if hero is going to be injured ==> start regen
                if ( hero.Health < levelProps.healthPoints )
                {
                    // Any hero below max health starts regeneration; a hero at full health is
                    // woken instead.
                    GotoSleep( world, hero, gameData, ticksNow );
                }
                else
                {
                    // no wakeup event, hero will be awaken at next simulation step
                    WakeUp( world, hero, gameData, ticksNow );
                }
            }
        }

        /// <summary>
        /// Null when the hero is not owned.
        /// </summary>
        public static HeroDto GetHero( InventoryDto inventory, eEntityAssetId heroId )
        {
            HeroDto hero = inventory.Heroes.Find( delegate(HeroDto e) { return e.Id == heroId.ToString(); } );
            return hero;
        }

        /// <summary>
        /// Returns null for non-hero ids. An existing hero is returned unchanged, so repeated calls
        /// never duplicate it. A new hero starts at level 1, full health and Ready, with the level
        /// 1 unlocked spell if there is one, else SPB_NULL.
        /// </summary>
        public static HeroDto CreateHero( InventoryDto inventory, eEntityAssetId heroId, CharacterData charData )
        {
            if ( !eEntityAssetIdEnums.IsHeroes( heroId ) )
                return null;

            HeroDto hero = inventory.Heroes.Find( delegate(HeroDto e) { return e.Id == heroId.ToString(); } );

            if ( hero == null )
            {
                // create it
                hero = new HeroDto();
                hero.Id = heroId.ToString();
                hero.Level = 1;

                // get max health
                CharacterLevelProperties levelProps = charData.GetLevelProperties( heroId, 1 );

                // initial spell selection is NULL
                hero.SpellId = eSpellId.SPB_NULL.ToString();

                // Check if there is a spell unlocked at Lv 1
                if ( levelProps.unlockItemType == eItemTypeId.ITY_SPELL )
                {
                    hero.SpellId = levelProps.unlockItem;
                }

                hero.Health = levelProps.healthPoints;
                hero.State = HeroState.Ready.ToString();

                inventory.Heroes.Add( hero );
                
                // update inventory as well
                inventory.Troops[ (int)heroId - (int)eEntityAssetIdEnums.CharactersFirst ] = 1;
            }

            return hero;
        }

        /// <summary>
        /// Takes a throne id, not a hero id. The hero comes from the throne's level 1 building
        /// function. Does nothing when that hero is not owned.
        /// </summary>
        public static void RemoveHero( InventoryDto inventory, eEntityAssetId throneId, GameDataCommon gameData )
        {
            eEntityAssetId heroId = GetHeroIdByThrone( throneId.ToString(), gameData );
            
            HeroDto hero = inventory.Heroes.Find( delegate(HeroDto e) { return e.Id == heroId.ToString(); } );

            if ( hero != null )
            {
                inventory.Heroes.Remove( hero );
                
                // update inventory as well
                inventory.Troops[ (int)heroId - (int)eEntityAssetIdEnums.CharactersFirst ] = 0;
            }
        }

        /// <summary>
        /// Check if the hero is ready to deploy, return false is not in the inventory
        /// </summary>
        /// <param name="inventory"></param>
        /// <param name="heroAssetId"></param>
        /// <returns></returns>
        public static bool CanDeploy( InventoryDto inventory, eEntityAssetId heroAssetId )
        {
            // get a hero
            
            HeroDto hero = GetHero( inventory, heroAssetId );

            // if hero is null or not set to ready, return false
            return hero != null && ( hero.State == HeroState.Ready.ToString() );
        }

        /// <summary>
        /// Raises the hero level and restores full health
        /// </summary>
        /// <param name="world"></param>
        /// <param name="inventory"></param>
        /// <param name="heroId"></param>
        /// <param name="gameData"></param>
        /// <param name="ticksNow"></param>
        /// <returns>Returns false if the hero is not in the inventory</returns>
        public static bool UpgradeHero( WorldDto world, InventoryDto inventory, eEntityAssetId heroId, GameDataCommon gameData, long ticksNow )
        {
            // WakeUp runs while Level still holds the old value. It ends any regen event and
            // returns the throne to Idle, and the health it sets is then replaced by the new
            // level's full health.
            HeroDto hero = GetHero( inventory, heroId );
            if ( hero == null )
                return false;

            // level increase must be resulting in WakeUp
            WakeUp( world, hero, gameData, ticksNow );
            hero.Level++;

            // max health should increase as well
            CharacterLevelProperties levelProps = gameData.CharacterData.GetLevelProperties( heroId, hero.Level );

            hero.Health = levelProps.healthPoints;

            return true;
        }

        /// <summary>
        /// Check if the skill is book skill
        /// </summary>
        /// <param name="inventory"></param>
        /// <param name="hero"></param>
        /// <param name="skillId"></param>
        /// <param name="gameData"></param>
        /// <returns></returns>
        public static bool EquipSkill( InventoryDto inventory, HeroDto hero, eSpellId skillId, GameDataCommon gameData )
        {
            // check book skills
            eEntityAssetId heroId = (eEntityAssetId)Enum.Parse( typeof( eEntityAssetId ), hero.Id );

            // Equippable only if unlocked at or below the hero's current level. A level of 0 means
            // never unlocked.
            int level = HeroHelper.GetSkillLevel( skillId, heroId, hero.Level, gameData );
            if ( level > 0 )
            {
                hero.SpellId = skillId.ToString();
                return true;
            }

            // otherwise. that means skill id not found in the list
            return false;
        }

        /// <summary>
        /// A heroLevel of -1 stands for the hero's max level. Appends to skillList without clearing
        /// it, in unlock order, skipping ids already present.
        /// </summary>
        public static void GetAvailableSkills( eEntityAssetId heroId, int heroLevel, List<eSpellId> skillList, GameDataCommon gameData )
        {
            // parameter check -1 is a symbol for the hero max level
            if ( heroLevel == -1 )
                heroLevel = gameData.CharacterData.GetMaxLevel( heroId );

            // loop through all levels until hero level and return skill information
            for ( int level = 1; level <= heroLevel; level++ )
            {
                CharacterLevelProperties lProp = gameData.CharacterData.GetLevelProperties( heroId, level );

                // check unlock item type, is it spell?
                if ( lProp.unlockItemType == eItemTypeId.ITY_SPELL )
                {
                    // convert string to enum
                    eSpellId spellId = (eSpellId)Enum.Parse( typeof( eSpellId ), lProp.unlockItem );

                    // validate, and add
                    if ( skillList.IndexOf( spellId ) == -1 )
                        skillList.Add( spellId );
                }
            }
        }

        /// <summary>
        /// Check if the skillId is to be a skill of any hero
        /// </summary>
        /// <param name="spellId"></param>
        /// <param name="spellLevel"></param>
        /// <param name="heroId">Output hero id of that skill is heroSkill</param>
        /// <param name="gameData"></param>
        /// <returns>Returns 0 if not a hero skill, level of the hero else</returns>
        public static int IsHeroSkill( eSpellId spellId, int spellLevel, ref eEntityAssetId heroId, GameDataCommon gameData )
        {
            // Returns the hero level at which this spell unlocks at exactly this spell level.
            // Heroes are searched in Heroes order and the first match wins. heroId is left
            // untouched when 0 is returned.
            string spellIdStr = spellId.ToString();

            // loop through every hero
            foreach ( eEntityAssetId id in eEntityAssetIdEnums.Heroes )
            {
                CharacterProperties cProp = gameData.CharacterData.GetProperties( id );

                // iterate through all hero levels
                int heroLastLevel = cProp.levelProps.Count - 1;

                // level 0 must be NULLed out, so starting from level 1
                for ( int level = 1; level <= heroLastLevel; level++ )
                {
                    CharacterLevelProperties lProp = cProp.levelProps[level];

                    // check unlock item type, is it spell?
                    if ( lProp.unlockItemType == eItemTypeId.ITY_SPELL && spellIdStr == lProp.unlockItem && spellLevel == lProp.unlockItemLevel )
                    {
                        // found hero with this spell id at the same level
                        heroId = id;
                        return level;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Returns the spell level of the last matching unlock at or below heroLevel. Example: a
        /// skill unlocked at hero level 2 as spell level 1 and at hero level 5 as spell level 2
        /// gives 1 for a level 4 hero and 2 for a level 6 hero. Returns 0 when never unlocked.
        /// </summary>
        public static int GetSkillLevel( eSpellId skillId, eEntityAssetId heroId, int heroLevel, GameDataCommon gameData )
        {
            int level = 0; // nothing unlocked: default level 0
            
            // skill id is also checked in this loop
            for ( int i = 1; i <= heroLevel; i++ )
            {
                CharacterLevelProperties cProp = gameData.CharacterData.GetLevelProperties( heroId, i );
                    
                if ( cProp.unlockItemType == eItemTypeId.ITY_SPELL && cProp.unlockItem == skillId.ToString() )
                {
                    level = cProp.unlockItemLevel;
                }
            }

            return level;
        }

        /// <summary>
        /// Checking if this relic collection is going tno complete the collection
        /// </summary>
        /// <param name="invDto"></param>
        /// <param name="col_prop"></param>
        /// <returns></returns>
        public static bool IsRelicCollectionComplete( InventoryDto invDto, RelicCollectionProperties col_prop )
        {
            // if collection does not exist
            if ( col_prop == null )
                return false;

            // loop through relic collection requirements
            for ( int i = 0; i < col_prop.relicIds.Length; i++ )
            {
                // relicIds and relicNums are parallel arrays read at the same index. Inventory
                // counts are indexed by the relic enum value.
                eRelicId relicId = col_prop.relicIds[ i ];

                // skip if null
                if ( relicId == eRelicId.NULL )
                    continue;
                
                int relicNum = col_prop.relicNums[ i ];

                // compare required relic number to the inventory
                if ( invDto.Relics[ (int)relicId ] < relicNum )
                {
                    return false; // if any of the relic count is less than required ( that makes it not a collection ), return false
                }
            }

            // all requirements are over the limit
            return true;
        }
        
        
        /// <summary>
        /// Removing the relic collection
        /// </summary>
        /// <param name="invDto"></param>
        /// <param name="col_prop"></param>
        public static void RemoveRelicCollection( InventoryDto invDto, RelicCollectionProperties col_prop )
        {
            // loop through relic collection requirements
            for ( int i = 0; i < col_prop.relicIds.Length; i++ )
            {
                // Subtracts each required count from the inventory. Example: 2 owned and 3
                // required leaves 0, not -1.
                eRelicId relicId = col_prop.relicIds[ i ];

                // skip if null
                if ( relicId == eRelicId.NULL )
                    continue;
                
                int relicNum = col_prop.relicNums[ i ];

                // remove relics from the inventory
                // this is SERVER side, expecting to check if requirements are satisfied already
                int currentRelicNum = invDto.Relics[ (int)relicId ] - relicNum;

                // do not allow numbers to go below 0
                if ( currentRelicNum < 0 )
                    currentRelicNum = 0;

                invDto.Relics[ (int)relicId ] = currentRelicNum;
            }
        }
        
        /// <summary>
        /// Returns CBS_NULL when the throne's level 1 building function unlocks something other
        /// than a character. Enum.Parse throws for a string that is not an asset id.
        /// </summary>
        public static eEntityAssetId GetHeroIdByThrone( string throneIdStr, GameDataCommon gameData )
        {
            eEntityAssetId heroId = eEntityAssetId.CBS_NULL;
            
            eEntityAssetId throneId = (eEntityAssetId)Enum.Parse( typeof( eEntityAssetId ), throneIdStr );
            BuildingFunctionData.Data throneAF = gameData.BuildingFunctionData.Get( throneId, 1 );
            
            // get hero asset id from building function
            if ( throneAF.unlockItemType == eItemTypeId.ITY_CHAR )
                heroId = (eEntityAssetId)Enum.Parse( typeof( eEntityAssetId ), throneAF.unlockItemID );

            return heroId;
        }

        /// <summary>
        /// The throne is the building the hero requires at level 1.
        /// </summary>
        public static eEntityAssetId GetThroneIdByHero( string heroIdStr, GameDataCommon gameData )
        {
            eEntityAssetId heroId = (eEntityAssetId)Enum.Parse( typeof( eEntityAssetId ), heroIdStr );
            CharacterRequireProperties reqProps = gameData.CharacterData.GetRequireProperties( heroId, 1 );
            return reqProps.reqBuildId;
        }

        /// <summary>
        /// If several thrones of that type exist, the first one found is used. If none exists, an
        /// error is logged and null is returned.
        /// </summary>
        public static WorldEntityDto GetThroneDtoByHero( WorldDto world, string heroIdStr, GameDataCommon gameData )
        {
            eEntityAssetId throneId = GetThroneIdByHero( heroIdStr, gameData );
            List<WorldEntityDto> mainThroneDto = WorldDtoHelper.FindWorldEntityByAssetId( world, throneId );

            if ( mainThroneDto.Count == 0 )
            {
                UniversalLogger.LogError( "HeroHelper.GetThroneDtoByHero hero throne not found for " + heroIdStr );
                return null;
            }

            return mainThroneDto[ 0 ];
        }
        
        /// <summary>
        /// Returns false when the hero is already healing, its throne is missing, or the throne is
        /// not Idle. A hero at full health is only marked Healing, with no event and no throne
        /// change. Otherwise an event is scheduled on the throne after a delay proportional to the
        /// missing health.
        /// </summary>
        public static bool GotoSleep( WorldDto world, HeroDto hero, GameDataCommon gameData, long ticksNow )
        {
            // check whether allready asleep for inspect mode
            if ( hero.State == HeroState.Healing.ToString() )
                return false;

            // get hero throne
            WorldEntityDto heroThroneDto = GetThroneDtoByHero( world, hero.Id, gameData );
            if ( heroThroneDto == null )
                return false;

            if ( heroThroneDto.State != WorldEntityState.Idle )
                return false;

            // get properties
            eEntityAssetId heroId = (eEntityAssetId)Enum.Parse( typeof( eEntityAssetId ), hero.Id );
            CharacterLevelProperties levelProps = gameData.CharacterData.GetLevelProperties( heroId, hero.Level );

            // hero health validation
            if ( hero.Health < 0f )
                hero.Health = 0f;

            if ( hero.Health > levelProps.healthPoints )
                hero.Health = levelProps.healthPoints;

            if ( hero.Health == levelProps.healthPoints )
            {
                hero.State = HeroState.Healing.ToString();

                return true;
            }

            // so we are either entirely sane, or broken - this is the point where we start healing hero

            float healthDamage = levelProps.healthPoints - hero.Health;

            // Example: 1000 max, 250 current and 600 s total regen give a ratio of 0.75 and 450 s.
            // The seconds are truncated to an int when the event is added.
            float healthDamageRatio = healthDamage / levelProps.healthPoints;

            // event time proportional to damage
            float healTimeSeconds = healthDamageRatio * levelProps.totalRegenTimeSecs;

            // add event to the dto
            WorldDtoHelper.AddEvent( world, ticksNow, (int)healTimeSeconds, heroThroneDto.Id, ticksNow );

            // set new state
            heroThroneDto.State = WorldEntityState.Repairing_HeroRegen;
            hero.State = HeroState.Healing.ToString();

            return true;
        }

        /// <summary>
        /// Ends healing and sets health from the event's remaining time. With removeEvent false,
        /// the event is kept, and a throne not in regen returns false without touching the hero.
        /// event_dto is used only when the world holds no event for the throne.
        /// </summary>
        public static bool WakeUp( WorldDto world, HeroDto hero, GameDataCommon gameData, long ticksNow, bool removeEvent = true, EventDto event_dto = null )
        {
            // get hero throne
            WorldEntityDto heroThroneDto = GetThroneDtoByHero( world, hero.Id, gameData );
            if ( heroThroneDto == null )
                return false;

            // early check
            if ( heroThroneDto.State != WorldEntityState.Repairing_HeroRegen )
            {
                // The throne is not regenerating. With removeEvent the hero is forced to Ready,
                // and true is returned only if its state actually changed.
                if ( removeEvent )
                {
                    if ( hero.State != HeroState.Ready.ToString() )
                    {
                        hero.State = HeroState.Ready.ToString();
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }

            // is there an event on this throne
            EventDto regenEvent = WorldDtoHelper.FindEvent( world, heroThroneDto.Id );
            if ( regenEvent == null )
            {
                if ( event_dto != null )
                {
                    regenEvent = event_dto;
                }
                else
                {
                    UniversalLogger.LogError( "HeroHelper.WakeUp HeroThrone " + heroThroneDto.Id + " no event found" );
                    return false;
                }
            }

            // get properties
            eEntityAssetId heroId = (eEntityAssetId)Enum.Parse( typeof( eEntityAssetId ), hero.Id );
            CharacterLevelProperties levelProps = gameData.CharacterData.GetLevelProperties( heroId, hero.Level );

            // The trigger has already passed, so the hero is treated as fully healed.
            if ( regenEvent.TicksTrigger <= ticksNow )
            {
                // event is completed but not iterated in common simulation yet - this is situation when the simulation pause just over the event time for healing
                // but not at that state yet

                hero.Health = levelProps.healthPoints;
            }
            else
            {
                // Ticks are 100 ns units, 10,000,000 per second. Example: 150 s left of 600 s
                // total regen gives a ratio of 0.25, so health becomes 0.75 of max.
                float timeRemaining = ( regenEvent.TicksTrigger - ticksNow ) / 10000000f;

                float healthRatio = timeRemaining / levelProps.totalRegenTimeSecs;
                float healthRemaining = 1f - healthRatio;
                hero.Health = healthRemaining * levelProps.healthPoints;

                // health sanity
                if ( hero.Health < 0f )
                    hero.Health = 0f;
                if ( hero.Health > levelProps.healthPoints )
                    hero.Health = levelProps.healthPoints;
            }
            
            if ( removeEvent )
            {
                // remove event
                WorldDtoHelper.InvalidateEvent( world, heroThroneDto.Id );
            }
            
            hero.State = HeroState.Ready.ToString();
            // The throne goes back to Idle so a later GotoSleep can schedule again.
            heroThroneDto.State = WorldEntityState.Idle;

            return true;
        }
    } // class
} // namespace
