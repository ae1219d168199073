/*
 * Drives a circular reveal on a grid material by passing this object's position and an animated
 * radius to _PosRadius each frame. Show restarts the radius from zero. Hide shrinks it from its
 * current value, then deactivates both the grid and this object.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class gridUpdate : MonoBehaviour {
	public float radius = 5;
	public Transform grid;

	Vector3 p;
	Vector4 w;

	float liveRadius;

	// Use this for initialization
	void Start () {
		liveRadius = radius;
	}
	
	public void Show(){
		liveRadius = 0;
		StopAllCoroutines();
		gameObject.SetActive(true);
		StartCoroutine(BeginShow());
	}

	public void Hide(){
		// Returns early when already inactive, since a coroutine cannot be started on an inactive
		// object.
		if(!gameObject.activeSelf){
			return;
		}

		StopAllCoroutines();
		StartCoroutine(BeginHide());
	}


	IEnumerator BeginShow(){
		grid.gameObject.SetActive(true);
		gameObject.SetActive(true);
		// Grows by 0.5 each frame; a radius of 5 takes 11 frames and reaches 5.5 before it is
		// clamped.
		while(liveRadius <= radius){
			liveRadius += 0.5f;
			yield return new WaitForEndOfFrame();
		}
		liveRadius = radius;
		yield return null;
	}

	IEnumerator BeginHide(){


		while(liveRadius >= 0){
			liveRadius -= 0.4f;
			yield return new WaitForEndOfFrame();
		}
		liveRadius = 0;
		grid.gameObject.SetActive(false);
		gameObject.SetActive(false);
		yield return null;
	}

	// Update is called once per frame
	void Update () {
		if(grid && grid.gameObject.activeInHierarchy){
			p = transform.position;
			w.x = p.x;
			w.y = p.y;
			w.z = p.z;
			w.w = liveRadius;
			// The value goes on the shared material, so every renderer using it sees the same
			// radius.
			grid.renderer.sharedMaterial.SetVector("_PosRadius", w);
		}
	}
}
