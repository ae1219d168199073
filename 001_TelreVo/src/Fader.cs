/*
 * Animates a full-screen sprite's color to fade the screen to black, to half-dark, or back to
 * clear, then calls an optional callback. The fade methods set the start and end colors, reset the
 * timer and restart the single Animate coroutine, which lerps the color each frame over half a
 * second. Instant variants apply the final state and call back at once.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(exSprite))]
public class Fader : MonoBehaviour
{
    /// <summary>
    /// Starting at the full duration means no fade is in progress until one resets the timer to
    /// zero.
    /// </summary>
    float fadeTimer = fadeDuration;

    const float fadeDuration = 0.5f;
	public exSprite fullScreenSprite;

	public delegate void DlgOnComplete();

	DlgOnComplete OnComplete;

	Color mFadeStartColor;
	Color mFadeToColor;

	public void FadeToColor(DlgOnComplete callback, Color color, bool instant)
	{
		if (instant)
		{
			fullScreenSprite.color = color;
			fullScreenSprite.gameObject.renderer.enabled = true;
			if(callback != null)
				callback();
			return;
		}
		// The fade starts from the target color at zero alpha, not from the sprite's current
		// color.
		mFadeStartColor = mFadeToColor = color;
        mFadeStartColor.a = 0;
        fullScreenSprite.color = mFadeStartColor;
        fullScreenSprite.gameObject.renderer.enabled = true;
		
		OnComplete = callback;
   
		fadeTimer = 0f;
		
		// Only one fade runs at a time, and starting a new fade replaces the earlier callback,
		// which is then never called.
		StopAllCoroutines();
		StartCoroutine(Animate());
	}
	
	IEnumerator Animate()
    {
		while (fadeTimer < fadeDuration)
		{
			yield return new WaitForEndOfFrame();
			
			// t is taken before the timer advances, so the first frame shows the start color. With
			// 0.1 s frames, t runs 0, 0.2, 0.4 and so on.
			float t = Mathf.Clamp01(fadeTimer / fadeDuration);
			fadeTimer += Time.deltaTime;
			fullScreenSprite.color = Color.Lerp(mFadeStartColor, mFadeToColor, t);
		
			if (fadeTimer >= fadeDuration)
			{
				fullScreenSprite.color = mFadeToColor;
                // Note: when hide, our shader is still called even exSprite disabled
				// for optimization, we should better turn off the renderer here
                if (fullScreenSprite.color.a == 0)
                    fullScreenSprite.gameObject.renderer.enabled = false;
				
				// The callback waits one more frame so the final color is drawn first.
				yield return new WaitForEndOfFrame();
				
				if (OnComplete != null)
					OnComplete();
			}
		}
		yield return null;
	}

	public void FadeToDarken(DlgOnComplete callback, bool instant = false)
	{
		var color = Color.black;
		color.a = 0.5f;
		FadeToColor(callback, color, instant);
	}

	public void FadeToBlack(DlgOnComplete callback, bool instant = false)
	{
		FadeToColor(callback, Color.black, instant);
	}

	public void FadeIn(DlgOnComplete callback, bool instant = false)
    {
        if (instant)
        {
            fullScreenSprite.gameObject.renderer.enabled = false;
            if (callback != null)
                callback();
            return;
        }

        // Fading in starts from whatever color is showing.
        mFadeStartColor = fullScreenSprite.color;
		mFadeToColor = new Color(0,0,0,0);
        fadeTimer = 0f;
		OnComplete = callback;
        
		StopAllCoroutines();
        StartCoroutine(Animate());
	}
}
