using LumenWorks.Framework.IO.Csv;

namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// All values are public static float fields rather than const, so they can be reassigned at
    /// run time and callers read the current value each time. Counts, lengths, ranks and
    /// percentages are all floats too, so callers needing whole numbers must convert them.
    /// </summary>
    public static class GameDefinitions
    {
        /// <summary>
        /// Setting 01 is 0, while settings 02 to 32 step by 100 from 200 to 3200. Setting n is n *
        /// 100 for every n from 2 up, but not for 1.
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_01 = 0;

		/// <summary>
		/// This is the max length of the introduction message of a guild when it's created (message that appears on the request popup).
		/// </summary>
        public static float DEF_GENERAL_MAX_GUILDFORT_INTRO_MESSAGE_LENGTH = 100.0f;

        public static float DEF_GENERAL_REPEAT_ATTACK_INSTRUCTION_TIME = 5.0f;

        /// <summary>
        /// 48 hours is two days.
        /// </summary>
        public static float DEF_GENERAL_RETURN_NOTIFICATION_DELAY_HOURS = 48;

        public static float DEF_GENERAL_BUILD_REPAIR_NO_SHOW_DMG_PERCENT = 50.0f;

        public static float DEF_GENERAL_CHAT_MESSAGE_LENGTH = 250;

        /// <summary>
        /// (future) credits given back when you click and cancel a train in progress
        /// </summary>
        public static float DEF_BUILD_TRAIN_CANCEL_RETURN_PERCENT = 100;

        /// <summary>
        /// At 50 percent, cancelling a build or upgrade that cost 1000 returns 500.
        /// </summary>
        public static float DEF_BUILD_BUILD_UPGRADE_CANCEL_RETURN_PERCENT = 50;

        public static float DEF_BUILD_SPELLORB_CANCEL_RETURN_PERCENT = 50;


        /// <summary>
        /// Low ammo notification
        /// </summary>
        public static float DEF_BUILD_LOW_AMMO_LIMIT_PERCENT = 10;

		/// <summary>
		/// Max number of guardians a player can have
		/// </summary>
		public static float DEF_GENERAL_RELIC_MAX_GUARDIAN_RELIC_COUNT = 999;
        
		//Speed up crystal req
        public static float DEF_ITEM_RESOURCES_SPEED_UP_CRYSTAL_COST_1_MIN = 1;
        /// <summary>
        /// The price per unit of time falls as the bracket grows. Sixty 1-minute speed-ups would
        /// cost 60, but an hour costs 21. A week is 168 hours, which would be 3528 at the hourly
        /// price, but costs 1050.
        /// </summary>
        public static float DEF_ITEM_RESOURCES_SPEED_UP_CRYSTAL_COST_1_HOUR = 21;
        public static float DEF_ITEM_RESOURCES_SPEED_UP_CRYSTAL_COST_24_HOURS = 273;
        public static float DEF_ITEM_RESOURCES_SPEED_UP_CRYSTAL_COST_1_WEEK = 1050;
        /// <summary>
        /// Each tenfold step in amount raises the price about five times (1, 5, 26, 131, 630,
        /// 3150). So 100 resources cost 1 crystal, while 10,000,000 cost 3150 instead of 100,000.
        /// </summary>
        public static float DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_100 = 1;
        public static float DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_1000 = 5;
        public static float DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_10000 = 26;
        public static float DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_100000 = 131;
        public static float DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_1000000 = 630;
        public static float DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_10000000 = 3150;

		//Rainbow Essence 
        public static float DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_1 = 1;
        /// <summary>
        /// These are the same six prices as the resource ladder, shifted down two powers of ten. 10
        /// essence costs 5, the same as 1000 resources.
        /// </summary>
        public static float DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_10 = 5;
        public static float DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_100 = 26;
        public static float DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_1000 = 131;
        public static float DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_10000 = 630;
        public static float DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_100000 = 3150;

        /// <summary>
		/// Limit of the rewards of friend invitation
        /// </summary>
        public static float DEF_SOCIAL_FB_ACCEPT_INV_REWARD_YOU_MAX = 10;

        public static float DEF_SOCIAL_PC_ACCEPT_INV_REWARD_YOU_MAX = 5;

        public static float DEF_SOCIAL_FB_ACCEPT_INV_REWARD_FRIEND_MAX = 1;

        public static float DEF_SOCIAL_PC_ACCEPT_INV_REWARD_FRIEND_MAX = 5;

        /// <summary>
        /// If each MAX counts rewarded invites, the FB inviter can earn at most 10 * 10 = 100
        /// crystals from invites, and the PC inviter 5 * 10 = 50.
        /// </summary>
        public static float DEF_SOCIAL_FB_ACCEPT_INV_REWARD_YOU_CRYSTAL_COUNT = 10;

        public static float DEF_SOCIAL_PC_ACCEPT_INV_REWARD_YOU_CRYSTAL_COUNT = 10;

        public static float DEF_SOCIAL_FB_ACCEPT_INV_REWARD_FRIEND_CRYSTAL_COUNT = 20;

        public static float DEF_SOCIAL_PC_ACCEPT_INV_REWARD_FRIEND_CRYSTAL_COUNT = 10;

        /// <summary>
        /// Cooldown between troops donation requests.
        /// </summary>
        public static float DEF_GUILD_GUILD_TROOP_REQUEST_COOLDOWN = 15 * 60;

        /// <summary>
        /// How many troop doation can a guild member have
        /// </summary>
        public static float DEF_GUILD_MAX_TROOP_DONATION_COUNT = 5;

        /// <summary>
        /// Max guild member count
        /// </summary>
        public static float DEF_GUILD_MAX_SIZE = 50;

		/// <summary>
        /// Guild creation cost
		/// </summary>
        public static float DEF_GUILD_CREATE_COST = 35000;

        /// <summary>
        /// How many troop capacity increment donations can a guild member have.
        /// </summary>
        public static float DEF_GUILD_MAX_TROOP_CAPACITY_DONATION_COUNT = 15;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_02 = 200;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_03 = 300;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_04 = 400;

		/// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
		/// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_05 = 500;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_06 = 600;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_07 = 700;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_08 = 800;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_09 = 900;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_10 = 1000;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_11 = 1100;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_12 = 1200;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_13 = 1300;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_14 = 1400;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_15 = 1500;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_16 = 1600;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_17 = 1700;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_18 = 1800;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_19 = 1900;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_20 = 2000;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_21 = 2100;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_22 = 2200;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_23 = 2300;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_24 = 2400;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_25 = 2500;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_26 = 2600;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_27 = 2700;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_28 = 2800;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_29 = 2900;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_30 = 3000;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_31 = 3100;

        /// <summary>
        /// when player trys to join or browse guild, show (slider min rating value)*setting(n) rating guilds first
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_32 = 3200;


        /// <summary>
        /// This count matches the 32 settings numbered 01 to 32 above. Keep the two in step when
        /// adding or removing a setting.
        /// </summary>
        public static float DEF_GUILD_JOIN_MIN_RATING_SETTING_COUNT = 32;

        /// <summary>
        /// Crest count in client atlases.
        /// </summary>
        public static float DEF_GUILD_CREST_COUNT = 50;

        /// <summary>
        /// Maximum char count of guild join forced request leave message
        /// </summary>
        public static float DEF_GENERAL_REQUEST_MESSAGE_LENGTH = 50;


        /// <summary>
        /// The three tutorial parts together give 160 crystals.
        /// </summary>
        public static float DEF_TUTORIAL_PART_1_REWARD_CRYSTAL_COUNT = 25;
        public static float DEF_TUTORIAL_PART_2_REWARD_CRYSTAL_COUNT = 35;
        public static float DEF_TUTORIAL_PART_3_REWARD_CRYSTAL_COUNT = 100;

		/// <summary>
		/// Timer multiplier for guild help request
		/// </summary>
		public static float DEF_GUILD_REQUEST_TIMER_MULTIPLIER = 9.5f;

		/// <summary>
		/// The amount of initial crystals for every player.
		/// </summary>
		public static float DEF_PLAYER_STARTING_CRYSTALS = 500;

		/// <summary>
		/// The amount of initial gold for every player.
		/// </summary>
		public static float DEF_PLAYER_STARTING_GOLDDUST = 1800;

		/// <summary>
		/// The amount of initial essence for every player.
		/// </summary>
		public static float DEF_PLAYER_STARTING_ESSENCE = 1800;

		/// <summary>
		/// Events: Immunity for first week
		/// Initial Immunity is the Spell Immunity meant for new players indicated by a label Freshman and have a unique name, visual effect, description, and icon.
		/// </summary>
		/// <remarks>
		/// Initial Immunity (6.5.1): The spell immunity has been changed to a unique immunity only available to new players indicated by the Freshman label.
		///</remarks>
		public static float DEF_PLAYER_FRESHMAN_IMMUNITY_SPELL_LEVEL = 1;
        public static float DEF_PLAYER_FRESHMAN_IMMUNITY_START_LEVEL = 2;

        /// <summary>
        /// Max player name length
        /// </summary>
        public static float DEF_GENERAL_MAX_PLAYER_NAME_MESSAGE_LENGTH = 15;
        /// <summary>
        /// Player names must fall between this minimum of 2 and the maximum of 15 above.
        /// </summary>
        public static float DEF_GENERAL_MIN_PLAYER_NAME_MESSAGE_LENGTH = 2;

        /// <summary>
        /// Max loot amount vs tree of life
        /// </summary>
        public static float DEF_PLAYER_BATTLE_MAX_RES_PRODUCE_STEAL_PERCENT = 60;
        /// <summary>
        /// If the cap applies to the percentage result, 30% of a 1,000,000 storage is 300,000,
        /// which is cut to 257,400. The cap starts to bind at 858,000 stored.
        /// </summary>
        public static float DEF_PLAYER_BATTLE_MAX_RES_STORAGE_STEAL_PERCENT = 30;
        public static float DEF_PLAYER_BATTLE_MAX_RES_STORAGE_STEAL_AMT = 257400;
		/// <summary>
		/// Limit Loot resources until target player Tree of Life level X 
		/// </summary>
        public static float DEF_PLAYER_BATTLE_MAX_TREE_OF_LIFE_STEAL_PERCENT = 100;

        /// <summary>
        /// Max loot amount vs tree of life - esence
        /// </summary>
        public static float DEF_PLAYER_BATTLE_MAX_RES_PRODUCE_STEAL_PERCENT_RAINBOW_ESSENCE = 90;
        /// <summary>
        /// With 6% of storage and a 5900 cap, the cap starts to bind at about 98,333 stored
        /// essence.
        /// </summary>
        public static float DEF_PLAYER_BATTLE_MAX_RES_STORAGE_STEAL_PERCENT_RAINBOW_ESSENCE = 6;
        public static float DEF_PLAYER_BATTLE_MAX_RES_STORAGE_STEAL_AMT_RAINBOW_ESSENCE = 5900;
        
        /// <summary>
        /// The first immunity pairs 40% damage with 1 star, and the second pairs 90% with 3 stars.
        /// Both use spell level 1.
        /// </summary>
        public static float DEF_PLAYER_BATTLE_FIRST_IMMUNITY_ACTIVATE_DMG_PERCENT = 40;
        public static float DEF_PLAYER_BATTLE_SECOND_IMMUNITY_ACTIVATE_DMG_PERCENT = 90;
        public static float DEF_PLAYER_BATTLE_FIRST_IMMUNITY_ACTIVATE_STAR_COUNT = 1;
        public static float DEF_PLAYER_BATTLE_SECOND_IMMUNITY_ACTIVATE_STAR_COUNT = 3;
        public static float DEF_PLAYER_BATTLE_FIRST_IMMUNITY_ACTIVATE_SPELL_LEVEL = 1;
        public static float DEF_PLAYER_BATTLE_SECOND_IMMUNITY_ACTIVATE_SPELL_LEVEL = 1;
        public static float DEF_PLAYER_BATTLE_RATING_DIFF_WIN_EXPECT = 1600;
        public static float DEF_PLAYER_BATTLE_RATING_DIFF_WIN_EXPECT_RATIO = 4;
        public static float DEF_PLAYER_BATTLE_NEXT_RANGE_SEARCH_PERCENT = 35;
        public static float DEF_PLAYER_BATTLE_CURR_RANGE_SEARCH_PERCENT = 50;
        public static float DEF_PLAYER_BATTLE_PREV_RANGE_SEARCH_PERCENT = 35;
        //Search target weight
        public static float DEF_PLAYER_BATTLE_TREEOFLIFE_SEARCH_WEIGHT_PERCENT = 20;
        /// <summary>
        /// The two search weights add up to 100 (20 + 80). Change them together.
        /// </summary>
        public static float DEF_PLAYER_BATTLE_RATING_SEARCH_WEIGHT_PERCENT = 80;
        /// <summary>
        /// 24 * 60 * 60 = 86400, one day counted in seconds.
        /// </summary>
        public static float DEF_PLAYER_BATTLE_RATING_SEARCH_COOLDOWN = 24 * 60 * 60;
        public static float DEF_PLAYER_BATTLE_RATING_LIMIT_NO_IMMUNITY = 3200;
        // This is the max rating difference allowed between the attacker and defender when finding a match.
        public static float DEF_PLAYER_BATTLE_RATING_MATCHFIND_MAX = 3799;
        public static float DEF_PLAYER_BATTLE_CHAR_DROP_SPECTRE_MAX_CAPACITY = 5;
        public static float DEF_PLAYER_BATTLE_CHARHERO_DROP_SPECTRE_MAX_CAPACITY = 25;
        public static float DEF_PLAYER_BATTLE_SHOW_TOP_00 = 100;

        /// <summary>
        /// Rank reward - check the DB code as well.
        /// </summary>
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_01_CRYSTAL_COUNT = 2000;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_02_CRYSTAL_COUNT = 1500;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_03_CRYSTAL_COUNT = 1000;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_04_CRYSTAL_COUNT = 750;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_05_CRYSTAL_COUNT = 600;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_06_CRYSTAL_COUNT = 500;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_01_MIN_RANK = 1;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_02_MIN_RANK = 2;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_03_MIN_RANK = 3;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_04_MIN_RANK = 4;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_05_MIN_RANK = 5;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_06_MIN_RANK = 6;
        //Local league reward
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_01_CRYSTAL_COUNT = 1000;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_02_CRYSTAL_COUNT = 750;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_03_CRYSTAL_COUNT = 500;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_04_CRYSTAL_COUNT = 375;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_05_CRYSTAL_COUNT = 300;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_06_CRYSTAL_COUNT = 250;

        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_07_CRYSTAL_COUNT = 400;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_08_CRYSTAL_COUNT = 300;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_09_CRYSTAL_COUNT = 250;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_07_MIN_RANK = 7;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_08_MIN_RANK = 8;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_09_MIN_RANK = 9;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_07_CRYSTAL_COUNT = 200;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_08_CRYSTAL_COUNT = 150;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_09_CRYSTAL_COUNT = 125;

        /// <summary>
        /// Daily reward
        /// </summary>
        public static float DEF_PLAYER_DAILY_LEAGUE_REWARD_SIZE_MAX = 3;
        public static float DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_01_MIN_RANK = 1;
        public static float DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_02_MIN_RANK = 2;
        public static float DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_03_MIN_RANK = 3;
        public static float DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_01_CRYSTAL_COUNT = 100;
        public static float DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_02_CRYSTAL_COUNT = 50;
        public static float DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_03_CRYSTAL_COUNT = 25;

        /// <summary>
        /// Weekly reward
        /// </summary>
        public static float DEF_PLAYER_WEEKLY_LEAGUE_REWARD_SIZE_MAX = 10;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_01_MIN_RANK = 1;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_02_MIN_RANK = 2;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_03_MIN_RANK = 3;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_04_MIN_RANK = 4;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_05_MIN_RANK = 5;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_01_CRYSTAL_COUNT = 500;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_02_CRYSTAL_COUNT = 400;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_03_CRYSTAL_COUNT = 300;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_04_CRYSTAL_COUNT = 200;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_05_CRYSTAL_COUNT = 150;

        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_06_MIN_RANK = 6;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_07_MIN_RANK = 7;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_08_MIN_RANK = 8;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_09_MIN_RANK = 9;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_10_MIN_RANK = 10;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_06_CRYSTAL_COUNT = 100;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_07_CRYSTAL_COUNT = 80;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_08_CRYSTAL_COUNT = 60;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_09_CRYSTAL_COUNT = 40;
        public static float DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_10_CRYSTAL_COUNT = 20;

        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_10_MIN_RANK = 10;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_11_MIN_RANK = 11;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_12_MIN_RANK = 26;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_13_MIN_RANK = 51;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_14_MIN_RANK = 76;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_10_CRYSTAL_COUNT = 200;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_11_CRYSTAL_COUNT = 150;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_12_CRYSTAL_COUNT = 100;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_13_CRYSTAL_COUNT = 50;
        public static float DEF_PLAYER_BATTLE_RANKING_PRIZE_14_CRYSTAL_COUNT = 25;
        //Local league reward
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_10_CRYSTAL_COUNT = 100;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_11_CRYSTAL_COUNT = 75;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_12_CRYSTAL_COUNT = 50;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_13_CRYSTAL_COUNT = 25;
        public static float DEF_PLAYER_LOCAL_RANKING_PRIZE_14_CRYSTAL_COUNT = 10;
    }
}
