/*
 * Shows the sprite named after the relic id, and a name missing from the atlas leaves the sprite
 * unchanged.
 */
using UnityEngine;

[RequireComponent(typeof(exSprite))]
public class UIRelicIcon : MonoBehaviour
{
	public exSprite sprite;
	public exAtlas  iconAtlas;
	
	public void Set( TelreVo.Ninja.Game.Shared.eRelicId icon )
	{
		int index = iconAtlas.GetIndexByName( icon.ToString() );
		if( index >= 0 )
		{
			sprite.SetSprite( iconAtlas, index );
		}
	}
}
