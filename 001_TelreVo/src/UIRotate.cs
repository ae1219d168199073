/*
 * Spins the object about its local z axis at speed radians per second, converted to degrees by
 * 57.29578.
 */
using UnityEngine;

public class UIRotate : MonoBehaviour
{
	private Transform cacheTransform;

	public float speed = 3f;

	private void Start()
	{
		this.cacheTransform = base.transform;
	}

	private void Update()
	{
		this.cacheTransform.Rotate(Vector3.forward, this.speed * Time.deltaTime * 57.29578f);
	}
}
