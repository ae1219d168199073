/*
 * Sets a TextMesh's text from plain strings or localization ids, wrapping it to textWarpWidth
 * through StringUtils.StringWrap when that width is positive. Start applies locId.
 */
#region Using Statements
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
#endregion

public class UILabel : UIEntity
{
	public TextMesh  label;
	
    public int      textWarpWidth = -1;
    [UIEnumSearchBox]
    public string   locId = string.Empty;
	
	/// <summary>
	/// window dependent labels use this function to retain current window width
	/// </summary>
	/// <param name="textId">Text identifier.</param>
	public void SetText(eLocalizationId textId, int width)
	{
        SetText(GameData.Instance.data.Localization.Get(textId.ToString()), width);
	}

    public void SetLabelFromLocId()
    {
        if (string.IsNullOrEmpty(locId))
            return;

        Localization loc = GameData.Instance.data.Localization;
		SetText(loc.Get(locId));
    }
	
	public override string debugName ()
	{
		return "Label";
	}
	
	public override void Start ()
	{
		base.Start();
        SetLabelFromLocId();
	}
	
	public void  AppendText (string str)
	{
        // Appends to the already wrapped text and rewraps the whole string.
        SetText(label.text + str, textWarpWidth);
	}
	
	public void  SetText (string str)
	{
        SetText(str, textWarpWidth);
	}

    public void  SetText (eLocalizationId textId)
	{
        locId = textId.ToString();
        SetText(textId, textWarpWidth);
	}
	
	
	public void  SetText (string text, int width)
	{
		if (label == null)
			return;
		
		// A non-positive width sets the raw text and leaves textWarpWidth untouched. A positive
		// width is stored, so later SetText and AppendText calls wrap the same way.
		if (width <= 0)
		{
			label.text = text;
			return;
		}
		
        textWarpWidth = width;
		
		bool keepSpace = false;

		// Spaces are kept only when the language is English.
		if (GameData.Instance.data.Localization.Language == Localization.eLanguages.LANG_EN)
			keepSpace = true;

        label.text = StringUtils.StringWrap(label, text, width, keepSpace);
    }	
}
