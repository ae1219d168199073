/*
 * Runs a pooled floating text. Initialize places it and resets its timer. Update then raises it by
 * the UIFloatyText curve value times 400 units for the curve's duration, fades it once the curve
 * passes 0.8, and finally returns it to the pool with alpha back at 1.
 */
using UnityEngine;

public class UIFloatyText : MonoBehaviour
{
	const float TravelHeight = 400.0f;
	
	public UITextMeshShadow Text;
	float Timer;
	float Duration;

	Transform CacheTransform;
	Vector3 StartPosition;

	Color col;
	Material mat;
	float charSize;
	
	public void Initialize(Vector3 position, UITextMeshShadow.SkinColor c, string text)
	{
		// The material, transform and duration are cached only on first use, because pooled
		// objects are initialized again on each reuse.
		if (mat == null)
		{
			mat = renderer.material;
			CacheTransform = transform;
			Duration = CurveHelper.Instance.GetDuration(CurveHelper.Instance.UIFloatyText);
		}

		StartPosition = position;
		Text.SetSkinColor(c);
		Text.SetText(text);
		col = mat.color;

		Timer = 0.0f;
		CacheTransform.position = position;
	}

	void Update()
	{
		if (Timer <= Duration)
		{
			float interp = CurveHelper.Instance.UIFloatyText.Evaluate(Timer);
			CacheTransform.position = StartPosition + Vector3.up * interp * TravelHeight;
			Timer += Time.deltaTime;

			if (interp > 0.8f)
			{
				// Alpha drops by 20% every frame, so the fade depends on frame rate; after 5
				// frames it is about 0.8^5 ≈ 0.33.
				col.a *= 0.8f;
				mat.SetColor("_Color", col);
			}			
		}
		else
		{
			ObjectPool.Instance.ReleaseObject(gameObject);
			col.a = 1.0f;
			if (mat != null)
				mat.SetColor("_Color", col);
		}
	}
}
