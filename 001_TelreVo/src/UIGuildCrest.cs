/*
 * Sets a guild crest sprite: ids of 0 or less hide it, and any other id selects the atlas sprite
 * "Icon_" plus the id padded to two digits, so id 7 becomes Icon_07.
 */
using UnityEngine;

public static class UIGuildCrest
{
	
	public static void Set(exSprite sp, int crestId)
    {
        // None Guild
        if (crestId <= 0)
        {
            sp.gameObject.SetActive(false);
            return;
        }

        sp.gameObject.SetActive(true);
		
		string spName = "Icon_" + crestId.ToString("D2");
		int index = sp.atlas.GetIndexByName(spName);
		sp.SetSprite(sp.atlas, index, false);
    }
}
