/*
 * Moves an object's height along a curve over a set duration. The curve is sampled at normalised
 * time, scaled by height and added to the starting y.
 */
using UnityEngine;

public class Repos : MonoBehaviour {

	public float height;
	public float time;
	public AnimationCurve curve = new AnimationCurve();
	public bool loop = false;

	Vector3 pos;
	Transform t = null;
	float startHeight = 0;
	float startTime = 0;
	float curTime = 0;

	// Use this for initialization
	void Start () {
		// Looping wraps the curve past 1; otherwise it holds its last value.
		curve.postWrapMode = (loop? WrapMode.Loop : WrapMode.ClampForever );
		t = transform;
		startHeight = t.position.y;
		startTime = Time.time;

		// Varies the duration by up to 10%, so 2 seconds becomes anything from 1.8 to 2.2.
		time += UnityEngine.Random.Range(-time/10.0f, time/10.0f);
	
	}
	
	// Update is called once per frame
	void Update () {
		curTime = Time.time;

		// Once the time is up and looping is off, the component disables itself, but this frame
		// still sets the position.
		if(curTime > startTime+ time && !loop){
			this.enabled = false;
		}
		pos = t.position;
		pos.y = curve.Evaluate((curTime-startTime)/time)* height+ startHeight;
			
		t.position = pos;
	
	}
}
