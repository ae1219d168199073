/*
 * Modal dialog where the player writes a message asking to join a guild. Show stores the guild
 * summary, fills in crest and name, re-enables both buttons and takes the UI modal lock, which
 * Close releases. OnSend checks the text with the profanity checker and sends the join command for
 * the stored guild id. It then closes at once without waiting for the reply. The server's answer
 * comes back in OnGuildJoinByRequest, which passes the response code through the Unity thread
 * dispatcher to show a localized message. Show must run before OnSend, because guildSummary is
 * only set there.
 */
using System;
using UnityEngine;

using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Net;

public class UIJoinGuildRequest : UIEntity
{
    public UIButton btnSend;
    public UIButton btnCancel;
    public UIEditBox textMessage;
    public UITextMeshShadow textGuildname;
    public exSprite spCrest;

    private GuildSummary guildSummary;

    public override void Start()
    {
        base.Start();
        btnSend.evClick += OnSend;
        btnCancel.evClick += OnCancel;
        textMessage.characterLimit = (int) GameDefinitions.DEF_GENERAL_REQUEST_MESSAGE_LENGTH;
    }

    public void OnSend(UIButton sender)
    {
        string strMessage = textMessage.GetText();
        // Rejected text clears the field and sends nothing, and the dialog stays open for another
        // try.
        if (!GameData.Instance.profanityChecker.IsValid(strMessage))
        {
            UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_TEXT_PROFANITY_ERROR);
            textMessage.SetText(string.Empty);
            return; //Exit if text not valid
        }

        GuildJoinByRequest cmd = new GuildJoinByRequest();
        cmd.Message = textMessage.GetText();
        cmd.GuildId = guildSummary.Info.Id;
        Connection.Instance.Server.GuildJoinByRequest(cmd, OnGuildJoinByRequest);

        // Both buttons are disabled before closing so nothing more can be sent; Show turns them
        // back on the next time the dialog opens.
        btnSend.Enabled = false;
        btnCancel.Enabled = false;
        Close();
    }

    /// <summary>
    /// Code 0 reports success; 1 and 5 give a generic failure; 2, 3 and 4 mean already in a guild,
    /// request already sent and guild full. Any other code shows nothing.
    /// </summary>
    public void ShowOnGuildJoinByRequestMsg(int code)
    {
        UILogger logger = UIStatic.Instance.logger;
        switch (code)
        {
        case 1:
        case 5:
            {
                logger.LogError(eLocalizationId.MSG_GEN_GENERIC_NO_PERFORM_ACTION);
            }
            break;
        case 0:
            {
                logger.LogInfo(eLocalizationId.MSG_GEN_GUILD_JOIN_REQUEST_OK);
            }
            break;
        case 2:
            {
                logger.LogError(eLocalizationId.MSG_GEN_GUILD_JOIN_FAIL_ALREADY_IN_GUILD);
            }
            break;
        case 3:
            {
                logger.LogError(eLocalizationId.MSG_GEN_GUILD_JOIN_FAIL_ALREADY_SENT);
            }
            break;
        case 4:
            {
                logger.LogError(eLocalizationId.MSG_GEN_GUILD_JOIN_FAIL_FULL);
            }
            break;
        }
    }

    public void OnGuildJoinByRequest(Response response)
    {
        var cmdResponse = (GuildJoinByRequestResponseDto)response.Object;
        // A response without a payload object produces no message at all.
        if (cmdResponse == null)
            return;

        // The message is queued through the Unity thread dispatcher rather than shown directly
        // inside the network callback.
        UnityThreadHelper.Dispatcher.Dispatch(() =>
        {
            ShowOnGuildJoinByRequestMsg(cmdResponse.RespondCode);
        }, true);
    }

    public void Show(GuildSummary summary)
    {
        guildSummary = summary;

        var info = summary.Info;
        UIGuildCrest.Set(spCrest, info.Crest);
        textGuildname.SetText(info.Name);

        btnSend.Enabled = true;
        btnCancel.Enabled = true;
        textMessage.SetLabelFromLocId();

        // Modal lock is held while the dialog is open; both OnSend and OnCancel release it through
        // Close.
        InputManager.Instance.SetUIModalLock(true);
        SetActive(true);
    }

    public void Close()
    {
        InputManager.Instance.SetUIModalLock(false);
        SetActive(false);
    }

    public void OnCancel(UIButton sender)
    {
        Close();
    }
}
