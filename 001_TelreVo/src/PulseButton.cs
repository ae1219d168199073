/*
 * Pulses the object's scale once per second by sampling a shared bounce curve.
 */
using UnityEngine;

public class PulseButton : MonoBehaviour {
	Transform cacheTransform;
	AnimationCurve c;

	void Awake(){
		cacheTransform = transform;
		c = CurveHelper.Instance.UIStatusIconBounce;
	}

	void Update(){
		// A curve value of 1 gives a scale of 1.125.
		cacheTransform.localScale  = Vector3.one * (1 + c.Evaluate(Time.time%1)*0.125f); 
	}
}
