/*
 * Drives the research lab's main screen. It shows either the troop and spell research in progress
 * or the hero upgrade in progress at the hero portal, with a countdown and a crystal-priced
 * finish-now button. LoadData picks the mode from whether the hero panel's game object is active,
 * loads the matching sub-panels, then renders once, and OnUIUpdate re-renders the timer each time
 * it is called. UpdateTimer stores the current speed-up cost in crystalAmount. OnFinishNow passes
 * it to the purchaser and OnFinishNow_Finish sends it with the finish-now command, so the amount
 * used is whatever the latest UpdateTimer call computed.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.GameData;

public class UIResearchLab_Main : UIEntity
{
  public UIResearchLab_CharPanel charPanel;
  public UIResearchLab_SpellPanel spellPanel;
  public UIResearchLab_HeroPanel heroPanel;
  public UIButton finishNowButton;
  /// <summary>
  /// Speed-up cost from the latest UpdateTimer call, reset to zero when nothing is in progress.
  /// </summary>
  private int crystalAmount;

  public UITextMeshShadow title;
  public UITextMeshShadow inProgressItem;
  public UITextMeshShadow totalTrainingTimerText;
  public UITextMeshShadow instruction;
  public UIInfo_PropImg inProgressItemImg;

  /// <summary>
  /// Set only in LoadData; selects the hero portal entity and hero panel instead of the research
  /// lab and char/spell panels everywhere in this class.
  /// </summary>
  private bool isUpgradingHero = false;

  public UIResearchLab_Main() : base()
  {
  }

  public override string debugName()
  {
    return "UIResearchLab_Main";
  }

  public override void Start()
  {
    base.Start();

    this.isEnableUpdateUICallBack = true;

    finishNowButton.evClick += OnFinishNow;
  }//END Start

  public override void OnUIUpdate()
  {
    base.OnUIUpdate();
    this.UpdateTimer();
  }//END OnUIUpdate

  protected void UpdateTimer()
  {
    Localization loc = GameData.Instance.data.Localization;

    eEntityAssetId itemId = eEntityAssetId.CBS_NULL;
    eSpellId spellId = eSpellId.SPB_NULL;
    int level = 0;
    string itemName = string.Empty;

    // The research lab and the hero portal each keep their own pending event, so the mode decides
    // whose event is shown.
    BuildingEntity entity = (!this.isUpgradingHero) ? UIMain.Instance.researchLab.entity
                                                    : UIMain.Instance.researchLab.heroPortalEntity
                                                    ;

    // The event's TicksTrigger is the completion time that drives both the countdown and the cost
    // below.
    EventDto existingEvent = entity.data.FindEvent();

    if(!this.isUpgradingHero)
    {
      ResearchLabParamData paramData = ((ResearchLab)entity).GetParamData();

      // Idle state: show the instructions, hide the timer and finish button, and zero the cost so
      // OnFinishNow would check an amount of zero.
      if(existingEvent == null || paramData == null)
      {
        this.title.SetText(loc.Get(eLocalizationId.MSG_GEN_POPUP_UPGRADE_TROOP_TITLE));
        this.inProgressItemImg.gameObject.SetActive(false);
        this.totalTrainingTimerText.transform.parent.gameObject.SetActive(false);

        this.instruction.gameObject.SetActive(true);
        this.instruction.SetText(loc.Get(eLocalizationId.MSG_GEN_TIP_RESEARCH_LAB_ENHANCE));

        this.finishNowButton.gameObject.SetActive(false);
        this.crystalAmount = 0;
        return;
      }
      // currentResearchItemId holds an entity asset id or a spell id depending on the type, so
      // only one of itemId and spellId leaves its null value, which later picks the image
      // overload.
      if(paramData.currentResearchType == (int)eItemTypeId.ITY_CHAR)
      {
        itemId = (eEntityAssetId)paramData.currentResearchItemId;
      }
      else
      {
        spellId = (eSpellId)paramData.currentResearchItemId;
      }
      itemName = loc.Get(paramData.currentResearchName());
      level = paramData.currentResearchLevel();
    }
    else
    {

      var heroPortal = (HeroPortal)entity;
      itemId = heroPortal.GetUpgradingHeroId();
      if(existingEvent == null || itemId == eEntityAssetId.CBS_NULL)
      {
        this.title.SetText(loc.Get(eLocalizationId.MSG_GEN_POPUP_PORTAL_HEROUPGRADE_TITLE));
        this.inProgressItemImg.gameObject.SetActive(false);
        this.totalTrainingTimerText.transform.parent.gameObject.SetActive(false);

        this.instruction.gameObject.SetActive(true);
        this.instruction.SetText(loc.Get(eLocalizationId.MSG_GEN_TIP_HERO_PORTAL_UPGRADE));

        this.finishNowButton.gameObject.SetActive(false);
        this.crystalAmount = 0;
        return;
      }

      itemName = loc.Get("MSG_NAME_" + itemId.ToString());

      // The shown level is the one being upgraded to: a hero not yet in the inventory shows 1, a
      // hero at level 3 shows 4.
      HeroDto hero = HeroHelper.GetHero(Player.Instance.MapState.Dto.Inventory, itemId);
      if(hero == null)
      {
        level = 1;
      }
      else
      {
        level = hero.Level + 1;
      }
    }

    this.title.SetText(loc.Get(eLocalizationId.MSG_GEN_POPUP_UPGRADE_TROOP_IN_PROGRESS));

    var strItemLevel = string.Format(loc.Get(eLocalizationId.MSG_GEN_ITEM_LEVEL), itemName, level);
    inProgressItem.SetText(strItemLevel);

    this.inProgressItemImg.gameObject.SetActive(true);
    if(itemId != eEntityAssetId.CBS_NULL)
    {
      this.inProgressItemImg.SetImage(itemId, 1, UIInfo_PropImg.ImageMode.IM_IMAGE);
    }
    else
    {
      this.inProgressItemImg.SetImage(spellId, 1, UIInfo_PropImg.ImageMode.IM_IMAGE);
    }
    // Time
    this.totalTrainingTimerText.transform.parent.gameObject.SetActive(true);
    this.instruction.gameObject.SetActive(false);

    // TicksTrigger minus now goes straight into TimeSpan, whose tick is 100 ns, so 600,000,000
    // remaining ticks display as one minute.
    long ticks = World.Instance.Clock.Ticks;
    var dtTime = new System.TimeSpan((existingEvent.TicksTrigger - ticks));
    string timerText = StringUtils.FormatTimeString(dtTime);
    this.totalTrainingTimerText.SetText(timerText);

    // Recomputed every update from the same ticks; a cost of zero or less hides the button.
    this.crystalAmount = CrystalHelper.CalculateSpeedupCost(ticks, existingEvent.TicksTrigger);

    if(this.crystalAmount > 0)
    {
      this.finishNowButton.SetActive(true);
      string text = crystalAmount.ToString();
      UITextMeshShadow.SkinColor skinColor = UITextMeshShadow.SkinColor.White;
      // The cost turns red when taking it from the crystal balance is not allowed under the
      // inventory maximum; the button still shows.
      if(!entity.data.CanAdd(eItemTypeId.ITY_CRYSTAL
                             , 0 - crystalAmount
                             , Player.Instance.UserState.InventoryMax
                             ))
      {
        skinColor = UITextMeshShadow.SkinColor.Red;
      }
      this.finishNowButton.label.SetSkinColor(skinColor);
      this.finishNowButton.SetText(text);
    }
    else
    {
      this.finishNowButton.SetActive(false);
    }

  }//END UpdateTimer

  /// <summary>
  /// Re-renders the timer, then refreshes only the sub-panels for the current mode.
  /// </summary>
  public void Refresh()
  {
    this.UpdateTimer();

    if(isUpgradingHero)
    {
      this.heroPanel.Refresh();
    }
    else
    {
      charPanel.Refresh();
      spellPanel.Refresh();
    }
  }

  public void OnFinishNow(UIButton sender)
  {
    UIMain.Instance.purchaser.Check(eItemTypeId.ITY_CRYSTAL, this.crystalAmount, this.OnFinishNow_Finish);
  }//END OnFinishNow

  /// <summary>
  /// Each branch applies the finish locally first and queues its command only if that succeeded;
  /// the whole UI is refreshed even when nothing changed.
  /// </summary>
  public void OnFinishNow_Finish(bool isSuccess)
  {
    if(!isSuccess) return;

    long ticks = World.Instance.Clock.Ticks;
    if(!isUpgradingHero)
    {
      ResearchLab researchLab = UIMain.Instance.researchLab.entity;
      EventDto existingEvent = researchLab.data.FindEvent();
      // If no event remains when the purchase confirms, the lab is left untouched.
      if(existingEvent == null) return;

      bool isSuccess2 = researchLab.FinishResearchNow(ticks);

      if(isSuccess2)
      {
        var cmd = new ResearchLabFinishNowCommandDto(researchLab.Dto.Id);
        // Sends the last displayed cost rather than one recomputed at these ticks.
        cmd.Crystal = this.crystalAmount;
        World.Instance.QueueCommand(cmd, ticks);

        researchLab.OnEventChanged();
      }
    }
    else
    {
      HeroPortal heroPortal = UIMain.Instance.researchLab.heroPortalEntity;
      bool isSuccess2 = heroPortal.OnFinishUpgradeHeroNow(ticks);

      if(isSuccess2)
      {
        var cmd = new HeroUpgradeFinishNowCommandDto(heroPortal.Dto.Id, ticks);
        cmd.Crystal = this.crystalAmount;
        World.Instance.QueueCommand(cmd, ticks);

        heroPortal.OnEventChanged();
      }
    }
    UIMain.Instance.Refresh();
  }//END OnFinishNow_Finish

  public void LoadData()
  {
    // The mode is read from panel visibility at load time, so the hero panel must already be shown
    // or hidden before this is called.
    this.isUpgradingHero = this.heroPanel.gameObject.activeSelf;

    if(this.isUpgradingHero)
    {
      this.heroPanel.LoadData();
    }
    else
    {
      this.charPanel.LoadData();
      this.spellPanel.LoadData();
    }

    // Renders at once instead of waiting for the next update callback.
    this.OnUIUpdate();
  }//END LoadData

}//END UIResearchLab_Main
