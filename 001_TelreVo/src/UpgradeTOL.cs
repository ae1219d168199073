/*
 * Guides the player through upgrading the Tree of Life, then shows the closing messages. Progress
 * is an internal eStep counter: Next increments it and OnNext runs the matching stage method.
 * Advances come from Darkfield clicks, from the upgrade command button, and from flags set by the
 * resource button and the building's upgrade notice, which Update turns into Next. The step is
 * Completed once the counter reaches Complete; OnRelease then restores the HUD and input and calls
 * AdvanceTutorial.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UpgradeTOL : TutorialStep
{
	enum eStep
	{
		FefalasIntro01,
		OnTOLSelect,
		ShowUpgrade,
		FinishNow,
		Farewell,
		PlayCycle,
		Goodluck,
		Complete
	}
	
	/// <summary>
	/// Starts at the first member, FefalasIntro01, since nothing assigns it before Initialize.
	/// </summary>
	eStep			InternalStep;
	
	BuildingEntity	TOL;
	/// <summary>
	/// Set by event handlers and consumed in Update, so the next stage starts outside the handler's
	/// call.
	/// </summary>
	bool			pendingNext		= false;
	bool			waitForSelect	= false;

	public UpgradeTOL()
	{
		Step = eTutorialStep.UpgradeTOL;
		waitForSelect = false;
	}

	public override void Initialize()
	{
		TutorialController.Instance.ClearUIExceptDarkfield();
		UIMain.Instance.SetHudVisibility(false);
		UIMain.Instance.pbGoldDust.gameObject.SetActive(true);
		UIMain.Instance.pbEssence.gameObject.SetActive(true);
		UIMain.Instance.pbCrystal.gameObject.SetActive(true);
		UIMain.Instance.btnAddCrystal.gameObject.SetActive(false);
		TutorialController.Instance.Darkfield.SetActive(true);
		// Each Darkfield click advances one stage. OnRelease removes this subscription.
		TutorialController.Instance.Darkfield.evClick += OnClick;
		
		OnNext();
	}
	
	void OnClick(object sender)
	{
		Next();
	}
	
	void FefalasIntro01()
	{
		MasterAudio.TriggerPlaylistClip("Bgm_AvatarTalk", true);
		MasterAudio.PlaySound(MasterAudio.SoundType.TUT_AvatarHappy);
		TutorialController.Instance.ClearUIExceptDarkfield();
		// The Darkfield is hidden here, so clicks cannot skip the upgrade stages. Farewell shows
		// it again.
		TutorialController.Instance.Darkfield.SetActive(false);
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk);
		
		string text = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP48_00);
		TutorialController.Instance.BubbleLeft.Set(text);
		TOL = World.Instance.Buildings.Find (e => e.assetId == eEntityAssetId.BBS_TREE_OF_LIFE);
		TutorialController.Instance.PointArrowDownAt(TOL.Representation.GetComponent<exSprite>());
		World.Instance.MainCamera.LookAt(TOL);
		
		InputManager.Instance.modeGame.filter = eEntityAssetId.BBS_TREE_OF_LIFE;
		ForceSelectEntity(TOL, true);
		// The select stage is entered directly rather than through Next, so no click is needed.
		InternalStep = eStep.OnTOLSelect;
		OnTOLSelect();
	}
	
	void OnTOLSelect()
	{
		var inputMove = InputManager.Instance.modeGame.currMode as InputGame_MoveEntity;
		inputMove.locked = true;
		InputManager.Instance.modeGame.filter = eEntityAssetId.NULL;
		UIMain.Instance.btnInfo.gameObject.SetActive(false);
		// Only the upgrade command is active. Its click unlocks movement and advances to
		// ShowUpgrade.
		UIMain.Instance.ActivateCommandButton(UIMain.Instance.btnUpgradeCommand);
		UIMain.Instance.btnUpgradeCommand.evClick += OpenUpgradeMenu;
		TutorialController.Instance.PointArrowDownAt(UIMain.Instance.btnUpgradeCommand.GetComponent<exSprite>(), true);
	}
	
	void OpenUpgradeMenu(object sender)
	{
		// Each handler unsubscribes itself first, so it fires only once.
		UIMain.Instance.btnUpgradeCommand.evClick -= OpenUpgradeMenu;
		var inputMove = InputManager.Instance.modeGame.currMode as InputGame_MoveEntity;
		inputMove.locked = false;
		Next();
	}
	
	public override void Update (float deltaT)
	{
		if (pendingNext)
		{
			Next();
			pendingNext = false;
		}
		if (waitForSelect && TOL.IsSelected)
		{
			Next ();
			waitForSelect = false;
		}
	}
	
	void ShowUpgrade()
	{
		TutorialController.Instance.ClearUIExceptDarkfield();
		TutorialController.Instance.PointArrowDownAt(UIMain.Instance.upgrade.btnResource.GetComponent<exSpriteBorder>());
		UIMain.Instance.upgrade.btnResource.evClick += OnUpgradeTOL;
		// Close is hidden, so the resource button is the only way forward. OnUpgradeTOL shows it
		// and the progress bar again.
		UIMain.Instance.upgrade.btnClose.gameObject.SetActive(false);
		TutorialController.Instance.TutProgress.gameObject.SetActive(false);
		
		var inputMove = InputManager.Instance.modeGame.currMode as InputGame_MoveEntity;
		inputMove.locked = false;
	}
	
	void OnUpgradeTOL(object sender)
	{
		UIMain.Instance.upgrade.btnResource.evClick -= OnUpgradeTOL;
		UIMain.Instance.upgrade.btnClose.gameObject.SetActive(true);
		TutorialController.Instance.TutProgress.gameObject.SetActive(true);
		pendingNext = true;
	}
	
	void FinishNow()
	{
		ForceSelectEntity(TOL, true);
		UIMain.Instance.btnCancelCommand.SetActive(false);
		UIMain.Instance.OverwriteCommandButton(UIMain.Instance.btnFinishNowCommand);
		TutorialController.Instance.PointArrowDownAt(UIMain.Instance.btnFinishNowCommand.GetComponent<exSprite>(), true);
		// The displayed finish-now cost is set to 0 for this stage.
		UIMain.Instance.textFinishNowCost.SetText("0");
		// This stage advances only when the Tree of Life reports an upgrade.
		TOL.Notify.OnUpgrade += OnSelfUpgraded;
	}
	
	void OnSelfUpgraded(object sender)
	{
		TOL.Notify.OnUpgrade -= OnSelfUpgraded;
		pendingNext = true;
	}
	
	void Farewell()
	{
		// Deselects the building and clears the command buttons before the farewell message, with
		// the Darkfield back on for clicks.
		TOL.OnDeselected();
		UIMain.Instance.FlushCommandButton();
		UIMain.Instance.OnSelectBuilding(null);
		TutorialController.Instance.ClearUIExceptDarkfield();
		TutorialController.Instance.Darkfield.SetActive(true);
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk);
		string text = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP52_00);
		TutorialController.Instance.BubbleLeft.Set(text);
	}
	
	void PlayCycle()
	{
		TutorialController.Instance.Darkfield.SetActive(true);
		TutorialController.Instance.CycleEng.gameObject.SetActive(true);
        string text = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEPPLAYCYCLE_01_00);
		TutorialController.Instance.BubbleLeft.Set(text);
	}

	void GoodLuck()
	{
        string text = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP55_00);
        TutorialController.Instance.BubbleLeft.Set(text);
	}
	
	/// <summary>
	/// Selects the building with the given move lock and starts a move-entity input for it with the
	/// same lock.
	/// </summary>
	void ForceSelectEntity(BuildingEntity entity, bool lockMove)
	{
		entity.OnSelected(lockMove);
		var inputMove = new InputGame_MoveEntity(entity); inputMove.locked = lockMove;
		inputMove.init();
	}
	
	/// <summary>
	/// Stepping past Goodluck reaches Complete. OnNext ignores that value, and Completed reports
	/// it.
	/// </summary>
	void Next()
	{
		var value = InternalStep + 1;
		InternalStep = value;
		OnNext();
	}
	
	void OnNext()
	{
		switch (InternalStep)
		{
			case eStep.FefalasIntro01:	FefalasIntro01();	break;
			case eStep.OnTOLSelect:		OnTOLSelect();		break;
			case eStep.ShowUpgrade:		ShowUpgrade();		break;
			case eStep.FinishNow:		FinishNow();		break;
			case eStep.Farewell:		Farewell();			break;
			case eStep.PlayCycle:		PlayCycle();		break;
			case eStep.Goodluck:		GoodLuck();			break;
		}
	}
	
	/// <summary>
	/// This runs before the controller builds the next step. AdvanceTutorial therefore still sees
	/// UpgradeTOL as current and saves the value after it.
	/// </summary>
	public override void OnRelease()
	{
		TutorialController.Instance.Darkfield.evClick -= OnClick;
		UIMain.Instance.SetHudVisibility(true);
		TutorialController.Instance.CycleEng.gameObject.SetActive(false);
		UIMain.Instance.OnSelectBuilding(null);
		UIMain.Instance.FlushCommandButton();
		TutorialController.Instance.ClearUIExceptDarkfield();
		TutorialController.Instance.Darkfield.SetActive(false);
		InputManager.Instance.SetGamePlayMode();
		TutorialController.Instance.AdvanceTutorial();
	}
	
	public override bool Completed()
	{
		return InternalStep == eStep.Complete;
	}
}
