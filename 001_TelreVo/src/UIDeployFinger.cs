/*
 * Spawns an example unit where the finger points. On tap, the finger's screen position from the 2D
 * camera becomes a ray onto the ground plane, and the Fefalas or Gladiator template is placed at
 * the hit. A miss spawns nothing.
 */
using UnityEngine;

public class UIDeployFinger : MonoBehaviour
{
	public	GameObject	FefalasTemplate;
	public	GameObject	GladiatorTemplate;
	
	public	bool		fefalasMode;
    public	Camera		camera2D;
	
	void Start()
	{
		fefalasMode = true;
		camera2D = GameObject.Find("2DCamera").camera;
	}
	
	void Update()
	{
	}

	void OnTap()
	{
        Vector3 point3D1 = camera2D.WorldToScreenPoint(transform.position);
		Ray ray = InputManager.Instance.GetScreenToWorldRay(point3D1);
		float dist = 0f;
		if (!World.Instance.mCollisionMap.GroundPlane.Raycast(ray, out dist))
			return;
		Vector3 point = ray.GetPoint(dist);
		Instantiate(fefalasMode ? FefalasTemplate : GladiatorTemplate, point, Quaternion.identity);
	}
}
