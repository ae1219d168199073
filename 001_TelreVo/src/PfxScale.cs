/*
 * Attaches a settable float Scale to a game object for other code to read.
 */
using UnityEngine;

public class PfxScale : MonoBehaviour {
	public float Scale{get; set;}
}
