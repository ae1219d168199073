using System;
using UnityEngine;
using TelreVo.Math;

/// <summary>
/// A simple script to spawn a large number of a given object
/// </summary>
public class massspawner : MonoBehaviour
{
	public GameObject characterPrefab;
	public int count;

	// Use this for initialization
	void Start()
	{
		float minOffset = 0f;
		// Spreads spawns over the whole map square on the XZ plane at y 0. Both axes use GridX
		// times the map size in grids.
		float maxOffset = Isometric.GridX * Isometric.MapSizeInGrid;

		for(int spawn = 0; spawn < count; ++spawn)
		{
			Vector3 originalPos = new Vector3(
				UnityEngine.Random.Range(minOffset, maxOffset),
				0f,
				UnityEngine.Random.Range(minOffset, maxOffset)
			);
			
			GameObject c = Instantiate(characterPrefab, originalPos, Quaternion.identity) as GameObject;
			// Parented to the spawner, so destroying it removes them too.
			c.transform.parent = transform;
		}
	}

	// Update is called once per frame
	void Update()
	{
	}
}
