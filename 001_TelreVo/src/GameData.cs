/*
 * Holds the game's CSV tables as text assets and parses them into one shared Data object, reached
 * through the static Instance. Awake registers the first component as the singleton and resolves
 * the language at once, while Load must be called later to build every other table; calls to Load
 * after the first return immediately. Each Init method turns one or more TextAssets into strings
 * and passes them to a table constructor, storing the result on data. After the spell tables are
 * built, InitSpellData strips hit effects from plain single-target melee spells, so ResourceData
 * has to be loaded before it.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.GameData;

public class GameData : MonoBehaviour 
{	
	public TextAsset buildingDataTable;
    public TextAsset buildingFunctionTable;
    public TextAsset buildingRequireDataTable;
    public TextAsset characterDataTable;
    public TextAsset characterFunctionTable;
    public TextAsset characterRequireTable;
    public TextAsset shopTable;
    public TextAsset spellDataTable;
    public TextAsset spellFunctionTable;
    public TextAsset spellRequireTable;
    public TextAsset buildingTreeTable;
    public TextAsset playerBattleRatingTable;
    public TextAsset playerLevelTable;
    public TextAsset gameResourceTable;
    public TextAsset progressionTable;
    public TextAsset progressionFunctionTable;
    public TextAsset matchCostTable;
    public TextAsset progressionRequireTable;
    public TextAsset relicDataTable;
    public TextAsset relicCollectionDataTable;
    public TextAsset gameRewardPackDataTable;
    public TextAsset gameDailyRewardDataTable;
    public TextAsset gameDefinitionTable;
    public TextAsset playerAchievementTable;
    public TextAsset playerAchievementCategoryTable;
    public TextAsset playerAchievementBaseTable;
    public TextAsset playerAchievementTypeTable;
	public TextAsset playerTitleTable;
    public TextAsset playerMissionTable;
    public TextAsset repopPackDataTable;
    public TextAsset gameHelpTable;
    
    public GameAnimationMeta gameAnimationMeta;
    public AnimationExtractSpeedMeta animationExtractSpeedMeta;
    public VFXResource vfxResource;
    public SFXResource sfxResource;
    
    public ProfanityDB profanityChecker;
    /// <summary>
    /// Created with six slots, and InitLanguage can choose among six languages.
    /// </summary>
    public Font[] langFontMapping = new Font[6];

    public bool hasDailyCheck;

    /// <summary>
    /// Adds localization, resource, achievement and help tables to the members inherited from
    /// GameDataCommon; the Init methods fill both the added and the inherited members.
    /// </summary>
    public class Data : GameDataCommon
    {
        public Localization Localization { get; set; }

        public ResourceData ResourceData { get; set; }
        
        public PlayerAchievementTypeData PlayerAchievementTypeData { get; set; }
        public PlayerAchievementCategoryData PlayerAchievementCategoryData { get; set; }
        public PlayerAchievementBaseData PlayerAchievementBaseData { get; set; }

		public HelpData HelpData { get; set; }
    }
    /// <summary>
    /// Created when the field is initialized so that Awake can set Localization on it before Load
    /// runs.
    /// </summary>
    public Data data = new Data();
    
    private static GameData sInstance = null;
    
    /// <summary>
    /// Makes Load run only once per component.
    /// </summary>
    private bool LoadedBody;
    public static GameData Instance 
    { 
        get { return sInstance; }
    }
    
    void Awake()
    {
        // Only the first instance is registered. Any later one logs an error but still finishes
        // Awake and builds its own Localization.
        if (null == sInstance) sInstance = this;
        else UniversalLogger.LogError("More than 1 instance of " + gameObject.name);
        hasDailyCheck = true;


        LoadedBody = false;
        InitLanguage();
    }
	
	public void Load() 
	{
        if (LoadedBody)
            return;
        // The flag is set before any parsing. If an Init call throws, the remaining tables are
        // skipped, and later Load calls will not retry.
        LoadedBody = true;

        // Resource data comes first because InitSpellData reads data.ResourceData to clear hit
        // templates.
        InitResourceData();
        InitBuildingData();
        InitBuildingFunction();
        InitCharacterData();
        InitShopData();
        InitSpellData();
        InitBuildingTreeData();
        InitPlayerData();
        InitProgressionData();
        InitHeroData();
        InitRewardPackData();
        InitGameDefineData();
        InitPlayerAchievementData();
        InitPlayerMissionData();
        InitRepopData();
        InitLoginReward();
		InitHelpData();
        profanityChecker.Init();
    }

    private void InitLoginReward()
    {
        data.LoginReward = new LoginReward(gameDailyRewardDataTable.ToString());
    }

    private void InitRepopData()
    {
        data.RepopPackData = new RepopData(repopPackDataTable.ToString());
    }

    private void InitPlayerMissionData()
    {
        data.PlayerMissionData = new PlayerMissionData(playerMissionTable.ToString());
    }

    private void InitPlayerAchievementData()
    {
        data.PlayerAchievementData = new PlayerAchievementData(playerAchievementTable.ToString());
        data.PlayerAchievementCategoryData = new PlayerAchievementCategoryData(playerAchievementCategoryTable.ToString());
        data.PlayerAchievementBaseData = new PlayerAchievementBaseData(playerAchievementBaseTable.ToString());
        data.PlayerAchievementTypeData = new PlayerAchievementTypeData(playerAchievementTypeTable.ToString());
    }
    private void InitGameDefineData()
    {
        // GameDefinitionData is a ScriptableObject, so it is created with CreateInstance rather
        // than a constructor, then filled from the table text.
        data.GameDefinitionData = ScriptableObject.CreateInstance(typeof(GameDefinitionData)) as GameDefinitionData;
        data.GameDefinitionData.Initialize(gameDefinitionTable.ToString());
    }

    private void InitResourceData()
    {
        data.ResourceData = new ResourceData(gameResourceTable.ToString());
    }

    private void InitBuildingTreeData()
    {
        data.BuildingTreeData = new BuildingTreeData(buildingTreeTable.ToString());
    }

    private void InitBuildingData()
    {
        data.BuildingData = new BuildingData(buildingDataTable.ToString(), buildingRequireDataTable.ToString());
    }

    private void InitBuildingFunction()
    {
        data.BuildingFunctionData = new BuildingFunctionData(buildingFunctionTable.ToString());
    }

    private void InitCharacterData()
    {
        data.CharacterData = new CharacterData(characterDataTable.ToString(), characterFunctionTable.ToString(), characterRequireTable.ToString());
    }
    
    private void InitShopData()
    {
        data.ShopData = new ShopData(shopTable.ToString());
    }
    
    private void InitSpellData()
    {
        data.SpellData = new SpellData(spellDataTable.ToString(), spellFunctionTable.ToString(), spellRequireTable.ToString());

        // Suppress VFX for all Melee attacks except for SPB_SKILL_xxx
        for (int i = 0; i < 72; ++i)
        {
            // Every integer from 0 to 71 is cast to a spell id, and the two null ids are skipped.
            eSpellId spellId = (eSpellId)i;
            if (spellId == eSpellId.NULL || spellId == eSpellId.SPB_NULL) continue;

            int maxSpellLevel = data.SpellData.GetMaxLevel(spellId);
            SpellProperties properties = data.SpellData.GetProperties(spellId);
            // Spell levels are counted from 1 up to and including the table's maximum level.
            for (int j = 1; j <= maxSpellLevel; ++j)
            {
                SpellLevelProperties levelProp = properties.GetLevelProperties(j);
                if (levelProp != null && levelProp.spellTemplate == "MeleeSpellCaster")
                {
                    // Skill spells, area melee spells with a nonzero radius, and special, boost or
                    // curse effect types keep their hit effects. Only other melee casters fall
                    // through.
                    if (spellId.ToString().Contains("SPB_SKILL") 
                        || properties.radius != 0 // not single-target meleespell
                        || properties.effectTypeName == eLocalizationId.MSG_NAME_SET_SPECIAL
						|| properties.effectTypeName == eLocalizationId.MSG_NAME_SET_BOOST
						|| properties.effectTypeName == eLocalizationId.MSG_NAME_SET_CURSE
                        )
                        continue;

                    SpellResource spellResource = data.ResourceData.GetSpellResource(spellId);
                    if (spellResource == null) continue;
                    if (spellResource != null)
                    {
                        // levelResources is indexed directly by the level number. For example,
                        // level 3 needs at least 4 entries; with fewer, an error is logged and
                        // that level keeps its template.
                        if (j < spellResource.levelResources.Count)
                            spellResource.levelResources[j].hitTemplate = null;
                        else
                            UniversalLogger.LogError("Missing SpellResource level for "+spellId.ToString());
                    }
                }
            }
        }
    }
    
    private void InitPlayerData()
    {
        data.PlayerData = new PlayerData(playerBattleRatingTable.ToString(), playerLevelTable.ToString(), playerTitleTable.ToString());
    }
    
    private void InitProgressionData()
    {
        data.ProgressionData = new ProgressionData(progressionTable.ToString(), progressionFunctionTable.ToString(), progressionRequireTable.ToString(), matchCostTable.ToString());
    }

    private void InitHeroData()
    {
        data.HeroData = new HeroData(relicDataTable.ToString(), relicCollectionDataTable.ToString());
    }

    private void InitRewardPackData()
    {
        data.RewardPackData = new RewardPackData(gameRewardPackDataTable.ToString());
    }

	private void InitHelpData()
	{
		data.HelpData = new HelpData(gameHelpTable.ToString());
	}

    private void InitLanguage()
    {
        UniversalLogger.LogInfo("Device locale " + PlayerPrefs.GetString("DR_Language"));
        UniversalLogger.LogInfo("Device country " + PlayerPrefs.GetString("DR_CountryCode"));
        // Resolved from the stored preference if one exists, otherwise from the DR_Language player
        // pref. If neither has a value, the switch default chooses English.
        string locale;
        
        //Verification for locale
        if (Preferences.Instance.HasKey(Preferences.ePreferences.language))
            locale = Preferences.Instance.Get(Preferences.ePreferences.language);
        else
            locale = PlayerPrefs.GetString("DR_Language");

        // The chosen locale is logged only in player builds.
        if (!Application.isEditor)
        {
            UniversalLogger.LogInfo("Set pref locale >> Locale "+locale);
        }

        Localization.eLanguages eLocale;
        // Only exact matches count. For example, "en-AU" or "ja-JP" fall through to the default,
        // English.
        switch (locale)
        {
            case "en-GB":
            case "en-US":
                eLocale = Localization.eLanguages.ENG;
                break;
            case "ja":
                eLocale = Localization.eLanguages.JPN;
                break;
            case "ko":
                eLocale = Localization.eLanguages.KOR;
                break;
            case "zh-CN":
				eLocale = Localization.eLanguages.CHN;
                break;
            case "zh-TW":
                eLocale = Localization.eLanguages.TWN;
                break;
            case "id":
                eLocale = Localization.eLanguages.IND;
                break;
            default:
                eLocale = Localization.eLanguages.ENG;
                break;
        }

        // Localization is built in Awake, ahead of Load, so text is available before the other
        // tables are parsed.
        data.Localization = new Localization(eLocale);

        string countryCode = PlayerPrefs.GetString("DR_CountryCode");
        // A missing or empty country code defaults to "SG".
        if (string.IsNullOrEmpty(countryCode)) 
            countryCode = "SG";

        data.Localization.SetDeviceCountryCode(countryCode);
    }
}
