/*
 * Singleton component that loads game assets. Preload instantiates the audio prefab under this
 * object, and LoadDynamic starts a coroutine that fetches an AssetBundle from DynamicBundleURL
 * through Unity's cache, keyed by GameDataCommon.Version. While a download is in flight,
 * DynamicWWW holds the request. Update polls it for errors and retries by clearing it and calling
 * LoadDynamic again, until the third error raises an error game state. LoadResource looks a name
 * up in the downloaded bundle first and falls back to Resources.Load.
 */
using UnityEngine;
using System.Collections;

public class BundleManager : MonoBehaviour
{
  #region Public

  /// <summary>
  /// Set by the first instance to wake; any later instance only logs and keeps running.
  /// </summary>
  public static BundleManager Instance { get; private set; }

  //- static bundle

  public TextAsset StaticBundleRaw;

  #endregion

  #region Private

  AssetBundle StaticBundle;
  AssetBundleCreateRequest StaticBundleAsync;

  //- dynamic bundle

  public string DynamicBundleURL;
  public WWW DynamicWWW;
  AssetBundle DynamicBundle;

  /// <summary>
  /// Counts download errors seen by Update. Only Preload resets it, so retries from separate
  /// LoadDynamic calls share the same budget of three.
  /// </summary>
  int RetryCount = 0;

  //- audio bundle

  public GameObject AudioBundle;

  #endregion

  void Awake()
  {
    if (Instance == null)
    {
      Instance = this;
      // Starts false so the first Preload instantiates the audio prefab.
      AudioReady = false;
    }
    else
    {
      TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("More than 1 instance of " + name);
    }
  }

  public void Preload()
  {
    RetryCount = 0;
    LoadAudio();
  }

  void LoadAudio()
  {
    // Guard so repeated Preload calls instantiate the audio prefab only once.
    if (!AudioReady)
    {
      var audioBundle = Instantiate(AudioBundle) as GameObject;
      audioBundle.transform.parent = transform;
      AudioReady = true;
    }
  }

  public bool StaticReady { get { return true; } }
  public bool DynamicReady { get { return DynamicBundle != null; } }
  public bool AudioReady { get; private set; }

  //- dynamic bundle loader

  public bool NeedDownload()
  {
    // True when Unity's cache already holds this URL at this version; the negation means true asks
    // for a download.
    var haveNewVersion = Caching.IsVersionCached(DynamicBundleURL, TelreVo.Ninja.Game.Shared.GameDataCommon.Version);
    if (haveNewVersion)
    {
      TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("Dynamic bundle cached found at version " + TelreVo.Ninja.Game.Shared.GameDataCommon.Version);
    }
    else
    {
      TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("Dynamic bundle not found or version mismatch, re-downloading...");
    }
    return !haveNewVersion;
  }

  public void LoadDynamic()
  {
    // A request is still held, so return rather than start a second download alongside it.
    if (DynamicWWW != null) return;

    // Called here for its log line about the cache state.
    NeedDownload();

    if (DynamicBundle == null)
    {
      // Stops any earlier Downloader, and any other coroutine on this component, before starting a
      // fresh one.
      StopAllCoroutines();
      StartCoroutine(Downloader());
    }
  }

  void Update()
  {
    if (DynamicWWW != null && DynamicWWW.error != null)
    {
      RetryCount++;
      if (RetryCount < 3)
      {
        TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("Download error occurred! " + DynamicWWW.error);
        TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("Retrying download - retrying count " + RetryCount);

        // The request is disposed and nulled first because LoadDynamic returns at once while
        // DynamicWWW is set.
        DynamicWWW.Dispose();
        DynamicWWW = null;

        LoadDynamic();
      }
      else
      {
        GameStateManager.Instance.SetErrorGameState("Download error", DynamicWWW.error, "OK");
        DynamicWWW.Dispose();
        DynamicWWW = null;
      }
    }
  }

  IEnumerator Downloader()
  {
    // LoadFromCacheOrDownload needs the cache system to be ready, so wait one frame at a time
    // until it is.
    while (!Caching.ready)
      yield return null;

    TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("Downloading from " + DynamicBundleURL);
    DynamicWWW = WWW.LoadFromCacheOrDownload(DynamicBundleURL, TelreVo.Ninja.Game.Shared.GameDataCommon.Version);
    TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("Dynamic bundle download progress " + DynamicWWW.progress);

    // Yielding the WWW suspends the coroutine until the request completes, from the cache or the
    // network.
    yield return DynamicWWW;

    // Update may have disposed and nulled the request during the wait.
    if (DynamicWWW == null)
    {
      GameStateManager.Instance.SetConnectionErrorGameState();
      yield return null;
    }
    else if (!string.IsNullOrEmpty(DynamicWWW.error))
    {
      TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo(DynamicWWW.error);
      DynamicWWW.Dispose();
      DynamicWWW = null;
    }
    else
    {
      TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("Dynamic bundle download done " + DynamicWWW.progress);

      // The bundle is taken before Dispose; from here DynamicReady reports true.
      DynamicBundle = DynamicWWW.assetBundle;
      DynamicWWW.Dispose();
      DynamicWWW = null;
    }
    yield return null;
  }

  //- static bundle loader

  IEnumerator Preloader()
  {
    if (StaticBundle != null)
      yield return null;

    TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("Loading static bundle...");
    StaticBundle = null;
    StaticBundleAsync = AssetBundle.CreateFromMemory(StaticBundleRaw.bytes);

    while (!StaticBundleAsync.isDone)
      yield return null;

    TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("Loaded static bundle " + StaticBundleRaw.bytes.Length + " bytes");
    StaticBundle = StaticBundleAsync.assetBundle;
  }

  public void Unload()
  {
    // Unload(false) frees the bundle's data but leaves objects already loaded from it alive.
    if (StaticBundle != null) StaticBundle.Unload(false);
  }

  public Object LoadResource(string path)
  {
    var obj = LoadBundle(path);

    // Also reached when no dynamic bundle has loaded yet.
    if (obj == null) obj = Resources.Load(path);

    return obj;
  }

  Object LoadBundle(string path)
  {
    if (DynamicBundle == null) return null;
    // Only the file name is used as the bundle key, so "Prefabs/Units/Archer" is looked up as
    // "Archer" and loaded as a GameObject.
    var filename = System.IO.Path.GetFileName(path);
    TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("Loading resource from bundle " + filename);
    return DynamicBundle.Load(filename, typeof(GameObject));
  }
}
