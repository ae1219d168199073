/*
 * Shows one troop card in the training panel. SetCharacter ties the card to an asset id, a shed
 * and its owning panel. UpdateCharacter then works out the troop's level, its requirement, its
 * cost colour and whether it is enabled, and finishes by calling UpdateCharacterCount to show
 * inventory and queued counts and a sepia tint. Pressing the card sends one click to the panel,
 * and holding it repeats the click, faster after 20 repeats.
 */
using System;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

using UnityEngine;

public class UIBuildTroops_Item : UIButton
{
    public eEntityAssetId assetId;
    public int characterLevel;

    private TrainingShed mTrainingShed;

    public UITextMeshShadow trainCostDesc;
    public UITextMeshShadow inProgressCount;

    public string requirementDescStr;

    public UITextMeshShadow requirementDesc;

    public UITextMeshShadow characterCountText;

    public exSpriteBorder characterCountBg;

    public UITextMeshShadow characterLvText;

    /// <summary>
    /// False when there is no requirement data, the shed level is too low, or the queue is full.
    /// The panel ignores clicks on a disabled item.
    /// </summary>
    private bool mEnabled;

    public UIInfo_PropImg characterImg;

    public UIButton infoBtn;

    public bool isEnabled
    {
        get { return mEnabled; }
    }

    private bool isPressed;
    private UIBuildTroops_Panel owner;

    public override string debugName()
    {
        return "UIBuildTroops_Item";
    }

    public void SetCharacter(eEntityAssetId charId, TrainingShed train_ent, UIBuildTroops_Panel owner)
    {
        mTrainingShed = train_ent;
        assetId = charId;
        characterLevel = 1;

        var obj = characterImg.gameObject;

        characterImg.SetImage(assetId, characterLevel, UIInfo_PropImg.ImageMode.IM_SLICE);

        UIMain.Instance.troops.troopsPanel.ForceAddPanel(obj);

        this.owner = owner;
        isPressed = false;
        isEnableUpdateUICallBack = true;
        // The press-repeat timing starts here at 0.8 seconds and 20 slow repeats. OnUp restores
        // the same values.
        uiUpdateInterval = 0.8f;

        infoBtn.AddUniqueEventHandler(OnInfoClicked);

        animationSpeed = 3;
        doubleSpeedCount = 20;
    }

    public void UpdateCharacterCount(bool is_full)
    {
        // Index into the inventory troop counts by the asset id's offset from CharactersFirst.
        var count = Player.Instance.MapState.Dto.Inventory.Troops[(int)assetId -
                                                                  (int)
                                                                      eEntityAssetIdEnums.CharactersFirst];
        var troopData = mTrainingShed.GetParamData();
        if (troopData != null)
        {
            var troopCount = troopData.GetInProgressTroopCount(assetId);
            inProgressCount.SetText("x" + troopCount.ToString());

            // The queued-count label is hidden when the count is zero. UpdateCharacter reactivates
            // it for enabled items before calling this method.
            if (troopCount == 0)
                inProgressCount.gameObject.SetActive(false);
        }

        characterCountText.SetText(count.ToString());
        characterLvText.SetText("Lv " + characterLevel.ToString());

        // A full queue can only disable the item here. Re-enabling happens in UpdateCharacter,
        // which sets mEnabled before calling this method.
        if (is_full)
        {
            mEnabled = false;
        }

        if (!isEnabled)
        {
            UIMain.Instance.SetSepiaToneClipping(owner.gameObject, characterImg.gameObject);
        }
        else
        {
            UIMain.Instance.RemoveSepiaToneClipping(owner.gameObject, characterImg.gameObject);
        }
    }

    public void UpdateCharacter(bool is_full, bool is_inventory_full, int current_queue_count, int max_queue_count)
    {
        mTrainingShed = UIMain.Instance.troops.trainingShed;
        if (mTrainingShed == null)
            return;

        if (is_inventory_full)
        {
            characterCountBg.color = new Color(1f, 0, 0, 0.6f);
        }
        else
        {
            characterCountBg.color = new Color(0.2f, 0.2f, 0.2f, 0.8f);
        }


        var inventory = Player.Instance.MapState.Dto.Inventory;
        var characetrsIdx = ((int)assetId - (int)eEntityAssetIdEnums.CharactersFirst);
        characterLevel = inventory.ResearchState.TroopsLevel[characetrsIdx];

        // 요구 조건 쿼리.
        var require = GameData.Instance.data.CharacterData.GetRequireProperties(assetId, characterLevel);
        var loc = GameData.Instance.data.Localization;
        // The item is disabled when there is no requirement data or when the shed is below
        // reqBuildLv.
        if (require == null || (mTrainingShed.Level < require.reqBuildLv))
        {
            mEnabled = false;
        }
        else
        {
            mEnabled = true;
        }

        if (!is_full)
        {
            var charData = GameData.Instance.data.CharacterData;
            var charProperty = charData.GetProperties(assetId);
            // Even when the queue is not full yet, this troop counts as full if its size would
            // overflow it. For example, a storeCapacity of 5 plus 18 queued is more than a maximum
            // of 20.
            if (charProperty.storeCapacity + current_queue_count > max_queue_count)
            {
                is_full = true;
            }
        }

        requirementDescStr = String.Empty;
        var alpha = characterImg.GetComponent<exSprite>();

        if (mEnabled == false)
        {
            trainCostDesc.gameObject.SetActive(false);
            requirementDesc.gameObject.SetActive(true);
            var buildingName = loc.Get(mTrainingShed.data.GetBuildingProp().Name);
            var desc = require == null ? String.Empty : string.Format(loc.Get(eLocalizationId.MSG_GEN_REQUIRED_TRAININGSHED_LEVEL), require.reqBuildLv,
                buildingName);
            requirementDescStr = desc;
            requirementDesc.SetText(desc, 180);
            characterLvText.gameObject.SetActive(false);
            inProgressCount.gameObject.SetActive(false);
            alpha.color = new Color(1f, 1f, 1f, 0.5f);
        }
        else
        {
            trainCostDesc.gameObject.SetActive(true);
            requirementDesc.gameObject.SetActive(false);
            characterLvText.gameObject.SetActive(true);
            inProgressCount.gameObject.SetActive(true);

            // require cannot be null here, because a null requirement already set mEnabled to
            // false. The cost turns red when CanAdd rejects subtracting payAmt.
            if (!mTrainingShed.data.CanAdd(require.payType, -require.payAmt, Player.Instance.UserState.InventoryMax))
            {
                trainCostDesc.SetSkinColor(UITextMeshShadow.SkinColor.Red);
            }
            else
            {
                trainCostDesc.SetSkinColor(UITextMeshShadow.SkinColor.Essence);
            }

            trainCostDesc.SetText(require.payAmt.ToString());
            alpha.color = new Color(1f, 1f, 1f, 1f);
        }

        UpdateCharacterCount(is_full);
    }

    /// <summary>
    /// Only the first press sends a click directly. OnUIUpdate repeats the click while isPressed
    /// stays true, and resetting the timer restarts the repeat countdown.
    /// </summary>
    public override bool OnDown(Vector2 pos)
    {
        uiUpdatetTimer = 0;
        if (isPressed == false)
        {
            owner.OnTroopsClick(this);
        }
        isPressed = true;

        return base.OnDown(pos);
    }

    public override bool OnMultiTouch(InputManager.MyTouch[] touches)
    {
        // A second touch ends the press, which stops the repeats.
        OnUp(touches[0].pos, false);

        return base.OnMultiTouch(touches);
    }

    public override bool OnUp(Vector2 pos, bool retainHit)
    {
        isPressed = false;
        uiUpdateInterval = 0.8f;
        doubleSpeedCount = 20;
        return base.OnUp(pos, true);
    }

    int doubleSpeedCount = 20;
    /// <summary>
    /// While the card is held, each tick counts down, plays the down animation and sends another
    /// click. The interval is 0.08 seconds until the counter reaches zero and 0.05 seconds after
    /// that.
    /// </summary>
    public override void OnUIUpdate()
    {
        if (isPressed == true)
        {
            doubleSpeedCount--;
            StartDownAnimation(0.03f);

            owner.OnTroopsClick(this);

            if (doubleSpeedCount > 0)
            {
                uiUpdateInterval = 0.08f;
            }
            else
            {
                uiUpdateInterval = 0.05f;
            }
        }

        base.OnUIUpdate();
    }

    /// <summary>
    /// Tells the tutorial controller when one exists, then opens the info screen for this troop in
    /// non-upgrade mode.
    /// </summary>
    public void OnInfoClicked(UIButton sender)
    {
        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.OnInfoClicked();
        }
        var charInfo = UIMain.Instance.info;

        UIMain.Instance.OpenInfo();
        charInfo.isUpgradeInfo = false;
        charInfo.SetCharacter(assetId);
    }
}
