/*
 * Defines the data shapes that a game client and server exchange: request types such as
 * AuthenticateUser, FindOpponent, EndBattle and the guild and channel calls, their reply types
 * carrying an OperationStatus, IsOk flag or RespondCode, and stored records such as PlayerDto,
 * UserDto and GuildDto. Almost every class is a bag of public properties with no behavior.
 * Player-made changes travel as CommandDescriptionDto entries pairing a type name with JSON text,
 * and every concrete command derives from CommandDto and carries an Id and TickExecuted. Channel
 * and inbox messages pair an int Type with a Data string that holds JSON of one of their nested
 * classes. The little logic here sizes per-mode arrays from ProgressionNode.eMode.Count, marks
 * EventDto timers as dead in place, and filters guilds with GuildInfo.IsMatchOption.
 */
using System.Collections.Generic;



namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// A player's base: the entities placed on its grid and the pending timers. No constructor
    /// creates either list, so both stay null until assigned.
    /// </summary>
    public class WorldDto : DtoBase
    {
        public List<WorldEntityDto> Entities { get; set; }
        public List<EventDto> Events { get; set; }
    }

    /// <summary>
    /// Base of WorldDto, WorldEntityDto, PlayerDto and UserDto, which all share this string Id.
    /// </summary>
    public class DtoBase {
        public string Id { get; set; }
    }

    /// <summary>
    /// One placed item in a world, located by grid cell (GridX, GridZ) and identified by asset id
    /// and type. Param holds free-form string pairs and is null unless assigned.
    /// </summary>
    public class WorldEntityDto : DtoBase
    {
        public WorldEntityState State { get; set; }
        public int Level { get; set; }
        public int GridX { get; set; }
        public int GridZ { get; set; }

        public string AssetId { get; set; }
        public string AssetType { get; set; }

        public Dictionary<string, string> Param { get; set; }

        /// <summary>
        /// Level is set to 0, which is already the int default. State is set explicitly to
        /// WorldEntityState.NULL, so a new entity never starts in any other state.
        /// </summary>
        public WorldEntityDto()
        {
            Level = 0;
            State = WorldEntityState.NULL;
        }
    }

    public class PlayerDto : DtoBase
    {
        /// <summary>
        /// The constructor writes this value into Version, so every PlayerDto built in code starts
        /// at 15.
        /// </summary>
        public const int CurrentVersion = 15;

        public int Version { get; set; }

        /// <summary>
        /// Getter only, always "Player". It can be written out but cannot be set back on the
        /// object.
        /// </summary>
        public string JsonType { get { return "Player"; } }
        public string Name { get; set; }
        public WorldDto World { get; set; }
        public InventoryDto Inventory { get; set; }
        public int RatingReadOnly { get; set; }

        public ImmunityDto Immunity { get; set; }

        public bool DestroyedStateDelivered { get; set; }	// For revenge ATTACK message.
        public List<string> DestroyedBuildingIds { get; set; }	// For revenge ATTACK message.
        public List<SpectreInfoDto> SpectreBuildingsInfo { get; set; }

        public ProgressionDto Progression { get; set; }
        public AchievementDto Achievement { get; set; }
        public MissionDto Mission { get; set; }

        public List<string> UnlockedTitles { get; set; }
        public int NewUnlockedTitleCount { get; set; }

        public int RandomSeed { get; set; }					// for Mission Definition
        public long NextRepopTime { get; set; }				// Ticks
        public long NextDailyMap { get; set; }			//Ticks

        public PlayerDto()
        {
            Version = CurrentVersion;
        }
    }

    /// <summary>
    /// Envelope for one command. CommandType is a string naming the command's kind and CommandJson
    /// holds its JSON text, so the list in ProcessCommands can mix kinds. Version is fixed at "1.0"
    /// and has no setter.
    /// </summary>
    public class CommandDescriptionDto
    {
        public string Version { get { return "1.0"; } }

        public string CommandType { get; set; }
        public string CommandJson { get; set; }
    }

    // NOTE: Little hack to get this to work with JSON .NET
    public abstract class CommandDto
    {
        /// <summary>
        /// What the command acts on: the building id for move, upgrade, finish-now and collect
        /// commands, and string.Empty for a new build, whose target goes in AssetId instead.
        /// </summary>
        public string Id { get; set; }
        public long TickExecuted { get; set; }

        /// <summary>
        /// Protected, so only subclasses call it. Each subclass's parameterless constructor passes
        /// 0 here.
        /// </summary>
        protected CommandDto(long tickExecuted)
        {
            TickExecuted = tickExecuted;
        }
    }

    /// <summary>
    /// Batch reply. Its Id is an int, like ProcessCommands.Id. Outcome is reported both by IsOk and
    /// by Status.
    /// </summary>
    public class CommandResponseDto
    {
        public int Id { get; set; }
        public bool IsOk { get; set; }
        public long MaintenanceTicks { get; set; }
        public OperationStatus Status { get; set; }
    }

    /// <summary>
    /// Login account record, kept apart from the game state in PlayerDto and linked to it by
    /// PlayerId. It stores PasswordHash and PasswordSalt rather than the password text.
    /// </summary>
    public class UserDto : DtoBase
    {
        public string JsonType { get { return "User"; } }
        public string Username { get; set; }

        public string PasswordHash { get; set; }
        public string PasswordSalt { get; set; }

        public string PlayerId { get; set; }        
        public string GameCenterId { get; set; }
        public string FacebookId { get; set; }

        public string CountryCode { get; set; }

        // List<DateTime> causes problems after migration (Fields become strings)
        public string JoinDate { get; set; }
        /// <summary>
        /// Stored as a string, like JoinDate. LoginRecords is likewise a list of strings rather
        /// than dates.
        /// </summary>
        public string LastLoginDate { get; set; }
        public List<string> LoginRecords { get; set; }
    }

    /// <summary>
    /// Error reply that wraps a ResponseStatus together with the requested Url.
    /// </summary>
    public class ErrorResponse
    {
        public ResponseStatus ResponseStatus { get; set; }

        public string Url { get; set; }
    }

    public class ResponseError
    {
        public string ErrorCode { get; set; }
        public string FieldName { get; set; }
        public string Message { get; set; }
    }

    /// <summary>
    /// The three constructors chain: (errorCode, message) calls (errorCode) and then sets Message.
    /// StackTrace and Errors stay null unless assigned.
    /// </summary>
    public class ResponseStatus
    {

        public ResponseStatus()
        { }

        public ResponseStatus(string errorCode)
        {
            ErrorCode = errorCode;
        }

        public ResponseStatus(string errorCode, string message)
            : this(errorCode)
        {
            Message = message;
        }
        public string ErrorCode { get; set; }
        public string Message { get; set; }
        public string StackTrace { get; set; }
        public List<ResponseError> Errors { get; set; }
    }

    public class AuthenticateUserResponse
    {
        public string SessionId { get; set; }
        public string UserName { get; set; }
        /// <summary>
        /// Typed as object, so any status shape can be placed here.
        /// </summary>
        public object ResponseStatus { get; set; }
    }

    /// <summary>
    /// Has no fields; the reply carries no data.
    /// </summary>
    public class CreateUserResponseDto
    {
    }

    /// <summary>
    /// Login request. It carries the password text, unlike UserDto, which holds only a hash and a
    /// salt.
    /// </summary>
    public class AuthenticateUser
    {
        public string UserName { get; set; }

        public string Password { get; set; }

        public bool RememberMe { get; set; }
    }

    public class CreateUser
    {
        public string Username { get; set; }

        public string Password { get; set; }

        public string GameCenterId { get; set; }

        public string CountryCode { get; set; }
    }

    /// <summary>
    /// Carries an EndBattle in BattleState, the same payload type that PauseBattle sends.
    /// </summary>
    public class GetPlayer
    {
        public EndBattle BattleState { get; set; }
    }

    public class VisitPlayer
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// A numbered batch of commands. CommandResponseDto.Id is likewise an int.
    /// </summary>
    public class ProcessCommands
    {
        public int Id { get; set; }
        public List<CommandDescriptionDto> CommandDescriptions { get; set; }
    }

    /// <summary>
    /// OpponentId names one player, and ExcludeIds is a list of player id strings.
    /// </summary>
    public class FindOpponent
    {
        public string OpponentId { get; set; }
        public List<string> ExcludeIds { get; set; }
    }

    public class StartBattle
    {
        public string OpponentId { get; set; }
    }

    #region EndBattle
    /// <summary>
    /// Full result of one attack. Seed and Actions are stored with the damage, deploy, hero,
    /// guild-troop and ammo lists, the stars, the fraction destroyed and the resources taken.
    /// GetPlayer and PauseBattle reuse this type as BattleState.
    /// </summary>
    public class EndBattle
    {
        public int Version { get; set; }
        public int Seed { get; set; }
        public string Actions { get; set; }

        public string OpponentId { get; set; }

        public List<DamagedBuildingInfoDto> DamagedBuildings { get; set; }
        public List<SpectreInfoDto> DestroyedCharacters { get; set; }
        public List<string> RemovedTraps { get; set; }

        public int NumStars { get; set; }
        public float PerDestroyed { get; set; }

        public int XPOnDestroyed { get; set; }

        public List<DeployInfoDto> DeployInfos { get; set; }

        public int GoldDustTaken { get; set; }
        public int EssenceTaken { get; set; }
        public int RainbowEssenceTaken { get; set; }

        /// <summary>
        /// BattleStartTime is a long tick value, while BattleEndFrame is an int frame count.
        /// </summary>
        public long BattleStartTime { get; set; }
        public int BattleEndFrame { get; set; }

        // For mapmode
        public string PvEMapMode { get; set; }
        /// <summary>
        /// For a map-mode battle, each of the three resources has three counts: Available here,
        /// Gained below, and the Taken fields above.
        /// </summary>
        public int GoldDustAvailable { get; set; }
        public int EssenceAvailable { get; set; }
        public int RainbowEssenceAvailable { get; set; }
        public int GoldDustGained { get; set; }
        public int EssenceGained { get; set; }
        public int RainbowEssenceGained { get; set; }

        //Hero XP
        public List<HeroDamageInfoDto> AttackerHeroInfo { get; set; }
        public List<HeroDamageInfoDto> OpponentHeroInfo { get; set; }

        //Guild
        public List<GuildTroopsDamageInfoDto> AttackerGuildTroopsDamageInfo { get; set; }
        public List<GuildTroopsDamageInfoDto> OpponentGuildTroopsDamageInfo { get; set; }

        public List<AmmoInfoDto> AmmoInfos { get; set; }

        /// <summary>
        /// Long tick value, like the other time fields in this file.
        /// </summary>
        public long LastUpdateTicks { get; set; }
    }

    public class PauseBattle
    {
        public EndBattle BattleState { get; set; }
    }

    public class CancelBattle
    {
        public string OpponentId { get; set; }
    }
    #endregion // EndBattle

    public class GetPlayerByGameCenter
    {
        public string GameCenterId { get; set; }

        /// <summary>
        /// Unlike LinkGameCenterId.Password, this one is marked optional.
        /// </summary>
        public string Password { get; set; }   // Optional
    }

    public class LinkGameCenterId
    {
        public string GameCenterId { get; set; }

        public string Password { get; set; }
    }

    /// <summary>
    /// Has no fields; the request type alone selects the operation. The same holds for GetUserId,
    /// Ping, GuildList and GuildGetMyTroopsInfo.
    /// </summary>
    public class KeepAlive
    {
    }

    public class GetUserId
    {
    }

    /// <summary>
    /// A replay is looked up by an int id, while players are looked up by string ids.
    /// </summary>
    public class GetReplay
    {
        public int ReplayId { get; set; }
    }

    #region Leaderboard Api
    /// <summary>
    /// All three selectors are plain strings.
    /// </summary>
    public class GetLeaderboard
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public string Id { get; set; }
    }
    #endregion

    #region Social API
    /// <summary>
    /// Pairs the caller's FacebookId with a list of friend id strings.
    /// </summary>
    public class GetFriendsPlayerSummary
    {
        public string FacebookId { get; set; }
        public List<string> FriendIds { get; set; }
    }
    #endregion

    public class MakePurchase
    {
        public string CategoryId { get; set; }
        public string ShopId { get; set; }
    }

    public class Ping
    {
    }

    /// <summary>
    /// Carries an int Version, as ConnectDto does.
    /// </summary>
    public class GetServiceUrl
    {
        public int Version { get; set; }
    }
    /// <summary>
    /// Different methods return different versions of this response object
    /// </summary>
    public class GetPlayerResponseDto
    {
        /// <summary>
        /// Status and ServerTicks sit outside the per-method groups marked below.
        /// </summary>
        public OperationStatus Status { get; set; }
        public long ServerTicks { get; set; }

        // In GetPlayer
        public string PlayerId { get; set; }
        public WorldDto World { get; set; }

        public InventoryDto Inventory { get; set; }

        // In GetPlayerSummary and GetLeaderboard
        public PlayerSummaryDto Summary { get; set; }

        public AchievementDto Achievement { get; set; }
        public MissionDto Mission { get; set; }

        // From Login
        public string GameCenterId { get; set; }

        //Guild 
        public string GuildId { get; set; }

        public ImmunityDto Immunity { get; set; }

        public List<AttackInfoDto> AttackInfoList { get; set; }

        public List<string> DestroyedBuildingIds { get; set; }
        public List<SpectreInfoDto> SpectreBuildingsInfo { get; set; }

        /// <summary>
        /// This property has the same name as its type, ProgressionDto.
        /// </summary>
        public ProgressionDto ProgressionDto { get; set; }

        public List<string> UnlockedTitles { get; set; }
        public int NewUnlockedTitleCount { get; set; }

        public int RandomSeed { get; set; }					// for Mission Definition
        public long NextDailyMap { get; set; }			//Ticks

        public int RatingReadOnly { get; set; }
        
    }

    /// <summary>
    /// A timer in WorldDto.Events. TicksTrigger is when it fires, TicksStarted is when it was
    /// created, and ListenerId names what it is for.
    /// </summary>
    public class EventDto
    {
        public long TicksTrigger { get; set; }
        public string ListenerId { get; set; }
        public long TicksStarted { get; set; }

        public EventDto() { }

        /// <summary>
        /// Arguments are (trigger, listener, now). For example, new EventDto(now + 600, "b1", now)
        /// fires 600 ticks after it was started.
        /// </summary>
        public EventDto(long ticksTrigger, string listenerId, long nowTicks)
        {
            TicksTrigger = ticksTrigger;
            ListenerId = listenerId;
            TicksStarted = nowTicks;
        }

        /// <summary>
        /// Reserved ListenerId value. Any event whose ListenerId equals this text counts as
        /// invalid, so no real listener may use it.
        /// </summary>
        private const string RemoveCode = "_removepending";

        /// <summary>
        /// Rewrites the event in place rather than taking it out of its list: the sentinel id goes
        /// in and both tick fields are zeroed. A null dto throws NullReferenceException.
        /// </summary>
        public static void MarkInvalid(EventDto dto)
        {
            dto.ListenerId = RemoveCode;	// Mark as invalid. Will get removed on next load.
            dto.TicksTrigger = 0;
            dto.TicksStarted = 0;
        }

        /// <summary>
        /// Checks only ListenerId. An event whose ticks are zero but whose ListenerId is real still
        /// counts as valid. A null dto throws NullReferenceException.
        /// </summary>
        public static bool IsInvalid(EventDto dto)
        {
            return dto.ListenerId == RemoveCode;
        }
    }

    // NOTE: Whenever you change the constructor -- ensure there are no implicit default constructors
    // Reason: We can only invoke consuctors using reflection 			
    public class InventoryDto
    {
        /// <summary>
        /// Currency counts are ints. Troops and Relics are arrays whose lengths are fixed by the
        /// sizing constructor, and Spells maps a name to a count.
        /// </summary>
        public int GoldDust { get; set; }
        public int Essence { get; set; }
        public int RainbowEssence { get; set; }
        public int Crystal { get; set; }
        public int[] Troops { get; set; }
        public Dictionary<string, int> Spells { get; set; }
        public List<GuildTroop> GuildTroops { get; set; }
        public long GuildLastRequestToopsTicks { get; set; }

        public long LoginRewardLastRequestTicks { get; set; }
        public int LoginRewardCounter { get; set; }
        public int[] Relics { get; set; }

        /// <summary>
        /// A troop held in the guild pool, stored as a string CharId and a level.
        /// </summary>
        public class GuildTroop
        {
            public string CharId { get; set; }
            public int Level { get; set; }
        }

        public List<HeroDto> Heroes { get; set; }

        public ResearchStateDto ResearchState { get; set; }

        /// <summary>
        /// Leaves every array and list null, and ResearchState stays null in both constructors.
        /// </summary>
        public InventoryDto() { }

        /// <summary>
        /// Allocates the collections. For example, (100, 50, 0, 5, 10, 3) gives a Troops array of
        /// 10 zeros, a Relics array of 3 zeros, and empty Spells, GuildTroops and Heroes. A
        /// negative count makes the array allocation throw OverflowException.
        /// </summary>
        public InventoryDto(int goldDust, int essence, int rainbowEssence, int crystal, int maxTroopCount, int relics)
        {
            GoldDust = goldDust;
            Essence = essence;
            RainbowEssence = rainbowEssence;
            Crystal = crystal;
            Troops = new int[maxTroopCount];
            GuildTroops = new List<GuildTroop>();
            Spells = new Dictionary<string, int>();
            Relics = new int[relics];
            GuildLastRequestToopsTicks = 0;

            Heroes = new List<HeroDto>();
        }
    }

    /// <summary>
    /// Reply to FindOpponent. It carries the opponent's world, inventory and summary, and heroes
    /// travel inside Inventory.
    /// </summary>
    public class FindOpponentResponseDto
    {
        public OperationStatus Status { get; set; }

        public string OpponentId { get; set; }
        public WorldDto World { get; set; }
        public InventoryDto Inventory { get; set; }
        public PlayerSummaryDto Summary { get; set; }
        public long ServerTicks { get; set; }

        // Heroes in Inventory DTO
    }

    public class EndBattleResponseDto
    {
        public OperationStatus Status { get; set; }
    }

    /// <summary>
    /// Id is set to string.Empty, not to the asset. The asset goes in AssetId and the cell in X and
    /// Z.
    /// </summary>
    public class BuildingBuildCommandDto : CommandDto
    {
        public string AssetId { get; set; }
        public int X { get; set; }
        public int Z { get; set; }

        /// <summary>
        /// Passes tick 0 and leaves Id null, whereas the other constructors set it to string.Empty.
        /// </summary>
        public BuildingBuildCommandDto()
            : base(0)
        {
        }
        /// <summary>
        /// Same as the four-argument form with tickExecuted 0.
        /// </summary>
        public BuildingBuildCommandDto(string assetId, int x, int z)
            : this(assetId, x, z, 0)
        {
        }
        public BuildingBuildCommandDto(string assetId, int x, int z, long tickExecuted)
            : base(tickExecuted)
        {
            Id = string.Empty;
            AssetId = assetId;
            X = x;
            Z = z;
        }
    }
    /// <summary>
    /// Id holds the building to move. Only the target cell is sent, not the starting one.
    /// </summary>
    public class BuildingMoveCommandDto : CommandDto
    {
        public int ToX { get; set; }
        public int ToZ { get; set; }

        public BuildingMoveCommandDto()
            : base(0)
        {
        }
        public BuildingMoveCommandDto(string buildingId, int toX, int toZ)
            : this(buildingId, toX, toZ, 0)
        {
        }
        public BuildingMoveCommandDto(string buildingId, int toX, int toZ, long tickExecuted)
            : base(tickExecuted)
        {
            Id = buildingId;
            ToX = toX;
            ToZ = toZ;
        }
    }
    /// <summary>
    /// Carries only the building Id and tick.
    /// </summary>
    public class BuildingUpgradeCommandDto : CommandDto
    {
        public BuildingUpgradeCommandDto()
            : base(0)
        {
        }
        public BuildingUpgradeCommandDto(string id)
            : this(id, 0)
        {
        }
        public BuildingUpgradeCommandDto(string id, long tickExecuted)
            : base(tickExecuted)
        {
            Id = id;
        }
    }
    /// <summary>
    /// MissionId and Crystal are not set by any constructor and must be assigned separately.
    /// </summary>
    public class BuildingFinishUpgradeNowCommandDto : CommandDto
    {
        public string MissionId { get; set; }

        public int Crystal { get; set; }

        public BuildingFinishUpgradeNowCommandDto()
            : base(0)
        {
        }
        public BuildingFinishUpgradeNowCommandDto(string id)
            : this(id, 0)
        {
        }
        public BuildingFinishUpgradeNowCommandDto(string id, long tickExecuted)
            : base(tickExecuted)
        {
            Id = id;
        }
    }
    /// <summary>
    /// MissionId is set only through its property.
    /// </summary>
    public class BuildingCollectCommandDto : CommandDto
    {
        public string MissionId { get; set; }

        public BuildingCollectCommandDto()
            : base(0)
        {
        }
        public BuildingCollectCommandDto(string id)
            : this(id, 0)
        {
        }
        public BuildingCollectCommandDto(string id, long tickExecuted)
            : base(tickExecuted)
        {
            Id = id;
        }
    }

    public class GetReplayResponseDto
    {
        public AttackReplayDto Replay { get; set; }
        public OperationStatus Status { get; set; }
    }

    /// <summary>
    /// Carries the user name, the GameCenter id and an int Version.
    /// </summary>
    public class ConnectDto
    {
        public string UserName { get; set; }
        public string GameCenterId { get; set; }

        public int Version { get; set; }
    }

    public class GetPlayerByGameCenterResponseDto
    {
        public string Id { get; set; }
        public OperationStatus Status { get; set; }
        public string UserName { get; set; }
        public int TreeOfLifeLevel { get; set; }
    }

    public class LinkGameCenterResponseDto
    {
        public OperationStatus Status { get; set; }
    }

    #region Progression
    /// <summary>
    /// Id holds an asset id, and HealthRemain is a float.
    /// </summary>
    public class BuildingState
    {
        public string Id { get; set; }	// Building Asset Id
        public float HealthRemain { get; set; }
    }
    /// <summary>
    /// Holds the resources and results of one player or daily map. Every array is indexed by
    /// (int)eMode, so slot 0 is Normal, 1 Heroic and 2 Legendary.
    /// </summary>
    public class ProgressionNode
    {
        public string Id { get; set; }	// Player Id  or  DailyMap ID
        /// <summary>
        /// Count (3) is not a real mode; it sizes every per-mode array here and in ProgressionDto.
        /// </summary>
        public enum eMode	// override : ProgressionGrid
        {
            Normal = 0,
            Heroic,
            Legendary,
            Count
        }

        public int[] GoldDust { get; set; }
        public int[] Essence { get; set; }
        public int[] RainbowEssence { get; set; }

        public List<BuildingState>[] DestroyedBuildingIds { get; set; }
        public float[] PerDestroyed { get; set; }
        public int[] StarCount { get; set; }	// Num Stars earned from completion

        /// <summary>
        /// StarCount is built from a literal of three -1 values rather than from Count, and -1 is
        /// distinct from a real star count of 0. Each DestroyedBuildingIds slot gets its own empty
        /// list, so indexing by mode never returns null.
        /// </summary>
        public ProgressionNode()
        {
            GoldDust = new int[(int)eMode.Count];
            Essence = new int[(int)eMode.Count];
            RainbowEssence = new int[(int)eMode.Count];
            StarCount = new int[] { -1, -1, -1 };
            PerDestroyed = new float[(int)eMode.Count];
            DestroyedBuildingIds = new List<BuildingState>[(int)eMode.Count];
            for (int i = 0; i < (int)eMode.Count; i++)
            {
                DestroyedBuildingIds[i] = new List<BuildingState>();
            }
        }
    }

    public class ProgressionDto
    {
        public List<ProgressionNode> Loot { get; set; }		// [AVAILABLE resources] for each Mode: User + /Normal, Heroic, Legendary/

        public long[] NextChanceTicks { get; set; }	// milliseconds per mode: for attack regen.

        public int TutorialStep { get; set; }

        // Daily
        public long[] NextDailyTicks { get; set; }	// for each mode
        public string[] NextDailyMap { get; set; }	// for 1x1, 2x2, 4x4
        public string[] DailyMapAppearAfter { get; set; }

        /// <summary>
        /// Loot starts empty. The four arrays get one slot per mode, three in all, with zeros or
        /// nulls.
        /// </summary>
        public ProgressionDto()
        {
            Loot = new List<ProgressionNode>();
            NextChanceTicks = new long[(int)ProgressionNode.eMode.Count];
            TutorialStep = 0;

            NextDailyTicks = new long[(int)ProgressionNode.eMode.Count];
            NextDailyMap = new string[(int)ProgressionNode.eMode.Count];
            DailyMapAppearAfter = new string[(int)ProgressionNode.eMode.Count];
        }
    }
    #endregion

    #region ClanWars
    /// <summary>
    /// One chat line. Type is compared against the int constants below, and Data holds JSON of the
    /// nested class matching that type. Types 2, 3, 8 and 9 have no constant here.
    /// </summary>
    public class ChannelMessage
    {
        public long Id { get; set; }
        public int Type { get; set; }
        public long Ticks { get; set; }
        public string PlayerId { get; set; }
        public string PlayerName { get; set; }
        public int PlayerRating { get; set; }
        public string ChannelId { get; set; }

        // Values of Type (the game's MessageType) that the chat panel compares with.
        public const int PUBLIC_MESSAGE = 1;
        public const int GUILD_REQUEST_TROOPS = 4;
        public const int GUILD_SEND_TROOPS = 5;
        public const int GUILD_MESSAGE = 6;
        public const int GUILD_INVITE = 7;
        public const int GUILD_PROMOTE = 10;
        public const int GUILD_DEMOTE = 11;
        public const int GUILD_INVITE_REPLY = 12;
        public const int GUILD_JOIN_REQUEST = 13;
        public const int GUILD_JOIN_REQUEST_REPLY = 14;
        public const int GUILD_CREST_UPDATE = 15;
        public const int GUILD_REMOVE_TROOPS = 16;

        /// <summary>
        /// Public chat carries the sender's guild id, name, crest and role along with the text.
        /// </summary>
        public class PublicMessageData
        {
            public string GuildId { get; set; }
            public string GuildName { get; set; }
            public int GuildCrest { get; set; }	// Embedded Guild data
            public int GuildRole { get; set; }
            public string Message { get; set; }
        }
        public class GuildMessageData
        {
            public int GuildRole { get; set; }
            public string Message { get; set; }
        }
        /// <summary>
        /// Troop request text with the requester's MaxCap and CurrCap ints.
        /// </summary>
        public class RequestTroopsData
        {
            public int GuildRole { get; set; }
            public int MaxCap { get; set; }
            public int CurrCap { get; set; }
            public string Message { get; set; }
        }
        /// <summary>
        /// RequestMsgId is a long, and CharId is a string here.
        /// </summary>
        public class SendTroopsData
        {
            public long RequestMsgId { get; set; }
            public string CharId { get; set; }
            public int StorageCapacity { get; set; }
        }
        /// <summary>
        /// Names the target player by both name and id, along with the new role id.
        /// </summary>
        public class GuildPromoteData
        {
            public string ToPlayerName { get; set; }
            public string ToPlayerId { get; set; }
            public int ToRoleId { get; set; }
        }

        public class GuildInviteData
        {
            public int GuildRole { get; set; }
            public string InvitedPlayerName { get; set; }
            public string InvitedPlayerId { get; set; }
        }
        public class GuildInviteReplyData
        {
            public string InvitedPlayerId { get; set; }
            public bool IsAccept { get; set; }
        }

        /// <summary>
        /// Carries only Message, the same single field as GuildMessageData minus GuildRole.
        /// </summary>
        public class GuildJoinRequestData
        // same as GuildMessageData
        {
            public string Message { get; set; }
        }

        /// <summary>
        /// ChannelMsgId is a long naming a channel message, and IsAccept holds the answer.
        /// </summary>
        public class GuildJoinRequestReplyData
        {
            public long ChannelMsgId { get; set; }
            public bool IsAccept { get; set; }
        }

        public class GuildCrestUpdate
        {
            public int Crest { get; set; }
        }

        public class GuildRemoveTroops
        {
            public int UsedCap { get; set; }
        }

        public string Data { get; set; }		// Will be serialized JSON of Data* class above
    }

    /// <summary>
    /// The constructor sets IsGetHistory to false, which is already the bool default.
    /// </summary>
    public class GetChannelMessage
    {
        public GetChannelMessage()
        {
            IsGetHistory = false;
        }
        public string ChannelId  { get; set; }
        public long Ticks  { get; set; }

        public string Country  { get; set; }    // Ignored for GuildChannel

        public bool IsGetHistory { get; set; }
    }
    /// <summary>
    /// The bool constructor sets only IsOk, so ChannelId and Messages stay null.
    /// </summary>
    public class GetChannelMessageResponseDto
    {
        public GetChannelMessageResponseDto(bool isok)
        {
            IsOk = isok;
        }
        public GetChannelMessageResponseDto()
        { }
        public bool IsOk  { get; set; }
        public string ChannelId  { get; set; }
        public List<ChannelMessage> Messages  { get; set; }
    }

    // Inbox
    public class InboxMessage
    {
        /// <summary>
        /// A player's inbox entry. ExpiredTicks sits beside Ticks, and Type selects which nested
        /// class Data holds.
        /// </summary>
        public long   Id         { get; set; }
        public int    Type       { get; set; }
        public long   Ticks      { get; set; }
        public long   ExpiredTicks { get; set; }
        public string PlayerId   { get; set; }
        public string PlayerName { get; set; }
        public string Data       { get; set; }	// Will be serialized JSON of Data* class above
        
        public class GuildInviteData
        {
            public string GuildName { get; set; }
            public string GuildId { get; set; }
        }
        public class GuildLeaveData
        {
            public string GuildName { get; set; }
        }
        public class SendTroopsData
        {
            public string CharId { get; set; }
            /// <summary>
            /// The level field is named CharLLevel and must be referred to by that exact name.
            /// </summary>
            public int CharLLevel { get; set; }
        }

        public class NormalMessage
        {
            public string Subject { get; set; }
            public string Message { get; set; }
        }
        /// <summary>
        /// A message that carries amounts of each currency plus one relic count and its RelicId.
        /// </summary>
        public class ResourceData
        {
            public string Subject { get; set; }
            public string Message { get; set; }
            public int GoldDust { get; set; }
            public int Essence { get; set; }
            public int RainbowEssence { get; set; }
            public int Crystal { get; set; }
            public int Relic { get; set; }
            public string RelicId { get; set; }
        }

        public class GuildJoinRequestReplyData
        {
            public bool IsAccept { get; set; }
            // Additional Info
            public string GuildId { get; set; }
            public int GuildCrest { get; set; }
            public string GuildName { get; set; }
            /// <summary>
            /// Copies Id, Name and Crest from the GuildInfo. A null info throws
            /// NullReferenceException.
            /// </summary>
            public void SetGuildInfo(GuildInfo info)
            {
                GuildId = info.Id;
                GuildName = info.Name;
                GuildCrest = info.Crest;
            }
        }
        
        /// <summary>
        /// Day, item type and item count are all ints.
        /// </summary>
        public class LoginReward
        {
            public int Day { get; set; }
            public int ItemType { get; set; }
            public int ItemNum { get; set; }
        }

    }
    /// <summary>
    /// Takes only a tick value and no channel or player id.
    /// </summary>
    public class GetInboxMessage
    {
        public long Ticks  { get; set; }
    }
    public class GetInboxMessageResponseDto
    {
        public GetInboxMessageResponseDto(bool isok)
        {
            IsOk = isok;
        }
        public GetInboxMessageResponseDto()
        { }
        public bool IsOk  { get; set; }
        public List<InboxMessage> Messages  { get; set; }
    }

    public class SendChannelMessage
    {
        public string ChannelId  { get; set; }
        public string Message    { get; set; }
        public string Country    { get; set; } // Ignore for GuildChannel
    }
    /// <summary>
    /// The constructor sets RespondCode to r_fail (2). A reply that is never updated reads as
    /// failure, and r_ok is 0. The code is stored as an int, not as the enum.
    /// </summary>
    public class SendChannelMessageResponseDto
    {
        public enum Respond
        {
            r_ok = 0,
            r_blacklist = 1,
            r_fail = 2
        }
        public SendChannelMessageResponseDto()
        {
            RespondCode = (int)Respond.r_fail;
        }

        public int RespondCode { get; set; }
    }
    #endregion

    /// <summary>
    /// Addresses a player by id with a subject and a message body.
    /// </summary>
    public class SendInboxMessage
    {
        public string PlayerId { get; set; }
        public string Subject  { get; set; }
        public string Message  { get; set; }
    }
    public class SendInboxMessageResponseDto
    {
        public SendInboxMessageResponseDto()
        { }
        public SendInboxMessageResponseDto(bool isok)
        {
            IsOk = isok;
        }
        public bool IsOk { get; set; }
    }

    #region Guild
    /// <summary>
    /// Guild settings. The Langauge field must be used under that exact name.
    /// </summary>
    public class GuildInfo
    {
        public string Id      { get; set; }
        public string Name    { get; set; }
        public int Crest      { get; set; }
        public int GuildType  { get; set; }
        public int MinPointToJoin { get; set; }
        public string Description { get; set; }
        public int Langauge   { get; set; }
        /// <summary>
        /// Any GuildSearch field equal to -1 matches everything. Any other value must equal this
        /// guild's value exactly, including MinPointToJoin. For example, GuildType -1,
        /// MinPointToJoin 500 and Langauge -1 matches only guilds whose minimum is exactly 500.
        /// Keyword is not checked here, and a null cmd throws NullReferenceException.
        /// </summary>
        public bool IsMatchOption(GuildSearch cmd) 
        {
            if (cmd.GuildType != -1 && GuildType != cmd.GuildType)
            {
                return false;
            }
            if (cmd.MinPointToJoin != -1 && MinPointToJoin != cmd.MinPointToJoin)
            {
                return false;
            }
            if (cmd.Langauge != -1 && Langauge != cmd.Langauge)
            {
                return false;
            }
            return true;
        }
    }
    /// <summary>
    /// Stored guild record. JsonType is fixed at "Guild", and Info and PlayerList stay null until
    /// assigned.
    /// </summary>
    public class GuildDto
    {
        public string JsonType { get { return "Guild"; } }

        public GuildDto() { }

        public GuildInfo Info { get; set; }

        /// <summary>
        /// A member entry with a role int and two counters, SendCount and RevCount.
        /// </summary>
        public class Player
        {
            public string Id    { get; set; }
            public string Name  { get; set; }
            public int Role     { get; set; }
            public int SendCount { get; set; }
            public int RevCount { get; set; }
        }
        public List<Player> PlayerList { get; set; }
    }

    /// <summary>
    /// Creation request that mirrors the editable fields of GuildInfo.
    /// </summary>
    public class GuildCreate
    {
        public GuildCreate()
        { }

        public string Name        { get; set; }
        public int Crest          { get; set; }
        public string Description { get; set; }
        public int GuildType      { get; set; }
        public int MinPointToJoin { get; set; }
        public int Langauge       { get; set; }
    }
    public class GuildCreateResponseDto
    {
        public GuildCreateResponseDto()
        { }
        public GuildCreateResponseDto(bool isOk)
        {
            IsOk = isOk;
        }
        public bool IsOk  { get; set; }
        public string Id  { get; set; }
        public int Crest  { get; set; }
        public string Name{ get; set; }
        /// <summary>
        /// Copies only Id, Name and Crest from the GuildInfo. A null info throws
        /// NullReferenceException.
        /// </summary>
        public void SetGuildInfo(GuildInfo info) 
        {
            Id = info.Id;
            Name = info.Name;
            Crest = info.Crest;
        }
    }

    public class GuildGetInfo
    {
        public string GuildId { get; set; }
        public GuildGetInfo()
        { }
    }
    /// <summary>
    /// The payload property is named data in lower case and holds a GuildSummary.
    /// </summary>
    public class GuildGetInfoResponseDto
    {
        public GuildGetInfoResponseDto()
        { }
        public GuildSummary data { get; set; }
    }

    public class GuildJoin
    {
        public string GuildId { get; set; }
        public GuildJoin()
        { }
    }
    /// <summary>
    /// Like SendChannelMessageResponseDto, the constructor sets r_fail (2), so a reply left unset
    /// reports failure. r_full (1) is a separate outcome from r_fail.
    /// </summary>
    public class GuildJoinResponseDto
    {
        public enum Respond
        {
            r_ok = 0,
            r_full = 1,
            r_fail = 2
        }
        public GuildJoinResponseDto()
        {
            RespondCode = (int)Respond.r_fail;
        }

        public int RespondCode { get; set; }
        public string Id    { get; set; }
        public int Crest    { get; set; }
        public string Name  { get; set; }
        /// <summary>
        /// Copies Id, Name and Crest, as the GuildCreateResponseDto method does.
        /// </summary>
        public void SetGuildInfo(GuildInfo info)
        {
            Id    = info.Id;
            Name  = info.Name;
            Crest = info.Crest;
        }
    }

    public class GuildLeave
    {
        public string GuildId { get; set; }
        public GuildLeave()
        { }
    }
    public class GuildLeaveResponseDto
    {
        public GuildLeaveResponseDto()
        { }
        public GuildLeaveResponseDto(bool isOK)
        {
            IsOk = isOK;
        }
        public bool IsOk { get; set; }
    }

    public class GuildList
    {
        public GuildList()
        { }
    }
    public class GuildListResponseDto
    {
        public GuildListResponseDto()
        { }
        public List<GuildSummary> GuildList { get; set; }
    }

    public class GuildRequestTroops
    {
        public GuildRequestTroops()
        { }

        public string Message { get; set; }
    }
    /// <summary>
    /// Besides IsOk, it returns a long Ticks value.
    /// </summary>
    public class GuildRequestTroopsResponseDto
    {
        public GuildRequestTroopsResponseDto()
        { }
        public GuildRequestTroopsResponseDto(bool isOK)
        {
            IsOk = isOK;
        }
        public bool IsOk { get; set; }
        public long Ticks { get; set; }
    }

    /// <summary>
    /// The default constructor leaves the three ints at 0, not -1. Since -1 is the wildcard in
    /// IsMatchOption, a field left unset filters for 0 rather than matching any guild.
    /// </summary>
    public class GuildSearch
    {
        public GuildSearch()
        { }

        public string Keyword     { get; set; }
        public int GuildType      { get; set; }
        public int MinPointToJoin { get; set; }
        public int Langauge       { get; set; }
    }
    public class GuildSearchResponseDto
    {
        public GuildSearchResponseDto()
        { }
        public List<GuildSummary> GuildList { get; set; }
    }

    public class GuildGetMyTroopsInfo
    {
        public GuildGetMyTroopsInfo()
        { }
    }
    public class GuildGetMyTroopsInfoResponseDto
    {
        public GuildGetMyTroopsInfoResponseDto()
        { }
        /// <summary>
        /// Troops is an int array.
        /// </summary>
        public int[] Troops { get; set; }
    }
    
    public class GuildSendTroops
    {
        public GuildSendTroops()
        { }

        public long ChannelMsgId  { get; set; }
        /// <summary>
        /// CharId is an int here, while InventoryDto.GuildTroop.CharId is a string.
        /// </summary>
        public int  CharId        { get; set; }
    }
    public class GuildSendTroopsResponseDto
    {
        public GuildSendTroopsResponseDto()
        { }
        public GuildSendTroopsResponseDto(bool isOK)
        {
            IsOk = isOK;
        }
        public long ChannelMsgId { get; set; }
        public bool IsOk { get; set; }
        public int CharId { get; set; }
        /// <summary>
        /// The reply carries the ChannelMsgId and int CharId back alongside IsOk.
        /// </summary>
        public int Xp { get; set; }       // Client should update its database
    }
    #endregion
}
