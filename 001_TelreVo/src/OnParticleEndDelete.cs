/*
 * Returns this GameObject to the object pool once its first child particle system, including that
 * system's children, is no longer alive. It calls OnDelete just before releasing.
 */
using UnityEngine;
using TelreVo;

public class OnParticleEndDelete : MonoBehaviour
{
	public ParticleSystem particle { get; private set; }
	
	void Awake()
	{
		particle = this.GetComponentInChildren<ParticleSystem>();
	}

	void CheckAlive()
	{
		if (!particle.IsAlive(true))
		{
			if (OnDelete != null)
				OnDelete(particle);
			ObjectPool.Instance.ReleaseObject(this.gameObject);
		}
	}

	public delegate void DeleteCallback(ParticleSystem ps);
	public DeleteCallback OnDelete;

	// Update is called once per frame
	void Update () 
	{
		// Checking IsInvoking keeps at most one pending CheckAlive, so polling runs about every
		// 0.2 seconds instead of every frame.
		if (!IsInvoking())
			Invoke("CheckAlive", 0.2f);
	}

	/// <summary>
	/// Gives the largest startLifetime among all child systems, or 0 if there are none.
	/// </summary>
	public float TotalLifetime()
	{
		float result = 0f;

		ParticleSystem[] systems = GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem p in systems)
		{
			if (p.startLifetime > result)
				result = p.startLifetime;
		}

		return result;
	}
}
