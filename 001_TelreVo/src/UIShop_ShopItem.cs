/*
 * Shows one entry of the in-game shop (its name, icon, price, unlock or cooldown notes, and a
 * greyed look when it cannot be bought), worked out from the item's shop data, the player's
 * inventory and the world state. The shop first calls SetData with a category and item, which
 * stores them, sets the name and hides the info button when no description exists;
 * SetCurrentStatus then fills the rest for the item's type and decides canBuy. OnUIUpdate turns
 * canBuy into the sepia-tone look and rechecks immunity spell cooldowns. SetTutorialLock and
 * ResetTutorialLock hide the extras and bring them back. The info button toggles between the item
 * view and a description view.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIShop_ShopItem : UIButton
{
	/// <summary>
	/// Set by SetData; every later method reads typeId, id, itemId and itemAmount from it, so
	/// SetData must run before SetCurrentStatus, OnInfoClick or IsImmunitySpell.
	/// </summary>
	public ShopData.ShopItem    data;
	public UITextMeshShadow     itemName;
	public UITextMeshShadow     itemNameDesc;
	public exAtlas              atlasShop;
	public UIResourceLabel      resourceLabel;
	public UIButton             infoButton;
	public TextMesh             timeLabel;
	public exSprite             timeIcon;
	public TextMesh             availableLabel;
	public exSpriteBorder       newBg;
	public TextMesh             newText;
	public UITextMeshShadow     unlockText;
	public UITextMeshShadow     infoText;
	public GameObject			infoGroup;
    public GameObject			itemGroup;

	/// <summary>
	/// Set only by the gold dust, essence and rainbow essence branches of SetCurrentStatus,
	/// together with crystalAmount; the other item types leave the last values.
	/// </summary>
	public int resourceAmount
	{ 
		get;
		set;
	}

	public int crystalAmount
	{
		get;
		set;
	}

	/// <summary>
	/// Used by SetCurrentStatus and SetEnableVisual without a null check, so it must be assigned
	/// before either runs.
	/// </summary>
	public UIEntityIcon icon
	{
		get;
		set;
	}

	/// <summary>
	/// SetData clears it to false; SetCurrentStatus and UpdateImmunitySpellState decide the real
	/// value, and SetEnableVisual shows it.
	/// </summary>
	public bool canBuy
	{
		get;
		private set;
	}
	
	public override string debugName()
	{
		return "UIShop_Item";
	}
	
	public override void Start()
	{
		base.Start();
        // The info button is wired in Start, so a click before Start does nothing.
        infoButton.evClick += OnInfoClick;
	}
    
    /// <summary>
    /// isShowItem true shows itemGroup and hides infoGroup; false swaps them.
    /// </summary>
    private void RefershGroup()
    {
        infoGroup.SetActive(!isShowItem);
        itemGroup.SetActive(isShowItem);
    }

    /// <summary>
    /// Buildings open the shared info panel instead of toggling this entry's description view.
    /// </summary>
    public void OnInfoClick(UIButton sender)
    {
        if( data.typeId == eItemTypeId.ITY_BUILD)
        {
            UIInfo info = UIMain.Instance.info;
            UIMain.Instance.OpenInfo();
            info.isUpgradeInfo = false;
            // Enum.Parse needs itemId to match an eEntityAssetId name exactly and throws if it
            // does not. Unlike GetEnum, it gives no false result to fall back on.
            info.SetBuildingEntity((eEntityAssetId)System.Enum.Parse(typeof (eEntityAssetId), data.itemId), null);
        }
        else
        {
            // The description text is loaded only when switching to the description view;
            // switching back just swaps the groups.
            isShowItem = !isShowItem;
            RefershGroup();
            if( !isShowItem)
            {
                eLocalizationId localId = GetInfoDescName();
                var localization = GameData.Instance.data.Localization;
                infoText.SetText(localization.Get(localId), 470, null);
            }
        }
    }

    /// <summary>
    /// Looks up the description id in the spell or building data; it returns MSG_NULL for any other
    /// item type, for an itemId that does not parse, or when no properties exist.
    /// </summary>
    private eLocalizationId GetInfoDescName()
    {
        eLocalizationId localId = eLocalizationId.MSG_NULL;
        switch (data.typeId)
        {
            case eItemTypeId.ITY_SPELL:
                eSpellId spellId;
                if (TelreVo.DrUtils.GetEnum(out spellId, data.itemId))
                {
                    SpellProperties properties = GameData.Instance.data.SpellData.GetProperties(spellId);
                    if (properties != null)
                    {
                        localId = properties.desc;
                    }
                }
                break;
            case eItemTypeId.ITY_BUILD:
                eEntityAssetId buildingId;
                if (TelreVo.DrUtils.GetEnum(out buildingId, data.itemId))
                {
                    BuildingProperties properties = GameData.Instance.data.BuildingData.GetProperties(buildingId);
                    if (properties != null)
                    {
                        localId = properties.Desc;
                    }
                }
                break;
        }
        return localId;
    }

	public void SetTutorialLock()
	{
		newBg.gameObject.SetActive(false);
		timeIcon.gameObject.SetActive(false);
		availableLabel.transform.parent.gameObject.SetActive(false);
		unlockText.gameObject.SetActive(false);
		// This call, and the info button call below, are the changes that ResetTutorialLock
		// undoes.
		resourceLabel.gameObject.SetActive(false); // Hides resource label with Garden of Life 
		infoButton.gameObject.SetActive(false); // hides InfoButton (i) better presentation during tutorial state
		newBg.gameObject.SetActive(false); // Hides newBG as well for better presentation during tutorial state  
		// Greys the entry out without changing canBuy.
		SetEnableVisual(false);
	}
	
	public void ResetTutorialLock()
	{
		// Shows again the price and info button that SetTutorialLock hid; SetData hides the info
		// button again where there is no description. canBuy and the look wait for SetCurrentStatus,
		// which runs when the shop next opens the category.
		resourceLabel.gameObject.SetActive(true);
		infoButton.gameObject.SetActive(true);
		// SetData gets back the category it saved in catId, so it needs an earlier SetData call.
		SetData(catId, data); // This function got invoked when tutorial step passed.
	}
    /// <summary>
    /// Stored by SetData so that ResetTutorialLock can call SetData again and SetCurrentStatus can
    /// choose the badge style.
    /// </summary>
    eShop_CategoryId    catId;
    /// <summary>
    /// Starts true, so a new entry shows the item view. SetData keeps whatever view was last
    /// toggled and only reapplies it.
    /// </summary>
    bool                isShowItem = true;
	public void SetData(eShop_CategoryId catId, ShopData.ShopItem item)
	{
        this.catId = catId;
        RefershGroup();
		// The entry counts as not buyable until SetCurrentStatus has run for the new item.
		canBuy = false;
        data = item;
        var localization = GameData.Instance.data.Localization;
        string itemNameText = localization.Get(item.name);
        eLocalizationId localId = GetInfoDescName(); 
        // Three cases mean there is no description: a NULL id, MSG_NULL from GetInfoDescName, or a
        // localized text of "Null". SetData only ever hides the info button; ResetTutorialLock is
        // the one that shows it again.
        if( localId == eLocalizationId.NULL
           || localId == eLocalizationId.MSG_NULL
           || GameData.Instance.data.Localization.Get(localId) == "Null")
        {
            infoButton.gameObject.SetActive(false);
        }

        // The limit passed is 380 while the info button shows and 500 when it is hidden.
        itemName.SetText(itemNameText, infoButton.activeSelf() ? 380 : 500);
        // Hidden here; only the crystal and resource-pack branches of SetCurrentStatus show it
        // again.
        itemNameDesc.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Every status widget is hidden first, so each branch shows only what it needs. The status is
	/// always computed from the current inventory, invMax limits and world, and the method ends
	/// with OnUIUpdate to apply the look.
	/// </summary>
	public void SetCurrentStatus(InventoryMax invMax)
	{
        var localization = GameData.Instance.data.Localization;
        var playerDto = Player.Instance.UserState.Dto;
        var inventory = playerDto.Inventory;
        string currencySymbol = string.Empty;

        timeLabel.gameObject.SetActive(false);
        unlockText.SetActive(false);
        newBg.gameObject.SetActive(false);
        timeIcon.gameObject.SetActive(false);
        timeLabel.gameObject.SetActive(false);
        availableLabel.transform.parent.gameObject.SetActive(false);
        unlockText.SetActive(false);

        switch (data.typeId)
        {
            // For spells, canBuy is changed only by UpdateImmunitySpellState, which returns at
            // once for spells that give no immunity.
            case eItemTypeId.ITY_SPELL: // SpellItem
                eSpellId spellId;
                if ( TelreVo.DrUtils.GetEnum(out spellId, data.itemId ))
                {
                    // The price comes from the spell's level 1 requirements. Set_ByCheckInv is
                    // handed the pay type and amount; the price is left as it was when no
                    // requirements exist.
                    SpellRequireProperties spellProperties = GameData.Instance.data.SpellData.GetRequireProperties(spellId,1);
                    if (spellProperties != null)
                    {
                        resourceLabel.Set_ByCheckInv(spellProperties.payType,spellProperties.payAmt);
                    }
                    // Only the three immunity shop ids have a picture from the shop atlas; other
                    // spells keep the icon they already had.
                    switch(data.id)
                    {
                    case eShop_Id.SHP_ONE_DAY_IMMUNITY:
                        icon.SetImage( atlasShop, "Menu_Shop_ONEDAYIMMUNITY");
                        break;
                    case eShop_Id.SHP_THREE_DAY_IMMUNITY:
                        icon.SetImage( atlasShop, "Menu_Shop_THREEDAYIMMUNITY");
                        break;
                    case eShop_Id.SHP_ONE_WEEK_IMMUNITY:
                        icon.SetImage( atlasShop, "Menu_Shop_ONEWEEKIMMUNITY");
                        break;
                    }
                    icon.AdjustSize();
                    UpdateImmunitySpellState();
                }
                break;
            case eItemTypeId.ITY_BUILD:
                // Starts as normal and gets worse: not enough resource, then disabled when canBuy
                // is false.
                UIResourceLabel.State state = UIResourceLabel.State.s_Normal;
                var worldDto = World.Instance.Dto;

                eEntityAssetId buildingId;
                if (TelreVo.DrUtils.GetEnum(out buildingId, data.itemId))
                {
                    // A building icon always uses level 1, because the shop sells new buildings.
                    icon.SetIcon(buildingId, 1);
                    icon.AdjustSize();
                }

                var properties = GameData.Instance.data.BuildingData.GetProperties( buildingId );
                if ( properties != null )
                {
                    var levelProperties = properties.GetLevelData(1);
                    int cost = 0;
                    int currentBuilding = WorldDtoHelper.BuildingCount(worldDto, buildingId);
                    if ( levelProperties != null)
                    {
                        cost = levelProperties.PayAmt;
                        // The fairy's nest gets a rising price when its CostMult is not 1. The
                        // first one is free, and each further one costs PayAmt times 2 to the
                        // power of the number built minus one. With PayAmt 100: none built gives
                        // 0, one built gives 100, three built give 400.
                        if (levelProperties.CostMult != 1 && buildingId == eEntityAssetId.BBS_FAIRYS_NEST)
                        {
                            if ( currentBuilding == 0 )
                            {
                                cost = 0;
                            }
                            else
                            {
                                cost = levelProperties.PayAmt * (int)System.Math.Pow(2, currentBuilding - 1);
                            }
                        }
                        // Asked with the negated cost, so the check is whether the inventory can
                        // give up that amount of the pay type. A failure only changes the price
                        // colour; canBuy is not touched.
                        bool res = InventoryHelper.CanAdd(playerDto.Id,
                                                          inventory,
                                                          invMax,
                                                          levelProperties.PayType,
                                                          -cost);
                        if (res == false)
                        {
                            state = UIResourceLabel.State.s_NotEnoughtResource;
                        }
                    }
                    // Decided from the level 1 unlock requirement. The player level check below
                    // can also turn it off when the summary shows a level below the required
                    // value.
                    canBuy = PlayerDtoHelper.CanUnlock(playerDto, worldDto, levelProperties.unlockReqType, levelProperties.unlockReqValue);
                    if (levelProperties.unlockReqType == UnlockRequireType.URT_PLAYERLV && Player.Instance.UserState.Summary != null && Player.Instance.UserState.Summary.Level < levelProperties.unlockReqValue)
                        canBuy = false;
                    if( canBuy)
                    {
                        availableLabel.transform.parent.gameObject.SetActive(true);
                        timeIcon.gameObject.SetActive(true);
                        timeLabel.gameObject.SetActive(true);
                        // A build time of zero shows the localized instant text instead of a
                        // formatted duration.
                        if (levelProperties.TotalBuildTimeSecs == 0)
                            timeLabel.text = localization.Get(eLocalizationId.MSG_GEN_BUILD_TIME_INSTANT);
                        else
                            timeLabel.text = StringUtils.FormatTimeString(System.TimeSpan.FromSeconds(levelProperties.TotalBuildTimeSecs), string.Empty);

                        // show available count
                        int maxCount = GameData.Instance.data.BuildingTreeData.GetNumAvailable(World.Instance.TreeOfLife.Level, buildingId);
                        // Shown as built/allowed, for example 2/5, with the allowed count taken
                        // from the tree of life's current level.
                        availableLabel.gameObject.GetComponent<UITextMeshShadow>().SetText(string.Empty + currentBuilding + "/" + maxCount);
                        // Reaching the allowed count blocks buying even when the unlock
                        // requirement is met.
                        if (currentBuilding >= maxCount)
                        {
                            canBuy = false;
                        }
                        else
                        {
                            bool isNewTextType = false;
                            // Defenses, resources and troops always use the badge style.
                            // Decorations use it only when unlocked by player rating.
                            if (catId == eShop_CategoryId.SCT_DEFENSES || 
                                catId == eShop_CategoryId.SCT_RESOURCES || 
                                catId == eShop_CategoryId.SCT_TROOP)
                            {
                                isNewTextType = true;
                            }
                            if (!isNewTextType && catId == eShop_CategoryId.SCT_DECORATIONS && levelProperties.unlockReqType == UnlockRequireType.URT_PLAYERRATING)
                            {
                                isNewTextType = true;
                            }

                            if (isNewTextType)
                            {
                                newBg.gameObject.SetActive(true);
                                // The badge shows how many more may be built, for example 5
                                // allowed minus 2 built gives 3, and it replaces the built/allowed
                                // label.
                                newText.text = string.Empty + (maxCount - currentBuilding);
                                availableLabel.transform.parent.gameObject.SetActive(false);
                            }
                            else
                            {
                                newBg.gameObject.SetActive(false);
                                availableLabel.transform.parent.gameObject.SetActive(true);
                            }
                        }
                    }
                    else
                    {
                        // Shown when the unlock requirement is not met, with the requirement text
                        // built from the level 1 data.
                        unlockText.gameObject.SetActive(true);
                        // show unlock level
                        string unlockReq = localization.GetUnlockRequiredMessage(levelProperties);
                        unlockText.SetText(unlockReq, 500);
                    }

                    if (!canBuy)
                    {
                        state = UIResourceLabel.State.s_Disable;
                    }

                    // The price label is left unset when no level data exists, and the cost is 0
                    // when no level data was read.
                    if( levelProperties != null)
                        resourceLabel.Set(levelProperties.PayType, cost, state);
                }                
                break;
            case eItemTypeId.ITY_CRYSTAL:
                switch (data.id)
                {
                    case eShop_Id.SHP_CRYSTAL_HANDFUL:
                        icon.SetImage(atlasShop, "Menu_Shop_CRYSTALPILE");
                        break;
                    case eShop_Id.SHP_CRYSTAL_HEAP:
                        icon.SetImage(atlasShop, "Menu_Shop_CRYSTALHEAP");
                        break;
                    case eShop_Id.SHP_CRYSTAL_BAG:
                        icon.SetImage(atlasShop, "Menu_Shop_CRYSTALBAG");
                        break;
                    case eShop_Id.SHP_CRYSTAL_SACK:
                        icon.SetImage(atlasShop, "Menu_Shop_CRYSTALSACK");
                        break;
                    case eShop_Id.SHP_CRYSTAL_BOX:
                        icon.SetImage(atlasShop, "Menu_Shop_CRYSTALBOX");
                        break;
                    case eShop_Id.SHP_CRYSTAL_CHEST:
                        icon.SetImage(atlasShop, "Menu_Shop_CRYSTALCHEST");
                        break;
                }
                icon.AdjustSize();
                // The description line is the pack's crystal count followed by the localized
                // crystal name.
                string addInfo = data.itemAmount.ToString() + " " + localization.Get(eItemTypeId.ITY_CRYSTAL);
                AdjustNameDescPosition();
                
                itemNameDesc.gameObject.SetActive(true);
                itemNameDesc.SetSkinColor(UITextMeshShadow.SkinColor.White);
                itemNameDesc.SetText(addInfo, 500);
                
				UIShop shop = UIMain.Instance.shop;
				// Crystal packs are priced in real money using the text the shop gives for this
				// id, and they can always be bought.
				currencySymbol = shop.GetCashPrice(data.id);
                resourceLabel.SetNormal(eItemTypeId.ITY_US_CURRENCY, currencySymbol);
                canBuy = true;
                break;
            case eItemTypeId.ITY_GOLD_DUST:
                int amount = 0;
                switch (data.id)
                {
                    case eShop_Id.SHP_GOLDDUST_10_PERCENT: 
                        icon.SetImage(atlasShop, "Menu_Shop_GOLDDUST10PERCENT");
                        // Percent packs are taken from the storage limit and truncated: with
                        // GoldDustMax 1000 the 10% pack gives 100 and the 50% pack gives 500. The
                        // 100% pack gives only the free space, so 300 already held leaves 700.
                        amount = (int)(invMax.GoldDustMax * 0.1f);
                        break;
                    case eShop_Id.SHP_GOLDDUST_50_PERCENT: 
                        icon.SetImage(atlasShop, "Menu_Shop_GOLDDUST50PERCENT");
                        amount = (int)(invMax.GoldDustMax * 0.5f);
                        break;
                    case eShop_Id.SHP_GOLDDUST_100_PERCENT: 
                        icon.SetImage(atlasShop, "Menu_Shop_GOLDDUST100PERCENT");
                        amount = invMax.GoldDustMax - inventory.GoldDust;
                        break;
                }
                icon.AdjustSize();
                // A negative amount is clamped to 0, which happens when the inventory already
                // holds more than the limit.
                if (amount < 0) amount = 0;
                AdjustNameDescPosition();
                string addInfo_gd = amount.ToString() + " " + localization.Get(eItemTypeId.ITY_GOLD_DUST);
                itemNameDesc.gameObject.SetActive(true);
                itemNameDesc.SetSkinColor(UITextMeshShadow.SkinColor.Gold);
                itemNameDesc.SetText(addInfo_gd, 500);

                // The crystal price is worked out from the amount. The check below passes the
                // negated price, as for buildings, and only changes the price colour.
                int crystalCost = CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_GOLD_DUST, amount);
                UIResourceLabel.State currencyState_gd = UIResourceLabel.State.s_Normal;
                bool cr_gd = InventoryHelper.CanAdd(playerDto.Id, 
                                                     inventory, 
                                                     invMax, 
                                                     eItemTypeId.ITY_CRYSTAL,
                                                     -(crystalCost));
                if (cr_gd == false)
                {
                    currencyState_gd = UIResourceLabel.State.s_NotEnoughtResource;
                }
                resourceLabel.Set(eItemTypeId.ITY_CRYSTAL, crystalCost, currencyState_gd );
                // The pack is locked when it would not fit: holding 950 of 1000, a 100 pack gives
                // 1050 and is refused. The 100% pack always fits, because its amount is the free
                // space.
                if ( (amount + inventory.GoldDust) > invMax.GoldDustMax )
                {
                    canBuy = false;
                    unlockText.gameObject.SetActive(true);
                    string message = localization.Get(eLocalizationId.MSG_GEN_RESOURCE_PACK_LOCKED);
                    unlockText.SetSkinColor(UITextMeshShadow.SkinColor.Red);
                    unlockText.SetText(message, 500);
                    
                }
                else
                {
                    canBuy = true;
                }
                // Saved so that code outside this class can read the amount and crystal price
                // shown to the player.
                resourceAmount = amount;
                crystalAmount = crystalCost;
                break;
            case eItemTypeId.ITY_ESSENCE:
                int amount_e = 0;
                switch (data.id)
                {
                    // Same rule as gold dust, based on EssenceMax and the essence held.
                    case eShop_Id.SHP_ESSENCE_10_PERCENT: 
                        icon.SetImage(atlasShop, "Menu_Shop_ESSENCE10PERCENT");
                        amount_e = (int)(invMax.EssenceMax * 0.1f);
                        break;
                    case eShop_Id.SHP_ESSENCE_50_PERCENT:
                        icon.SetImage(atlasShop, "Menu_Shop_ESSENCE50PERCENT");
                        amount_e = (int)(invMax.EssenceMax * 0.5f);
                        break;
                    case eShop_Id.SHP_ESSENCE_100_PERCENT: 
                        icon.SetImage(atlasShop, "Menu_Shop_ESSENCE100PERCENT");
                        amount_e = invMax.EssenceMax - inventory.Essence;
                        break;
                }
                icon.AdjustSize();
                if (amount_e < 0) amount_e = 0;
                AdjustNameDescPosition();
                string addInfo_e = amount_e.ToString() + " " + localization.Get(eItemTypeId.ITY_ESSENCE);
                itemNameDesc.gameObject.SetActive(true);
                itemNameDesc.SetSkinColor(UITextMeshShadow.SkinColor.Essence);
                itemNameDesc.SetText(addInfo_e, 500);

                int crystalCost_e = CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_ESSENCE, amount_e);
                UIResourceLabel.State currencyState_e = UIResourceLabel.State.s_Normal; 
                bool cr_e = InventoryHelper.CanAdd(playerDto.Id,
                                                   inventory,
                                                   invMax,
                                                   eItemTypeId.ITY_CRYSTAL,
                                                   -(crystalCost_e));
                if ( cr_e == false)
                {
                    currencyState_e = UIResourceLabel.State.s_NotEnoughtResource;
                }
                resourceLabel.Set(eItemTypeId.ITY_CRYSTAL, crystalCost_e, currencyState_e );
                // Same fit check as gold dust, using the essence limit.
                if ( (amount_e + inventory.Essence) > invMax.EssenceMax )
                {
                    canBuy = false;
                    unlockText.gameObject.SetActive(true);
                    string message = localization.Get(eLocalizationId.MSG_GEN_RESOURCE_PACK_LOCKED);
                    unlockText.SetSkinColor(UITextMeshShadow.SkinColor.Red);
                    unlockText.SetText(message, 500);
                    
                }
                else
                {
                    canBuy = true;
                }
                resourceAmount = amount_e;
                crystalAmount = crystalCost_e;
                break;
            case eItemTypeId.ITY_RAINBOWESSENCE:
                int amount_re = 0;
                switch (data.id)
                {
                    // Same rule again, based on RainbowEssenceMax and the rainbow essence held.
                    case eShop_Id.SHP_RAINBOWESSENCE_10_PERCENT: 
                        icon.SetImage(atlasShop, "Menu_Shop_RAINBOWESSENCE10PERCENT");
                        amount_re = (int)(invMax.RainbowEssenceMax * 0.1f);
                        break;
                    case eShop_Id.SHP_RAINBOWESSENCE_50_PERCENT: 
                        icon.SetImage(atlasShop, "Menu_Shop_RAINBOWESSENCE50PERCENT");
                        amount_re = (int)(invMax.RainbowEssenceMax * 0.5f);
                        break;
                    case eShop_Id.SHP_RAINBOWESSENCE_100_PERCENT: 
                        icon.SetImage(atlasShop, "Menu_Shop_RAINBOWESSENCE100PERCENT");
                        amount_re = invMax.RainbowEssenceMax - inventory.RainbowEssence;
                        break;
                }
                icon.AdjustSize();
                if (amount_re < 0) amount_re = 0;
                string addInfo_re = amount_re.ToString() + " " + localization.Get(eItemTypeId.ITY_RAINBOWESSENCE);
				
                AdjustNameDescPosition();
                itemNameDesc.gameObject.SetActive(true);
                itemNameDesc.SetSkinColor(UITextMeshShadow.SkinColor.RainbowEssence);
                itemNameDesc.SetText(addInfo_re, 500);

                int crystalCost_re = CrystalHelper.CalculateResourceCost(eItemTypeId.ITY_RAINBOWESSENCE, amount_re);
                UIResourceLabel.State currencyState_re = UIResourceLabel.State.s_Normal;
                bool cr_re = InventoryHelper.CanAdd(playerDto.Id,
                                                    inventory,
                                                    invMax,
                                                    eItemTypeId.ITY_CRYSTAL,
                                                    -(crystalCost_re));
                if (cr_re == false)
                {
                    currencyState_re = UIResourceLabel.State.s_NotEnoughtResource;
                }
                resourceLabel.Set(eItemTypeId.ITY_CRYSTAL, crystalCost_re, currencyState_re);
                // Same fit check, using the rainbow essence limit.
                if ((amount_re + inventory.RainbowEssence) > invMax.RainbowEssenceMax)
                {
                    canBuy = false;
                    unlockText.gameObject.SetActive(true);
                    string message = localization.Get(eLocalizationId.MSG_GEN_RESOURCE_PACK_LOCKED);
                    unlockText.SetSkinColor(UITextMeshShadow.SkinColor.Red);
                    unlockText.SetText(message, 500);
                    
                }
                else
                {
                    canBuy = true;
                }
                resourceAmount = amount_re;
                crystalAmount = crystalCost_re;
                break;
        }
        // Runs UpdateImmunitySpellState again and applies the look for the canBuy value just
        // decided.
        OnUIUpdate();
    }

    /// <summary>
    /// Moves the description line to the name's world position minus the height of the name's
    /// render bounds. Only the y value changes.
    /// </summary>
    void AdjustNameDescPosition()
    {
        // Uses world positions, so the result follows the name wherever its parent moves it.
        float height = itemName.transform.position.y;
        height -= itemName.gameObject.renderer.bounds.size.y;

        Vector3 pos = itemNameDesc.transform.position;
        pos.y = height;
        itemNameDesc.transform.position = pos;
    }

    /// <summary>
    /// It returns straight away for anything other than an immunity spell, leaving canBuy and the
    /// unlock text unchanged. forceLock shows the cooldown text even after the cooldown has ended.
    /// </summary>
    public void UpdateImmunitySpellState( bool forceLock = false)
    {
        eSpellId spellId;
        if (!IsImmunitySpell(out spellId))
            return;
        long currentTick = World.Instance.Clock.Ticks;
        // Buyable only when the immunity spell's cooldown is over at the world clock's current
        // tick.
        canBuy = PlayerDtoHelper.HasImmunitySpellCooldowned(Player.Instance.UserState.Dto, spellId,
                                                                    currentTick, GameData.Instance.data);
        if (canBuy == false || forceLock == true)
        {
            long cooldownTick = PlayerDtoHelper.GetImmunitySpellCooldownEndTicks(Player.Instance.UserState.Dto, spellId, GameData.Instance.data);
            unlockText.gameObject.SetActive(true);
            string message = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_SPELL_COOLDOWN);
            // The time left is the cooldown end tick minus the current tick, turned into a
            // TimeSpan and written under the localized cooldown message.
            unlockText.SetText(message + "\n" + StringUtils.FormatTimeString(System.TimeSpan.FromTicks(cooldownTick - currentTick),string.Empty));
            // Set true only in this branch, while a countdown is shown; both other branches clear
            // it.
            isEnableUpdateUICallBack = true;
        }
        else if (Player.Instance.UserState.Summary.Rating > (int)GameDefinitions.DEF_PLAYER_BATTLE_RATING_LIMIT_NO_IMMUNITY)
        {
            canBuy = false;
            unlockText.gameObject.SetActive(true);
            string message = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_IMMUNITY_SCORE_LIMIT);
            message = string.Format(message, (int)GameDefinitions.DEF_PLAYER_BATTLE_RATING_LIMIT_NO_IMMUNITY);
            unlockText.SetText(message);
            isEnableUpdateUICallBack = false;
        }
        else
        {
            unlockText.gameObject.SetActive(false);
            isEnableUpdateUICallBack = false;
        }
    }

    /// <summary>
    /// Called at the end of SetCurrentStatus. UpdateImmunitySpellState runs first so that the look
    /// uses the newest cooldown result.
    /// </summary>
    public override void OnUIUpdate()
    {
        UpdateImmunitySpellState();
        SetEnableVisual(canBuy);
    }

    public void SetEnableVisual( bool enabled )
    {
        // Does nothing when the shop has no current panel, for example before any panel is open.
        UIShop_ShopPanel currentPanel = UIMain.Instance.shop.GetCurrentShopPanel();
        if (currentPanel == null)
            return;

        if( false == enabled )
        {
            // The greyed look is applied to both the entry and its icon, clipped to the current
            // panel; the else branch removes both again.
            UIMain.Instance.SetSepiaToneClipping(currentPanel.gameObject, gameObject);
            icon.SetSepiaToneClipping(currentPanel.gameObject);
        }
        else
        {
            UIMain.Instance.RemoveSepiaToneClipping(currentPanel.gameObject, gameObject);
            icon.RemoveSepiaToneClipping(currentPanel.gameObject);
        }
    } 

    /// <summary>
    /// spellId is always assigned: NULL for items that are not spells, otherwise whatever GetEnum
    /// writes, even when the parse fails and the method returns false.
    /// </summary>
    public bool IsImmunitySpell( out eSpellId spellId )
    {
        spellId = eSpellId.NULL;
        if (data.typeId != eItemTypeId.ITY_SPELL)
            return false;

        bool res = TelreVo.DrUtils.GetEnum(out spellId, data.itemId);
        if (res == false)
            return false;
        return SpellHelper.IsImmunitySpell(spellId, GameData.Instance.data);
    }
}
