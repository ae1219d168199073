/*
 * Shows the upgrade or rebuild popup for one building and starts the upgrade once it is confirmed.
 * Show takes the modal input lock, stores the entity and calls Refresh. Refresh reads the next
 * level's data to fill the title, build time, price button, stat bars, defense labels, description
 * and unlock previews, stacking the variable-height blocks downward through the shared yOffset.
 * The upgrade button runs two asynchronous checks in order: the fairy checker, then the purchaser
 * for the next level's price. Only when both succeed does OnResourceCheck_Finish start the upgrade
 * locally, queue the command to the world and close the popup, which releases the input lock.
 */
using UnityEngine;
using System;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UIUpgrade : UIEntity
{
	// component
	public UIButton btnClose;
	public UIResourceButton btnResource;
	public UITextMeshShadow textName;
	public UITextMeshShadow textNote;
	public UITextMeshShadow textTitle;
	public UITextMeshShadow textTime;
	public exSpriteBorder buttonGroup;
	public UIInfo_PropImg mainImgae;

	public UIUpgradeBar bar;
	public GameObject barGroup;
	public exAtlas atlasGUI;

	public UIUpgradeUnlockPanel unlockPanel;

	public UIInfo_PropImgGroup unlockHeroPanel;

	public UIUnitDeployedIcon unlockUnit;
	public UITextMeshShadow unlockDesc;

	/// <summary>
	/// Set by Refresh from the next level's unlock requirements; OnUpgrade ignores clicks while it
	/// is false.
	/// </summary>
	private bool canUnlock = false;
	
	/// <summary>
	/// Null until Show; both check callbacks return early while it is null.
	/// </summary>
	private BuildingEntity entity = null;

	/// <summary>
	/// Vertical cursor for the next stacked block: ClearBars resets it to the template bar's y,
	/// each bar moves it down 130, and the defense labels move it further before the rebuild
	/// description is placed.
	/// </summary>
	float yOffset = 0;

	public UIInfo_PropLabelGroup labelGroup;
	public UITextMeshShadow descText;

	private void ClearBars()
	{
		// The cursor is reset before the old clones are destroyed, so the first new bar lands at
		// the template's own position.
		yOffset = bar.transform.localPosition.y;

		// Destroys every clone under barGroup but keeps the template bar, which AddBar copies.
		foreach (Transform children in barGroup.transform)
			if (children.gameObject != bar.gameObject)
				Destroy(children.gameObject);
	}

	/// <summary>
	/// Clones the template bar at the cursor and fills two overlaid progress bars as percentages of
	/// max: pbCurr for the current value, pbNext for the value after the upgrade.
	/// </summary>
	private void AddBar(float curr, float next, float max, string iconName, eLocalizationId name)
	{
		var obj = Instantiate(bar.gameObject) as GameObject;
		obj.SetActive(true);
		obj.name = "UIUpgradeBar_" + name.ToString();
		var pos = bar.gameObject.transform.localPosition;
		obj.transform.parent = barGroup.transform;
		pos.y = yOffset;
		obj.transform.localPosition = pos;

		// Each bar takes 130 units, so bars stack downward in the order they are added.
		yOffset -= 130;

		var uiBar = obj.GetComponent<UIUpgradeBar>();
		if (uiBar == null) return;

		var currMask = curr / max * 100;
		var nextMask = next / max * 100;
		// Unless both values already equal max, next is kept at least 3 points ahead of current so
		// the gain stays visible, capped at 100 with current held to at most 97. Example: curr 99,
		// next 100, max 100 gives 99 and 103, clamped to 97 and 100.
		if (curr != max || next != max)//special case
		{
			if (nextMask - currMask < 3)
				nextMask += 3;
			if (nextMask >= 100)
			{
				nextMask = 100;

				if (currMask > 97)
					currMask = 97;
			}
		}

		uiBar.pbCurr.value = currMask;
		uiBar.pbNext.value = nextMask;

		var localization = GameData.Instance.data.Localization;

		// Both values are truncated before subtracting: curr 1200.7 and next 1500.2 show as "1200
		// ( +300 )". Only a negative change drops the plus sign, so no change shows as +0.
		int deltaValue = (int)next - (int)curr;
		string valueText = string.Empty + (int)curr + " ( " + (deltaValue < 0 ? string.Empty : "+") + deltaValue + " )";

		uiBar.text.SetText(string.Format(localization.Get(name), valueText));
		
		// An icon name missing from the atlas hides the icon instead of setting a sprite.
		var idx = atlasGUI.GetIndexByName(iconName);
		if (idx >= 0)
			uiBar.icon.SetSprite(atlasGUI, idx, true);
		else
			uiBar.icon.enabled = false;
	}

	/// <summary>
	/// Maps a produced resource to its production-rate icon; any other type gives an empty string,
	/// and SetBars then adds no production bar.
	/// </summary>
	private string GetIcon(eItemTypeId type)
	{
		switch (type)
		{
			case eItemTypeId.ITY_GOLD_DUST:			return "Menu_GenericStatsIcon_GoldCapacity";
			case eItemTypeId.ITY_ESSENCE:			return "Menu_GenericStatsIcon_EssenceCapacity";
			case eItemTypeId.ITY_RAINBOWESSENCE:	return "Menu_GenericStatsIcon_RainbowEssenceCapacity";
			default:
				return string.Empty;
		}
	}

	// check event
	public void OnFairyCheck_Finish(bool isSuccess)
	{
		// First callback after OnUpgrade; on success it passes the next level's price to the
		// purchaser, whose result arrives in OnResourceCheck_Finish.
		if (entity == null)
			return;

		if (isSuccess == false)
			return;

		// The price is read at callback time from the entity's current level.
		var prop = entity.data.GetBuildingLevelProp(entity.Level + 1);
		if (prop == null) return;

		UIMain.Instance.purchaser.Check(prop.PayType, prop.PayAmt, OnResourceCheck_Finish);
	}

	public void OnResourceCheck_Finish(bool isSuccess)
	{
		// Last step of the check chain: the upgrade is started locally first and only then queued
		// as a command.
		if (entity == null)
			return;

		if (isSuccess == false)
			return;

		var world = World.Instance;
		// One tick value is used for both the local start and the queued command, so both carry
		// the same start time.
		var ticks = world.Clock.Ticks;

		// If the entity refuses to start, nothing is queued and the popup stays open.
		var beginUpgrade = entity.OnStartUpgrade(ticks);
		if (beginUpgrade == false)
		{
			UniversalLogger.LogWarning("OnStartUpgrade return false");
			return;
		}

		entity.OnEventChanged();

		UIMain.Instance.Refresh();
		
		// Flurry log
		Connection.SendFlurryEvent(typeof(BuildingUpgradeCommandDto).Name, "AssetId", entity.Dto.AssetId);

		var request = new BuildingUpgradeCommandDto(entity.Dto.Id);
		world.QueueCommand(request, ticks);

		UIMain.Instance.mission.CheckAllType(PlayerMissionTypeId.PAT_BUILD_ENHANCE_STRUCTURE_START);

		//! change to selection mode
		var mode = InputManager.Instance.modeGame.currMode;
		// When the game input is in move mode, its selected entity is passed to OnSelectBuilding
		// before the popup closes.
		var select = mode as InputGame_MoveEntity;
		if (select != null)
			UIMain.Instance.OnSelectBuilding(select.selectedEntity);

		Close();
	}

	public override string debugName() { return "UIUpgrade"; }

	// Use this for initialization
	public override void Start()
	{
		// Handlers are added once here; Show and Refresh only change the content.
		base.Start();
		btnResource.evClick += OnUpgrade;
		btnClose.evClick += OnClose;
	}

	public void Close()
	{
		// Every close path comes through here, so the modal lock taken in Show is always released.
		InputManager.Instance.SetUIModalLock(false);

		SetActive(false);
	}

	public void OnClose(UIButton sender)
	{
		Close();
	}

	public void Show(BuildingEntity entity)
	{
		InputManager.Instance.SetUIModalLock(true);

		SetActive(true);

		// The entity must be set before Refresh, which reads it without a null check.
		this.entity = entity;

		Refresh();
	}

	public void Refresh()
	{
		// Rebuilds the whole popup from the entity and its next level; with no data for the next
		// level it closes the popup instead.
		var localization = GameData.Instance.data.Localization;

		var thisLv = entity.Level;
		var nextLv = thisLv + 1;

		var prop = entity.data.GetBuildingLevelProp(nextLv);
		if (prop == null)
		{
			Close();
			return;
		}

		// The default title is formatted with the next level number; a building in REFURBISH state
		// gets the rebuild title with its name instead.
		string title = string.Format(localization.Get(eLocalizationId.MSG_GEN_POPUP_UPGRADE_TITLE ), (nextLv));

		var buildingProps = entity.data.GetBuildingProp();
		var nameLocalized = localization.Get(buildingProps.Name);

		textName.SetText(nameLocalized);

		if (entity.Dto.State == WorldEntityState.REFURBISH)
		{
			title = string.Format(localization.Get(eLocalizationId.MSG_GEN_POPUP_REBUILD_TITLE), nameLocalized);
		}

		textTitle.SetText(title);

		// The time row's parent is hidden when the next level takes 0 seconds or less to build.
		if (prop.TotalBuildTimeSecs > 0)
		{
			textTime.transform.parent.gameObject.SetActive(true);
			var ts = System.TimeSpan.FromSeconds(prop.TotalBuildTimeSecs);
			textTime.SetText(StringUtils.FormatTimeString(ts, string.Empty));
		}
		else
		{
			textTime.transform.parent.gameObject.SetActive(false);
		}

		var status = UIResourceLabel.State.s_Normal;
		var color = Color.white;

		// With requirements met the note is hidden and the price is tested against the inventory
		// by passing the negated cost to CanAdd; failing that test marks the button as short of
		// resources.
		canUnlock = entity.data.CanUnlock(prop);
		if (canUnlock)
		{
			textNote.gameObject.SetActive(false);

			var data = Player.Instance.UserState.Dto;
			var max = Player.Instance.UserState.InventoryMax;

			var canBuy = InventoryHelper.CanAdd(data.Id, data.Inventory, max, prop.PayType, -prop.PayAmt, false);
			if (!canBuy)
				status = UIResourceLabel.State.s_NotEnoughtResource;
		}
		else
		{
			// Unmet requirements are listed in red, the button group is tinted red and the
			// resource button disabled; canUnlock stays false, so clicks do nothing.
			textNote.gameObject.SetActive(true);
			textNote.SetSkinColor(UITextMeshShadow.SkinColor.Red);

			textNote.SetText(localization.GetUnlockRequiredMessage(prop));

			color = new Color(1.0f, 0.137f, 0.1764f);
			status = UIResourceLabel.State.s_Disable;
		}

		btnResource.Set(prop.PayType, prop.PayAmt, status);

		buttonGroup.color = color;
		mainImgae.SetImage(entity.assetId, entity.NextLevel, UIInfo_PropImg.ImageMode.IM_IN_GAME);

		// SetBars resets yOffset and lays out the bars, so every block below must be positioned
		// after it.
		SetBars();

		var building = GameData.Instance.data.BuildingData.GetProperties(entity.assetId);

		// The label block's parent is hidden first; only defense generals and traps not being
		// rebuilt fill it and place it under the last bar, centred by half its clipping height,
		// then move the cursor by its content height plus a 30-unit gap.
		labelGroup.transform.parent.gameObject.SetActive(false);
		if (building != null && entity.Dto.State != WorldEntityState.REFURBISH
		    && (building.Type == eEntityTypeId.BTY_DEF_GENERAL || building.Type == eEntityTypeId.BTY_DEF_TRAP))
		{
			labelGroup.SetBuildingEntity(entity.assetId, entity);

			var pos = labelGroup.transform.parent.localPosition;
			pos.y = yOffset - labelGroup.GetClippingSize().y * 0.5f;
			labelGroup.transform.parent.localPosition = pos;

			yOffset -= labelGroup.contenctHeight;
			yOffset -= 30;
		}

		// A rebuild shows the building description at the cursor, and the hero panel only for the
		// hero portal.
		if (entity.Dto.State == WorldEntityState.REFURBISH)
		{
			descText.transform.parent.gameObject.SetActive(true);
			var pos = descText.transform.parent.localPosition;
			pos.y = yOffset;
			descText.transform.parent.localPosition = pos;

			var info = GameData.Instance.data.Localization;

			var text = info.Get(building.Desc);
			descText.SetText(text, 750);

			if (entity.Dto.AssetId == eEntityAssetId.BBS_HERO_PORTAL.ToString())
			{
				unlockHeroPanel.gameObject.SetActive(true);
				unlockHeroPanel.SetBuildingEntity(entity.assetId, entity);
			}
			else
			{
				unlockHeroPanel.gameObject.SetActive(false);
			}
		}
		else
		{
			descText.transform.parent.gameObject.SetActive(false);
			unlockHeroPanel.gameObject.SetActive(false);
		}

		// The unlock preview starts hidden and is shown for the training shed or spell forge only
		// when next-level function data exists; unlockItemID is parsed as an enum name, and
		// Enum.Parse throws if no member matches.
		unlockUnit.transform.parent.gameObject.SetActive(false);

		if (entity.assetId == eEntityAssetId.BBS_TRAINING_SHED)
		{
			var data = GameData.Instance.data.BuildingFunctionData.Get(entity.assetId, entity.NextLevel);
			if (data != null)
			{
				unlockUnit.transform.parent.gameObject.SetActive(true);

				var unlocked = (eEntityAssetId)Enum.Parse(typeof (eEntityAssetId), data.unlockItemID);
				unlockUnit.SetChar(unlocked, 0, 1);

				// add unlock condition like notes.
				unlockDesc.SetText(localization.Get(eLocalizationId.MSG_GEN_UNLOCK_TRAININGSHED_TROOP));
			}
		}

		if (entity.assetId == eEntityAssetId.BBS_SPELL_FORGE)
		{
			var data = GameData.Instance.data.BuildingFunctionData.Get(entity.assetId, entity.NextLevel);
			if (data != null)
			{
				unlockUnit.transform.parent.gameObject.SetActive(true);

				var unlocked = (eSpellId)Enum.Parse(typeof (eSpellId), data.unlockItemID);
				unlockUnit.SetOrb(unlocked, 0, 1);
				// The sprite scale is reset to 1 after SetOrb for the spell orb.
				unlockUnit.sprite.scale = Vector2.one;

				unlockDesc.SetText(localization.Get(eLocalizationId.MSG_GEN_UNLOCK_SPELL_FORGE_SPELL));
			}
		}

		// The unlock panel hides itself for every building except the tree of life.
		unlockPanel.Load(entity);
	}

	public void OnUpgrade(UIResourceButton sender)
	{
		// Clicks are ignored while requirements are unmet; otherwise the fairy check starts the
		// chain that ends in OnResourceCheck_Finish.
		if (!canUnlock)
		{
			return;
		}

		UIMain.Instance.fairyChecker.Check(OnFairyCheck_Finish);
	}

	private void SetBars()
	{
		// Adds one bar per stat, scaled against the max-level data; missing current or max-level
		// data leaves no bars, and without next-level data the current data stands in, so every
		// stat gated on a change adds nothing.
		ClearBars();

		var thisLv = entity.data.GetBuildFunDataByLevel(entity.Level);
		if (thisLv == null) return;

		var nextLv = entity.data.GetBuildFunDataByLevel(entity.Level + 1);
		if (nextLv == null) nextLv = thisLv;

		var maxLv = entity.data.GetBuildFunDataMaxLevel();
		if (maxLv == null) return;

		// abs cost.
		if (thisLv.buildBaseHP != nextLv.buildBaseHP)
			AddBar(thisLv.buildBaseHP, nextLv.buildBaseHP, maxLv.buildBaseHP, "Menu_GenericStatsIcon_HP", eLocalizationId.MSG_GEN_HITPOINTS);
		
		// abs produce.
		if (thisLv.produceType == nextLv.produceType && thisLv.produceType != eItemTypeId.NULL
			&& thisLv.producePerHr != nextLv.producePerHr)
		{
			// Reached only when both levels produce the same non-null type at different rates; a
			// type without an icon still adds no bar.
			var icon = GetIcon(thisLv.produceType);
			if (!string.IsNullOrEmpty(icon))
			{
				AddBar(thisLv.producePerHr, nextLv.producePerHr, maxLv.producePerHr, icon, eLocalizationId.MSG_GEN_PRODUCTION_RATE);
			}
		}

		// abs storage.
		bool thisIs = entity.data.IsStorage(entity.Level);
		bool nextIs = entity.data.IsStorage(entity.NextLevel);

		// Storage bars are added when either level stores, one per resource with a non-zero
		// max-level capacity, even when the value does not change; produce buildings use the
		// harvest-capacity label.
		if (thisIs || nextIs)
		{
			int thisGold = thisLv.GetStorageCapacity(eItemTypeId.ITY_GOLD_DUST);
			int thisEssence = thisLv.GetStorageCapacity(eItemTypeId.ITY_ESSENCE);
			int thisRainbow = thisLv.GetStorageCapacity(eItemTypeId.ITY_RAINBOWESSENCE);

			int nextGold = nextLv.GetStorageCapacity(eItemTypeId.ITY_GOLD_DUST);
			int nextEssence = nextLv.GetStorageCapacity(eItemTypeId.ITY_ESSENCE);
			int nextRainbow = nextLv.GetStorageCapacity(eItemTypeId.ITY_RAINBOWESSENCE);

			var isProduceBuilding = entity.data.IsProduceBuilding();
			var localizationKey = isProduceBuilding ? eLocalizationId.MSG_GEN_PRODUCTION_HARVEST_CAPACITY : eLocalizationId.MSG_GEN_RESOURCE_STORAGE_CAPACITY;

			var maxGold = maxLv.GetStorageCapacity(eItemTypeId.ITY_GOLD_DUST);
			if (maxGold != 0)
				AddBar(thisGold, nextGold, maxGold, "Menu_GenericStatsIcon_GoldHarvest", localizationKey);

			var maxEssence = maxLv.GetStorageCapacity(eItemTypeId.ITY_ESSENCE);
			if (maxEssence != 0)
				AddBar(thisEssence, nextEssence, maxEssence, "Menu_GenericStatsIcon_EssenceHarvest", localizationKey);

			var maxRainbow = maxLv.GetStorageCapacity(eItemTypeId.ITY_RAINBOWESSENCE);
			if (maxRainbow != 0)
				AddBar(thisRainbow, nextRainbow, maxRainbow, "Menu_GenericStatsIcon_RainbowEssenceHarvest", localizationKey);
		}

		// capacity.
		if (entity.assetId == eEntityAssetId.BBS_ARMY_FORT || entity.assetId == eEntityAssetId.BBS_GUILD_FORT)
		{
			// Troop capacity for both forts and spell capacity for the spell forge are always
			// added, whether or not the value changes.
			int thisValue = thisLv.GetStorageCapacity(eItemTypeId.ITY_CHAR);
			int nextValue = nextLv.GetStorageCapacity(eItemTypeId.ITY_CHAR);
			int maxValue = maxLv.GetStorageCapacity(eItemTypeId.ITY_CHAR);
			AddBar(thisValue, nextValue, maxValue, "Menu_GenericStatsIcon_UnitCapacity", eLocalizationId.MSG_GEN_TROOP_STORAGE_CAPACITY);
		}

		if (entity.assetId == eEntityAssetId.BBS_SPELL_FORGE)
		{
			int thisValue = thisLv.GetStorageCapacity(eItemTypeId.ITY_SPELL);
			int nextValue = nextLv.GetStorageCapacity(eItemTypeId.ITY_SPELL);
			int maxValue = maxLv.GetStorageCapacity(eItemTypeId.ITY_SPELL);
			AddBar(thisValue, nextValue, maxValue, "Menu_GenericStatsIcon_SpellCapacity", eLocalizationId.MSG_GEN_SPELL_STORAGE_CAPACITY);
		}

		// spell information.
		if (thisLv.spellBaseID == nextLv.spellBaseID && thisLv.spellBaseID != eSpellId.SPB_NULL)
		{
			// DPS and HPS of the same base spell are compared at the two spell levels; an unknown
			// spell ends SetBars here, and these are the last bars anyway.
			var spell = GameData.Instance.data.SpellData.GetProperties(thisLv.spellBaseID);
			if (spell == null) return;

			// dps
			var thisValue = spell.DamagePerSecond(thisLv.spellBaseLv);
			var nextValue = spell.DamagePerSecond(nextLv.spellBaseLv);
			if (thisValue != nextValue)
			{
				var maxValue = spell.DamagePerSecond(maxLv.spellBaseLv);
				AddBar(thisValue, nextValue, maxValue, "Menu_GenericStatsIcon_AttackPower", eLocalizationId.MSG_GEN_SPELL_DPS);
			}

			// hps
			var thisValue2 = spell.HealPerSecond(thisLv.spellBaseLv);
			var nextValue2 = spell.HealPerSecond(nextLv.spellBaseLv);
			if (thisValue2 != nextValue2)
			{
				var maxValue2 = spell.HealPerSecond(maxLv.spellBaseLv);
				AddBar(thisValue2, nextValue2, maxValue2, "Menu_GenericStatsIcon_HealPower", eLocalizationId.MSG_GEN_SPELL_HPS);
			}
		}
	}
}
