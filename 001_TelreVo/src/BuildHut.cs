/*
 * Runs a tutorial step in which the player buys one building from the shop and confirms where it
 * goes, as a chain of sub-steps held in InternalStep. Initialize dims the screen, hooks darkfield
 * clicks and shows the welcome line through OnNext. Each later sub-step begins when its handler
 * calls Next: a darkfield click, the shop button, a shop item selection or the OK button. Next
 * increments InternalStep and OnNext dispatches on the new value. Each handler except the
 * darkfield click unhooks itself before calling Next, so its event is only listened to during its
 * own sub-step.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class BuildHut : TutorialStep {
	enum eStep {
		FefalasWelcome,
		FefalasTeachShop,
		PurchaseHut,
		PlaceHut,
		Complete,
	}
	/// <summary>
	/// Current sub-step; starts at FefalasWelcome and only moves forward, one enum value per Next
	/// call.
	/// </summary>
	eStep InternalStep;
	GameObject ShopBtn;

	public BuildHut() {
		Step = eTutorialStep.BuildHut;
		InternalStep = eStep.FefalasWelcome;
	}

	public override void Initialize() {
		TutorialController.Instance.ClearUIExceptDarkfield();
		UIMain.Instance.SetHudVisibility(false);
		TutorialController.Instance.Darkfield.SetActive(true);
		// This hook stays subscribed until OnRelease; later sub-steps deactivate the darkfield
		// rather than unhooking it.
		TutorialController.Instance.Darkfield.evClick += OnClick;

		// Runs the first sub-step without incrementing, because the constructor already set
		// InternalStep to FefalasWelcome.
		OnNext();
	}
	void OnClick(object sender) {
		Next();
	}
	void FefalasWelcome() {
		MasterAudio.TriggerPlaylistClip("Bgm_AvatarTalk", true);
		MasterAudio.PlaySound(MasterAudio.SoundType.TUT_AvatarUrgent);

		TutorialController.Instance.ClearUIExceptDarkfield();
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk, true);
		string line0 = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP15_00);
		TutorialController.Instance.BubbleLeft.Set(line0, true);
	}
	void FefalasTeachShop() {
		TutorialController.Instance.Darkfield.SetActive(false);
		// Input switches to visit mode before the shop button is revealed and pointed at.
		InputManager.Instance.SetVisitMode();
		UIMain.Instance.btnShop.gameObject.SetActive(true);
		TutorialController.Instance.PointArrowDownAt(UIMain.Instance.btnShop.GetComponent<exSprite>());
		UIMain.Instance.btnShop.evClick += OnShopOpen;
		string line0 = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP16_00);
		TutorialController.Instance.BubbleLeft.Set(line0, true);
	}
	void OnShopOpen(UIButton source) {
		UIMain.Instance.btnShop.evClick -= OnShopOpen;
		TutorialController.Instance.TutProgress.gameObject.SetActive(false);
		UIMain.Instance.btnShop.gameObject.SetActive(false);
		Next();
	}


	void PurchaseHut() {
		TutorialController.Instance.ClearUIExceptDarkfield();
		// Opens the shop at this item in the resources category and returns its button, which the
		// arrow below targets.
		UIButton btn = UIMain.Instance.shop.OpenTutorialItem(eShop_CategoryId.SCT_RESOURCES, eEntityAssetId.BBS_FAIRYS_NEST);

		// To ensure the item is visible add some offset maually
		var panel = UIMain.Instance.shop.GetCurrentShopPanel();
		if (panel != null) {
			panel.ResetChild();
			// Vector2.left * 1000f is (-1000, 0), a purely horizontal scroll.
			panel.ForceScroll(Vector2.left * 1000f);
		}

		string line0 = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP17_00);
		UIMain.Instance.shop.tutorialHint.SetText(line0);
		UIMain.Instance.shop.tutorialHint.gameObject.SetActive(true);

		TutorialController.Instance.PointArrowDownAt(btn.GetComponent<exSprite>());

		panel.OnItemSelected += OnPurchaseHut;
	}
	void OnPurchaseHut(UIShop_ShopPanel panel, UIShop_ShopItem item) {
		panel.OnItemSelected -= OnPurchaseHut;

		UIMain.Instance.shop.tutorialHint.gameObject.SetActive(false);
		TutorialController.Instance.TutProgress.gameObject.SetActive(true);

		var panel2 = UIMain.Instance.shop.GetCurrentShopPanel();
		if (panel2 != null) {
			panel2.ResetChild();
		}

		// Undoes the tutorial setup of the resources category now that the purchase has been made.
		UIMain.Instance.shop.ResetTutorialItems(eShop_CategoryId.SCT_RESOURCES);

		Next();
	}

	void PlaceHut() {
		TutorialController.Instance.ClearUIExceptDarkfield();

		// Relies on the purchase having left input in construct mode; the entity being built is
		// moved to (18, 16) and the camera centred on it.
		InputGame_ConstructEntity mode = InputManager.Instance.modeGame.currMode as InputGame_ConstructEntity;
		mode.SetEntityPosition(18, 16);
		World.Instance.MainCamera.LookAt(mode.selectedEntity);
		// Cancel is hidden so OK is the only way forward; OnPlaceHut shows it again.
		UIStatic.Instance.okCancelOption.SetCancelActive(false);
		UIStatic.Instance.okCancelOption.okButton.OnClick += OnPlaceHut;
		TutorialController.Instance.PointArrowDownAt(UIStatic.Instance.okCancelOption.okButton.GetComponent<exSprite>());
	}
	void OnPlaceHut() {
		UIStatic.Instance.okCancelOption.SetCancelActive(true);
		UIStatic.Instance.okCancelOption.okButton.OnClick -= OnPlaceHut;
		Next();
	}

	void Next() {
		// Incrementing past PlaceHut reaches Complete, which has no case in OnNext, so nothing
		// runs and Completed starts returning true.
		InternalStep++;
		OnNext();
	}
	void OnNext() {
		switch (InternalStep) {
			case eStep.FefalasWelcome: FefalasWelcome(); break;
			case eStep.FefalasTeachShop: FefalasTeachShop(); break;
			case eStep.PurchaseHut: PurchaseHut(); break;
			case eStep.PlaceHut: PlaceHut(); break;
		}
	}

	public override void OnRelease() {
		TutorialController.Instance.Darkfield.evClick -= OnClick;
		// Undoes the HUD hiding and visit-mode input set during the step, then hands control back
		// to the controller.
		UIMain.Instance.SetHudVisibility(true);
		TutorialController.Instance.ClearUIExceptDarkfield();
		InputManager.Instance.SetGamePlayMode();
		TutorialController.Instance.AdvanceTutorial(null);
	}

	public override bool Completed() {
		return InternalStep == eStep.Complete;
	}
}
