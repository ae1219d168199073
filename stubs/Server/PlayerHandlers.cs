// Stand-in for the game's server: a plain in-memory program that answers the calls of ServiceClient.
// It is NOT the real server. This file: the player, its commands, the shop, rewards and leaderboards.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo.Server
{
    using Math = System.Math; // not the game's TelreVo.Math

    internal static class PlayerHandlers
    {
        // Daily login reward: this many crystals a day, the counter running 1..15 (the
        // days of the login reward table).
        private const int LoginRewardCrystals = 10, LoginRewardDays = 15;

        public static void Register(GameServer server)
        {
            server.On<GetPlayer>("GetPlayer", true, GetPlayer);
            server.On<ProcessCommands>("ProcessCommands", true, ProcessCommands);
            server.On<MakePurchase>("MakePurchase", true, MakePurchase);
            // Billing is not rebuilt: no receipt is ever valid.
            server.On<global::Store.Model.VerifyPayment>("verifypayment", true,
                (call, req) => new global::Store.Model.VerifyPaymentResponseDto { IsValid = false, ProductId = string.Empty });
            server.On<ClaimLoginReward>("ClaimLoginReward", true, ClaimLoginReward);
            server.On<GetLeaderboard>("GetLeaderboard", true, GetLeaderboard);
            server.On<GetFriendsPlayerSummary>("GetFriendsPlayerSummary", true, GetFriends);
        }

        /// <summary>
        /// The caller's stored player, its league brought up to the day. A raid's battle state sent along (one the
        /// client could not end) is ended first; while someone attacks the caller, the player is locked.
        /// </summary>
        private static object GetPlayer(GameServer.Call call, GetPlayer req)
        {
            var me = call.Player;
            var dto = me.Dto;
            if (req.BattleState != null && !BattleHandlers.IsPvE(req.BattleState))
            {
                BattleHandlers.End(call.Store, me, req.BattleState);
            }
            if (BattleHandlers.Attacker(call.Store, me) != null)
            {
                return new GetPlayerResponseDto { Status = OperationStatus.PlayerStateLocked, ServerTicks = Store.Now };
            }
            Store.Roll(me);
            ProgressionDtoHelper.ResolveDailyMap(Store.Now, dto, Rules.Data.ProgressionData);
            var reply = new GetPlayerResponseDto
            {
                Status = OperationStatus.Ok,
                ServerTicks = Store.Now,
                PlayerId = dto.Id,
                World = dto.World,
                Inventory = dto.Inventory,
                Summary = me.Summary,
                Achievement = dto.Achievement,
                Mission = dto.Mission,
                GameCenterId = me.User.GameCenterId,
                GuildId = me.Summary.GuildId,
                Immunity = dto.Immunity,
                AttackInfoList = me.BattleLog.AttackInfos,
                DestroyedBuildingIds = new List<string>(dto.DestroyedBuildingIds),
                SpectreBuildingsInfo = dto.SpectreBuildingsInfo,
                ProgressionDto = dto.Progression,
                UnlockedTitles = dto.UnlockedTitles,
                NewUnlockedTitleCount = dto.NewUnlockedTitleCount,
                RandomSeed = dto.RandomSeed,
                NextDailyMap = dto.NextDailyMap,
                RatingReadOnly = me.Summary.Rating
            };
            // The buildings destroyed in the last attack are told once (for the revenge message).
            dto.DestroyedBuildingIds.Clear();
            return reply;
        }

        /// <summary>
        /// Records the batch and acknowledges its Id. The client has already applied each command with the
        /// game's rules and tables; this stand-in applies to the stored player only tutorial step and name,
        /// title, moves, sales (with their refund), mission and achievement claims with their rewards, spectre
        /// collection (with its reward) and crystals spent, by the shared rules over the tables (Rules.Data). A
        /// command it cannot decode makes the batch fail.
        /// </summary>
        private static object ProcessCommands(GameServer.Call call, ProcessCommands req)
        {
            var me = call.Player;
            me.Batches.Add(req);
            bool ok = true;
            foreach (var description in req.CommandDescriptions ?? new List<CommandDescriptionDto>())
            {
                var type = typeof(CommandDto).Assembly.GetType(typeof(CommandDto).Namespace + "." + description.CommandType);
                CommandDto command = null;
                if (type != null && typeof(CommandDto).IsAssignableFrom(type) && description.CommandJson != null)
                {
                    command = (CommandDto)JsonConvert.DeserializeObject(description.CommandJson, type, GameServer.JsonSettings);
                }
                if (command == null)
                {
                    ok = false;
                    continue;
                }
                Apply(me, command);
            }
            return new CommandResponseDto
            {
                Id = req.Id,
                IsOk = ok,
                Status = ok ? OperationStatus.Ok : OperationStatus.FailedToProcessCommands,
                MaintenanceTicks = call.Server.MaintenanceTicks()
            };
        }

        private static void Apply(Store.Player me, CommandDto command)
        {
            var dto = me.Dto;
            var inventory = dto.Inventory;
            var entity = dto.World.Entities.FirstOrDefault(e => e.Id == command.Id);
            // The missions claimed with no MissionCompleteCommandDto ride on the collect, finish-now, convert
            // and train commands.
            var missionId = command.GetType().GetProperty("MissionId")?.GetValue(command) as string;
            if (!string.IsNullOrEmpty(missionId))
            {
                ClaimMission(me, missionId);
            }
            switch (command)
            {
                case TutorialAdvanceCommandDto c:
                    Tutorial(dto, c.Step);
                    if (!string.IsNullOrEmpty(c.Name))
                    {
                        dto.Name = c.Name;
                        me.Summary.Name = c.Name;
                    }
                    break;
                case SetPlayerTitleCommandDto c:
                    me.Summary.Title = c.TitleName;
                    break;
                case BuildingMoveCommandDto c:
                    if (entity != null)
                    {
                        entity.GridX = c.ToX;
                        entity.GridZ = c.ToZ;
                    }
                    break;
                case BuildingSellCommandDto _:
                    // The refund of BuildingEntityCommon.OnSell, then the building goes, as on the client.
                    if (entity != null && new Building { world = dto.World, entity = entity, player = dto }.OnSell())
                    {
                        dto.World.Entities.Remove(entity);
                    }
                    break;
                case MissionCompleteCommandDto c:
                    ClaimMission(me, c.MissionBaseId);
                    break;
                case AchievementCompleteCommandDto c:
                    ClaimAchievement(me, c.AchievementFuncId);
                    break;
                case SpectreCollectCommandDto _:
                    if (PlayerDtoHelper.AddSpectreReward(dto, inventory, Rules.Data))
                    {
                        dto.SpectreBuildingsInfo.Clear();
                    }
                    break;
                case ConvertCrystalToResourceCommandDto c:
                    inventory.Crystal = Math.Max(0, inventory.Crystal - c.Crystal);
                    AddItem(inventory, c.ToItemTypeId, c.ToAmount);
                    break;
                case BuildingBoostCommandDto c:
                    inventory.Crystal = Math.Max(0, inventory.Crystal - (c.IsAdd ? c.Crystal : 0));
                    break;
                case BuildingFinishUpgradeNowCommandDto c:
                    inventory.Crystal = Math.Max(0, inventory.Crystal - c.Crystal);
                    break;
                case ResearchLabFinishNowCommandDto c:
                    inventory.Crystal = Math.Max(0, inventory.Crystal - c.Crystal);
                    break;
                case HeroInstantHealCommandDto c:
                    inventory.Crystal = Math.Max(0, inventory.Crystal - c.Crystal);
                    break;
                case HeroUpgradeFinishNowCommandDto c:
                    inventory.Crystal = Math.Max(0, inventory.Crystal - c.Crystal);
                    break;
            }
        }

        /// <summary>A building's shared rules over the shipped tables.</summary>
        private sealed class Building : BuildingEntityCommon
        {
            public override GameDataCommon GetGameData()
            {
                return Rules.Data;
            }
        }

        /// <summary>
        /// A mission's first claim adds its rewards from the mission table, as UIMissionPopup.Reward does.
        /// </summary>
        private static void ClaimMission(Store.Player me, string missionId)
        {
            PlayerMissionBaseId id;
            if (me.Dto.Mission.Claim(missionId) && DrUtils.GetEnum(out id, missionId) && Rules.Data.PlayerMissionData.Get(id) != null)
            {
                InventoryHelper.Add(me.Dto.Id, me.Dto.Inventory, Rules.Data.PlayerMissionData.Get(id),
                    WorldDtoHelper.GetInventoryMax(me.Dto.World, Rules.Data.BuildingFunctionData), new TransactionData { PlayerId = me.Dto.Id });
            }
        }

        /// <summary>
        /// An achievement's first claim adds its rewards from the achievement table, as UIAchievement.Claim
        /// does: the resources, and the XP as PlayerState.AwardXP gives it.
        /// </summary>
        private static void ClaimAchievement(Store.Player me, string funcId)
        {
            PlayerAchievementFuncId id;
            if (!me.Dto.Achievement.Claim(funcId) || !DrUtils.GetEnum(out id, funcId) || Rules.Data.PlayerAchievementData.Get(id) == null)
            {
                return;
            }
            PlayerAchievementItem item = Rules.Data.PlayerAchievementData.Get(id);
            InventoryHelper.Add(me.Dto.Id, me.Dto.Inventory, item,
                WorldDtoHelper.GetInventoryMax(me.Dto.World, Rules.Data.BuildingFunctionData), new TransactionData { PlayerId = me.Dto.Id });
            int xp = (item.reward1Type == eItemTypeId.ITY_XP ? (int)item.reward1Amount : 0)
                + (item.reward2Type == eItemTypeId.ITY_XP ? (int)item.reward2Amount : 0);
            if (xp > 0)
            {
                BattleHandlers.AwardXP(me.Summary, xp);
            }
        }

        /// <summary>
        /// The tutorial reaching a step, with what the client gives on the way (TutorialController): crystals on
        /// leaving BuildHut and BuildTrainingShed (AdvanceTutorial), and on reaching Complete what
        /// OnFinishTutorials gives: the freshman immunity, gold dust and essence set to 2000, the part-3 crystals
        /// and 25 troops of id 100.
        /// </summary>
        private static void Tutorial(PlayerDto dto, int step)
        {
            var inventory = dto.Inventory;
            bool reached = step > dto.Progression.TutorialStep;
            dto.Progression.TutorialStep = step;
            if (!reached)
            {
                return;
            }
            if (step == (int)eTutorialStep.BuildHut + 1)
            {
                AwardCrystals(dto, (int)GameDefinitions.DEF_TUTORIAL_PART_1_REWARD_CRYSTAL_COUNT);
            }
            if (step == (int)eTutorialStep.BuildTrainingShed + 1)
            {
                AwardCrystals(dto, (int)GameDefinitions.DEF_TUTORIAL_PART_2_REWARD_CRYSTAL_COUNT);
            }
            if (step == (int)eTutorialStep.Complete)
            {
                PlayerDtoHelper.SetImmunitySpell(dto, eSpellId.SPB_BASE_THREE_DAY_FRESHMAN_IMMUNITY, 1, Store.Now, Rules.Data);
                inventory.GoldDust = 2000;
                inventory.Essence = 2000;
                AwardCrystals(dto, (int)GameDefinitions.DEF_TUTORIAL_PART_3_REWARD_CRYSTAL_COUNT);
                inventory.Troops[100 - (int)eEntityAssetIdEnums.CharactersFirst] = 25;
            }
        }

        private static void AwardCrystals(PlayerDto dto, int amount)
        {
            InventoryHelper.Add(dto.Id, dto.Inventory, WorldDtoHelper.GetInventoryMax(dto.World, Rules.Data.BuildingFunctionData),
                eItemTypeId.ITY_CRYSTAL, amount, "TutorialController_AwardCrystals", false, string.Empty, string.Empty);
        }

        /// <summary>
        /// Adds an amount of a resource by its eItemTypeId number; other item types are not kept here.
        /// </summary>
        internal static void AddItem(InventoryDto inventory, int itemType, int amount)
        {
            switch (itemType)
            {
                case (int)eItemTypeId.ITY_GOLD_DUST: inventory.GoldDust = Math.Max(0, inventory.GoldDust + amount); break;
                case (int)eItemTypeId.ITY_ESSENCE: inventory.Essence = Math.Max(0, inventory.Essence + amount); break;
                case (int)eItemTypeId.ITY_CRYSTAL: inventory.Crystal = Math.Max(0, inventory.Crystal + amount); break;
                case (int)eItemTypeId.ITY_RAINBOWESSENCE: inventory.RainbowEssence = Math.Max(0, inventory.RainbowEssence + amount); break;
            }
        }

        /// <summary>
        /// Buys an immunity shield with crystals: refused (Failure) for an item that is not an immunity spell of
        /// the shop table, too few stored crystals or a shield still cooling down; otherwise the crystals (its
        /// spell's level-1 price) are taken and the shield is added to the immunity by the shared rule
        /// (PlayerDtoHelper.SetImmunitySpell: its length, and its cooldown from the spell table), which the reply carries.
        /// </summary>
        private static object MakePurchase(GameServer.Call call, MakePurchase req)
        {
            var dto = call.Player.Dto;
            long now = Store.Now;
            eShop_Id shopId;
            eSpellId spellId = eSpellId.NULL;
            ShopData.ShopItem item = DrUtils.GetEnum(out shopId, req.ShopId) ? Rules.Data.ShopData.FindById(shopId) : null;
            SpellRequireProperties price = item != null && DrUtils.GetEnum(out spellId, item.itemId) && SpellHelper.IsImmunitySpell(spellId, Rules.Data)
                ? Rules.Data.SpellData.GetRequireProperties(spellId, 1) : null;
            if (price == null || dto.Inventory.Crystal < price.payAmt || !PlayerDtoHelper.HasImmunitySpellCooldowned(dto, spellId, now, Rules.Data))
            {
                return new MakePurchaseResponseDto { Status = OperationStatus.Failure, Immunity = dto.Immunity };
            }
            dto.Inventory.Crystal -= price.payAmt;
            PlayerDtoHelper.SetImmunitySpell(dto, spellId, 1, now, Rules.Data);
            return new MakePurchaseResponseDto { Status = OperationStatus.Ok, Immunity = dto.Immunity };
        }

        /// <summary>
        /// One claim per day, the day turning at 15:00 UTC as the client reckons it.
        /// </summary>
        private static object ClaimLoginReward(GameServer.Call call, ClaimLoginReward req)
        {
            var inventory = call.Player.Dto.Inventory;
            long now = Store.Now;
            if (inventory.LoginRewardLastRequestTicks > Store.NextDailyReset(now) - TimeSpan.TicksPerDay)
            {
                return new ClaimLoginRewardResponseDto { IsOk = false };
            }
            inventory.LoginRewardLastRequestTicks = now;
            inventory.LoginRewardCounter = inventory.LoginRewardCounter % LoginRewardDays + 1;
            inventory.Crystal += LoginRewardCrystals;
            return new ClaimLoginRewardResponseDto { IsOk = true, ItemType = (int)eItemTypeId.ITY_CRYSTAL, ItemNum = LoginRewardCrystals };
        }

        /// <summary>
        /// Rankings from the stored players. Name "guild" with a guild's id ranks its members; "guild" with any
        /// other id ranks the guilds by their members' summed rating. Other boards rank players by rating (category
        /// "all_time": by each one's best rating), all of them for "global", else those of the country whose code is
        /// the id; "n_daily" and "0_weekly" rank the players of league Name by the rating change of day n of the
        /// league week (of an earlier day as that day ended) and of the week. At most 100 entries. Ranks count from
        /// 0, as the client reads them (BaseRank, and PlayerRank: the caller's or its guild's place, shown when
        /// ShowLocalDetails is set).
        /// </summary>
        private static object GetLeaderboard(GameServer.Call call, GetLeaderboard req)
        {
            var store = call.Store;
            var me = call.Player;
            string id = req.Id ?? string.Empty;
            bool daily = id.Contains("daily"), weekly = id.Contains("weekly");
            long reset = weekly ? Store.NextWeeklyReset(Store.Now) : Store.NextDailyReset(Store.Now);
            int day;
            int.TryParse(id.Split('_')[0], out day);
            foreach (var player in store.Players.Values)
            {
                Store.Roll(player);
            }
            var board = new LeaderboardDto
            {
                Id = id,
                Type = req.Name,
                SubType = req.Category,
                UpdateDate = DateTime.UtcNow.ToString("o"),
                NextResetDate = daily || weekly ? new DateTime(reset, DateTimeKind.Utc).ToString("o") : string.Empty,
                ShowCountdown = daily || weekly,
                Entries = new List<LeaderboardDto.Entry>()
            };
            var reply = new GetLeaderboardResponseDto
            {
                Status = OperationStatus.Ok,
                Leaderboard = board,
                PlayerDetails = new List<GetLeaderboardResponseDto.PlayerDetailsDto>()
            };
            var shownGuild = store.FindGuild(id);

            if (req.Name == "guild" && shownGuild == null)
            {
                var guilds = store.Guilds.Values.OrderByDescending(g => Members(store, g).Sum(p => p.Summary.Rating)).ToList();
                reply.PlayerRank = guilds.IndexOf(store.GuildOf(me));
                foreach (var guild in guilds.Take(100))
                {
                    var members = Members(store, guild);
                    board.Entries.Add(new LeaderboardDto.Entry
                    {
                        PlayerId = guild.Info.Id,
                        BaseRank = board.Entries.Count,
                        Rating = members.Sum(p => p.Summary.Rating),
                        AttacksWon = members.Sum(p => p.Summary.AttacksWon),
                        DefendsWon = members.Sum(p => p.Summary.DefendsWon),
                        TroopsDonated = members.Sum(p => p.Summary.TroopsDonated),
                        TroopsReceived = members.Sum(p => p.Summary.TroopsReceived),
                        EntryDate = DateTime.UtcNow.ToString("o"),
                        GuildCrest = guild.Info.Crest,
                        GuildName = guild.Info.Name,
                        GuildMemberCount = members.Count
                    });
                    reply.PlayerDetails.Add(new GetLeaderboardResponseDto.PlayerDetailsDto
                    {
                        Name = guild.Info.Name,
                        GuildId = guild.Info.Id,
                        GuildName = guild.Info.Name,
                        GuildCrest = guild.Info.Crest
                    });
                }
            }
            else
            {
                IEnumerable<Store.Player> players = shownGuild != null ? Members(store, shownGuild) : store.Players.Values;
                if (daily || weekly)
                {
                    players = players.Where(p => p.Summary.League == req.Name);
                }
                else if (shownGuild == null && id != "global" && id != string.Empty)
                {
                    players = players.Where(p => string.Equals(p.Summary.Country, id, StringComparison.OrdinalIgnoreCase));
                }
                Func<Store.Player, PlayerSummaryDto> summaryOf = p => !daily || day == p.Summary.LeagueDay ? p.Summary
                    : p.LeagueDays.ContainsKey(day) ? p.LeagueDays[day] : null;
                Func<Store.Player, int> score = p => daily ? summaryOf(p).DailyRatingDelta : weekly ? p.Summary.WeeklyRatingDelta
                    : req.Category == "all_time" ? p.BestRating : p.Summary.Rating;
                var ranked = players.Where(p => summaryOf(p) != null).OrderByDescending(score).ThenBy(p => p.Summary.JoinDate).ToList();
                reply.PlayerRank = ranked.IndexOf(me);
                foreach (var player in ranked.Take(100))
                {
                    var s = summaryOf(player);
                    board.Entries.Add(new LeaderboardDto.Entry
                    {
                        PlayerId = player.Dto.Id,
                        BaseRank = board.Entries.Count,
                        Rating = score(player),
                        IconRating = s.Rating,
                        BaseRating = s.Rating,
                        Level = s.Level,
                        AttacksWon = s.AttacksWon,
                        DefendsWon = s.DefendsWon,
                        TroopsDonated = s.TroopsDonated,
                        TroopsReceived = s.TroopsReceived,
                        EntryDate = new DateTime(s.JoinDate, DateTimeKind.Utc).ToString("o"),
                        GuildCrest = s.GuildCrest,
                        GuildName = s.GuildName
                    });
                    reply.PlayerDetails.Add(new GetLeaderboardResponseDto.PlayerDetailsDto
                    {
                        Name = s.Name,
                        Title = s.Title,
                        GuildId = s.GuildId,
                        GuildName = s.GuildName,
                        GuildCrest = s.GuildCrest,
                        GuildRole = s.GuildRole
                    });
                }
            }
            reply.ShowLocalDetails = reply.PlayerRank >= 0;
            reply.PlayerRank = Math.Max(reply.PlayerRank, 0);

            var ownGuild = shownGuild ?? store.GuildOf(me);
            if (ownGuild != null)
            {
                var members = Members(store, ownGuild);
                reply.GuildRating = members.Sum(p => p.Summary.Rating);
                reply.GuildAttacksWon = members.Sum(p => p.Summary.AttacksWon);
                reply.GuildDefendsWon = members.Sum(p => p.Summary.DefendsWon);
                reply.GuildTroopsDonated = members.Sum(p => p.Summary.TroopsDonated);
                reply.GuildMemberCount = members.Count;
            }
            return reply;
        }

        private static List<Store.Player> Members(Store store, GuildDto guild)
        {
            return guild.PlayerList.Select(m => store.FindPlayer(m.Id)).Where(p => p != null).ToList();
        }

        /// <summary>
        /// The summaries of the stored players among the friend ids: "gc_&lt;id&gt;" matches a linked Game Center
        /// id; "fb_&lt;id&gt;" would match a Facebook id, which no account here holds.
        /// </summary>
        private static object GetFriends(GameServer.Call call, GetFriendsPlayerSummary req)
        {
            var ids = new HashSet<string>(req.FriendIds ?? new List<string>());
            var friends = call.Store.Players.Values.Where(p =>
                (p.User.GameCenterId != null && ids.Contains("gc_" + p.User.GameCenterId)) ||
                (p.User.FacebookId != null && ids.Contains("fb_" + p.User.FacebookId)));
            return new GetFriendsPlayerSummaryResponseDto
            {
                Status = OperationStatus.Ok,
                NextLeaderboardResetDate = new DateTime(Store.NextDailyReset(Store.Now), DateTimeKind.Utc).ToString("o"),
                PlayerSummaries = friends.Select(p => p.Summary).ToList()
            };
        }
    }
}
