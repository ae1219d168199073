using System;
using System.Reflection;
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
}
