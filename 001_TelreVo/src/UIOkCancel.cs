/*
 * Shows an OK/Cancel pair attached to an entity transform, wiring the caller's handlers on Show
 * and dropping them on Hide. Fade clips are optional; without a fade-out clip, Hide disables the
 * object at once.
 */
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class UIOkCancel : MonoBehaviour {

	public AnimationClip		fadeInClip;
	public AnimationClip		fadeOutClip;

	public UIInGameButton okButton;
	public UIInGameButton cancelButton;

	public delegate void onClick();

	public void Show (Entity parent, Transform attachment, onClick okHandler, onClick cancelHandler) {
		gameObject.SetActive(true);
		// Handlers are added with +=, and only Hide clears them by assigning null, so each Show
		// must be paired with Hide or the handlers accumulate.
		okButton.OnClick += okHandler;
		cancelButton.OnClick += cancelHandler;
		SetParent (parent, attachment);

		if (fadeInClip != null) {
			animation.clip = fadeInClip;
			animation.Play();
		}
	}

	public void SetCancelActive(bool active)
	{
		cancelButton.gameObject.SetActive(active);
	}
	
	public void Hide () {
		if (fadeOutClip != null) {
			animation.clip = fadeOutClip;
			animation.Play();
		} else {
			gameObject.SetActive(false);
		}

		okButton.OnClick = null;
		cancelButton.OnClick = null;
		
	}
	
	private void OnAnimationEnd() {
		if (fadeOutClip != null && animation.clip.name == fadeOutClip.name) {
			gameObject.SetActive(false);
		}
	}

	private void SetParent (Entity parent, Transform attachment) {
		transform.parent = attachment;
		transform.localPosition = Vector3.zero;
	}
}
