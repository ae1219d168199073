/*
 * Scales its transform uniformly along one of four CurveHelper curves. Start picks the curve,
 * reads its duration and sets the scale to the curve's start value; Play sets time to 0 to run it.
 * Update evaluates the curve each frame, plays the optional sound once after soundTriggerTime, and
 * at the end snaps to the curve's last value, then either hides the object (ScaleToZero) or goes
 * idle. Setting Preset reruns Start, which resets the scale at once.
 */
using UnityEngine;

public class UIScaleCurve : MonoBehaviour
{
	public enum ePreset
	{
		ScaleIn,
		ScaleOut,
		ScaleOutAndIn,
		ScaleToZero
	}

	public UIScaleCurve.ePreset preset;

	public MasterAudio.SoundType sound;

	public float soundTriggerTime;

	/// <summary>
	/// Never cleared, so the sound plays at most once per component, even across several Play
	/// calls.
	/// </summary>
	private bool soundPlayed;

	private Transform cacheTransform;

	/// <summary>
	/// A negative value means idle; Update does nothing until Play sets it to 0.
	/// </summary>
	private float time = -1f;

	private AnimationCurve curve;

	private float duration;

	public UIScaleCurve.ePreset Preset
	{
		get
		{
			return this.preset;
		}
		set
		{
			this.preset = value;
			this.Start();
		}
	}

	public float GetTime()
	{
		return this.time;
	}

	private void Start()
	{
		this.cacheTransform = base.transform;
		switch (this.preset)
		{
		case UIScaleCurve.ePreset.ScaleIn:
			this.curve = CurveHelper.Instance.UIAnimScaleIn;
			break;
		case UIScaleCurve.ePreset.ScaleOut:
			this.curve = CurveHelper.Instance.UIAnimScaleOut;
			break;
		case UIScaleCurve.ePreset.ScaleOutAndIn:
			this.curve = CurveHelper.Instance.RangeAnimScaleOutAndIn;
			break;
		case UIScaleCurve.ePreset.ScaleToZero:
			this.curve = CurveHelper.Instance.RangeAnimScaleToZero;
			break;
		}
		this.duration = CurveHelper.Instance.GetDuration(this.curve);
		this.cacheTransform.localScale = Vector3.one * this.curve.Evaluate(0f);
	}

	public void Play()
	{
		this.time = 0f;
	}

	private void Update()
	{
		if (this.time >= 0f)
		{
			if (this.sound != MasterAudio.SoundType.SFX_Null)
			{
				if (!this.soundPlayed)
				{
					if (this.time > this.soundTriggerTime)
					{
						MasterAudio.PlaySound(this.sound);
						this.soundPlayed = true;
					}
				}
			}
			Vector3 vector = Vector3.one;
			vector = Vector3.one * this.curve.Evaluate(this.time);
			// z is held at 1 during playback, but the final snap below scales all three axes.
			vector.z = 1f;
			this.cacheTransform.localScale = vector;
			this.time += Time.deltaTime;
			if (this.time >= this.duration)
			{
				this.cacheTransform.localScale = Vector3.one * CurveHelper.Instance.GetLastValue(this.curve);
				if (this.preset == UIScaleCurve.ePreset.ScaleToZero)
				{
					// For ScaleToZero, time is left past the end, not reset to -1.
					base.gameObject.SetActive(false);
				}
				else
				{
					this.time = -1f;
				}
			}
		}
	}
}
