/*
 * Drives the main in-game HUD. Start wires click handlers for the HUD and building command
 * buttons, and the class keeps the resource bars, level, immunity timer and badge counts current.
 * For whichever building the game input mode has selected, it shows a matching set of command
 * buttons: GetCurrentBuilding reads the selection from the input manager's current mode,
 * OnSelectBuilding rebuilds enabledCommandButtons from that building's state, and
 * UpdateActiveCommandButtons raises and lays out that set. Paid actions run as a chain of
 * confirmation box, purchaser crystal check and callback, and each callback fetches the current
 * building again before acting. Refresh only sets a dirty flag, and Update runs RefreshState on
 * the next frame, so several refresh requests in one frame cost one redraw.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;


public class UIMain : UIEntity
{
	/// <summary>
	/// Horizontal gap between aligned command buttons, in the units of exViewportPosition.x.
	/// AlignActiveButtons centres the row on 0.5, so three buttons land at 0.4, 0.5 and 0.6.
	/// </summary>
	public const float buttonAlignSpace = 0.1f;

	public UIButton btnFriends;
	public UIButton btnAttack;
	/// <summary>
	/// Daily-map badge on the attack button. RefreshState toggles it only when
	/// GameData.Instance.hasDailyCheck is set.
	/// </summary>
	public GameObject btnAttackDailyNew;
	public UIButton btnRanking;

	public UIButton btnBattleLog;
	public UIButton btnSetting;

	public UIButton btnAchieve;
	public UIButton btnShop;

	public GameObject btnLeftGroupBG;
	public GameObject btnRightGroupBG;
	
	public UIButton btnFinishNowCommand;
	public UITextMeshShadow textFinishNowCost;
	/// <summary>
	/// Crystal cost of finishing the selected building now. CalcFinishNowCost writes it while the
	/// finish-now button is shown, and PerSecondUpdate repeats that every second; OnFinishNow_OK
	/// and OnFinishNow_Check charge whatever value it holds when they run.
	/// </summary>
	int finishNowCrystal;
	
	public UIAttackSelection attackSelection;
	public UIUpgrade upgrade;

	public UIButton btnUpgradeCommand;
	public UIResourceLabel resourceUpgrade;
	public UIButton btnCancelCommand;
	public UIButton btnGuildCommand;
	public UICommandButton btnCollectCommand;
	public UIResourceLabel resourceCollect;
	public UIButton btnBuildTroops;
	public UIButton btnBuildSpells;
	public UIButton btnUnlockCommand;
	public UICommandButton btnRequestTroops;
	public UIButton btnSummonHero;
	public UIButton btnUpgradeHero;
	public UIButton btnSell;
	public UIButton btnHeroSleep;
	public UIButton btnHeroWakeUp;
	public UIButton btnHeroEquipSkill;
	public UIButton btnHeroHeal;
	public UIButton btnResearch;

	public UIButton btnInfo;
	public UIBoostTimer btnBoost;

	public UIButton btnSwitchModeCommand;
	public exSprite iconSwitchModeAir;
	public exSprite iconSwitchModeGround;
	public UITextMeshShadow switchModeLabel;
	public UIButton btnReloadCommand;
	public UITextMeshShadow ammoCountLabel;
	public UIResourceLabel ammoResourceLabel;

	public UIButtonClearObstacle btnClear;

	public UIButton btnSelectBarrierRow;
	public UIButton btnRotateBarrier;
	public UIButton btnIncreaseBarrierSelection;

	public UIButton btnAddImmunity;
	public UIButton btnAddFairy;
	public UIButton btnAddCrystal;

	public UIProgressBar pbLevel;
	public UIProgressBar pbGoldDust;
	public UIProgressBar pbEssence;
	public UITextMeshShadow pbCrystal;
	public UIProgressBar pbRainbowEssence;
	public UITextMeshShadow pbFairysNest;

	public UITextMeshShadow textGoldMax;
	public UITextMeshShadow textEssenceMax;
	public UITextMeshShadow textRainbowEssenceMax;

	public UITextMeshShadow textXp;
	public UITextMeshShadow textLevel;

	public UIButton btnPlayerTitle;
	public exSprite imgPlayerTitle;
	public exSprite iconPlayerTitle;

	public exSpriteBorder shopNewBg;
	public UITextMeshShadow shopNewText;

	public UIButton btnMission;
	public exSpriteBorder missionNewBg;
	public UITextMeshShadow missionNewText;

	public UIShop shop;
	public UISetting setting;
	
	public UIGuild guild;

	public UIBuildTroops troops;
	
	public UILeftPanel leftPanel;
	public UIRightPanel rightPanel;
	
	public UIBuildSpells buildSpells;

	public UIHeroPortal heroPortal;
	public UIHeroThrone heroThrone;

	public UIResearchLab researchLab;

	public UIHelp help { get; set; }
	public UIHelp_Popup helpPopup { get; set; }
	public UIInfo info;
	
	public UIPurchaser purchaser;

	public UIFairyChecker fairyChecker;

	public UIRequestTroops requestTroops;
	public UITextMeshShadow textRequestTroops;
	public UITextMeshShadow textRequestTroopsNow;
	public UITextMeshShadow textRequestTroopsNowCost;
	/// <summary>
	/// Crystal cost of skipping the troop request cooldown. CalcRequestTroopsNowCost writes it, and
	/// the confirmation chain and the server response read it later.
	/// </summary>
	int requestTroopsNowCrystal;

	public UIJoinGuildRequest joinGuildRequest;
	public UISendTroops sendTroops;
	public UIMessageBox messageBox;

	public UIMission mission;
	public UIHintArrow missionArrow;
	public UIMissionPopup missionPopup;

	public GameObject helpPrefab;
	public GameObject helpPopupPrefab;
	
	public UILoginReward	loginReward;

	public UIPlayerTitle	playerTitle;
	public UIAchievement	achievement;
	public exSpriteBorder	achievementNewBg;
	public UITextMeshShadow	achievementNewText;
	public UIViewGuild viewGuild;
	

	public UITextMeshShadow playerName;
	public UITextMeshShadow playerTitleText;
	public UITextMeshShadow ImmunityTimer;
	public UITextMeshShadow ValorPoints;
	public UIRatingIcon RatingIcon;
	/// <summary>
	/// Each of these buttons logs the localized text of its own locId when clicked; the handlers
	/// are attached in InitializeHudDescriptions.
	/// </summary>
	public UIButton[] hudDescriptions;
	
	public Shader clippingFontShader;
	public Shader clippingShader;
	/// <summary>
	/// Used by SetSepiaToneClipping to build tinted copies of clipped materials, and by
	/// RemoveSepiaToneClipping to recognise them.
	/// </summary>
	public Shader sepiaShader;
	
	//Not good, but working for now
	public exAtlas atlasGuildCrest;
	public exAtlas atlasGUI;
	public exAtlas atlasShop;

	public UIPopupManager popupManager = new UIPopupManager();

	/// <summary>
	/// Seconds between UpdateCommandButton runs. UpdateCommandButton resets it to 1 and shortens it
	/// for buildings that produce faster than one unit per second.
	/// </summary>
	float commandButtonUpdateInterval = 1f;
	/// <summary>
	/// Countdown that Update reduces by frame time. When it drops below zero, UpdateCommandButton
	/// runs and the countdown reloads from commandButtonUpdateInterval.
	/// </summary>
	float commandButtonUpdateTimer = 1f;

	// align button place
	UIButton[] buttonAlignList;
	/// <summary>
	/// GameObjects of the command buttons wanted for the current selection. ActivateCommandButton
	/// adds to it without duplicates, and OnSelectBuilding, OverwriteCommandButton and
	/// FlushCommandButton clear it. The set stays pending until UpdateActiveCommandButtons finds no
	/// aligned button active and raises it.
	/// </summary>
	List<GameObject> enabledCommandButtons;
	/// <summary>
	/// Everything SetHudVisibility switches on or off together; the array is built in Start.
	/// </summary>
	GameObject[] hudElements;
	/// <summary>
	/// Set by Refresh and cleared by Update after RefreshState has run.
	/// </summary>
	bool dirty = false;
	/// <summary>
	/// Panels that OpenInfo may hide behind the info panel and CloseInfo brings back. The first
	/// active one in array order is the one remembered.
	/// </summary>
	GameObject[] infoParentPanels;
	
	/// <summary>
	/// Localized "no immunity" text, cached once in Start. UpdateImmunityTimer compares against it
	/// so it doesn't rewrite the same text every frame.
	/// </summary>
	string immunityNoneLabel;

	static UIButton.ButtonEventHandler kb;
	
	/// <summary>
	/// Set by the first instance's Awake and never cleared in this class.
	/// </summary>
	private static UIMain _instance = null;
	public static UIMain Instance
	{
		get
		{
			return _instance;
		}
	}

	/// <summary>
	/// Later instances log an error but still run. PerSecondUpdate is scheduled by name through
	/// InvokeRepeating, starting at once and repeating every second, so renaming that method stops
	/// the schedule without a compile error.
	/// </summary>
	public override void Awake()
	{
		base.Awake();

		if(_instance == null)
		{
			_instance = this;
		}
		else
		{
			UniversalLogger.LogError("More than 1 instance of " + this.name);
		}
		InvokeRepeating("PerSecondUpdate", 0f, 1f);
	}

	/// <summary>
	/// Start runs after every Awake. Many buttons get two handlers; in each case the panel-opening
	/// handler is subscribed first and UpdateInputGUIElements second, so the GUI input mode
	/// refreshes after the panel action.
	/// </summary>
	public override void Start()
	{
		base.Start();
		//------- font damaged by Awake function. chang it by here.
		ChangeFont();

		// Discards any Refresh request made before Start completed.
		dirty = false;

		btnFriends.evClick += OnFriendsClick;
		btnFriends.evClick += UpdateInputGUIElements;
		btnAttack.evClick += OnAttackClick;
		btnAttack.evClick += UpdateInputGUIElements;

		btnRanking.evClick += OnRankingClick;
		btnRanking.evClick += UpdateInputGUIElements;
		btnBattleLog.evClick += OnBattleLogClick;
		btnBattleLog.evClick += UpdateInputGUIElements;
		btnSetting.evClick += OnSettingClick;
		btnSetting.evClick += UpdateInputGUIElements;
		
		btnAchieve.evClick += OnAchieveClick;
		btnAchieve.evClick += UpdateInputGUIElements;
		btnShop.evClick += OnShopClick;
		btnCollectCommand.evClick += OnCollectCommand;
		btnUpgradeCommand.evClick += OnUpgradeCommand;
		btnUpgradeCommand.evClick += UpdateInputGUIElements;
		btnUnlockCommand.evClick += OnUpgradeCommand;
		btnUnlockCommand.evClick += UpdateInputGUIElements;
		btnBuildTroops.evClick += OnBuildTroops;
		btnBuildTroops.evClick += UpdateInputGUIElements;

		btnBuildSpells.evClick += OnBuildSpells;
		btnBuildSpells.evClick += UpdateInputGUIElements;
		btnFinishNowCommand.evClick += OnFinishNow;
		btnCancelCommand.evClick += OnCancel;
		btnGuildCommand.evClick += OnGuildCommand;
		btnGuildCommand.evClick += UpdateInputGUIElements;
		btnSell.evClick += OnSellCommand;
		btnClear.evClick += OnClearObstacle;
		btnRequestTroops.evClick += OnRequestTroops;
		btnRequestTroops.evClick += UpdateInputGUIElements;

		btnSummonHero.evClick += OnSummonHeroClick;
		btnSummonHero.evClick += UpdateInputGUIElements;
		btnUpgradeHero.evClick += OnResearchClick;
		btnUpgradeHero.evClick += UpdateInputGUIElements;
		btnHeroSleep.evClick += OnChangeHeroStateClick;
		btnHeroWakeUp.evClick += OnChangeHeroStateClick;
		btnHeroEquipSkill.evClick += OnHeroEquipSkillClick;
		btnHeroEquipSkill.evClick += UpdateInputGUIElements;
		btnHeroHeal.evClick += OnHealHeroClick;
		btnResearch.evClick += OnResearchClick;
		btnResearch.evClick += UpdateInputGUIElements;

		btnInfo.evClick += OnInfoClick;
		btnInfo.evClick += UpdateInputGUIElements;
		
		btnSelectBarrierRow.evClick += OnSelectBarrierRowClick;
		btnSelectBarrierRow.evClick += UpdateInputGUIElements;
		btnRotateBarrier.evClick += OnRotateBarrierClick;
		btnRotateBarrier.evClick += UpdateInputGUIElements;
		btnIncreaseBarrierSelection.evClick += OnIncreaseBarrierSelectionClick;
		btnIncreaseBarrierSelection.evClick += UpdateInputGUIElements;

		btnBoost.evClick += OnBoostClick;

		btnSwitchModeCommand.evClick += OnSwitchModeClick;
		btnReloadCommand.evClick += OnReloadClick;

		btnAddImmunity.evClick += OnAddBtnClick;
		btnAddImmunity.evClick += UpdateInputGUIElements;
		btnAddFairy.evClick += OnAddBtnClick;
		btnAddFairy.evClick += UpdateInputGUIElements;
		btnAddCrystal.evClick += OnAddBtnClick;
		btnAddCrystal.evClick += UpdateInputGUIElements;

		btnPlayerTitle.evClick += OnPlayerTitleClick;
		btnPlayerTitle.evClick += UpdateInputGUIElements;
	
		btnMission.evClick += OnMissionClick;
		
		// The order here is the left-to-right order AlignActiveButtons gives the visible command
		// buttons, whatever order ActivateCommandButton was called in. It is also the full set
		// that OnSelectBuilding moves down and UpdateActiveCommandButtons checks.
		buttonAlignList = new UIButton[]{
			btnInfo, btnBoost, btnCancelCommand, btnFinishNowCommand, 
			btnUpgradeCommand, btnSwitchModeCommand, btnReloadCommand, btnBuildTroops, btnBuildSpells, 
			btnCollectCommand, btnRequestTroops, btnGuildCommand, btnUnlockCommand, 
			btnSell, btnSummonHero, btnUpgradeHero, btnClear,
			btnHeroSleep, btnHeroWakeUp, btnHeroEquipSkill, btnHeroHeal, btnResearch, 
			btnSelectBarrierRow, btnRotateBarrier, btnIncreaseBarrierSelection};

		enabledCommandButtons = new List<GameObject>();

		// pbCrystal, pbFairysNest, ImmunityTimer and ValorPoints are text labels, so their parent
		// objects are toggled to hide the whole widget.
		hudElements = new GameObject[]{
			btnFriends.gameObject, btnAttack.gameObject, btnMission.gameObject,btnRanking.gameObject, btnSetting.gameObject, btnAchieve.gameObject, btnShop.gameObject,
			btnAddImmunity.gameObject, btnAddFairy.gameObject, btnAddCrystal.gameObject,
			pbLevel.gameObject, pbGoldDust.gameObject, pbRainbowEssence.gameObject, pbCrystal.transform.parent.gameObject, pbEssence.gameObject, pbFairysNest.transform.parent.gameObject,
			ImmunityTimer.transform.parent.gameObject, ValorPoints.transform.parent.gameObject,
			leftPanel.gameObject, rightPanel.gameObject, btnBattleLog.gameObject, btnLeftGroupBG, btnRightGroupBG
		};

		infoParentPanels = new GameObject[] {
			troops.gameObject,
			buildSpells.gameObject,
			researchLab.gameObject,
			heroPortal.gameObject,
			shop.gameObject,
			upgrade.gameObject
		};
		// Store setup runs once from this HUD's Start, before any shop purchase can be made
		// through it.
		UIShop.InitializeStoreKit();
		
		InitializeHudDescriptions();

		// Both are set to 1, so the first UpdateCommandButton runs about one second after Start.
		commandButtonUpdateTimer = commandButtonUpdateInterval = 1f;

		this.immunityNoneLabel = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_IMMUNITY_NONE);
	}

	/// <summary>
	/// Keeps the per-second costs on the finish-now and request-troops buttons current. If the
	/// building can no longer be finished early, or the troop cooldown has ended while the pay-now
	/// cost is still showing, it selects null and then the same building again. That hides the old
	/// buttons and rebuilds the set from the building's new state.
	/// </summary>
	void PerSecondUpdate()
	{
		BuildingEntity currentBuilding = GetCurrentBuilding();
		if (currentBuilding == null) return;

		if (btnFinishNowCommand.activeSelf())
		{
			if (currentBuilding.CanFinishNow())
			{
				CalcFinishNowCost(currentBuilding);
			}
			else
			{
				OnSelectBuilding(null);
				OnSelectBuilding(currentBuilding);
			}
		}
		if (btnRequestTroops.activeSelf()) 
		{
			// While the cooldown runs, only the cost is recomputed. Once CanSendRequest is true
			// and the cost label is still visible, reselecting swaps in the free-request label.
			if (!requestTroops.CanSendRequest()) CalcRequestTroopsNowCost(); 
			else if (textRequestTroopsNowCost.activeSelf()) 
			{
				OnSelectBuilding(null);
				OnSelectBuilding(currentBuilding);
			}
		}
	}

	// font changing logic depend on current language.
	public void ChangeFont()
	{
		// search gui transform.
		Transform gui = this.transform;
		// Walks up the parents until it reaches an object named "GUI"; if there is no such
		// ancestor, the fonts are left unchanged.
		while(gui != null && gui.name != "GUI")
			gui = gui.parent;
		if(gui == null)
			return;

		// The font table is indexed by the integer value of the current language enum.
		Font changing_font = GameData.Instance.langFontMapping[(int)GameData.Instance.data.Localization.Language];
		GameUtils.ChangeFont(changing_font, gui.gameObject);
	}

	/// <summary>
	/// Shows how much e has ready to collect at the current clock tick. With nothing ready, the
	/// resource label hides and the button is disabled. A rainbow essence pump reports 0 while the
	/// player's rainbow essence capacity is 0, so it can't be collected then.
	/// </summary>
	void UpdateCollectCommandButton(BuildingEntity e)
	{
		long currTicks = World.Instance.Clock.Ticks;

		int amount = e.data.ProduceAmount(currTicks);
		if(e.assetId == eEntityAssetId.BBS_RAINBOW_ESSENCE_PUMP)
		{
			InventoryMax max = Player.Instance.UserState.InventoryMax;
			if(max.RainbowEssenceMax == 0)
				amount = 0;
		}

		if (amount <= 0)
		{
			resourceCollect.SetActive(false);
			btnCollectCommand.SetDisbale(0);
			return;
		}

		btnCollectCommand.SetEnable(true);
		resourceCollect.SetActive(true);
		resourceCollect.Set(e.data.ProduceType(), amount, UIResourceLabel.State.s_Normal);
	}

	/// <summary>
	/// Refreshes the collect amount and boost timer of the selected building, and sets how long
	/// until it runs again. The default is 1 second; if boosted production exceeds 1 per second,
	/// the interval is 1 / rate. For example, 2 per second with boost multiplier 2 gives 4 per
	/// second, so the next refresh comes after 0.25 s and the shown amount rises one unit at a
	/// time.
	/// </summary>
	void UpdateCommandButton()
	{
		commandButtonUpdateInterval = 1f;

		BuildingEntity e = GetCurrentBuilding();
		if (e == null) return;

		if (btnCollectCommand.activeSelf())
		{
			UpdateCollectCommandButton(e);
			
			BuildingFunctionData.Data data = e.data.GetBuildFunData();
			// Buildings whose produce type is the enum's zero value keep the 1-second interval.
			if(data != null && (int)data.produceType != 0)
			{
				float produce_speed = data.producePerSec()
				                    * e.data.GetBoostMultiplier(World.Instance.Clock.Ticks);	// apply boost multiplier.
				if(produce_speed > 1f)
					commandButtonUpdateInterval =  1f / produce_speed;
			}
		}

		if(btnBoost.gameObject.activeSelf)
			btnBoost.OnUIUpdate();
	}

	/// <summary>
	/// Only priority 200 does anything. It closes info (reopening any panel info had covered), then
	/// missions, shop and guild view; any other value is ignored.
	/// </summary>
	public void CloseMenuByPriority(int p)
	{
		if(p == 200){
			CloseInfo(true);
			mission.Close();
			shop.Close();
			viewGuild.Close();
		}
	}

	/// <summary>
	/// Deferred: the actual redraw happens in the next Update.
	/// </summary>
	public void Refresh()
	{
		dirty = true;
	}

	/// <summary>
	/// hudElements is built in Start, so calling this earlier throws on the null array.
	/// </summary>
	public void SetHudVisibility(bool visible)
	{
		foreach(var element in hudElements)
		{
			element.SetActive(visible);
		}
	}
	
	/// <summary>
	/// Copies the player's inventory, summary and world state into the HUD, and refreshes any open
	/// panels. Bars take percentages, so 500 gold dust out of 2000 max sets 25. When a max is 0,
	/// the bar keeps its previous value and only the text changes, which avoids dividing by zero.
	/// </summary>
	void RefreshState()
	{
		PlayerDto playerDto = Player.Instance.UserState.Dto;
		InventoryDto inv = playerDto.Inventory;
		InventoryMax max = Player.Instance.UserState.InventoryMax;

		float fillAmount = 0f;
		if(max.GoldDustMax > 0)
		{
			// Float division; integer division would give 0 for any amount below the max.
			fillAmount = ((float)inv.GoldDust / (float)max.GoldDustMax) * 100f;
			pbGoldDust.value = fillAmount;
		}
		pbGoldDust.text.SetText(inv.GoldDust.ToString());
		textGoldMax.SetLabelFromLocId();
		textGoldMax.SetText(" " + max.GoldDustMax);
		
		if(max.EssenceMax > 0)
		{
			fillAmount = ((float)inv.Essence / (float)max.EssenceMax) * 100f;
			pbEssence.value = fillAmount;
		}
		pbEssence.text.SetText(inv.Essence.ToString());
		textEssenceMax.SetLabelFromLocId();
		textEssenceMax.SetText(" " + max.EssenceMax);

		if(max.RainbowEssenceMax > 0)
		{
			fillAmount = ((float)inv.RainbowEssence / (float)max.RainbowEssenceMax) * 100f;
			pbRainbowEssence.value = fillAmount;
		}
		pbRainbowEssence.text.SetText(inv.RainbowEssence.ToString());
		textRainbowEssenceMax.SetLabelFromLocId();
		textRainbowEssenceMax.SetText(" " + max.RainbowEssenceMax);

		pbCrystal.SetText(inv.Crystal.ToString());

		var summary = Player.Instance.UserState.Summary;

		if(summary != null)
		{
			// The level bar is xp over the XP required for the current level: 150 of 600 fills it
			// to 25.
			int level = summary.Level;
			int xp = summary.XP;
			
			textLevel.SetText( level.ToString() );
			int requiredXp = GameData.Instance.data.PlayerData.GetLevelRequiredXP(level);		// hard coding, not good
			pbLevel.value = ((float)xp / (float)requiredXp) * 100.0f;

			textXp.SetText( xp.ToString() );
			ValorPoints.SetText( summary.Rating.ToString() );
			RatingIcon.Set(summary.Rating);
		}

		World world = World.Instance;
		if(world != null && world.Dto != null)
		{
			// fairy nest info
			int curFairyTotal = 0;
			int maxFairyTotal = 0;

			// Both totals come from the world DTO. The label shows max minus current over max, so
			// 3 of 10 reads "7/10"; it is left unchanged when max is 0.
			WorldDtoHelper.GetFairysNestInfo(world.Dto, out curFairyTotal, out maxFairyTotal);

			if(maxFairyTotal > 0)
				pbFairysNest.SetText(string.Format("{0}/{1}", maxFairyTotal - curFairyTotal, maxFairyTotal));
		}
		
		// Open panels are refreshed only when their GameObject is active, so closed panels do no
		// work here.
		if(troops.gameObject.activeSelf)
		{
			troops.Refersh();
		}
		
		if(buildSpells.gameObject.activeSelf)
		{
			buildSpells.Refresh();
		}

		if(researchLab.gameObject.activeSelf)
		{
			researchLab.Refresh();
		}
		
		if(guild.gameObject.activeSelf)
		{
			guild.Refersh();
		}

		leftPanel.Refersh();
		rightPanel.Refersh();
		
		// refresh for fortress
		if(World.Instance.GuildFort != null)
			World.Instance.GuildFort.RefreshIcon();

        // The mission badge shows the available count and hides at 0.
        int available_mission_count = MissionHelper.AvailableMissionCount(playerDto.Mission);
        if (available_mission_count > 0)
        {
            missionNewBg.gameObject.SetActive(true);
            missionNewText.SetText("" + available_mission_count);
        }
        else
        {
            missionNewBg.gameObject.SetActive(false);
        }

        // The badge object is touched only when its state differs from the computed value and
        // daily checks are on; otherwise it keeps its last state.
        bool has_daily_attack_map = ProgressionDtoHelper.HasDailyMap(playerDto, GameData.Instance.data.ProgressionData, eMapModeId.LMT_NULL);
		if(btnAttackDailyNew.activeSelf != has_daily_attack_map && GameData.Instance.hasDailyCheck)
		{
			btnAttackDailyNew.SetActive(has_daily_attack_map);
		}
	}

	/// <summary>
	/// Shows the count of available achievements on the badge, or hides the badge when there are
	/// none.
	/// </summary>
	public void UpdateAchievementCount()
	{
		int x = achievement.AvailableCount();
		if( x > 0)
		{
			achievementNewBg.gameObject.SetActive(true);
			achievementNewText.SetText("" + x);
		}else
		{
			achievementNewBg.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Same badge pattern for newly unlocked shop items, counted across all shop categories.
	/// </summary>
	public void CheckNewlyUnlockedItems()
	{
		int cnt =  shop.categoryPanel.AllNewItemCount();
		if(cnt > 0 ){
			shopNewBg.gameObject.SetActive(true);
			shopNewText.SetText("" + cnt);
		}else
		{
			shopNewBg.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Order per frame: raise any pending command buttons, tick the immunity timer, run the
	/// throttled command-button update, poll the side panels for messages, and finally run a
	/// pending refresh. Because the refresh comes last, state changes made earlier in this frame
	/// are included.
	/// </summary>
	public void Update()
	{
		UpdateActiveCommandButtons();
		UpdateImmunityTimer();

		commandButtonUpdateTimer -= Time.deltaTime;
		if(commandButtonUpdateTimer < 0f)
		{
			UpdateCommandButton();
			commandButtonUpdateTimer = commandButtonUpdateInterval;
		}
		
		leftPanel.TryGetMsg();
		rightPanel.TryGetMsg();
		
		if (dirty)
		{
			RefreshState();
			dirty = false;
		}
	}

	/// <summary>
	/// Opening missions also hides the hint arrow if it is showing.
	/// </summary>
	public void OnMissionClick(UIButton sender)
	{
		this.mission.Show();

		if( this.missionArrow.gameObject.activeSelf )
		{
			this.missionArrow.Hide();
		}
	}

	/// <summary>
	/// First refuses when the guild fort has no troop capacity left. If the pay-now label is
	/// showing, the cooldown is still running, so it asks for confirmation and chains into a
	/// crystal check and a server request. Otherwise it opens the normal request panel.
	/// </summary>
	public void OnRequestTroops(UIButton sender)
	{
		{
			// show guild error

		PlayerDto player = Player.Instance.UserState.Dto;
		int available_guild_troop_cap = InventoryHelper.GuildRemainTroopsCapacity(player.Inventory, World.Instance.Dto, GameData.Instance.data);
		if(available_guild_troop_cap <= 0) {
			UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_TROOP_REQUEST_FAIL_GUILDFORT_FULL);
			return;
		}}

		if (textRequestTroopsNow.activeSelf())
		{
			Localization loc = GameData.Instance.data.Localization;
			string caption = loc.Get(eLocalizationId.MSG_GEN_GUILD_REQUEST_NOW_UNITS_HEADER_TXT);
			string body = loc.Get(eLocalizationId.MSG_GEN_GUILD_REQUEST_UNITS_TXT);
			string btn = loc.Get(eLocalizationId.MSG_GEN_GUILD_REQUEST_NOW_UNITS_BTN);
			messageBox.Open(caption, body, OnRequestTroopsNow_CheckCrystal, null, null, btn, string.Empty);
		}
		else
		{
			requestTroops.Show();
		}
	}
	
	/// <summary>
	/// Checks the amount held in requestTroopsNowCrystal at the moment the player confirms.
	/// </summary>
	public void OnRequestTroopsNow_CheckCrystal()
	{
		purchaser.Check(eItemTypeId.ITY_CRYSTAL, requestTroopsNowCrystal, OnRequestTroopsNow_SendCmd);
	}

	/// <summary>
	/// Runs only after a successful purchase check, and sends that crystal amount with the
	/// timer-reset request.
	/// </summary>
	public void OnRequestTroopsNow_SendCmd(bool isSuccess)
	{
		if (!isSuccess) return;
		GuildResetRequestTroopsTimer req = new GuildResetRequestTroopsTimer();
		req.Crystal = requestTroopsNowCrystal;
		Connection.Instance.Server.GuildResetRequestTroopsTimer(req, OnRequestTroopsNow_SendCmd_Response);
	}

	/// <summary>
	/// A null response object returns silently. On success the local state is changed to match:
	/// crystals drop by requestTroopsNowCrystal as it stands when the response arrives, and the
	/// last-request tick is set to 0 so CanSendRequest passes. The building is then reselected so
	/// the free-request label replaces the pay-now one.
	/// </summary>
	void OnRequestTroopsNow_SendCmd_Response(TelreVo.Ninja.Net.Response response)
	{
		GuildResetRequestTroopsTimerResponseDto rsp = (GuildResetRequestTroopsTimerResponseDto)response.Object;
		if (rsp == null) return;
		if (rsp.IsOk)
		{
			InventoryDto inv = Player.Instance.UserState.Dto.Inventory;
			inv.Crystal -= requestTroopsNowCrystal;
			Refresh();
			requestTroops.Show();
			inv.GuildLastRequestToopsTicks = 0;
			BuildingEntity lastEntity = GetCurrentBuilding();
			OnSelectBuilding(null);
			OnSelectBuilding(lastEntity);
			World.Instance.GuildFort.RefreshLabel();
			UIStatic.Instance.logger.LogInfo(eLocalizationId.MSG_GEN_GUILD_REQUEST_UNITS_READY_TXT);
		}
		else
		{
			UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_GENERIC_NO_PERFORM_ACTION);
		}
	}

	/// <summary>
	/// Shared by btnResearch and btnUpgradeHero. A research lab or hero portal opens the lab on
	/// itself. A hero throne opens it on the cached hero portal and selects that hero; if there is
	/// no portal or the cast fails, nothing happens.
	/// </summary>
	public void OnResearchClick(UIButton sender)
	{
		BuildingEntity building = GetCurrentBuilding();
		if (building == null) return;

		// research lab or hero portal
		if(building.assetId == eEntityAssetId.BBS_RESEARCH_LAB || building.assetId == eEntityAssetId.BBS_HERO_PORTAL)
		{
			researchLab.SetActive(true);
			researchLab.Open(building);	
		}
		else if(building.type == eEntityTypeId.BTY_ARM_HERO )
		{
			BuildingEntity heroPortal = World.Instance.CachedHeroPortal;
			HeroThrone selectedHero = building as HeroThrone;		
			if(heroPortal != null && selectedHero != null)
			{
				researchLab.SetActive(true);
				researchLab.Open(heroPortal);
				researchLab.main.heroPanel.OnCharClick(selectedHero.GetHeroId());
			}
		}
	}

	public void OnFriendsClick(UIButton sender)
	{
		GUIController.Instance.Friends.Show();
	}

	/// <summary>
	/// With no troops, the player gets an info message and the attack selection stays closed.
	/// </summary>
	public void OnAttackClick(UIButton sender)
	{
		PlayerState player = Player.Instance.UserState;

		if( !player.HaveAnyTroops() )
		{
			string message = GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_NO_TROOPS );

			UIStatic.Instance.logger.LogInfo( message );

			return;
		}
		GUIController.Instance.SetVisibleAttackSelection(true);
	}

	public void OnRankingClick(UIButton sender)
	{
		GUIController.Instance.Rankings.Show();
	}

	public void OnBattleLogClick(UIButton sender)
	{
		GUIController.Instance.SetVisibleBattleLog(true);
	}

	public void OnSettingClick(UIButton sender)
	{
		this.setting.Show();
	}

	/// <summary>
	/// Shows the login reward only after the tutorial is complete and when InventoryHelper allows
	/// the login counter to increase since the last request tick.
	/// </summary>
	public void CheckLoginBonus()
	{
		eTutorialStep tutorialStep = (eTutorialStep) Player.Instance.UserState.GetTutorialProgression();
		if(tutorialStep != eTutorialStep.Complete) return;

		InventoryDto invDto = Player.Instance.UserState.Dto.Inventory;

		bool canIncrease = InventoryHelper.CanIncreaseLoginCounter(World.Instance.Clock.Ticks, invDto.LoginRewardLastRequestTicks);
		if (!canIncrease) return;

		this.loginReward.Show();
	}
	
	public void OnAchieveClick(UIButton sender)
	{
		this.achievement.Show();
	}

	/// <summary>
	/// Clears the target only in move mode; any other input mode is left as it is.
	/// </summary>
	void DropSelection()
	{
		InputModeBase cur = InputManager.Instance.modeGame.currMode;
		InputGame_MoveEntity cur_e = cur as InputGame_MoveEntity;
		if(cur_e != null)
		{
			cur_e.SwitchTarget(null);
			return;
		}
	}
	
	/// <summary>
	/// Clears the map selection before opening the shop, then hides this HUD while the shop is
	/// open.
	/// </summary>
	public void OnShopClick(UIButton sender)
	{
		// open shop.
		DropSelection();
		this.shop.Open();
		SetActive(false);
	}

	/// <summary>
	/// One handler for all three add buttons, told apart by sender. Each opens the shop at a fixed
	/// category and hides the HUD; any other sender does nothing.
	/// </summary>
	public void OnAddBtnClick(UIButton sender)
	{
		// hard coding
		if(sender == btnAddImmunity)
		{
			shop.OpenCategory(eShop_CategoryId.SCT_IMMUNITY);
			SetActive(false);
		}else if(sender == btnAddFairy)
		{
			shop.OpenCategory(eShop_CategoryId.SCT_RESOURCES, new Vector2(-1600f, 0f));
			SetActive(false);
		}else if(sender == btnAddCrystal)
		{
			shop.OpenCategory(eShop_CategoryId.SCT_SPECIAL);
			SetActive(false);
		}
	}
	
	public void OnPlayerTitleClick(UIButton sender)
	{
		playerTitle.Show();
	}
	
	public void OnGuildCommand(UIButton sender)
	{
		guild.Show(true);
	}

	/// <summary>
	/// The direct cast assumes the selection is a HeroPortal, which holds because btnSummonHero is
	/// only activated for BBS_HERO_PORTAL. No selection returns early.
	/// </summary>
	public void OnSummonHeroClick(UIButton sender)
	{
		HeroPortal heroPortal = (HeroPortal) GetCurrentBuilding();
		if (heroPortal == null) return;

		this.heroPortal.heroPortalEntity = heroPortal;
		this.heroPortal.Show();
	}

	/// <summary>
	/// Shared by the sleep and wake-up buttons. The throne changes state locally first; only if it
	/// accepts is a command queued at the current tick and the buttons rebuilt, so sleep and
	/// wake-up swap places.
	/// </summary>
	public void OnChangeHeroStateClick(UIButton sender)
	{
		HeroThrone hero = (HeroThrone) GetCurrentBuilding();
		if (hero == null) return;
		
		bool ret = hero.OnChangeHeroState(World.Instance.Clock.Ticks);
		if(ret)
		{
			HeroStateCommandDto req = new HeroStateCommandDto(hero.Dto.Id);
			World.Instance.QueueCommand(req, World.Instance.Clock.Ticks);
			
			OnSelectBuilding(null);
			OnSelectBuilding(hero);
		}
	}

	/// <summary>
	/// The cost is nonzero only while the throne is GENERATING: the speedup cost up to the current
	/// event's trigger tick, with the building's multiplier applied. In other states the purchaser
	/// is asked to check 0 crystals.
	/// </summary>
	public void OnHealHeroClick(UIButton sender)
	{
		HeroThrone selectedHero = (HeroThrone) GetCurrentBuilding();
		if (selectedHero == null) return;

		int crystal = 0;
		if(selectedHero.Dto.State == WorldEntityState.GENERATING)
		{
			EventDto curEvent = selectedHero.data.FindEvent();
			if(curEvent == null) return;
			crystal = CrystalHelper.CalculateSpeedupCost(World.Instance.Clock.Ticks, curEvent.TicksTrigger);
			crystal = selectedHero.data.ApplySpeedupCostMultiplier(crystal);
		}
		
		purchaser.Check(eItemTypeId.ITY_CRYSTAL, crystal, OnHealHeroClick_OK);
	}

	/// <summary>
	/// Works out the cost again at confirmation time, so the queued command carries the amount for
	/// that moment. The command is queued only if the local instant heal succeeds.
	/// </summary>
	public void OnHealHeroClick_OK(bool isSuccess)
	{
		if (!isSuccess) return;

		HeroThrone selectedHero = (HeroThrone) GetCurrentBuilding();
		if (selectedHero == null) return;

		int crystal = 0;
		if(selectedHero.Dto.State == WorldEntityState.GENERATING)
		{
			EventDto curEvent = selectedHero.data.FindEvent();
			if(curEvent == null) return;
			crystal = CrystalHelper.CalculateSpeedupCost(World.Instance.Clock.Ticks, curEvent.TicksTrigger);
			crystal = selectedHero.data.ApplySpeedupCostMultiplier(crystal);
		}

		bool ret = selectedHero.OnInstantHealHero(World.Instance.Clock.Ticks);
		if(ret)
		{
			long now = World.Instance.Clock.Ticks;
			HeroInstantHealCommandDto req = new HeroInstantHealCommandDto(selectedHero.Dto.Id, now);
			req.Crystal = crystal;
			World.Instance.QueueCommand(req, now);
		}
	}

	/// <summary>
	/// The panel is opened straight from the HUD, so its back button is hidden.
	/// </summary>
	public void OnHeroEquipSkillClick(UIButton sender)
	{
		HeroThrone selectedHero = (HeroThrone) GetCurrentBuilding();
		if (selectedHero == null) return;

		OpenHeroSkillPanel(selectedHero);

		heroThrone.previousButton.SetActive(false);
	}
	
	/// <summary>
	/// Show comes first; the entity and skill list are set afterwards, and RefreshCurrentSkillInfo
	/// runs after SetSkills so it reads the new list.
	/// </summary>
	public void OpenHeroSkillPanel(HeroThrone e)
	{
		heroThrone.Show();

		heroThrone.heroThroneEntity = e;
		heroThrone.skillPanel.SetSkills(e.GetHeroId(), e.GetHeroLevel());
		heroThrone.RefreshCurrentSkillInfo();
	}

	/// <summary>
	/// Resets back-navigation, so closing this info panel returns to no previous panel. A level-0
	/// building passes only its asset id, with no entity.
	/// </summary>
	public void OnInfoClick(UIButton sender)
	{		
		BuildingEntity building = GetCurrentBuilding();
		if (building == null) return;

		info.previousPanel = null;
		info.backToInfoSelf = false;
		info.SetActive(true);
		info.isUpgradeInfo = false;

		if(building.Level == 0){
			info.SetBuildingEntity(building.assetId, null);
		}
		else{
			info.SetBuildingEntity(building.assetId, building);
		}
	}

	/// <summary>
	/// If info is already open it returns, so the remembered previousPanel isn't overwritten.
	/// Otherwise it hides the first active panel in infoParentPanels and remembers it for
	/// CloseInfo.
	/// </summary>
	public void OpenInfo()
	{
		if(info.gameObject.activeSelf)
			return;

		info.SetActive(true);

		info.backToInfoSelf = false;
		info.previousPanel = null;
		foreach(GameObject go in infoParentPanels)
		{
			if(go.activeSelf)
			{
				info.previousPanel = go;
				go.gameObject.SetActive(false);
				break;
			}
		}
	}

	/// <summary>
	/// With is_back true the remembered panel is reopened; with false it is closed for good. The
	/// research lab is reactivated and its data reloaded instead of calling Show. A refresh is
	/// requested only when there was a remembered panel, and previousPanel is cleared in every
	/// case.
	/// </summary>
	public void CloseInfo(bool is_back)
	{
		info.SetActive(false);
		info.backToInfoSelf = false;
		if(info.previousPanel != null)
		{
			if(info.previousPanel == troops.gameObject)
			{
				if(is_back)
					troops.Show();
				else
					troops.Close();
			}
			if(info.previousPanel == buildSpells.gameObject)
			{
				if(is_back)
					buildSpells.Show();
				else
					buildSpells.Close();
			}
			if(info.previousPanel == researchLab.gameObject)
			{
				if(is_back) {
					researchLab.SetActive(true);
					researchLab.main.LoadData();
				}
				else
					researchLab.Close();
			}
			if(info.previousPanel == heroPortal.gameObject)
			{
				if(is_back)
					heroPortal.Show();
				else
					heroPortal.Close();
			}
			if(info.previousPanel == shop.gameObject)
			{
				if(is_back)
					shop.gameObject.SetActive(true);
				else
					shop.Close();
			}
			if(info.previousPanel == upgrade.gameObject)
			{
				if(is_back)
					upgrade.gameObject.SetActive(true);
				else
					upgrade.Close();
			}

			Refresh();
		}
		info.previousPanel = null;
	}

	/// <summary>
	/// The popup is created from its prefab on first use, under the owner's parent, and reused
	/// while it exists; a reused popup keeps the parent it was created with. Owner, list panel and
	/// focus index are stored on the popup, then the list is cleared and the owner hidden.
	/// </summary>
	public void OpenHelpPopup(
		eLocalizationId title_loc
		, eLocalizationId desc_loc
		, eLocalizationId pic_desc_loc
		, string pic_name
		, UIEntity owner
		, UIVListDynamic panel
		, int focus_index)
	{
		if(helpPopup == null)
		{
			GameObject help_popup = Instantiate(helpPopupPrefab) as GameObject;
			help_popup.transform.parent = owner.gameObject.transform.parent;
			helpPopup = help_popup.GetComponent<UIHelp_Popup>();
		}

		helpPopup.owner = owner;
		helpPopup.ownerPanel = panel;
		helpPopup.ownerFocusIndex = focus_index;

		helpPopup.SetActive(true);
		helpPopup.Show(title_loc, desc_loc, pic_desc_loc, pic_name);

		panel.Clear();
		owner.SetActive(false);
	}

	/// <summary>
	/// Destroys the popup rather than hiding it, so the next OpenHelpPopup creates a new one.
	/// </summary>
	public void CloseHelpPopup()
	{
		if(helpPopup != null)
		{
			Destroy(helpPopup.gameObject);
			helpPopup = null;
		}
	}

	/// <summary>
	/// Works only on barriers, and does nothing if barrier move mode is already active. Otherwise
	/// it drops the move-mode target, deselects the barrier and starts barrier move mode. The
	/// second argument is false here and true in OnIncreaseBarrierSelectionClick; the command
	/// buttons are then rebuilt for the new mode.
	/// </summary>
	public void OnSelectBarrierRowClick(UIButton sender)
	{
		BuildingEntity buildingEntity = GetCurrentBuilding();
		if(buildingEntity == null || buildingEntity.assetId != eEntityAssetId.BBS_BARRIERS) return;

		InputModeBase mode = InputManager.Instance.modeGame.currMode;

		InputGame_MoveBarrier barrierMoveMode = mode as InputGame_MoveBarrier;
		if(barrierMoveMode != null){
			return;
		}

		InputGame_MoveEntity cur_e = mode as InputGame_MoveEntity;
		if(cur_e != null)
		{
			cur_e.SwitchTarget(null);
		}

		buildingEntity.OnSelected(false);

		barrierMoveMode = new InputGame_MoveBarrier(buildingEntity, false);
		barrierMoveMode.init();
		buildingEntity.RefreshCommandButtons();
	}

	/// <summary>
	/// Rotation works only in barrier move mode. Buttons are rebuilt only when the mode was
	/// incremental before rotating.
	/// </summary>
	public void OnRotateBarrierClick(UIButton sender)
	{
		BuildingEntity buildingEntity = GetCurrentBuilding();
		if(buildingEntity == null || buildingEntity.assetId != eEntityAssetId.BBS_BARRIERS) return;

		InputGame_MoveBarrier barrierMoveMode = InputManager.Instance.modeGame.currMode as InputGame_MoveBarrier;
		if(barrierMoveMode != null)
		{
			bool wasIncremental = barrierMoveMode.isIncrementalMode;
			barrierMoveMode.OnRotate();
			if(wasIncremental)
				buildingEntity.RefreshCommandButtons();
		}
	}

	/// <summary>
	/// The first click starts barrier move mode with true as the second argument. Later clicks grow
	/// the selection, and the buttons are rebuilt once the mode stops being incremental.
	/// </summary>
	public void OnIncreaseBarrierSelectionClick(UIButton sender)
	{
		BuildingEntity buildingEntity = GetCurrentBuilding();
		if(buildingEntity == null || buildingEntity.assetId != eEntityAssetId.BBS_BARRIERS) return;

		InputModeBase mode = InputManager.Instance.modeGame.currMode;
		InputGame_MoveBarrier barrierMoveMode = mode as InputGame_MoveBarrier;

		if(barrierMoveMode == null)
		{
			InputGame_MoveEntity cur_e = mode as InputGame_MoveEntity;
			if(cur_e != null)
			{
				cur_e.SwitchTarget(null);
			}

			buildingEntity.OnSelected(false);

			barrierMoveMode = new InputGame_MoveBarrier(buildingEntity, true);
			barrierMoveMode.init();
			buildingEntity.RefreshCommandButtons();
		}
		else
		{
			barrierMoveMode.OnIncreaseSelection();
			if(!barrierMoveMode.isIncrementalMode) buildingEntity.RefreshCommandButtons();
		}
	}

	/// <summary>
	/// Refuses while a boost is still running. The boost length comes from boostTotalSec, or 0 with
	/// no function data, formatted as time. Producers get their own body text; training shed and
	/// spell forge also change the caption and pass an extra fixed value into the format. Any other
	/// asset gets an empty body.
	/// </summary>
	public void OnBoostClick(UIButton sender)
	{
		BuildingEntity currentEntity = GetCurrentBuilding();
		if (currentEntity == null) return;

		Localization loc = GameData.Instance.data.Localization;
		if(currentEntity.data.GetBoostRemainTicks(World.Instance.Clock.Ticks) > 0)
		{
			UIStatic.Instance.logger.LogError( loc.Get( eLocalizationId.MSG_GEN_ALREADY_BOOSTED ));
			return;
		}

		string caption = loc.Get( eLocalizationId.MSG_GEN_POPUP_HEADER_ABOUT_TO_BOOST );
		string body = string.Empty;
		int boostSec = 0;
		BuildingFunctionData.Data funcProps = currentEntity.data.GetBuildFunData();
		if(funcProps != null)
		{
			boostSec = funcProps.boostTotalSec;
		}
		string boostTime = StringUtils.FormatTimeString(System.TimeSpan.FromSeconds(boostSec), string.Empty);
		switch(currentEntity.assetId)
		{
		case eEntityAssetId.BBS_GOLD_DUST_PIT:
			body = loc.Get( eLocalizationId.MSG_GEN_POPUP_BOOST_GOLDDUST_PIT );
			body = string.Format(body, boostTime);
			break;
		case eEntityAssetId.BBS_ESSENCE_PUMP:
			body = loc.Get( eLocalizationId.MSG_GEN_POPUP_BOOST_ESSENCE_COLLECTOR );
			body = string.Format(body, boostTime);
			break;
		case eEntityAssetId.BBS_RAINBOW_ESSENCE_PUMP:
			body = loc.Get( eLocalizationId.MSG_GEN_POPUP_BOOST_RAINBOW_ESSENCE_COLLECTOR );
			body = string.Format(body, boostTime);
			break;
		case eEntityAssetId.BBS_TRAINING_SHED:
			caption = loc.Get( eLocalizationId.MSG_GEN_BTN_BOOST );
			body = loc.Get( eLocalizationId.MSG_GEN_POPUP_BOOST_TRAININGSHED );
			body = string.Format(body, 4, boostTime);
			break;
		case eEntityAssetId.BBS_SPELL_FORGE:
			caption = loc.Get( eLocalizationId.MSG_GEN_BTN_BOOST );
			body = loc.Get( eLocalizationId.MSG_GEN_POPUP_BOOST_SPELL_FORGE );
			body = string.Format(body, 4, boostTime);
			break;
		default:
			break;
		}

		messageBox.Open(caption, body, OnBoostClick_Check, null);
	}
	
	/// <summary>
	/// Checks for a running boost again, since one may have been applied while the box was open,
	/// then asks the purchaser for the boost's crystal cost.
	/// </summary>
	public void OnBoostClick_Check()
	{
		BuildingEntity currentEntity = GetCurrentBuilding();
		if (currentEntity == null) return;
		
		if(currentEntity.data.GetBoostRemainTicks(World.Instance.Clock.Ticks) > 0)
		{
			return;
		}

		int boost_cost = currentEntity.data.GetBoostCost();
		purchaser.Check(eItemTypeId.ITY_CRYSTAL, boost_cost, OnBoostClick_Finish);
	}

	/// <summary>
	/// Applies the boost locally at the current tick, only after a successful purchase and only if
	/// a building is still selected.
	/// </summary>
	public void OnBoostClick_Finish(bool isSuccess)
	{
		if(!isSuccess) return;

		BuildingEntity currentEntity = GetCurrentBuilding();
		if (currentEntity == null) return;
		
		currentEntity.OnBoostApplied(World.Instance.Clock.Ticks);
	}

	/// <summary>
	/// The label is updated only when the building accepts the switch.
	/// </summary>
	public void OnSwitchModeClick(UIButton sender)
	{
		BuildingEntity building = GetCurrentBuilding();
		if(null == building) return;

		if(!building.OnSwitchMode()) return;

		ShowSwitchModeButton(building);
	}

	/// <summary>
	/// Does nothing when ammo is already full. Both the pay type and the cost come from the
	/// building's data, so reloading isn't always paid in crystals.
	/// </summary>
	public void OnReloadClick(UIButton sender)
	{
		BuildingEntity building = GetCurrentBuilding();
		if(null == building) return;

		if(building.AmmoCount == building.MaxAmmoCount) return;

		purchaser.Check(building.data.GetReloadPayType(), building.data.GetReloadCost(), OnReloadClickFinish);
	}
	
	/// <summary>
	/// Reselecting rebuilds the buttons. At full ammo ShowReloadButton leaves the reload button
	/// out, so it disappears after a successful reload.
	/// </summary>
	public void OnReloadClickFinish(bool isSuccess)
	{
		if(!isSuccess) return;

		BuildingEntity building = GetCurrentBuilding();
		if(null == building) return;

		bool reloaded = building.OnReload();
		if(!reloaded) return;

		OnSelectBuilding(building);		// update command buttons by selecting building again.
		Refresh();
	}

	/// <summary>
	/// Also used by the unlock button, so locked buildings open the same upgrade panel.
	/// </summary>
	public void OnUpgradeCommand(UIButton sender)
	{
		BuildingEntity building = GetCurrentBuilding();
		if (building == null) return;

		upgrade.Show(building);
	}


	/// <summary>
	/// The message depends on the state. A building under construction at level 0 gets the
	/// cancel-construction text, an obstacle being cleared gets the cancel-clear text, and any
	/// other building under construction gets the cancel-upgrade text. In other states both ids
	/// stay MSG_NULL. Obstacles format in only the name; the others add the refund percentage
	/// constant.
	/// </summary>
	public void OnCancel(UIButton sender)
	{
		BuildingEntity building = GetCurrentBuilding();
		if (building == null) return;

		string caption = string.Empty;
		string body = string.Empty;

		// prepare proper localization pattern first
		Localization loc = GameData.Instance.data.Localization;

		eLocalizationId captionId = eLocalizationId.MSG_NULL;
		eLocalizationId bodyId = eLocalizationId.MSG_NULL;

		BuildingProperties bldProps = building.data.GetBuildingProp();
		string entityName = loc.Get(bldProps.Name);
		if(building.Dto.State == WorldEntityState.CONSTRUCTING)
		{
			if(building.Dto.Level==0)
			{
				captionId = eLocalizationId.MSG_GEN_POPUP_CANCEL_CONSTRUCTION_TITLE;
				bodyId = eLocalizationId.MSG_GEN_POPUP_CANCEL_CONSTRUCTION;
			}
			else if(building.type != eEntityTypeId.BTY_OBS_OBS)
			{
				captionId = eLocalizationId.MSG_GEN_POPUP_CANCEL_UPGRADE_TITLE;
				bodyId = eLocalizationId.MSG_GEN_POPUP_CANCEL_UPGRADE;
			}
			else
			{
				captionId = eLocalizationId.MSG_GEN_POPUP_CANCEL_CLEAR_TITLE;
				bodyId = eLocalizationId.MSG_GEN_POPUP_CANCEL_CLEAR;
			}
		}

		caption = loc.Get(captionId);
		body = loc.Get(bodyId);

		if(building.type == eEntityTypeId.BTY_OBS_OBS)
		{
			body = string.Format(body, entityName);
		}
		else
		{
			body = string.Format(body, entityName, GameDefinitions.DEF_BUILD_BUILD_UPGRADE_CANCEL_RETURN_PERCENT);
		}

		messageBox.Open(caption, body, OnCancel_OK, null);
	}

	/// <summary>
	/// Cancels locally, requests a refresh, queues the cancel command at the same tick, then clears
	/// the command buttons.
	/// </summary>
	public void OnCancel_OK()
	{
		BuildingEntity building = GetCurrentBuilding();
		if (building == null) return;

		World world = World.Instance;
		long currentTicks = world.Clock.Ticks;
		
		building.OnCancel(currentTicks);
		building.OnEventChanged();
		Refresh();

		BuildingCancelCommandDto req = new BuildingCancelCommandDto(building.Dto.Id);
		World.Instance.QueueCommand(req, currentTicks);

		Instance.OnSelectBuilding(null);
	}

	/// <summary>
	/// Collecting clears the obstacle. Selecting null and then the obstacle again rebuilds the
	/// buttons for its new state.
	/// </summary>
	public void OnClearObstacle(UIButton sender)
	{
		BuildingEntity building = GetCurrentBuilding();
		if (building == null) return;

		Obstacle obs = building as Obstacle;
		if(obs == null || !obs.CanClear())
		{
			UniversalLogger.LogInfo("Trying to collect on a non obstacle entity or a non clearable object");
			return;
		}

		obs.Collect();

		OnSelectBuilding(null);
		OnSelectBuilding(building);
	}

	/// <summary>
	/// No confirmation box here: the click goes straight to the crystal check.
	/// </summary>
	public void OnFinishNow(UIButton sender)
	{
		BuildingEntity building = GetCurrentBuilding();
		if (building == null) return;

		OnFinishNow_OK();
	}

	public void OnFinishNow_OK()
	{
		BuildingEntity building = GetCurrentBuilding();
		if (building == null) return;

		purchaser.Check(eItemTypeId.ITY_CRYSTAL, finishNowCrystal, OnFinishNow_Check);
	}

	/// <summary>
	/// Finishes the upgrade locally with the stored crystal amount. A refresh is requested even
	/// when the purchase failed.
	/// </summary>
	public void OnFinishNow_Check(bool isSuccess)
	{
		if (isSuccess)
		{
			BuildingEntity building = GetCurrentBuilding();
			if (building != null)
			{
				building.FinishUpgradeNow(World.Instance.Clock.Ticks, finishNowCrystal);
				building.OnEventChanged();
			}
		}
		Refresh();
	}

	/// <summary>
	/// Reads the selection from move mode only, not through GetCurrentBuilding, so it does nothing
	/// in construct mode or for any asset other than a training shed.
	/// </summary>
	public void OnBuildTroops(UIButton sender)
	{
		InputModeBase mode = InputManager.Instance.modeGame.currMode;

		var moveEntityMode = mode as InputGame_MoveEntity;
		if(moveEntityMode == null) return;

		var selectedEntity = moveEntityMode.selectedEntity;
		if(selectedEntity.assetId != eEntityAssetId.BBS_TRAINING_SHED) return;

		TrainingShed trainingShed = (TrainingShed)selectedEntity;

		troops.trainingShed = trainingShed;
		troops.isEnableUpdateUICallBack = true;
		troops.Show();
	}

	/// <summary>
	/// Moves to the next or previous training building that is not under construction, wrapping
	/// around. Adding ent_count keeps the index non-negative before %: with 4 buildings, going back
	/// from index 0 gives (0+4-1)%4 = 3. The loop tries at most ent_count steps; if none qualifies,
	/// it stops on the last one reached, which is cur_ent itself.
	/// </summary>
	public void GoToNextTrainingBuilding(BuildingEntity cur_ent, bool isPrevious)
	{
		if(cur_ent == null)
			return;

		int ent_count = World.Instance.CachedTrainingBuildings.Count;
		int cur_ent_index = World.Instance.CachedTrainingBuildings.IndexOf(cur_ent);
		if(cur_ent_index == -1 || ent_count == 0)
			return;

		// Closes the panel of the current building's kind before opening the next one.
		if(cur_ent.assetId == eEntityAssetId.BBS_TRAINING_SHED)
			troops.Close();
		else
			buildSpells.Close();

		int k = cur_ent_index;
		BuildingEntity next_ent = null;
		for(int i=0; i<ent_count; ++i)
		{
			k = (k + ent_count + (isPrevious ? -1 : +1)) % ent_count;
			next_ent = World.Instance.CachedTrainingBuildings[k];
			if(next_ent != null
			   && next_ent.Dto.State != WorldEntityState.CONSTRUCTING)
				break;
		}

		if(next_ent == null)
			return;

		// Anything that isn't a training shed is treated as a spell forge, and the as cast gives
		// null if it isn't one.
		if(next_ent.assetId == eEntityAssetId.BBS_TRAINING_SHED)
		{
			troops.trainingShed = next_ent as TrainingShed;
			troops.isEnableUpdateUICallBack = true;
			troops.Show();
		}
		else
		{
			buildSpells.spellForge = next_ent as SpellForge;
			buildSpells.Show();
			buildSpells.isEnableUpdateUICallBack = true;
		}
	}
	
	/// <summary>
	/// The refund is based on the level-1 price: floor(PayAmt × SellPercent), so 1000 at 0.5 gives
	/// 500. It is named in the level-1 pay type.
	/// </summary>
	private void OnSellCommand(UIButton sender)
	{
		InputModeBase mode = InputManager.Instance.modeGame.currMode;

		var moveEntityMode = mode as InputGame_MoveEntity;
		if(moveEntityMode == null) return;

		var selectedEntity = moveEntityMode.selectedEntity;

	    if (selectedEntity.CanSell())
		{
			Localization loc = GameData.Instance.data.Localization;
			string caption = loc.Get(eLocalizationId.MSG_GEN_POPUP_ABOUT_TO_SELL_TITLE);
			BuildingLevelProperties propsLevel = selectedEntity.data.GetBuildingLevelProp(1);
		    BuildingProperties props = selectedEntity.data.GetBuildingProp();
			
			int sellPrice = (int)System.Math.Floor(propsLevel.PayAmt * props.SellPercent);
			string assetName = loc.Get(props.Name);
			string payType = loc.Get(propsLevel.PayType);
			string body = string.Format(
				loc.Get(eLocalizationId.MSG_GEN_POPUP_TEXT_ABOUT_TO_SELL), 
				assetName,
				sellPrice,
				payType);

			messageBox.Open(caption, body, OnSellOK, null);
		}
	}

	/// <summary>
	/// Checks CanSell again at confirmation, and clears the target and command buttons before
	/// OnSell runs. A refresh is requested either way.
	/// </summary>
	public void OnSellOK()
	{
		InputModeBase mode = InputManager.Instance.modeGame.currMode;

		var moveEntityMode = mode as InputGame_MoveEntity;
		if(moveEntityMode == null) return;

		var selectedEntity = moveEntityMode.selectedEntity;
		
		if (selectedEntity.CanSell())
		{
			moveEntityMode.SwitchTarget(null);
			OnSelectBuilding(null);
			selectedEntity.OnSell();
		}
		Refresh();
	}

	public void OnBuildSpells(UIButton sender)
	{
		InputModeBase mode = InputManager.Instance.modeGame.currMode;

		var moveEntityMode = mode as InputGame_MoveEntity;
		if(moveEntityMode == null) return;
		
		var selectedEntity = moveEntityMode.selectedEntity;
		if(selectedEntity.assetId != eEntityAssetId.BBS_SPELL_FORGE) return;
		
		buildSpells.spellForge = (SpellForge)selectedEntity;
		buildSpells.Show();
		buildSpells.isEnableUpdateUICallBack = true;
	}

	public void UpdateInputGUIElements(UIButton sender)
	{
		InputManager.Instance.modeGUI.Refresh();
	}

	/// <summary>
	/// Replaces the pending set with this one button and tries to show it right away.
	/// </summary>
	public void OverwriteCommandButton(UIButton activeButton)
	{
		enabledCommandButtons.Clear();
		enabledCommandButtons.Add(activeButton.gameObject);
		UpdateActiveCommandButtons();
	}
	
	/// <summary>
	/// Shows whatever is pending, resets the UIMove of every aligned button, then empties the
	/// pending list.
	/// </summary>
	public void FlushCommandButton()
	{
		UpdateActiveCommandButtons();
		foreach(var b in buttonAlignList)
		{
			UIMove move = b.GetComponent<UIMove>();
			if (move != null)
			{
				move.Reset();
			}
		}
		enabledCommandButtons.Clear();
	}

	// Select Building -> Current Mode is switch to InputModeMove
	// Or SelectTaret(null)
	public void SelectBuilding(BuildingEntity e)
	{		
		// Only changes anything in move mode.
		InputModeBase mode = InputManager.Instance.modeGame.currMode;
		
		InputGame_MoveEntity moveEntityMode = mode as InputGame_MoveEntity;
		if(moveEntityMode != null)
			moveEntityMode.SwitchTarget(e);
	}

	/// <summary>
	/// Rebuilds the command bar for e. Active aligned buttons start moving down, the pending list
	/// is cleared, and buttons are added according to e's state. The new set appears through
	/// UpdateActiveCommandButtons, which waits until none of the aligned buttons is active; Update
	/// retries every frame. Passing null only hides the current set.
	/// </summary>
	public void OnSelectBuilding(BuildingEntity e)
	{
		// clear for all command of buttons
		foreach(var b in buttonAlignList)
		{
			if (b.gameObject.activeSelf)
			{
                UIMove move = b.gameObject.GetComponent<UIMove>();
				if (move != null)
					move.MoveDown();
			}
		}
		enabledCommandButtons.Clear();

		// Guard
		if (e == null)
		{
			return;
		}

		// Info is offered in every state except LOCK, whenever the building allows it.
		if( e.Dto.State != WorldEntityState.LOCK && e.CanDisplayInfo() )
		{
			ActivateCommandButton(btnInfo);
		}

		switch (e.Dto.State)
		{
			case WorldEntityState.CONSTRUCTING:
				{	
					ActivateCommandButton(btnCancelCommand);
					
					if (e.CanFinishNow())
					{
						CalcFinishNowCost(e);
						ActivateCommandButton(btnFinishNowCommand);
					}

					if(e.assetId == eEntityAssetId.BBS_GUILD_FORT)
					{
						ActivateCommandButton(btnGuildCommand);
					}
				}
				break;
	
			case WorldEntityState.IDLE:
			case WorldEntityState.GENERATING:
			case WorldEntityState.ErrorIdleFull:
			case WorldEntityState.DESTROYED:
				{
					// if destroyed, only display info
					if(e.IsDestroyed)	break;

					if(e.assetId == eEntityAssetId.BBS_RESEARCH_LAB)
					{
						ActivateCommandButton(btnResearch);
					}

					if(e.assetId == eEntityAssetId.BBS_GUILD_FORT)
					{
						PlayerState playerState = Player.Instance.UserState;
						// Requesting troops needs a guild id; the guild button is added either
						// way.
						if(!string.IsNullOrEmpty(playerState.Summary.GuildId))
						{
							ActivateCommandButton(btnRequestTroops);
							bool sendable = requestTroops.CanSendRequest();
							btnRequestTroops.SetEnable(true);			// btnRequestTroops is disabled when calling SetDisable(). So enable button is necessary.
							// Shows either the free-request label or the pay-now label and its
							// cost. While the cooldown runs, the button also shows the next send
							// time.
							textRequestTroops.SetActive(sendable);
							textRequestTroopsNow.SetActive(!sendable);
							textRequestTroopsNowCost.SetActive(!sendable);
							if(!sendable)
							{
								btnRequestTroops.SetFinishTime(requestTroops.NextSendTime());
								CalcRequestTroopsNowCost();
							}
						}
					
						ActivateCommandButton(btnGuildCommand);
					}

					if(e.assetId == eEntityAssetId.BBS_TRAINING_SHED)
					{
                        ActivateCommandButton(btnBuildTroops);
					}
					if(e.assetId == eEntityAssetId.BBS_SPELL_FORGE)
					{
						ActivateCommandButton(btnBuildSpells);
					}

					if(e.data.IsProduceBuilding())
					{
						ActivateCommandButton(btnCollectCommand);
						UpdateCollectCommandButton(e);
					}

                    if( e.CanUpgrade() )
                    {
                        // Upgrade is hidden while a hero portal, spell forge or research lab is
                        // GENERATING (b1), or while a barrier is in barrier move mode (b2).
                        bool b1 = (e.assetId == eEntityAssetId.BBS_HERO_PORTAL || e.assetId == eEntityAssetId.BBS_SPELL_FORGE || e.assetId == eEntityAssetId.BBS_RESEARCH_LAB ) && e.Dto.State == WorldEntityState.GENERATING;
                        bool b2 = (e.assetId == eEntityAssetId.BBS_BARRIERS && (InputManager.Instance.modeGame.currMode as InputGame_MoveBarrier) != null);

                        if(!b1 && !b2)
                        {
                            ActivateCommandButton(btnUpgradeCommand);

                            // The price label shows the next level's cost, checked against the
                            // inventory.
                            BuildingLevelProperties propsMax = e.data.GetBuildingLevelProp(e.Dto.Level + 1);
                            if (propsMax != null)
                            {
                                resourceUpgrade.Set_ByCheckInv(propsMax.PayType, propsMax.PayAmt);
                            }
                        }
                    }

					// Barriers above level 0: the row and grow buttons need at least one neighbour
					// and no active barrier move mode. Inside that mode the rotate button is
					// offered, plus the grow button while the mode is incremental.
					if(e.assetId == eEntityAssetId.BBS_BARRIERS && e.Level != 0)
					{
						InputGame_MoveBarrier barrierMoveMode = InputManager.Instance.modeGame.currMode as InputGame_MoveBarrier;
						
						var castedSelectedEntity = e as Barrier;
						if(castedSelectedEntity != null
						&& castedSelectedEntity.GetNeighborCount() >= 1 
						&& barrierMoveMode == null)
						{
							ActivateCommandButton(btnSelectBarrierRow);
							ActivateCommandButton(btnIncreaseBarrierSelection);
						}
						
						if(barrierMoveMode != null)
						{
							ActivateCommandButton(btnRotateBarrier);
							
							if(barrierMoveMode.isIncrementalMode)
								ActivateCommandButton(btnIncreaseBarrierSelection);
						}
					}
					
					if(e.assetId == eEntityAssetId.BBS_HERO_PORTAL)
					{
						ActivateCommandButton(btnSummonHero);
						ActivateCommandButton(btnUpgradeHero);
					}

					// Heroes are recognised by comparing AssetType with the enum's name as a
					// string.
					if(e.Dto.AssetType == eEntityTypeId.BTY_ARM_HERO.ToString())
					{
						ActivateCommandButton(btnHeroEquipSkill);
						HeroThrone selectedHero = (HeroThrone) e;

						if(selectedHero != null)
						{
							// In the IN_POSSESS state wake-up is offered, plus heal when health is
							// not full and the cost is at least 0; any other state offers sleep.
							if(selectedHero.GetHeroState() == HeroState.IN_POSSESS)
							{
								ActivateCommandButton(btnHeroWakeUp);
								if(!selectedHero.IsHeroFullHeath())
								{
									int instantHealCost = e.data.CalculateSpeedupCost(World.Instance.Clock.Ticks);
									instantHealCost = e.data.ApplySpeedupCostMultiplier(instantHealCost);
									if(instantHealCost >= 0)
									{
										ActivateCommandButton(btnHeroHeal);
										UIResourceLabel healLabel = btnHeroHeal.gameObject.GetComponent<UIResourceLabel>();
										if(healLabel != null)
										{
											healLabel.Set_ByCheckInv(eItemTypeId.ITY_CRYSTAL, instantHealCost);
										}
									}
								}
							}
							else
							{
								ActivateCommandButton(btnHeroSleep);
							}
							
							//Only if the Hero Portal is present we allow upgrading the hero
							if(World.Instance.CachedHeroPortal != null && (World.Instance.CachedHeroPortal.Dto.State != WorldEntityState.CONSTRUCTING)) 
							{
								ActivateCommandButton(btnUpgradeHero);
							}
						}
					}

					if(e.CanSell())
					{
						ActivateCommandButton(btnSell);
					}

					if(e.CanBoost())
					{
						ActivateCommandButton(btnBoost);

						// Binds the boost timer to this building so OnUIUpdate and later updates
						// read its boost.
						btnBoost.boostedBuilding = e;
						btnBoost.OnUIUpdate();
					}
					
					if(e.CanClear())
					{
						ShowClearButton(e);
					}

					if(e.HasAltMode())
					{
						ActivateCommandButton(btnSwitchModeCommand);
						ShowSwitchModeButton(e);
					}
					// Limited-ammo buildings always get their ammo labels set, but the reload
					// button only when ammo is below the max.
					if(!e.HasUnlimitedAmmo())
					{
						ShowReloadButton(e);
					}
				}
				break;
			// Locked buildings get only the unlock button. States not listed in this switch get
			// only info, if allowed.
			case WorldEntityState.LOCK:
				{
					ActivateCommandButton(btnUnlockCommand);
				}
				break;
		}

		UpdateActiveCommandButtons();
	}

	/// <summary>
	/// Cost of skipping from now to the next send time. The label turns red when the cost exceeds
	/// the crystals held.
	/// </summary>
	public void CalcRequestTroopsNowCost()
	{
		requestTroopsNowCrystal = CrystalHelper.CalculateRequestNowCost(World.Instance.Clock.Ticks, requestTroops.NextSendTime());
		InventoryDto inv = Player.Instance.UserState.Dto.Inventory;
		
		if (requestTroopsNowCrystal > inv.Crystal)
		{
			textRequestTroopsNowCost.SetSkinColor(UITextMeshShadow.SkinColor.Red);
		}
		else
		{
			textRequestTroopsNowCost.SetSkinColor(UITextMeshShadow.SkinColor.Null);
		}
		textRequestTroopsNowCost.SetText("" + requestTroopsNowCrystal);
	}

	/// <summary>
	/// The speedup cost with the building's multiplier applied, coloured red when unaffordable.
	/// Before the tutorial is complete the label reads "0".
	/// </summary>
	public void CalcFinishNowCost(BuildingEntity e)
	{
		int tempNowCrystal = e.data.CalculateSpeedupCost(World.Instance.Clock.Ticks);
		finishNowCrystal = e.data.ApplySpeedupCostMultiplier(tempNowCrystal);
		InventoryDto inv = Player.Instance.UserState.Dto.Inventory;
		
		if (finishNowCrystal > inv.Crystal)
		{
			textFinishNowCost.SetSkinColor(UITextMeshShadow.SkinColor.Red);
		}
		else
		{
			textFinishNowCost.SetSkinColor(UITextMeshShadow.SkinColor.Null);
		}
		if( Player.Instance.UserState.GetTutorialProgression() < (int)eTutorialStep.Complete ){
			textFinishNowCost.SetText("0");
		} else {
			textFinishNowCost.SetText("" + finishNowCrystal);
		}
	}

	/// <summary>
	/// Centres the visible buttons on 0.5, in buttonAlignList order. Four buttons start at 0.5 -
	/// 3×0.1×0.5 = 0.35 and sit at 0.35, 0.45, 0.55 and 0.65. Each gets a rising move delay of 0,
	/// 0.03, 0.06 s and so on. Every active aligned button must carry a UIMove here.
	/// </summary>
	void AlignActiveButtons()
	{
		int activeCount = 0;
		int totalActiveCount = 0;

		foreach(var b in buttonAlignList)
		{
			if (b.gameObject.activeSelf)
			{
				// Count the button active
				totalActiveCount++;				
			}
		}


		if (totalActiveCount == 0)
		{
			return;
		}

		exViewportPosition pos;
		float x = 0.5f - ((totalActiveCount - 1) * buttonAlignSpace * 0.5f);
		
		foreach(var b in buttonAlignList)
		{
			if (b.gameObject.activeSelf)
			{
				pos = b.gameObject.GetComponent<exViewportPosition>();
				if (pos != null)
					pos.x = x + (activeCount * buttonAlignSpace);
				
				// Show the buttons when the bubble is selected
				UIMove move = b.gameObject.GetComponent<UIMove>();
                // 계단식으로 창위치를 배치할때
                move.delayTime = activeCount * 0.03f;
				
				activeCount++;
			}
		}
	}
	
	/// <summary>
	/// Ignores duplicates. Call order doesn't affect layout, because AlignActiveButtons places
	/// buttons in buttonAlignList order.
	/// </summary>
	public void ActivateCommandButton(UIButton btn)
	{
		if(enabledCommandButtons.IndexOf(btn.gameObject) == -1)
		{
			enabledCommandButtons.Add(btn.gameObject);
		}
	}
	
	/// <summary>
	/// Does nothing when nothing is pending, and waits while any aligned button is still active.
	/// Otherwise it raises every pending button and aligns the row.
	/// </summary>
	void UpdateActiveCommandButtons()
	{
		if (enabledCommandButtons.Count == 0)
		{
			return;
		}
			
		foreach(var b in buttonAlignList)
		{
			if (b.gameObject.activeSelf)
			{
				// Cancel if the bubble it's active
				return;
			}
		}

		// Show the buttons when the bubble is selected
		foreach(var go in enabledCommandButtons)
		{
			UIMove move = go.GetComponent<UIMove>();
			if (move != null)
			{
				move.MoveUp();
			}
		}

		AlignActiveButtons();
		return;
	}	

	/// <summary>
	/// Only obstacles get the clear button, and the obstacle sets the button's icon itself.
	/// </summary>
	void ShowClearButton(BuildingEntity e)
	{
		Obstacle obs = e as Obstacle;
		if(null == obs) return;
		
		ActivateCommandButton(btnClear);
		obs.SetContextualIcon(btnClear);
	}

	/// <summary>
	/// With the default true the air icon shows; with false the ground icon shows. The two are
	/// exclusive.
	/// </summary>
	void SetIconModeSwitchAir(bool air = true)
	{
		iconSwitchModeAir.gameObject.SetActive(air);
		iconSwitchModeGround.gameObject.SetActive(!air);
	}	
	/// <summary>
	/// The label names the mode the switch leads to: the default flags while in alt mode, otherwise
	/// the alt flags. Ground plus air gives the combined label with the air icon, ground alone
	/// gives ground, and anything else, including no flags, gives air.
	/// </summary>
	void ShowSwitchModeButton(BuildingEntity e)
	{
		uint targetFlag = AltModeParamData.IsAltMode(e.Dto)?e.BattleProps.defaultTargetFlags : e.BattleProps.altTargetFlags;
		eLocalizationId modeNameLocId = eLocalizationId.MSG_NULL;
		//is switching to ground and air
		//ground and air is not possible, never investigate it
		if((targetFlag & EntityFlag.ground)!=0 && (targetFlag & EntityFlag.air)!=0)
		{
			modeNameLocId = eLocalizationId.MSG_GEN_BUTTON_ATTACK_MODE_AIR_AND_GROUND;
			SetIconModeSwitchAir();
		}else if((targetFlag & EntityFlag.ground)!=0)
		{
			modeNameLocId = eLocalizationId.MSG_GEN_BUTTON_ATTACK_MODE_GROUND;
			SetIconModeSwitchAir(false);
		}
		else
		{
			modeNameLocId = eLocalizationId.MSG_GEN_BUTTON_ATTACK_MODE_AIR;
			SetIconModeSwitchAir();
		}

		Localization loc = GameData.Instance.data.Localization;

		// If the button is hidden, it is switched on just for the text update and then off again,
		// so the label is already correct when the button later appears.
		if(!btnSwitchModeCommand.gameObject.activeSelf)
		{
			btnSwitchModeCommand.SetActive(true);
			switchModeLabel.SetText (loc.Get (modeNameLocId));
			btnSwitchModeCommand.SetActive(false);
		}else
		{
			switchModeLabel.SetText (loc.Get (modeNameLocId));
		}
	}

	/// <summary>
	/// At full ammo the labels are updated but the button is not added to the pending set.
	/// </summary>
	void ShowReloadButton(BuildingEntity e)
	{
		string leftAmmoMessage = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_AMMO_LEFT);
		string countString = e.AmmoCount.ToString();
		if(e.AmmoCount==e.MaxAmmoCount)
		{
			ammoCountLabel.SetText(string.Format(leftAmmoMessage, countString));
			ammoResourceLabel.Set_ByCheckInv(e.data.GetReloadPayType(), e.data.GetReloadCost());
			return;
		}
		
		ActivateCommandButton(btnReloadCommand);
		ammoCountLabel.SetText(string.Format(leftAmmoMessage, countString));
		ammoResourceLabel.Set_ByCheckInv(e.data.GetReloadPayType(), e.data.GetReloadCost());
	}

	/// <summary>
	/// Returns the selected entity in move or construct mode, otherwise null. Handlers call it
	/// again at each step of a confirmation chain, so a selection change in between is noticed.
	/// </summary>
	public BuildingEntity GetCurrentBuilding()
	{
		InputManager inputMgr = InputManager.Instance;
		InputModeBase mode =  inputMgr.modeGame.currMode;
	
		if(mode is InputGame_MoveEntity)
		{
			// Finish now : need not go to inputModeMove;			
			InputGame_MoveEntity input_move = (InputGame_MoveEntity) mode;
			return input_move.selectedEntity;
		}
		else if (mode is InputGame_ConstructEntity)
		{		
			InputGame_ConstructEntity input_construct = (InputGame_ConstructEntity) mode;
			return input_construct.selectedEntity;
		}

		return null;
	}

	/// <summary>
	/// Ignores clicks while the button is disabled. After collecting it requests a refresh and
	/// updates the collect label at once, without waiting for the timer.
	/// </summary>
	public void OnCollectCommand(UIButton sender)
	{
		if (!btnCollectCommand.IsEnable) return;
		
		BuildingEntity building = GetCurrentBuilding();
		if (building == null) return;
		
		building.Collect();
		Refresh();

		UpdateCommandButton();
	}

	/// <summary>
	/// Runs every frame. The remaining time is read as TimeSpan ticks of 100 ns; at 0 or below, the
	/// "none" text is written only if it isn't already shown.
	/// </summary>
	void UpdateImmunityTimer()
	{
		long left = Player.Instance.UserState.GetImmunityTicksLeft();

		if(left <= 0)
		{
			if(ImmunityTimer.GetText() != this.immunityNoneLabel)
			{
				ImmunityTimer.SetText(this.immunityNoneLabel);
			}
		}
		else
		{		
			ImmunityTimer.SetText(StringUtils.FormatTimeString(System.TimeSpan.FromTicks(left), string.Empty));
		}
	}
	
	/// <summary>
	/// Anonymous handlers can't be unsubscribed later. Each logs the localized text of the clicked
	/// button's own locId.
	/// </summary>
	void InitializeHudDescriptions()
	{
		foreach(var b in hudDescriptions)
		{
			b.evClick += delegate(UIButton sender) {
				UIStatic.Instance.logger.LogInfo(GameData.Instance.data.Localization.Get(sender.locId));
			};
		}
	}

	/// <summary>
	/// A null summary leaves everything unchanged. An empty title uses the default title; otherwise
	/// the title string must be an ePlayerTitleId name, or Enum.Parse throws. The frame image hides
	/// when its name isn't in the shop atlas, but the icon is set whatever index the lookup
	/// returns.
	/// </summary>
	public void UpdatePlayerName(PlayerSummaryDto summary)
	{
		if(summary == null) return;
		
		Localization loc = GameData.Instance.data.Localization;
		
		// player title
		ePlayerTitleId playerTitleId = ePlayerTitleId.TBS_DEFAULT_TITLE;
		if( !string.IsNullOrEmpty(summary.Title) )
		{
			playerTitleId = (ePlayerTitleId)System.Enum.Parse(typeof(ePlayerTitleId), summary.Title);
		}
		PlayerData playerData = GameData.Instance.data.PlayerData;
		TitleProperties titleData = playerData.GetTitleProperties(playerTitleId);
		string playerTitle = loc.Get(titleData.name);
		
		// player name/title
		playerName.SetActive(true);
		playerName.SetText(summary.Name);
		playerTitleText.SetActive(true);
		playerTitleText.SetText(playerTitle);
		
		if (!imgPlayerTitle.gameObject.activeSelf)
			imgPlayerTitle.gameObject.SetActive(true);
		int frameIndex = atlasShop.GetIndexByName(titleData.frameName);
		if(frameIndex != -1)
		{
			if (!imgPlayerTitle.gameObject.activeSelf)
				imgPlayerTitle.gameObject.SetActive(true);
			imgPlayerTitle.SetSprite(atlasShop, frameIndex, false);
		}
		else
		{
			imgPlayerTitle.gameObject.SetActive(false);
		}
		if (!iconPlayerTitle.gameObject.activeSelf)
			iconPlayerTitle.gameObject.SetActive(true);
		int iconIndex = atlasShop.GetIndexByName(titleData.iconName);
		iconPlayerTitle.SetSprite(atlasShop, iconIndex, false);
	}
	
	/// <summary>
	/// Finds a sepia material with the same texture in the clipping object's material list, or
	/// creates one and adds it to the list, so objects sharing a texture share one sepia material.
	/// Nothing happens when a component, renderer material or 2D texture is missing.
	/// </summary>
	public void SetSepiaToneClipping(GameObject clippingObject, GameObject gameObject)
	{
		exClipping exClippingObject = clippingObject.GetComponent<exClipping>();
		if(exClippingObject == null || gameObject == null) return;
		
		Material mat = gameObject.renderer.sharedMaterial;
		if(mat == null) return;
		
		Texture2D sourceTex = mat.mainTexture as Texture2D;
		if(sourceTex == null) return;
		
		Material sepiaMat = exClippingObject.clipMaterialList.Find (delegate(Material m) {
			return m.shader == sepiaShader && m.mainTexture == mat.mainTexture;
		});
		
		if(sepiaMat == null)
		{
			sepiaMat = new Material(sepiaShader);
			sepiaMat.mainTexture = sourceTex;
			exClippingObject.clipMaterialList.Add(sepiaMat);
		}
		
		gameObject.renderer.material = sepiaMat;
	}
	
	/// <summary>
	/// Acts only when the current material uses the sepia shader. It restores the clip material
	/// registered for the same texture in textureToClipMaterialTable.
	/// </summary>
	public void RemoveSepiaToneClipping(GameObject clippingObject, GameObject gameObject)
	{
		exClipping exClippingObject = clippingObject.GetComponent<exClipping>();
		if(exClippingObject == null || gameObject == null)  return;
		
		Material mat = gameObject.renderer.sharedMaterial;
		if(mat == null || mat.shader != sepiaShader) return;
		
		Texture2D sourceTex = mat.mainTexture as Texture2D;
		if(sourceTex != null)
		{
			Material restoreMat = exClippingObject.textureToClipMaterialTable[sourceTex];
			gameObject.renderer.material = restoreMat;
		}
	}
}
