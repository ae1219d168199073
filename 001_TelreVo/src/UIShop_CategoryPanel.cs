/*
 * Builds the shop's row of category buttons and badges four of them with a count of newly
 * buildable items. LoadData adds six categories through Add, keeps the troop, resource, defense
 * and decoration buttons in fields, then calls Refresh, which gets each count from NewItemCount
 * and passes it to SetNewCount. NewItemCount compares how many of each building the player may
 * have at the current tree-of-life level with how many the world already holds. Clicking a
 * category clears and hides the row and switches the main shop to that category.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UIShop_CategoryPanel : UIHBox
{
	//----------
	// Fields
	//----------
	private GameObject troop;
	private GameObject resource;
	private GameObject defense;
	private GameObject deco;
	
	public UIShop_CategoryPanel() {}
	
	//----------
	// Methods
	//----------
	public override string debugName()
	{
		return "UIShop_CategoryPanel";
	}	
	
	/// <summary>
	/// Adds up only the four badged categories; special and immunity items never contribute.
	/// </summary>
	public int AllNewItemCount()
	{
		int newCount = 0;
		
		newCount += NewItemCount (eShop_CategoryId.SCT_TROOP);
		newCount += NewItemCount (eShop_CategoryId.SCT_RESOURCES);
		newCount += NewItemCount (eShop_CategoryId.SCT_DEFENSES);
		newCount += NewItemCount (eShop_CategoryId.SCT_DECORATIONS);
		
		return newCount;
	}
	
	public int NewItemCount(eShop_CategoryId catId)
	{
		int num = 0;
		ShopData shopData = GameData.Instance.data.ShopData;
		WorldDto worldDto = World.Instance.Dto;
		BuildingData bdata = GameData.Instance.data.BuildingData;
		
		// Items are skipped if their id does not parse to an asset enum or if they lack building
		// properties or level 1 data.
		foreach(ShopData.ShopItem shopItem in shopData.data[(uint)catId])
		{
			eEntityAssetId assetId;
			if(!DrUtils.GetEnum<eEntityAssetId>(out assetId, shopItem.itemId))
				continue;
			
			BuildingProperties props = bdata.GetProperties(assetId);
			if ( props == null )
				continue;
			BuildingLevelProperties levelProps = props.GetLevelData( 1 );
			if ( levelProps == null )
				continue;			
			
			// Req category
			if ( levelProps.unlockReqType == UnlockRequireType.URT_TREELIFELV && !PlayerDtoHelper.CanUnlock( Player.Instance.MapState.Dto, worldDto, levelProps.unlockReqType, levelProps.unlockReqValue ) ) {
				// Only a tree-of-life requirement is checked here; items with any other
				// requirement type pass this step.
				continue;
			}			
			if ( catId == eShop_CategoryId.SCT_DECORATIONS ) {
				// Decorations are only counted when they require a player rating the player has reached.
				if ( levelProps.unlockReqType != UnlockRequireType.URT_PLAYERRATING ) {
					continue;
				}					
				if (Player.Instance.UserState.Summary == null) {
					continue;
				}				
				if ( Player.Instance.UserState.Summary.Rating < levelProps.unlockReqValue ) {
					continue;
				}
			}
			
			int curNum = WorldDtoHelper.BuildingCount( worldDto, assetId );
			int availNum = GameData.Instance.data.BuildingTreeData.GetNumAvailable( World.Instance.TreeOfLife.Level, assetId );
			// For example, 3 available and 1 built adds 2. If more are built than allowed, the
			// negative difference is ignored rather than subtracted.
			int newNum = availNum - curNum;
			if ( newNum > 0 ) {
				num += newNum;
			}
		}
		
		return num;
	}
	
	//=====================================================
	public void SetNewCount(UIShop_CategoryItem comp, int c)
	{
		// The badge background and text are shown only for a positive count, and both are hidden
		// for zero or less.
		if(c > 0)
		{
			comp.newBg.gameObject.SetActive(true);
			comp.newText.gameObject.SetActive(true);
			comp.newText.text = ""+c;
		}
		else
		{
			comp.newBg.gameObject.SetActive(false);
			comp.newText.gameObject.SetActive(false);
		}
	}
	
	private void Refresh()
	{
		if( troop != null)
		{
			UIShop_CategoryItem comp = troop.GetComponent<UIShop_CategoryItem>();
			if(comp != null)
			{
				SetNewCount(comp, NewItemCount(eShop_CategoryId.SCT_TROOP));
			}
		}
		
		if( resource != null)
		{
			UIShop_CategoryItem comp = resource.GetComponent<UIShop_CategoryItem>();
			if(comp != null)
			{
				SetNewCount(comp, NewItemCount(eShop_CategoryId.SCT_RESOURCES));
			}
		}
		
		if( defense != null)
		{
			UIShop_CategoryItem comp = defense.GetComponent<UIShop_CategoryItem>();
			if(comp != null)
			{
				SetNewCount(comp, NewItemCount(eShop_CategoryId.SCT_DEFENSES));
			}
		}
		
		if( deco != null)
		{
			UIShop_CategoryItem comp = deco.GetComponent<UIShop_CategoryItem>();
			if(comp != null)
			{
				SetNewCount(comp, NewItemCount(eShop_CategoryId.SCT_DECORATIONS));
			}
		}
	}
	
	//=====================================================
	public void LoadData()
	{
		Clear();
		
		Localization l = GameData.Instance.data.Localization;
		
		// Add returns the new button, but only the four badged categories keep it in a field.
		Add(eShop_CategoryId.SCT_SPECIAL,		l.Get(eLocalizationId.MSG_NAME_SCT_SPECIAL),	"Menu_Category_SPECIAL");
		troop = 
		Add(eShop_CategoryId.SCT_TROOP,			l.Get(eLocalizationId.MSG_NAME_SCT_TROOP),		"Menu_Category_TROOP");
		resource =
		Add(eShop_CategoryId.SCT_RESOURCES,		l.Get(eLocalizationId.MSG_NAME_SCT_RESOURCES),	"Menu_Category_RESOURCES");
		defense =
		Add(eShop_CategoryId.SCT_DEFENSES,		l.Get(eLocalizationId.MSG_NAME_SCT_DEFENSES),	"Menu_Category_DEFENSES");
		deco = 
		Add(eShop_CategoryId.SCT_DECORATIONS,	l.Get(eLocalizationId.MSG_NAME_SCT_DECORATIONS),"Menu_Category_DECORATIONS");
		Add(eShop_CategoryId.SCT_IMMUNITY,		l.Get(eLocalizationId.MSG_NAME_SCT_IMMUNITY),	"Menu_Category_IMMUNITY");
		
		UpdatePosition(0);
		// Runs after the fields are assigned; called earlier, it would find them null and show no
		// badges.
		Refresh();
	}
	
	public GameObject Add(eShop_CategoryId catId, string catName, string catIcon)
	{
		// Each button is parented to this panel, labelled, tagged with its category, given its
		// icon by sprite name from the shop atlas, and then placed through AddPanel.
		GameObject obj = NewAppendItem_Only();
		obj.SetActive(true);
		obj.transform.parent = this.transform;
		
		UIShop_CategoryItem comp = obj.GetComponent<UIShop_CategoryItem>();
		comp.SetText(catName);
		
		obj.name = "CategortItem: " + catName;
		comp.categoryId = catId;
		// The shared handler tells buttons apart by the categoryId stored on the sender.
		comp.evClick += OnCategoryClick;
		
		int catIconIdx = comp.atlasShop.GetIndexByName(catIcon);
		comp.icon.SetSprite(comp.atlasShop, catIconIdx, true);
		
		base.AddPanel(obj, true);
		
		return obj;
	}
	
	public void OnCategoryClick(UIButton sender)
	{
		// The cast throws for a sender of another type, so the check below catches only a null
		// sender.
		UIShop_CategoryItem comp = (UIShop_CategoryItem)sender;
		if(comp == null)
			return;
		
		Clear();
		SetActive(false);
		
		UIShop shop = UIMain.Instance.shop;
		shop.SetCategory(comp.categoryId);
		// The key is "MSG_NAME_" plus the enum name, so SCT_TROOP gives MSG_NAME_SCT_TROOP, the
		// same id LoadData uses.
		shop.title.SetText( GameData.Instance.data.Localization.Get("MSG_NAME_" + comp.categoryId) );
		shop.backButton.SetActive(true);
	}
}
