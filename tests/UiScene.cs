using System;
using System.Reflection;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using UnityEngine;

/// <summary>
/// The scene parts the UI handlers read (the scenes themselves are engine content): a part is a component
/// on a bare GameObject whose unset public fields (buttons, labels, sprites, atlases, sub-panels) are
/// wired all the way down to parts of their own before it wakes, as a loaded scene gives them. The
/// singletons a handler reaches (UIStatic, InputManager, UIMain with its panels) come from Hud().
/// </summary>
public static class UiScene
{
    /// <summary>A part of type T, awake.</summary>
    public static T Make<T>() where T : Component
    {
        T part = (T)Add(typeof(T), null);
        part.gameObject.SetActive(true);
        return part;
    }

    /// <summary>A part on an inactive object under parent, so that it wakes only once it and its fields are set.</summary>
    static Component Add(Type type, Transform parent)
    {
        var go = new GameObject(type.Name);
        go.SetActive(false);
        go.transform.parent = parent;
        if (type == typeof(UITextMeshShadow))
        {
            go.AddComponent<TextMesh>();
            go.AddComponent<MeshRenderer>();
        }
        Component part = go.AddComponent(type);
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type kind = field.FieldType;
            if (field.GetValue(part) != null || field.IsDefined(typeof(HideInInspectorAttribute), false) || kind.IsAbstract ||
                kind == typeof(Transform) || Within(go.transform, kind) || kind.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static) != null)
            {
                continue;
            }
            if (kind == typeof(GameObject))
            {
                var child = new GameObject(field.Name);
                child.transform.parent = go.transform;
                field.SetValue(part, child);
            }
            else if (typeof(Component).IsAssignableFrom(kind))
            {
                Component child = Add(kind, go.transform);
                child.gameObject.SetActive(true);
                field.SetValue(part, child);
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(kind))
            {
                field.SetValue(part, ScriptableObject.CreateInstance(kind));
            }
        }
        return part;
    }

    /// <summary>Whether a part of exactly that type holds this one: a field of that type refers back up, as in the scene.</summary>
    static bool Within(Transform at, Type kind)
    {
        for (; at != null; at = at.parent)
        {
            Component holder = at.GetComponent(kind);
            if (holder != null && holder.GetType() == kind) return true;
        }
        return false;
    }

    /// <summary>The list's row template (an inactive child), which the generic UIEntity field cannot tell.</summary>
    static void Template(UIVListDynamic list, Type row)
    {
        list.itemObject = (UIEntity)Add(row, list.transform);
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

    /// <summary>
    /// The HUD's singletons: UIStatic with its logger, text and timer templates; the main camera and
    /// InputManager; GUIController and UIMain with their panels; and the base's guild fort, whose label they refresh. UIMain itself stays disabled: its Start and Update drive the HUD
    /// bars and command buttons, which no handler here needs.
    /// </summary>
    public static UIMain Hud()
    {
        var ui = (UIStatic)Add(typeof(UIStatic), null);
        var line = new GameObject("LogMessage", typeof(TextMesh), typeof(MeshRenderer));
        new GameObject("Background", typeof(exSpriteBorder)).transform.parent = line.transform;
        ui.logger.logMessagePrefab = line;
        ui.textShadowTemplate = ui.textDropShadowTemplate = new GameObject("Shadow", typeof(UIShadowGroup));
        ui.textShadowTemplate.GetComponent<UIShadowGroup>().Shadow = new TextMesh[0];
        ui.timerPrefab = Add(typeof(UITimer), ui.transform).gameObject;
        line.transform.parent = ui.textShadowTemplate.transform.parent = ui.transform;
        ui.gameObject.SetActive(true);

        var eye = new GameObject("Main Camera", typeof(Camera), typeof(TelreVo.DRCamera)) { tag = "MainCamera" };
        var input = (InputManager)Add(typeof(InputManager), null);
        input.sceneCamera = eye.camera;
        input.drCamera = eye.GetComponent<TelreVo.DRCamera>();
        input.gameObject.SetActive(true);

        UILeaderboard_RankingList ranking = Make<GUIController>().leaderboard.rankingList;
        Template(ranking, typeof(UILeaderboard_RankingListItem));
        foreach (var row in new[] { ranking.playerRankTemplate, (UILeaderboard_RankingListItem)ranking.itemObject })
        {
            row.rankDirections = new[] { new GameObject("Down"), new GameObject("Same"), new GameObject("Up"), new GameObject("New") };
        }
        var main = (UIMain)Add(typeof(UIMain), null);
        main.enabled = false;
        Template(main.rightPanel.inbox, typeof(UIInboxMessage_Item));
        Template(main.leftPanel.guildChat.panel, typeof(UIChannelChat_Item));
        Template(main.leftPanel.publicChat.panel, typeof(UIChannelChat_Item));
        main.gameObject.SetActive(true);
        Fort();
        return main;
    }

    /// <summary>
    /// The home base's guild fort as World.Load keeps it (the building's prefab is engine content): its entity
    /// on a Dto in the world, with the in-game attachment its labels hang on.
    /// </summary>
    static void Fort()
    {
        var dto = new WorldEntityDto { Id = "fort", AssetId = "BBS_GUILD_FORT", AssetType = "BTY_ARM_GUILDFORT", Level = 1, State = WorldEntityState.Idle };
        World.Instance.Dto.Entities.Add(dto);
        var fort = new GameObject(dto.AssetId).AddComponent<GuildFort>();
        fort.OnReplicate(dto);
        typeof(BuildingEntity).GetProperty("InGameUIAttachment").SetValue(fort, Make<UIWorldAttachment>());
        typeof(World).GetProperty("GuildFort").SetValue(World.Instance, fort);
    }
}
