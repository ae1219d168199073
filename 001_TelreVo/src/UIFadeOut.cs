/*
 * Counts down duration seconds from Start and, once the time drops below zero, tells the attached
 * building entity to stop displaying its target and then destroys its own GameObject.
 */
using System;
using UnityEngine;

public class UIFadeOut : MonoBehaviour
{
	public float duration = 2f;

	private float currentTime = 2f;

	private float fadeDuration = 2f;

	public BuildingEntity attachedEntity
	{
		get;
		set;
	}

	public UIFadeOut() : base()
	{
	}

	private void Start()
	{
		this.currentTime = this.duration;
		this.fadeDuration = this.duration * 0.7f;
	}

	private void Update()
	{
		this.currentTime -= Time.deltaTime;
		if (this.currentTime <= this.fadeDuration)
		{
			if (this.currentTime < 0f)
			{
				// The entity is optional; without one the object is just destroyed.
				if (this.attachedEntity != null)
				{
					this.attachedEntity.DisableDisplayingTarget();
				}
				this.currentTime = 0f;
				UnityEngine.Object.Destroy(base.gameObject);
			}
		}
	}
}
