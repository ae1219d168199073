/*
 * Tab button that swaps its exSpriteBorder to the active or inactive border sprite from that
 * border's own atlas. It recolours the label black or white to match.
 */
#region Using Statements
using UnityEngine;
#endregion

public class UIPageButton : UIButton
{
	public exGUIBorder	activeBorder;
	public exGUIBorder	inactiveBorder;
	public int			pageId;
	
	public override string debugName ()
	{
		return "UIPageButton";
	}

	public override void Start ()
	{
		base.Start();
		isAnimate = false;
	}
	
	public void SetBorder (bool isActive)
	{
		exSpriteBorder sb = GetComponent<exSpriteBorder>();

		// Without an exSpriteBorder the button is left unchanged.
		if (sb == null)
			return;

		exAtlas atlas = sb.atlas;

		if (isActive)
		{
			int idx = atlas.GetIndexByName(activeBorder.name);
			sb.SetBorder(activeBorder, atlas, idx);			
			label.SetSkinColor (UITextMeshShadow.SkinColor.Black);
			label.Refresh();
			
		}
		else
		{
			int idx = atlas.GetIndexByName(inactiveBorder.name);
			sb.SetBorder(inactiveBorder, atlas, idx);
			label.SetSkinColor (UITextMeshShadow.SkinColor.White);
			label.Refresh();
		}
	}
}
