/*
 * Sizes its border, clipping and sprite components to the screen in world units once at startup.
 * When modal, it also sizes a box collider to the same area. It then refreshes an optional scroll
 * view and removes itself.
 */
using UnityEngine;

public class UIBorderFullscreen : MonoBehaviour
{
	public exSpriteBorder spriteBorder;
	public exClipping clipping;
	public exSprite sprite;
	public UIScrollView scrollview;
	public float scaleX, scaleY;
	public bool width = true, height = true;
	public bool modal;
	
	void Start()
	{
		// The render camera comes from the first assigned component in the order border, clipping,
		// sprite; with none, the component removes itself and changes nothing.
		var camera = spriteBorder == null ? null : spriteBorder.renderCamera;
		if (camera == null && clipping != null)
			camera = clipping.renderCamera;
		if (camera == null && sprite != null)
			camera = sprite.renderCamera;
		if (camera == null)
		{
			Destroy(this);
			return ;
		}
		
		// The screen's top-right pixel, converted to world space, serves as the size, scaled per
		// axis by scaleX and scaleY.
		var size = new Vector3(Screen.width, Screen.height, 0);
		size = camera.ScreenToWorldPoint(size);
		if (width)
		{
			if (spriteBorder != null)
				spriteBorder.width = size.x * scaleX;
			if (clipping != null)
				clipping.width = size.x * scaleX;
			if (sprite != null)
			{
				sprite.customSize = true;
				sprite.width = size.x * scaleX;
			}
		}
		if (height)
		{
			if (spriteBorder != null)
				spriteBorder.height = size.y * scaleY;
			if (clipping != null)
				clipping.height = size.y * scaleY;
			if (sprite != null)
			{
				sprite.customSize = true;
				sprite.height = size.y * scaleY;
			}
		}
		
		var col = collider as BoxCollider;
		if (modal && col)
		{
			// An axis that is not stretched gets size 1.
			col.size = new Vector3(width ? size.x * scaleX : 1f,
				height ? size.y * scaleY : 1f, 0.1f);
			if (clipping != null)
			{
				switch (clipping.anchor)
				{
				// Only a bottom-left anchored clipping is moved: an 800 by 600 collider puts the
				// object at (-400, -300) with the collider center at (400, 300).
				case exPlane.Anchor.BotLeft:
				var pos = gameObject.transform.position;
				var x = width ? -col.size.x / 2f : pos.x;
				var y = height ? -col.size.y / 2f : pos.y;
				gameObject.transform.position = new Vector3(x, y, pos.z);
				col.center = new Vector3(col.size.x / 2f, col.size.y / 2f, 0);
				break;
				}
			}
		}
		
		if (scrollview != null)
			scrollview.RefreshViewSize();
		Destroy(this);
	}
}
