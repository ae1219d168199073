/*
 * Shows a character portrait picked by enum name from an atlas. It can either slide and fade the
 * portrait in along the UIEaseIn curve or place it at once. Awake records the resting position,
 * and both paths end there.
 */
using UnityEngine;
using System.Collections;

public class UIPortrait : MonoBehaviour
{
	public enum ePortraits
	{
		/// <summary>
		/// Member names must match atlas entry names exactly, because Set looks them up with
		/// ToString.
		/// </summary>
		Menu_Character_BigPic_LadyRanger_Talk,
		Menu_Character_BigPic_LadyFefalas_Talk,
		Menu_Character_BigPic_Alligator_Talk,
	}
	
	public exAtlas portraitAtlas;
	public exSprite sprite;
	
	Vector3 originalPosition;

	Transform cacheTransform;
	Vector3 direction;

	void Awake()
	{
		cacheTransform = transform;
		originalPosition = cacheTransform.localPosition;
	}

	public void Set(ePortraits img, bool animate = true)
	{
		gameObject.SetActive(true);

		string img_name = img.ToString();
		int idx = portraitAtlas.GetIndexByName(img_name);	
		sprite.SetSprite(portraitAtlas, idx);

		//force a refresh
		sprite.customSize = true;
		sprite.customSize = false;
			
		if (animate)
		{
			SetAnimate();
		}
		else
		{
			sprite.color = Color.white;
			cacheTransform.localPosition = originalPosition;
		}
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	void SetAnimate()
	{
		// Portraits anchored bottom-left get an offset one sprite width to the left; all others
		// get one width to the right.
		if (sprite.anchor == exPlane.Anchor.BotLeft)
		{
			direction = Vector3.left * sprite.width;
		}
		else
		{
			direction = Vector3.right * sprite.width;
		}

		cacheTransform.localPosition = originalPosition - direction;
		sprite.color = Color.black;

		StartCoroutine(AnimateShow(CurveHelper.Instance.UIEaseIn));
	}

	IEnumerator AnimateShow(AnimationCurve curve)
	{
		float lengthSec = CurveHelper.Instance.GetDuration(curve);
		float t = 0.0f;

		while (t < lengthSec)
		{
			sprite.updateFlags |= exPlane.UpdateFlags.Color;
			float interp = curve.Evaluate(t);
			// The offset is interp times direction, and brightness is 1 − interp, so an interp of
			// 0 means resting in place at full colour.
			cacheTransform.localPosition = originalPosition + interp * direction;
			sprite.color = Color.Lerp(Color.black, Color.white, 1-interp);

			t += Time.deltaTime;
			yield return new WaitForEndOfFrame();
		}

		// Snaps to the final state, because the loop can end before the curve reaches its last
		// value.
		sprite.color = Color.white;
		cacheTransform.localPosition = originalPosition;
		yield return null;
	}
}
