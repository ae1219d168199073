/*
 * One FAQ row. Its click handler, attached by UIHelp_Panel, opens the help popup with this FAQ's
 * question, description and picture, passing the help screen, its panel and this row's index.
 */
using UnityEngine;

using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Game.Shared;

public class UIHelp_Item : UIButton
{
    public UITextMeshShadow questionText;
    public exSpriteBorder bg;

    public int id
    {
        get;
        set;
    }

    public HelpFAQ faq 
    {
        get;
        set;
    }

    public override string debugName()
    {
        return "UIHelp_Item";
    }

    public void OnClicked(UIButton sender)
    {          
        UIMain.Instance.OpenHelpPopup(faq.question, faq.desc, faq.pictureDesc, faq.pictureName, UIMain.Instance.help, UIMain.Instance.help.panel, id);
    }
}
