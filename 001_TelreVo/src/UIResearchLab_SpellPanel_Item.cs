/*
 * A button for one spell in the research list that works out the next level to research, whether
 * it can start, and how it should look. SetSpell resets the item to a neutral level-1 state and
 * stores the research lab, so it must run before RefreshSpell. RefreshSpell derives spellLevel
 * from the player's research state and fills requirementDescStr, resourceState and the enabled
 * flag, which the spell panel reads when the item is clicked. GetReqProp turns the same spellLevel
 * into the requirement data for the popup.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UIResearchLab_SpellPanel_Item : UIButton
{
  public UIResourceLabel trainCostDesc;
  public UIUnitDeployedIcon icon;
  public exSprite iconBg, iconBgInactive;

  /// <summary>
  /// Cached from the world in SetSpell and read by every refresh.
  /// </summary>
  private ResearchLab mResearchLab;
  /// <summary>
  /// True only when the next level's requirement exists, its unlock condition holds, and no
  /// in-progress research disabled the item.
  /// </summary>
  private bool mEnabled;

  public UITextMeshShadow requirementDesc;

  public GameObject highlight;
  public GameObject lockIndicator;

  public UIResearchLab_SpellPanel_Item() : base()
  {
    this.spellId = eSpellId.SPB_NULL;
  }

  public override string debugName()
  {
    return "UIResearch_SpellPanel_Item";
  }

  public eSpellId spellId
  {
    get; private set;
  }

  public int spellLevel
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

  public void SetSpell(eSpellId spellId)
  {
    this.spellId = spellId;
    this.spellLevel = 1;
    this.mResearchLab = World.Instance.CachedResearchLab as ResearchLab;

    mEnabled = false;
    requirementDescStr = string.Empty;
    resourceState = UIResourceLabel.State.s_Normal;
    highlight.SetActive(false);
    lockIndicator.SetActive(false);

    trainCostDesc.gameObject.SetActive(false);
    requirementDesc.gameObject.SetActive(false);

    icon.gameObject.SetActive(true);
    // Passes spellLevel minus one, so level 1 is passed as 0.
    icon.SetOrb(spellId, 0, (this.spellLevel - 1));
    this.icon.sprite.scale = Vector2.one;
    this.iconBg.gameObject.SetActive(false);
    this.iconBgInactive.gameObject.SetActive(false);
  }

  public void RefreshSpell()
  {
    SpellData spellData = GameData.Instance.data.SpellData;
    Localization loc = GameData.Instance.data.Localization;
    this.spellLevel = ResearchHelper.GetAvailableSpellLevel(this.spellId, Player.Instance.MapState.Dto.Inventory.ResearchState);

    // An available level of 0 is treated as 1 so the lookups below start at the first level.
    if(this.spellLevel == 0) this.spellLevel = 1;

    highlight.SetActive(false);
    lockIndicator.SetActive(false);
    requirementDescStr = string.Empty;
    this.resourceState = UIResourceLabel.State.s_Normal;

    // Check upgrading already?
    if(mResearchLab.data.FindEvent() != null)
    {
      this.requirementDescStr = loc.Get(eLocalizationId.MSG_GEN_TROOP_UPGRADE_ALREADY_IN_PROGRESS);
      this.resourceState = UIResourceLabel.State.s_Disable;

      var paramData = mResearchLab.GetParamData();
      if(paramData != null)
      {
        if(paramData.currentResearchType == (int)eItemTypeId.ITY_SPELL
            && (int)spellId == paramData.currentResearchItemId)
        {
          highlight.SetActive(true);
        }
      }
    }

    SpellRequireProperties requireProp;

    // Turns spellLevel into the level to research next: above 1 it always advances, at 1 only when
    // the level-1 unlock holds. Example: available level 2 becomes 3, and level 1 with its unlock
    // unmet stays 1.
    if(this.spellLevel == 1)
    {
      requireProp = spellData.GetRequireProperties(this.spellId, this.spellLevel);
      if(this.mResearchLab.data.CanUnlock(requireProp.unlockReqType
                                    , requireProp.unlockReqValue
                                    ))
      {
        this.spellLevel++;
      }
    }
    else
    {
      this.spellLevel++;
    }

    requireProp = spellData.GetRequireProperties(this.spellId, this.spellLevel);

    // A missing requirement at the computed level means no further level exists.
    mEnabled = (requireProp != null
                && this.mResearchLab.data.CanUnlock(requireProp.unlockReqType
                                              , requireProp.unlockReqValue
                                              ));

    if(!mEnabled)
    {
      this.trainCostDesc.gameObject.SetActive(false);
      this.requirementDesc.gameObject.SetActive(true);

      string requireBdName;
      // At level 1 the unmet requirement names the spell forge and shows the lock icon.
      if(this.spellLevel == 1)
      {
        requireBdName = loc.Get(eLocalizationId.MSG_NAME_BBS_SPELL_FORGE);
        this.lockIndicator.SetActive(true);
      }
      else
      {
        requireBdName = loc.Get(this.mResearchLab.data.GetBuildingProp().Name);
      }
      if(requireProp == null)
      {
        this.requirementDescStr = loc.Get(eLocalizationId.MSG_GEN_MAX_TROOP_LEVEL);
      }
      else
      {
        this.requirementDescStr = string.Format(loc.Get(eLocalizationId.MSG_GEN_REQUIRED_RESEARCHLAB_LEVEL)
                                                , requireProp.unlockReqValue, requireBdName);
      }
      this.resourceState = UIResourceLabel.State.s_Disable;

      this.requirementDesc.SetText(this.requirementDescStr, 300f, null);

      // The label keeps the max-level text already set, while the stored string switches to the
      // spell-orb max-level message.
      if(requireProp == null)
      {
        this.requirementDescStr = loc.Get(eLocalizationId.MSG_GEN_SPELLORB_ALREADY_AT_MAX_LEVEL);
      }
    }
    else
    {
      this.trainCostDesc.gameObject.SetActive(true);
      this.requirementDesc.gameObject.SetActive(false);
      this.icon.gameObject.SetActive(true);

      UIResourceLabel.State trainCostState = UIResourceLabel.State.s_Normal;
      // Affordability is tested by adding the negated cost; the not-enough-resource reason is set
      // only if no earlier state claimed it.
      if(!this.mResearchLab.data.CanAdd(requireProp.unlockPayType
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

    this.icon.SetLevel((this.spellLevel - 1));

    // An in-progress research forces the item disabled even when the requirement passed.
    if(this.resourceState == UIResourceLabel.State.s_Disable)
    {
      this.mEnabled = false;
    }

    // Disabled items get the sepia tone unless they are highlighted as the current research.
    if(!mEnabled && !highlight.activeSelf)
    {
      UIMain.Instance.SetSepiaToneClipping(UIMain.Instance.researchLab.main.spellPanel.gameObject, icon.gameObject);
    }
    else
    {
      UIMain.Instance.RemoveSepiaToneClipping(UIMain.Instance.researchLab.main.spellPanel.gameObject, icon.gameObject);
    }
    this.iconBg.gameObject.SetActive(mEnabled);
    this.iconBgInactive.gameObject.SetActive(!mEnabled);
  }//END RefreshSpell

  public SpellRequireProperties GetReqProp()
  {
    // Level 1 here means the level-1 unlock failed, so there is no upgrade to offer.
    if(this.spellLevel == 1) return null;

    SpellData spellData = GameData.Instance.data.SpellData;

    int maxLevel = spellData.GetMaxLevel(this.spellId);

    // Above the maximum level the spell is fully researched.
    if(this.spellLevel > maxLevel) return null;

    return spellData.GetRequireProperties(this.spellId, this.spellLevel);
  }

}//END UIResearchLab_SpellPanel_Item
