/*
 * Links the local Game Center player to the game's server account. Authenticate subscribes to the
 * authentication event and starts native authentication. On success, the player id is hashed with
 * an HMAC and, if it differs from the id stored in the user state, sent to the server for
 * validation. Server replies are re-dispatched through the Unity thread dispatcher before
 * handling. Depending on the status, the handler marks the account linked, enters an error state,
 * or asks the player in a modal popup whether to link; a confirmed link resets achievements and
 * reboots the game.
 */
using UnityEngine;
using System;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class GameCenter : MonoBehaviour {

    public class AchievementNode
    {
        public string gcId;
        public float val;
    }

    //---------------------------------------------

    public static GameCenter Instance { get; private set; }
    /// <summary>
    /// False at startup. It becomes true when validation returns Ok or a link completes.
    /// </summary>
    public bool Linked { get; private set; }

    /// <summary>
    /// HMAC is deterministic, so the same raw id always maps to the same server id. That lets it be
    /// compared with the stored UserState.GameCenterId.
    /// </summary>
    public string GameCenterIdToServerId(string gcId)
    {
        return ServiceClient.GetHmac(gcId, "GAMECENTER_HASH_KEY_PLACEHOLDER");
    }

    private string GetGameCenterId()
    {
        return GameCenterIdToServerId(GameCenterBinding.playerIdentifier());
    }

    //---------------------------------------------

    private bool RequestSent;

    //---------------------------------------------

    private void Awake()
    {
        // Only the first instance becomes Instance. Later ones just log, but they stay alive and
        // can still subscribe if Authenticate is called on them.
        if (Instance == null)
        {
            Instance = this;
            Linked = false;
        }
        else
        {
            UniversalLogger.LogInfo("More than 1 instance of " + gameObject.name);
        }
    }

    //---------------------------------------------

    public void Authenticate()
    {
        // Removing before adding keeps exactly one subscription even when Authenticate is called
        // repeatedly.
        GameCenterManager.playerAuthenticated -= OnPlayerAuthenticated;
        GameCenterManager.playerAuthenticated += OnPlayerAuthenticated;
        GameCenterBinding.authenticateLocalPlayer();
    }

    //---------------------------------------------

    private void OnDestroy()
    {
        // The event is static, so without this it would keep calling a destroyed component.
        GameCenterManager.playerAuthenticated -= OnPlayerAuthenticated;
    }

    //---------------------------------------------

    private void OnPlayerAuthenticated()
    {
        // RequestSent is never reset here, so only the first authentication event after a request
        // has been sent is acted on. Later ones are ignored for this instance's lifetime.
        if (RequestSent)
        {
            return;
        }

        string gcid = GetGameCenterId();
        // When the stored id already matches the hashed current one, no server round trip is made.
        if (Player.Instance.UserState.GameCenterId != gcid)
        {
            ValidateGameCenter(gcid);
        }
    }

    //---------------------------------------------

    public void ValidateGameCenter(string gcId)
    {
        // Set before the request, so authentication events that arrive while it is in flight do
        // not send a second one.
        RequestSent = true;
        Connection.Instance.Server.ValidateGameCenter(gcId, Connection.Instance.Password,
            delegate(Response result)
            {
                UnityThreadHelper.Dispatcher.Dispatch(() => OnValidateGameCenter(result.Object as GetPlayerByGameCenterResponseDto), true);
            });
    }

    //---------------------------------------------

    private void OnValidateGameCenter(GetPlayerByGameCenterResponseDto result)
    {
        // Any status other than the four handled here does nothing and leaves Linked unchanged.
        if (result.Status == OperationStatus.Ok)
        {
            // Game center account belongs to this account
            Linked = true;
            return;
        }
        else if (result.Status == OperationStatus.CantLinkToNewGameCenter)
        {
            GameStateManager.Instance.SetErrorGameState("Validation Error", "Account switch failed", "Restart");
            return;
        }
        else if (result.Status == OperationStatus.GameCenterIdInUse && result.Id != String.Empty)
        {

            // The id is bound to another account with a non-empty id. The message is formatted
            // with that account's user name and TreeOfLifeLevel as arguments {0} and {1}.
            string title = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_GAMECENTER_BOUND_TO_OTHER_ACCOUNT_TITLE);
            string msg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_GAMECENTER_BOUND_TO_OTHER_ACCOUNT);
            string positive = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);
            string negative = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_CANCEL_BTN);

            msg = string.Format(msg, result.UserName, result.TreeOfLifeLevel);
            UIModalPopup.Show(title, msg, positive, negative, OnDialogResponse);
            return;
        }
        else if (result.Status == OperationStatus.GameCenterIdNotInUse)
        {

            // The id is not bound anywhere, so the same OK/Cancel dialog is shown without format
            // arguments and routed to OnDialogResponse.
            string title = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_BIND_TO_NEW_GAMECENTER_ACCOUNT_TITLE);
            string msg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_BIND_TO_NEW_GAMECENTER_ACCOUNT);
            string positive = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN);
            string negative = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_CANCEL_BTN);

            UIModalPopup.Show(title, msg, positive, negative, OnDialogResponse);
            return;
        }
    }

    //---------------------------------------------

    private void OnDialogResponse(string btnLabel)
    {
        // If authentication lapsed while the dialog was open, linking cannot continue, so the game
        // goes to the error state whichever button was pressed.
        if (!GameCenterBinding.isPlayerAuthenticated())
        {
            UniversalLogger.LogInfo("Gamecenter validation failed");
            GameStateManager.Instance.SetErrorGameState("Validation Error", "Account switch failed", "Restart");
            return;
        }

        // The button is identified by comparing its label with the localized OK text. Any other
        // label, such as Cancel, ends the flow without a request.
        if (btnLabel == GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_OKAY_BTN))
        {
            // Linking uses an id recomputed from the currently authenticated player, not the gcId
            // passed to ValidateGameCenter.
            Connection.Instance.Server.LinkGameCenter(GetGameCenterId(), Connection.Instance.Password,
                delegate(Response result)
                {
                    UnityThreadHelper.Dispatcher.Dispatch(() => OnLinkComplete(result.Object as LinkGameCenterResponseDto), true);
                });
        }
    }

    //---------------------------------------------

    private void OnLinkComplete(LinkGameCenterResponseDto result)
    {
        if (result.Status == OperationStatus.GameCenterLinked)
        {
            UniversalLogger.LogInfo("Link success");
            // On success, achievements are reset, Linked is set and the game state manager
            // reboots.
            GameCenterBinding.resetAchievements();
            Linked = true;
            GameStateManager.Instance.Reboot();
        }
        else
        {
            // Failure is only logged. Linked is not changed and nothing retries.
            UniversalLogger.LogInfo("Error trying to link gamecenter account");
        }
    }

    //---------------------------------------------

    public bool IsPlayerAuthenticated()
    {
        return GameCenterBinding.isPlayerAuthenticated();
    }
}
