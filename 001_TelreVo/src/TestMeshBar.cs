using UnityEngine;

public class TestMeshBar : MonoBehaviour {

	float f;
	// Use this for initialization
	void Start () {
		// Speed zero freezes playback, so Update sets the clip time directly.
		animation["Take 001"].speed = 0;
		animation["Take 001"].weight= 1.0f;
		animation["Take 001"].enabled= true;
	
	}
	
	// Update is called once per frame
	void Update () {
		f = Mathf.Sin(Time.time)*.5f+.5f;
		animation["Take 001"].time = f;
	
	}
	
	void OnGUI(){
		GUILayout.Label(f.ToString());	
	}
}
