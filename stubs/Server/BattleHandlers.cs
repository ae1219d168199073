// Stand-in for the game's server: a plain in-memory program that answers the calls of ServiceClient.
// It is NOT the real server. This file: matchmaking, visits, battles and replays.
using System;
using System.Collections.Generic;
using System.Linq;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo.Server
{
    using Math = System.Math; // not the game's TelreVo.Math

    internal static class BattleHandlers
    {
        // A raid keeps its defender locked (out of the search, GetPlayer refused) until it ends, or at most this
        // long after the opponent was found (preparation and battle time with some slack).
        private static readonly long LockTicks = TimeSpan.FromMinutes(5).Ticks;

        // Entries kept in a player's battle log (each with its replay) and raid history.
        private const int LogLength = 20;

        public static void Register(GameServer server)
        {
            server.On<FindOpponent>("FindOpponent", true, FindOpponent);
            server.On<VisitPlayer>("VisitPlayer", true, VisitPlayer);
            server.On<StartBattle>("StartBattle", true, StartBattle);
            server.On<EndBattle>("EndBattle", true, (call, req) => new EndBattleResponseDto { Status = End(call.Store, call.Player, req) });
            server.On<PauseBattle>("PauseBattle", true, PauseBattle);
            server.On<CancelBattle>("CancelBattle", true, CancelBattle);
            server.On<GetReplay>("GetReplay", true, GetReplay);
        }

        /// <summary>
        /// The player's raid in progress, or null; a raid past the lock time lapses.
        /// </summary>
        private static BattleStateDto Active(Store.Player player)
        {
            var battle = player.BattleLog.ActiveBattle;
            if (battle != null && battle.BattleStartTicks + LockTicks < Store.Now)
            {
                player.BattleLog.ActiveBattle = null;
                return null;
            }
            return battle;
        }

        /// <summary>
        /// Who is raiding <paramref name="defender"/> now, or null.
        /// </summary>
        internal static Store.Player Attacker(Store store, Store.Player defender)
        {
            return store.Players.Values.FirstOrDefault(p => p != defender && Active(p) != null && Active(p).Opponent.Id == defender.Dto.Id);
        }

        private static bool Immune(Store.Player player)
        {
            return player.Dto.Immunity.EndTicks > Store.Now;
        }

        private static bool SameGuild(Store.Player a, Store.Player b)
        {
            return !string.IsNullOrEmpty(a.Summary.GuildId) && a.Summary.GuildId == b.Summary.GuildId;
        }

        private static FindOpponentResponseDto Opponent(Store.Player target, OperationStatus status)
        {
            if (target == null)
            {
                return new FindOpponentResponseDto { Status = status, ServerTicks = Store.Now };
            }
            return new FindOpponentResponseDto
            {
                Status = status,
                OpponentId = target.Dto.Id,
                World = target.Dto.World,
                Inventory = target.Dto.Inventory,
                Summary = target.Summary,
                ServerTicks = Store.Now
            };
        }

        /// <summary>
        /// Revenge (OpponentId given): that player unless unknown (NotFound), immune (Immunity), in the caller's
        /// guild (SameGuild) or under attack (PlayerStateLocked). Otherwise the stored player whose rating is
        /// nearest the caller's, never the caller, none in ExcludeIds (player or summary id), immune, under
        /// attack or in the caller's guild; NotFound when there is none. Such a search costs the match cost of the
        /// caller's Tree of Life level, as the client deducts it before it searches. The found player is locked for
        /// the raid; a new search drops the caller's previous target. Attacking ends the caller's own shield (the client
        /// warns of that before it searches).
        /// </summary>
        private static object FindOpponent(GameServer.Call call, FindOpponent req)
        {
            var me = call.Player;
            var store = call.Store;
            me.BattleLog.ActiveBattle = null;
            Store.Player target;
            if (!string.IsNullOrEmpty(req.OpponentId))
            {
                target = store.FindPlayer(req.OpponentId);
                if (target == null || target == me)
                {
                    return Opponent(null, OperationStatus.NotFound);
                }
                if (Immune(target))
                {
                    return Opponent(null, OperationStatus.Immunity);
                }
                if (SameGuild(me, target))
                {
                    return Opponent(null, OperationStatus.SameGuild);
                }
                if (Attacker(store, target) != null)
                {
                    return Opponent(null, OperationStatus.PlayerStateLocked);
                }
            }
            else
            {
                eItemTypeId payType;
                int cost;
                if (Rules.Data.ProgressionData.GetMatchCost(WorldDtoHelper.TreeOfLifeLevel(me.Dto.World), out payType, out cost))
                {
                    InventoryHelper.Add(me.Dto.Id, me.Dto.Inventory, WorldDtoHelper.GetInventoryMax(me.Dto.World, Rules.Data.BuildingFunctionData),
                        payType, -cost, "FindOpponent");
                }
                var excluded = new HashSet<string>(req.ExcludeIds ?? new List<string>());
                target = store.Players.Values
                    .Where(p => p != me && !excluded.Contains(p.Dto.Id) && !excluded.Contains(p.Summary.Id) &&
                                !Immune(p) && !SameGuild(me, p) && Attacker(store, p) == null)
                    .OrderBy(p => Math.Abs(p.Summary.Rating - me.Summary.Rating))
                    .FirstOrDefault();
                if (target == null)
                {
                    return Opponent(null, OperationStatus.NotFound);
                }
            }
            me.Dto.Immunity.EndTicks = 0;
            me.BattleLog.ActiveBattle = new BattleStateDto
            {
                BattleStartTicks = Store.Now,
                Attacker = Store.Copy(me.Dto),
                AttackerSummary = Store.Copy(me.Summary),
                Opponent = Store.Copy(target.Dto),
                OpponentSummary = Store.Copy(target.Summary)
            };
            return Opponent(target, OperationStatus.Ok);
        }

        private static object VisitPlayer(GameServer.Call call, VisitPlayer req)
        {
            var target = call.Store.FindPlayer(req.Id);
            return target == null || target == call.Player ? Opponent(null, OperationStatus.NotFound) : Opponent(target, OperationStatus.Ok);
        }

        private static object StartBattle(GameServer.Call call, StartBattle req)
        {
            var battle = Active(call.Player);
            if (battle == null || battle.Opponent.Id != req.OpponentId)
            {
                return new StartBattleResponseDto { Status = OperationStatus.FailedInvalidState };
            }
            battle.BattleStartTicks = Store.Now;
            return new StartBattleResponseDto { Status = OperationStatus.Ok };
        }

        /// <summary>
        /// Keeps the battle state of a raid the client had to leave; GetPlayer ends it when the client sends it.
        /// </summary>
        private static object PauseBattle(GameServer.Call call, PauseBattle req)
        {
            var battle = Active(call.Player);
            if (battle == null)
            {
                return new EndBattleResponseDto { Status = OperationStatus.FailedInvalidState };
            }
            battle.WasPaused = true;
            call.Player.BattleLog.FailedClientBattle = req.BattleState;
            return new EndBattleResponseDto { Status = OperationStatus.Ok };
        }

        private static object CancelBattle(GameServer.Call call, CancelBattle req)
        {
            var battle = Active(call.Player);
            if (battle == null || battle.Opponent.Id != req.OpponentId)
            {
                return new EndBattleResponseDto { Status = OperationStatus.FailedInvalidState };
            }
            call.Player.BattleLog.ActiveBattle = null;
            return new EndBattleResponseDto { Status = OperationStatus.Ok };
        }

        /// <summary>
        /// Replay <paramref name="req"/>.ReplayId is the one of the caller's battle log entry at that index.
        /// </summary>
        private static object GetReplay(GameServer.Call call, GetReplay req)
        {
            var replays = call.Player.BattleLog.AttackReplays;
            if (req.ReplayId < 0 || req.ReplayId >= replays.Count)
            {
                return new GetReplayResponseDto { Status = OperationStatus.NotFound };
            }
            return new GetReplayResponseDto { Status = OperationStatus.Ok, Replay = replays[req.ReplayId] };
        }

        /// <summary>
        /// Stores a battle's result. The attacker gains the XP of what was destroyed and the reward pack that the result
        /// state adds with the caller's seed (PvE with a star or more, PvP always), which moves the seed on as on the
        /// client. PvE: the attacker gains the loot, the map's progression is kept, a won daily map's slot is cleared. PvP (the caller's raid in progress
        /// on OpponentId, else FailedInvalidState): loot moves from defender to attacker, ratings change (the
        /// attacker's by the client's rule, PlayerData.CalculateAttackerRatingDelta; the defender's the opposite, never
        /// below a rating of 0), the
        /// defender gets immunity (PlayerDtoHelper.SetBattleImmunity), its destroyed buildings, the spectres, a battle log entry with the replay
        /// (both bases as they were when the opponent was found), and the attacker a raid history entry.
        /// </summary>
        internal static OperationStatus End(Store store, Store.Player me, EndBattle battle)
        {
            var raid = IsPvE(battle) ? null : Active(me);
            var defender = IsPvE(battle) ? null : store.FindPlayer(battle.OpponentId);
            if (!IsPvE(battle) && (raid == null || defender == null || raid.Opponent.Id != defender.Dto.Id))
            {
                return OperationStatus.FailedInvalidState;
            }
            var inventory = me.Dto.Inventory;
            inventory.GoldDust += battle.GoldDustGained;
            inventory.Essence += battle.EssenceGained;
            inventory.RainbowEssence += battle.RainbowEssenceGained;
            RemoveGuildTroops(inventory, battle.AttackerGuildTroopsDamageInfo);
            AwardXP(me.Summary, battle.XPOnDestroyed);
            if (IsPvE(battle))
            {
                if (battle.NumStars > 0)
                {
                    var mapId = (eMapId)Enum.Parse(typeof(eMapId), battle.OpponentId);
                    var mode = (eMapModeId)Enum.Parse(typeof(eMapModeId), battle.PvEMapMode);
                    PlayerDtoHelper.AddRewardPack(me.Dto, inventory, mapId, mode, battle.NumStars, Rules.Data);
                    if (ProgressionDtoHelper.IsDailyMap(mapId))
                    {
                        ProgressionDtoHelper.ClearDaily(me.Dto, mode);
                    }
                }
                Progress(me.Dto.Progression, battle);
                return OperationStatus.Ok;
            }
            PlayerDtoHelper.AddRewardPack(me.Dto, inventory, eMapId.LBS_PLAYER_BASE_000, eMapModeId.LMT_NULL, battle.NumStars, Rules.Data);

            me.BattleLog.ActiveBattle = null;
            me.BattleLog.FailedClientBattle = null;

            var lost = defender.Dto.Inventory;
            lost.GoldDust = Math.Max(0, lost.GoldDust - battle.GoldDustTaken);
            lost.Essence = Math.Max(0, lost.Essence - battle.EssenceTaken);
            lost.RainbowEssence = Math.Max(0, lost.RainbowEssence - battle.RainbowEssenceTaken);
            RemoveGuildTroops(lost, battle.OpponentGuildTroopsDamageInfo);

            int delta;
            Rules.Data.PlayerData.CalculateAttackerRatingDelta(me.Summary.Rating, defender.Summary.Rating, battle.NumStars, out delta);
            int defenderDelta = Math.Max(-delta, -defender.Summary.Rating);
            Rate(me, delta);
            Rate(defender, defenderDelta);
            if (battle.NumStars > 0)
            {
                me.Summary.AttacksWon++;
                me.Summary.DailyAttacksWon++;
            }
            else
            {
                defender.Summary.DefendsWon++;
                defender.Summary.DailyDefendsWon++;
            }

            PlayerDtoHelper.SetBattleImmunity(defender.Dto, battle.NumStars, battle.PerDestroyed, Store.Now, Rules.Data);
            defender.Dto.DestroyedBuildingIds = (battle.DamagedBuildings ?? new List<DamagedBuildingInfoDto>())
                .Where(b => b.HealthRemain <= 0).Select(b => b.Id).ToList();
            defender.Dto.SpectreBuildingsInfo.AddRange(battle.DestroyedCharacters ?? new List<SpectreInfoDto>());

            var log = defender.BattleLog;
            log.AttackInfos.Insert(0, new AttackInfoDto
            {
                AttackerId = me.Dto.Id,
                AttackerName = me.Summary.Name,
                AttackerGuildId = me.Summary.GuildId,
                AttackerGuildName = me.Summary.GuildName,
                AttackerGuildCrest = me.Summary.GuildCrest,
                AttackerRating = me.Summary.Rating,
                AttackerNumStars = battle.NumStars,
                MyRating = defender.Summary.Rating,
                MyRatingDelta = defenderDelta,
                TimeOfAttackTicks = Store.Now,
                DeployInfos = battle.DeployInfos,
                CanRevenge = true,
                GoldDustTaken = battle.GoldDustTaken,
                EssenceTaken = battle.EssenceTaken,
                RainbowEssenceTaken = battle.RainbowEssenceTaken,
                ReplayAvailable = true,
                PerDestroyed = (int)battle.PerDestroyed
            });
            log.AttackReplays.Insert(0, new AttackReplayDto
            {
                Seed = battle.Seed,
                StartTicks = battle.BattleStartTime,
                EndFrame = battle.BattleEndFrame,
                Actions = battle.Actions,
                Attacker = new ReplayPlayerStateDto(raid.Attacker, raid.AttackerSummary),
                Defender = new ReplayPlayerStateDto(raid.Opponent, raid.OpponentSummary)
            });
            Trim(log.AttackInfos);
            Trim(log.AttackReplays);
            me.BattleLog.RaidHistory.Insert(0, new RaidInfoDto { OpponentRatingId = defender.Dto.Id, PvpCooldownEndTicks = Store.Now });
            Trim(me.BattleLog.RaidHistory);
            return OperationStatus.Ok;
        }

        /// <summary>
        /// A campaign battle on a map of the caller's progression, in its mode (index 0 for LMT_NORMAL, 1
        /// LMT_HEROIC, 2 LMT_LEGENDARY): the best stars and destruction so far, the loot left (what was
        /// available less what was taken) and the buildings destroyed, which stay destroyed there.
        /// </summary>
        private static void Progress(ProgressionDto progression, EndBattle battle)
        {
            var node = progression.Loot.FirstOrDefault(n => n.Id == battle.OpponentId);
            int mode = Array.IndexOf(new[] { "LMT_NORMAL", "LMT_HEROIC", "LMT_LEGENDARY" }, battle.PvEMapMode);
            if (node == null || mode < 0)
            {
                return;
            }
            node.StarCount[mode] = Math.Max(node.StarCount[mode], battle.NumStars);
            node.PerDestroyed[mode] = Math.Max(node.PerDestroyed[mode], battle.PerDestroyed);
            node.GoldDust[mode] = Math.Max(0, battle.GoldDustAvailable - battle.GoldDustTaken);
            node.Essence[mode] = Math.Max(0, battle.EssenceAvailable - battle.EssenceTaken);
            node.RainbowEssence[mode] = Math.Max(0, battle.RainbowEssenceAvailable - battle.RainbowEssenceTaken);
            var destroyed = node.DestroyedBuildingIds[mode];
            foreach (var building in battle.DamagedBuildings ?? new List<DamagedBuildingInfoDto>())
            {
                if (building != null && building.HealthRemain <= 0 && !destroyed.Any(b => b.Id == building.Id))
                {
                    destroyed.Add(new BuildingState { Id = building.Id });
                }
            }
        }

        internal static bool IsPvE(EndBattle battle)
        {
            return !string.IsNullOrEmpty(battle.PvEMapMode) && battle.PvEMapMode != "LMT_NULL";
        }

        private static void Trim<T>(List<T> list)
        {
            if (list.Count > LogLength)
            {
                list.RemoveRange(LogLength, list.Count - LogLength);
            }
        }

        /// <summary>
        /// A rating change, also counted into the day and week of the player's league and the best rating.
        /// </summary>
        private static void Rate(Store.Player player, int delta)
        {
            Store.Roll(player);
            var summary = player.Summary;
            summary.Rating += delta;
            summary.DailyRatingDelta += delta;
            summary.WeeklyRatingDelta += delta;
            player.BestRating = Math.Max(player.BestRating, summary.Rating);
        }

        /// <summary>
        /// XP as the client awards it (PlayerState.AwardXP): at most one level a time, the rest carried over.
        /// </summary>
        internal static void AwardXP(PlayerSummaryDto summary, int amount)
        {
            int required = Rules.Data.PlayerData.GetLevelRequiredXP(summary.Level);
            summary.XP += amount;
            if (summary.XP >= required)
            {
                summary.Level++;
                summary.XP -= required;
            }
        }

        private static void RemoveGuildTroops(InventoryDto inventory, List<GuildTroopsDamageInfoDto> used)
        {
            foreach (var troop in used ?? new List<GuildTroopsDamageInfoDto>())
            {
                var held = inventory.GuildTroops.FirstOrDefault(t => t.CharId == troop.CharId && t.Level == troop.Level);
                inventory.GuildTroops.Remove(held);
            }
        }
    }
}
