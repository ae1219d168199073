/*
 * Builds and runs one horizontal row of shop entries. LoadCategory filters a category's ShopData
 * items, and Add creates an entry and an icon for each, wiring its click to OnItemClick.
 * OnItemClick branches on the item's type, category and pay type. Buildings are checked against
 * the purchaser's limit and placed by PurchaseBuilding. Real-money items go to
 * UIShop.PurchaseProduct. Crystal conversions and immunity spells open a confirm popup, whose
 * accept path runs purchaser.Check and then a _Check callback. The currItem field carries the
 * clicked entry into those callbacks and the server reply handler, so a later click changes what
 * they act on.
 */
using UnityEngine;
using TelreVo;
using System;
using TelreVo.Math;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Net;

public class UIShop_ShopPanel : UIHBox
{
	/// <summary>
	/// Raised once a purchase path starts. For buildings and real-money items this happens after
	/// the request is made. For crystal and immunity items it happens before the confirm popup
	/// opens, so listeners are told even if the player then declines.
	/// </summary>
	public delegate void onItemSelected(UIShop_ShopPanel panel, UIShop_ShopItem item);
	public onItemSelected OnItemSelected;
	
	/// <summary>
	/// Cloned once per entry in Add; the clone's UIEntityIcon becomes that entry's icon.
	/// </summary>
	public UIEntityIcon iconPrefab;
	/// <summary>
	/// Set to any non-null clicked entry in OnItemClick, and read later by the confirm callbacks,
	/// the server reply handler and DisplayImmunitySpellNotifications, all of which run after
	/// OnItemClick has returned.
	/// </summary>
	UIShop_ShopItem		currItem;

	public override string debugName() { return "UIShop_ItemsPanel"; }

	public UIShop_ShopPanel() : base() {}

	// customed function
	public void Goto(Vector2 pos) { MoveChild(pos - _currPos); }

	/// <summary>
	/// Rebuilds the row for one category, then resets the position with UpdatePosition(0, true).
	/// </summary>
	public void LoadCategory(eShop_CategoryId catId)
	{
		// Clearing first keeps a repeated call from stacking entries from an earlier category.
		Clear();
		
		ShopData Shop					= GameData.Instance.data.ShopData;
		BuildingData Building			= GameData.Instance.data.BuildingData;
		InventoryMax InvMax				= Player.Instance.UserState.InventoryMax;
		PlayerDto pDto					= Player.Instance.UserState.Dto;
		InventoryDto invDto				= pDto.Inventory;
		
		// Shop.data is indexed by the category enum's integer value.
		foreach(ShopData.ShopItem item in Shop.data[(int)catId])
		{
			eEntityAssetId aid;
			
			// Items whose itemId parses as an asset id are buildings. They are dropped unless
			// properties and level 1 data exist, which is the same data OnItemClick reads to price
			// them. Other items skip this test.
			if(DrUtils.GetEnum(out aid,item.itemId))
			{
				// create a Building
				BuildingProperties props			= Building.GetProperties(aid);
				if(props == null)
					continue;
				
				BuildingLevelProperties data		= props.GetLevelData(1);
				if(data == null)
					continue;
			}

			// A 100 percent refill is hidden when that resource is exactly at its maximum, e.g.
			// GoldDust 5000 with GoldDustMax 5000.
			if( (item.id == eShop_Id.SHP_GOLDDUST_100_PERCENT 		&& InvMax.GoldDustMax 	== invDto.GoldDust) ||
				(item.id == eShop_Id.SHP_ESSENCE_100_PERCENT 		&& InvMax.EssenceMax 	== invDto.Essence) ||
				(item.id == eShop_Id.SHP_RAINBOWESSENCE_100_PERCENT && InvMax.RainbowEssenceMax == invDto.RainbowEssence))
				continue;
								
			// All three refill sizes of a resource are hidden when its maximum is 0.
			if(InvMax.GoldDustMax 		== 0 &&
				(	item.id == eShop_Id.SHP_GOLDDUST_10_PERCENT||
					item.id == eShop_Id.SHP_GOLDDUST_50_PERCENT ||
					item.id == eShop_Id.SHP_GOLDDUST_100_PERCENT ))
				continue;
			if(InvMax.EssenceMax 		== 0 &&
				(	item.id == eShop_Id.SHP_ESSENCE_10_PERCENT ||
					item.id == eShop_Id.SHP_ESSENCE_50_PERCENT ||
					item.id == eShop_Id.SHP_ESSENCE_100_PERCENT ))
				continue;
			if(InvMax.RainbowEssenceMax == 0 &&
				(	item.id == eShop_Id.SHP_RAINBOWESSENCE_10_PERCENT ||
					item.id == eShop_Id.SHP_RAINBOWESSENCE_50_PERCENT ||
					item.id == eShop_Id.SHP_RAINBOWESSENCE_100_PERCENT ))
				continue;
			
			Add(catId, item);
		}
		
		UpdatePosition(0, true);
	}

	/// <summary>
	/// Locks each child entry whose itemId differs from the asset id's enum name and removes its
	/// click handler, so only matching entries stay clickable. Children without UIShop_ShopItem are
	/// skipped.
	/// </summary>
	public void SetTutorialLockExcept(eEntityAssetId assetId)
	{
		foreach(Transform child in transform)
		{
			UIShop_ShopItem sItem = child.gameObject.GetComponent<UIShop_ShopItem>();
			if(sItem == null)
				continue;
			if(sItem.data.itemId == assetId.ToString())
				continue;
			
			sItem.SetTutorialLock();
			sItem.evClick -= OnItemClick;
		}
	}

	/// <summary>
	/// Same as the asset-id overload, but matches on the shop id.
	/// </summary>
	public void SetTutorialLockExcept(eShop_Id shopId)
	{
		foreach(Transform child in transform)
		{
			UIShop_ShopItem sItem = child.gameObject.GetComponent<UIShop_ShopItem>();
			if(sItem == null)
				continue;
			if(sItem.data.id == shopId)
				continue;
			
			sItem.SetTutorialLock();
			sItem.evClick -= OnItemClick;
		}
	}


	/// <summary>
	/// Undoes either lock on all entries. Removing the handler before adding it keeps an entry that
	/// still had it from being subscribed twice.
	/// </summary>
	public void ResetTutorialLock()
	{
		foreach(Transform child in transform)
		{
			UIShop_ShopItem sItem = child.gameObject.GetComponent<UIShop_ShopItem>();
			if(sItem == null)
				continue;
			sItem.ResetTutorialLock();
			sItem.evClick -= OnItemClick;
			sItem.evClick += OnItemClick;
		}
	}

	/// <summary>
	/// Linear search of the base class's _list, returning the first entry with this shop id, or
	/// null.
	/// </summary>
	public UIShop_ShopItem GetMenuItemByShopId(eShop_Id sid)
	{
		foreach(UIEntity entity in _list)
		{	
			UIShop_ShopItem component = entity.gameObject.GetComponent<UIShop_ShopItem>();
			if(component == null)
				continue;
			if(component.data.id == sid)
				return component;
		}
		return null;
	}

	/// <summary>
	/// itemId is a string, so the asset id is compared by its enum name; returns null when nothing
	/// matches.
	/// </summary>
	public UIShop_ShopItem GetMenuItemByAssetId(eEntityAssetId assetId)
	{
		string eID = assetId.ToString();
		foreach(UIEntity entity in _list)
		{	
			UIShop_ShopItem component = entity.gameObject.GetComponent<UIShop_ShopItem>();
			if(component == null)
				continue;
			if(component.data.itemId == eID)
				return component;
		}
		return null;
	}

	/// <summary>
	/// Clones the base class's item template, attaches a new icon under its itemGroup, fills the
	/// entry from the ShopItem and subscribes OnItemClick, then registers the clone with AddPanel.
	/// </summary>
	public void Add(eShop_CategoryId catId, ShopData.ShopItem item)
	{
		GameObject clone; // instantiated object
		clone = NewAppendItem_Only(); // from superclass UIHBox
		clone.name = "Item: " + item.name;
		clone.SetActive(true);
		clone.transform.parent = transform;
		
		UIShop_ShopItem itemPanel = clone.GetComponent<UIShop_ShopItem>();
		if(itemPanel!=null)
		{
			// create Icon Image and attach to the panel
			GameObject obj;
			obj = UnityEngine.Object.Instantiate(iconPrefab.gameObject) as GameObject;
			obj.transform.parent	= itemPanel.itemGroup.transform;

			// The icon takes the clone's x and y but is offset one unit in z from the itemGroup;
			// e.g. a group at z 5 gives an icon at z 4.
			Vector3 iconPos = new Vector3(	clone.transform.position.x,
											clone.transform.position.y,
											itemPanel.itemGroup.transform.position.z - 1.0f);
			obj.transform.position	= iconPos;
			itemPanel.icon			= obj.GetComponent<UIEntityIcon>();
			
			itemPanel.SetData(catId, item);
			itemPanel.evClick += OnItemClick;
		}
		
		AddPanel(clone); // from superclass
	}

	
	public void OnItemClick(UIButton sender)
	{
		UIShop						shop = UIMain.Instance.shop;
		TelreVo.Ninja.GameData.Localization Localization = GameData.Instance.data.Localization;
		
		UIShop_ShopItem item		= (UIShop_ShopItem)sender;
		if(item == null)
		{
			shop.Close();
			return;
		}
		
		// Stored before the canBuy test so that DisplayNotification sees this entry too.
		currItem					= item;

		// An unbuyable entry only shows the notification, which exists for immunity spells alone.
		if(item.canBuy == false)
		{
			DisplayNotification();
			return;
		}
		
		/// check do we have enough money to buy ??
		if( item.data.typeId == eItemTypeId.ITY_BUILD)
		{
			eEntityAssetId aid;
			if(DrUtils.GetEnum(out aid,item.data.itemId) == false)
			{
				UniversalLogger.LogWarning("Cannot find Building " + item.data.itemId);
				return;
			}
			
			BuildingData Building			= GameData.Instance.data.BuildingData;
			BuildingProperties props		= Building.GetProperties(aid);
			if(props == null)
				return;
			BuildingLevelProperties data	= props.GetLevelData(1);
			if(data == null)
				return;

			// Stops when the level 1 price is over the purchaser's limit; the shop stays open in
			// that case.
			if(UIMain.Instance.purchaser.IsOverMax(data.PayType, data.PayAmt, null))
				return;
			
			// close the shop box
			shop.Close();

			// cancel the current Icon
			InputModeBase im		 		= InputManager.Instance.modeGame.currMode;
			// Any placement already in progress is cancelled before the new building is created.
			InputGame_ConstructEntity placer= im as InputGame_ConstructEntity;
			if(placer != null)
				placer.OnCancel();
			
			// Pay Money and create the item
			PurchaseBuilding(aid, false, 0, 0);
			
			Connection.SendFlurryEvent("ShopPurchase", "Item", item.data.itemId);
			if(OnItemSelected != null) OnItemSelected(this, item);
		}
		else if(item.data.category == eShop_CategoryId.SCT_SPECIAL &&
				item.data.payType == eItemTypeId.ITY_US_CURRENCY)
		{
			// Real-money items are passed on by shop id string; this branch does not touch the
			// inventory.
			UIShop.PurchaseProduct(item.data.id.ToString());
			
			Connection.SendFlurryEvent("ShopPurchase", "Item", item.data.id.ToString());
			if(OnItemSelected != null) OnItemSelected(this, item);
		}
		
		// Handling Convert Crystal Type
		else if(item.data.category == eShop_CategoryId.SCT_SPECIAL &&
				item.data.payType == eItemTypeId.ITY_CRYSTAL)
		{
			string str_title = Localization.Get(eLocalizationId.MSG_GEN_CRYSTAL_CONFIRM_TITLE);
			string str_msg = Localization.Get(eLocalizationId.MSG_GEN_CRYSTAL_CONFIRM_TEXT);
			// The format arguments are the localized item name, then crystalAmount.
			str_msg = string.Format(str_msg,
				Localization.Get(item.data.name),
				item.crystalAmount);
			
			if(OnItemSelected != null)
				OnItemSelected(this, item);
			
			// On accept, the purchaser checks crystalAmount crystals and reports to
			// OnItemClick_ConvertCrystal_Check. Decline does nothing and leaves the shop open.
			GUIController.Instance.ModalPopup.Open(
				str_title, str_msg,
				delegate() {
					UIMain.Instance.purchaser.Check(eItemTypeId.ITY_CRYSTAL,
						item.crystalAmount,
						OnItemClick_ConvertCrystal_Check);
				},
				delegate() {
					// do nothing
				},
				null, string.Empty, string.Empty);
		}
		
		// Handling Immunity Spell
		else if(item.data.category == eShop_CategoryId.SCT_IMMUNITY &&
				item.data.typeId == eItemTypeId.ITY_SPELL)
		{
			string str_title = Localization.Get(eLocalizationId.MSG_GEN_CRYSTAL_CONFIRM_TITLE);
			string str_msg = Localization.Get(eLocalizationId.MSG_GEN_CRYSTAL_CONFIRM_TEXT);
			// Reuses the crystal confirm texts but shows payAmount, the spell's price.
			str_msg = string.Format(str_msg,
				Localization.Get(item.data.name),
				item.data.payAmount);
			
			if(OnItemSelected != null)
				OnItemSelected(this, item);
			
			GUIController.Instance.ModalPopup.Open(
				str_title, str_msg,
				delegate()
				{
					// payAmount is truncated to int here and again in the deduction callback.
					UIMain.Instance.purchaser.Check
					(
						item.data.payType,
						(int)item.data.payAmount,
						OnItemClick_PurchaseImmunitySpell_Check
					);
				},
				delegate()
				{
					// do nothing
				},
				null, string.Empty, string.Empty);
		}
		else
		{
			// Any other type and category combination closes the shop and only logs.
			shop.Close();

			UniversalLogger.LogWarning("Not Support buy type" + item.data.typeId +
				" (" + item.data.name + ") ");
		}
	}
	
	/// <summary>
	/// Creates the building at the origin, moves it to the free block the world search returns, and
	/// shifts the camera by that block's offset from the camera cell. It then hands the entity to a
	/// new construct placer.
	/// </summary>
	public void PurchaseBuilding(eEntityAssetId aid, bool override_search_start_pos, int X, int Z)
	{
		// put down the building at the current screen, at a free location
		BuildingEntity b = World.Instance.CreateBuildingEntity(aid, new Vector3(0.0f, 0.0f, 0.0f), Player.Instance.UserState.Dto.Id);
		if (null == b)
		{
			UniversalLogger.LogWarning("Cannot CreateEntity " + aid);
			return;
		}
		
		// To let camera looks like not moving,
		// we have to search empty place from camera's point.
		// if no empty, searching outside.
		Point2 s = World.Instance.GetCameraGridPosition();
		int   x = s.x;
		int   z = s.y;
		
		// Even with the override, the camera offset below is still measured from the camera's own
		// cell s.
		if(override_search_start_pos)
		{
			x = X;
			z = Z;
		}
		
		Vector3 org = Isometric.GridToWorld(s.x, s.y);
		// SearchEmptyBlock writes the found cell back into x and z.
		World.Instance.SearchEmptyBlock(b,ref x,ref z, -1, false);
		Vector3 pos = Isometric.GridToWorld(x,z);
		b.transform.position =  pos;
		
		// Move the camera after search for proper farm space
		// calculate the distance between current camera to the building
		Vector3 OffSet = (pos - org);
		// Integer division halves the footprint: a 3 by 3 building adds 1 grid step in x and 1 in
		// z, and a 2 by 2 building also adds 1.
		OffSet.x += (b.mGroundSizeX/2) * Isometric.GridX;
		OffSet.z += (b.mGroundSizeZ/2) * Isometric.GridZ;
		
		// move the camera
		World.Instance.MainCamera.Move(OffSet);
		
		// put to Input Mode of construct
		InputGame_ConstructEntity placer = new InputGame_ConstructEntity(b);
		// init is what enters construct mode; the placer is not kept in this class.
		placer.init(); // enter the Construct Mode
	}
	
	/// <summary>
	/// Runs with the purchaser's result. Each step returns early on failure, so the command is
	/// queued only when both inventory changes succeed.
	/// </summary>
	public void OnItemClick_ConvertCrystal_Check(bool isSuccess)
	{
		if (isSuccess == false)
			return;
		
		if (null == currItem)
			return;
		
		PlayerDto p						= Player.Instance.UserState.Dto;
		InventoryDto i					= p.Inventory;
		InventoryMax max				= Player.Instance.UserState.InventoryMax;
		
		// remove crystal from inventory
		bool bResult = TelreVo.Ninja.Game.Shared.InventoryHelper.Add(p.Id, i, max, eItemTypeId.ITY_CRYSTAL, -currItem.crystalAmount, "ShopPanel_OnItemClick_ConvertCrystal_Check", false, string.Empty, string.Empty);
		if (bResult == false)
			return;
		
		// Add resource to inventory
		bResult = TelreVo.Ninja.Game.Shared.InventoryHelper.Add(p.Id, i, max, currItem.data.typeId, currItem.resourceAmount, "ShopPanel_OnItemClick_ConvertCrystal_Check", true, string.Empty, string.Empty);
		if (bResult == false)
			return;
		
		// Redistribute resources
		Player.Instance.UserState.RedistributeResource();
		
		// Submit ConvertCrystalToResourceCommandDto
		ConvertCrystalToResourceCommandDto cmd = new ConvertCrystalToResourceCommandDto();
		cmd.Crystal		= currItem.crystalAmount;
		cmd.ToItemTypeId= (int)currItem.data.typeId;
		cmd.ToAmount	= currItem.resourceAmount;
		cmd.ShopeId		= currItem.data.id.ToString();
		
		// mission relative part
		PlayerMissionBaseId mission_related = UIMain.Instance.mission.ItemPurchase(currItem.data.id);
		if(mission_related != PlayerMissionBaseId.NULL)
			cmd.MissionId = mission_related.ToString();
		
		// The command is queued at the world clock's current tick.
		Int64 now		= World.Instance.Clock.Ticks;
		World.Instance.QueueCommand(cmd, now);

		UIStatic.Instance.logger.LogInfo(eLocalizationId.MSG_GEN_RESOURCE_BUY_CONFIRMATION);

		MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_LvUp);
		
		UIMain.Instance.Refresh();
		UIMain.Instance.shop.Close();
	}
	
	/// <summary>
	/// Deducts the price locally and marks the entry pending with its visual disabled. It then asks
	/// the server for the purchase, and OnMakePurchaseCallback finishes the flow; unlike crystal
	/// conversion, no command is queued.
	/// </summary>
	private void OnItemClick_PurchaseImmunitySpell_Check(bool isSuccess)
	{
		if (isSuccess == false)
			return;
		
		if (null == currItem)
			return;
		
		PlayerDto		dto		= Player.Instance.UserState.Dto;
		InventoryDto	invDto	= dto.Inventory;
		ShopData.ShopItem item	= currItem.data;
		InventoryMax	max		= Player.Instance.UserState.InventoryMax;
		
		// remove the payment from inventory
		bool bResult = TelreVo.Ninja.Game.Shared.InventoryHelper.Add(dto.Id, invDto, max, item.payType, -((int)item.payAmount), "ShopPanel_OnItemClick_PurchaseImmunitySpell_Check", false, string.Empty, string.Empty);
		if (bResult == false)
			return;
		
		currItem.UpdateImmunitySpellState(true);
		currItem.SetEnableVisual(false);
		
		Connection.SendFlurryEvent("ShopPurchase", "Item", item.id.ToString());
		Connection.Instance.Server.MakePurchase(item.category.ToString(), item.id.ToString(), OnMakePurchaseCallback);
	}
	
	/// <summary>
	/// All game and UI work from the reply is dispatched to the Unity thread. A non-success status
	/// reboots the game state. A null reply object returns at once and leaves the entry pending.
	/// </summary>
	private void OnMakePurchaseCallback(Response response)
	{
		MakePurchaseResponseDto makePurchaseResponse = (MakePurchaseResponseDto)response.Object;
		if(makePurchaseResponse == null)
			return;
		
		//Reboot when server process failure
		if(makePurchaseResponse.Status != OperationStatus.Success)
		{
			UnityThreadHelper.Dispatcher.Dispatch(() =>
				{
				GameStateManager.Instance.Reboot();}
			, true);
			return;
		}
		
		//Update dto in game
		UnityThreadHelper.Dispatcher.Dispatch(() =>
		{
			eSpellId spell_id;
			if(currItem.IsImmunitySpell(out spell_id) == false)
				return;
			
			TelreVo.Ninja.GameData.Localization	Localization = GameData.Instance.data.Localization;
			// ticks_left is read before the server's Immunity value is stored below. It therefore
			// reflects immunity before this purchase and picks MSG_GEN_IMMUNITY_1 when none was
			// active.
			long ticks_left = Player.Instance.UserState.GetImmunityTicksLeft();
			string str = Localization.Get((ticks_left <= 0L)? eLocalizationId.MSG_GEN_IMMUNITY_1 : eLocalizationId.MSG_GEN_IMMUNITY_2);	// purchase success
			// Level 1 duration ticks become whole hours, truncated: 36,000,000,000 ticks is one
			// hour and gives 1, and 1.5 hours also gives 1.
			int hours = (int)System.TimeSpan.FromTicks(
				SpellHelper.GetImmunityDurationTicks(spell_id, 1, GameData.Instance.data))
				.TotalHours;

			str = string.Format(str, hours);

			UIStatic.Instance.logger.LogInfo(str);

			MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_Upgrade, World.Instance.MainCamera.ListenerPosition());
			
			Player.Instance.UserState.Dto.Immunity = makePurchaseResponse.Immunity;
			currItem.UpdateImmunitySpellState(false);
			// Once the pending state is cleared, the visual follows canBuy again.
			currItem.SetEnableVisual(currItem.canBuy);
			
			UIMain.Instance.Refresh();
		}
		, true);
	}
	
	private void DisplayNotification()
	{
		// Only immunity spells have a message; other unbuyable items show nothing.
		DisplayImmunitySpellNotifications();
	}
	
	private void DisplayImmunitySpellNotifications()
	{
		eSpellId spell_id;
		if(currItem.IsImmunitySpell(out spell_id) == false)
			return;
		
		//Player has more ratings than the limit for buying immunity?
		if(Player.Instance.UserState.Summary.Rating > (int)GameDefinitions.DEF_PLAYER_BATTLE_RATING_LIMIT_NO_IMMUNITY)
		{
			TelreVo.Ninja.GameData.Localization	Localization = GameData.Instance.data.Localization;
			string str = Localization.Get(eLocalizationId.MSG_GEN_IMMUNITY_SCORE_LIMIT);
			str = string.Format(str, (int)GameDefinitions.DEF_PLAYER_BATTLE_RATING_LIMIT_NO_IMMUNITY);

			UIStatic.Instance.logger.LogError(str);
		}
	}
	
	public void FocusOnItem(UIShop_ShopItem item)
	{
		// Moves the children by the negative of the item's local x; e.g. an item at local x 240
		// gives an offset of -240.
		float itemLoc = -item.transform.localPosition.x;

		MoveChild(new Vector2(itemLoc, 0.0f));
	}
}
