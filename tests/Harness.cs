using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Net;
using TelreVo.Server;
using UnityEngine;
using Xunit;

// The engine stand-in and the game's singletons are process-wide: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the game as the host does: the server stand-in on a free local port, Boot on a fresh
/// engine, frames until a condition holds. The console is captured so a test can see the log.
/// </summary>
public static class Harness
{
    static GameServer sServer;
    static readonly StringWriter sLog = new StringWriter();
    static readonly TextWriter sOut = TextWriter.Synchronized(sLog);

    public static GameServer Server
    {
        get
        {
            if (sServer == null)
            {
                Console.SetOut(sOut);
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                int port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                sServer = new GameServer(port);
                sServer.Start();
            }
            return sServer;
        }
    }

    /// <summary>A new, empty server stand-in in place of the one the earlier tests filled.</summary>
    public static void NewServer()
    {
        if (sServer != null)
        {
            sServer.Stop();
            sServer = null;
        }
    }

    /// <summary>The log written since the last call.</summary>
    public static string TakeLog()
    {
        lock (sOut)
        {
            string text = sLog.ToString();
            sLog.GetStringBuilder().Clear();
            return text;
        }
    }

    /// <summary>
    /// A new engine and a new device (empty preferences), or the same device when keepDevice is set.
    /// </summary>
    public static void NewEngine(bool keepDevice = false)
    {
        StandIn.Reset();
        if (!keepDevice)
        {
            StandIn.PersistentDataPath = Path.Combine(Path.GetTempPath(), "telrevo-tests", Guid.NewGuid().ToString("N"));
        }
    }

    /// <summary>Starts the game with Boot and runs it until the Main scene is requested.</summary>
    public static void Boot(bool keepDevice = false)
    {
        string url = Server.BaseUrl;
        NewEngine(keepDevice);
        TakeLog();
        new GameObject("Boot").AddComponent<Boot>().ServiceUrl = url;
        StandIn.RunFrame();
        Connection.Instance.OnGetPlayerComplete += dto => LastPlayer = dto;
        RunUntil(() => GameStateManager.Instance.async != null);
    }

    /// <summary>The server's last GetPlayer answer.</summary>
    public static GetPlayerResponseDto LastPlayer { get; private set; }

    /// <summary>
    /// Boots, then sets up the player from the server's answer as LoginGameState.BeginInitWorld does
    /// before it builds the scene's world (which is engine content).
    /// </summary>
    public static GetPlayerResponseDto Home(bool keepDevice = false)
    {
        Boot(keepDevice);
        Player.Instance.InitializeFromServerLocal(LastPlayer);
        return LastPlayer;
    }

    /// <summary>
    /// Home, plus the home base's World with the Main scene's camera (Scene.Load; the rest of the scene is
    /// Scene.Home): the Main scene never arrives here, so the login state ends its wait for it (its OnEnd,
    /// as its pop after the world's set-up runs it; else each GetPlayer would set up the world again), and
    /// the World gets the player's world and the server's clock as World.InitializeFromServer gives them. The new player
    /// first goes through the tutorial by its own commands (Tutorial) until <paramref name="until"/>, and
    /// then the server's answer after it sets up the player.
    /// </summary>
    public static World HomeWorld(eTutorialStep until = eTutorialStep.Complete, bool keepDevice = false)
    {
        GetPlayerResponseDto dto = Home(keepDevice);
        GameStateManager.Instance.CurrentGameState.OnEnd();
        GameStateManager.Instance.async = null;
        World world = Scene.Load();
        world.Clock.SetServerTime(dto.ServerTicks);
        if (Player.Instance.UserState.GetTutorialProgression() < (int)until)
        {
            Tutorial(until);
            dto = Reload();
            Player.Instance.InitializeFromServerLocal(dto);
        }
        world.Dto = dto.World;
        world.Clock.SetServerTime(dto.ServerTicks);
        foreach (WorldEntityDto entity in dto.World.Entities)
        {
            Keep(entity);
        }
        return world;
    }

    /// <summary>
    /// The tutorial's commands from the player's step on until <paramref name="until"/> is reached, as
    /// TutorialController.AdvanceTutorial flushes them on leaving each step (with the name chosen in
    /// SetName); leaving AttackPVE01 and AttackPVE02 (AdvanceTutorialLocal) sends none.
    /// </summary>
    public static void Tutorial(eTutorialStep until)
    {
        World world = World.Instance;
        for (int step = Player.Instance.UserState.GetTutorialProgression() + 1; step <= (int)until; step++)
        {
            Player.Instance.UserState.AdvanceTutorial(step);
            if (step - 1 == (int)eTutorialStep.AttackPVE01 || step - 1 == (int)eTutorialStep.AttackPVE02)
            {
                continue;
            }
            string name = step - 1 == (int)eTutorialStep.SetName ? "player_" + Player.Instance.UserState.Dto.Id : null;
            world.FlushCommands(new TutorialAdvanceCommandDto { Step = step, Name = name }, world.Clock.Ticks);
            RunUntil(world.IsCommandSynced);
        }
    }

    /// <summary>The player as the server now holds it (a fresh GetPlayer).</summary>
    public static GetPlayerResponseDto Reload()
    {
        GetPlayerResponseDto last = LastPlayer;
        Connection.Instance.GetPlayerMap();
        RunUntil(() => LastPlayer != last);
        return LastPlayer;
    }

    /// <summary>
    /// What World.Load keeps of an own building for the rules (it needs the buildings' prefabs): the
    /// entities whose levels answer unlock checks (the building, or a bare BuildingEntity on its Dto standing
    /// in for the prefab), the army forts' room and the storage caps.
    /// </summary>
    public static void Keep(WorldEntityDto dto, BuildingEntity building = null)
    {
        World world = World.Instance;
        string cached;
        if (CachedBy.TryGetValue(dto.AssetId, out cached))
        {
            PropertyInfo property = typeof(World).GetProperty(cached);
            BuildingEntity entity = building ?? (BuildingEntity)new GameObject(dto.AssetId).AddComponent(property.PropertyType);
            entity.OnReplicate(dto);
            property.SetValue(world, entity);
        }
        typeof(World).GetProperty("ArmyFortCapacity").SetValue(world,
            WorldDtoHelper.GetAllArmyFortCapacity(world.Dto, GameData.Instance.data.BuildingFunctionData));
        Player.Instance.UserState.RefreshInventoryMax();
    }

    static readonly Dictionary<string, string> CachedBy = new Dictionary<string, string>
    {
        { eEntityAssetId.BBS_TREE_OF_LIFE.ToString(), "TreeOfLife" },
        { eEntityAssetId.BBS_RESEARCH_LAB.ToString(), "CachedResearchLab" },
        { eEntityAssetId.BBS_SPELL_FORGE.ToString(), "CachedSpellForge" },
        { eEntityAssetId.BBS_HERO_PORTAL.ToString(), "CachedHeroPortal" },
        { eEntityAssetId.BBS_GUILD_FORT.ToString(), "GuildFort" }
    };

    /// <summary>Sends what the game queued, as World does every few seconds, and waits for the server's acknowledgement.</summary>
    public static void Flush()
    {
        World.Instance.FlushCommands();
        RunUntil(World.Instance.IsCommandSynced);
    }

    /// <summary>Sends commands through the game's ServiceClient as World does and waits for the answer.</summary>
    public static CommandResponseDto Send(params CommandDto[] commands)
    {
        CommandResponseDto answer = null;
        Connection.Instance.Server.SendCommands(++sCommandId, new List<CommandDto>(commands),
            response => answer = (CommandResponseDto)response.Object);
        RunUntil(() => answer != null);
        return answer;
    }

    static int sCommandId;

    /// <summary>Runs frames until the condition holds; fails after the timeout.</summary>
    public static void RunUntil(Func<bool> condition, int timeoutMs = 15000)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.ElapsedMilliseconds > timeoutMs)
            {
                Assert.Fail("timed out; log:\n" + TakeLog());
            }
            StandIn.RunFrame();
            Thread.Sleep(2);
        }
    }
}
