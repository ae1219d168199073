using UnityEngine;
using System.Collections;
using TelreVo.Ninja.Game.Shared;

/// <summary>
/// Helper class to Async-load levels since the default function does not always return the next asynchronous LoadOperation.
/// This way you can load multiple scenes with potentially multiple sequential LoadLevelAsynchronous operations.
/// </summary>
public class SceneHelper : MonoBehaviour
{
	public static SceneHelper Instance { get; private set; }
	
	private AsyncOperation async;
	
	public delegate void OnLevelLoaded();

	private void Awake()
	{
		// The first instance wins; later ones are only logged.
		if (Instance == null)
			Instance = this;
		else
			UniversalLogger.LogError("More than 1 instance of scene helper found!");
	}
	
	public void LoadLevelAsync(string name, OnLevelLoaded callback)
	{
		// Only one load at a time. A second request is dropped, and its callback is never called.
		if (async != null)
		{
			UniversalLogger.LogError("Another async operation is currently running!");
			return;
		}
		
		async = Application.LoadLevelAsync(name);
		StartCoroutine(BeginLoad(callback));
	}

	private IEnumerator BeginLoad(OnLevelLoaded callback)
	{
		while (async != null && !async.isDone)
		{
			yield return new WaitForFixedUpdate();
		}

		// Cleared before the callback, so the callback may start another load.
		async = null;
		if (callback != null)
		{
			callback();
		}
	}
}
