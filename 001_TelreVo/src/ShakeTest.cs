using UnityEngine;

public class ShakeTest : MonoBehaviour {
	float shake = 5;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Backspace)){
			World.Instance.MainCamera.Shake(shake);
		}

		// Vertical input changes the strength live; Backspace shakes with the current value.
		shake += Input.GetAxis("Vertical");
	}

	void OnGUI(){
		GUILayout.Label(shake.ToString("0.##"));
	}
}
