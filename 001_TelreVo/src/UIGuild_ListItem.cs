/*
 * A clickable guild row. SetSummary stores a GuildSummary and fills in the crest, language icon
 * and label, name, type text and member count, and a click opens that guild by its Id through the
 * guild UI.
 */
using UnityEngine;

using TelreVo.Ninja;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIGuild_ListItem : UIButton
{
    public GuildSummary summary;

    public exSprite crestIcon;
    public exSprite langIcon;

    public UITextMeshShadow langText;
    public UITextMeshShadow guildName;
    public UITextMeshShadow guildType;
    public UITextMeshShadow membersCount;

    /// <summary>
    /// Row background colours chosen by the alternating flag: true picks white and false picks the
    /// beige tone.
    /// </summary>
    static Color[] itemBgDefaultColor = 
    { 
        Color.white,
        new Color(230f/255f,223f/255f,210f/255f,1f)
    };

    public override string debugName()
    {
        return "UIGuild_ListItem";
    }

    public override void Start()
    {
        isAnimate = false;
        // Animation and collider settings are made before base.Start runs.
        colliderExpand = 1f;

        base.Start();
        evClick += OnClick;
    }

    public void OnClick(UIButton sender)
    {
        UIMain.Instance.guild.ShowGuild(summary.Info.Id);
    }

    public void SetSummary(GuildSummary v, bool alt)
    {
        summary = v;

        exSpriteBorder bg = GetComponent<exSpriteBorder>();
        if (bg != null)
        {
            // For example, the first, third and fifth rows of a batch are white, and the second
            // and fourth are beige.
            bg.color = itemBgDefaultColor[alt ? 0 : 1];
        }
        
        UIGuildCrest.Set(crestIcon, v.Info.Crest);

        Localization localization = GameData.Instance.data.Localization;

        string langIconSpriteName = string.Empty;

        switch (v.Info.Langauge)
        {
            case (int)Localization.eLanguages.ENGLISH:
                langIconSpriteName = "icon_english";
                break;
            
            case(int)Localization.eLanguages.JAPANESE:
                langIconSpriteName = "icon_japanese";
                break;
            
            case (int)Localization.eLanguages.KOREAN:
                langIconSpriteName = "icon_korean";
                break;
            
            case (int)Localization.eLanguages.SIMPLIFIED_CHINESE:
                langIconSpriteName = "icon_chinese_simplified";
                break;
            
            case (int)Localization.eLanguages.TRADITIONAL_CHINESE:
                langIconSpriteName = "icon_chinese_traditional";
                break;
  
            case (int)Localization.eLanguages.INDONESIA:
                langIconSpriteName = "icon_indonesia";
                break;
            
            
            // Any other language value leaves the sprite name unset before the atlas lookup.
            default:
                break;
        }

        int langIconIndex = langIcon.atlas.GetIndexByName(langIconSpriteName);
        langIcon.SetSprite(langIcon.atlas, langIconIndex, false);

        // The stored language int is cast back to the enum to fetch its localized name.
        langText.SetText(localization.Get((Localization.eLanguages)v.Info.Langauge));
        guildName.SetText(v.Info.Name);
        guildType.SetText(UIGuild_Info.TypeToText(v.Info.GuildType));
        // Shows the member count against the fixed guild cap. For example, 12 members with a cap
        // of 30 would read "12/30".
        membersCount.SetText(string.Format("{0}/{1}", v.MembersCount,(int)GameDefinitions.DEF_GUILD_MAX_SIZE));
    }
}
