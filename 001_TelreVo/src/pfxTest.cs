/*
 * Debug panel for browsing particle effect prefabs. Buttons spawn the previous, current or next
 * prefab at a random point near the screen centre and step the index. Every spawned copy is
 * tracked so a clear button can destroy those still alive. The back and forward buttons only
 * appear when a neighbour exists, which keeps the index within 0..Count-1.
 */
using UnityEngine;
using System.Collections.Generic;

public class pfxTest : MonoBehaviour {
	public List<GameObject> pfx = new List<GameObject>();
	List<GameObject> currentRunning = new List<GameObject>();
	int index = 0;

#region user variables
	[HideInInspector]
	public int assetCount = 0;
	[HideInInspector]
	public int baseCount = 0;
#endregion
	
	/// <summary>
	/// Sets the spawn spread: with a value of 4, the point lands within a quarter of the screen
	/// width and height of the centre.
	/// </summary>
	float buffer = 4.0f;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	void OnGUI(){
		if(index > 0){
			if(GUILayout.Button("<< "+pfx[index-1].name+" <<", GUILayout.Height(20)) ){
				// A depth of 1000 places the spawn 1000 units in front of the main camera.
				Vector3 p = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width/2 + Random.Range(-Screen.width/buffer, Screen.width/buffer),Screen.height/2 + Random.Range(-Screen.height/buffer, Screen.height/buffer), 1000));
			
				GameObject a = Instantiate(pfx[index-1], p, pfx[index-1].transform.rotation) as GameObject;
				currentRunning.Add(a);

				// Steps back one; the index was above 0, so it stays in range.
				index = (--index)%pfx.Count;
			}
		}else{
			GUILayout.Space(24);
		}

		if(GUILayout.Button(pfx[index].name, GUILayout.Height(20))){
			
			Vector3 p = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width/2 + Random.Range(-Screen.width/buffer, Screen.width/buffer),Screen.height/2 + Random.Range(-Screen.height/buffer, Screen.height/buffer), 1000));

			GameObject a = Instantiate(pfx[index], p, pfx[index].transform.rotation) as GameObject;
			currentRunning.Add(a);
		}



		if(index < pfx.Count-1 && GUILayout.Button(">> "+pfx[index+1].name+" >>", GUILayout.Height(20)) ){
			
			Vector3 p = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width/2 + Random.Range(-Screen.width/buffer, Screen.width/buffer),Screen.height/2 + Random.Range(-Screen.height/buffer, Screen.height/buffer), 1000));
			
			GameObject a = Instantiate(pfx[index+1], p, pfx[index+1].transform.rotation) as GameObject;
			currentRunning.Add(a);
			// Steps forward one; the button only shows below the last entry, so the index stays in
			// range.
			index = (++index)%pfx.Count;
		}

		if(GUILayout.Button("Clear All pfx")){
			foreach(GameObject g in currentRunning){
				// Skips copies already destroyed elsewhere, which Unity's null check reports as
				// null.
				if(g != null){
					Destroy(g.gameObject);
				}
			}
			currentRunning.Clear();
		}
	}
}
