/*
 * Shows up to three trophies as full or empty sprites from one atlas.
 */
using UnityEngine;

public class UITrophies : MonoBehaviour
{
	public exSprite[] Trophies;
	private const string TrophyShadow = "Menu_RAID_ResultScreen_Trophy_Empty";
	private const string Trophy = "Menu_RAID_ResultScreen_Trophy";
	public exAtlas Atlas;

	// Use this for initialization
	void Start()
	{
	}
	
	public void Set(int count)
	{
		int trophyId = Atlas.GetIndexByName(Trophy);
		int trophyShadowId = Atlas.GetIndexByName(TrophyShadow);
		// Exactly three slots are set, so Trophies needs at least three entries; a count of 2
		// fills slots 0 and 1 and leaves slot 2 empty, while zero or less shows all three empty.
		for (int i = 0; i < 3; i++)
		{
			if (i < count)
			{
				Trophies[i].SetSprite(Atlas, trophyId, false);
			}
			else
			{
				Trophies[i].SetSprite(Atlas, trophyShadowId, false);
			}
		}
	}
}
