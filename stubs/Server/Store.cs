// Stand-in for the game's server: a plain in-memory program that answers the calls of ServiceClient.
// It is NOT the real server. This file: the records it keeps between calls (nothing is written to disk).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo.Server
{
    using Math = System.Math; // not the game's TelreVo.Math

    internal class Store
    {
        // Message types as the client numbers them (MessageType in the game's Store.cs).
        public const int MsgPublic = 1, MsgInbox = 2, MsgResource = 3, MsgRequestTroops = 4, MsgSendTroops = 5,
            MsgGuild = 6, MsgGuildInvite = 7, MsgGuildJoin = 8, MsgGuildLeave = 9, MsgGuildPromote = 10,
            MsgGuildDemote = 11, MsgGuildInviteReply = 12, MsgGuildJoinRequest = 13, MsgGuildJoinRequestReply = 14,
            MsgGuildCrestUpdate = 15, MsgResourceMultiLang = 18, MsgGuildMasterLeave = 19;

        // Guild roles and types as the client numbers them (GuildRoleType, GuildType).
        public const int RoleNone = 0, RoleElder = 1, RoleLeader = 2, RoleMember = 3;
        public const int GuildOpen = 1, GuildByRequest = 2, GuildClosed = 3;

        public class Session
        {
            public string Id;
            public Player Player;
            public int ClientVersion;
        }

        public class Player
        {
            public UserDto User;                    // account: name, password hash, linked Game Center id
            public string LatestSessionId;          // the session of the last sign-in
            public PlayerDto Dto;                   // world, inventory, progression, immunity, ...
            public PlayerSummaryDto Summary;
            public BattleLogDto BattleLog;          // attacks suffered (AttackInfos with AttackReplays at the same
                                                    // index), raids made (RaidHistory) and the raid in progress
            public readonly List<ProcessCommands> Batches = new List<ProcessCommands>();
            public readonly List<InboxMessage> Inbox = new List<InboxMessage>();
            public readonly HashSet<string> ReportedBy = new HashSet<string>();
            public readonly List<long> ReportsSent = new List<long>();
            public long ChatBanEndTicks;
            public int BestRating;                  // the highest rating so far, which the all-time boards rank by
            public long DailyResetTicks;            // the daily and weekly resets the Summary's daily and weekly
            public long WeeklyResetTicks;           // figures count up to
            public readonly Dictionary<int, PlayerSummaryDto> LeagueDays = new Dictionary<int, PlayerSummaryDto>();
                                                    // the Summary as each earlier day of the league week ended
        }

        public readonly Dictionary<string, Player> Players = new Dictionary<string, Player>();
        public readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();
        public readonly Dictionary<string, GuildDto> Guilds = new Dictionary<string, GuildDto>();
        public readonly Dictionary<string, List<ChannelMessage>> Channels = new Dictionary<string, List<ChannelMessage>>();
        private readonly Random random = new Random();
        private long lastTicks;
        private long lastMessageId;
        private int playerCount;
        private int guildCount;

        // The one league of this stand-in: every player is in it.
        public const string League = "league0";

        public static long Now { get { return DateTime.UtcNow.Ticks + ClockOffset; } }

        // How far the stand-in's clock is moved on from the machine's (the tests move it across the daily resets).
        internal static long ClockOffset;

        /// <summary>
        /// Ticks for a new message: now, but always later than the previous message, so "newer than" queries
        /// never lose one.
        /// </summary>
        public long MessageTicks()
        {
            lastTicks = Math.Max(Now, lastTicks + 1);
            return lastTicks;
        }

        public Player FindPlayer(string id)
        {
            Player player;
            return id != null && Players.TryGetValue(id, out player) ? player : null;
        }

        public Player FindByUserName(string name)
        {
            return Players.Values.FirstOrDefault(p => p.User.Username == name);
        }

        public Session FindSession(string id)
        {
            Session session;
            return id != null && Sessions.TryGetValue(id, out session) ? session : null;
        }

        public GuildDto FindGuild(string id)
        {
            GuildDto guild;
            return id != null && Guilds.TryGetValue(id, out guild) ? guild : null;
        }

        public GuildDto GuildOf(Player player)
        {
            return FindGuild(player.Summary.GuildId);
        }

        /// <summary>
        /// A new account as the game's shared rules make one (Rules.Data over the shipped tables): tutorial step 0,
        /// campaign progression and research from PlayerDtoHelper's defaults, the daily maps resolved; the start base
        /// with what the tutorial's steps need (the Tree of Life, a Fairy's Nest for its builder, the Army Fort that
        /// AttackPVE01 fills), the broken (level 0) guild fort that the repair mission asks for and the guild code
        /// refreshes, and an obstacle of the default repop pack carrying its destroy reward. The starting
        /// resources are plain values of this stand-in.
        /// </summary>
        public Player CreatePlayer(CreateUser request)
        {
            long now = Now;
            string id = "p" + (++playerCount);
            var salt = Guid.NewGuid().ToString("N");
            var inventory = new InventoryDto(1000, 1000, 0, 500, 17, 13);

            var player = new Player
            {
                User = new UserDto
                {
                    Id = "u" + playerCount,
                    Username = request.Username,
                    PasswordSalt = salt,
                    PasswordHash = Hash(salt, request.Password),
                    PlayerId = id,
                    CountryCode = request.CountryCode,
                    JoinDate = DateTime.UtcNow.ToString("o"),
                    LoginRecords = new List<string>()
                },
                Dto = new PlayerDto
                {
                    Id = id,
                    Name = request.Username,
                    World = new WorldDto
                    {
                        Entities = new List<WorldEntityDto>
                        {
                            Building("1", eEntityAssetId.BBS_TREE_OF_LIFE, 1, 18, 18),
                            Building("2", eEntityAssetId.BBS_FAIRYS_NEST, 1, 24, 18),
                            Building("3", eEntityAssetId.BBS_ARMY_FORT, 1, 12, 20),
                            Building("5", eEntityAssetId.BBS_GUILD_FORT, 0, 24, 12)
                        },
                        Events = new List<EventDto>()
                    },
                    Inventory = inventory,
                    Immunity = new ImmunityDto(),
                    DestroyedBuildingIds = new List<string>(),
                    SpectreBuildingsInfo = new List<SpectreInfoDto>(),
                    Progression = PlayerDtoHelper.CreateDefaultProgressionDto(Rules.Data.ProgressionData),
                    Achievement = new AchievementDto
                    {
                        ClaimList = new List<AchievementDto.ClaimNode>(),
                        ProgressList = new List<AchievementDto.ProgressNode>()
                    },
                    Mission = new MissionDto { ClaimList = new List<MissionDto.ClaimNode>() },
                    UnlockedTitles = new List<string>(),
                    RandomSeed = random.Next()
                },
                Summary = new PlayerSummaryDto
                {
                    Id = "s_" + id,
                    PlayerId = id,
                    Name = request.Username,
                    Level = 1,
                    Title = string.Empty,
                    Country = request.CountryCode,
                    JoinDate = now,
                    LastLoginTicks = now
                },
                BattleLog = new BattleLogDto
                {
                    AttackInfos = new List<AttackInfoDto>(),
                    AttackReplays = new List<AttackReplayDto>(),
                    RaidHistory = new List<RaidInfoDto>()
                }
            };
            var dto = player.Dto;
            inventory.ResearchState = PlayerDtoHelper.CreateDefaultResearchState(dto, Rules.Data);
            ProgressionDtoHelper.ResolveDailyMap(now, dto, Rules.Data.ProgressionData);
            eEntityAssetId obstacle;
            int level;
            if (Rules.Data.RepopPackData.GetPlayerRandomRepopItem(out obstacle, out level))
            {
                var entity = Building("4", obstacle, level, 28, 24);
                var pack = Rules.Data.RewardPackData.GetProperties(Rules.Data.BuildingFunctionData.Get(obstacle, level).destoryRewardID);
                var reward = PlayerDtoHelper.CalculateRewardItem(random, pack, dto);
                if (reward != null)
                {
                    entity.Param[Obstacle.RewardTypeKey] = reward.itemType.ToString();
                    entity.Param[Obstacle.RewardAmountKey] = reward.itemNum.ToString();
                }
                dto.World.Entities.Add(entity);
            }
            Players[id] = player;
            return player;
        }

        private static WorldEntityDto Building(string id, eEntityAssetId assetId, int level, int x, int z)
        {
            return new WorldEntityDto
            {
                Id = id,
                AssetId = assetId.ToString(),
                AssetType = Rules.Data.BuildingData.GetProperties(assetId).Type.ToString(),
                Level = level,
                GridX = x,
                GridZ = z,
                State = WorldEntityState.Idle,
                Param = new Dictionary<string, string>()
            };
        }

        public bool CheckPassword(Player player, string password)
        {
            return player.User.PasswordHash == Hash(player.User.PasswordSalt, password);
        }

        private static string Hash(string salt, string password)
        {
            return Convert.ToBase64String(SHA256.HashData(Encoding.UTF8.GetBytes(salt + password)));
        }

        /// <summary>
        /// A new session for the player; from now on the player's earlier sessions are told MultipleDevice.
        /// </summary>
        public Session SignIn(Player player, int clientVersion)
        {
            var session = new Session { Id = Guid.NewGuid().ToString("N"), Player = player, ClientVersion = clientVersion };
            Sessions[session.Id] = session;
            player.LatestSessionId = session.Id;
            player.Summary.LastLoginTicks = Now;
            player.User.LastLoginDate = DateTime.UtcNow.ToString("o");
            return session;
        }

        public List<ChannelMessage> Channel(string key)
        {
            List<ChannelMessage> channel;
            if (!Channels.TryGetValue(key, out channel))
            {
                channel = new List<ChannelMessage>();
                Channels[key] = channel;
            }
            return channel;
        }

        /// <summary>
        /// Posts a message from <paramref name="from"/> to a guild channel (key = guild id) or a country
        /// channel (key = "country:" + code); <paramref name="data"/> travels as JSON in Data.
        /// </summary>
        public ChannelMessage Post(string key, string channelId, int type, Player from, object data)
        {
            var message = new ChannelMessage
            {
                Id = ++lastMessageId,
                Type = type,
                Ticks = MessageTicks(),
                PlayerId = from.Dto.Id,
                PlayerName = from.Summary.Name,
                PlayerRating = from.Summary.Rating,
                ChannelId = channelId,
                Data = GameServer.Json(data)
            };
            Channel(key).Add(message);
            return message;
        }

        public ChannelMessage FindChannelMessage(string key, long id)
        {
            return Channel(key).FirstOrDefault(m => m.Id == id);
        }

        /// <summary>
        /// Puts a message into <paramref name="to"/>'s inbox; <paramref name="from"/> may be null (the system).
        /// </summary>
        public InboxMessage Send(Player to, int type, Player from, object data)
        {
            var message = new InboxMessage
            {
                Id = ++lastMessageId,
                Type = type,
                Ticks = MessageTicks(),
                PlayerId = from == null ? string.Empty : from.Dto.Id,
                PlayerName = from == null ? string.Empty : from.Summary.Name,
                Data = GameServer.Json(data)
            };
            to.Inbox.Add(message);
            return message;
        }

        public GuildDto CreateGuild(GuildInfo info)
        {
            info.Id = "g" + (++guildCount);
            var guild = new GuildDto { Info = info, PlayerList = new List<GuildDto.Player>() };
            Guilds[info.Id] = guild;
            return guild;
        }

        /// <summary>
        /// Puts the player into the guild with the role, and copies the guild into the player's summary.
        /// </summary>
        public void AddMember(GuildDto guild, Player player, int role)
        {
            guild.PlayerList.Add(new GuildDto.Player { Id = player.Dto.Id, Name = player.Summary.Name, Role = role });
            SetGuild(player, guild, role);
        }

        public void SetGuild(Player player, GuildDto guild, int role)
        {
            player.Summary.GuildId = guild == null ? string.Empty : guild.Info.Id;
            player.Summary.GuildName = guild == null ? string.Empty : guild.Info.Name;
            player.Summary.GuildCrest = guild == null ? 0 : guild.Info.Crest;
            player.Summary.GuildRole = guild == null ? RoleNone : role;
        }

        public static GuildSummary Summary(GuildDto guild)
        {
            return new GuildSummary { MembersCount = guild.PlayerList.Count, Info = guild.Info };
        }

        /// <summary>
        /// A deep copy (through JSON), for snapshots such as the defender's base kept with a replay.
        /// </summary>
        public static T Copy<T>(T value)
        {
            return JsonConvert.DeserializeObject<T>(GameServer.Json(value), GameServer.JsonSettings);
        }

        /// <summary>
        /// The next daily reset, 15:00 UTC, as the client reckons it.
        /// </summary>
        public static long NextDailyReset(long ticks)
        {
            var now = new DateTime(ticks, DateTimeKind.Utc);
            var reset = new DateTime(now.Year, now.Month, now.Day, 15, 0, 0, DateTimeKind.Utc);
            return (now >= reset ? reset.AddDays(1) : reset).Ticks;
        }

        /// <summary>
        /// The next weekly reset: the next daily reset that falls on a Monday.
        /// </summary>
        public static long NextWeeklyReset(long ticks)
        {
            long reset = NextDailyReset(ticks);
            return reset + TimeSpan.TicksPerDay * (((int)DayOfWeek.Monday - (int)new DateTime(reset).DayOfWeek + 7) % 7);
        }

        /// <summary>
        /// The player's league as of now: the league week runs from one weekly reset to the next, its days (LeagueDay
        /// 0..6) from one daily reset to the next. Once a daily reset has passed, the Summary as that day ended is kept
        /// for the day's board and the daily figures start again from 0; once the weekly reset has passed, the weekly
        /// figure too, and the days kept go.
        /// </summary>
        public static void Roll(Player player)
        {
            long now = Now, day = NextDailyReset(now), week = NextWeeklyReset(now);
            var summary = player.Summary;
            if (player.DailyResetTicks != day)
            {
                if (player.WeeklyResetTicks == week)
                {
                    player.LeagueDays[LeagueDay(player.DailyResetTicks, week)] = Copy(summary);
                }
                else
                {
                    player.LeagueDays.Clear();
                    summary.WeeklyRatingDelta = 0;
                }
                summary.DailyRatingDelta = 0;
                summary.DailyAttacksWon = 0;
                summary.DailyDefendsWon = 0;
                player.DailyResetTicks = day;
                player.WeeklyResetTicks = week;
            }
            summary.League = League;
            summary.LeagueDay = LeagueDay(day, week);
        }

        private static int LeagueDay(long dailyReset, long weeklyReset)
        {
            return 6 - (int)((weeklyReset - dailyReset) / TimeSpan.TicksPerDay);
        }
    }
}
