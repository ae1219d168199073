/*
 * Shows one portrait with a localized speech bubble on the left or right side, and completes on a
 * single click. By default the darkfield click completes it. If AddButtonOverwrite has supplied a
 * button before Initialize, that button is used instead and placed under an enlarged bubble.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class ShowChatPortrait : TutorialStep {
	private bool completed;
	private bool left;
	private UIPortrait.ePortraits portrait;
	private eLocalizationId locId;
    private UIButton nextButton;

	public ShowChatPortrait(eTutorialStep step, UIPortrait.ePortraits portrait, eLocalizationId locId, bool left) : base() {
		this.Step = step;
		this.completed = false;
        this.nextButton = null;
        this.left = left;
		this.portrait = portrait;
		this.locId = locId;
	}

	public override void Initialize() {
		TutorialController.Instance.ClearUIExceptDarkfield();
		UIMain.Instance.SetHudVisibility(false);
		TutorialController.Instance.Darkfield.SetActive(true);
		TutorialController.Instance.Darkfield.evClick += OnClick;

        string message = GameData.Instance.data.Localization.Get(this.locId);

		if (this.left) {
            TutorialController.Instance.LeftPortrait.Set(this.portrait, true);
            TutorialController.Instance.BubbleLeft.Set(message, true);
		} else {
            TutorialController.Instance.RightPortrait.Set(this.portrait, true);
            TutorialController.Instance.BubbleRight.Set(message, true);
        }

        // Example: a 40-unit button and a 100-unit bubble give a bubble height of 148 and a button
        // y of -(148 - 20 - 8) = -120.
        if (null != this.nextButton) {
            exSpriteBorder bubble = (this.left) ? TutorialController.Instance.BubbleLeft.Bubble : TutorialController.Instance.BubbleRight.Bubble;

            TutorialController.Instance.Darkfield.evClick -= OnClick;

            this.nextButton.evClick += OnClick;

            float nextBtnHeight = this.nextButton.GetComponent<exSpriteBorder>().height;
            Vector3 nextBtnLocalPostion = this.nextButton.transform.localPosition;
            bubble.height += nextBtnHeight * 1.2f;
            nextBtnLocalPostion.y = -(bubble.height - (nextBtnHeight / 2f) - nextBtnHeight * 0.2f);
            this.nextButton.transform.localPosition = nextBtnLocalPostion;
        }
    }

    /// <summary>
    /// Must be called before Initialize to take effect, since Initialize reads nextButton only
    /// once.
    /// </summary>
    public void AddButtonOverwrite(UIButton button) {
        this.nextButton = button;
        button.gameObject.SetActive(true);
    }

	void OnClick(UIButton sender) {
		// Detaches from whichever button raised the click, so only the first click counts.
		sender.evClick -= OnClick;
		this.completed = true;
	}

	public override void OnRelease() {
		TutorialController.Instance.Darkfield.evClick -= OnClick;
		UIMain.Instance.SetHudVisibility(true);
		TutorialController.Instance.ClearUIExceptDarkfield();
		InputManager.Instance.SetGamePlayMode();
	
		TutorialController.Instance.AdvanceTutorial(null);

        if (null != this.nextButton) {
            this.nextButton.SetActive(false);
        }
        // Hides the button and drops the reference, so the step holds no button after release.
        this.nextButton = null;
	}

	public override bool Completed() {
		return completed;
	}
}
