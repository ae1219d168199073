using UnityEngine;
using System.Collections;

/// <summary>
/// A speech bubble that widens for small screens, sets its height from the wrapped text and pops in
/// by scale.
/// </summary>
public class UISpeechBubble : MonoBehaviour
{
	const float BubbleBorderWidth = 8;

	public exSpriteBorder Bubble;
	public exSprite BubbleTip;
	public TextMesh Content;
	float HeightPerLine = 52;

	Transform CacheTransform;

	public float SmallscreenMultiplier = 2;

	void Awake()
	{
		CacheTransform = transform;

		// Increase the width of the bubble for easier reading on small screens.
		float newWidth = Bubble.width * SmallscreenMultiplier;
		Bubble.width = newWidth;

		// Adjust position of left/right speech bubbles so the tip is
		// still pointing to Alligator or Fefalas.
		if (name == "RightSpeech")
		{
			// Move the bubble to the left
			CacheTransform.localPosition -= Vector3.right * Bubble.width * 0.25f;
			Vector3 pos = BubbleTip.transform.localPosition;
			// The tip sits just inside the right edge, e.g. a width of 400 after doubling gives x
			// = 200 - 8 = 192.
			BubbleTip.transform.localPosition = new Vector3(newWidth/2 - BubbleBorderWidth, pos.y, pos.z);
		}
		else if (name == "LeftSpeech")
		{
			// Move the bubble to the right
			CacheTransform.localPosition += Vector3.right * Bubble.width * 0.25f;
			Vector3 pos = BubbleTip.transform.localPosition;
			BubbleTip.transform.localPosition = new Vector3(-newWidth/2 + BubbleBorderWidth, pos.y, pos.z);
		}
	}
	
	public void Set(string content, bool dynamicHeight = true)
	{
		gameObject.SetActive(true);
		Content.gameObject.SetActive(true);
			
		// Modify the wrap count so that the text stays in the bubble.
		int maxWidth = (int)Bubble.width - 50;
		TextMesh Text = Content.GetComponent<TextMesh>();
		string text = StringUtils.StringWrap(Text, content, maxWidth, false);
		Content.text = text;
		
		Content.color = new Color(0.231f,0.184f,0.066f);
		
		// Counts one line more than the wrapped text has, so "a\nb" gives 3 lines and a height of
		// 3 * 52 = 156.
		int numLines = text.Split(new char[] {'\n'}).Length + 1;
		numLines = Mathf.Clamp(numLines, 2, numLines);

		if (dynamicHeight)
			Bubble.height = numLines * HeightPerLine;

		// Restarting stops any show already running, so two scale animations never run together.
		StopAllCoroutines();
		StartCoroutine(AnimateShow(CurveHelper.Instance.UISpeechBubbleShow));
	}

	IEnumerator AnimateShow(AnimationCurve curve)
	{
		float lengthSec = CurveHelper.Instance.GetDuration(curve);
		float t = 0.0f;
		Vector3 scaler = Vector3.one;
		
		// The text stays hidden while the bubble scales and reappears only at its final size.
		Content.gameObject.SetActive(false);

		while (t < lengthSec)
		{
			scaler = Vector3.one * curve.Evaluate(t);
			// Z stays 1 so that only the x/y footprint scales.
			scaler.z = 1.0f;
			CacheTransform.localScale = scaler;
			t += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		// Snaps to the curve's last value because the loop ends before reaching it.
		CacheTransform.localScale = Vector3.one * CurveHelper.Instance.GetLastValue(curve);
		Content.gameObject.SetActive(true);

		yield return null;
	}
}
