using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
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
    /// Home, plus the home base's World without its scene content (buildings need prefabs): the Main
    /// scene never arrives here, so the login state's wait for it is dropped, and the World gets the
    /// player's world and the server's clock as World.InitializeFromServer gives them. The new player
    /// first goes through the tutorial by its own commands (Tutorial) until <paramref name="until"/>, and
    /// the server's answer after it sets up the player.
    /// </summary>
    public static World HomeWorld(eTutorialStep until = eTutorialStep.Complete, bool keepDevice = false)
    {
        GetPlayerResponseDto dto = Home(keepDevice);
        World world = new GameObject("World").AddComponent<World>();
        world.mode = World.eMode.normalonline;
        world.Clock.SetServerTime(dto.ServerTicks);
        Tutorial(until);
        dto = Reload();
        GameStateManager.Instance.async = null;
        Player.Instance.InitializeFromServerLocal(dto);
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
    /// entities whose levels answer unlock checks (a bare BuildingEntity on the building's Dto stands in for
    /// the prefab), the army forts' room and the storage caps.
    /// </summary>
    public static void Keep(WorldEntityDto dto)
    {
        World world = World.Instance;
        string cached;
        if (CachedBy.TryGetValue(dto.AssetId, out cached))
        {
            BuildingEntity entity = new GameObject(dto.AssetId).AddComponent<BuildingEntity>();
            entity.OnReplicate(dto);
            typeof(World).GetProperty(cached).SetValue(world, entity);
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
        { eEntityAssetId.BBS_HERO_PORTAL.ToString(), "CachedHeroPortal" }
    };

    /// <summary>
    /// A scene object with its component (engine content): every public field of a GameObject,
    /// component or asset type that is still unset gets an object of its own (under it), down to
    /// <paramref name="depth"/> levels, before Awake runs, as the scene has them wired; what the
    /// scene's prefabs hold is added by <paramref name="prefabs"/>.
    /// </summary>
    public static T Scene<T>(Action<T> prefabs = null, int depth = 3) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        var component = (T)Wire(go, typeof(T), depth);
        if (prefabs != null)
        {
            prefabs(component);
        }
        go.SetActive(true);
        return component;
    }

    /// <summary>Adds the component to an object of the scene, wired as Scene wires it.</summary>
    public static T Scene<T>(GameObject go, int depth = 3) where T : Component
    {
        return (T)Wire(go, typeof(T), depth);
    }

    // What the scene's objects carry beside a component that the component looks up on its own object.
    static readonly Dictionary<Type, Type> Beside = new Dictionary<Type, Type>
    {
        { typeof(UITextMeshShadow), typeof(TextMesh) },
        { typeof(UIButton), typeof(exSprite) },
        { typeof(Entity), typeof(Animation) }
    };

    static Component Wire(GameObject go, Type type, int depth)
    {
        foreach (KeyValuePair<Type, Type> beside in Beside)
        {
            if (beside.Key.IsAssignableFrom(type) && go.GetComponent(beside.Value) == null)
            {
                Wire(go, beside.Value, 0);
            }
        }
        Component component = go.GetComponent(type) ?? go.AddComponent(type);
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            object value = field.GetValue(component);
            if (value != null && !(value is UnityEngine.Object o && o == null))
            {
                continue;
            }
            Type fieldType = field.FieldType;
            if (fieldType.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(fieldType.GetElementType()))
            {
                field.SetValue(component, Array.CreateInstance(fieldType.GetElementType(), 0));
            }
            else if (typeof(UnityEngine.Object).IsAssignableFrom(fieldType) && !typeof(Component).IsAssignableFrom(fieldType) &&
                     fieldType != typeof(GameObject) && !fieldType.IsAbstract)
            {
                field.SetValue(component, Activator.CreateInstance(fieldType, true));
            }
            else if (depth > 0 && (fieldType == typeof(GameObject) || (typeof(Component).IsAssignableFrom(fieldType) && !fieldType.IsAbstract)))
            {
                var child = new GameObject(field.Name);
                child.transform.parent = go.transform;
                field.SetValue(component, fieldType == typeof(GameObject) ? (object)child
                    : fieldType == typeof(Transform) ? child.transform : Wire(child, fieldType, depth - 1));
            }
        }
        return component;
    }

    /// <summary>
    /// The home scene's parts that the tutorial and the building commands reach (engine content), wired
    /// as the scene has them: camera, input, UI, the attack selection's first two campaign nodes and the
    /// tutorial's controller.
    /// </summary>
    public static TutorialController HomeScene()
    {
        ProgressionJobs.NewCamera();
        Scene<InputManager>();
        TakeLog();
        Scene<UIStatic>(ui =>
        {
            Scene<UIShadowGroup>(ui.textShadowTemplate);
            Scene<UIShadowGroup>(ui.textDropShadowTemplate);
            ui.logger.logMessagePrefab.AddComponent<TextMesh>();
            Scene<exSpriteBorder>(new GameObject("Background")).transform.parent = ui.logger.logMessagePrefab.transform;
            // The move widget's base for each ground size, 1 to 4 cells.
            ui.moveArrows.baseSize = new[] { "1", "2", "3", "4" }.Select(size => ui.moveArrows.gameObject.AddComponent<exSprite>()).ToArray();
            Scene<UITimer>(ui.timerPrefab);
            foreach (exSprite arrow in new[] { ui.moveArrows.left, ui.moveArrows.right, ui.moveArrows.up, ui.moveArrows.down })
            {
                Scene<UIInGameButton>(arrow.gameObject);
            }
        });
        Scene<UIMain>(main => main.missionPopup.hintImage.renderer.sharedMaterial = new Material((Shader)null));
        Scene<GUIController>(gui =>
        {
            // The attack selection's campaign map with the tutorial's two nodes, named by their templates.
            UIAttackSelection selection = Scene<UIAttackSelection>(gui.AttackSelection.gameObject);
            selection.btnHeroic.name = eMapModeId.LMT_HEROIC.ToString();
            var campaign = new GameObject("Map");
            campaign.transform.parent = selection.scrollMap.transform;
            foreach (Transform part in selection.scrollMap.GetComponentsInChildren<Transform>(true))
            {
                part.gameObject.AddComponent<BoxCollider>();
            }
            foreach (string map in new[] { "NPC_PVE_001", "NPC_PVE_002" })
            {
                var go = new GameObject(map);
                go.transform.parent = campaign.transform;
                UIButtonPVEMapNode node = Scene<UIButtonPVEMapNode>(go);
                node.Cave.AddComponent<exSprite>();
                node.Pit.AddComponent<exSprite>();
                node.AttackButton.gameObject.AddComponent<exSpriteBorder>();
                node.Trophies.Trophies = new[] { go.AddComponent<exSprite>(), go.AddComponent<exSprite>(), go.AddComponent<exSprite>() };
            }
        });
        TutorialController tutorial = Scene<TutorialController>(t =>
        {
            t.RequestNameDialog.SetActive(false);
            t.ConfirmNameDialog.SetActive(false);
        });
        StandIn.RunFrame();
        return tutorial;
    }

    /// <summary>A tap on the button, as InputModeGUI hands it down and up.</summary>
    public static void Click(UIButton button)
    {
        button.isAnimate = false;
        button.OnDown(Vector2.zero);
        button.OnUp(Vector2.zero, true);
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
