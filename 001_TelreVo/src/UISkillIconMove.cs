/*
 * Floats a skill icon in three timed phases: it rises at eight grid widths per second for 0.4 s,
 * holds for 0.3 s, then fades the child sprite over 0.4 s while enlarging it, and destroys itself
 * when the fade ends.
 */
using System;
using TelreVo.Math;
using UnityEngine;

public class UISkillIconMove : MonoBehaviour
{
	private Transform cacheTransform;

	private exSprite mCachedSprite;

	private float mRiseSpeed = Isometric.GridX * 8f;

	private float mRiseDuration = 0.4f;

	private float mStayDuration = 0.3f;

	private float mFadeDuration = 0.4f;

	/// <summary>
	/// Replaced by mFadeDuration in Start before it is used.
	/// </summary>
	private float mFadeTime = 0.5f;

	private void Start()
	{
		this.mCachedSprite = base.gameObject.GetComponentInChildren<exSprite>();
		this.mFadeTime = this.mFadeDuration;
	}

	private void Update()
	{
		// Each phase counts down until negative, so the last frame of a phase still runs its step.
		if (this.mRiseDuration >= 0f)
		{
			this.mRiseDuration -= Time.deltaTime;
			Vector3 position = base.transform.position;
			position.y += this.mRiseSpeed * Time.deltaTime;
			base.transform.position = position;
		}
		else if (this.mStayDuration >= 0f)
		{
			this.mStayDuration -= Time.deltaTime;
		}
		else
		{
			if (this.mCachedSprite == null)
			{
				this.mCachedSprite = base.gameObject.GetComponentInChildren<exSprite>();
			}
			if (this.mFadeTime >= 0f)
			{
				this.mFadeTime -= Time.deltaTime;
				Color color = this.mCachedSprite.color;
				float num = Mathf.Clamp01(this.mFadeTime / this.mFadeDuration);
				color.a = num;
				this.mCachedSprite.color = color;
				// Scale grows as alpha falls: alpha 1 gives 0.5, alpha 0.5 gives 1.25, and alpha 0
				// gives 2.
				float num2 = 0.5f * ((1f - num) * 3f + 1f);
				this.mCachedSprite.scale = new Vector2(num2, num2);
				if (this.mFadeTime < 0f)
				{
					UnityEngine.Object.Destroy(base.gameObject);
				}
			}
		}
	}
}
