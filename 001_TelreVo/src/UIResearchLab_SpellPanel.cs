/*
 * Lists one item for each spell that ResearchHelper allows to be upgraded, and turns item clicks
 * into the upgrade info popup or a started research. The first LoadData builds the items and
 * caches them in allItems. Later calls only refresh those cached items, so the list is not
 * rebuilt. OnSpellClick opens the info popup for a spell, and OnSpellClick_OK starts the research
 * locally before queuing the start command.
 */
using System;
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.GameData;

public class UIResearchLab_SpellPanel : UIHBox
{
  UIResearchLab_SpellPanel_Item[] allItems;

  /// <summary>
  /// Guards the one-time build; Refresh depends on allItems, which is filled at the same point.
  /// </summary>
  bool loaded = false;

  public UIResearchLab_SpellPanel() : base() { }

  public override string debugName()
  {
    return "UIResearchLab_SpellPanel";
  }

  public void LoadData()
  {
    if(!loaded)
    {
      this.Clear();
      SpellData spellData = GameData.Instance.data.SpellData;

      // Values are walked in enum order and the loop stops at COUNT, so any values declared after
      // it are skipped.
      foreach(eSpellId spellId in Enum.GetValues(typeof(eSpellId)))
      {
        if(spellId == eSpellId.COUNT)
        {
          break;
        }
        if(!ResearchHelper.CanUpgradeSpell(spellId, spellData))
          continue;

        Add(spellId);
      }

      loaded = true;

      // Collected after all items are added so Refresh reaches every one of them.
      this.allItems = this.GetComponentsInChildren<UIResearchLab_SpellPanel_Item>();
    }
    else
    {
      Refresh();
    }
  }//END LoadData

  public void Add(eSpellId spellId)
  {
    GameObject go = NewAppendItem();
    go.SetActive(true);
    go.transform.parent = this.transform;
    var uiSpell = go.GetComponent<UIResearchLab_SpellPanel_Item>();
    // The spell is assigned before the first refresh because RefreshSpell reads spellId and the
    // lab cached by SetSpell.
    uiSpell.SetSpell(spellId);

    this.ForceAddPanel(go);

    uiSpell.RefreshSpell();

    uiSpell.evClick += OnSpellClick;
  }//END Add

  public void Refresh()
  {
    foreach(var itm in this.allItems)
    {
      itm.RefreshSpell();
    }
  }

  public void OnSpellClick(UIButton sender)
  {
    UIResearchLab_SpellPanel_Item uiItem = (UIResearchLab_SpellPanel_Item)sender;
    if(uiItem == null) return;

    SpellRequireProperties spellReq = uiItem.GetReqProp();
    // GetReqProp returns null at level 1 or beyond the maximum level; in that case the item's
    // requirement text is logged and no popup opens.
    if(spellReq == null)
    {
      UIStatic.Instance.logger.LogError(uiItem.requirementDescStr);
      return;
    }

    var infoUI = UIMain.Instance.info;

    UIMain.Instance.OpenInfo();
    infoUI.isUpgradeInfo = true;
    infoUI.upgradeGroup.SetSpell(uiItem.spellId, spellReq, uiItem.resourceState, uiItem.requirementDescStr, sender);

    infoUI.SetSpell(uiItem.spellId);
  }//END OnSpellClick

  public void OnSpellClick_OK(UIButton sender)
  {
    UIResearchLab_SpellPanel_Item uiItem = (UIResearchLab_SpellPanel_Item)sender;
    if(uiItem == null) return;

    if(!uiItem.isEnabled) return;

    UIResearchLab uiResearchLab = UIMain.Instance.researchLab;

    ResearchLab entity = uiResearchLab.entity;

    // Both the item's enabled flag and the lab's own check must pass before research starts.
    if(!entity.CanResearchSpell(uiItem.spellId)) return;

    long ticks = World.Instance.Clock.Ticks;

    bool isSuccess = entity.ResearchSpell(ticks, uiItem.spellId);

    if(!isSuccess)
    {
      UniversalLogger.LogInfo("OnUpgradeClick entity.ResearchSpell return error, not enoguht resource?");
      return;
    }

    // Queued only after the local research succeeded, identifying the spell by its enum name.
    ResearchLabStartResearchCommandDto cmd = new ResearchLabStartResearchCommandDto(entity.Dto.Id, (int)eItemTypeId.ITY_SPELL, uiItem.spellId.ToString());
    World.Instance.QueueCommand(cmd, ticks);

    UIMain.Instance.Refresh();
  }//END OnSpellClick_OK

}//END UIResearchLab_SpellPanel
