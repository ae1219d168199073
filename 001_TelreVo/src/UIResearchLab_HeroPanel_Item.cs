/*
 * One hero portal tile, mirroring the research lab character tile with hero-specific rules. The
 * level comes from the hero stored in the map state inventory, not from a world lookup. The
 * in-progress highlight uses the portal's upgrading hero id, and an incomplete relic collection
 * blocks the upgrade. Empty CBS_NULL slots are disabled in SetCharacter and skipped by
 * RefreshCharacter.
 */
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.GameData;
using UnityEngine;

public partial class UIResearchLab_HeroPanel_Item : UIButton
{
  public UIResourceLabel trainCostDesc;
  public UIUnitDeployedIcon icon;
  public exSprite iconBg, iconBgInactive;

  /// <summary>
  /// Cached from World.Instance.CachedHeroPortal in SetCharacter, and RefreshCharacter depends on
  /// it.
  /// </summary>
  private HeroPortal mHeroPortal;
  private bool mEnabled;

  public UITextMeshShadow requirementDesc;

  public GameObject highlight;
  public GameObject lockIndicator;


  public UIResearchLab_HeroPanel_Item() : base()
  {
    this.characterId = eEntityAssetId.CBS_NULL;
  }

  public override string debugName()
  {
    return "UIResearchLab_HeroPanel_Item";
  }

  /// <summary>
  /// Publicly settable, unlike the other state. HeroPanel.OnCharClick(assetId) matches tiles on
  /// this value.
  /// </summary>
  public eEntityAssetId characterId
  {
    get; set;
  }

  public int characterLevel
  {
    get; private set;
  }

  public UIResourceLabel.State resourceState
  {
    get; private set;
  }

  public string requirementDescStr
  {
    get; private set;
  }

  public bool isEnabled
  {
    get{ return mEnabled; }
  }

  public void SetCharacter(eEntityAssetId charId)
  {
    this.characterId = charId;
    this.characterLevel = 1;
    mHeroPortal = World.Instance.CachedHeroPortal as HeroPortal;

    mEnabled = false;
    requirementDescStr = string.Empty;
    resourceState = UIResourceLabel.State.s_Normal;
    highlight.SetActive(false);
    lockIndicator.SetActive(false);

    trainCostDesc.gameObject.SetActive(false);
    requirementDesc.gameObject.SetActive(false);

    // Update icon
    if(charId != eEntityAssetId.CBS_NULL)
    {
      icon.gameObject.SetActive(true);
      icon.SetChar(characterId, 1, (this.characterLevel-1));
      this.iconBgInactive.gameObject.SetActive(false);
    }
    else
    {
      // An empty slot is disabled through the base Enabled property and shows only the inactive
      // background. Because RefreshCharacter returns early for it, it stays in this state.
      this.Enabled = false;
      icon.gameObject.SetActive(false);
      this.iconBgInactive.gameObject.SetActive(true);
    }
    this.iconBg.gameObject.SetActive(false);

  }

  public void RefreshCharacter()
  {
    if(this.characterId == eEntityAssetId.CBS_NULL) return;

    this.highlight.SetActive(false);
    this.lockIndicator.SetActive(false);
    GameData.Data gameData = GameData.Instance.data;
    Localization loc = GameData.Instance.data.Localization;
    var playerDto = Player.Instance.MapState.Dto;
    // A hero missing from the inventory is treated as level 1, meaning locked.
    HeroDto character = HeroHelper.GetHero(inventory: playerDto.Inventory, heroId: this.characterId);

    if(character == null)
      this.characterLevel = 1;
    else
      this.characterLevel = character.Level + 1;

    CharacterRequireProperties requireProp = gameData.CharacterData.GetRequireProperties(characterId, this.characterLevel);

    requirementDescStr = string.Empty;
    resourceState = UIResourceLabel.State.s_Normal;

    // While the portal has a pending event, every tile is disabled and only the hero being
    // upgraded is highlighted.
    if(mHeroPortal.data.FindEvent() != null)
    {
      requirementDescStr = loc.Get(eLocalizationId.MSG_GEN_TROOP_UPGRADE_ALREADY_IN_PROGRESS);
      resourceState = UIResourceLabel.State.s_Disable;

      var ingProgCharacter = mHeroPortal.GetUpgradingHeroId();
      if(ingProgCharacter != eEntityAssetId.CBS_NULL && ingProgCharacter == this.characterId)
      {
        this.highlight.SetActive(true);
      }
    }

    // next level is alapable
    mEnabled = (requireProp != null
                && this.characterLevel > 1
                && mHeroPortal.data.CanUnlock(requireProp.unlockReqType
                                              , requireProp.unlockReqValue
                                              ));

    if(mEnabled)
    {
      // Reaching here means characterLevel is above 1, so the hero was found and character.Level +
      // 1 equals characterLevel. The relic collection that rewards this hero at that level must be
      // complete.
      var relicProp = GameData.Instance.data.HeroData.GetRelicCollectionPropertiesByReward(characterId, character.Level + 1);
      if(!HeroHelper.IsRelicCollectionComplete(playerDto.Inventory, relicProp))
      {
        requirementDescStr = loc.Get(eLocalizationId.MSG_GEN_REQUIRED_RELIC_MISSING);
        mEnabled = false;
      }
    }

    if(!mEnabled)
    {
      this.trainCostDesc.gameObject.SetActive(false);
      this.requirementDesc.gameObject.SetActive(true);

      if(requireProp == null)
      {
        this.requirementDescStr = loc.Get(eLocalizationId.MSG_GEN_MAX_TROOP_LEVEL);
      }
      else
      {
        if(this.characterLevel == 1)
        {
          string hpName = loc.Get("MSG_NAME_" + requireProp.reqBuildId.ToString());
          this.requirementDescStr = string.Format(loc.Get(eLocalizationId.MSG_GEN_REQUIRED_HERO_PORTAL_LEVEL), requireProp.reqBuildLv, hpName);

          this.lockIndicator.SetActive(true);
        }
        else
        {
          // An earlier message, such as the busy or relic-missing one, is kept; the generic unlock
          // message fills only an empty string.
          if(requirementDescStr == string.Empty)
          {
            this.requirementDescStr = loc.GetUnlockRequiredMessage(requireProp);
          }
        }
      }

      // The tile shows this text. At max level the stored string is then replaced by the guardian
      // max-level message below.
      this.requirementDesc.SetText(this.requirementDescStr, 300f, null);

      if(requireProp == null)
      {
        this.requirementDescStr = loc.Get(eLocalizationId.MSG_GEN_GUARDIAN_ALREADY_AT_MAX_LEVEL);
      }

      this.resourceState = UIResourceLabel.State.s_Disable;
    }
    else
    {
      this.trainCostDesc.gameObject.SetActive(true);
      this.requirementDesc.gameObject.SetActive(false);
      this.icon.gameObject.SetActive(true);

      UIResourceLabel.State trainCostState = UIResourceLabel.State.s_Normal;
      // A negated cost passed to CanAdd checks affordability. The not-enough message replaces the
      // text only when the state is still Normal.
      if(!mHeroPortal.data.CanAdd(requireProp.unlockPayType
                                  , 0 - requireProp.unlockPayAmt
                                  , Player.Instance.UserState.InventoryMax
                                  ))
      {
        if(this.resourceState == UIResourceLabel.State.s_Normal)
        {
          this.resourceState = UIResourceLabel.State.s_NotEnoughtResource;
          this.requirementDescStr = string.Format(loc.Get(eLocalizationId.MSG_GEN_NOT_ENOUGH_RESOURCE), loc.Get(requireProp.unlockPayType));
        }
        trainCostState = UIResourceLabel.State.s_NotEnoughtResource;
      }
      this.trainCostDesc.Set(requireProp.unlockPayType, requireProp.unlockPayAmt, trainCostState);
    }

    icon.SetLevel((this.characterLevel - 1));

    // The busy state overrides any enabled result from above.
    if(this.resourceState == UIResourceLabel.State.s_Disable)
    {
      this.mEnabled = false;
    }

    this.iconBg.gameObject.SetActive(this.mEnabled);
    this.iconBgInactive.gameObject.SetActive(!this.mEnabled);

    // Disabled tiles are sepia-toned inside the hero panel unless they are highlighted as the
    // upgrade in progress.
    if(!this.mEnabled && !highlight.activeSelf)
    {
      UIMain.Instance.SetSepiaToneClipping(UIMain.Instance.researchLab.main.heroPanel.gameObject, icon.gameObject);
    }
    else
    {
      UIMain.Instance.RemoveSepiaToneClipping(UIMain.Instance.researchLab.main.heroPanel.gameObject, icon.gameObject);
    }
  }//END RefreshCharacter

  /// <summary>
  /// Returns null for locked heroes and for levels past the maximum; otherwise it returns the
  /// requirement row for the next level.
  /// </summary>
  public CharacterRequireProperties GetReqProp()
  {
    if(this.characterLevel == 1) return null;

    CharacterData characterData = GameData.Instance.data.CharacterData;

    int maxLevel = characterData.GetMaxLevel(this.characterId);

    if(this.characterLevel > maxLevel) return null;

    return characterData.GetRequireProperties(this.characterId, this.characterLevel);
  }

}//END UIResearchLab_HeroPanel_Item
