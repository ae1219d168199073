using System;
using System.Collections.Generic;
using System.Reflection;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

/// <summary>
/// Scene content the UI handlers read, made on bare GameObjects: a component whose public component and
/// GameObject fields are each set to a new child object made the same way, some levels down, before Awake
/// runs (as a scene's references are set when it loads).
/// </summary>
public static class Scene
{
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
