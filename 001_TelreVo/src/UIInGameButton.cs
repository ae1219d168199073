/*
 * Gives an in-game button a pressed scale animation and raises OnClick when a touch that began on
 * it ends over it. OnTouchBegin arms the click and OnTouchEnd fires and disarms it, so each press
 * yields at most one click.
 */
using System.Collections;
using UnityEngine;

public class UIInGameButton : MonoBehaviour
{
	private bool canFireClickEv = false;

	private Transform groupTransform;

////////////////////////////////////////////////////////////////////////////

	public UIOkCancel.onClick OnClick { get; set; }

	////////////////////////////////////////////////////////////////////////////

	private void Awake()
	{
		groupTransform = transform;
	}

	////////////////////////////////////////////////////////////////////////////

	public void OnTouchBegin()
	{
		StopAllCoroutines();

		StartCoroutine(Animate(CurveHelper.Instance.UIButtonDown));

		canFireClickEv = true;
	}

	////////////////////////////////////////////////////////////////////////////

	public void OnTouchEnd(bool hit)
	{
		StopAllCoroutines();

		//-- snap to normal
		groupTransform.localScale = Vector3.one;

		//-- fire event
		if (hit && OnClick != null && canFireClickEv)
		{
			OnClick();
		}

		// Disarming here means a second OnTouchEnd without a new OnTouchBegin never fires OnClick.
		canFireClickEv = false;
	}

	////////////////////////////////////////////////////////////////////////////

	private IEnumerator Animate(AnimationCurve curve)
	{
		float lengthSec = CurveHelper.Instance.GetDuration(curve);

		float t = 0;

		Vector3 scaler = Vector3.one;

		// Samples the curve with the elapsed time on each frame until its duration passes, then
		// applies the curve's last value so the final scale is exact.
		while (t < lengthSec)
		{
			scaler = Vector3.one * curve.Evaluate(t);
			scaler.z = 1.0f;		// don't want to scale z depth since everything inside this window will be clipped
			groupTransform.localScale = scaler;

			t += Time.deltaTime;

			yield return new WaitForEndOfFrame();
		}


		//-- make sure it's usable at last frame
		groupTransform.localScale = Vector3.one * CurveHelper.Instance.GetLastValue(curve);

		yield return null;
	}
}
