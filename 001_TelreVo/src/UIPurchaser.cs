/*
 * Lets the player pay a cost in one resource and, when they are short, buy the shortfall with
 * crystals. Check takes the cost and a callback. If the player can pay, the callback gets true at
 * once. If not, the popup shows the missing amount and its crystal price, or the shop button when
 * the cost itself is in crystals. OnUseCrystalClick spends the crystals, adds the resource
 * locally, sends the conversion command and reports success. The callback is kept in evPurchace,
 * and SendEvent clears it before calling it, so each Check reports once and Close reports false
 * only while a request is still open.
 */
using TelreVo.Ninja;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

public class UIPurchaser : UIEntity
{
	public UIResourceButton useCrystalButton;
	public UIButton closeButton;
	public UIButton enterShopButton;

	public UITextMeshShadow titleLabel;
	public UITextMeshShadow descLabel;

    /// <summary>
    /// The resource asked for, the shortfall to buy and the full cost, all set by Check when the
    /// player cannot pay.
    /// </summary>
    private eItemTypeId payType;
    private int payAmt;
    private int fullPayAmt;

    /// <summary>
    /// Crystal price of payAmt, set by Check and spent by OnUseCrystalClick.
    /// </summary>
    private int crystalAmt;

    public delegate void PurchaserEventHandler(bool isSuccess);
    public event PurchaserEventHandler evPurchace;

    public override void Start()
    {
        base.Start();

        closeButton.evClick += OnCloseClick;
        useCrystalButton.evClick += OnUseCrystalClick;
        enterShopButton.evClick += OnEnterShop;
    }

    private void SendEvent(bool b)
    {
        if(evPurchace == null)
        {
            return;
        }

        // The handler is cleared before the call, so it fires only once, and a handler that starts
        // a new Check is not refused as a duplicate.
        PurchaserEventHandler ev = evPurchace;
        evPurchace = null;

        ev(b);
    }

    public void OnUseCrystalClick(UIResourceButton sender)
    {
        InventoryMax invMax = Player.Instance.UserState.InventoryMax;
        PlayerDto player = Player.Instance.UserState.Dto;

        InventoryDto inv = player.Inventory;

        bool canAdd;
        // A negative amount tests whether the player holds at least crystalAmt crystals.
        canAdd = InventoryHelper.CanAdd(player.Id, inv, invMax, eItemTypeId.ITY_CRYSTAL, (-crystalAmt), false);
        if (canAdd)
        {
            // Checks the full cost, not just the shortfall, against the resource cap. When the cap
            // would be exceeded, nothing is spent and the request ends with false.
            bool isAble = IsOverMax(payType, fullPayAmt, invMax);
            if (isAble)
            {
                Close();

                SendEvent(false);
                return;
            }

            bool isSuccess;
            // Crystals are taken from the local inventory first; the resource is added only after
            // that succeeds.
            isSuccess = InventoryHelper.Add(player.Id, inv, invMax, eItemTypeId.ITY_CRYSTAL, -crystalAmt, "UIPurchaser_OnUseCrystalClick", false);
            if (!isSuccess)
            {
                SendEvent(false);
                Close();
                return;
            }

            isSuccess = InventoryHelper.Add(player.Id, inv, invMax, payType, payAmt, "UIPurchaser_OnUseCrystalClick", true);
            if (!isSuccess)
            {
                SendEvent(false);
                Close();
                return;
            }

            // The local inventory has already changed; this command sends the same conversion,
            // stamped with the clock's current ticks.
            ConvertCrystalToResourceCommandDto cmd = new ConvertCrystalToResourceCommandDto();
            cmd.Crystal = crystalAmt;
            cmd.ToItemTypeId = (int)payType;
            cmd.ToAmount = payAmt;

            // Prevent double clicking, when waiting for server
            useCrystalButton.Enable = false;

            long time = World.Instance.Clock.Ticks;
            World.Instance.FlushCommands(cmd, time);

			// Success is reported before Close, so the false that Close sends finds no handler
			// left.
			SendEventviaThread(true);

        }
        else
        {
            ShowEnterShop();
        }
    }

    public void SendEventviaThread(bool b)
    {
        SendEvent(b);
        UIMain.Instance.Refresh();
        Close();
    }
    public void OnEnterShop(UIButton sender)
    {
        Close();
        UIMain.Instance.shop.OpenPayItem();
    }

    public void OnCloseClick(UIButton sender)
    {
        Close();
    }

	public void Close()
	{
		InputManager.Instance.SetUIModalLock(false);
		// Closing while a request is open, whether by the close button or after a failure, reports
		// false to the caller.
		SendEvent(false);
		SetActive (false);
	}

    public void ShowEnterShop()
    {
        var local = GameData.Instance.data.Localization;
        titleLabel.SetText(local.Get(eLocalizationId.MSG_GEN_POPUP_NOT_ENOUGH_CRYSTAL_TITLE));
        descLabel.SetText(local.Get(eLocalizationId.MSG_GEN_POPUP_NOT_ENOUGH_CRYSTAL));
        useCrystalButton.SetActive(false);
        enterShopButton.SetActive(true);
        SetActive(true);
    }
    /// <summary>
    /// Returns true when amt is over the cap for type, using the player's own caps when none are
    /// given. Only gold dust, essence and rainbow essence log a message; any other type that is
    /// over the cap returns true without one.
    /// </summary>
    public bool IsOverMax(eItemTypeId type, int amt, InventoryMax invMax = null)
    {
        var local = GameData.Instance.data.Localization;

        if(invMax == null)
        {
            invMax = Player.Instance.UserState.InventoryMax;
        }

        bool isOverMax = invMax.IsOverMax(type, amt);
        if (!isOverMax)
        {
            return false;
        }

        eLocalizationId locId = eLocalizationId.MSG_NULL;
        switch (type)
        {
            case eItemTypeId.ITY_GOLD_DUST:
                locId = eLocalizationId.MSG_GEN_RESOURCE_CAP_FULL_GOLDDUST;
                break;
            case eItemTypeId.ITY_ESSENCE:
                locId = eLocalizationId.MSG_GEN_RESOURCE_CAP_FULL_ESSENCE;
                break;
            case eItemTypeId.ITY_RAINBOWESSENCE:
                locId = eLocalizationId.MSG_GEN_RESOURCE_CAP_FULL_RAINBOW_ESSENCE;
                break;
        }

        if (locId != eLocalizationId.MSG_NULL)
            UIStatic.Instance.logger.LogError(local.Get(locId));

        return true;
    }

    public void Check(eItemTypeId type, int amt, PurchaserEventHandler func)
    {
        // Only one request runs at a time: a second Check while one is open is dropped, and its
        // callback is never called.
        if(evPurchace != null)
        {
            UniversalLogger.LogInfo("Already have 1 purchacing");
            return;
        }

        // To prevent reusing.
        // If close when waiting for server, can't use the purchase again.
        useCrystalButton.Enable = true;

        var local = GameData.Instance.data.Localization;
        var player = Player.Instance.UserState.Dto;
        var inv = player.Inventory;
        InventoryMax invMax = Player.Instance.UserState.InventoryMax;

        evPurchace = func;

        // If the player can pay amt now, the callback gets true at once and no popup is shown.
        bool canAdd = InventoryHelper.CanAdd(player.Id, inv, invMax, type, (-amt), false);
        if (canAdd)
        {
            SendEvent(true);

        }
        else
        {
            payType = type;
            payAmt = amt;
            fullPayAmt = amt;

            // payAmt becomes the shortfall: a cost of 500 gold dust with 320 held gives payAmt
            // 180, while fullPayAmt stays 500.
            switch (payType)
            {
                case eItemTypeId.ITY_GOLD_DUST:
                    payAmt -= inv.GoldDust;
                    break;

                case eItemTypeId.ITY_ESSENCE:
                    payAmt -= inv.Essence;
                    break;

                case eItemTypeId.ITY_RAINBOWESSENCE:
                    payAmt -= inv.RainbowEssence;
                    break;

                case eItemTypeId.ITY_CRYSTAL:
                    payAmt -= inv.Crystal;
                    break;

                // An unknown type is logged, and the method returns without showing anything.
                default:
                    UniversalLogger.LogInfo("Unkown payType " + type);
                    return;
            }


            // A crystal cost cannot be bought with crystals, so the shop popup is shown instead.
            if (type == eItemTypeId.ITY_CRYSTAL)
            {
                ShowEnterShop();
                return;
            }

            InputManager.Instance.SetUIModalLock(true);
            SetActive(true);
            string strType = local.Get(payType);

			string strText = local.Get(eLocalizationId.MSG_GEN_BUY_MISSING_RESOURCES_HEADER);
			titleLabel.SetText(string.Format(strText,strType)); 
			
            strText = local.Get(eLocalizationId.MSG_GEN_BUY_MISSING_RESOURCES_TEXT);
            descLabel.SetText(string.Format(strText, payAmt, strType), 850f);

            // Through Set_ByCheckInv, the crystal button shows this price in red when the player
            // cannot afford it.
            crystalAmt = CrystalHelper.CalculateResourceCost(payType, payAmt);
            useCrystalButton.Set_ByCheckInv(eItemTypeId.ITY_CRYSTAL, crystalAmt);
			enterShopButton.SetActive(false);		
			useCrystalButton.SetActive(true);
		}
    }
}
