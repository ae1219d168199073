using UnityEngine;


/// <summary>
/// This script inserts itself between a particle's "OnParticleEnd" and it's "Delete" scripts
/// This gives us a way of repeating a particle event
/// </summary>

public class TriggerFX : MonoBehaviour {
	
	public GameObject g;
	private ParticleSystem p;
	
	// Use this for initialization
	void Start () {
		//the hidden component is what really holds the "Particle System" we want to manipulate
		//It also has the "onParticleEnd" script as well that we want to remove.
		//<#Emitter#> -> OnParticleEnd:=> Delete
		//<#Emitter#> -> Trigger
		
		p = g.GetComponentInChildren<OnParticleEndDelete>().particleSystem;
		
		// Without the end-delete component the emitter stays alive, so Backspace can replay it.
		GameObject.Destroy(g.GetComponentInChildren<OnParticleEndDelete>());
	}
	
	// Update is called once per frame
	void Update () {
		if(Input.GetKeyDown(KeyCode.Backspace)){
			// Stop before Play restarts emission from the beginning.
			p.Stop();
			p.Play();
		}
	}
}
