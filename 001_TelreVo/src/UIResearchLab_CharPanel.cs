/*
 * Lists the characters the research lab can upgrade as tiles in a horizontal box. The first
 * LoadData builds one tile per character asset, skipping villagers, fairies, melee enemy NPCs and
 * heroes; later calls only refresh the tiles. Tapping a tile opens the info panel with its upgrade
 * data. OnCharClick_OK starts the research locally and queues the matching server command.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class UIResearchLab_CharPanel : UIHBox
{
    #region Interface	

    /// <summary>
    /// Filled only after the first build. Refresh iterates it, so Refresh needs LoadData to have
    /// run once.
    /// </summary>
    private UIResearchLab_CharPanel_Item[] allItems = null;
    private bool loaded = false;

    public override string debugName()
    {
        return "UIResearchLab_CharPanel";
    }

    public void LoadData()
    {
        if (!loaded)
        {
            Clear();

            CharacterData data = GameData.Instance.data.CharacterData;

            foreach (eEntityAssetId id in eEntityAssetIdEnums.Characters)
            {
                CharacterProperties prop = data.GetProperties(id);

                if (prop.type != eEntityTypeId.CTY_NPC_VILLAGER && 
                    prop.type != eEntityTypeId.CTY_NPC_FAIRY && 
                    prop.type != eEntityTypeId.CTY_NPC_ENEMY_MELEE &&
                    !eEntityAssetIdEnums.IsHeroes(id))
                {
                    Add(id);
                }
            }

            loaded = true;
            allItems = GetComponentsInChildren<UIResearchLab_CharPanel_Item>();
        }
        else
        {
            Refresh();
        }
    }

    public void Add(eEntityAssetId charId)
    {
        // Each tile is bound to its character, added to the layout and refreshed with live data,
        // then its click is routed to OnCharClick.
        GameObject childObj = NewAppendItem();

        childObj.SetActive(true);
        childObj.transform.parent = this.transform;

        UIResearchLab_CharPanel_Item comp = childObj.GetComponent<UIResearchLab_CharPanel_Item>();
        comp.SetCharacter(charId);
        ForceAddPanel(childObj);

        comp.RefreshCharacter();
        comp.evClick += OnCharClick;
    }

    public void Refresh()
    {
        foreach (UIResearchLab_CharPanel_Item item in allItems)
        {
            item.RefreshCharacter();
        }
    }

    #endregion

    #region UI Callback

    public void OnCharClick(UIButton sender)
    {
        UIResearchLab_CharPanel_Item item = (UIResearchLab_CharPanel_Item)sender;
        if (item == null) { return; }

        // A null result means the tile is at level 1 (locked) or past the maximum level. In that
        // case the tile's requirement text is logged and the info panel is not opened.
        CharacterRequireProperties reqProp = item.GetReqProp();
        if (reqProp == null)
        {
            UIStatic.Instance.logger.LogError(item.requirementDescStr);
            return;
        }

        UIInfo info = UIMain.Instance.info;
        UIMain.Instance.OpenInfo();
        info.isUpgradeInfo = true;
        info.upgradeGroup.SetCharacter(item.characterId, reqProp, item.resourceState, item.requirementDescStr, sender);
        info.SetCharacter(item.characterId);
    }


    /// <summary>
    /// The research starts only if the tile is enabled and the lab's CanResearchChar and
    /// ResearchChar both succeed. A failed ResearchChar logs and queues nothing.
    /// </summary>
    public void OnCharClick_OK(UIButton sender)
    {
        UIResearchLab_CharPanel_Item item = (UIResearchLab_CharPanel_Item)sender;
        if (item == null) { return; }
        if(!item.isEnabled) { return; }

        UIResearchLab lab = UIMain.Instance.researchLab;
        ResearchLab entity = lab.entity;

        if (!entity.CanResearchChar(item.characterId)) { return; }

        long ticks = World.Instance.Clock.Ticks;

        bool ok = entity.ResearchChar(ticks, item.characterId);

        if (!ok)
        {
            UniversalLogger.LogInfo("OnUpgradeClick entity.ResearchSpell return error, not enough resource?");
            return;
        }

        // The command carries the lab entity id, the literal 6 (the same research type value that
        // RefreshCharacter checks when highlighting) and the character's enum name.
        TelreVo.Ninja.Game.ServiceModel.Dtos.ResearchLabStartResearchCommandDto dto = new TelreVo.Ninja.Game.ServiceModel.Dtos.ResearchLabStartResearchCommandDto(entity.Dto.Id, 6, item.characterId.ToString());
        World.Instance.QueueCommand(dto, ticks);

        // A full UI refresh redraws every tile so the busy state now disables them.
        UIMain.Instance.Refresh();
    }

    #endregion
}
