/*
 * Makes an arrow bob by looping a timer over the Bounce curve and writing the curve's value into
 * the sprite's vertical scale. Flash shows it, and either Hide or a timed Flash fades it out over
 * about ten frames before disabling the object.
 */
using UnityEngine;
using System.Collections;

public class UIHintArrow : MonoBehaviour
{
	public exSprite Sprite;

	public AnimationCurve Bounce;
	float Duration;
	float Timer;

	Vector2 Scale;
	
	public UITextMeshShadow TextTitle;
	public UITextMeshShadow TextCount;

	
	void Start()
	{
		Timer = 0.0f;
		Duration = CurveHelper.Instance.GetDuration(Bounce);
		// Keeps the starting x scale; only y is driven by the curve.
		Scale = Sprite.scale;
		
		if (TextTitle != null)		TextTitle.gameObject.SetActive(false);
		if (TextCount != null)		TextCount.gameObject.SetActive(false);
	}
	
	void Update()
	{
		Timer += Time.deltaTime;
		if (Timer >= Duration)
		{
			Timer = 0.0f;
		}

		Scale.y = Bounce.Evaluate(Timer);

		Sprite.scale = Scale;
	}
	
	public void Flash(float duration = 0.0f)
	{
		gameObject.SetActive(true);
		Sprite.color = Color.white;
		
		// Coroutines can't start on an inactive object, so the timer starts only when the arrow is
		// active in the hierarchy. A duration of 0 leaves it shown.
		if (duration > 0.0f && gameObject.activeInHierarchy)
		{
			StopAllCoroutines();
			StartCoroutine(WaitAndDisable(duration));
		}	
	}

	public void Hide()
	{	
		StopAllCoroutines();
		StartCoroutine(WaitAndDisable(0.0f));
	}

	IEnumerator WaitAndDisable(float sec)
	{
		yield return new WaitForSeconds(sec);
		
		float alpha = 1.0f;
		Color c = Sprite.color;
		while (alpha > 0.0f)
		{
			alpha -= 0.1f;
			c.a = alpha;
			Sprite.color = c;
			yield return new WaitForEndOfFrame();
		}
		
		gameObject.SetActive(false);

		yield return null;
	}
}
