/*
 * Lists the buildings that the tree of life's next level newly allows, each with the number
 * gained. Load clears the panel and hides it for any other building. It then walks every building
 * id from BuildingsFirst over BuildingsCount entries, skips the tree itself, and calls AddItem
 * only where the allowed count rises.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UIUpgradeUnlockPanel : UIHBox
{

	public override string debugName() {return "UIUpgradeUnlockPanel"; }

	public void AddItem(eEntityAssetId aid, int lv, int n)
	{
		var itemGO = NewAppendItem();
		itemGO.name = itemObject.name + "_" + aid.ToString();

		var uiItem = itemGO.GetComponent<UIUpgradeUnlockPanel_Item>();
		if (uiItem == null) return;

		uiItem.icon.gameObject.SetActive(true);

		uiItem.icon.SetIcon(aid, lv);
		uiItem.icon.AdjustSize();

		var iconScale = uiItem.icon.transform.localScale;
		if (uiItem.icon.DefaultTemplate.activeSelf == false)
		{
			iconScale.x *= 0.33f;
			iconScale.y *= 0.33f;
		}
		else
		{
			var defaultIcon = uiItem.icon.DefaultTemplate.GetComponent<exSprite>();

			iconScale.x *= 0.45f;
			iconScale.y *= 0.45f;

			// Default-template icons are scaled to 0.45 and then shrunk so their larger side is at
			// most 150; a 400-wide sprite at local scale 1 gives 180, so the scale becomes 0.45 /
			// 1.2 = 0.375.
			float tempScale = Mathf.Max(Mathf.Max(defaultIcon.width * iconScale.x, defaultIcon.height * iconScale.x) / 150, 1);

			iconScale.x /= tempScale;
			iconScale.y /= tempScale;
		}

		uiItem.icon.transform.localScale = iconScale;
		
		uiItem.label.SetText("x" + n);
	}

	public void Load(BuildingEntity entity)
	{
		Clear();

		// Clear runs first, so a hidden panel keeps no stale items.
		if (entity.assetId != eEntityAssetId.BBS_TREE_OF_LIFE)
		{
			gameObject.SetActive(false);
			return;
		}

		gameObject.SetActive(true);

		var treeData = GameData.Instance.data.BuildingTreeData;

		int thisLv = entity.Level;
		int nextLv = entity.Level + 1;

		// scan all buildings, find new one.
		for (int i = 0; i < eEntityAssetIdEnums.BuildingsCount; ++i)
		{
			// skip self.
			eEntityAssetId buildingAid = (eEntityAssetId) ((int)eEntityAssetIdEnums.BuildingsFirst + i);
			if (buildingAid == eEntityAssetId.BBS_TREE_OF_LIFE) continue;

			// get count.
			int thisN = treeData.GetNumAvailable(thisLv, buildingAid);
			int nextN = treeData.GetNumAvailable(nextLv, buildingAid);

			// get new.
			int deltaN = nextN - thisN;
			if (deltaN <= 0) continue;

			// show it.
			AddItem(buildingAid, 1, deltaN);
		}
	}

}

public class UIUpgradeUnlockPanel_Item : UIEntity
{
	public UIEntityIcon icon;
	public UITextMeshShadow label;
}
