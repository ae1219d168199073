/*
 * Keeps the first instance as a singleton that survives scene loads. It looks up its map text
 * assets by asset name, returning null on no match.
 */
using UnityEngine;

public class _TEMP_NPC_CONTAINER : MonoBehaviour 
{
	public static _TEMP_NPC_CONTAINER Instance { get; private set; }
	
	public TextAsset[] Maps;

	public string pveMapOverwrite;

	void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
			GameObject.DontDestroyOnLoad(this);
		}
	}

	public TextAsset Get(string name)
	{
		foreach (TextAsset map in Maps)
		{
			if (map.name == name)
				return map;
		}
		
		return null;
	}
}
