/*
 * Builds a scrollable battle inventory of troop, spell and guild fort panels from the player's
 * inventory, and keeps one panel highlighted to match the battle input's current selection. The
 * first Refresh fills the panel box once; later calls only resync the selection with
 * InputGame_Battle and update that panel's count. Clicking a panel highlights it and reports an
 * item type and enum index to BattleController's OnUnitSelection. The selected field is shared by
 * click handling and input sync, and both unhighlight the previous panel before highlighting a new
 * one.
 */
using UnityEngine;
using System;   // exception
using System.Collections.Generic;   // dictionary
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class UIBattleInventory : UIEntity
{
    public UIHBox inventoryPanel;

    private System.Collections.Generic.List<UIEntityInventoryInfoPanel> troopPanels;
    private System.Collections.Generic.List<UIEntityInventoryInfoPanel> spellPanels;
    private UIEntityInventoryInfoPanel guidFortPanel;
    private UIEntityInventoryInfoPanel selected;

    /// <summary>
    /// Read only while panels are being built, so it must be set before the first Refresh; changing
    /// it later leaves existing colliders and click handlers as they are.
    /// </summary>
    public bool replaylock = false; // is this screen can be click on? set to true means cannot receive click

    /// <summary>
    /// Switches Refresh between building the panels and updating counts; Awake resets it to false.
    /// </summary>
    private bool initialized = false;

    public override string debugName()
    {
        return "UIBattleInventory";
    }

    public override void Awake()
    {
        base.Awake();

        // Created in Awake rather than Start so the Add methods always have lists to append to.
        this.troopPanels = new System.Collections.Generic.List<UIEntityInventoryInfoPanel>();
        this.spellPanels = new System.Collections.Generic.List<UIEntityInventoryInfoPanel>();
        this.guidFortPanel = null;
        this.initialized = false;
    }


    public override void Start()
    {
        selected = null;
        base.Start();
    }

    /// <summary>
    /// The first call builds panels without syncing the selection; only later calls run
    /// AutoSelectByInput through RefreshPanelCount.
    /// </summary>
    public void Refresh()
    {
        if (!this.initialized)
        {
            this.InitializeInventoryPanel();
            this.initialized = true;
        }
        else
        {
            this.RefreshPanelCount();
        }
    }

    /// <summary>
    /// Reselects when nothing is selected, the input type differs, or (for troops and spells) the
    /// enum index differs. With a matching build type the current panel is kept. Example: input
    /// ITY_SPELL with index 3 while the selected panel has spellId 3 leaves everything unchanged.
    /// Any type other than spell or troop selects the guild fort panel, which may be null.
    /// </summary>
    private void AutoSelectByInput()
    {
        // No input selection: the reference is dropped and nothing else happens.
        if (InputGame_Battle.selectedType == eItemTypeId.NULL)
        {
            selected = null;
            return;
        }
        bool trySelect = (selected == null);
        if (!trySelect)
        {
            trySelect = (selected.typeId != InputGame_Battle.selectedType);
        }
        if (!trySelect)
        {
            switch (selected.typeId)
            {
                case eItemTypeId.ITY_CHAR:
                    trySelect = ((int)selected.entityId != InputGame_Battle.selectedEnumIndex);
                    break;
                case eItemTypeId.ITY_SPELL:
                    trySelect = ((int)selected.spellId != InputGame_Battle.selectedEnumIndex);
                    break;
            }
        }

        if (trySelect)
        {
            if (selected != null)
            {
                selected.Highlight(false);
            }

            if (InputGame_Battle.selectedType == eItemTypeId.ITY_SPELL)
            {
                selected = this.spellPanels.Find(e => (int)e.spellId == InputGame_Battle.selectedEnumIndex);
            }
            else if (InputGame_Battle.selectedType == eItemTypeId.ITY_CHAR)
            {
                selected = this.troopPanels.Find(e => (int)e.entityId == InputGame_Battle.selectedEnumIndex);
            }
            else
            {
                selected = guidFortPanel;
            }

            if (selected != null)
            {
                selected.Highlight(true);
            }

        }

        return;
    }

    /// <summary>
    /// Only the selected panel's count is updated. Spells ask the user state directly; the guild
    /// fort index gets 0 or 1 depending on whether the player already owns a fort in the world; any
    /// other non-null index is read from the troop array.
    /// </summary>
    private void RefreshPanelCount()
    {
        AutoSelectByInput();
        if (selected == null)
        {
            return;
        }

        if (InputGame_Battle.selectedType == eItemTypeId.ITY_SPELL)
        {
            int num = Player.Instance.UserState.GetSpellCount(
            (eSpellId)InputGame_Battle.selectedEnumIndex);
            selected.SetCount(num);
        }
        else
            if ((int)eEntityAssetId.BBS_GUILD_FORT == InputGame_Battle.selectedEnumIndex)
            {
                PlayerDto playerDto = Player.Instance.UserState.Dto;
                GuildFort gf = World.Instance.GetGuildFort(playerDto.Id);
                if (gf != null)
                {
                    guidFortPanel.SetCount(0); // set to zero to disable button
                }
                else
                {
                    guidFortPanel.SetCount(1);
                }

            }
            else if ((int)eEntityAssetId.BBS_NULL != InputGame_Battle.selectedEnumIndex)
            {
                int[] troops = Player.Instance.UserState.Dto.Inventory.Troops;
                // The troop array is indexed by offset from the first character id. Example: if
                // CharactersFirst is k and the input index is k+2, troops[2] is used.
                int indexTroop = InputGame_Battle.selectedEnumIndex - (int)eEntityAssetIdEnums.CharactersFirst;
                selected.SetCount(troops[indexTroop]);
            }
    }


    /// <summary>
    /// Panels are appended in a fixed order: troops first, then spells, then the guild fort button.
    /// </summary>
    private void InitializeInventoryPanel()
    {
        inventoryPanel.vScroll = true;
        inventoryPanel.hScroll = false;
        inventoryPanel.SetActive(true);

        // clear old items
        inventoryPanel.Clear();

        // set items
        this.AddInventoryTroops();
        this.AddInventorySpells();
        this.AddGuild();
    }

    /// <summary>
    /// troops is indexed by position in the Characters list, so it must hold at least that many
    /// entries. Zero counts are skipped, and so are heroes that HeroHelper reports as not
    /// deployable.
    /// </summary>
    public void AddInventoryTroops()
    {
        InventoryDto Inventory = Player.Instance.UserState.Dto.Inventory;
		var troops = Inventory.Troops;
        for (int i=0; i<eEntityAssetIdEnums.Characters.Count; i++)
        {
            if (troops[i] == 0) continue;

            eEntityAssetId characterId = eEntityAssetIdEnums.Characters[i];

            if (eEntityAssetIdEnums.IsHeroes(characterId)
                && (false == HeroHelper.CanDeploy(Inventory, characterId)))
            {
                continue;
            }
            this.AddTroop(characterId, troops[i]);
        }
    }

    /// <summary>
    /// Each loop returns on its first element, so the priority is the first troop, then the first
    /// spell, then the guild fort. If all are empty, nothing is selected.
    /// </summary>
    public void SelectFirstAvailable()
    {
        foreach (var button in troopPanels)
        {
            OnSelectClick(button);
            return;
        }
        foreach (var button in spellPanels)
        {
            OnSelectClick(button);
            return;
        }

        if (guidFortPanel != null)
        {
            this.OnSelectClick(guidFortPanel);
            return;
        }
    }

    /// <summary>
    /// Select corresponding UIButton when go back from card selection
    /// </summary>
    public void SetDefaultSelection(eItemTypeId typeId, int enumIndex)
    {
        if (typeId == eItemTypeId.ITY_CHAR)
        {
            UIButton button = this.GetTroopButton((eEntityAssetId)enumIndex);
            OnSelectClick(button);
        }
        else if (typeId == eItemTypeId.ITY_SPELL)
        {
            UIButton button = this.spellPanels.Find(e => (int)e.spellId == enumIndex);
            OnSelectClick(button);
        }
        else if (typeId == eItemTypeId.ITY_BUILD)
        {
            OnSelectClick(guidFortPanel);
        }

        return;
    }

    /// <summary>
    /// Returns null when no troop panel has that asset id.
    /// </summary>
    public UIEntityInventoryInfoPanel GetTroopButton(eEntityAssetId assetId)
    {
        return this.troopPanels.Find(e => e.entityId == assetId);
    }

    /// <summary>
    /// The fort button is added only if the inventory has guild troops and the world has no fort
    /// for this player's id. Its object name comes from localization.
    /// </summary>
    private void AddGuild()
    {
        PlayerDto pdInventory = Player.Instance.UserState.Dto;
        if (InventoryHelper.IsHaveAnyGuildTroops(pdInventory.Inventory) == false)
        {
            return;
        }

        GuildFort gf = World.Instance.GetGuildFort(pdInventory.Id);
        if (gf != null)
        {
            return; // can't deploy a second guild fort
        }

        GameObject button = inventoryPanel.NewAppendItem();
        button.name = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_NAME_BTY_ARM_GUILDFORT);
        button.transform.parent = inventoryPanel.transform;
        this.guidFortPanel = button.GetComponent<UIEntityInventoryInfoPanel>();
        guidFortPanel.SetGuidFort();
        // disable button and click event
        if (replaylock)
        {
            guidFortPanel.collider.enabled = false;
        }
        else
        {
            guidFortPanel.evClick += OnSelectClick;
        }
    }

    /// <summary>
    /// A hero's level comes from its hero record; any other character's level comes from the
    /// research state. The panel gets the id, count and level.
    /// </summary>
    private void AddTroop(eEntityAssetId id, int count)
    {
        CharacterData cMap = GameData.Instance.data.CharacterData;
        CharacterProperties cp = cMap.GetProperties(id);

        GameObject b = inventoryPanel.NewAppendItem();
        b.name = "Battle Char: " + cp.name;
        b.transform.parent = inventoryPanel.transform;

        UIEntityInventoryInfoPanel c = b.GetComponent<UIEntityInventoryInfoPanel>();

        InventoryDto Inventory = Player.Instance.UserState.Dto.Inventory;
        int charLevel = eEntityAssetIdEnums.IsHeroes(cp.id) ? HeroHelper.GetHero(Inventory, cp.id).Level 
            : ResearchHelper.GetCharLevel(cp.id, Inventory.ResearchState);
        c.Set(cp.id, count, charLevel);

        // disable button and click event
        if (replaylock)
        {
            c.collider.enabled = false;
        }
        else
        {
            c.evClick += OnSelectClick;
        }

        this.troopPanels.Add(c);
    }

    /// <summary>
    /// Spell keys are strings parsed into eSpellId. Entries with zero count are skipped silently,
    /// and unparsable keys are logged and skipped. Panels follow the dictionary's enumeration
    /// order.
    /// </summary>
    private void AddInventorySpells()
    {
        // set spells
        System.Collections.Generic.Dictionary<string, int> dict = Player.Instance.UserState.Dto.Inventory.Spells;
        foreach (var kvp in dict)
        {
            if (kvp.Value == 0)
                continue;

            eSpellId spellId;
            bool parseSuccess = TelreVo.DrUtils.GetEnum<eSpellId>(out spellId, kvp.Key);
            if (!parseSuccess)
            {
                UniversalLogger.LogError("Failed to parse spell id=" + kvp.Key);
                continue;
            }

            this.AddSpell(spellId, kvp.Value);
        }
    }

    /// <summary>
    /// The level shown is the highest spell level available from research, not a stored per-spell
    /// level.
    /// </summary>
    private void AddSpell(eSpellId id, int count)
    {
        TelreVo.Ninja.Game.Shared.SpellData m                  = GameData.Instance.data.SpellData;
        TelreVo.Ninja.Game.Shared.SpellProperties s            = m.GetProperties(id);

        GameObject obj = inventoryPanel.NewAppendItem();
        obj.name = "Battle Spell: " + s.name;
        obj.SetActive(true);
        obj.transform.parent = inventoryPanel.transform;

        var item = obj.GetComponent<UIEntityInventoryInfoPanel>();
        int spellLevel = ResearchHelper.GetAvailableSpellLevel(id, Player.Instance.UserState.Dto.Inventory.ResearchState);
        item.Set(s.id, count, spellLevel);

        // disable button and click event
        if (replaylock)
        {
            item.collider.enabled = false;
        }
        else
        {
            item.evClick += OnSelectClick;
        }

        this.spellPanels.Add(item);
    }

    /// <summary>
    /// The previous panel is unhighlighted and selected is replaced before the controller check. If
    /// BattleController is missing, the new panel stays selected but is not highlighted.
    /// </summary>
    private void OnSelectClick(UIButton sender)
    {
        if (selected != null)
        {
            selected.Highlight(false);
        }
        selected = sender as UIEntityInventoryInfoPanel;
        BattleController battlectrl = BattleController.Instance;

        if (null == battlectrl)
        {
            UniversalLogger.LogError("UIBattleInventory OnUnitSelection not set");
            return;
        }

        UIEntityInventoryInfoPanel panel = (UIEntityInventoryInfoPanel)sender;
        if (null == panel)
        {
            UniversalLogger.LogError("Failed to click inventory item");
            return;
        }

        // Dispatch order matters: a non-NULL spellId makes it a spell, then the guild fort asset
        // id makes it a build; anything else is reported as a troop using its entity id.
        if (panel.spellId != eSpellId.NULL)
        {
            battlectrl.OnUnitSelection.Invoke(eItemTypeId.ITY_SPELL, (int)(panel.spellId));
            selected.Highlight(true);
        }
        else if (panel.entityId == eEntityAssetId.BBS_GUILD_FORT)
        {
            battlectrl.OnUnitSelection.Invoke(eItemTypeId.ITY_BUILD, (int)(panel.entityId));
            selected.Highlight(true);
        }
        else 
        {
            battlectrl.OnUnitSelection.Invoke(eItemTypeId.ITY_CHAR, (int)(panel.entityId));
            selected.Highlight(true);
        }
    }
}
