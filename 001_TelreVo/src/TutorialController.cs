/*
 * Runs the tutorial as a chain of TutorialStep objects, one at a time. Initialize reads the saved
 * progression, pauses the world command queue and builds the matching step. Update ticks that step
 * each frame; once it reports Completed, Update releases it and builds the step whose enum value
 * is one higher. Steps share this singleton's UI references and call back into it to show
 * portraits, bubbles, instructions and the hint arrow, and to record progress through
 * AdvanceTutorial or AdvanceTutorialLocal. The Complete step finishes at once: it grants rewards,
 * unpauses the queue and destroys the controller.
 */
using UnityEngine;
using System;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class TutorialController : MonoBehaviour
{
	public UIButton					Darkfield;
	public UIPortrait				LeftPortrait;
	public UIPortrait				RightPortrait;
	public UISpeechBubble			BubbleLeft;
	public UISpeechBubble			BubbleRight;
	public UIButton					Raid;
	public UIButton					RightButton;
	public GameObject				ShopNewLabel;
	public GameObject				DeployExample;
	public UIDeployFinger			DeployFinger;
	public UITextMeshShadow 		Instructions;
	public GameObject				RequestNameDialog;
	public UIButton					RequestNameDoneBtn;
	public UITextMeshShadow			RequestWarning;
	public UITextMeshShadow			RequestName;
	public UIEditBox				RequestGroup;
	public GameObject				ConfirmNameDialog;
	public UITextMeshShadow			ConfirmName;
	public UIButton					ConfirmNameBackBtn;
	public UIButton					ConfirmNameSendBtn;
	public exSprite					CycleEng;
	public exSprite					CycleJpn;
	public UIProgressBar			TutProgress;
	public GameObject 				InfoCloseButton;
	public UIHintArrow				Arrow;
	public UIHintArrow				MissionArrow;
	public TutorialUI				TutorialUI;
	
	/// <summary>
	/// Only the first Awake sets this. Later instances just log, so the steps keep talking to the
	/// first one.
	/// </summary>
	public	static TutorialController	Instance{get; private set;}
	
	/// <summary>
	/// The active step. It is null until Initialize, and Update does nothing while it is null.
	/// </summary>
	TutorialStep					currentStep;
	public GameObject[]				preloadedObjects;
	
	void Awake()
	{
		// if we dont already have a reference in static instance
		if (Instance == null)
			Instance = this;
		else UniversalLogger.LogInfo("More than 1 instance of this " + name);
	}
	
	/// <summary>
	/// Hides the bubbles, portraits, raid button, instructions, deploy example and name dialog, and
	/// moves the arrow back under this object. The Darkfield and the progress bar keep their
	/// current state.
	/// </summary>
	public void ClearUIExceptDarkfield()
	{
		BubbleLeft		.gameObject.SetActive(false);
		BubbleRight		.gameObject.SetActive(false);
		LeftPortrait	.gameObject.SetActive(false);
		RightPortrait	.gameObject.SetActive(false);
		Raid			.gameObject.SetActive(false);
		Instructions	.gameObject.SetActive(false);
		DeployExample			.SetActive(false);
		RequestNameDialog		.SetActive(false);
		
		ResetArrow();
	}
	
	/// <summary>
	/// Maps a saved step to its object. Most steps have their own class; the chat-only and building
	/// steps reuse ShowChatPortrait and BuildStructure with a structure, a Vector2 and message ids.
	/// Any value not listed gives null.
	/// </summary>
	private TutorialStep CreateTutorialStep(eTutorialStep step)
	{
		switch (step)
		{
		case eTutorialStep.BuildRockHurler:
			return new BuildRockHurler();
			
		case eTutorialStep.SpeedupRockHurler:
			return new SpeedupRockHurler();
			
		case eTutorialStep.EnemyThreatIncoming:
			MasterAudio.TriggerPlaylistClip("Bgm_EnemyTalk", true);
			MasterAudio.PlaySound(MasterAudio.SoundType.TUT_EnemyTalk);
			var showChatPortrait8 = new ShowChatPortrait(step, UIPortrait.ePortraits.Menu_Character_BigPic_Alligator_Talk, eLocalizationId.MSG_GEN_TUTORIAL_STEP08_00, false);
			showChatPortrait8.AddButtonOverwrite(RightButton);
			return showChatPortrait8;
			
		case eTutorialStep.DefendBase:
			return new DefendBase();
			
		case eTutorialStep.AttackPVE01:
			return new AttackPVE01();
			
		case eTutorialStep.TeachDeployment:
			return new TeachDeployment();
			
		case eTutorialStep.BuildHut:
			return new BuildHut();
			
		case eTutorialStep.BuildEssencePump:
			return new BuildStructure(step, eEntityAssetId.BBS_ESSENCE_PUMP, new Vector2(24, 15), eLocalizationId.MSG_GEN_TUTORIAL_STEP19_00, 
			                          eLocalizationId.MSG_GEN_TUTORIAL_STEP20_00, eLocalizationId.MSG_GEN_TUTORIAL_STEP21_00);
			
		case eTutorialStep.BuildEssenceStorage:
			return new BuildStructure(step, eEntityAssetId.BBS_ESSENCE_STORAGE, new Vector2(24, 12), eLocalizationId.MSG_GEN_TUTORIAL_STEP24_00,
			                          eLocalizationId.MSG_GEN_TUTORIAL_STEP25_00, eLocalizationId.MSG_GEN_TUTORIAL_STEP26_00);
			
		case eTutorialStep.BuildGoldDustStorage:
			return new BuildStructure(step, eEntityAssetId.BBS_GOLD_DUST_STORAGE, new Vector2(21, 12), eLocalizationId.MSG_GEN_TUTORIAL_STEP29_00,
			                          eLocalizationId.MSG_GEN_TUTORIAL_STEP30_00, eLocalizationId.MSG_GEN_TUTORIAL_STEP31_00);
			
		case eTutorialStep.EnemyThreat:
			MasterAudio.TriggerPlaylistClip("Bgm_EnemyTalk", true);
			MasterAudio.PlaySound(MasterAudio.SoundType.TUT_EnemyTalk);
			World.Instance.MainCamera.Shake(50);
			return new ShowChatPortrait(step, UIPortrait.ePortraits.Menu_Character_BigPic_Alligator_Talk, eLocalizationId.MSG_GEN_TUTORIAL_STEP34_00, false);
			
		case eTutorialStep.BuildTrainingShed:
			return new BuildStructure(step, eEntityAssetId.BBS_TRAINING_SHED, new Vector2(17, 13), eLocalizationId.NULL,
			                          eLocalizationId.MSG_GEN_TUTORIAL_STEP35_00, eLocalizationId.MSG_GEN_TUTORIAL_STEP36_00);
			
		case eTutorialStep.TrainTroops:
			return new TrainTroops();
			
		case eTutorialStep.AttackPVE02:
			return new AttackPVE02();
			
		case eTutorialStep.TeachDeploymentFinal:
			return new TeachDeploymentFinal();
			
		case eTutorialStep.SetName:
			return new SetName();
			
		case eTutorialStep.UpgradeTOL:
			return new UpgradeTOL();
			
		// A plain TutorialStep reports Completed at once, so Update ends the tutorial on the next
		// frame.
		case eTutorialStep.Complete:
			return new TutorialStep();
			
		default:
			return null;
		}
	}
	
	void RefreshProgress()
	{
		// Progress is the step's enum value over 17, truncated to a whole percent: a value of 8
		// gives 0.47, which is shown as 47.
		var percentage = (float)currentStep.Step / 17f;
		var newValue = (int)(percentage * 100);

		TutProgress.value = newValue;
        
        string text = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_PERCENT_COMPLETE);
        TutProgress.text.SetText(String.Format(text, newValue));
	}
	
	public void Initialize()
	{
		// Progression is stored as an int and cast straight to the step enum, so the enum values
		// must match the saved numbers.
		var step = (eTutorialStep)Player.Instance.UserState.GetTutorialProgression();

		if (step == eTutorialStep.Complete)
		{
			Destroy(gameObject);
			return;
		}

		World.Instance.PauseCommandQueue = true;
		if (InfoCloseButton != null)
		{
            InfoCloseButton.SetActive(false);
		}
		
		if(ShopNewLabel != null)
		{
			ShopNewLabel.SetActive(false);
		}
		
		currentStep = CreateTutorialStep(step);
		currentStep.Initialize();
		TutProgress.gameObject.SetActive(true);
		RefreshProgress();
	}
	
	/// <summary>
	/// Repeats the completion check from Initialize. It then hides the main HUD and preloads the
	/// texts only when UIMain exists, and hides the loot group only when UIBattleMain exists.
	/// </summary>
	public void OnWorldLoaded()
	{
		var step = (eTutorialStep)Player.Instance.UserState.GetTutorialProgression();
		
		if (step == eTutorialStep.Complete)
		{
			Destroy(gameObject);
			return;
		}

		if (UIMain.Instance != null)
		{
			UIMain.Instance.SetHudVisibility(false);
			Preload();
		}
			
		if (UIBattleMain.Instance != null)
		{
			UIBattleMain.Instance.battleLootGroup.SetActive(false);
		}
	}
	
	private void Preload()
	{
		int _GEN_TUTORIAL_ID   = 3274;
		
		for (int i=0; i<_GEN_TUTORIAL_ID; i++)
		{
			// Ids are picked by enum name. A number with no named member converts to its digits
			// and fails the Contains test.
			var id   = (eLocalizationId)i;
			var name = id.ToString();
			
			if (name.Contains("MSG_GEN_TUTORIAL_"))
			{
				var text = GameData.Instance.data.Localization.Get(id);
				// Each tutorial text is set into the left bubble in turn, and the bubble is hidden
				// again at the end.
				BubbleLeft.Set(text);
			}
		}
		
		LeftPortrait .Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk);
		RightPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_Alligator_Talk);
			
		BubbleLeft.gameObject.SetActive(false);
	}
	
	public void PostWorldLoad()
	{
		LeftPortrait.gameObject .SetActive(false);
		RightPortrait.gameObject.SetActive(false);
	}
	
	//--------------------------------------------------------------------------
	
	public void Update()
	{
		if (currentStep == null)
			return;
			
		currentStep.Update(Time.deltaTime);
		if (currentStep.Completed())
		{
			if (currentStep.Step == eTutorialStep.Complete)
				OnFinishTutorials();
			else
			{
				eTutorialStep nextStep = currentStep.Step + 1;
				// OnRelease runs while currentStep still points at the old step. A release that
				// calls AdvanceTutorial therefore reports and sends the old step plus one.
				currentStep.OnRelease();
				currentStep = CreateTutorialStep(nextStep);
				currentStep.Initialize();
				RefreshProgress();
			}
		}
	}
	
	/// <summary>
	/// Adds the crystals through InventoryHelper, passing the current inventory maximum, then shows
	/// the crystal splash for the same amount.
	/// </summary>
	void AwardCrystals(int amt)
	{
		var userState = Player.Instance.UserState;
		var inventoryMax = userState.InventoryMax;
		InventoryHelper.Add(userState.Dto.Id, userState.Dto.Inventory, inventoryMax, eItemTypeId.ITY_CRYSTAL, amt, "TutorialController_AwardCrystals", false, string.Empty, string.Empty);
		UIStatic.Instance.splashNotify.ShowCrystal(amt);
	}
	
	/// <summary>
	/// Ends the tutorial. It unpauses commands, grants the freshman immunity at the current clock
	/// tick, and sets gold dust and essence to 2000 each rather than adding to them. It then awards
	/// the part 3 crystals and sets one troop count to 25.
	/// </summary>
	void OnFinishTutorials()
	{
		World.Instance.PauseCommandQueue = false;
		
		MasterAudio.TriggerPlaylistClip("Bgm_MyHome", true);
		PlayerDtoHelper.SetImmunitySpell(Player.Instance.UserState.Dto, eSpellId.SPB_BASE_THREE_DAY_FRESHMAN_IMMUNITY, 1, World.Instance.Clock.Ticks, GameData.Instance.data);
		
		Player.Instance.UserState.Dto.Inventory.GoldDust = 2000;
		Player.Instance.UserState.Dto.Inventory.Essence = 2000;
		AwardCrystals((int) GameDefinitions.DEF_TUTORIAL_PART_3_REWARD_CRYSTAL_COUNT);
		MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_LvUp);
		
		Player.Instance.UserState.Dto.Inventory.Troops[100 - (int)eEntityAssetIdEnums.CharactersFirst] = 25;
		
		UIMain.Instance.Refresh();
		UIStatic.Instance.logger.LogInfo(GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_COMPLETE));
		AmbientCharacterManager.Instance.InitTroops();
		
		UIMain.Instance.SelectBuilding(null);
		
		if (InfoCloseButton != null)
		{
            InfoCloseButton.SetActive(true);
		}
		
		if(ShopNewLabel != null)
		{
			ShopNewLabel.SetActive(true);
		}
		
		UIMain.Instance.CheckLoginBonus();
		
        // On iPhone only, an analytics event is sent here. Later, the player id is tagged for push
        // notifications before registering.
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Partytrack.sendEvent(4244);
        }
		
		MissionArrow.Flash(0);
		
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            PushNotificationsIOS.setStringTag("PID", Player.Instance.UserState.Dto.Id);
            PushNotificationsIOS.registerForRemoteNotifications();
        }
		
		Destroy(this.gameObject);
	}
	
	void DownloadConfirmation()
	{
		GameStateManager.Instance.LoadSceneTransition("Main", new GamePlayGameState(), true);
	}
	
	
	/// <summary>
	/// Reparents the arrow under the target and places it at the local centre, raised by half the
	/// rect's height, at z -20. For example, a rect 80 high puts the arrow at y 40.
	/// </summary>
	public void PointArrowDownAt(Rect boundingRect, exPlane.Anchor anchor, GameObject parent)
	{
		Vector3 pos = Vector3.zero;
		pos.y += (boundingRect.height/ 2);
		pos.z = -20;
		
		Arrow.transform.parent	   = parent.transform;
		Arrow.transform.localRotation = Quaternion.identity;
		Arrow.transform.localPosition = pos;
		Arrow.transform.localScale	  = Vector3.one;
		
		Arrow.gameObject.layer = parent.layer;
		foreach (Transform child in Arrow.transform)
		{
			child.gameObject.layer = parent.layer;
		}
		
		Arrow.gameObject.SetActive(true);
	}
	
	public void PointArrowDownAt(exSpriteBorder target)
	{
		PointArrowDownAt(target.boundingRect, target.anchor, target.gameObject);
	}
	
	public void PointArrowDownAt(exSprite target, bool applyCommandButtonOffset = false)
	{
		PointArrowDownAt(target.boundingRect, target.anchor, target.gameObject);

		// For command buttons, the centred placement is replaced by a 300 degree tilt and a fixed
		// offset of (85, 100).
		if (applyCommandButtonOffset)
		{
			Arrow.transform.localRotation = Quaternion.Euler(0, 0, 300);
			Arrow.transform.localPosition = new Vector3(85, 100, 0);
		}
	}

	public void SetInstructions(string text)
	{
		Instructions.gameObject.SetActive(true);
		Instructions.SetText(text);
	}
	
	// ====================================================
	
	public void AdvanceTutorialLocal()
	{
		// Records the step in analytics and in local user state but flushes no world command,
		// unlike AdvanceTutorial. The event is named after the current step.
		string eventName = "TUTORIAL_" + currentStep.Step.ToString();
		Connection.SendFlurryEvent(eventName, "ts", DateTime.UtcNow.ToString("U"));
		
		var currentStepInt = (int)currentStep.Step + 1;
		Player.Instance.UserState.AdvanceTutorial(currentStepInt);
		UniversalLogger.LogInfo("Tutorial advanced to " + (eTutorialStep)(currentStepInt));
	}

	public void OnInfoClicked()
	{
		currentStep.OnInfoClicked();
	}
	
	public void OnInfoClosed()
	{
		currentStep.OnInfoClosed();
	}
	
	/// <summary>
	/// Full advance. It awards the part 1 or part 2 crystals when leaving BuildHut or
	/// BuildTrainingShed and logs analytics. It switches on ambient characters when the next value
	/// is 12, saves progress, and flushes a TutorialAdvanceCommandDto with the next step and the
	/// optional name at the current clock tick.
	/// </summary>
	public void AdvanceTutorial(string name=null)
	{
		if (currentStep.Step == eTutorialStep.BuildHut)
			AwardCrystals((int) GameDefinitions.DEF_TUTORIAL_PART_1_REWARD_CRYSTAL_COUNT);
		if (currentStep.Step == eTutorialStep.BuildTrainingShed)
			AwardCrystals((int) GameDefinitions.DEF_TUTORIAL_PART_2_REWARD_CRYSTAL_COUNT);
		
		string eventName = "TUTORIAL_" + currentStep.Step.ToString();
		Connection.SendFlurryEvent(eventName, "ts", DateTime.UtcNow.ToString("U"));
		
		var currentStepInt = (int)currentStep.Step + 1;
		UniversalLogger.LogInfo("Tutorial advanced to " + (eTutorialStep)(currentStepInt));
		if (currentStepInt == 12)
		{
			AmbientCharacterManager.Instance.enabled = true;
			AmbientCharacterManager.Instance.Initialize();
		}
		
		Player.Instance.UserState.AdvanceTutorial(currentStepInt);
		
		var req = new TutorialAdvanceCommandDto
		{
			Step = (int)currentStep.Step + 1,
			Name = name
		};
		
		World.Instance.FlushCommands(req, World.Instance.Clock.Ticks);
	}
	
	/// <summary>
	/// Puts the arrow back under the controller and hides it, undoing the reparenting done by
	/// PointArrowDownAt.
	/// </summary>
	public void ResetArrow()
    {
        Arrow.transform.parent = transform;
        Arrow.gameObject.SetActive(false);
    }
}
