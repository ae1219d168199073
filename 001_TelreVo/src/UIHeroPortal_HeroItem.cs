/*
 * One hero entry in the portal. SetHero binds a hero id and loads its portrait, its name and the
 * relic collection tied to the hero's level-1 requirement. Refresh then works out whether the hero
 * can be obtained, based on the player's inventory, the throne unlock rule and that relic set. The
 * result, exposed as isEnabled, decides which texts show, whether the images are sepia-toned and
 * how the cost label is drawn. Refresh relies on SetHero having set heroId and relicCollectionData
 * first.
 */
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using UnityEngine;

public class UIHeroPortal_HeroItem : UIEntity
{
    public eEntityAssetId heroId;

    public UITextMeshShadow heroNameText;

    public UIInfo_PropImg heroImg;
    public exSpriteBorder heroImgBg;

    public UIResourceLabel trainCostResource;

    public string requirementDescStr;
    public UITextMeshShadow requirementDesc;

    public UITextMeshShadow availableDesc;

    public UIButton heroBtn;
    public UIButton infoBtn;

    public UIHeroPortal_RelicPanel relicPanel;
    public RelicCollectionProperties relicCollectionData;

    /// <summary>
    /// Result of the last Refresh; it stays false until Refresh runs.
    /// </summary>
    private bool mEnabled;

    public override string debugName()
    {
        return "UIHeroPortal_HeroItem";
    }

    public bool isEnabled
    {
        get { return mEnabled; }
    }

    public void SetHero(eEntityAssetId heroId)
    {
        this.heroId = heroId;

        heroImg.SetImage(heroId, 1, UIInfo_PropImg.ImageMode.IM_IMAGE);

        Localization localization = GameData.Instance.data.Localization;
        HeroData heroData = GameData.Instance.data.HeroData;
        CharacterData characterData = GameData.Instance.data.CharacterData;
        CharacterProperties charProp = characterData.GetProperties(heroId);

        heroNameText.SetText(localization.Get(charProp.name));

        // The level-1 requirement gives a building id and a level, and that pair is used to look
        // up this hero's relic collection.
        CharacterRequireProperties reqProp = GameData.Instance.data.CharacterData.GetRequireProperties(heroId, 1);
        relicCollectionData = heroData.GetRelicCollectionPropertiesByReward(reqProp.reqBuildId, reqProp.reqBuildLv);
        // Marks the relic panel as not an enhancement view before filling it.
        relicPanel.isEnhanceHero = false;
        relicPanel.SetRelics(relicCollectionData);
        // The unique add keeps a single info handler across repeated SetHero calls.
        infoBtn.AddUniqueEventHandler(OnInfoClicked);
    }

    public void Refresh()
    {
        Localization localization = GameData.Instance.data.Localization;        
        // A non-null hero is treated below as already owned and shown as 1/1.
        HeroDto hero = HeroHelper.GetHero(Player.Instance.UserState.Dto.Inventory, heroId);

        // Unlock rules and cost come from level 1 of the throne building linked to this hero.
        eEntityAssetId throneEntityAssetId = HeroHelper.GetThroneIdByHero(heroId.ToString(), GameData.Instance.data);
        BuildingProperties build = GameData.Instance.data.BuildingData.GetProperties(throneEntityAssetId);
        BuildingLevelProperties throneData = build.GetLevelData(1);

        // The hero is obtainable only if it is not owned and the throne's unlock requirement
        // passes for the player's map and the world.
        mEnabled = hero == null &&
            PlayerDtoHelper.CanUnlock(Player.Instance.MapState.Dto, World.Instance.Dto, throneData.unlockReqType, throneData.unlockReqValue);

        HeroPortal entity = UIMain.Instance.heroPortal.heroPortalEntity;

        requirementDescStr = string.Empty;

        // A missing relic blocks an otherwise obtainable hero, and its message takes priority over
        // the unlock message below.
        if (mEnabled == true && HeroHelper.IsRelicCollectionComplete(Player.Instance.MapState.Dto.Inventory, relicCollectionData) == false)
        {
            requirementDescStr = localization.Get(eLocalizationId.MSG_GEN_REQUIRED_RELIC_MISSING);
            mEnabled = false;
        }
            
        if (mEnabled == false)
        {
            // If the hero is owned, only the 1/1 count shows. The cap-reached message is stored in
            // requirementDescStr but not put on screen.
            if (hero != null)
            {
                availableDesc.gameObject.SetActive(true);
                availableDesc.SetText(localization.Get(eLocalizationId.MSG_GEN_SHOP_AVAILABLE) + "1/1");

                requirementDesc.gameObject.SetActive(false);

                requirementDescStr = localization.Get(eLocalizationId.MSG_GEN_BUILDING_CAP_REACHED);
            }
            else
            {
                availableDesc.gameObject.SetActive(false);

                requirementDesc.gameObject.SetActive(true);
                // Falls back to the throne's unlock requirement text when no relic message was
                // set.
                if (requirementDescStr == string.Empty)
                    requirementDescStr = localization.GetUnlockRequiredMessage(throneData);
                requirementDesc.SetText(requirementDescStr);
            }            
            
            // Sepia is applied to the portrait and its background, clipped to the hero panel. The
            // enabled branch removes it.
            UIMain.Instance.SetSepiaToneClipping(UIMain.Instance.heroPortal.heroPanel.gameObject, heroImg.gameObject);
            UIMain.Instance.SetSepiaToneClipping(UIMain.Instance.heroPortal.heroPanel.gameObject, heroImgBg.gameObject);

            trainCostResource.gameObject.SetActive(false);
        }
        else
        {
            trainCostResource.gameObject.SetActive(true);
            requirementDesc.gameObject.SetActive(false);
            availableDesc.gameObject.SetActive(true);

            UIMain.Instance.RemoveSepiaToneClipping(UIMain.Instance.heroPortal.heroPanel.gameObject, heroImg.gameObject);
            UIMain.Instance.RemoveSepiaToneClipping(UIMain.Instance.heroPortal.heroPanel.gameObject, heroImgBg.gameObject);

            availableDesc.SetText(localization.Get(eLocalizationId.MSG_GEN_SHOP_AVAILABLE) + "0/1");

            // The payment is tested as a negative add against the inventory maximum; for example,
            // a price of 500 is checked as adding -500.
            if (entity.data.CanAdd(throneData.PayType, -throneData.PayAmt, Player.Instance.UserState.InventoryMax))
            {
                trainCostResource.Set(throneData.PayType, throneData.PayAmt, UIResourceLabel.State.s_Normal);
            }
            else
            {
                // If the hero cannot be paid for, the label shows its shortage state and
                // requirementDescStr holds the not-enough message, while isEnabled stays true.
                requirementDescStr = string.Format(localization.Get(eLocalizationId.MSG_GEN_NOT_ENOUGH_RESOURCE), localization.Get(throneData.PayType));
                trainCostResource.Set(throneData.PayType, throneData.PayAmt, UIResourceLabel.State.s_NotEnoughtResource);
            }
        }

        // Relic icons are refreshed against the hero panel object in every branch.
        relicPanel.Refresh(UIMain.Instance.heroPortal.heroPanel.gameObject);
    }

    public void OnInfoClicked(UIButton sender)
    {
        UIInfo popupUI = UIMain.Instance.info;

        // The info popup is opened before its mode and character are set.
        UIMain.Instance.OpenInfo();
        popupUI.isUpgradeInfo = false;
        popupUI.SetCharacter(heroId);
    }
}
