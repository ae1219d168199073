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
    /// entities whose levels answer unlock checks (the building, or a bare BuildingEntity on its Dto standing
    /// in for the prefab), the army forts' room and the storage caps.
    /// </summary>
    public static void Keep(WorldEntityDto dto, BuildingEntity building = null)
    {
        World world = World.Instance;
        string cached;
        if (CachedBy.TryGetValue(dto.AssetId, out cached))
        {
            BuildingEntity entity = building ?? new GameObject(dto.AssetId).AddComponent<BuildingEntity>();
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
    public static TutorialController TutorialScene()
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

    /// <summary>
    /// The home scene's camera, input and interface (engine content) over HomeWorld, wired by Part: the main
    /// camera with its DRCamera, set up as World.Load does, and the AudioListener; the curves of the Boot
    /// scene's CurveHelper; the World's collision map, building boundary and attack range prefabs; the
    /// EntityFactory; the effect prefabs of the VFXResource asset; UIStatic with its prefabs (timer, health
    /// bar, text shadow, log message) and move arrows (sprites that are buttons); under the GUI root
    /// GUIController and the HUD, UIMain, with their windows; the InputManager on that camera and interface,
    /// enabled as GamePlayGameState.OnBegin does; then their first frame, which starts them.
    /// </summary>
    public static UIMain HomeScene()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        TelreVo.DRCamera drCamera = camera.AddComponent<TelreVo.DRCamera>();
        new GameObject("AudioListener").AddComponent<AudioListener>();
        drCamera.Init();
        Wire(CurveHelper.Instance, 1);
        World.Instance.mCollisionMap = World.Instance.gameObject.AddComponent<CollisionMap>();
        typeof(World).GetProperty("mBuildingBoundary").SetValue(World.Instance, Part<BuildingBoundary>(1, null, World.Instance.transform));
        foreach (string range in new[] { "AttackRange", "MinAttackRange" })
        {
            GameObject prefab = Prefab<UIScaleCurve>(0);
            new GameObject("Indicator").transform.parent = prefab.transform;
            typeof(World).GetField(range).SetValue(World.Instance, prefab);
        }
        Part<EntityFactory>(0);
        foreach (FieldInfo effect in typeof(VFXResource).GetFields())
        {
            if (effect.FieldType == typeof(GameObject))
            {
                effect.SetValue(GameData.Instance.vfxResource, Prefab<Transform>(0));
            }
        }
        Part<UIStatic>(2, s =>
        {
            s.timerPrefab = Prefab<UITimer>(2);
            s.healthBarPrefab = Prefab<UIHealthbar>(2);
            s.textShadowTemplate = s.textDropShadowTemplate = Prefab<UIShadowGroup>(1);
            var message = new GameObject("LogMessage", typeof(TextMesh), typeof(MeshRenderer));
            message.transform.parent = Shelf();
            new GameObject("Background", typeof(exSpriteBorder)).transform.parent = message.transform;
            s.logger = Part<UILogger>(0, logger => logger.logMessagePrefab = message, s.transform);
            s.moveArrows = Part<UIMoveArrows>(1, null, s.transform);
            foreach (exSprite arrow in new[] { s.moveArrows.left, s.moveArrows.right, s.moveArrows.up, s.moveArrows.down })
            {
                arrow.gameObject.AddComponent<UIInGameButton>();
            }
        });
        Transform gui = new GameObject("GUI").transform;
        Part<GUIController>(3, null, gui, true);
        UIMain ui = Part<UIMain>(4, null, gui, true);
        Part<InputManager>(1, input => { input.sceneCamera = camera.camera; input.drCamera = drCamera; input.hudObject = gui.gameObject; }).SetEnable(true);
        StandIn.RunFrame();
        return ui;
    }

    /// <summary>
    /// A finished building of the player's world as World.Load leaves it in the home scene (after HomeScene):
    /// a new Dto added to the world, the entity EntityFactory makes of it from its prefab (BuildingPrefab),
    /// set up against the player, in the collision map, among the World's buildings and kept as Keep keeps it.
    /// </summary>
    public static T Building<T>(eEntityAssetId assetId, int x, int z) where T : BuildingEntity
    {
        World world = World.Instance;
        var dto = new WorldEntityDto
        {
            Id = new IdGenerator().Generate(world.Dto.Entities),
            Level = 1,
            AssetId = assetId.ToString(),
            AssetType = GameData.Instance.data.BuildingData.GetProperties(assetId).Type.ToString(),
            GridX = x,
            GridZ = z,
            State = WorldEntityState.Idle,
            Param = new Dictionary<string, string>()
        };
        world.Dto.Entities.Add(dto);
        BuildingPrefab(assetId);
        var entity = (T)EntityFactory.Instance.CreateBuildingEntity(dto, Player.Instance.MapState.Dto.Id);
        entity.transform.parent = world.transform;
        entity.SetDto(dto, Player.Instance.MapState.Dto);
        world.mCollisionMap.Set(entity, WorldCollisionMap.Mask.structure, true);
        world.Buildings.Add(entity);
        Keep(dto, entity);
        return entity;
    }

    /// <summary>
    /// The building's prefab (engine content) where EntityFactory loads it: the asset's class with its sizes
    /// from the building table, its Representation, UI attachment and animations, wired by Part.
    /// </summary>
    public static void BuildingPrefab(eEntityAssetId assetId)
    {
        BuildingProperties props = GameData.Instance.data.BuildingData.GetProperties(assetId);
        var go = new GameObject(assetId.ToString());
        go.SetActive(false);
        go.transform.parent = Shelf();
        var entity = (BuildingEntity)go.AddComponent(typeof(World).Assembly.GetType(AssetIdToClassName.Find(assetId) ?? "BuildingEntity"));
        entity.assetId = assetId;
        entity.type = props.Type;
        entity.mGroundSizeX = props.Size.x;
        entity.mGroundSizeZ = props.Size.y;
        entity.mCollisionSizeX = props.CollisionSize.x;
        entity.mCollisionSizeZ = props.CollisionSize.y;
        entity.Representation = Part<EntityRepresentation>(1, r => r.BaseEntity = entity, go.transform);
        entity.UIAttachment = Prefab<UIWorldAttachment>(0);
        entity.selectedAnimation = entity.selectedAnimationLoop = entity.badAnimationLoop = new AnimationClip();
        Wire(entity, 2);
        go.SetActive(true);
        StandIn.Assets["Prefabs/Build/" + assetId] = go;
    }

    /// <summary>A prefab (engine content): a Part on the shelf, which keeps it out of the running scene.</summary>
    public static GameObject Prefab<T>(int depth) where T : Component
    {
        return Part<T>(depth, null, Shelf()).gameObject;
    }

    static Transform Shelf()
    {
        if (sShelf == null)
        {
            sShelf = new GameObject("Prefabs");
            sShelf.SetActive(false);
        }
        return sShelf.transform;
    }

    static GameObject sShelf;

    /// <summary>Selects a building as a tap on it does (InputModeGame): the move mode takes it and the HUD offers its commands.</summary>
    public static void Select(BuildingEntity building)
    {
        building.OnSelected(false);
        new InputGame_MoveEntity(building).init();
    }

    /// <summary>
    /// A part of a scene (engine content) on bare GameObjects, wired as the scene wires it: the component on
    /// an object of its own (set first by <paramref name="set"/>), then each public field that holds a scene
    /// object and is still empty, down to <paramref name="depth"/> levels: the component of just that type on
    /// an ancestor, else a child of its own, in a group of its own, wired the same way (a string empty, a curve
    /// holding one for a second, an array's empty places or six of them, an asset a blank one, a text with its
    /// TextMesh, renderer and, in the interface, UITextMeshShadow; entities are linked at run time). A
    /// <paramref name="screen"/>'s windows (a UIEntity other than a button, a UIPanelVisibilityControl) sit
    /// beside it and stay hidden until shown, as the scene keeps them. The part wakes once it is wired.
    /// </summary>
    public static T Part<T>(int depth, Action<T> set = null, Transform parent = null, bool screen = false) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.parent = parent;
        T part = go.GetComponent<T>() ?? go.AddComponent<T>();
        if (set != null)
        {
            set(part);
        }
        Wire(part, depth, screen);
        go.SetActive(true);
        return part;
    }

    static void Wire(Component part, int depth, bool screen = false)
    {
        foreach (FieldInfo field in depth > 0 ? part.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance) : new FieldInfo[0])
        {
            Type type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
            object value = field.GetValue(part);
            if (type == typeof(string) && value == null)
            {
                field.SetValue(part, string.Empty);
            }
            if (type == typeof(AnimationCurve) && value == null)
            {
                field.SetValue(part, new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 1f)));
            }
            if ((value is UnityEngine.Object ? (UnityEngine.Object)value != null : value != null && !field.FieldType.IsArray)
                || !typeof(UnityEngine.Object).IsAssignableFrom(type) || type.IsAbstract || typeof(Entity).IsAssignableFrom(type))
            {
                continue;
            }
            if (field.FieldType.IsArray)
            {
                Array items = (Array)value ?? Array.CreateInstance(type, 6);
                for (int i = 0; i < items.Length; i++)
                {
                    items.SetValue(items.GetValue(i) ?? SceneObject(part, field.Name, type, depth, false), i);
                }
                field.SetValue(part, items);
            }
            else
            {
                field.SetValue(part, SceneObject(part, field.Name, type, depth, screen));
            }
        }
    }

    static object SceneObject(Component part, string name, Type type, int depth, bool screen)
    {
        if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
        {
            var asset = type == typeof(Material) ? new Material(new Shader()) : (UnityEngine.Object)type.GetConstructor(Type.EmptyTypes)?.Invoke(null);
            if (asset != null)
            {
                asset.name = name;
            }
            return asset;
        }
        for (Transform t = part.transform.parent; t != null && type != typeof(Transform) && type != typeof(GameObject); t = t.parent)
        {
            if (t.GetComponent(type) != null && t.GetComponent(type).GetType() == type)
            {
                return t.GetComponent(type);
            }
        }
        bool window = screen && (typeof(UIEntity).IsAssignableFrom(type) || type == typeof(UIPanelVisibilityControl)) && !typeof(UIButton).IsAssignableFrom(type);
        var go = new GameObject(name);
        go.transform.parent = new GameObject(name + "Group").transform;
        go.transform.parent.parent = window && part.transform.parent != null ? part.transform.parent : part.transform;
        go.SetActive(!window);
        if (type == typeof(UITextMeshShadow) || type == typeof(TextMesh))
        {
            go.AddComponent<TextMesh>();
            go.AddComponent<MeshRenderer>();
        }
        if (type == typeof(UITextMeshShadow) || type == typeof(TextMesh) && part is UIEntity)
        {
            go.AddComponent<UITextMeshShadow>();
        }
        Component found = type == typeof(GameObject) || type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
        Wire(found, depth - 1);
        return type == typeof(GameObject) ? (object)go : found;
    }
}
