/*
 * Holds a category button's id, shop atlas and icon, and a count with badge for new items.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class UIShop_CategoryItem : UIButton
{
	public eShop_CategoryId categoryId;
	public exAtlas atlasShop;
	public exSprite icon;

	public int newCount = 0;
	public exSpriteBorder newBg;
	public TextMesh newText;

	public override string debugName() { return "UIShop_CategoryItem"; }
}
