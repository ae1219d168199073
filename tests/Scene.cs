using System;
using System.Reflection;
using TelreVo;
using UnityEngine;

/// <summary>
/// The home scene's UI as the scene wires it (the scene itself is engine content): each part a component
/// on a bare GameObject with a renderer and its material, whose empty public fields hold bare children of the
/// types they name; a text carries both its TextMesh and its UITextMeshShadow.
/// </summary>
public static class Scene
{
    /// <summary>A component on a new object under parent, set as given, its other fields wired depth levels deep.</summary>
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
        Wire(component, depth);
        go.SetActive(true);
        return component;
    }

    static void Wire(Component component, int depth)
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
        if (depth == 0)
        {
            return;
        }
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
            else if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                field.SetValue(component, ScriptableObject.CreateInstance(type));
            }
            else if (type == typeof(GameObject) || type == typeof(Transform) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var child = new GameObject(field.Name);
                child.transform.parent = go.transform;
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
                Wire(part, depth - 1);
                field.SetValue(component, part);
            }
        }
    }

    /// <summary>Taps a button as InputModeGUI delivers a touch: down, up over it, then the tap.</summary>
    public static void Click(UIEntity button)
    {
        button.OnDown_(Vector2.zero);
        button.OnUp_(Vector2.zero, true);
        button.OnTap_(Vector2.zero);
    }

    /// <summary>
    /// The home scene's HUD over Harness.HomeWorld: the main camera World.Start looks for, InputManager,
    /// UIStatic with its logger and text templates, GUIController with its message box, and UIMain with
    /// the panels and popups the handlers reach (UIMain itself not started: its Start binds the whole HUD).
    /// </summary>
    public static UIMain Hud()
    {
        new GameObject("AudioListener");
        DRCamera camera = Make<DRCamera>("Main Camera", null, 0, c => { c.gameObject.tag = "MainCamera"; c.gameObject.AddComponent<Camera>(); });
        camera.Init();
        SessionJobs.AddInputManager();
        Make<UIStatic>("UIStatic", null, 1, s =>
        {
            s.textShadowTemplate = Make<UIShadowGroup>("TextShadow", s.transform).gameObject;
            s.textDropShadowTemplate = Make<UIShadowGroup>("TextDropShadow", s.transform).gameObject;
            GameObject message = Make<TextMesh>("LogMessage", s.transform, 0, t => Make<exSpriteBorder>("Background", t.transform)).gameObject;
            s.logger = Make<UILogger>("Logger", s.transform, 1, l => l.logMessagePrefab = message);
        });
        Make<GUIController>("GUI", null, 1, g => g.ModalPopup = Make<UIMessageBox>("MessageBox", g.transform, 2));
        return Make<UIMain>("UIMain", null, 0, m =>
        {
            m.enabled = false;
            // The panel template's item template sits below it, out of the panel's own list of items.
            m.shop = Make<UIShop>("Shop", m.transform, 3, s => s.shopPanelTemplate = Make<UIShop_ShopPanel>("ShopPanel", s.transform, 2,
                p => p.itemObject = Make<UIShop_ShopItem>("ShopItem", new GameObject("Template") { transform = { parent = p.transform } }.transform, 3)));
            m.purchaser = Make<UIPurchaser>("Purchaser", m.transform, 3);
        });
    }
}
