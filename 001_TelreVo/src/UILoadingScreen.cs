/*
 * Fits the loading background to the camera's aspect ratio and applies the current language's font
 * to the hint text. It shows a random localized hint at once and then every 10 seconds.
 */
using UnityEngine;

public class UILoadingScreen : MonoBehaviour
{
	public exSprite image;
	public Camera guiCam;
	
	public TextMesh hint;
	public HintDB hintDb;
	
	void Awake()
	{
		float imageWidth = 1280;
		float imageHeight = 960;

		// The scale is the camera aspect over the image's 4:3; for example, a 16:9 camera gives
		// 1.778 / 1.333 ≈ 1.33.
		float batScale = guiCam.aspect / (imageWidth/imageHeight);		
		image.scale = Vector2.one * batScale;
		
		Font font = GameData.Instance.langFontMapping[(int)GameData.Instance.data.Localization.Language];
		GameUtils.ChangeFont(font, hint.gameObject);

		InvokeRepeating("RandomHint", 0, 10);
	}
	
	void Start()
	{
		RandomHint();
	}

	void RandomHint()
	{
		string hint_loc = GameData.Instance.data.Localization.Get(hintDb.GetRandom());
		hint.text = StringUtils.StringWrap(hint, hint_loc, 900, false);		
	}
}
