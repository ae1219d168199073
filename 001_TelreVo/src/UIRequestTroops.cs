/*
 * Drives the guild troop request dialog. It remembers the player's last message in Preferences,
 * checks it for profanity, enforces the request cooldown and sends the request to the server. The
 * server callback clears requesting and then applies the result on the Unity thread. On success it
 * records the send time, logs a notice, triggers the troop-request mission and re-selects the
 * guild fort. On failure it resets the send time to 0.
 */
using System;
using UnityEngine;

using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Net;
using JsonFx.Json;

//---------------------------------------------------------------------------------------------------------------------
public class UIRequestTroops : UIEntity
{
    //-------------------------------------------------------------------------------------------------
    public UIButton btnSend;
    public UIButton btnCancel;
    public UIEditBox textMessage;
    /// <summary>
    /// Set when a request is sent and cleared by the server callback; Show refuses to open while it
    /// is true.
    /// </summary>
    public bool requesting = false;

    //-------------------------------------------------------------------------------------------------
    public UIRequestTroops() { }

    //--------------------------------------------------------------------------------------------------------------------
    public override void Start()
    {
        base.Start();

        btnSend.evClick += OnSend;
        btnCancel.evClick += OnCancel;

        // Caps the editable text at the game-defined request message length.
        textMessage.characterLimit = (int)GameDefinitions.DEF_GENERAL_REQUEST_MESSAGE_LENGTH;
        textMessage.SetText(RequestTroopsMsg_Get());
    }

    public long NextSendTime()
    {
        // The cooldown is configured in seconds and converted to TimeSpan ticks; 300 seconds, for
        // example, becomes 3,000,000,000 ticks, which is added to the stored last-request time.
        long cool = TimeSpan.FromSeconds((double)GameDefinitions.DEF_GUILD_GUILD_TROOP_REQUEST_COOLDOWN).Ticks;

        PlayerDto playerDto = Player.Instance.UserState.Dto;
        return playerDto.Inventory.GuildLastRequestToopsTicks + cool;
    }

    public bool CanSendRequest()
    {
        long nextSend = NextSendTime();
        long now = World.Instance.Clock.Ticks;

        // Sending is allowed once the clock has reached the next send time exactly, not just
        // passed it.
        if (nextSend > now)
        {
            return false;
        }

        return true;
    }

    public string RequestTroopsMsg_Get()
    {
        Preferences.ePreferences key = Preferences.ePreferences.requestTroopsMsg;
        Preferences pref = Preferences.Instance;
        string str = pref.Get(key);

        // When no message has been saved yet, or it was saved empty, the localized default text is
        // shown instead.
        if (string.IsNullOrEmpty(str))
        {
            TelreVo.Ninja.GameData.Localization loc = GameData.Instance.data.Localization;

            return loc.Get(eLocalizationId.MSG_GEN_STREAM_DONATE_TEXT);
        }

        return str;
    }

    public void RequestTroopsMsg_Save(string str)
    {
        Preferences.ePreferences key = Preferences.ePreferences.requestTroopsMsg;
        Preferences pref = Preferences.Instance;

        // Trims before storing, so whitespace-only input is stored as empty and the default text
        // is shown next time.
        pref.Set(key, str.Trim());
    }

    public void Show()
    {
        // While a request is outstanding, the dialog cannot be reopened until its response clears
        // requesting.
        if (requesting)
        {
            return;
        }

        InputManager.Instance.SetUIModalLock(true);
        
        btnSend.Enabled = true;
        btnCancel.Enabled = true;
        
        textMessage.SetText(RequestTroopsMsg_Get());

        SetActive(true);
    }

    //--------------------------------------------------------------------------------------------------------------------
    public void OnSend(UIButton sender)
    {
        string message = textMessage.GetText().Trim();

        // A rejected message is cleared from the box and the dialog stays open, so nothing is
        // saved or sent.
        if (GameData.Instance.profanityChecker.IsValid(message) == false)
        {
            UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_TEXT_PROFANITY_ERROR);
            
            textMessage.SetText(string.Empty);

            return;
        }

        // The message is saved even when the cooldown then blocks the send, and in that case the
        // dialog stays open without any notice.
        RequestTroopsMsg_Save(message);

        if (!CanSendRequest())
        {
            return;
        }

        GuildRequestTroops request = new GuildRequestTroops();
        request.Message = textMessage.GetText();

        Connection.Instance.Server.GuildRequestTroops(request, OnCmdRequestTroops);
        
        // Both buttons are disabled and requesting is set before closing, so the dialog cannot be
        // reopened or sent again until the response arrives.
        btnSend.Enabled = false;
        btnCancel.Enabled = false;
        requesting = true;

        Close();
    }

	//--------------------------------------------------------------------------
    private void OnCmdRequestTroops(Response response)
    {
        GuildRequestTroopsResponseDto responseDto = (GuildRequestTroopsResponseDto)response.Object;

        // Cleared before the null check, so even an empty response lets the dialog be reopened.
        requesting = false;

        if (responseDto == null)
        {
            return;
        }

        if (responseDto.IsOk)
        {
            // UI and player state are updated through the Unity thread dispatcher instead of
            // directly in this callback.
            UnityThreadHelper.Dispatcher.Dispatch(
                () =>
                {
                    World.Instance.GuildFort.RefreshLabel();

                    // send message "Request sent."
                    UIStatic.Instance.logger.LogInfo(eLocalizationId.MSG_GEN_TROOP_REQUEST_SENT);

                    UIMain.Instance.mission.RequestTroops();

                    PlayerDto playerDto = Player.Instance.UserState.Dto;
                    // Storing the current clock ticks starts the next cooldown window measured by
                    // NextSendTime.
                    playerDto.Inventory.GuildLastRequestToopsTicks = World.Instance.Clock.Ticks;
                    
                    // refresh
                    BuildingEntity be = UIMain.Instance.GetCurrentBuilding();

                    if (be != null && be.assetId == eEntityAssetId.BBS_GUILD_FORT)
                    {
                        // Deselecting and then selecting the fort again rebuilds its selection UI
                        // with the new request state.
                        UIMain.Instance.OnSelectBuilding(null);
                        UIMain.Instance.OnSelectBuilding(World.Instance.GuildFort);
                    }
                }, true);
        }
        else
        {
            UnityThreadHelper.Dispatcher.Dispatch(
                () =>
                {
                    PlayerDto playerDto = Player.Instance.UserState.Dto;

                    // With the last-request time at 0, NextSendTime falls back to the bare
                    // cooldown length.
                    playerDto.Inventory.GuildLastRequestToopsTicks = 0L;
                    
                    UIMain.Instance.SelectBuilding(null);

                    UIStatic.Instance.logger.LogInfo(eLocalizationId.MSG_GEN_GENERIC_NO_PERFORM_ACTION);
                }, true);
        }
    }

    //--------------------------------------------------------------------------------------------------------------------
    public void Close()
    {
        InputManager.Instance.SetUIModalLock(false);
        
        SetActive(false);
    }

    //--------------------------------------------------------------------------------------------------------------------
    public void OnCancel(UIButton sender)
    {
        // Cancel still saves the edited text, so the next Show restores it.
        string message = textMessage.GetText().Trim();

        RequestTroopsMsg_Save(message);

        Close();
    }

}//class UIRequestTroops
