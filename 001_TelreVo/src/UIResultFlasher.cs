/*
 * Flashes a battle result text through a chain of states: it fades and scales in, holds for
 * waitDuration seconds, fades and scales out, then hides and returns to Idle. Each coroutine moves
 * on by incrementing the state, so the enum order In, Wait, Out, Done is the sequence. Busy
 * reports any state but Idle.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class UIResultFlasher : MonoBehaviour
{
	public UIBattleText tMesh;
	public float waitDuration = 1.0f;
	Transform cacheTransformText;
	enum eState { Idle, In, Wait, Out, Done }
	eState state;
	
	void Start ()
	{
		state = eState.Idle;
		cacheTransformText = tMesh.transform;
		
		tMesh.gameObject.SetActive(false);
		
		// Puts the text at the scale-in curve's starting value before any flash.
		var scale = CurveHelper.Instance.UIAnimScaleIn.Evaluate(0.0f);
		var scaler = Vector3.one * scale;
		scaler.z = 1.0f;
		cacheTransformText.localScale = scaler;
		
		cacheTransformText.gameObject.SetActive(false);
	}
	
	public bool Busy()
	{
		return (state != eState.Idle);
	}

	public void BeginFlash(UIBattleText.eResource rsc)
	{
		// A flash already running only swaps the shown resource and keeps its timing.
		if (state != eState.Idle)
		{
			tMesh.Set(rsc);
			return;
		}

		var color = Color.white;
		color.a = 0.0f;
		tMesh.sprite.color = color;
		tMesh.Set(rsc);
		tMesh.gameObject.SetActive(true);

		StopAllCoroutines();
		Next(eState.In);
	}
	
	void Next(eState s)
	{
		switch (s)
		{
		case eState.In:
			StartCoroutine(Animate(CurveHelper.Instance.UIAnimScaleIn));
			break;
		case eState.Wait:
			StartCoroutine(Wait(waitDuration));
			break;
		case eState.Out:
			StartCoroutine(Animate(CurveHelper.Instance.UIAnimScaleOut));
			break;
		// Done hides the text and sets Idle directly instead of storing Done, so Busy turns false
		// again.
		case eState.Done:
			tMesh.gameObject.SetActive(false);
			StopAllCoroutines();
			state = eState.Idle;
			return ;
		}
		
		state = s;
	}
	
	IEnumerator Wait(float duration)
	{
		yield return new WaitForSeconds(duration);
		
		// go to OUT
		Next(++state);
		
		yield return null;
	}
	
	IEnumerator Animate(AnimationCurve curve)
	{
        float lengthSec = CurveHelper.Instance.GetDuration(curve);

        float t = 0.0f;
		Vector3 scaler = Vector3.one;
		Color c = Color.white;
		while (t < lengthSec)
		{
			scaler = Vector3.one * curve.Evaluate(t);
			scaler.z = 1.0f;
			cacheTransformText.localScale = scaler;
			
			t += Time.deltaTime;
			
			if (state == eState.In)
			{
				// Alpha follows elapsed time: with a 0.5 second curve at t 0.25, alpha is 0.5 both
				// fading in and fading out.
				c.a = t / lengthSec;
			}
			else if (state == eState.Out)
			{
				c.a = 1.0f - (t / lengthSec);
			}

			tMesh.sprite.color = c;
			
			yield return new WaitForEndOfFrame();
		}

        cacheTransformText.localScale = Vector3.one * CurveHelper.Instance.GetLastValue(curve);
		
		Next(++state);
		
		
		yield return null;
	}
}
