using System.Collections.Generic;
using System.Reflection;
using System;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo;
using UnityEngine;

/// <summary>
/// The home scene's UI as the scene wires it (the scene itself is engine content): each part a component
/// on a bare GameObject whose empty public fields hold bare children of the types they name.
/// </summary>
public static class Scene
{
    /// <summary>
    /// A component on a new object under parent, set as given; its other empty fields wired: arrays and assets
    /// (ScriptableObjects) always, parts and objects depth levels deep.
    /// </summary>
    public static T Make<T>(string name, Transform parent = null, int depth = 1, Action<T> set = null) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.parent = parent;
        T component = go.AddComponent<T>();
        if (set != null)
        {
            set(component);
        }
        Dress(component);
        Wire(component, depth);
        go.SetActive(true);
        return component;
    }

    /// <summary>What a part's object carries in the scene: a renderer with its material; a text both its TextMesh and UITextMeshShadow.</summary>
    static void Dress(Component component)
    {
        GameObject go = component.gameObject;
        if (component is UITextMeshShadow && go.GetComponent<TextMesh>() == null)
        {
            go.AddComponent<TextMesh>();
        }
        if (component is TextMesh && go.GetComponent<UITextMeshShadow>() == null)
        {
            go.AddComponent<UITextMeshShadow>();
        }
        if (go.GetComponent<Renderer>() == null)
        {
            go.AddComponent<MeshRenderer>();
        }
        foreach (Renderer renderer in go.GetComponents<Renderer>())
        {
            renderer.sharedMaterial = renderer.sharedMaterial ?? new Material(null);
        }
    }

    /// <summary>Fills the empty public fields the component's own classes declare; a curve is a short one at scale 1.</summary>
    static void Wire(Component component, int depth)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type type = field.FieldType;
            if (field.GetValue(component) != null || field.DeclaringType.Namespace == "UnityEngine")
            {
                continue;
            }
            if (type.IsArray)
            {
                field.SetValue(component, Array.CreateInstance(type.GetElementType(), 0));
            }
            else if (type == typeof(AnimationCurve))
            {
                field.SetValue(component, new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(0.1f, 1f)));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                field.SetValue(component, ScriptableObject.CreateInstance(type));
            }
            else if (depth > 0 && (type == typeof(GameObject) || type == typeof(Transform) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
            {
                var child = new GameObject(field.Name);
                child.transform.parent = component.transform;
                if (type == typeof(GameObject) || type == typeof(Transform))
                {
                    child.AddComponent<MeshRenderer>().sharedMaterial = new Material(null);
                    field.SetValue(component, type == typeof(GameObject) ? (object)child : child.transform);
                    continue;
                }
                // A part sits in a group of its own, as a label in its frame.
                var inner = new GameObject(field.Name);
                inner.transform.parent = child.transform;
                Component part = inner.AddComponent(type);
                Dress(part);
                Wire(part, depth - 1);
                field.SetValue(component, part);
            }
        }
    }

    static Transform Holder(Component list)
    {
        var holder = new GameObject("Template");
        holder.transform.parent = list.transform;
        return holder.transform;
    }

    /// <summary>Taps a button as InputModeGUI delivers a touch: down, up over it, then the tap.</summary>
    public static void Click(UIEntity button)
    {
        button.OnDown_(Vector2.zero);
        button.OnUp_(Vector2.zero, true);
        button.OnTap_(Vector2.zero);
    }

    /// <summary>
    /// The home scene's HUD over Harness.HomeWorld: the Boot scene's tuning curves (Boot makes CurveHelper bare),
    /// the main camera World.Start looks for, InputManager (the HUD its object), UIStatic with its logger, splash and
    /// text templates, GUIController with its message box, and UIMain with the panels and popups the handlers reach
    /// (UIMain itself not started: its Start binds the whole HUD).
    /// </summary>
    public static UIMain Hud()
    {
        Wire(CurveHelper.Instance, 0);
        new GameObject("AudioListener");
        DRCamera camera = Make<DRCamera>("Main Camera", null, 0, c => { c.gameObject.tag = "MainCamera"; c.gameObject.AddComponent<Camera>(); });
        camera.Init();
        InputManager input = SessionJobs.AddInputManager();
        Make<Camera>("2DCamera", null, 0);
        Make<UIStatic>("UIStatic", null, 1, s =>
        {
            s.textShadowTemplate = Make<UIShadowGroup>("TextShadow", s.transform).gameObject;
            s.textDropShadowTemplate = Make<UIShadowGroup>("TextDropShadow", s.transform).gameObject;
            GameObject message = Make<TextMesh>("LogMessage", s.transform, 0, t => Make<exSpriteBorder>("Background", t.transform)).gameObject;
            s.logger = Make<UILogger>("Logger", s.transform, 1, l => l.logMessagePrefab = message);
            s.splashNotify = Make<UISplashNotify>("SplashNotify", s.transform, 1, n => n.gameObject.AddComponent<exSprite>());
        });
        Make<GUIController>("GUI", null, 1, g => g.ModalPopup = Make<UIMessageBox>("MessageBox", g.transform, 2));
        UIMain main = Make<UIMain>("UIMain", null, 0, m =>
        {
            m.enabled = false;
            // A list's item template sits in a holder of its own, out of the list's items.
            m.shop = Make<UIShop>("Shop", m.transform, 3, s => s.shopPanelTemplate = Make<UIShop_ShopPanel>("ShopPanel", s.transform, 2,
                p => p.itemObject = Make<UIShop_ShopItem>("ShopItem", Holder(p), 3)));
            m.purchaser = Make<UIPurchaser>("Purchaser", m.transform, 3);
            // The mission list's view holds four rows.
            m.mission = Make<UIMission>("Mission", m.transform, 1, x => x.panel = Make<UIMission_Panel>("MissionPanel", x.transform, 2, p =>
            {
                p.gameObject.AddComponent<BoxCollider>().size = new Vector3(1000f, 600f, 1f);
                p.itemObject = Make<UIMission_Item>("MissionItem", Holder(p), 3, i => i.gameObject.AddComponent<BoxCollider>().size = new Vector3(1000f, 150f, 1f));
            }));
            m.missionPopup = Make<UIMissionPopup>("MissionPopup", m.transform, 3);
            m.missionArrow = Make<UIHintArrow>("MissionArrow", m.transform, 1);
            m.achievement = Make<UIAchievement>("Achievement", m.transform, 1, a => a.panel = Make<UIAchievement_Panel>("AchievementPanel", a.transform, 2,
                p => p.itemObject = Make<UIAchievement_Item>("AchievementItem", Holder(p), 3)));
            m.achievementNewBg = Make<exSpriteBorder>("AchievementNew", m.transform, 0);
            m.achievementNewText = Make<UITextMeshShadow>("AchievementNewText", m.achievementNewBg.transform, 0);
            m.loginReward = Make<UILoginReward>("LoginReward", m.transform, 2, l => l.itemTemplate = Make<UILoginReward_Item>("Day", Holder(l), 2));
        });
        input.hudObject = main.gameObject;
        return main;
    }

    /// <summary>A new scene object of type T, its references set <paramref name="depth"/> levels down and by wire.</summary>
    public static T Make<T>(int depth = 2, Action<T> wire = null) where T : Component
    {
        var root = new GameObject(typeof(T).Name);
        root.SetActive(false);
        T made = (T)Add(root, typeof(T), depth);
        if (wire != null)
        {
            wire(made);
        }
        root.SetActive(true);
        return made;
    }

    /// <summary>The engine components a widget reads off its own object.</summary>
    static readonly Dictionary<Type, Type[]> Companions = new Dictionary<Type, Type[]>
    {
        { typeof(UITextMeshShadow), new[] { typeof(TextMesh), typeof(MeshRenderer) } },
        { typeof(TextMesh), new[] { typeof(MeshRenderer) } },
        { typeof(UIInfo_PropImg), new[] { typeof(exSprite) } },
        { typeof(UIFloatyText), new[] { typeof(MeshRenderer) } }
    };

    static Component Add(GameObject go, Type type, int depth)
    {
        Type[] companions;
        if (Companions.TryGetValue(type, out companions))
        {
            foreach (Type companion in companions)
            {
                if (go.GetComponent(companion) == null)
                {
                    go.AddComponent(companion);
                }
            }
        }
        Component made = go.AddComponent(type);
        foreach (Renderer renderer in go.GetComponents<Renderer>())
        {
            renderer.sharedMaterial = renderer.sharedMaterial ?? new Material((Shader)null);
        }
        Wire(made, go, depth);
        return made;
    }

    /// <summary>Sets the unset public references of a component or asset, its new objects under go.</summary>
    static void Wire(object made, GameObject go, int depth)
    {
        foreach (FieldInfo field in made.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = field.FieldType;
            if (field.GetValue(made) != null)
            {
                continue;
            }
            if (t == typeof(GameObject) && depth > 0)
            {
                field.SetValue(made, Child(go, field.Name));
            }
            else if (t == typeof(Transform) && depth > 0)
            {
                field.SetValue(made, Child(go, field.Name).transform);
            }
            else if (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && depth > 0)
            {
                field.SetValue(made, Add(Child(go, field.Name), t, depth - 1));
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract)
            {
                field.SetValue(made, ScriptableObject.CreateInstance(t));
            }
            else if (t == typeof(AnimationClip))
            {
                field.SetValue(made, new AnimationClip { name = field.Name });
            }
            else if (t == typeof(AnimationCurve))
            {
                field.SetValue(made, new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)));
            }
            else if (t.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(t.GetElementType()))
            {
                field.SetValue(made, Array.CreateInstance(t.GetElementType(), 0));
            }
        }
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }

    /// <summary>An own building of the home World as World.Load keeps it.</summary>
    public static T Building<T>(WorldEntityDto dto) where T : BuildingEntity
    {
        T entity = Entity<T>(dto);
        World.Instance.Buildings.Add(entity);
        return entity;
    }

    /// <summary>
    /// A building as EntityFactory.CreateBuildingEntity makes it from its prefab (here made on bare
    /// GameObjects) and World.Load sets its Dto.
    /// </summary>
    public static T Entity<T>(WorldEntityDto dto) where T : BuildingEntity
    {
        T entity = Make<T>(2);
        entity.assetId = (eEntityAssetId)Enum.Parse(typeof(eEntityAssetId), dto.AssetId);
        entity.type = (eEntityTypeId)Enum.Parse(typeof(eEntityTypeId), dto.AssetType);
        Point2 size = GameData.Instance.data.BuildingData.GetProperties(entity.assetId).Size;
        entity.mGroundSizeX = size.x;
        entity.mGroundSizeZ = size.y;
        entity.Representation.BaseEntity = entity;
        entity.UIAttachment.AddComponent<UIWorldAttachment>();
        entity.OwnerId = Player.Instance.GetPlayerBattleId(Player.Instance.UserState.Dto.Id);
        entity.Initialize(dto);
        entity.SetDto(dto, Player.Instance.MapState.Dto);
        return entity;
    }

    /// <summary>
    /// A tap on the building, as InputModeGame selects it, once the buttons of what was selected before
    /// (deselected by a tap elsewhere) have slid away.
    /// </summary>
    public static void Select(BuildingEntity building)
    {
        UIMain.Instance.OnSelectBuilding(null);
        Harness.RunUntil(() => !UIMain.Instance.btnInfo.gameObject.activeSelf);
        building.OnSelected(false);
        new InputGame_MoveEntity(building).init();
    }

    /// <summary>
    /// The Main scene's UI, input and camera parts that the command buttons and panels read. Made before the
    /// home World's first frame, whose Start looks for the camera.
    /// </summary>
    public static UIMain MainUI()
    {
        var camera = new GameObject("Main Camera");
        camera.tag = "MainCamera";
        camera.AddComponent<Camera>();
        camera.AddComponent<TelreVo.DRCamera>();
        Make<UIStatic>(2, ui =>
        {
            // The prefabs it instantiates: text shadows, building timers and the log's message lines.
            Add(ui.textShadowTemplate, typeof(UIShadowGroup), 1);
            Add(ui.textDropShadowTemplate, typeof(UIShadowGroup), 1);
            Add(ui.timerPrefab, typeof(UITimer), 2);
            Add(ui.floatyTextPrefab, typeof(UIFloatyText), 2);
            Add(ui.logger.logMessagePrefab, typeof(TextMesh), 0);
            Add(Child(ui.logger.logMessagePrefab, "bg"), typeof(exSpriteBorder), 0);
            // The move widget's arrow buttons, and its base for each building size.
            UIMoveArrows arrows = ui.moveArrows;
            foreach (exSprite arrow in new[] { arrows.left, arrows.right, arrows.up, arrows.down })
            {
                Add(arrow.gameObject, typeof(UIInGameButton), 0);
            }
            arrows.baseSize = new exSprite[4];
            for (int i = 0; i < arrows.baseSize.Length; i++)
            {
                arrows.baseSize[i] = (exSprite)Add(Child(arrows.gameObject, "base"), typeof(exSprite), 0);
            }
        });
        // The effect prefabs the buildings spawn, and the Boot scene's animation curves.
        Wire(GameData.Instance.vfxResource, new GameObject("Vfx"), 1);
        Wire(CurveHelper.Instance, CurveHelper.Instance.gameObject, 0);
        Make<InputManager>();
        if (World.Instance.mCollisionMap == null)
        {
            World.Instance.mCollisionMap = World.Instance.gameObject.AddComponent<CollisionMap>();
        }
        UIMain main = Make<UIMain>(4, m =>
        {
            // The troop panel's item template, and the queue's slots with their remove buttons.
            m.troops.troopsPanel.itemObject = (UIEntity)Add(Child(m.troops.troopsPanel.gameObject, "item"), typeof(UIBuildTroops_Item), 2);
            for (int i = 0; i < UIBuildTroops.inProgressCount; i++)
            {
                m.troops.inProgressTroops[i] = (UIUnitDeployedIcon)Add(Child(m.troops.gameObject, "slot"), typeof(UIUnitDeployedIcon), 1);
                Add(Child(m.troops.inProgressTroops[i].gameObject, "item_remove_btn"), typeof(UIRepeatButton), 1);
            }
            // The info panel's title is a shadowed text.
            Add(m.info.titleText.gameObject, typeof(UITextMeshShadow), 0);
            // The panels the buttons open start hidden.
            foreach (UIEntity panel in new UIEntity[] { m.troops, m.buildSpells, m.researchLab, m.heroPortal, m.shop, m.upgrade, m.guild, m.info })
            {
                panel.gameObject.SetActive(false);
            }
        });
        StandIn.RunFrame();
        // The context buttons Start lists for AlignActiveButtons start hidden and slide in and out.
        foreach (UIButton button in (UIButton[])typeof(UIMain).GetField("buttonAlignList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main))
        {
            button.gameObject.AddComponent<exViewportPosition>();
            button.gameObject.AddComponent<BoxCollider>();
            button.gameObject.AddComponent<UIMove>();
            button.gameObject.SetActive(false);
        }
        return main;
    }
}
