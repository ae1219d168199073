/*
 * Fills a vertical box with a fixed number of relic slots for one relic collection and passes each
 * slot its owned count from the player's inventory. SetRelics creates one UIHeroPortal_RelicItem
 * per slot through AddRelicItem and pads the rest with empty slots. Refresh later re-applies each
 * item's shading.
 */
using UnityEngine;
using TelreVo.Math;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game;
using TelreVo.Ninja.GameData;

public class UIHeroPortal_RelicPanel : UIVBox
{
	public override string debugName() { return "UIHeroPortal_RelicPanel"; }

    public bool isEnhanceHero { get; set; }

    /// <summary>
    /// Number of slots, 10 unless displayRelicCount is set before SetRelics; the property is
    /// write-only.
    /// </summary>
    int mDisplayRelicCount = 10;
    public int displayRelicCount
    {
        set { mDisplayRelicCount = value; }
    }

    public void SetRelics(RelicCollectionProperties col_prop)
    {
        Clear();
        vScroll = false;
        hScroll = false;
        
        // relicIds and relicNums are read with the same index, so relicNums needs at least as many
        // entries. Example: 3 relics with 10 slots give 3 real slots and 7 RBS_NULL slots, and ids
        // beyond the slot count are not shown.
        for(int i=0; i<mDisplayRelicCount; i++)
        {
            if(i < col_prop.relicIds.Length)
            {
                eRelicId requireRelic = col_prop.relicIds[i];
                int requireNum = col_prop.relicNums[i];
                AddRelicItem(requireRelic, requireNum);
            }
            else
            {
                AddRelicItem(eRelicId.RBS_NULL, 0);
            }
        }
    }

    public void AddRelicItem(eRelicId id, int requireNum)
    {
        GameObject newboxItem = NewAppendItem();
        newboxItem.SetActive(true);
        newboxItem.transform.parent = this.transform;

        // Inventory.Relics is indexed by the relic enum's integer value, and this includes the
        // RBS_NULL padding slots.
        int ownedRelicCount = Player.Instance.UserState.Dto.Inventory.Relics[(int)id];
        UIHeroPortal_RelicItem script = newboxItem.GetComponent<UIHeroPortal_RelicItem>();
        script.SetRelic(id, ownedRelicCount, requireNum);

        // This is set after SetRelic because the flag is only read when the info button is
        // clicked.
        script.isEnhanceHero = isEnhanceHero;
    }

    public void Refresh(GameObject parentObject)
    {
        UIHeroPortal_RelicItem[] relicItems = gameObject.GetComponentsInChildren<UIHeroPortal_RelicItem>();
        foreach(var relicItem in relicItems)
            relicItem.Refresh(parentObject);
    }
}
