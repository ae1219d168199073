/*
 * Builds asset references for each spell and level from CSV text. The constructor parses every
 * record, keeps only spell rows, and files each row's link under the spell id and level as an icon
 * path or as an attack, projectile or hit effect template. GetSpellResource then reads the result
 * by id. Parse errors are logged rather than thrown, which leaves whatever was filled before the
 * failure.
 */
using System.Collections.Generic;
using System;
using TelreVo.Ninja.Animation;

namespace TelreVo.Ninja.Game.Shared
{
    public class SpellResource
    {
        public eSpellId id;
        public List<SpellLevelResource> levelResources;
    }
    
    public class SpellLevelResource
    {
        public string iconLink;
        public string attackTemplate;
        public string projectileTemplate;
        public string hitTemplate;
    }

    public class ResourceData
    {
        // use eSpellId as Index. Unused inex will have null
        SpellResource[] spellResources = new SpellResource[72];

        public ResourceData(string content)
        {
            try
            {
                ParseSpellResources(content);
            } catch (Exception e)
            {
                LogError("[ResourceData] Failed to parse csv. Exception: " + e.ToString());
            }
        }

        public SpellResource GetSpellResource(eSpellId id)
        {
            // Returns null for a spell with no parsed rows; an id at or beyond the array's length
            // throws.
            return spellResources[(int)id];
        }

        void ParseSpellResources(string content)
        {
            Csv csv = new Csv(content);
            while (csv.reader.ReadNextRecord())
            {
                // Rows of any other item type are skipped without reading further columns.
                eItemTypeId resourceTypeId = csv.GetEnum<eItemTypeId>("Resource Type ID");
                if (resourceTypeId != eItemTypeId.ITY_SPELL)
                    continue;

                eSpellId spellId = csv.GetEnum<eSpellId>("Resource Base ID");
                // A new spell starts with one empty entry at index 0, so a level-1 row finds Count
                // 1 and appends index 1.
                if (spellResources[(int)spellId] == null)
                {
                    spellResources[(int)spellId] = new SpellResource();
                    spellResources[(int)spellId].levelResources = new List<SpellLevelResource>();
                    spellResources[(int)spellId].levelResources.Add(new SpellLevelResource());
                }

                SpellResource spellResource = spellResources[(int)spellId];
                spellResource.id = spellId;

                int spellLevel = csv.GetInt("Resource Base Lv");

                // Levels must arrive in order. With Count 2, a level-2 row appends, a level-1 row
                // reuses the existing entry, and a level-3 row is logged and skipped.
                if (spellResource.levelResources.Count <= spellLevel)
                {
                    if (spellResource.levelResources.Count != spellLevel)
                    {
                        LogError("[ResourceData] Spell Resource Levels not ordered in GameResource csv: SpellId=" + spellResource.id);
                        continue;
                    }
                    
                    spellResource.levelResources.Add(new SpellLevelResource());
                }
                SpellLevelResource levelResource = spellResource.levelResources[spellLevel];
                
                // Several rows can share a spell and level, and each fills a different field of
                // the same entry.
                string resourceId = csv.Get("Resource ID");
                string resourceLink = csv.Get("Resource Link");


                // There are various types of assets
                // each has a different purpose.
                // the id is a substring of the asset name.
                // once the entry is populated - it can't be changed.
                if (levelResource.iconLink == null
                    && resourceId.StartsWith("GRS_ITEM_UI_ICON") )
                {
                    // Cuts from the last ".png" onward, so "Icons/fire.png" becomes "Icons/fire".
                    // A link without ".png" makes Substring throw, which ends the parse through
                    // the constructor's catch.
                    levelResource.iconLink = resourceLink.Substring(0, resourceLink.LastIndexOf(".png"));
                    continue;
                }

                if ( levelResource.attackTemplate == null
                    && resourceId.StartsWith("GRS_ITEM_VFX_ATT"))
                {
                    levelResource.attackTemplate = resourceLink;
                    continue;
                }

                if ( levelResource.projectileTemplate == null
                    && resourceId.StartsWith("GRS_ITEM_VFX_PROJ") )
                {
                    levelResource.projectileTemplate = resourceLink;
                    continue;
                }

                if( levelResource.hitTemplate == null
                    && resourceId.StartsWith("GRS_ITEM_VFX_HIT") )
                {
                    levelResource.hitTemplate = resourceLink;
                    continue;
                }
            }
        }

        private void LogError(string msg)
        {
            UniversalLogger.LogError(msg);
        }
    }
}
