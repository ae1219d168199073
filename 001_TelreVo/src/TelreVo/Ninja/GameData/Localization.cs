/*
 * Serves localized strings for the selected language and turns game enums into their display text.
 * SetLanguage, which the constructor also calls, records the language, saves its short code to
 * Preferences, and loads a LanguageDB asset whose data array is indexed by eLocalizationId. Every
 * other Get overload maps its argument to an eLocalizationId and ends in Get(eLocalizationId),
 * returning "UNDEF" for values it has no case for. GetUnlockRequiredMessage fills those strings
 * with requirement values.
 */
using System;
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo.Ninja.GameData
{
    public class Localization
    {
        private LanguageDB langData = null;
        /// <summary>
        /// Full culture codes indexed by eLanguages. The array is sized to COUNT, so only the six
        /// real languages have slots; the constructor fills them.
        /// </summary>
        private string[] mLanguageCodes = new string[(int)eLanguages.COUNT];
        public enum eLanguages
        {
            ENG = 0,
            JPN,
            KOR,
            CHN,
			TWN,
			IND,
            COUNT,
            // Other names the code uses; ToString (the asset path) gives the first name. No
            // language file is Thai, so no language equals Thai.
            ENGLISH = ENG,
            LANG_EN = ENG,
            JAPANESE = JPN,
            KOREAN = KOR,
            SIMPLIFIED_CHINESE = CHN,
            TRADITIONAL_CHINESE = TWN,
            INDONESIA = IND,
            Thai = COUNT,
        }

        private eLanguages mLanguage;
        /// <summary>
        /// The culture table is filled before SetLanguage runs. SetLanguage itself uses the static
        /// GetLanguageCode, not this table, so constructing an instance also writes the preference.
        /// </summary>
        public Localization(eLanguages language)
        {
            mLanguageCodes[(int)eLanguages.KOR] = "ko-KR";	// Korean
            mLanguageCodes[(int)eLanguages.JPN] = "ja-JP";	// Japanese
            mLanguageCodes[(int)eLanguages.ENG] = "en-US";	// English
            mLanguageCodes[(int)eLanguages.CHN] = "zh-CN";	// Chineese
            mLanguageCodes[(int)eLanguages.TWN] = "zh-TW";	// Taiwan
            mLanguageCodes[(int)eLanguages.IND] = "id-ID";  // Indonesia

            this.mLanguage = language;
            SetLanguage(mLanguage);
        }

        public eLanguages Language
        {
            get { return mLanguage; }
        }

        public string DeviceCountryCode { get; private set; }

        public void SetDeviceCountryCode(string countryCode)
        {
            DeviceCountryCode = countryCode;
        }

        public void SetLanguage(eLanguages language)
        {
            // mLanguage is set before the load, so Language reports the new value even if the
            // asset fails to load.
            mLanguage = language;
            // The short code from the static GetLanguageCode goes to Preferences, e.g. "ja" for
            // JPN, while the instance GetLanguageCode returns "ja-JP".
            Preferences.Instance.Set(Preferences.ePreferences.language, GetLanguageCode(language));
            // The old database reference is dropped before Resources.UnloadUnusedAssets, so that
            // asset can be freed before the next one loads.
            if (langData != null)
            {
                langData = null;
               Resources.UnloadUnusedAssets();
            }

            UniversalLogger.LogInfo("Loading language resource data " + language.ToString());
            // The path uses the enum name, so JPN gives "Languages/_JPN". If no LanguageDB is
            // found there, the as cast leaves langData null, and later Get(eLocalizationId) calls
            // on in-range ids throw NullReferenceException.
            langData = Resources.Load("Languages/_" + language.ToString(), typeof(LanguageDB)) as LanguageDB;
        }

        /// <summary>
        /// Every value without its own case, ENG and COUNT included, maps to "en-US". The others
        /// get a bare language code or a code with a region, which does not always match the
        /// constructor's table.
        /// </summary>
        public static string GetLanguageCode(eLanguages lang)
        {
            switch (lang)
            {
                case eLanguages.JPN:
                    return "ja";

                case eLanguages.KOR:
                    return "ko";

                case eLanguages.CHN:
                    return "zh-CN";

                case eLanguages.TWN:
                    return "zh-TW";

                case eLanguages.IND:
                    return "id";

                default:
                    return "en-US";
            }
        }

        public string Get(eLocalizationId id)
        {
            // Ids outside 0 to 3273 give "UNDEF"; an id inside that range indexes langData.data
            // directly, with no check against the array's length.
            if ((int)id >= 0 && (int)id < 3274)
            {
                return langData.data[(int)id];
            }
            else
            {
                return "UNDEF";
            }
        }

        public string Get(string id)
        {
            try
            {
                // Enum.Parse also accepts numeric text, so "5" reads as the id with value 5, while
                // null, empty or unknown names throw and give "UNDEF". The catch also covers the
                // nested Get, so a failure there ends in "UNDEF" rather than an exception.
                eLocalizationId l = (eLocalizationId)Enum.Parse(typeof(eLocalizationId), id);
                return Get(l);
            }
            catch (Exception)
            {
                return "UNDEF";
            }
        }

        /// <summary>
        /// Only the three listed map modes have names; any other value gives "UNDEF".
        /// </summary>
        public string Get(eMapModeId id)
        {
            switch (id)
            {
                case eMapModeId.LMT_NORMAL:
                    return Get(eLocalizationId.MSG_NAME_LMT_NORMAL);

                case eMapModeId.LMT_HEROIC:
                    return Get(eLocalizationId.MSG_NAME_LMT_HEROIC);

                case eMapModeId.LMT_LEGENDARY:
                    return Get(eLocalizationId.MSG_NAME_LMT_LEGENDARY);

                default:
                    return "UNDEF";
            }
        }

        /// <summary>
        /// Several entity types share one message: CTY_CHAR_MELEE and CTY_NPC_ENEMY_MELEE use the
        /// same melee text, and CTY_NULL and CTY_CHARHERO_MELEE use the same hero melee text.
        /// </summary>
        public string Get(eEntityTypeId id)
        {
            switch (id)
            {
                case eEntityTypeId.BTY_DEF_GENERAL:
                    return Get(eLocalizationId.MSG_GEN_PREFER_DEF_GENERAL);

                case eEntityTypeId.BTY_DEF_BASE:
                    return Get(eLocalizationId.MSG_GEN_PREFER_DEF_BASE);

                case eEntityTypeId.BTY_DEF_TRAP:
                    return Get(eLocalizationId.MSG_NAME_BTY_DEF_TRAP);

                case eEntityTypeId.BTY_RES_GENERAL:
                    return Get(eLocalizationId.MSG_GEN_PREFER_RES_GENERAL);

                case eEntityTypeId.BTY_RES_FAIRY:
                    return Get(eLocalizationId.MSG_NAME_BTY_RES_FAIRY);

                case eEntityTypeId.BTY_ARM_GENERAL:
                    return Get(eLocalizationId.MSG_NAME_BTY_ARM_GENERAL);

                case eEntityTypeId.BTY_ARM_LAB:
                    return Get(eLocalizationId.MSG_NAME_BTY_ARM_LAB);

                case eEntityTypeId.BTY_ARM_SPELL:
                    return Get(eLocalizationId.MSG_NAME_BTY_ARM_SPELL);

                case eEntityTypeId.BTY_ARM_HERO:
                    return Get(eLocalizationId.MSG_NAME_BTY_ARM_HERO);

                case eEntityTypeId.BTY_ARM_TREEOFLIFE:
                    return Get(eLocalizationId.MSG_NAME_BTY_ARM_TREEOFLIFE);

                case eEntityTypeId.BTY_ARM_GUILDFORT:
                    return Get(eLocalizationId.MSG_NAME_BTY_ARM_GUILDFORT);

                case eEntityTypeId.BTY_ARM_HEROPORTAL:
                    return Get(eLocalizationId.MSG_NAME_BTY_ARM_HEROPORTAL);

                #region Ranged

                case eEntityTypeId.BTY_OPP_ARM_CENTRAL:
                    return Get(eLocalizationId.MSG_NAME_BTY_OPP_ARM_CENTRAL);

                case eEntityTypeId.BTY_OPP_ARM_HUT:
                    return Get(eLocalizationId.MSG_NAME_BTY_OPP_ARM_HUT);

                #endregion Ranged

                case eEntityTypeId.BTY_OBS_DECO:
                    return Get(eLocalizationId.MSG_NAME_BTY_OBS_DECO);

                case eEntityTypeId.BTY_OBS_OBS:
                    return Get(eLocalizationId.MSG_NAME_BTY_OBS_OBS);

                case eEntityTypeId.BTY_OBS_TOMB:
                    return Get(eLocalizationId.MSG_NAME_BTY_OBS_TOMB);

                case eEntityTypeId.CTY_NULL:
                    return Get(eLocalizationId.MSG_GEN_PREFER_CHAR_HERO_MELEE);

                case eEntityTypeId.CTY_CHAR_MELEE:
                    return Get(eLocalizationId.MSG_GEN_PREFER_CHAR_MELEE);

                case eEntityTypeId.CTY_CHAR_RANGE:
                    return Get(eLocalizationId.MSG_GEN_PREFER_CHAR_RANGE);

                case eEntityTypeId.CTY_NPC_FAIRY:
                    return Get(eLocalizationId.MSG_NAME_CBS_CHAR_NPC_FAIRY);

                case eEntityTypeId.CTY_NPC_VILLAGER:
                    return Get(eLocalizationId.MSG_NAME_CBS_CHAR_NPC_PIG);

                case eEntityTypeId.CTY_NPC_ENEMY_MELEE:
                    return Get(eLocalizationId.MSG_GEN_PREFER_CHAR_MELEE);

                case eEntityTypeId.CTY_CHARHERO_MELEE:
                    return Get(eLocalizationId.MSG_GEN_PREFER_CHAR_HERO_MELEE);

                case eEntityTypeId.CTY_CHARHERO_RANGE:
                    return Get(eLocalizationId.MSG_GEN_PREFER_CHAR_HERO_RANGE);

                default:
                    return "UNDEF";
            }
        }

        /// <summary>
        /// Item types without a case below give "UNDEF".
        /// </summary>
        public string Get(eItemTypeId id)
        {
            switch (id)
            {
                case eItemTypeId.ITY_US_CURRENCY:
                    return Get(eLocalizationId.MSG_NAME_ITY_US_CURRENCY);

                case eItemTypeId.ITY_GOLD_DUST:
                    return Get(eLocalizationId.MSG_NAME_ITY_GOLD_DUST);

                case eItemTypeId.ITY_ESSENCE:
                    return Get(eLocalizationId.MSG_NAME_ITY_ESSENCE);

                case eItemTypeId.ITY_CRYSTAL:
                    return Get(eLocalizationId.MSG_NAME_ITY_CRYSTAL);

                case eItemTypeId.ITY_AMMO:
                    return Get(eLocalizationId.MSG_NAME_ITY_AMMO);

                case eItemTypeId.ITY_CHAR:
                    return Get(eLocalizationId.MSG_NAME_ITY_CHAR);

                case eItemTypeId.ITY_BUILD:
                    return Get(eLocalizationId.MSG_NAME_ITY_BUILD);

                case eItemTypeId.ITY_SPELL:
                    return Get(eLocalizationId.MSG_NAME_ITY_SPELL);

                case eItemTypeId.ITY_RELIC:
                    return Get(eLocalizationId.MSG_NAME_ITY_RELIC);

                case eItemTypeId.ITY_RAINBOWESSENCE:
                    return Get(eLocalizationId.MSG_NAME_ITY_RAINBOWESSENCE);

                case eItemTypeId.ITY_PLAYER_BASE:
                    return Get(eLocalizationId.MSG_NAME_ITY_PLAYER_BASE);

                case eItemTypeId.ITY_XP:
                    return Get(eLocalizationId.MSG_NAME_ITY_XP);

                case eItemTypeId.ITY_RATING:
                    return Get(eLocalizationId.MSG_NAME_ITY_RATING);

                case eItemTypeId.ITY_REWARD_PACK:
                    return Get(eLocalizationId.MSG_NAME_ITY_REWARD_PACK);


                case eItemTypeId.ITY_TROPHY_CONQUEST:
                    return Get(eLocalizationId.MSG_NAME_ITY_TROPHY_CONQUEST);


                default:
                    return "UNDEF";
            }
        }

        /// <summary>
        /// Goes through the enum's name, so a title is shown only if eLocalizationId has a matching
        /// MSG_NAME_ entry.
        /// </summary>
        public string Get( ePlayerTitleId title_id )
        {
            return GetTitleName( title_id.ToString() );
        }

        /// <summary>
        /// A null or empty id gives the default title. Otherwise the message name is "MSG_NAME_"
        /// plus the id, so "X" looks up MSG_NAME_X, and any name missing from eLocalizationId ends
        /// in "UNDEF".
        /// </summary>
        public string GetTitleName(string title_id_str)
        {
            if ( string.IsNullOrEmpty(title_id_str) )
            {
                return Get( eLocalizationId.MSG_NAME_TBS_DEFAULT_TITLE );
            }

            return Get( "MSG_NAME_" + title_id_str );
        }

        /// <summary>
        /// The three property overloads only take unlockReqType and unlockReqValue from their
        /// argument and share the formatter below.
        /// </summary>
        public string GetUnlockRequiredMessage(BuildingLevelProperties prop)
        {
            return GetUnlockRequiredMessage(prop.unlockReqType, prop.unlockReqValue);
        }

        public string GetUnlockRequiredMessage(CharacterRequireProperties prop)
        {
            return GetUnlockRequiredMessage(prop.unlockReqType, prop.unlockReqValue);
        }

        public string GetUnlockRequiredMessage(RewardPackItem prop)
        {
            return GetUnlockRequiredMessage(prop.unlockReqType, prop.unlockReqValue);
        }

        /// <summary>
        /// Each case fetches a localized template and fills {0} with the required value and, in all
        /// but the player-level case, {1} with the localized name of the building or stat. msg
        /// starts empty, so a type without a case returns the empty string.
        /// </summary>
        public string GetUnlockRequiredMessage(UnlockRequireType unlockReqType, int unlockReqValue)
        {
            string msg = string.Empty;
            switch (unlockReqType)
            {
                case UnlockRequireType.URT_TREELIFELV:
                    {
                        string locMsg = Get(eLocalizationId.MSG_GEN_REQUIRED_TREEOFLIFE_LEVEL);
                        // With value 5 and a template of "{1} level {0}", the result reads as the
                        // tree's localized name followed by "level 5".
                        msg = string.Format(locMsg, unlockReqValue, Get(eLocalizationId.MSG_NAME_BBS_TREE_OF_LIFE));
                    }
                    break;

                case UnlockRequireType.URT_PLAYERLV:
                    {
                        string locMsg = Get(eLocalizationId.MSG_GEN_REQUIRED_EXP_LEVEL);
                        // Only one argument is passed here, so a {1} in this template would make
                        // string.Format throw FormatException.
                        msg = string.Format(locMsg, unlockReqValue);
                    }
                    break;

                case UnlockRequireType.URT_RESEARCHLABLV:
                    {
                        string locMsg = Get(eLocalizationId.MSG_GEN_REQUIRED_RESEARCHLAB_LEVEL);
                        msg = string.Format(locMsg, unlockReqValue, Get(eLocalizationId.MSG_NAME_BBS_RESEARCH_LAB));
                    }
                    break;

                case UnlockRequireType.URT_SPELLFORGELV:
                    {
                        string locMsg = Get(eLocalizationId.MSG_GEN_REQUIRED_SPELL_FORGE_LEVEL);
                        msg = string.Format(locMsg, unlockReqValue, Get(eLocalizationId.MSG_NAME_BBS_SPELL_FORGE));
                    }
                    break;

                case UnlockRequireType.URT_PLAYERRATING:
                    {
                        string locMsg = Get(eLocalizationId.MSG_GEN_REQUIRED_PLAYERRATING_LEVEL);
                        msg = string.Format(locMsg, unlockReqValue, Get(eLocalizationId.MSG_NAME_ITY_RATING));
                    }
                    break;

                case UnlockRequireType.URT_HEROPORTALLV:
                    {
                        string locMsg = Get(eLocalizationId.MSG_GEN_REQUIRED_HERO_PORTAL_LEVEL);
                        msg = string.Format(locMsg, unlockReqValue, Get(eLocalizationId.MSG_NAME_BBS_HERO_PORTAL));
                    }
                    break;

                case UnlockRequireType.URT_GUILDFORTLV:
                    {
                        string locMsg = Get(eLocalizationId.MSG_GEN_REQUIRED_GUILDFORT_LEVEL);
                        msg = string.Format(locMsg, unlockReqValue, Get(eLocalizationId.MSG_NAME_BBS_GUILD_FORT));
                    }
                    break;
            }
            return msg;
        }

        /// <summary>
        /// Gives each real language its name in the current language; COUNT, and so Thai, gives an
        /// empty string rather than "UNDEF".
        /// </summary>
        public string Get(eLanguages lang)
        {
            switch (lang)
            {
                case eLanguages.ENG:
                    return Get(eLocalizationId.MSG_GEN_LANGUAGE_ENG);

                case eLanguages.JPN:
                    return Get(eLocalizationId.MSG_GEN_LANGUAGE_JPN);

                case eLanguages.KOR:
                    return Get(eLocalizationId.MSG_GEN_LANGUAGE_KOR);

                case eLanguages.CHN:
                    return Get(eLocalizationId.MSG_GEN_LANGUAGE_CHN);

                case eLanguages.TWN:
                    return Get(eLocalizationId.MSG_GEN_LANGUAGE_TWN);

                case eLanguages.IND:
                    return Get(eLocalizationId.MSG_GEN_LANGUAGE_IND);

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Returns the full culture code from the constructor's table, e.g. "ja-JP". A language of
        /// COUNT indexes past the table's six slots and throws.
        /// </summary>
        public string GetLanguageCode()
        {
            return mLanguageCodes[(int)mLanguage];
        }
    }
}
