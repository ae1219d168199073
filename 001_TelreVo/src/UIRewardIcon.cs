/*
 * Picks a reward medal icon by map. The player base gets the diamond, and maps in the PvE index
 * range get bronze, silver or gold by mode. Daily maps get the crystal, and any other map or mode
 * leaves the sprite unchanged.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

[RequireComponent(typeof(exSprite))]
public class UIRewardIcon : MonoBehaviour
{
	public exSprite sprite;
	public exAtlas  iconAtlas;
	
	public void Set( eIcons icon )
	{
		// Sprite names are the enum names, such as Icon_Gold.
		int index = iconAtlas.GetIndexByName( icon.ToString() );
		if( index >= 0 )
		{
			sprite.SetSprite( iconAtlas, index );
		}
	}
	
	public void SetRewardIcon( eMapId mapId, eMapModeId mode )
	{
		int mapIndex = (int)mapId;
		
		if( mapId == eMapId.LBS_PLAYER_BASE_000 )
		{
			Set( UIRewardIcon.eIcons.Icon_Diamond );
			return;
		}
		
		// Both bounds of the range are inclusive.
		if( mapIndex >= eMapIdEnums.PVEStartIndex && mapIndex <= eMapIdEnums.PVEEndIndex )
		{
			switch( mode )
			{
			case eMapModeId.LMT_NORMAL:
				Set( UIRewardIcon.eIcons.Icon_Bronze );
				break;
			case eMapModeId.LMT_HEROIC:
				Set( UIRewardIcon.eIcons.Icon_Silver );
				break;
			case eMapModeId.LMT_LEGENDARY:
				Set( UIRewardIcon.eIcons.Icon_Gold );
				break;
			}
			return;			
		}
		
		if( mapIndex >= eMapIdEnums.DailyStartIndex && mapIndex <= eMapIdEnums.DailyEndIndex )
		{
			Set( UIRewardIcon.eIcons.Icon_Crystal );
			return;			
		}
	}
	
	public enum eIcons
	{
		Icon_Bronze = 0,
		Icon_Silver = 1,
		Icon_Gold = 2,
		Icon_Crystal = 3,
		Icon_Diamond = 4
	}
}
