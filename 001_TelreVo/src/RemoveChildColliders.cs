using UnityEngine;

public class RemoveChildColliders : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
		// Also catches this object's own colliders, but not those on inactive children. Colliders
		// are disabled, not removed.
		Collider[] cols = gameObject.GetComponentsInChildren<Collider>();
		foreach (Collider c in cols)
		{
			c.enabled = false;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
	}
}
