using System.Reflection;
using UnityEngine;

/// <summary>
/// The start: builds the persistent object with the singletons the Boot scene holds (Preferences
/// before GameData, whose Awake reads it), wires GameData's tables and assets from Resources, then
/// enters the game the way TutorialController.DownloadConfirmation does. Runs in Start, so the
/// service URL can be set after the component is added.
/// </summary>
public class Boot : MonoBehaviour
{
    /// <summary>
    /// Base address of the game service, without "/json/reply/".
    /// </summary>
    public string ServiceUrl;

    void Start()
    {
        GameObject persistent = new GameObject("Persistent");
        persistent.AddComponent<DoNotDestroy>();
        persistent.AddComponent<Preferences>();

        GameStateManager stateManager = persistent.AddComponent<GameStateManager>();
        stateManager.fader = persistent.AddComponent<Fader>();
        stateManager.fader.fullScreenSprite = persistent.GetComponent<exSprite>();

        GameData gameData = persistent.AddComponent<GameData>();
        // Tables are Resources/Data/<field>.csv, the ScriptableObject assets Resources/Data/<field>.json.
        foreach (FieldInfo field in typeof(GameData).GetFields())
        {
            if (typeof(Object).IsAssignableFrom(field.FieldType))
            {
                field.SetValue(gameData, Resources.Load("Data/" + field.Name, field.FieldType));
            }
        }
        // Blank placeholders for the font assets.
        for (int i = 0; i < gameData.langFontMapping.Length; i++)
        {
            gameData.langFontMapping[i] = new Font();
        }

        persistent.AddComponent<Player>();

        BundleManager bundleManager = persistent.AddComponent<BundleManager>();
        // Blank placeholder for the audio bundle prefab, kept inactive under the persistent object.
        bundleManager.AudioBundle = new GameObject("AudioBundle");
        bundleManager.AudioBundle.transform.parent = persistent.transform;
        bundleManager.AudioBundle.SetActive(false);

        persistent.AddComponent<GameCenter>();

        Connection connection = persistent.AddComponent<Connection>();
        connection.ServiceUrl = ServiceUrl;
        persistent.AddComponent<ConnectionHealthCheck>();

        persistent.AddComponent<SceneHelper>();
        persistent.AddComponent<CurveHelper>();
        persistent.AddComponent<ObjectPool>();

        GameStateManager.Instance.LoadSceneTransition("Main", new GamePlayGameState(), true);
    }
}
