using UnityEngine;

using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

/// <summary>
/// One hero tile: the next level's cost, or why the hero cannot be upgraded now. Whether the lab is
/// busy comes from the cached research lab.
/// </summary>
public class UIResearchLab_HeroPanel_Item : UIButton
{
    #region Properties

    public eEntityAssetId characterId { get; private set; }
    public int characterLevel { get; private set; }
    public UIResourceLabel.State resourceState { get; private set; }
    public string requirementDescStr { get; private set; }
    public bool isEnabled { get { return mEnabled; } }

    #endregion

    #region Interface	

    public UIResourceLabel   	    trainCostDesc;
    public UIUnitDeployedIcon        unitIcon;

    public exSprite                  iconBg;
    public exSprite                  iconBgInactive;

    private ResearchLab mResearchLab = null;
    private bool mEnabled = false;

    public UITextMeshShadow          requirementDesc;

    public GameObject 			    highlight;
    public GameObject lockIndicator;

    public UIResearchLab_HeroPanel_Item() {
        characterId = eEntityAssetId.CBS_NULL;
    }

    public override string debugName()
    {
        return "UIResearchLab_CharPanel_Item";
    }

    public void SetCharacter(eEntityAssetId charId)
    {
        characterId = charId;
        // characterLevel is the next level, one above the world level. It stays 1 until
        // RefreshCharacter reads the real level; the icon shows characterLevel - 1.
        characterLevel = 1;
        mResearchLab = World.Instance.CachedResearchLab as ResearchLab;

        mEnabled = false;
        requirementDescStr = string.Empty;
        resourceState = UIResourceLabel.State.s_Normal;

        highlight.SetActive(false);
        lockIndicator.SetActive(false);
        trainCostDesc.gameObject.SetActive(false);
        requirementDesc.gameObject.SetActive(false);

        unitIcon.gameObject.SetActive(true);
        unitIcon.SetChar(characterId, 1, characterLevel - 1);

        iconBg.gameObject.SetActive(false);
        iconBgInactive.gameObject.SetActive(false);
    }

    public void RefreshCharacter() {
        GameData.Data data = GameData.Instance.data;
        Localization localize = data.Localization;

        // A hero at level 3 gives 4 here, so the requirements for level 4 are read. A result of 1
        // means the hero is still locked.
        characterLevel = World.Instance.GetCharLevel(characterId) + 1;

        highlight.SetActive(false);
        lockIndicator.SetActive(false);

        CharacterRequireProperties reqProp = data.CharacterData.GetRequireProperties(characterId, characterLevel);

        requirementDescStr = string.Empty;
        resourceState = UIResourceLabel.State.s_Normal;

        //throws research lab is busy
        if(mResearchLab.data.FindEvent() != null) {
            // Any running research lab event disables hero tiles as well. The highlight needs
            // research type RLT_CHAR and this hero's id.
            requirementDescStr = localize.Get(eLocalizationId.MSG_GEN_TROOP_UPGRADE_ALREADY_IN_PROGRESS);
            resourceState = UIResourceLabel.State.s_Disable;

            ResearchLabParamData param = mResearchLab.GetParamData();
            if(param != null) {
                if (param.currentResearchType == (int)eResearchLabType.RLT_CHAR &&
                    (eEntityAssetId)param.currentResearchItemId == characterId) {
                    highlight.SetActive(true);
                }
            }
        }

        //research disable

        mEnabled = reqProp != null && characterLevel > 1 && mResearchLab.data.CanUnlock(reqProp.unlockReqType, reqProp.unlockReqValue);
        // Enabled needs next-level data, an unlocked hero and the lab meeting the unlock
        // requirement; a busy lab disables the tile further down.
        if (!mEnabled) {
            trainCostDesc.gameObject.SetActive(false);
            requirementDesc.gameObject.SetActive(true);

            if (reqProp == null) {
                // max level
                requirementDescStr = localize.Get(eLocalizationId.MSG_GEN_MAX_TROOP_LEVEL);
            }
            else {
                string str;
                if (characterLevel == 1) {
                    // The key is "MSG_NAME_" plus the required building's enum name. Enum.Parse
                    // throws if eLocalizationId has no such entry.
                    str = localize.Get((eLocalizationId)System.Enum.Parse(typeof(eLocalizationId), "MSG_NAME_" + reqProp.reqBuildId.ToString()));

                    requirementDescStr = localize.Get(eLocalizationId.MSG_GEN_REQUIRED_RESEARCHLAB_LEVEL);
                    requirementDescStr = string.Format(requirementDescStr, reqProp.reqBuildLv, str);

                    lockIndicator.SetActive(true);
                }
                else {
                    str = localize.Get(mResearchLab.data.GetBuildingProp().Name);
                    requirementDescStr = localize.GetUnlockRequiredMessage( reqProp );
                }
            }

            requirementDesc.SetText( requirementDescStr, 300.0f);

            // At max level the label keeps the text set above, while requirementDescStr, logged on
            // click, gets a different message.
            if (reqProp == null) {
                requirementDescStr = localize.Get(eLocalizationId.MSG_GEN_TROOP_ALREADY_AT_MAX_LEVEL);

            }

            resourceState = UIResourceLabel.State.s_Disable;


        }
        else {
            trainCostDesc.gameObject.SetActive(true);
            requirementDesc.gameObject.SetActive(false);
            unitIcon.gameObject.SetActive(true);

            UIResourceLabel.State type = UIResourceLabel.State.s_Normal;
            // The cost is negated to test paying it. A busy lab's message is kept, because
            // resourceState only changes from s_Normal.
            if ( !mResearchLab.data.CanAdd(reqProp.unlockPayType, -reqProp.unlockPayAmt, Player.Instance.UserState.InventoryMax)) {
                if (resourceState == UIResourceLabel.State.s_Normal) {
                    resourceState = UIResourceLabel.State.s_NotEnoughtResource;
                    requirementDescStr = string.Format(localize.Get(eLocalizationId.MSG_GEN_NOT_ENOUGH_RESOURCE), localize.Get(reqProp.unlockPayType));
                }

                type = UIResourceLabel.State.s_NotEnoughtResource;
            }

            trainCostDesc.Set(reqProp.unlockPayType, reqProp.unlockPayAmt, type );
        }

        unitIcon.SetLevel(characterLevel - 1);

        // Applied after the cost label, so a tile blocked by a busy lab still shows its cost.
        if (resourceState == UIResourceLabel.State.s_Disable) {
            mEnabled = false;
        }        
        
        iconBg.gameObject.SetActive(mEnabled);
        iconBgInactive.gameObject.SetActive(!mEnabled);
        
        if (!mEnabled && !highlight.activeSelf)
            UIMain.Instance.SetSepiaToneClipping( UIMain.Instance.researchLab.main.charPanel.gameObject, unitIcon.gameObject );
        else
            UIMain.Instance.RemoveSepiaToneClipping( UIMain.Instance.researchLab.main.charPanel.gameObject, unitIcon.gameObject );
        
    }

    public CharacterRequireProperties GetReqProp() {
        if (characterLevel == 1) {
            return null;
        }
		
        CharacterData charData = GameData.Instance.data.CharacterData;
        int maxLevel = charData.GetMaxLevel(characterId);
        // With max level 10 and the hero at 10, characterLevel is 11, so null is returned.
        if ( characterLevel > maxLevel )
			return null;

        return charData.GetRequireProperties(characterId, characterLevel);
    }

    #endregion
}
