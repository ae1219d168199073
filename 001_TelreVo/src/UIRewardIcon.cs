using UnityEngine;
using TelreVo.Ninja.Game.Shared;

[RequireComponent(typeof(exSprite))]
public class UIRewardIcon : MonoBehaviour
{
	public exSprite sprite;
	public exAtlas  iconAtlas;
	
	public void Set( eIcons icon )
	{
		// Looks up the sprite by enum member name. An unknown name leaves the sprite unchanged.
		int index = iconAtlas.GetIndexByName( icon.ToString() );
		if( index >= 0 )
		{
			sprite.SetSprite( iconAtlas, index );
		}
	}
	
	/// <summary>
	/// The home base gives a diamond. Ids 10..59 give a medal by mode, and 60..80 give a crystal.
	/// Anything else, including an unlisted mode, leaves the sprite unchanged.
	/// </summary>
	public void SetRewardIcon( eMapId mapId, eMapModeId mode )
	{
		int islndid = (int)mapId;
		
		int diamonlLo = 10;
		int diamonlHi = 59;

		int crystalLow = 60;		
		int crystalHigh = 80;

		if( mapId == eMapId.LBS_PLAYER_BASE_000 )
		{
			Set( UIRewardIcon.eIcons.Icon_Diamond );
			return;
		}
		
		if( islndid >= diamonlLo && islndid <= diamonlHi )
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
		
		if( islndid >= crystalLow && islndid <= crystalHigh )
		{
			Set( UIRewardIcon.eIcons.Icon_Crystal );
			return;			
		}
	}
	
	/// <summary>
	/// Member names must match sprite names in iconAtlas.
	/// </summary>
	public enum eIcons
	{
		Icon_Bronze = 0,
		Icon_Silver = 1,
		Icon_Gold = 2,
		Icon_Crystal = 3,
		Icon_Diamond = 4
	}
}
