/*
 * Writes real time since startup into the shared material's uTime on each render, including in the
 * editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class timeUpdateEditorMode : MonoBehaviour {
	
	void OnRenderObject () {
		renderer.sharedMaterial.SetFloat("uTime", Time.realtimeSinceStartup);	
	}
}
