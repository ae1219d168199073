/*
 * Finds the nearest ancestor named TutorialController and applies the current language's font to
 * it and its children. If there is no such ancestor, nothing changes.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class TutorialUI : MonoBehaviour
{
	public	UIEntity			Darkfield;

	// Use this for initialization
	void Start()
	{
		var tut = transform;
		while (tut != null && tut.name != "TutorialController")
			tut = tut.parent;
		
		if (tut == null)
			return;
		
		var font = GameData.Instance.langFontMapping[(int)GameData.Instance.data.Localization.Language];
		GameUtils.ChangeFont(font, tut.gameObject);
	}
}
