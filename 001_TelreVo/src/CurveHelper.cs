/*
 * Holds shared animation curves set in the Unity inspector and exposes the first instance that
 * wakes through a static property. Other code reads the curves through that instance and uses the
 * two helpers to get a curve's end time and end value from its final key.
 */
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

public class CurveHelper : MonoBehaviour {

	public static CurveHelper Instance { get; private set; }

	public AnimationCurve PushBackSpeed;

	public AnimationCurve UIPanelOpen;
	public AnimationCurve UIPanelClose;

	public AnimationCurve UIPVEMapNodeSelection;

	public AnimationCurve UIButtonDown;
	public AnimationCurve UIButtonUp;

	public AnimationCurve UIAnimScaleIn;
	public AnimationCurve UIAnimScaleOut;

	public AnimationCurve UIStatusIconBounce;
	public AnimationCurve UISpeechBubbleShow;

	public AnimationCurve UIEaseIn;

	public AnimationCurve UIFloatyText;

	public AnimationCurve UnitDropScale;

	public AnimationCurve RangeAnimScaleOutAndIn;
    public AnimationCurve RangeAnimScaleToZero;

	public AnimationCurve TrophyScaler;

	public AnimationCurve RelicBounceX;
	public AnimationCurve RelicBounceY;

	private void Awake()
	{
		// Only the first instance becomes Instance; any later one is logged and left alive but
		// unused.
		if (Instance == null) Instance = this;
		else UniversalLogger.LogInfo("More than 1 instance of Curvehelper found!");
	}

	public float GetDuration(AnimationCurve curve)
	{
		// The curve must have at least one key; with zero keys this index is -1 and the key lookup
		// throws.
		int keyLast = curve.length - 1;
		return curve.keys[keyLast].time;
	}
	
	public float GetLastValue(AnimationCurve curve)
	{
		int keyLast = curve.length - 1;
		return curve.keys[keyLast].value;
	}
}
