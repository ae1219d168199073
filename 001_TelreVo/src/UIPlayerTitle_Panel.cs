/*
 * Drives a virtual vertical list of player titles with a fixed 27 rows of 150 units each. Every
 * row comes from the pool and is bound to the title whose enum value equals its row index.
 * AddPanel sepia-tones the icons of locked rows, and RefreshSelection repaints the background of
 * every loaded row.
 */
using UnityEngine;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UIPlayerTitle_Panel : UIVListDynamic
{
    #region Interface	

    public override string debugName()
    {
        return "UIPlayerTitle_Panel";
    }

    public override int ItemFixedHeight()
    {
        return 150;
    }

    public override int NumbersOfItem()
    {
        return 27;
    }

    /// <summary>
    /// The row index is cast straight to ePlayerTitleId, so row n shows the title with value n (0
    /// to 26).
    /// </summary>
    public override UIEntity CreateItem(int idx)
    {
        GameObject obj = GetItemFromPool();
        obj.SetActive(true);
        obj.transform.parent = this.transform;

        UIPlayerTitle_Item itemComp = obj.GetComponent<UIPlayerTitle_Item>();

        if (itemComp != null)
        {
            itemComp.SetTitle((ePlayerTitleId)idx);
            itemComp.AddUniqueEventHandler(new UIButton.ButtonEventHandler(itemComp.OnClicked));
        }

        return itemComp;
    }

    public override void AddPanel(GameObject obj, bool add_all_children)
    {
        base.AddPanel(obj, add_all_children);		
		
		UIPlayerTitle_Item item = obj.GetComponent<UIPlayerTitle_Item>();
        if (item == null)
            return;

        // isUnlocked was set by SetTitle in CreateItem. The sepia clipping is applied to the icon
        // relative to this panel's object.
        if ( !item.isUnlocked )
        {
        	UIMain.Instance.SetSepiaToneClipping( gameObject, item.titleIcon.gameObject );
        }
    }
    
	public void RefreshSelection()
	{
		// Only list entries that have an entity which is a title item are repainted; the rest are
		// skipped.
		foreach (ListItem iItem in _itemList) {
			if (iItem.entity != null) {
				UIPlayerTitle_Item item = iItem.entity as UIPlayerTitle_Item;
				if( item != null )
				{
					item.RefreshSelection();
				}
			}
		}
	}
    #endregion
}
