/*
 * Staggers the barrier's particle systems by its building's grid position, fast-forwarding each
 * system so neighbouring buildings play out of phase.
 */
using UnityEngine;

public class BarrierFxDelay : MonoBehaviour {

	float xDelay = .666f, zDelay = 0.666f;

	void Start(){
		BuildingEntity be = transform.parent.parent.GetComponent<BuildingEntity>();
		float rand = 0.1f;
		// For example, GridX 2 and GridZ 1 give -2*0.666 + 1*0.666 = about -0.67, plus up to 0.1
		// either way.
		float delay = -be.GridX*xDelay + be.GridZ*zDelay + Random.Range(-rand, rand);
		ParticleSystem[] list = GetComponentsInChildren<ParticleSystem>();
		foreach(ParticleSystem s in list){
			s.Simulate(delay);
			s.Play();
		}
	}
}
