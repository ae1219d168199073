/*
 * Sets a random 0–1 _TimeOffset on this renderer's own material instance when its shader has that
 * property.
 */
using UnityEngine;

public class TimeOffset : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
		if(renderer.material.HasProperty("_TimeOffset")){
			renderer.material.SetFloat("_TimeOffset", UnityEngine.Random.Range(0.0f, 1.0f));
		}
	}
}
