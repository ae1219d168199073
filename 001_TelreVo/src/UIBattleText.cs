/*
 * Shows a battle-result image that matches the current language. Set gets a sprite name from
 * GetTextureName, looks up its index in the atlas and assigns that entry to the sprite.
 */
using UnityEngine;

public class UIBattleText : MonoBehaviour
{
	public enum eResource
	{
		RaidOneTrophy,
		RaidTwoTrophy,
		RaidThreeTrophy,
		RaidResultWin,
		RaidResultLose,
	}

	/// <summary>
	/// Holds one row per eResource value, in enum order. The column is the language index, 0 or 1,
	/// so the rows and the enum must stay aligned.
	/// </summary>
	static string[][] LangMap = 
	{
		new string[] {"RaidOneTrophy_Eng",	"RaidOneTrophy_Jpn",	},
		new string[] {"RaidTwoTrophy_Eng",	"RaidTwoTrophy_Jpn",	},
		new string[] {"RaidThreeTrophy_Eng",	"RaidThreeTrophy_Jpn",	},
		new string[] {"RaidResultWin_Eng",	"RaidResultWin_Eng",	},
		new string[] {"RaidResultLose_Eng",	"RaidResultLose_Eng",	},
	};

	public exAtlas atlas;
	public exSprite sprite;

	string GetTextureName(eResource rsc)
	{
		int lang = (int)GameData.Instance.data.Localization.Language;
		// Any language index above 1 falls back to column 0, so only two columns are ever read.
		if (lang > 1) lang = 0; // defaults to english
		
		int i = (int)rsc;
		return LangMap[i][lang];
	}

	public void Set(eResource rsc)
	{
		string texture_name = GetTextureName(rsc);
		int idx = atlas.GetIndexByName(texture_name);	
		sprite.SetSprite(atlas, idx);
	}
}
