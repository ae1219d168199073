/*
 * Shows the hero portal's heroes as upgrade tiles in a fixed, non-scrolling box. The first
 * LoadData adds one tile per hero and pads with empty CBS_NULL slots up to 10; later calls only
 * refresh. Clicks, either from a tile or by asset id, open the info panel with upgrade data.
 * OnCharClick_OK asks the portal to upgrade and queues a HeroUpgradeCommandDto when it succeeds.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class UIResearchLab_HeroPanel : UIHBox
{
    #region Interface	

    /// <summary>
    /// Captured after the first build and used by Refresh and the id lookup, so both need LoadData
    /// to have run first.
    /// </summary>
    private UIResearchLab_HeroPanel_Item[] allItems = null;
    private bool loaded = false;

    public override string debugName()
    {
        return "UIResearchLab_HeroPanel";
    }

    public void LoadData()
    {
        vScroll = false;
        hScroll = false;

        if (!loaded)
        {
            Clear();

            foreach (eEntityAssetId id in eEntityAssetIdEnums.Heroes)
            {
                Add(id);
            }

			// Pads the row to 10 slots. For example, 4 heroes give 6 empty slots; 10 or more
			// heroes give none.
			for (int i = eEntityAssetIdEnums.Heroes.Count; i < 10; i++)
			{
                Add(eEntityAssetId.CBS_NULL);				
			}
			
            loaded = true;
            allItems = GetComponentsInChildren<UIResearchLab_HeroPanel_Item>();
        }
        else
        {
            Refresh();
        }
    }

    public void Add( eEntityAssetId charId )
    {
        GameObject childObj = NewAppendItem();

        childObj.SetActive(true);
        childObj.transform.parent = this.transform;

        UIResearchLab_HeroPanel_Item comp = childObj.GetComponent<UIResearchLab_HeroPanel_Item>();
        comp.SetCharacter(charId);
        ForceAddPanel(childObj);

        comp.RefreshCharacter();
        comp.evClick += OnCharClick;
    }

    public void Refresh()
    {
        foreach (UIResearchLab_HeroPanel_Item item in allItems)
        {
            item.RefreshCharacter();
        }
    }

    /// <summary>
    /// Routes to the tile handler for the first tile with this id. CBS_NULL and ids with no tile do
    /// nothing.
    /// </summary>
    public void OnCharClick(eEntityAssetId assetId)
    {
		if ( assetId == eEntityAssetId.CBS_NULL )	//not unlocked yet
			return;
			
		foreach (UIResearchLab_HeroPanel_Item item in allItems) {
			if ( item.characterId == assetId ) {
				OnCharClick(item as UIButton);
				break;
			}
		}
    }
    #endregion

    #region UI Callback

    public void OnCharClick(UIButton sender)
    {
        UIResearchLab_HeroPanel_Item item = (UIResearchLab_HeroPanel_Item)sender;
        if (item == null) { return; }

        // A null result (locked hero or past max level) logs the tile's message instead of opening
        // the info panel.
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
    /// Needs heroPortalEntity, which UIResearchLab.Open sets for a hero portal. The command is
    /// queued only when OnUpgradeHero returns true.
    /// </summary>
    public void OnCharClick_OK(UIButton sender)
    {
        UIResearchLab_HeroPanel_Item item = (UIResearchLab_HeroPanel_Item)sender;
        if (item == null) { return; }
        if(!item.isEnabled) { return; }

        UIResearchLab lab = UIMain.Instance.researchLab;
        HeroPortal entity = lab.heroPortalEntity;

        bool ok = entity.OnUpgradeHero(item.characterId, World.Instance.Clock.Ticks );

        if (ok)
        {
            TelreVo.Ninja.Game.ServiceModel.Dtos.HeroUpgradeCommandDto dto = new TelreVo.Ninja.Game.ServiceModel.Dtos.HeroUpgradeCommandDto(entity.Dto.Id, item.characterId.ToString());
            World.Instance.QueueCommand(dto, World.Instance.Clock.Ticks);

            UIMain.Instance.Refresh();
        }
    }

    #endregion
}
