/*
 * Guild search panel with a keyword box and a collapsible filter group for type, minimum join
 * points and language. OnSearch builds a GuildSearch request and sends -1 for each filter that is
 * hidden or set to its last entry. The response callback either shows the no-result text or pushes
 * summaries into the shared UIGuild_List, whose Update draws them. Start fills the selectors,
 * selects the last entry in each and toggles the filter group once.
 */
using UnityEngine;

using TelreVo.Ninja;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIGuild_Search : UIPanel
{
    public UIEditBox textSearch;

    public UIButton btnSearch;
    public UIButton btnOption;

    public GameObject optionGroup;

    public UITextMeshShadow noresultText;

    bool isDisplayOption = false;

    public UISelection selectionType;
    public UISelection selectionMinPointToJoin;
    public UISelection selectionLang;

    public UIGuild_List list;

    public override string debugName()
    {
        return "UIGuild_Search";
    }

    /// <summary>
    /// Pressing done on the edit box runs the same search as the button.
    /// </summary>
    public void OnEditBoxDone(UIEditBox sender)
    {
        OnSearch(null);
    }

    public override void OnShow()
    {
        UIMain.Instance.guild.HideAllPopup();
        list.Clear();
        textSearch.SetText(string.Empty);
    }

    void ToggleDisplayOption()
    {
        

        // The filter group takes 500 units, so the list is clipped to 1165 when the group is
        // hidden and to 1165 - 500 = 665 when it is shown.
        int moveOffset = 500;
        int originListHeight = 1165;

        // If the group is currently shown, the text and list are first moved back by +500 in y
        // before the flag flips.
        if (isDisplayOption == true)
        {
            noresultText.Move(0, moveOffset);
            list.Move(0, moveOffset);
        }

         // The flip decides the new state; everything below applies that new state.
         isDisplayOption = !isDisplayOption;

        exSprite expandIcon = btnOption.GetComponent<exSprite>();
        exClipping clip = list.GetComponent<exClipping>();

        optionGroup.SetActive(isDisplayOption);
        
        if (isDisplayOption)
        {
            noresultText.Move(0, -moveOffset);
            list.Move(0, -moveOffset);

            if (expandIcon != null)
            {
                expandIcon.VFlip();
            }

            if(clip != null)
            {
                clip.height = originListHeight - moveOffset;
                clip.Commit();
            }

        }
        else
        {
            if (expandIcon != null)
            {
                expandIcon.VFlip();
            }

            if (clip != null)
            {
                clip.height = originListHeight;
                clip.Commit();
            }
        }

        list.RefreshViewSize();
    }

    public override void Start()
    {
        base.Start();

        btnSearch.evClick += OnSearch;
        btnOption.evClick += OnOption;

        textSearch.evDone += OnEditBoxDone;
        textSearch.SetText(string.Empty);

        noresultText.SetActive(false);

        // The keyword length is capped with the player-name message length limit.
        textSearch.characterLimit = (int)GameDefinitions.DEF_GENERAL_MAX_PLAYER_NAME_MESSAGE_LENGTH;

        UIGuild_Create.FillType(selectionType, true);
        UIGuild_Create.FillMinPointToJoin(selectionMinPointToJoin, true);
        UIGuild_Create.FillLang(selectionLang, true);

        // Each selector starts on its last entry, which OnSearch treats as no filter.
        selectionType.Select(selectionType.Count() - 1);
        selectionMinPointToJoin.Select(selectionMinPointToJoin.Count() - 1);
        selectionLang.Select(selectionLang.Count() - 1);

        // isDisplayOption starts false, so this first toggle opens the filter group, shifts the
        // list down by 500 and clips it to 665.
        ToggleDisplayOption();
    }

    #region Handler

    public void OnOption(UIButton sender)
    {
        ToggleDisplayOption();
    }

    public void OnSearch(UIButton sender)
    {
        list.Clear();
        noresultText.SetActive(false);

        // The on-screen keyboard is closed before the request is sent.
        UIKeyboard keyboard = InputManager.Instance.keyboard;
        keyboard.ForceClose();

        GuildSearch dto = new GuildSearch();

        dto.Keyword = textSearch.GetText().Trim();
        
        if (isDisplayOption)
        {
            // The language index is sent as-is, except for the last entry, which sends -1.
            if (selectionLang.current == selectionLang.Count() - 1)
            {
                dto.Langauge = -1;
            }
            else
            {
                dto.Langauge = selectionLang.current;
            }
            // Indices 0 to 2 map to Public, RequestToJoin and InviteOnly. Any other index,
            // including the last entry, sends -1.
            switch (selectionType.current)
            {
                case 0:
                    dto.GuildType = (int)GuildType.Public;
                    break;
                case 1:
                    dto.GuildType = (int)GuildType.RequestToJoin;
                    break;
                case 2:
                    dto.GuildType = (int)GuildType.InviteOnly;
                    break;
                default:
                    dto.GuildType = -1;
                    break;
            }

            if (selectionMinPointToJoin.current == selectionMinPointToJoin.Count() - 1)
            {
                dto.MinPointToJoin = -1;
            }
            else
            {
                // Other entries hold their number as text, which is trimmed and parsed. Text that
                // is not an integer makes int.Parse throw.
                dto.MinPointToJoin = int.Parse(selectionMinPointToJoin.GetText().Trim());
            }
        }
        else
        {
            // With the filter group hidden, only the keyword narrows the search.
            dto.GuildType = -1;
            dto.Langauge = -1;
            dto.MinPointToJoin = -1;
        }

        Connection.Instance.Server.GuildSearch(dto, OnCmdGuildSearch);
    }

    void OnCmdGuildSearch(Response response)
    {
        GuildSearchResponseDto guildSearch = (GuildSearchResponseDto)(response.Object);

        // The code below the if still runs for an empty result. It adds nothing but sets isDirty,
        // so the list clears again in its Update.
        if (guildSearch.GuildList.Count <= 0)
        {
            // The no-result text is shown through UnityThreadHelper's dispatcher rather than set
            // directly here.
            UnityThreadHelper.Dispatcher.Dispatch(() =>
            {
               noresultText.SetActive(true);
               list.Clear();
               return;     
            }, true);
        }

        // Uses the same lock and dirty-flag pattern as the guild join panel.
        lock (list.data)
        {
            list.isDirty = true;

            foreach (GuildSummary gaildSummaryData in guildSearch.GuildList)
            {
                list.data.Add(gaildSummaryData);
            }
        }
    }
    #endregion
}
