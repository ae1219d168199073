using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using Xunit;

/// <summary>
/// The scenes' parts (engine content, not written) on bare GameObjects, wired as a loaded scene has them, and the
/// home (Main) scene made of them over Harness.HomeWorld.
/// </summary>
public static class Scene
{
    /// <summary>
    /// A part of a scene: the component on an object of its own (set first by <paramref name="set"/>), with what
    /// the object carries beside it (Beside; a renderer its material), then each public field that is still empty:
    /// a string empty, a curve one of a second, an asset a blank one, a field not set in the scene (HideInInspector)
    /// as the code leaves it, and, down to <paramref name="depth"/> levels, a scene object: the game's component of
    /// just that type on an ancestor, else a child of its own in a group of its own, wired the same way (an array's
    /// empty places, or six of them; an object with its renderer; a text of the interface with its
    /// UITextMeshShadow; entities are linked at run time). A <paramref name="screen"/>'s windows (a UIEntity other
    /// than a button, a UIPanelVisibilityControl) sit beside it and stay hidden until shown, as the scene keeps
    /// them. The part wakes once it is wired, before Awake as a loaded scene has it.
    /// </summary>
    public static T Make<T>(int depth, Action<T> set = null, Transform parent = null, bool screen = false) where T : Component
    {
        var go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.parent = parent;
        T part = (T)Add(go, typeof(T));
        if (set != null)
        {
            set(part);
        }
        Wire(part, depth, screen);
        go.SetActive(true);
        return part;
    }

    /// <summary>A prefab: a part on the shelf, which keeps it out of the running scene.</summary>
    public static GameObject Prefab<T>(int depth, Action<T> set = null) where T : Component
    {
        return Make<T>(depth, set, Shelf()).gameObject;
    }

    /// <summary>
    /// A list's row template, which the generic itemObject field cannot tell: a hidden part in a holder of its own
    /// under the list, out of the list's rows.
    /// </summary>
    public static T Template<T>(Component list, int depth, Action<T> set = null) where T : UIEntity
    {
        var holder = new GameObject("Template");
        holder.transform.parent = list.transform;
        T row = Make<T>(depth, set, holder.transform);
        row.gameObject.SetActive(false);
        list.GetType().GetField("itemObject").SetValue(list, row);
        return row;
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

    // What the scene's objects carry beside a component that the component looks up on its own object.
    static readonly Dictionary<Type, Type> Beside = new Dictionary<Type, Type>
    {
        { typeof(UITextMeshShadow), typeof(TextMesh) },
        { typeof(UIButton), typeof(exSprite) },
        { typeof(UIInfo_PropImg), typeof(exSprite) },
        { typeof(UIUnitDeployedIcon), typeof(exSprite) },
        { typeof(UISplashNotify), typeof(exSprite) },
        { typeof(UIFloatyText), typeof(MeshRenderer) },
        { typeof(Entity), typeof(Animation) }
    };

    static Component Add(GameObject go, Type type)
    {
        foreach (KeyValuePair<Type, Type> beside in Beside)
        {
            if (beside.Key.IsAssignableFrom(type) && go.GetComponent(beside.Value) == null)
            {
                Wire(go.AddComponent(beside.Value), 0);
            }
        }
        Component part = go.GetComponent(type) ?? go.AddComponent(type);
        foreach (Renderer renderer in go.GetComponents<Renderer>())
        {
            renderer.sharedMaterial = renderer.sharedMaterial ?? new Material(new Shader());
        }
        return part;
    }

    static void Wire(Component part, int depth, bool screen = false)
    {
        foreach (FieldInfo field in part.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
            object value = field.GetValue(part);
            if (field.IsDefined(typeof(HideInInspectorAttribute), false))
            {
                // Not set in the scene: a list empty, the rest as the code leaves it.
                field.SetValue(part, value ?? (field.FieldType.IsArray ? Array.CreateInstance(type, 0) : null));
                continue;
            }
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
                Array items = (Array)value ?? Array.CreateInstance(type, depth > 0 ? 6 : 0);
                for (int i = 0; i < items.Length; i++)
                {
                    items.SetValue(items.GetValue(i) ?? SceneObject(part, field.Name, type, depth, false), i);
                }
                field.SetValue(part, items);
            }
            else if (depth > 0 || !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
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
        for (Transform t = part.transform.parent; t != null && type.Assembly == typeof(World).Assembly; t = t.parent)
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
        if (type == typeof(TextMesh) && part is UIEntity)
        {
            Add(go, typeof(UITextMeshShadow));
        }
        Component found = type == typeof(GameObject) || type == typeof(Transform) ? Add(go, typeof(MeshRenderer)).transform : Add(go, type);
        Wire(found, depth - 1);
        return type == typeof(GameObject) ? (object)go : found;
    }

    /// <summary>
    /// A scene's World (Main, Battle, Visit) with the camera the scene holds beside it, tagged as World.Start looks
    /// it up and set up as World.Load sets it up, and the AudioListener its DRCamera follows.
    /// </summary>
    public static World Load()
    {
        new GameObject("AudioListener", typeof(AudioListener));
        var camera = new GameObject("Main Camera", typeof(Camera), typeof(DRCamera)) { tag = "MainCamera" };
        World world = new GameObject("World").AddComponent<World>();
        camera.GetComponent<DRCamera>().Init();
        return world;
    }

    /// <summary>
    /// The rest of the home scene over Harness.HomeWorld, made once (later calls answer the same UIMain): the
    /// curves of the Boot scene's CurveHelper; the World's collision map, building boundary and attack range
    /// prefabs; the EntityFactory; the effect prefabs of the VFXResource asset; UIStatic with its prefabs (timer,
    /// health bar, floaty text, text shadow, log message) and move arrows (sprites that are buttons); the 2DCamera;
    /// under the GUI root GUIController, with its pages (rankings, friends, the attack selection and its campaign
    /// map), and the HUD, UIMain, with their windows and their lists' row templates; the InputManager on the
    /// cameras and the HUD, enabled as GamePlayGameState.OnBegin does; then their first frame, which starts them;
    /// then the pages hide until the HUD opens them, and UIMain's context buttons until they slide in.
    /// </summary>
    public static UIMain Home()
    {
        if (UIMain.Instance != null)
        {
            return UIMain.Instance;
        }
        World world = World.Instance;
        DRCamera camera = GameObject.FindWithTag("MainCamera").GetComponent<DRCamera>();
        Wire(CurveHelper.Instance, 1);
        world.mCollisionMap = world.gameObject.GetComponent<CollisionMap>() ?? world.gameObject.AddComponent<CollisionMap>();
        typeof(World).GetProperty("mBuildingBoundary").SetValue(world, Make<BuildingBoundary>(1, null, world.transform));
        foreach (string range in new[] { "AttackRange", "MinAttackRange" })
        {
            GameObject prefab = Prefab<UIScaleCurve>(0);
            new GameObject("Indicator").transform.parent = prefab.transform;
            typeof(World).GetField(range).SetValue(world, prefab);
        }
        Make<EntityFactory>(0);
        foreach (FieldInfo effect in typeof(VFXResource).GetFields().Where(f => f.FieldType == typeof(GameObject)))
        {
            effect.SetValue(GameData.Instance.vfxResource, Prefab<Transform>(0));
        }
        Make<UIStatic>(2, s =>
        {
            s.timerPrefab = Prefab<UITimer>(2);
            s.healthBarPrefab = Prefab<UIHealthbar>(2);
            s.floatyTextPrefab = Prefab<UIFloatyText>(2);
            s.textShadowTemplate = s.textDropShadowTemplate = Prefab<UIShadowGroup>(1);
            s.logger = Make<UILogger>(0, logger => logger.logMessagePrefab = Prefab<TextMesh>(0, t => Make<exSpriteBorder>(0, null, t.transform)), s.transform);
            s.moveArrows = Make<UIMoveArrows>(1, null, s.transform);
            foreach (exSprite arrow in new[] { s.moveArrows.left, s.moveArrows.right, s.moveArrows.up, s.moveArrows.down })
            {
                arrow.gameObject.AddComponent<UIInGameButton>();
            }
        });
        Transform gui = new GameObject("GUI").transform;
        Camera guiCamera = new GameObject("2DCamera", typeof(Camera)).camera;
        // The pages the HUD opens carry the control that opens them (and tells them OnPreShow and OnShow).
        var pages = new List<UIPanelVisibilityControl>();
        Func<Component, UIPanelVisibilityControl> page = p =>
        {
            pages.Add(p.gameObject.AddComponent<UIPanelVisibilityControl>());
            return pages.Last();
        };
        UILeaderboard_RankingList ranking = Make<GUIController>(4, g =>
        {
            g.Rankings = page(g.RankingsWindow = Make<UIRankings>(3, null, gui));
            g.Friends = page(g.FriendsWindow = Make<UIFriends>(3, null, gui));
            g.AttackSelection = page(Campaign(Make<UIAttackSelection>(3, null, gui)));
        }, gui, true).leaderboard.rankingList;
        UIMain main = Make<UIMain>(4, null, gui, true);
        main.leftPanel.gameObject.SetActive(true); // the HUD's side panels show with it
        main.rightPanel.gameObject.SetActive(true);
        Make<InputManager>(1, input => { input.sceneCamera = camera.camera; input.drCamera = camera; input.GUICamera = guiCamera; input.hudObject = gui.gameObject; }).SetEnable(true);
        Rows(main, ranking);
        StandIn.RunFrame();
        pages.ForEach(p => p.Hide());
        foreach (UIButton button in ContextButtons())
        {
            button.gameObject.AddComponent<exViewportPosition>();
            button.gameObject.AddComponent<BoxCollider>();
            button.gameObject.AddComponent<UIMove>();
            button.gameObject.SetActive(false);
        }
        return main;
    }

    /// <summary>The row templates of the HUD's lists (the shop's a tab's panel), the queues' remove buttons and the help's prefabs.</summary>
    static void Rows(UIMain main, UILeaderboard_RankingList ranking)
    {
        foreach (UILeaderboard_RankingListItem row in new[] { ranking.playerRankTemplate, Template<UILeaderboard_RankingListItem>(ranking, 2) })
        {
            row.rankDirections = new[] { "Down", "Same", "Up", "New" }.Select(name => new GameObject(name)).ToArray();
        }
        Template<UIInboxMessage_Item>(main.rightPanel.inbox, 3);
        Template<UIChannelChat_Item>(main.leftPanel.guildChat.panel, 3);
        Template<UIChannelChat_Item>(main.leftPanel.publicChat.panel, 3);
        main.shop.shopPanelTemplate = Make<UIShop_ShopPanel>(2, p => Template<UIShop_ShopItem>(p, 3), main.shop.transform);
        // The mission list's view holds four rows.
        main.mission.panel.gameObject.AddComponent<BoxCollider>().size = new Vector3(1000f, 600f, 1f);
        Template<UIMission_Item>(main.mission.panel, 3, i => i.gameObject.AddComponent<BoxCollider>().size = new Vector3(1000f, 150f, 1f));
        Template<UIAchievement_Item>(main.achievement.panel, 3);
        main.loginReward.itemTemplate = Make<UILoginReward_Item>(2, null, main.loginReward.transform);
        Template<UIBuildTroops_Item>(main.troops.troopsPanel, 2);
        Template<UIBuildSpells_Item>(main.buildSpells.spellsPanel, 2);
        foreach (UIUnitDeployedIcon slot in main.troops.inProgressTroops.Concat(main.buildSpells.inProgressSpells))
        {
            Make<UIRepeatButton>(1, null, slot.transform).name = "item_remove_btn";
        }
        UIHeroPortal_HeroItem hero = Template<UIHeroPortal_HeroItem>(main.heroPortal.heroPanel, 2);
        hero.heroBtn.transform.parent = hero.transform;
        Template<UIHeroPortal_RelicItem>(hero.relicPanel, 1);
        Template<UIResearchLab_HeroPanel_Item>(main.researchLab.main.heroPanel, 2);
        Template<UIHeroPortal_RelicItem>(main.info.upgradeGroup.relicPanel, 1);
        Template<UIHeroThrone_SkillItem>(main.heroThrone.skillPanel, 2);
        main.helpPrefab = Prefab<UIHelp>(3, h => Template<UIHelp_Item>(h.panel = Make<UIHelp_Panel>(2, null, h.transform), 1));
        main.helpPopupPrefab = Prefab<UIHelp_Popup>(1);
    }

    /// <summary>UIMain's context buttons (its Start lists them for AlignActiveButtons).</summary>
    static UIButton[] ContextButtons()
    {
        return (UIButton[])typeof(UIMain).GetField("buttonAlignList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(UIMain.Instance);
    }

    /// <summary>The attack selection's campaign map with the tutorial's two nodes, named by their templates.</summary>
    static UIAttackSelection Campaign(UIAttackSelection selection)
    {
        selection.btnHeroic.name = eMapModeId.LMT_HEROIC.ToString();
        var campaign = new GameObject("Map");
        campaign.transform.parent = selection.scrollMap.transform;
        foreach (Transform part in selection.scrollMap.GetComponentsInChildren<Transform>(true))
        {
            part.gameObject.AddComponent<BoxCollider>();
        }
        foreach (string map in new[] { "NPC_PVE_001", "NPC_PVE_002" })
        {
            UIButtonPVEMapNode node = Make<UIButtonPVEMapNode>(3, n => n.name = map, campaign.transform);
            node.Cave.AddComponent<exSprite>();
            node.Pit.AddComponent<exSprite>();
            node.AttackButton.gameObject.AddComponent<exSpriteBorder>();
        }
        return selection;
    }

    /// <summary>The tutorial's controller over the home scene (made once, as Home).</summary>
    public static TutorialController Tutorial()
    {
        Home();
        if (TutorialController.Instance != null)
        {
            return TutorialController.Instance;
        }
        TutorialController tutorial = Make<TutorialController>(3);
        tutorial.RequestNameDialog.SetActive(false); // the name dialogs show when asked for
        tutorial.ConfirmNameDialog.SetActive(false);
        return tutorial;
    }

    /// <summary>
    /// A building of the player's world as World.Load makes it in the home scene: the entity EntityFactory makes
    /// of its Dto from its prefab (BuildingPrefab), set up against the player, in the collision map, among the
    /// World's buildings and kept as Harness.Keep keeps it.
    /// </summary>
    public static T Building<T>(WorldEntityDto dto) where T : BuildingEntity
    {
        World world = World.Instance;
        var assetId = (eEntityAssetId)Enum.Parse(typeof(eEntityAssetId), dto.AssetId);
        BuildingPrefab(assetId);
        var entity = (T)EntityFactory.Instance.CreateBuildingEntity(dto, Player.Instance.MapState.Dto.Id);
        entity.transform.parent = world.transform;
        entity.SetDto(dto, Player.Instance.MapState.Dto);
        world.mCollisionMap.Set(entity, WorldCollisionMap.Mask.structure, true);
        world.Buildings.Add(entity);
        Harness.Keep(dto, entity);
        return entity;
    }

    /// <summary>A new finished building at that cell of the player's world, made as Building makes it.</summary>
    public static T Building<T>(eEntityAssetId assetId, int x, int z) where T : BuildingEntity
    {
        var dto = new WorldEntityDto
        {
            Id = new IdGenerator().Generate(World.Instance.Dto.Entities),
            Level = 1,
            AssetId = assetId.ToString(),
            AssetType = GameData.Instance.data.BuildingData.GetProperties(assetId).Type.ToString(),
            GridX = x,
            GridZ = z,
            State = WorldEntityState.Idle,
            Param = new Dictionary<string, string>()
        };
        World.Instance.Dto.Entities.Add(dto);
        return Building<T>(dto);
    }

    /// <summary>
    /// The building's prefab where EntityFactory loads it: the asset's class (or the given component) with its sizes from the building
    /// table, its Representation, UI attachment and animations.
    /// </summary>
    public static void BuildingPrefab(eEntityAssetId assetId, Type component = null)
    {
        BuildingProperties props = GameData.Instance.data.BuildingData.GetProperties(assetId);
        var go = new GameObject(assetId.ToString());
        go.SetActive(false);
        go.transform.parent = Shelf();
        var entity = (BuildingEntity)Add(go, component ?? typeof(World).Assembly.GetType(AssetIdToClassName.Find(assetId) ?? "BuildingEntity"));
        entity.assetId = assetId;
        entity.type = props.Type;
        entity.mGroundSizeX = props.Size.x;
        entity.mGroundSizeZ = props.Size.y;
        entity.mCollisionSizeX = props.CollisionSize.x;
        entity.mCollisionSizeZ = props.CollisionSize.y;
        entity.Representation = Make<EntityRepresentation>(1, r => r.BaseEntity = entity, go.transform);
        entity.UIAttachment = Prefab<UIWorldAttachment>(0);
        entity.selectedAnimation = entity.selectedAnimationLoop = entity.badAnimationLoop = new AnimationClip();
        Wire(entity, 2);
        foreach (var part in go.GetComponentsInChildren<EntityRepresentation>(true))
        {
            part.BaseEntity = part.BaseEntity ?? entity; // a part's representation (the deck's heads) shows its building
        }
        go.SetActive(true);
        StandIn.Assets["Prefabs/Build/" + assetId] = go;
    }

    /// <summary>
    /// A tap on the building, as InputModeGame selects it, once the buttons of what was selected before
    /// (deselected by a tap elsewhere) have slid away: the move mode takes it and the HUD offers its commands.
    /// </summary>
    public static void Select(BuildingEntity building)
    {
        UIMain.Instance.OnSelectBuilding(null);
        Harness.RunUntil(() => !ContextButtons().Any(b => b.gameObject.activeSelf));
        building.OnSelected(false);
        new InputGame_MoveEntity(building).init();
    }

    /// <summary>
    /// Taps an element as InputModeGUI delivers a touch, in a frame after it was shown (once it has started):
    /// down, up over it (where a button, enabled and handled, fires), then the tap.
    /// </summary>
    public static void Click(UIEntity button)
    {
        StandIn.RunFrame();
        button.OnDown_(Vector2.zero);
        Assert.True(button.OnUp_(Vector2.zero, true) || !(button is UIButton), button.name + " did not fire");
        button.OnTap_(Vector2.zero);
    }

    /// <summary>The first row the list draws (CreateItem, as it does for what comes into view) that matches.</summary>
    public static T Row<T>(UIVListDynamic list, Func<T, bool> match) where T : UIEntity
    {
        for (int i = 0; ; i++)
        {
            var row = (T)list.CreateItem(i);
            if (match(row)) return row;
        }
    }
}
