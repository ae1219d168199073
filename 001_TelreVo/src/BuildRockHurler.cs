/*
 * Runs a tutorial step with three dialogue beats advanced by darkfield clicks, after which the
 * player opens the shop, buys a defense and confirms its placement. InternalStep holds the
 * sub-step. Every handler except the darkfield click unhooks its own event before calling Next,
 * which increments InternalStep. OnNext then dispatches to the method for that value. Camera input
 * is locked in Initialize for the whole step and is unlocked only in OnRelease. When InternalStep
 * reaches Complete, Completed returns true, and OnRelease restores the HUD and gameplay input and
 * advances the tutorial.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class BuildRockHurler : TutorialStep {
	enum eStep {
		FefalasIntro01,
		FefalasIntro02,
		AliKingThreat,
		FefalasTeachShop,
		PurchaseRockHurler,
		PlaceRockHurler,
		Complete,
	}
	eStep InternalStep;
	GameObject ShopBtn;

	public BuildRockHurler() {
		Step = eTutorialStep.BuildRockHurler;
		InternalStep = eStep.FefalasIntro01;
	}

	public override void Initialize() {
		TutorialController.Instance.ClearUIExceptDarkfield();
		UIMain.Instance.SetHudVisibility(false);
		// Stays locked through every sub-step, including placement; OnRelease clears it.
		InputManager.Instance.modeCamera.locked = true;
		TutorialController.Instance.Darkfield.SetActive(true);
		TutorialController.Instance.Darkfield.evClick += OnClick;

		// Sends this event only when running as an iPhone player.
		if (Application.platform == RuntimePlatform.IPhonePlayer)
			Partytrack.sendEvent(4243);

		// Runs FefalasIntro01 directly, since the constructor already set that step.
		OnNext();
	}
	void OnClick(object sender) {
		Next();
	}

	void FefalasIntro01() {
		MasterAudio.TriggerPlaylistClip("Bgm_AvatarTalk", true);
		MasterAudio.PlaySound(MasterAudio.SoundType.TUT_AvatarHey);

		TutorialController.Instance.ClearUIExceptDarkfield();
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk, true);
		string line0 = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP01_00);
		TutorialController.Instance.BubbleLeft.Set(line0, true);
	}

	void FefalasIntro02() {
		// There is no UI clear here, so the portrait set in FefalasIntro01 stays and only the
		// bubble text changes.
		string line0 = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP02_00);
		TutorialController.Instance.BubbleLeft.Set(line0, true);
	}

	void AliKingThreat() {
		MasterAudio.TriggerPlaylistClip("Bgm_EnemyAttack", true);
		MasterAudio.PlaySound(MasterAudio.SoundType.TUT_EnemyTalk);
		// The UI is cleared before the enemy speaks from the right, with its own music and a
		// camera shake of strength 50.
		TutorialController.Instance.ClearUIExceptDarkfield();
		TutorialController.Instance.RightPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_Alligator_Talk, true);
		string line0 = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP03_00);
		TutorialController.Instance.BubbleRight.Set(line0, true);
		World.Instance.MainCamera.Shake(50f);
	}
	void FefalasTeachShop() {
		// Because the UI was just cleared, the left portrait is set again below before the next
		// line.
		TutorialController.Instance.ClearUIExceptDarkfield();
		// With the darkfield inactive, progress now depends on pressing the shop button.
		TutorialController.Instance.Darkfield.SetActive(false);
		InputManager.Instance.SetVisitMode();
		UIMain.Instance.btnShop.gameObject.SetActive(true);
		TutorialController.Instance.PointArrowDownAt(UIMain.Instance.btnShop.GetComponent<exSprite>());
		UIMain.Instance.btnShop.evClick += OnShopOpen;
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk, true);
		string line0 = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP04_00);
		TutorialController.Instance.BubbleLeft.Set(line0, true);
	}
	void OnShopOpen(UIButton source) {
		UIMain.Instance.btnShop.evClick -= OnShopOpen;
		UIMain.Instance.btnShop.gameObject.SetActive(false);
		TutorialController.Instance.TutProgress.gameObject.SetActive(false);
		Next();
	}

	void PurchaseRockHurler() {
		TutorialController.Instance.ClearUIExceptDarkfield();
		// Opens the shop at the defense item; no scroll is forced here, and the returned button is
		// the arrow's target.
		UIButton btn = UIMain.Instance.shop.OpenTutorialItem(eShop_CategoryId.SCT_DEFENSES, eEntityAssetId.BBS_ROCK_HURLER);

		string line0 = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP05_00);
		UIMain.Instance.shop.tutorialHint.SetText(line0);
		UIMain.Instance.shop.tutorialHint.gameObject.SetActive(true);

		TutorialController.Instance.PointArrowDownAt(btn.GetComponent<exSprite>());

		var panel = UIMain.Instance.shop.GetCurrentShopPanel();
		// OnPurchaseRockHurler removes this subscription on the first selection.
		panel.OnItemSelected += OnPurchaseRockHurler;
	}
	void OnPurchaseRockHurler(UIShop_ShopPanel panel, UIShop_ShopItem item) {
		panel.OnItemSelected -= OnPurchaseRockHurler;
		UIMain.Instance.shop.tutorialHint.gameObject.SetActive(false);
		TutorialController.Instance.TutProgress.gameObject.SetActive(true);
		Next();
	}

	void PlaceRockHurler() {
		TutorialController.Instance.ClearUIExceptDarkfield();

		InputGame_ConstructEntity mode = InputManager.Instance.modeGame.currMode as InputGame_ConstructEntity;
		// Drag is turned off, the entity is put at (21, 15) and the camera centres on it and zooms
		// with 650.
		mode.EnableDrag = false;
		mode.SetEntityPosition(21, 15);
		World.Instance.MainCamera.LookAt(mode.selectedEntity);
		World.Instance.MainCamera.AutoZoom(650);
		// Cancel stays hidden until OK is pressed; OnPlaceRockHurler shows it again and unhooks
		// itself.
		UIStatic.Instance.okCancelOption.SetCancelActive(false);
		UIStatic.Instance.okCancelOption.okButton.OnClick += OnPlaceRockHurler;
		UIStatic.Instance.moveArrows.Show(true);

		TutorialController.Instance.PointArrowDownAt(UIStatic.Instance.okCancelOption.okButton.GetComponent<exSprite>());
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk, true);
		string line0 = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP06_00);
		TutorialController.Instance.BubbleLeft.Set(line0, true);
	}
	void OnPlaceRockHurler() {
		UIStatic.Instance.okCancelOption.SetCancelActive(true);
		UIStatic.Instance.okCancelOption.okButton.OnClick -= OnPlaceRockHurler;
		Next();
	}

	void Next() {
		// After PlaceRockHurler this reaches Complete, which OnNext ignores and Completed reports.
		InternalStep++;
		OnNext();
	}
	void OnNext() {
		switch (InternalStep) {
			case eStep.FefalasIntro01: FefalasIntro01(); break;
			case eStep.FefalasIntro02: FefalasIntro02(); break;

			case eStep.AliKingThreat: AliKingThreat(); break;

			case eStep.FefalasTeachShop: FefalasTeachShop(); break;
			case eStep.PurchaseRockHurler: PurchaseRockHurler(); break;
			case eStep.PlaceRockHurler: PlaceRockHurler(); break;
		}
	}

	public override void OnRelease() {
		TutorialController.Instance.Darkfield.evClick -= OnClick;
		UIMain.Instance.SetHudVisibility(true);
		TutorialController.Instance.ClearUIExceptDarkfield();
		InputManager.Instance.SetGamePlayMode();
		TutorialController.Instance.AdvanceTutorial(null);
		// Releases the camera lock set in Initialize.
		InputManager.Instance.modeCamera.locked = false;
	}

	public override bool Completed() {
		return InternalStep == eStep.Complete;
	}
}
