/*
 * Plays the intro of a loading screen: once both text meshes use the current language's font,
 * every sprite in the list starts hidden and then slides into its placed position from one of four
 * sides, chosen at random each time StartLoader runs. StartLoader starts one coroutine per sprite
 * with a start delay that grows by inc per list index, so the sprites arrive one after another.
 * Each Slide method waits out its delay, moves its sprite from an offset start to its target over
 * lerpTime seconds and then snaps it there. The activity view is shown in Start and hidden again
 * when the object is destroyed.
 */
using UnityEngine;
using System.Collections;


public class UILoadingScreenMinor : MonoBehaviour
{
	/// <summary>
	/// Transtion time is second
	/// </summary>
	const float lerpTime = 0.25f;
	/// <summary>
	/// Step in seconds between the start delays of neighbouring sprites; the Slide methods also use
	/// the delay to set each sprite's Z offset.
	/// </summary>
	const float inc = 0.025f;
	/// <summary>
	/// Distance in local units that SlideUp and SlideDown start away from the target.
	/// </summary>
	const float vOffset = 12f;
	const float startDelay = 0f;

    public Transform charBars;
    public Camera cam;
    public TextMesh status;
    public TextMesh loading;

    public System.Collections.Generic.List<Transform> sprites = new System.Collections.Generic.List<Transform>();

    private void Start()
    {
        // The language enum value is used as an index into the font table, so the table needs an
        // entry at every language's value.
        var font = GameData.Instance.langFontMapping[(int)GameData.Instance.data.Localization.Language];
        GameUtils.ChangeFont(font, status.gameObject);
        GameUtils.ChangeFont(font, loading.gameObject);

        // Hidden first so that each sprite only appears when its own coroutine, after its delay,
        // sets it active.
        foreach (Transform t in sprites)
        {
            t.gameObject.SetActive(false);
        }

        StartLoader();

		// block user touch events while loading map
		EtceteraBinding.showActivityView();
    }

	// block user touch events while loading map
	private void OnDestroy(){
		EtceteraBinding.hideActivityView();	
	}

    public void StartLoader()
    {
        // The scale follows the camera aspect: for a 16:9 view, 1.78 * 0.45 gives about 0.8.
        charBars.localScale = Vector3.one * cam.aspect * 0.45f;

        // The integer Range excludes its max, so direction is 0 to 3, one value per case.
        var direction = UnityEngine.Random.Range(0, 4);
        float delay = 0f;


        foreach (Transform t in sprites)
        {            
			switch (direction) {
				case 0:
				// Left and down reverse the order. With 4 sprites the delays are 0.1, 0.075, 0.05
				// and 0.025 instead of 0, 0.025, 0.05 and 0.075, so the last sprite in the list
				// moves first.
				StartCoroutine (SlideLeft (t, lerpTime, inc*sprites.Count-delay));
				break;
				case 1:
				StartCoroutine (SlideRight (t, lerpTime, delay));
				break;
				case 2:
				StartCoroutine (SlideUp (t, lerpTime, delay));
				break;
				case 3:
				StartCoroutine (SlideDown (t, lerpTime, inc*sprites.Count-delay));
				break;			
			}

			delay += inc;
        }

    }


    private void Update()
    {
    }

    IEnumerator SlideUp(Transform tr, float seconds, float delay)
    {
		// delay the start of the animation
		yield return new WaitForSeconds(delay);

        float t = 0f;
        // Both ends are pushed forward by delay times 10 (a delay of 0.05 gives 0.5), so sprites
        // with longer delays sit at a greater local Z.
        var fr = tr.localPosition - Vector3.up * vOffset + Vector3.forward *delay*10f;
        var to = tr.localPosition + Vector3.forward *delay*10f;
        tr.localPosition = fr;
        tr.gameObject.SetActive(true);
        // t goes from 0 to 1 over seconds (0.25 here) of frame time. SmoothStep eases the start
        // and the end, and the assignment after the loop snaps to the target in case t overshot 1.
        while (t < 1f)
        {	            
			tr.localPosition = Vector3.Lerp(fr, to, Mathf.SmoothStep(0f,1f,t));
            t += Time.deltaTime / seconds;
            yield return null;
        }
        tr.localPosition = to;
    }

    IEnumerator SlideDown(Transform tr, float seconds, float delay)
    {
		// delay the start of the animation
		yield return new WaitForSeconds(delay);
		
        float t = 0f;
        // Mirror of SlideUp: the sprite starts vOffset above its target instead of below it.
        var fr = tr.localPosition + Vector3.up * vOffset + Vector3.forward * delay*10f;
        var to = tr.localPosition + Vector3.forward *delay*10f;
        tr.localPosition = fr;
        tr.gameObject.SetActive(true);
        while (t < 1f)
        {
            tr.localPosition = Vector3.Lerp(fr, to, Mathf.SmoothStep(0f, 1f, t));
            t += Time.deltaTime / seconds;
            yield return null;
        }
        tr.localPosition = to;
    }

    IEnumerator SlideLeft(Transform tr, float seconds, float delay)
    {
		// delay the start of the animation
		yield return new WaitForSeconds(delay);
		
        float t = 0f;
		// Unlike the vertical slides, the start point ignores the current position: it begins at x
		// 12.5, y 0, keeping only the Z offset.
		var fr = Vector3.right * 12.5f  + Vector3.forward * delay*10f;
        var to = tr.localPosition + Vector3.forward * delay*10f;
        tr.localPosition = fr;
        tr.gameObject.SetActive(true);
        while (t < 1f)
        {
            tr.localPosition = Vector3.Lerp(fr, to, Mathf.SmoothStep(0f, 1f, t));
            t += Time.deltaTime / seconds;
            yield return null;
        }
        tr.localPosition = to;
    }


	 IEnumerator SlideRight(Transform tr, float seconds, float delay)
    {
        // delay the start of the animation
		yield return new WaitForSeconds(delay);
		
        float t = 0f;
        // Mirror of SlideLeft: the sprite starts at x -12.5, y 0.
        var fr = Vector3.left * 12.5f  + Vector3.forward * delay*10f;
        var to = tr.localPosition + Vector3.forward * delay*10f;
        tr.localPosition = fr;
        tr.gameObject.SetActive(true);
        while (t < 1f)
        {
            tr.localPosition = Vector3.Lerp(fr, to, Mathf.SmoothStep(0f, 1f, t));
            t += Time.deltaTime / seconds;
            yield return null;
        }
        tr.localPosition = to;
    }
}
