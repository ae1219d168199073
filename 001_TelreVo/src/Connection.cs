using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using TelreVo.Ninja.Net;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

/// <summary>
/// The session with the game server: logs in through Server (creating the account the first time),
/// fetches the player, an opponent, a visited base or a replay, and routes server failures to the
/// game state manager.
/// </summary>
public class Connection : MonoBehaviour
{
    public enum FlurryErrorEvent
    {
        Error_UserEndBattlePVP,
        Error_UserEndBattlePVE,
    }

    public static Connection Instance { get; private set; }

    /// <summary>
    /// Base address of the game service, without "/json/reply/". The start sets it.
    /// </summary>
    public string ServiceUrl;
    /// <summary>
    /// Support pages that the settings open (English, and every other language). The real addresses
    /// are not in the source: placeholders, like the store address in ErrorGameState.
    /// </summary>
    public string HomePageEn = "https://www.example.com/support/en";
    public string HomePageJp = "https://www.example.com/support/jp";

    public ServiceClient Server;

    public string Username { get; private set; }
    public string Password { get; private set; }

    public Action OnLoginComplete;
    public Action<GetPlayerResponseDto> OnGetPlayerComplete;
    public Action<FindOpponentResponseDto> OnFindOpponentComplete;
    public Action<GetReplayResponseDto> OnGetReplayComplete;

    //---------------------------------------------

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            UniversalLogger.LogError("More than 1 instance of " + gameObject.name);
        }

        if (Server == null)
        {
            Server = GetComponent<ServiceClient>();
        }
        if (Server == null)
        {
            Server = gameObject.AddComponent<ServiceClient>();
        }
    }

    //---------------------------------------------

    /// <summary>
    /// Starts the client, then logs in with the account stored in the credentials preference, or
    /// creates one first (a new user name and password, stored once the server accepts it).
    /// OnLoginComplete follows a successful login; a failure shows the connection error.
    /// </summary>
    public void Initialize()
    {
        UniversalLogger.LogInfo("[Connection] Initialize " + ServiceUrl);
        if (!Server.Initialize(ServiceUrl, GameDataCommon.Version, OnServiceError, TimeSpan.FromSeconds(InputManager.InactivityLimitSec)))
        {
            GameStateManager.Instance.SetConnectionErrorGameState();
            return;
        }

        // The stored credentials are the CreateUser request the server accepted, as JSON.
        string credentials = Preferences.Instance.Get(Preferences.ePreferences.credentials);
        CreateUser account = string.IsNullOrEmpty(credentials) ? null : JsonReader.Deserialize<CreateUser>(credentials);
        if (account != null && !string.IsNullOrEmpty(account.Username))
        {
            Username = account.Username;
            Password = account.Password;
            Authenticate();
            return;
        }

        account = new CreateUser
        {
            Username = Guid.NewGuid().ToString("N"),
            Password = Guid.NewGuid().ToString("N"),
            GameCenterId = string.Empty,
            CountryCode = GameData.Instance.data.Localization.DeviceCountryCode,
        };
        Server.CreateUser(account.Username, account.Password, account.GameCenterId, account.CountryCode,
            delegate(Response response)
            {
                Username = account.Username;
                Password = account.Password;
                Preferences.Instance.Set(Preferences.ePreferences.credentials, JsonWriter.Serialize(account));
                UniversalLogger.LogInfo("[Connection] Account created and stored: " + Username);
                Authenticate();
            }, null);
    }

    private void Authenticate()
    {
        // A Game Center player already signed in logs in with the id the server knows him by.
        string gameCenterId = string.Empty;
        if (GameCenterBinding.isPlayerAuthenticated())
        {
            gameCenterId = GameCenter.Instance.GameCenterIdToServerId(GameCenterBinding.playerIdentifier());
        }

        Server.Authenticate(Username, gameCenterId, Password, GameDataCommon.Version,
            delegate(Response response)
            {
                AuthenticateUserResponse auth = response.Object as AuthenticateUserResponse;
                if (auth == null || string.IsNullOrEmpty(auth.SessionId))
                {
                    UniversalLogger.LogInfo("[Connection] Authentication refused: " + Username);
                    GameStateManager.Instance.SetConnectionErrorGameState();
                    return;
                }

                UniversalLogger.LogInfo("[Connection] Authenticated: " + Username);
                if (OnLoginComplete != null)
                {
                    OnLoginComplete();
                }
            }, null);
    }

    //---------------------------------------------

    public void GetPlayerMap(EndBattle battle = null)
    {
        Server.GetPlayer(battle, delegate(Response response)
        {
            GetPlayerResponseDto dto = response.Object as GetPlayerResponseDto;
            UniversalLogger.LogInfo("[Connection] GetPlayer answered: " + (dto == null ? "nothing" : dto.Status.ToString()));
            Raise(OnGetPlayerComplete, dto);
        });
    }

    public void GetOpponent(List<string> excludeIds, string opponentId)
    {
        Server.FindOpponent(delegate(Response response)
        {
            Raise(OnFindOpponentComplete, response.Object as FindOpponentResponseDto);
        }, excludeIds, opponentId);
    }

    public void VisitPlayerMap(string playerId)
    {
        Server.VisitPlayer(playerId, delegate(Response response)
        {
            Raise(OnFindOpponentComplete, response.Object as FindOpponentResponseDto);
        });
    }

    public void GetReplay(int replayId)
    {
        Server.GetReplay(replayId, delegate(Response response)
        {
            Raise(OnGetReplayComplete, response.Object as GetReplayResponseDto);
        });
    }

    /// <summary>
    /// A reply that does not read as its DTO is a connection error; subscribers get only real
    /// replies.
    /// </summary>
    private void Raise<T>(Action<T> handler, T dto) where T : class
    {
        if (dto == null)
        {
            GameStateManager.Instance.SetConnectionErrorGameState();
            return;
        }

        if (handler != null)
        {
            handler(dto);
        }
    }

    //---------------------------------------------

    /// <summary>
    /// A failed request shows the connection error. A DRSTATUS header carries one word, followed
    /// for Maintenance by a space and the MaintenanceMessageDto JSON; each word has its own error
    /// state. Returning true drops the request and the pending queue; an unknown word returns false
    /// and the reply is handled as usual.
    /// </summary>
    private bool OnServiceError(ErrorResponse error)
    {
        ResponseStatus status = error.ResponseStatus;
        UniversalLogger.LogInfo("[Connection] " + error.Url + " failed: " + status.ErrorCode + " " + status.Message);

        if (status.ErrorCode != "DRSTATUS")
        {
            GameStateManager.Instance.SetConnectionErrorGameState();
            return true;
        }

        string message = status.Message ?? string.Empty;
        int space = message.IndexOf(' ');
        string state = (space < 0) ? message : message.Substring(0, space);
        switch (state)
        {
            case "MultipleDevice":
                GameStateManager.Instance.SetMultipleDeviceErrorGameState();
                return true;
            case "UpdateRequired":
                GameStateManager.Instance.SetUpdateRequiredGameState();
                return true;
            case "ServerOutdated":
                GameStateManager.Instance.SetServerVersionOutdatedGameState();
                return true;
            case "Maintenance":
                MaintenanceMessageDto maintenance = (space < 0) ? null : JsonReader.Deserialize<MaintenanceMessageDto>(message.Substring(space + 1));
                GameStateManager.Instance.SetMaintenanceGameState(maintenance);
                return true;
            default:
                return false;
        }
    }

    //---------------------------------------------

    public static void SendFlurryEvent(string eventName, string key = null, string value = null)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        if (!string.IsNullOrEmpty(key))
        {
            parameters[key] = value;
        }
        FlurryBinding.logEvent(eventName, parameters);
    }

    public static void TrackPayment(string productId, string price, string currencyCode)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        parameters["ProductId"] = productId;
        parameters["Price"] = price;
        parameters["CurrencyCode"] = currencyCode;
        FlurryBinding.logEvent("Payment", parameters);
    }
}
