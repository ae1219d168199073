/*
 * Spins the object about its selected local axes at angularVelocity radians per second, in edit
 * mode too. The angle is computed from elapsed time rather than added up frame by frame.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Swirl : MonoBehaviour {

#region fields
	public bool bX = false, bZ =false, bY = true;

	public float angularVelocity = 1.0f;
	Vector3 target, rot;
#endregion

#region Unity callback events
	// Update is called once per frame
	void Update () {
	
		rot = transform.localEulerAngles;
		// 57.29578 converts radians to degrees.
		target.x = bX? Time.time * angularVelocity * 57.29578f: rot.x;
		target.y = bY? Time.time * angularVelocity * 57.29578f: rot.y;
		target.z = bZ? Time.time * angularVelocity * 57.29578f: rot.z;

		transform.localRotation = Quaternion.Euler(target);

		// Reads back the angles Unity reports for the new rotation and brings any beyond ±360 back
		// inside that range.
		rot = transform.localEulerAngles;
		while(rot.x > 360)
			rot.x -= 360;
		while(rot.x < -360)
			rot.x += 360;
		while(rot.y > 360)
			rot.y -= 360;
		while(rot.y < -360)
			rot.y += 360;
		while(rot.z > 360)
			rot.z -= 360;
		while(rot.z < -360)
			rot.z += 360;

		transform.localEulerAngles = rot;
	}
#endregion
}
