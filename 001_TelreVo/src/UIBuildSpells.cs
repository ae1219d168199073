/*
 * Drives the spell-building popup for one spell forge. Show clears isFading, locks other input,
 * loads the item panel and calls Refresh, which redraws the capacity title, the first four queued
 * spells, the tile states and the timers. OnUIUpdate re-runs UpdateTimer on each UI tick.
 * UpdateTimer also recomputes crystalAmount, the crystal price that OnBuildAll sends to the
 * purchaser check. Building all and cancelling a queued spell both change the local forge first,
 * and a SpellBuildCommandDto is queued at the current clock tick only if that local change
 * succeeds. The previous and next building buttons set isFading, and while it is set, remove
 * clicks are ignored.
 */
using System;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using UnityEngine;

public class UIBuildSpells : UIEntity
{
	/// <summary>
	/// The forge this popup shows. Refresh and OnBuildAll_Finish return early while it is null, but
	/// UpdateTimer, IsBuildAllAllowed and the removal confirmation read it without a check.
	/// </summary>
	public SpellForge spellForge
	{
		set;
		get;
	}

	public UIBuildSpells_Panel	spellsPanel;
	public UIButton				backButton;
	public UIButton				buildAll;
	public UIResourceLabel		buildAllResource;

	public UIProgressBar		firstSpellTimerPB;
	public UITextMeshShadow		firstSpellTimerText;
	public UITextMeshShadow		title;
	public TextMesh				titleDesc;
	public UITextMeshShadow		readyDesc;

	public UITextMeshShadow		totalTrainingTimerText;
	public UITextMeshShadow		boostText;
	public TextMesh				tipDesc;

	/// <summary>
	/// Number of queue slots shown. BuildQueue entries past the fourth get no icon and cannot be
	/// cancelled from this popup.
	/// </summary>
	public const int			inProgressCount = 4;
	/// <summary>
	/// Slot i mirrors BuildQueue[i]. OnSpellRemoveClick_OK relies on this index match to find which
	/// queue entry to cancel.
	/// </summary>
	public UIUnitDeployedIcon[] inProgressSpells = new UIUnitDeployedIcon[inProgressCount];

	public UIButton preBuilding;
	public UIButton nextBuilding;

	/// <summary>
	/// Crystal price to finish the whole queue. UpdateTimer recomputes it on every run and sets it
	/// to 0 when the queue is empty or storage is full.
	/// </summary>
	int crystalAmount;
	/// <summary>
	/// Set when switching to another training building and cleared only by Show. While it is set,
	/// remove clicks and their confirmations do nothing.
	/// </summary>
	bool isFading;
	/// <summary>
	/// Slot picked in OnSpellRemoveClick and kept until the confirmation callback compares it
	/// against the slots.
	/// </summary>
	UIUnitDeployedIcon	spellToCancel;
	/// <summary>
	/// Remove buttons cached in Start in slot order, so the building-switch handlers can release
	/// any press still held.
	/// </summary>
	private UIRepeatButton[]	removeButtons	= new UIRepeatButton[inProgressCount];

	public override string debugName() {
		return "UIBuildSpells";
	}

	public override void Start()
	{
		base.Start();

		backButton.evClick += OnBackClick;
		buildAll.evClick += OnBuildAll;
		preBuilding.evClick += OnPreBuildingClick;
		nextBuilding.evClick += OnNextBuildingClick;

		for (int i = 0; i < inProgressCount; ++i)
		{
			// Every slot needs a child named item_remove_btn carrying a UIRepeatButton; otherwise
			// Start throws here.
			GameObject removeBtn = inProgressSpells[i].transform.FindChild("item_remove_btn").gameObject;
			UIRepeatButton removeButton = removeBtn.GetComponent<UIRepeatButton>();

			// Hooked to evRepeat, so holding the button fires the handler again and again. The
			// isFading and active-slot checks guard these repeats.
			removeButton.evRepeat += OnSpellRemoveClick;
			removeButtons[i] = removeButton;
		}
	}

	public void Show()
	{
		isFading = false;
		SetActive(true);

		// The modal lock keeps input from reaching whatever lies behind the popup. Close releases
		// it and sets cacheUI back to true.
		InputManager.Instance.SetUIModalLock(true);
		InputManager.Instance.modeGUI.cacheUI = false;

		// LoadData creates the tiles only on the first call, and Refresh then updates them.
		spellsPanel.LoadData();
		Refresh();
	}

	public void OnBuildAll(object sender)
	{
		// Refused when ready plus queued spells exceed queue plus storage capacity. UpdateTimer
		// greys out the price using the same test.
		if( IsBuildAllAllowed() == false )
		{
			return;
		}
		// Charges the crystalAmount from the latest UpdateTimer run; the purchaser reports the
		// outcome to OnBuildAll_Finish.
		UIMain.Instance.purchaser.Check(eItemTypeId.ITY_CRYSTAL, crystalAmount, OnBuildAll_Finish);
	}

	public void OnBuildAll_Finish(bool isSuccess)
	{
		if (spellForge == null)
			return;
		
		if( isSuccess == false )
		{
			return;
		}

		// The completion is applied to the local forge first, and the server command goes out only
		// if this returns true.
		if( spellForge.FinishBuildingAll() == false )
		{
			return;
		}

		
		World world = World.Instance;
		long targetTicks = world.Clock.Ticks;
		// Uses eSpellId.COUNT in place of a single spell id, with the cancel flag false, at the
		// same tick as the local finish.
		var command = new SpellBuildCommandDto(spellForge.Dto.Id, eSpellId.COUNT.ToString(), false);
		world.QueueCommand(command, targetTicks);

		UIMain.Instance.Refresh();
	}

	public void OnSpellRemoveClick(UIButton sender)
	{
		if (isFading)
			return;
		
		if( sender == null )
		{
			return;
		}

		// The remove button sits under its slot icon, so the parent is the slot whose spell would
		// be cancelled. Hidden slots are skipped.
		GameObject go = sender.transform.parent.gameObject;
		if( go.activeSelf == false )
		{
			return;
		}

		spellToCancel = sender.transform.parent.GetComponent<UIUnitDeployedIcon>();
		if (spellToCancel != null)
		{
			string messageTitle = String.Empty;
			string messageContent = String.Empty;

			Localization loc = GameData.Instance.data.Localization;

			eLocalizationId headerId = eLocalizationId.MSG_NULL;
			eLocalizationId contentId = eLocalizationId.MSG_NULL;

			headerId = eLocalizationId.MSG_GEN_POPUP_HEADER_ABOUT_TO_CANCEL_SPELL;
			contentId = eLocalizationId.MSG_GEN_POPUP_ABOUT_TO_CANCEL_SPELL;
			


			messageTitle = loc.Get(headerId);
			// The content text is formatted with the cancel refund percentage from GameDefinitions
			// as its first argument.
			messageContent = string.Format(loc.Get(contentId),GameDefinitions.DEF_BUILD_SPELLORB_CANCEL_RETURN_PERCENT);

			// Only an OK callback is passed, so dismissing the box cancels nothing.
			UIMain.Instance.messageBox.Open(messageTitle, messageContent, OnSpellRemoveClick_OK, null, null, string.Empty, string.Empty);
		}
	}

	void OnSpellRemoveClick_OK()
	{
		if (isFading)
			return;
		
		SpellForgeParamData pd = spellForge.GetParamData();
		// Bounded by both the slot count and the queue length, so a slot past the end of the queue
		// never matches.
		for (int i = 0; i < inProgressCount && i < pd.BuildQueue.Count; ++i)
		{
			if (spellToCancel == inProgressSpells[i])
			{
				eSpellId spellId = pd.BuildQueue[i].Id;
				// Removes the spell from the local queue at the current tick. The cancel command
				// (flag true) is queued only on success, but the slots are redrawn either way.
				bool rtn = spellForge.RemoveSpell(spellId, World.Instance.Clock.Ticks);
				if(rtn)
				{
					SpellBuildCommandDto req = new SpellBuildCommandDto(spellForge.Dto.Id, spellId.ToString(), true);
					World.Instance.QueueCommand(req, World.Instance.Clock.Ticks);
				}
				UpdateInProgressSpells(pd);
				break;
			}
		}
	}

	public void Refresh()
	{
		if (spellForge == null)
			return;
		
		// The arrows for cycling between buildings appear only when more than one training
		// building is available.
		if( World.Instance.AvailableTrainingBuilingNum > 1 )
		{
			preBuilding.SetActive(true);
			nextBuilding.SetActive(true);
		}
		else
		{
			preBuilding.SetActive(false);
			nextBuilding.SetActive(false);
		}

		SpellForgeParamData pd = spellForge.GetParamData();
		if( pd == null )
		{
			return;
		}

		// Ready spells are those in the player's inventory, and spellCount adds the queued ones.
		// Example: 3 ready, 2 queued and capacities 4 + 4 give a title of 5/8.
		int spellCountReady	= InventoryHelper.GetTotalSpellCount(spellForge.data.player.Inventory);
		int spellCount		= spellCountReady + pd.GetTotalSpellsInQueue();
		int spellLimit		= spellForge.data.GetQueueCapacity() + spellForge.data.GetStorageCapacity();

		Localization loc = GameData.Instance.data.Localization;
		string titleString = string.Format(loc.Get(eLocalizationId.MSG_GEN_POPUP_FORGE_TITLE), spellCount, spellLimit);
		title.SetText(titleString);

		if( pd.GetTotalSpellsInQueue() > 0 )
		{
			titleDesc.gameObject.SetActive(true);
			titleDesc.text = string.Empty;
		}
		else
		{
			titleDesc.gameObject.SetActive(false);
		}
		
		UpdateInProgressSpells(pd);
		UpdateTimer();

		// isFull comes from the forge, while storage-full compares only ready spells with the
		// combined limit. Tiles use the first to block building and the second to tint their count
		// red.
		bool isFull				= spellForge.IsFull();
		bool isSpellStorageFull = spellCountReady >= spellLimit;
		spellsPanel.UpdateSpell(isFull, isSpellStorageFull);

		
		string readyDescString	= string.Format(loc.Get(eLocalizationId.MSG_GEN_SPELLS_INSIDE), spellCountReady, spellLimit);
		readyDesc.SetText(readyDescString);

		eLocalizationId localizationId = eLocalizationId.MSG_GEN_TIP_SPELL_FORGE;
		if (isFull)
		{
			localizationId = eLocalizationId.MSG_GEN_CREATE_SPELL_STORAGE_FULL_INFO;
		}

		string tipString		= loc.Get(localizationId);
		tipDesc.text			= tipString;
	}

	public void UpdateInProgressSpells(SpellForgeParamData pd)
	{
		// Slots past the queue length are hidden. Each shown slot gets its entry's spell id, that
		// entry's count and the player's researched level for the spell.
		for (int i = 0; i < inProgressCount; i++)
		{
			if (i < pd.BuildQueue.Count)
			{
				inProgressSpells[i].gameObject.SetActive(true);
				eSpellId id = pd.BuildQueue[i].Id;
				int	level = ResearchHelper.GetAvailableSpellLevel(id, Player.Instance.MapState.Dto.Inventory.ResearchState);
				inProgressSpells[i].SetOrb(id, pd.BuildQueue[i].Count, level);
			}
			else
			{
				inProgressSpells[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Runs from Refresh and from every OnUIUpdate. It resets the tick interval to one second
	/// unless a boost shortens it.
	/// </summary>
	void UpdateTimer()
	{
		var loc					= GameData.Instance.data.Localization;
		uiUpdateInterval		= 1;

		SpellForgeParamData pd	= spellForge.GetParamData();
		int spellCountReady		= InventoryHelper.GetTotalSpellCount(spellForge.data.player.Inventory);
		int spellLimit			= spellForge.data.GetQueueCapacity() + spellForge.data.GetStorageCapacity();

		bool isSpellStorageFull = spellCountReady >= spellLimit;

		// Default layout puts the total timer at x 300 in white. The storage-full branch moves it
		// to x 0 and turns it red.
		Vector3 tempPosition		= totalTrainingTimerText.transform.localPosition;
		tempPosition.x				= 300f;
		totalTrainingTimerText.transform.localPosition = tempPosition;
		totalTrainingTimerText.SetSkinColor(UITextMeshShadow.SkinColor.White);

		// With an empty queue or full storage there is nothing to time or finish, so the
		// first-spell timer and the build-all button are hidden.
		if (pd.BuildQueue.Count == 0 || isSpellStorageFull)
		{
			firstSpellTimerText.transform.parent.gameObject.SetActive(false);
			if (isSpellStorageFull)
			{
				tempPosition		= totalTrainingTimerText.transform.localPosition;
				tempPosition.x		= 0f;
				totalTrainingTimerText.transform.localPosition = tempPosition;
				totalTrainingTimerText.SetSkinColor(UITextMeshShadow.SkinColor.Red);
				totalTrainingTimerText.gameObject.SetActive(true);
				// The forge name key is "MSG_NAME_" followed by the forge's asset id.
				string spellName	= loc.Get("MSG_NAME_" + spellForge.assetId);
				string messageText	= string.Format(loc.Get(eLocalizationId.MSG_GEN_CREATE_SPELL_STORAGE_FULL), spellName);
				totalTrainingTimerText.SetText(messageText);
			}
			else
			{
				totalTrainingTimerText.gameObject.SetActive(false);
			}

			buildAll.transform.parent.gameObject.SetActive(false);
			crystalAmount = 0;

			if (boostText.gameObject.activeSelf)
			{
				boostText.gameObject.SetActive(false);
			}
		}
		else
		{
			float firstTotalTime		= spellForge.GetFirstSpellTrainingTime(pd);

			firstSpellTimerText.transform.parent.gameObject.SetActive(true);
			totalTrainingTimerText.gameObject.SetActive(true);

			// Seconds left on the first spell and on the whole queue, both measured from the
			// current clock tick.
			float totalSecond			= pd.GetFirstSpellTrainingLeftTime(World.Instance.Clock.Ticks);
			float totalSecond2			= pd.GetQueueSpellsTrainingLeftTime(World.Instance.Clock.Ticks, true);

			float trainBoostMultiplier	= pd.GetFirstSpellBoostMultiplier();
			if (trainBoostMultiplier > 1)
			{
				boostText.gameObject.SetActive(true);
				boostText.SetText(loc.Get(eLocalizationId.MSG_GEN_PUNC_ASTERIX) + " " + loc.Get(eLocalizationId.MSG_GEN_BTN_BOOST) + " " + loc.Get(eLocalizationId.MSG_GEN_PUNC_ASTERIX));
				// A boost makes the timer tick faster; for example, a multiplier of 2 gives an
				// update every 0.5 s.
				uiUpdateInterval = 1 / trainBoostMultiplier;
			}
			else if (boostText.gameObject.activeSelf)
			{
				boostText.gameObject.SetActive(false);
			}

			TimeSpan timespan2			= TimeSpan.FromSeconds(totalSecond2);
			string str2					= StringUtils.FormatTimeString(timespan2);
			totalTrainingTimerText.SetText(str2);

			// The shown first-spell time is the remaining seconds times the multiplier. The bar
			// runs from 0 to 100; for example, 15 s left of 60 s gives (1 - 0.25) * 100 = 75.
			firstSpellTimerText.SetText(StringUtils.FormatTimeString(TimeSpan.FromSeconds(totalSecond * trainBoostMultiplier)));
			firstSpellTimerPB.value		= (1f - Mathf.Clamp01(totalSecond / firstTotalTime)) * 100f;

			// The price comes from the queue's remaining time in TimeSpan ticks (100 ns each) and
			// is then adjusted by the forge's speedup multiplier.
			crystalAmount = CrystalHelper.CalculateSpeedupCost(0, timespan2.Ticks);

			crystalAmount = spellForge.data.ApplySpeedupCostMultiplier(crystalAmount);

			var color = UIResourceLabel.State.s_Normal;
			// Shown as not-enough-resource when removing this many crystals fails the inventory
			// check. A refused build-all overrides this with the disabled state.
			if (spellForge.data.CanAdd(eItemTypeId.ITY_CRYSTAL, -crystalAmount, Player.Instance.UserState.InventoryMax) == false)
			{
				color = UIResourceLabel.State.s_NotEnoughtResource;
			}

			buildAll.transform.parent.gameObject.SetActive(true);
			if ( IsBuildAllAllowed() == false )
			{
				color = UIResourceLabel.State.s_Disable;
			}
			buildAllResource.Set(eItemTypeId.ITY_CRYSTAL, crystalAmount, color);
		}
	}

	protected bool IsBuildAllAllowed()
	{
		int spellCountReady	= InventoryHelper.GetTotalSpellCount(spellForge.data.player.Inventory);
		int spellLimit		= spellForge.data.GetQueueCapacity() + spellForge.data.GetStorageCapacity();

		SpellForgeParamData	data		= spellForge.GetParamData();
		int					spellCount	= data.GetTotalSpellsInQueue();

		// Example: 6 ready plus 3 queued against a limit of 8 gives false.
		return (spellCount + spellCountReady <= spellLimit);
	}

	public override void OnUIUpdate()
	{
		base.OnUIUpdate();

		UpdateTimer();
	}
	
	public void OnBackClick(object sender)
	{
		Close();
	}

	/// <summary>
	/// Undoes Show's input lock and makes the main UI visible again.
	/// </summary>
	public void Close()
	{
		InputManager.Instance.SetUIModalLock(false);
		InputManager.Instance.modeGUI.cacheUI = true;
		gameObject.SetActive(false);

		UIMain.Instance.gameObject.SetActive(true);
	}

	public void OnPreBuildingClick(UIButton sender)
	{
		if (isFading)
			return;
		
		// Releasing every held remove button before switching stops repeat events from reaching
		// the next forge. The flag passed is true for previous and false for next.
		isFading = true;
		for (int i = 0; i < inProgressCount; ++i)
		{
			removeButtons[i].ForceOnUp();
		}
		
		UIMain.Instance.GoToNextTrainingBuilding(spellForge, true);
	}

	public void OnNextBuildingClick(UIButton sender)
	{
		if (isFading)
			return;
		
		isFading = true;
		for (int i = 0; i < inProgressCount; ++i)
		{
			removeButtons[i].ForceOnUp();
		}
		
		UIMain.Instance.GoToNextTrainingBuilding(spellForge, false);
	}
}
