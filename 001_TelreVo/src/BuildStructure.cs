/*
 * Runs a configurable tutorial step that teaches buying, placing and finishing one building. The
 * constructor supplies the building type, placement point and dialogue ids. Sub-steps follow the
 * order of eStep, moved on by darkfield clicks, the shop button, shop item selection, the
 * construct mode's OnBuild event and the building's upgrade notification. Placement is deferred:
 * OnPlace only sets pendingNext, and Update calls Next on its next tick. The last sub-step
 * force-selects the placed building in a locked move mode and waits for its upgrade before
 * reaching Complete.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class BuildStructure : TutorialStep {
	enum eStep {
		FefalasIntro01,
		FefalasTeachShop,
		Purchase,
		Place,
		AskSpeedUp,
		Complete,
	}
	eStep InternalStep;

	GameObject ShopBtn;
	/// <summary>
	/// Holds whichever building matches assetId, not only an essence pump; set in AskSpeedUp and
	/// used by OnSelfUpgraded.
	/// </summary>
	BuildingEntity essencePump;
	/// <summary>
	/// Set by OnPlace and consumed by Update.
	/// </summary>
	bool pendingNext;
	/// <summary>
	/// Placement coordinates, passed to SetEntityPosition as x then y.
	/// </summary>
	Vector2 location;
	eLocalizationId talk1;
	eLocalizationId talk2;
	eLocalizationId shopHint;
	eEntityAssetId assetId;

	/// <summary>
	/// talk1 may be eLocalizationId.NULL to skip the opening line; talk2 and shopHint are always
	/// looked up and shown.
	/// </summary>
	public BuildStructure(eTutorialStep step, eEntityAssetId assetId, Vector2 pos, eLocalizationId talk1, eLocalizationId talk2, eLocalizationId shopHint) {
		Step = step;
		location = pos;
		this.assetId = assetId;
		this.talk1 = talk1;
		this.talk2 = talk2;
		this.shopHint = shopHint;
		InternalStep = eStep.FefalasIntro01;
	}

	public override void Initialize() {
		TutorialController.Instance.ClearUIExceptDarkfield();
		UIMain.Instance.SetHudVisibility(false);
		TutorialController.Instance.Darkfield.SetActive(true);
		TutorialController.Instance.Darkfield.evClick += OnClick;
		// Shows the three resource bars and hides the add-crystal button for this step.
		UIMain.Instance.pbGoldDust.gameObject.SetActive(true);
		UIMain.Instance.pbEssence.gameObject.SetActive(true);
		UIMain.Instance.pbCrystal.gameObject.SetActive(true);
		UIMain.Instance.btnAddCrystal.gameObject.SetActive(false);

		OnNext();
	}
	void OnClick(object sender) {
		Next();
	}

	void FefalasIntro01() {
		// Only the training shed uses a different background track; the sound effect below is the
		// same for every building.
		if (assetId == eEntityAssetId.BBS_TRAINING_SHED) {
			MasterAudio.TriggerPlaylistClip("Bgm_EnemyTalk", true);
		} else {
			MasterAudio.TriggerPlaylistClip("Bgm_AvatarTalk", true);
		}
			
		MasterAudio.PlaySound(MasterAudio.SoundType.TUT_AvatarUrgent);

		TutorialController.Instance.ClearUIExceptDarkfield();
		// With no opening line, Next moves straight to FefalasTeachShop; the music and sound above
		// still play.
		if (talk1 == eLocalizationId.NULL) {
			Next();
			return;
		}

		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk, true);
		string line0 = GameData.Instance.data.Localization.Get(talk1);
		TutorialController.Instance.BubbleLeft.Set(line0, true);
	}

	void FefalasTeachShop() {
		TutorialController.Instance.Darkfield.SetActive(false);
		InputManager.Instance.SetVisitMode();
		UIMain.Instance.btnShop.gameObject.SetActive(true);
		TutorialController.Instance.PointArrowDownAt(UIMain.Instance.btnShop.GetComponent<exSprite>());
		UIMain.Instance.btnShop.evClick += OnShopOpen;

		// When talk1 was skipped no portrait has been set yet, so it is set here before talk2 is
		// shown.
		if (talk1 == eLocalizationId.NULL) {
			TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk, true);
		}
		string line0 = GameData.Instance.data.Localization.Get(talk2);
		TutorialController.Instance.BubbleLeft.Set(line0, true);
	}
	void OnShopOpen(UIButton source) {
		UIMain.Instance.btnShop.evClick -= OnShopOpen;
		UIMain.Instance.btnShop.gameObject.SetActive(false);
		TutorialController.Instance.TutProgress.gameObject.SetActive(false);
		Next();
	}

	/// <summary>
	/// Maps the building to its shop tab; for example BBS_TRAINING_SHED gives SCT_TROOP, and any
	/// unlisted asset gives SCT_NULL.
	/// </summary>
	eShop_CategoryId GetCatId() {
		switch (assetId) {
			case eEntityAssetId.BBS_GOLD_DUST_PIT: return eShop_CategoryId.SCT_RESOURCES;
			case eEntityAssetId.BBS_ESSENCE_PUMP: return eShop_CategoryId.SCT_RESOURCES;
			case eEntityAssetId.BBS_GOLD_DUST_STORAGE: return eShop_CategoryId.SCT_RESOURCES;
			case eEntityAssetId.BBS_ESSENCE_STORAGE: return eShop_CategoryId.SCT_RESOURCES;
			case eEntityAssetId.BBS_TRAINING_SHED: return eShop_CategoryId.SCT_TROOP;
			case eEntityAssetId.BBS_FAIRYS_NEST: return eShop_CategoryId.SCT_SPECIAL;
			default: return eShop_CategoryId.SCT_NULL;
		}
	}

	void Purchase() {
		TutorialController.Instance.ClearUIExceptDarkfield();
		eShop_CategoryId catId = GetCatId();
		UIButton btn = UIMain.Instance.shop.OpenTutorialItem(catId, assetId);
		string line0 = GameData.Instance.data.Localization.Get(shopHint);
		UIMain.Instance.shop.tutorialHint.SetText(line0);
		UIMain.Instance.shop.tutorialHint.gameObject.SetActive(true);
		var panel = UIMain.Instance.shop.GetCurrentShopPanel();
		// Only gold dust storage gets the extra scroll of (-50, 0).
		if (assetId == eEntityAssetId.BBS_GOLD_DUST_STORAGE && panel != null) {
			panel.ForceScroll(Vector2.left * 50f);
		}
		TutorialController.Instance.PointArrowDownAt(btn.GetComponent<exSprite>());
		// With no panel, no selection handler is hooked, so no shop selection can move the step
		// past Purchase.
		if (panel != null) {
			panel.OnItemSelected += OnPurchase;
		}
		
	}
	void OnPurchase(UIShop_ShopPanel panel, UIShop_ShopItem item) {
		TutorialController.Instance.ResetArrow();
		UIMain.Instance.shop.tutorialHint.gameObject.SetActive(false);
		TutorialController.Instance.TutProgress.gameObject.SetActive(true);
		// Recomputes the same category Purchase opened, from assetId.
		UIMain.Instance.shop.ResetTutorialItems(GetCatId());
		panel.OnItemSelected -= OnPurchase;
		Next();
	}

	void Place() {
		TutorialController.Instance.ClearUIExceptDarkfield();

		InputGame_ConstructEntity mode = InputManager.Instance.modeGame.currMode as InputGame_ConstructEntity;
		mode.SetEntityPosition(location.x, location.y);
		// Here the step advances on the construct mode's OnBuild event, not on the OK button.
		mode.OnBuild += OnPlace;
		World.Instance.MainCamera.LookAt(mode.selectedEntity);
		UIStatic.Instance.okCancelOption.SetCancelActive(false);

		TutorialController.Instance.PointArrowDownAt(UIStatic.Instance.okCancelOption.okButton.GetComponent<exSprite>());
	}
	void OnPlace() {
		UIStatic.Instance.okCancelOption.SetCancelActive(true);
		// Next is not called inside the OnBuild callback; Update runs it later, so AskSpeedUp
		// executes outside that event.
		pendingNext = true;
	}

	/// <summary>
	/// Selects the entity and starts a move input mode for it; lockMove goes both to OnSelected and
	/// to the mode's locked flag.
	/// </summary>
	public static void ForceSelectEntity(BuildingEntity entity, bool lockMove) {
		entity.OnSelected(lockMove);
		InputGame_MoveEntity mode = new InputGame_MoveEntity(entity) {
			locked = lockMove
		};
		mode.init();
	}

	public override void Update(float deltaT) {
		if (pendingNext) {
			// Next runs before the flag is cleared; no sub-step sets pendingNext again, so this
			// fires once per placement.
			Next();
			pendingNext = false;
		}
	}
	void AskSpeedUp() {
		// Looks up a placed building with the same assetId and selects it with movement locked.
		essencePump = World.Instance.Buildings.Find(e => e.assetId == assetId);
		ForceSelectEntity(essencePump, true);

		UIMain.Instance.btnFinishNowCommand.SetActive(true);
		UIMain.Instance.btnCancelCommand.SetActive(false);
		UIMain.Instance.btnInfo.SetActive(false);
		TutorialController.Instance.PointArrowDownAt(UIMain.Instance.btnFinishNowCommand.GetComponent<exSprite>(), true);
		// The finish-now cost is displayed as 0.
		UIMain.Instance.textFinishNowCost.SetText("0");

		// The step completes when this building raises OnUpgrade.
		essencePump.Notify.OnUpgrade += OnSelfUpgraded;
	}
	void OnSelfUpgraded(object sender) {
		essencePump.Notify.OnUpgrade -= OnSelfUpgraded;
		UIMain.Instance.OnSelectBuilding(null);

		// Casts directly to InputGame_MoveEntity, relying on the mode started by ForceSelectEntity
		// still being current, then clears its target and unlocks it.
		InputModeBase mode = InputManager.Instance.modeGame.currMode;
		var dragMode = (InputGame_MoveEntity)mode;
		dragMode.SwitchTarget(null);
		dragMode.locked = false;
		essencePump.OnDeselected();

		// Moves InternalStep to Complete, so Completed returns true.
		Next();
	}

	void Next() {
		InternalStep++;
		OnNext();
	}
	void OnNext() {
		switch (InternalStep) {
			case eStep.FefalasIntro01: FefalasIntro01(); break;
			case eStep.FefalasTeachShop: FefalasTeachShop(); break;
			case eStep.Purchase: Purchase(); break;
			case eStep.Place: Place(); break;
			case eStep.AskSpeedUp: AskSpeedUp(); break;
		}
	}

	public override void OnRelease() {
		TutorialController.Instance.Darkfield.evClick -= OnClick;
		UIMain.Instance.SetHudVisibility(true);
		TutorialController.Instance.ClearUIExceptDarkfield();
		InputManager.Instance.SetGamePlayMode();
		TutorialController.Instance.AdvanceTutorial(null);
	}

	public override bool Completed() {
		return InternalStep == eStep.Complete;
	}
}
