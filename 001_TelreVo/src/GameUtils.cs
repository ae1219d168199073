/*
 * Finds, for a building, the nearest enemy ground character and the nearest enemy air character
 * inside its trigger sphere. It also swaps the font on every TextMesh under a GameObject.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;

public class GameUtils
{
	public static void DetectTarget(out CharacterEntity groundChar, out CharacterEntity airChar, BuildingEntity e)
	{
		groundChar = null;
		airChar = null;

		// Both start at float.MaxValue so the first in-range character of each kind always wins.
		// If none qualifies, the outputs stay null.
		float closestGround = float.MaxValue;
		float closestAir = float.MaxValue;

		float TRIGGER_RADIUS = e.GetTriggerRadius();
		
		foreach (CharacterEntity it in World.Instance.Characters)
		{
			if (it.OwnerId == e.OwnerId)
				continue;
			
			// Check if the character is within the range of the sphere
			float distance = 0;
			if (!Utils.PointInSphere(e.WorldCentre, TRIGGER_RADIUS, it.WorldCentre, out distance))
				continue;

			// A character flagged both ground and air can fill both outputs. One with neither flag
			// is skipped even when in range.
			bool bIsGround = (it.BattleProps.attributes & EntityFlag.ground) == EntityFlag.ground;
			bool bIsAir = (it.BattleProps.attributes & EntityFlag.air) == EntityFlag.air;
			
			if (bIsGround && distance < closestGround)
			{
				groundChar = it;
				closestGround = distance;
			}
			
			if (bIsAir && distance < closestAir)
			{
				airChar = it;
				closestAir =  distance;
			}
		}
	}
	
	public static void ChangeFont(Font newFont, GameObject game_obj)
	{
		if (newFont == null || game_obj == null)
			return;

		TextMesh[] textMeshes = game_obj.GetComponentsInChildren<TextMesh>(true);
		foreach (TextMesh textMesh in textMeshes)
		{
			if (textMesh == null)
				continue;

			MeshRenderer rend = textMesh.gameObject.GetComponent<MeshRenderer>();
			if (rend != null)
			{
				// The renderer's material is swapped with the font. Meshes already using the font
				// are left alone.
				if (textMesh.font != newFont)
				{
					textMesh.font = newFont;
					rend.material = newFont.material;
				}
			}
		}
	}
}
