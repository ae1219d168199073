/*
 * Drives the campaign attack screen: a scrolling map of node buttons, a difficulty mode selector,
 * a loot and trophy panel for the selected node, reset and daily countdowns, and the start of a
 * battle. Start wires the node and button clicks once. OnPreShow picks the opening mode and scroll
 * position. SetMapMode is the one path that rebuilds node availability, trophies and the daily
 * node. Update ticks the countdowns and pins an edge marker when the daily node is scrolled out of
 * view. Finding a match passes a maintenance gate, a gold dust check and an optional immunity
 * prompt before the battle loads.
 */
using UnityEngine;

using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UIAttackSelection : UIEntity
{
	public delegate void onShow();
	/// <summary>
	/// Invoked at the very end of OnPreShow, after the mode, scroll position, labels and timers are
	/// set, so listeners see the finished screen.
	/// </summary>
	public onShow OnShowNotify;
	
	/// <summary>
	/// Current difficulty mode, static so one value is shared by all instances and reset to
	/// LMT_NULL in each Awake. Its numeric value minus one indexes the per-mode StarCount and
	/// NextDailyMap arrays.
	/// </summary>
	public static eMapModeId MapMode { get;	private set; }

	public UIButton btnFindMatch;
	public UIButton btnCancel;
	public UIButton btnRating;
	public UIBorderToggleButton btnNormal;
	public UIBorderToggleButton btnHeroic;
	public UIBorderToggleButton btnLegendary;
	public UIRatingIcon ratingIcon; 
	public UIAttack_PVEMap scrollMap;
	public UITextMeshShadow rating;
	public UITextMeshShadow lootGold;
	public UITextMeshShadow lootEssence;
	public UITextMeshShadow lootREssence;
	public UITextMeshShadow matchCost;
	public UITextMeshShadow progress;
	public UITextMeshShadow rankingText;
	public UITreasureIcon treasure;
	public GameObject nextDailyLabel;
	public UITextMeshShadow nextDailyTimer;
	public UITextMeshShadow heroicResetTimer;
	public UITextMeshShadow legendaryResetTimer;
	public Camera guiCamera;
	public GameObject lootAvailable;
	public GameObject progressPanel;
	public UIAttack_PVEMap bgClickThru;
	public GameObject lastAttempted;
	/// <summary>
	/// EnableNodeInfo lights index 1 for one star, indexes 0 and 2 for two stars, and every entry
	/// for three, so at least three entries are needed.
	/// </summary>
	public GameObject[] trophyCount;
	
	public GameObject dailyNodeTemplate;
	/// <summary>
	/// Instance of dailyNodeTemplate, created lazily by HandleDailyMap and destroyed by SetMapMode
	/// before every rebuild; null while no daily map is placed.
	/// </summary>
	private GameObject dailyNode;
	/// <summary>
	/// When not LBS_NULL the screen runs in tutorial mode: nodes whose MapId is at or below this
	/// value are available, only this node can be selected, and finding a match is blocked.
	/// </summary>
	public eMapId tutorialMapFilter = eMapId.LBS_NULL;
	
	public GameObject dailyNodeHighlight;
	public UITextMeshShadow dailyNodeHighlightName;
	public GameObject dailyNodeHighlightArrow;
	public UITextMeshShadow dailyNodeHighlightNameLeft;
	public GameObject dailyNodeHighlightArrowLeft;
	
	public UIButton dailyNodeHighlightButton;
	

#region effective on start
	private GUIController guiControllerPVE = null;
#endregion
	
#region effective on show, cleared on hide
	private UIButtonPVEMapNode[]		btnMapNodes;
	private UIButtonPVEMapNode			selected;
	/// <summary>
	/// Local position of each node keyed by its progression Id, filled once in Start;
	/// HandleDailyMap places the daily node between two of these.
	/// </summary>
	private System.Collections.Generic.Dictionary<eMapId, Vector3>		nodePositions;
	
	
	private int							totalCleared;
	/// <summary>
	/// Seconds until the heroic and legendary resets, counted down by Update; a value of zero or
	/// below means that timer is hidden.
	/// </summary>
	private float							resetHeroicDuration;
	private float							resetLegendaryDuration;
	/// <summary>
	/// Format string for the reset timers, loaded in Preload; Update formats it with the remaining
	/// time, so Preload must have run before a timer counts down.
	/// </summary>
	string									resetInText;
#endregion
	
	
public override void Awake()
{
	base.Awake();
	
	MapMode = eMapModeId.LMT_NULL;
	// Created in Awake so it exists before Start adds the node positions.
	nodePositions = new System.Collections.Generic.Dictionary<eMapId, Vector3>();
}

	public void Preload()
	{
		scrollMap.LoadData();
		//add a text for resets
		resetInText = GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_LOOT_RESET_TEXT );
	}
	
	// Use this for initialization
public override void Start ()
{
	base.Start();
	
	Transform t = scrollMap.transform;
	// Node buttons are collected only once here, from whatever is under scrollMap at that moment;
	// GetMapNode, RefreshNodeLockState and OnPreShow all work from this array.
	btnMapNodes = t.GetComponentsInChildren<UIButtonPVEMapNode>();
	
	foreach (var node in btnMapNodes)
	{
		node.evClick += this.OnPVEMapClick;
		// Each node is looked up in ProgressionData by its GameObject name; Dictionary.Add throws
		// if two nodes resolve to the same Id.
		ProgressionData.LandBaseProperties prop = GameData.Instance.data.ProgressionData.Get(node.name);
		nodePositions.Add(prop.Id, node.transform.localPosition);
	}
	
	btnFindMatch.evClick += this.OnFindMatch;
	btnCancel.evClick += this.OnCancel;
	btnRating.evClick += this.OnOpenRating;
	
	// map mode buttons
	btnNormal.evClick += this.OnMapModeClick;	
	btnHeroic.evClick += this.OnMapModeClick;
	btnLegendary.evClick += this.OnMapModeClick;
	
	bgClickThru.evClick += this.OnBGClick;
	
	dailyNodeHighlightButton.evClick += this.GotoDaily;
	
	// All three mode toggles start off; SetMapMode later turns on exactly the one that matches the
	// mode.
	btnNormal.SetState(false);
	btnHeroic.SetState(false);
	btnLegendary.SetState(false);
}
	
	public void SetVisibleModeButtons(bool enable)
	{
		btnNormal.gameObject.SetActive(enable);
		btnHeroic.gameObject.SetActive(enable);
		btnLegendary.gameObject.SetActive(enable);	
	}
	
	
	/// <summary>
	/// Linear search over the nodes gathered in Start; returns null when no node has that MapId,
	/// and the daily node is never found because it is not in the array.
	/// </summary>
	public UIButtonPVEMapNode GetMapNode(eMapId mapId)
	{
		foreach (var node in btnMapNodes)
		{
			if (node.MapId == mapId)
			{
				return node;
			}
		}
		return null;
	}
	
	/// <summary>
	/// Places or hides the daily challenge node for the current mode. It is only called from
	/// RefreshNodeLockState, which SetMapMode reaches after destroying the previous daily node, so
	/// each run works on a fresh instance and subscribes its click handler once.
	/// </summary>
	private void HandleDailyMap()
	{
		PlayerDto playerDto = Player.Instance.UserState.Dto;
		// The per-mode arrays are indexed by the mode's numeric value minus one.
		int mapModeArrayIndex = (int)MapMode - 1; //0 based
		if (ProgressionDtoHelper.HasDailyMap(playerDto, GameData.Instance.data.ProgressionData, MapMode))
		{
			//remove main menu relevant highlight
			if (UIMain.Instance.btnAttackDailyNew.activeSelf)
			{
				// Showing a daily here clears the main menu's new-daily badge and its flag.
				GameData.Instance.hasDailyCheck = false;
				UIMain.Instance.btnAttackDailyNew.SetActive(false);
			}
			
			if ( dailyNode == null )
			{
				dailyNode = (GameObject) GameObject.Instantiate(dailyNodeTemplate, Vector3.zero, Quaternion.identity);
			}
			
			int index = eMapIdEnums.PVEEndIndex;
			string mapName = playerDto.Progression.NextDailyMap[mapModeArrayIndex];
			eMapId appearAfter = eMapId.LBS_NULL;
			// A missing or unrecognised appear-after name makes Enum.Parse throw, and the daily is
			// then anchored after the first PvE map instead.
			try{
				appearAfter = (eMapId)System.Enum.Parse(typeof(eMapId), playerDto.Progression.DailyMapAppearAfter[mapModeArrayIndex]);
			}
			catch (System.Exception e)
			{
				appearAfter = eMapId.LBS_NPC_PVE_001;
			}
			// NextDailyMap stores names with the LBS_ prefix, while ProgressionData is looked up
			// by the bare name, the same form Start uses for node names.
			ProgressionData.LandBaseProperties prop = GameData.Instance.data.ProgressionData.Get(mapName.Replace( "LBS_", string.Empty));
			
			string name = GameData.Instance.data.Localization.Get(prop.StringId);
			string daily = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_DAILY_CHALLENGE_TEXT);
			string s = string.Format(daily, name);
			
			dailyNodeHighlightName.SetText(s);
			dailyNodeHighlightNameLeft.SetText(s);
			dailyNodeHighlightButton.SetActive(true);
			
			
			// The anchor is clamped into the PvE range, at least one past its start index.
			index = Mathf.Clamp( (int)appearAfter, eMapIdEnums.PVEStartIndex + 1, eMapIdEnums.PVEEndIndex);
			eMapId predecessor = ProgressionDtoHelper.GetAnyPredecessor(appearAfter, playerDto.Progression, GameData.Instance.data.ProgressionData);
			
			Vector3 pos, pos2;
			// TryGetValue leaves Vector3.zero when a map has no recorded node. The daily node sits
			// halfway between the anchor and its predecessor, e.g. x 400 and x 200 give x 300.
			nodePositions.TryGetValue((eMapId)index, out pos);
			nodePositions.TryGetValue(predecessor, out pos2);
			Vector3 insertPos = (pos + pos2) * 0.5f;
			
			// Parented with the regular nodes so it scrolls and clamps with them; its name is the
			// bare map name, which OnPVEMapClick turns back into an eMapId by adding LBS_.
			dailyNode.transform.parent = btnMapNodes[0].transform.parent;
			dailyNode.transform.localPosition = insertPos;
			dailyNode.name = mapName.Replace( "LBS_", string.Empty);;
			UIButtonPVEMapNode button = dailyNode.GetComponent<UIButtonPVEMapNode>();
			// The daily is playable only once its predecessor has at least one star in the current
			// mode.
			button.Available = playerDto.Progression.Loot[(int)predecessor - eMapIdEnums.PVEStartIndex].StarCount[(int)MapMode-1] > 0;
			button.evClick += this.OnPVEMapClick;	
			button.SetDaily();
		}
		else
		{
			// Without a daily, the next-daily countdown is shown only when the second PvE map is
			// available in this mode; Update then drives it.
			bool available = ProgressionDtoHelper.IsAvailable(eMapId.LBS_NPC_PVE_002, MapMode, playerDto.Progression, GameData.Instance.data.ProgressionData);
			nextDailyTimer.SetActive(available);
			nextDailyLabel.SetActive(available);
			
			dailyNodeHighlightButton.SetActive(false);
		}
	}	
	
	public void OnOpenRating(object sender)
	{
		// Closes this screen the same way Cancel does before opening the rankings.
		OnCancel(sender);
		GUIController.Instance.Rankings.Show();
	}
	
	 private static bool hasEnteredMaintenance = false;

	/// <summary>
	/// Returns true when a match may start. With maintenance at time T: at T minus 10 minutes it
	/// returns true; at T minus 3 minutes the T minus 5 minutes cutoff has passed, so it latches,
	/// opens a popup with a 3 minute countdown and returns false. After T the latch keeps forcing
	/// the popup, with the countdown held at zero.
	/// </summary>
	public static bool CheckMaintenanceWarning()
	{
		long maintenanceTicks = Player.Instance.MaintenanceTicks;
	
		// hasEnteredMaintenance is static, so once set it latches for every instance and every
		// later call shows the popup, until no maintenance is reported (also after a reboot).
		if (maintenanceTicks == 0)
			hasEnteredMaintenance = false;
		// With no maintenance reported the value is zero, so any positive clock time passes this
		// test.
		if (World.Instance.Clock.Ticks > maintenanceTicks && !hasEnteredMaintenance)
		{
			return true;
		}
		else
		{
			long minActionAvailable = System.TimeSpan.FromMinutes(5).Ticks;
			long noNewActionTicks = maintenanceTicks - minActionAvailable;
			if (World.Instance.Clock.Ticks > noNewActionTicks || hasEnteredMaintenance)
			{// cant enter now/onward, server maintenance message
				hasEnteredMaintenance = true;

				string maintenanceTitle = GameData.Instance.data.Localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_ERROR_POP_UP_SERVER_MAINTENANCE_TITLE);
				string maintenanceText = GameData.Instance.data.Localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_MAINTENANCE_BEFORE_NO_RAID);
				long remaining = maintenanceTicks - World.Instance.Clock.Ticks;
				if (remaining < 0)
				{
					remaining = 0;
				}

				string maintenanceCountDown = StringUtils.FormatTimeString(System.TimeSpan.FromTicks(remaining));
				maintenanceText = string.Format(maintenanceText, maintenanceCountDown);

				// The popup only informs the player; its callback does nothing and the caller
				// stops.
				GUIController.Instance.ModalPopup.Open(
					maintenanceTitle,
					maintenanceText,
					delegate()
					{
					} //no-op
					);

				return false;
			}
		}


		return true;
	}

	/// <summary>
	/// Match flow: maintenance gate, then the tutorial block, then a gold dust check whose callback
	/// OnMatchCostCheck continues.
	/// </summary>
	public void OnFindMatch(object sender)
	{
		if(!CheckMaintenanceWarning())
		{
			return;
		}
		
		if (tutorialMapFilter != eMapId.LBS_NULL)
		{
			//simple hack for the tutorial
			UIStatic.Instance.logger.LogInfo(eLocalizationId.MSG_GEN_TUTORIAL_STEP17_01);
			return;
		}
	
		// The cost is read back from the label OnPreShow filled; int.Parse throws if that label
		// does not hold a number.
		int cost = int.Parse( matchCost.GetText() );
		UIMain.Instance.purchaser.Check(
			eItemTypeId.ITY_GOLD_DUST,
			cost,
			OnMatchCostCheck
			);
	}
	
	private static UIMessageBox.OnOKHandler ik;
	
	public void OnCancel(object sender)
	{
		// Undoes what OnPreShow set: shows the HUD again and releases the UI modal input lock.
		GUIController.Instance.SetVisibleAttackSelection(false);
		GUIController.Instance.SetVisibleHUD(true);
		UIMain.Instance.SetHudVisibility( true );
		InputManager.Instance.SetUIModalLock( false );
	}
	
	/// <summary>
	/// Reachable only through the daily highlight button, which HandleDailyMap activates only after
	/// dailyNode exists.
	/// </summary>
	void GotoDaily(UIButton sender)
	{
		Vector2 pos2 = Vector2.zero;
		// The scroll target is minus the node's x plus half the view width, e.g. node x 900 in a
		// 600 wide view gives -900 + 300 = -600. The scroll is animated over a third of a second,
		// then the node is selected as if clicked.
		pos2.x = -dailyNode.transform.localPosition.x + scrollMap.collider.bounds.size.x / 2;
		scrollMap.Goto( pos2, 0.333f );
		
		OnPVEMapClick(dailyNode.GetComponent<UIButtonPVEMapNode>()); 
	}
	
	void OnPreShow()
	{
		eMapModeId mm;
		// The mode that holds the next map to clear becomes the opening mode.
		eMapId nextToClear = ProgressionDtoHelper.GetNextToClear(Player.Instance.UserState.Dto.Progression, out mm);
		SetMapMode(mm);
		
		totalCleared = ProgressionDtoHelper.CountTotalTrophies(Player.Instance.UserState.Dto.Progression, mm) ;
		// we scroll to the new map if any, window on left
		
		Vector2 pos = Vector2.zero;
		// Indexes btnMapNodes by the eMapId value directly, so the child order under scrollMap
		// must follow the enum; it uses the same target formula as GotoDaily, applied instantly.
		pos.x = -btnMapNodes[(int)nextToClear].transform.localPosition.x + scrollMap.collider.bounds.size.x /2;
			
		scrollMap.Goto( pos );
		rating.SetText(Player.Instance.UserState.Summary.Rating.ToString());
		progress.SetText(string.Format("{0} / 150", totalCleared) );

		int towerLevel = World.Instance.TreeOfLife.Level;
		eItemTypeId ity;
		int cost;
		// If no cost is found, the label keeps its previous text, which OnFindMatch later parses.
		if (GameData.Instance.data.ProgressionData.GetMatchCost(towerLevel, out ity, out cost))
		{
			matchCost.SetText(cost.ToString());
		}
		
		ratingIcon.Set(Player.Instance.UserState.Dto.RatingReadOnly);
		EnableNodeInfo(false);
				
		UIMain.Instance.SetHudVisibility(false);
		// Hides the HUD and takes the modal input lock; OnCancel releases both.
		InputManager.Instance.SetUIModalLock( true );
		UIMain.Instance.UpdateInputGUIElements( null );
		
		//readjust the reset timers
		resetHeroicDuration = ProgressionDtoHelper.GetDurationToReset(Player.Instance.UserState.Dto.Progression, eMapModeId.LMT_HEROIC, World.Instance.Clock.Ticks);
		resetLegendaryDuration = ProgressionDtoHelper.GetDurationToReset(Player.Instance.UserState.Dto.Progression, eMapModeId.LMT_LEGENDARY, World.Instance.Clock.Ticks);
		// Timers are only switched on here; Update hides each one when it runs out.
		if (resetHeroicDuration > 0)
		{
			heroicResetTimer.gameObject.SetActive(true);
		}
		if (resetLegendaryDuration > 0)
		{
			legendaryResetTimer.gameObject.SetActive(true);
		}
		
		if (OnShowNotify != null)
		{
			OnShowNotify();
		}
	}
	
	/// <summary>
	/// Updates trophy count, availability and highlight of every node for MapMode, then handles the
	/// daily node. The tutorial path returns early and never calls HandleDailyMap.
	/// </summary>
	void RefreshNodeLockState()
	{
		//highlight selection already active
		ProgressionDto dto = Player.Instance.UserState.Dto.Progression;
		
		if (tutorialMapFilter != eMapId.LBS_NULL)
		{
			//simple hack for the tutorial, show only NPC 05
			foreach (var mapNode in btnMapNodes)
			{
				// Relies on eMapId order: every map numbered up to the filter is open regardless
				// of progress.
				mapNode.Available = (mapNode.MapId <= tutorialMapFilter);
				
				// Loot holds one entry per PvE map, indexed from PVEStartIndex.
				ProgressionNode pn = dto.Loot[(int)mapNode.MapId - eMapIdEnums.PVEStartIndex];
				mapNode.TrophyCount = pn.StarCount[(int)MapMode-1];
				
				mapNode.Highlight(false);
			}
			if (dailyNode != null)
				dailyNode.SetActive(false);
			
			return;
		}
		
		foreach (var mapNode in btnMapNodes)
		{
			ProgressionNode pn = dto.Loot[(int)mapNode.MapId - eMapIdEnums.PVEStartIndex];
			mapNode.TrophyCount = pn.StarCount[(int)MapMode-1];
			
			mapNode.Available = ProgressionDtoHelper.IsAvailable(mapNode.MapId, MapMode, dto, GameData.Instance.data.ProgressionData);
			
			// Only the current selection keeps its highlight after a refresh.
			if (mapNode != selected)
			{
				mapNode.Highlight(false);
			}
			else
			{
				mapNode.Highlight(true);
			}
		}
		
		HandleDailyMap();
	}
	
	void Update()
	{
		if (resetHeroicDuration > 0)
		{
			// Durations are in seconds and count down by frame time, not by the world clock.
			resetHeroicDuration -= Time.deltaTime;
			string s = string.Format(resetInText, StringUtils.FormatTimeString(System.TimeSpan.FromSeconds(resetHeroicDuration)));
			heroicResetTimer.SetText(s);
			if ( resetHeroicDuration <= 0)
			{
				heroicResetTimer.gameObject.SetActive(false);
			}
		}
		if (resetLegendaryDuration > 0)
		{
			resetLegendaryDuration -= Time.deltaTime;
			string s = string.Format(resetInText, StringUtils.FormatTimeString(System.TimeSpan.FromSeconds(resetLegendaryDuration)));
			legendaryResetTimer.SetText(s);
			if ( resetLegendaryDuration <= 0)
			{
				legendaryResetTimer.gameObject.SetActive(false);
			}
		}
		
		
		if (dailyNode != null )
		{
			// model coordinates to 2D screen coordinates
			// note that for a not so deep camera the original point generates weird result
			Vector3 p = guiCamera.WorldToScreenPoint(dailyNode.transform.position);
			// highlight and position activated, turn
			float eps = lootAvailable.activeSelf ? 1.0f / guiCamera.aspect * 0.375f * guiCamera.pixelWidth : 0;

			// While lootAvailable is shown, the left edge moves in by 0.375 * pixelWidth / aspect,
			// which is 0.375 of the pixel height, e.g. 405 pixels at 1920x1080. Only x is tested:
			// the marker shows when the node is right of the screen or left of that edge.
			if (p.x > Screen.width || p.x < eps )
			{
				if(!dailyNodeHighlight.activeSelf)
				{
					dailyNodeHighlight.SetActive(true);
				}
				
				Vector3 edgePos = Vector3.zero;
				// On the left the left-facing name and arrow are used, and the marker is pinned at
				// the edge and moved 100 world units inward; the right side mirrors this at
				// Screen.width.
				if (p.x < eps )
				{
					p.x = eps;
					
					dailyNodeHighlightName.SetActive(false);
					dailyNodeHighlightNameLeft.SetActive(true);
				
					dailyNodeHighlightArrow.SetActive(false);
					dailyNodeHighlightArrowLeft.SetActive(true);
					//increase 100 points, for scaled panel
					edgePos = guiCamera.ScreenToWorldPoint(p) + Vector3.right*100;
				}
				else
				{	
					dailyNodeHighlightName.SetActive(true);
					dailyNodeHighlightNameLeft.SetActive(false);
					
					dailyNodeHighlightArrow.SetActive(true);
					dailyNodeHighlightArrowLeft.SetActive(false);
					p.x = Screen.width;
					
					edgePos = guiCamera.ScreenToWorldPoint(p) + Vector3.left*100;
				}
				
				edgePos.z = -300;
				dailyNodeHighlight.transform.position = edgePos;
			}
			else
			{
				dailyNodeHighlight.SetActive(false);
			}
			
			// A placed daily node replaces the next-daily countdown.
			if (nextDailyTimer.gameObject.activeSelf)
			{
				nextDailyTimer.SetActive(false);
			}
			if (nextDailyLabel.activeSelf)
			{
				nextDailyLabel.SetActive(false);
			}
		}
		if (nextDailyTimer.gameObject.activeSelf)
		{
			if (!nextDailyLabel.activeSelf)
			{
				nextDailyLabel.SetActive(true);
			}
			// Both values are in ticks. When the difference reaches zero, the daily is resolved
			// and SetMapMode rebuilds the nodes; a daily placed by that rebuild hides this timer
			// on the next frame.
			long diff = Player.Instance.UserState.Dto.NextDailyMap - World.Instance.Clock.Ticks;
			nextDailyTimer.SetText(StringUtils.FormatTimeString(System.TimeSpan.FromTicks(diff)));

			if (diff <= 0)
			{//reset the daily
				ProgressionDtoHelper.ResolveDailyMap(World.Instance.Clock.Ticks, Player.Instance.UserState.Dto, GameData.Instance.data.ProgressionData);
				SetMapMode(MapMode);
			}
		}
	}
	
	/// <summary>
	/// Deducts the gold dust cost by adding a negative amount, clears
	/// PvPLoadGameState.excludedSummaryIds and loads the battle with default arguments. It is
	/// reached directly, or from the accept button of the immunity popup.
	/// </summary>
	void OnDialogImmunityResponse()
	{
		int cost = int.Parse( matchCost.GetText() );
		InventoryHelper.Add(Player.Instance.UserState.Dto.Id, Player.Instance.UserState.Dto.Inventory, Player.Instance.UserState.InventoryMax, eItemTypeId.ITY_GOLD_DUST, -cost, "OnMatchCostCheck", false, string.Empty, string.Empty);
		
		PvPLoadGameState.excludedSummaryIds.Clear();
		GameStateManager.Instance.LoadPvPTransition(
				"Battle",
				new BattleGameState(null,
				false, // isRevenge
				eMapId.LBS_NULL,
				eMapModeId.LMT_NULL,
				0, // dust
				0, // immunity
				-1 //tutorial step
				),
			false,
			string.Empty
			);
	}
	
	/// <summary>
	/// Declining the immunity prompt does nothing, so no dust is spent and no battle starts.
	/// </summary>
	void OnDialogImmunityResponseCancel()
	{
	}
	
	
	/// <summary>
	/// Continues only if the purchaser check passed; a player with immunity time left first gets an
	/// immunity removal prompt.
	/// </summary>
	void OnMatchCostCheck(bool isSuccess)
	{
		if (!isSuccess)
			return;
		
		// The dust is deducted only when the battle starts, after the immunity prompt is accepted.
		
		if (Player.Instance.UserState.GetImmunityTicksLeft() <= 0)
		{
			OnDialogImmunityResponse();
		}
		else
		{
			string title = GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_POPUP_IMMUNITY_REMOVAL_TITLE);
			string s = GameData.Instance.data.Localization.Get( eLocalizationId.MSG_GEN_POPUP_IMMUNITY_REMOVAL);
			GUIController.Instance.ModalPopup.Open(title, s, OnDialogImmunityResponse, OnDialogImmunityResponseCancel);
		}
	}
	
	/// <summary>
	/// Tapping the map background clears the selection and hides the loot panel.
	/// </summary>
	void OnBGClick(object sender)
	{
		//turn off lootable
		EnableNodeInfo(false);
		//turn off highlight
		if (selected != null)
		{
			selected.Highlight(false);
			selected = null;
		}
	}

	void OnPVEMapClick(object sender)
	{
		UIButtonPVEMapNode button = sender as UIButtonPVEMapNode;
		if (tutorialMapFilter != eMapId.LBS_NULL)
		{
			// In tutorial mode only the filter node can be selected; any other tap only repeats
			// the tutorial hint.
			if (button.MapId != tutorialMapFilter)
			{
				//simple hack for the tutorial
				//show the same as before.
				UIStatic.Instance.logger.LogInfo(eLocalizationId.MSG_GEN_TUTORIAL_STEP17_01);
				return;
			}
		}
		
		if (button == null)
		{
			UniversalLogger.LogWarning("Selected map node is of the wrong component button type!");
			return;
		}
		
		
		//unhighlight previous
		if (selected != null)
			selected.Highlight(false);
		
		selected = button;
		selected.Highlight(true);
		
		// The daily node is recognised by GameObject identity, since it is not in btnMapNodes.
		bool isDaily = (dailyNode == selected.gameObject);
			
		if (isDaily)
		{
			// An unavailable daily can still be selected and shows its loot, but the player is
			// told which node to clear first.
			if (!selected.Available)
			{
				PromptReasonNotAvailableDaily();
			}

			treasure.SetDaily();
		}
		else
		{
			treasure.Set(MapMode);
		}

		//show filled stars or not available
		eMapId mapId = (eMapId)System.Enum.Parse(typeof(eMapId), "LBS_" + selected.name);
		EnableNodeInfo(true, mapId);
	}
	
	/// <summary>
	/// Names the daily's predecessor and the current mode in an error log line.
	/// </summary>
	void PromptReasonNotAvailableDaily()
	{
		eMapId mapId = (eMapId)System.Enum.Parse(typeof(eMapId), "LBS_" + selected.name);
		
		eMapId predecessor = ProgressionDtoHelper.GetAnyPredecessor(mapId, Player.Instance.UserState.Dto.Progression, GameData.Instance.data.ProgressionData);
		ProgressionData.LandBaseProperties lbProp = GameData.Instance.data.ProgressionData.Get(predecessor);
		Localization loc = GameData.Instance.data.Localization;
		string nodeName = loc.Get(lbProp.StringId);
		string modeName = loc.Get(MapMode);
		string txt = loc.Get(eLocalizationId.MSG_GEN_CAMPAIGN_CLEAR_LAST_NODE_SWITCH_MODE);
		txt = string.Format(txt, nodeName, modeName);
		
		UIStatic.Instance.logger.LogError(txt);
	}
	/// <summary>
	/// Shows or hides the loot panel for mapId. Daily nodes count as zero stars, so no trophy
	/// lights and lastAttempted stays off.
	/// </summary>
	void EnableNodeInfo(bool enable, eMapId mapId = eMapId.LBS_NULL)
	{
		lootAvailable.SetActive(enable);
		
		bool isDailyNode = ProgressionDtoHelper.IsDailyMap(mapId);
		if (!enable)
		{
			return;
		}
		
		UpdateLootInfo(mapId);
		int stars = 0;
		if (!isDailyNode)
		{
			ProgressionDto dto  = Player.Instance.UserState.Dto.Progression;
			stars = ProgressionDtoHelper.GetStar(dto, mapId, MapMode);
		}
			
		foreach (var star in trophyCount)
		{
			star.SetActive(false);
		}
			
		// Any count other than 1 to 3, such as zero, leaves every trophy off.
		switch (stars)
		{
		case 1:
			trophyCount[1].SetActive(true);
			break;
		case 2:
			trophyCount[0].SetActive(true);
			trophyCount[2].SetActive(true);
			break;
		case 3:
			foreach (var star in trophyCount)
			{
				star.SetActive(true);
			}
			break;
		}

		if (!isDailyNode) //if the node is not a daily node, show last attempted the map
		{
			// For regular maps lastAttempted shows for any star count of zero or more; a negative
			// count hides it.
			lastAttempted.SetActive(enable && stars > -1);
		}
		else
		{
			lastAttempted.SetActive(false);
		}
	}
	
	/// <summary>
	/// The mode comes from the clicked button's GameObject name, which must match an eMapModeId
	/// member.
	/// </summary>
	void OnMapModeClick(object sender)
	{
		UIBorderToggleButton button = sender as UIBorderToggleButton;
		SetMapMode((eMapModeId)System.Enum.Parse(typeof(eMapModeId), button.name));
		ProgressionDto pDto = Player.Instance.UserState.Dto.Progression;
		
		if (MapMode == eMapModeId.LMT_HEROIC || MapMode == eMapModeId.LMT_LEGENDARY)
		{
			// Index of the last PvE map in Loot. StarCount at MapMode-2 is the entry one below the
			// current mode's; with no star there, a hint to clear the last node in that lower mode
			// is logged, but the switch has already happened.
			int index = eMapIdEnums.PVEEndIndex - eMapIdEnums.PVEStartIndex;
			if (pDto.Loot[index].StarCount[(int)MapMode-2] < 1) //this is much simpler to loop everything
			{
				ProgressionData.LandBaseProperties lbProp = 
					GameData.Instance.data.ProgressionData.Get((eMapId)eMapIdEnums.PVEEndIndex);
				Localization loc = GameData.Instance.data.Localization;
				string nodeName = loc.Get(lbProp.StringId);
				string modeName = loc.Get((eMapModeId)((int)MapMode - 1));
				string txt = loc.Get(eLocalizationId.MSG_GEN_CAMPAIGN_CLEAR_LAST_NODE_SWITCH_MODE);
				txt = string.Format(txt, nodeName, modeName);
				
				UIStatic.Instance.logger.LogError(txt);
			}
		}
	}
	
	/// <summary>
	/// The one path that changes mode: it sets the static MapMode and the toggles, recounts
	/// trophies, destroys the old daily node so RefreshNodeLockState builds a fresh one, then shows
	/// the selected node's info again.
	/// </summary>
	void SetMapMode(eMapModeId mode)
	{
		MapMode = mode;
		
		btnNormal.SetState(MapMode == eMapModeId.LMT_NORMAL);
		btnHeroic.SetState(MapMode == eMapModeId.LMT_HEROIC);
		btnLegendary.SetState(MapMode == eMapModeId.LMT_LEGENDARY);
		
		totalCleared = ProgressionDtoHelper.CountTotalTrophies(Player.Instance.UserState.Dto.Progression, mode);
		progress.SetText(string.Format("{0} / 150", totalCleared) );

		if (dailyNode != null)
		{
			GameObject.Destroy(dailyNode);
			dailyNode = null;
		}
	
		RefreshNodeLockState();
		
		if (selected != null)
		{
			bool showLoot = true;
			// A selected daily keeps its panel only if the new mode also has a daily.
			if (ProgressionDtoHelper.IsDailyMap(selected.MapId))
			{
				showLoot = ProgressionDtoHelper.HasDailyMap(Player.Instance.UserState.Dto, GameData.Instance.data.ProgressionData, MapMode);
			}
			EnableNodeInfo(showLoot, selected.MapId);
		}
	}
	
	/// <summary>
	/// Writes the helper's three counts to the three loot labels in the same order.
	/// </summary>
	void UpdateLootInfo(eMapId mapId)
	{
		int bronze, silver, gold;
		ProgressionDto pDto = Player.Instance.UserState.Dto.Progression;

		PlayerDtoHelper.GetProgressionLootAvailable(pDto, GameData.Instance.data.ProgressionData, mapId, 
			MapMode, out bronze, out silver, out gold);
		
		lootGold.SetText(bronze.ToString());
		lootEssence.SetText(silver.ToString());
		lootREssence.SetText(gold.ToString());
	}
}
