/*
 * Sends game requests to a JSON web service one at a time from a Unity coroutine and hands the
 * decoded replies to callbacks. Each public call only builds a payload and queues it with
 * QueueRequest. After Initialize, MessageThreadMain dequeues requests in order, and MakeRequest
 * posts each one through WWW with the shared headers, trying up to three times. Successful replies
 * update the COOKIE header and are deserialized into the type chosen at queue time; failures and
 * DRSTATUS headers go to the per-request and then the global error callbacks. A
 * System.Threading.Timer only raises a flag, which the loop turns into a KeepAlive request, and
 * flagged requests restart that timer when they succeed.
 */
using System.Threading;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Net;
using JsonFx.Json;
using Store.Model;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;

public class ServiceClient : MonoBehaviour
{
    #region Private Variables

    private readonly string UserAgent = "NinjaServiceClient 1.0";
    private readonly string ContentType = "application/json";
    /// <summary>
    /// FIFO of pending requests, drained by MessageThreadMain one at a time. MakeRequest empties it
    /// when a DRSTATUS header is handled or the last retry fails, and the dropped requests never
    /// get their callbacks.
    /// </summary>
    private readonly Queue<Request> requestQueue = new Queue<Request>();
    /// <summary>
    /// Sent with every WWW request. Initialize fills it, and SetCookies later rewrites the COOKIE
    /// entry.
    /// </summary>
    private readonly Hashtable clientHeaders = new Hashtable();

    private Timer keepAliveTimer;
    /// <summary>
    /// Written by the timer callback on a pool thread and read and cleared by the coroutine.
    /// Volatile keeps that read from using a stale value.
    /// </summary>
    private volatile bool keepAlivePending;
    #endregion

    #region Public Functions

    /// <summary>
    /// Holds no setup; Initialize must run before any queued request is sent.
    /// </summary>
    public ServiceClient()
    {

    }

    #region Authentication

    public void Authenticate(string username, string gamecenterId, string password, int version,
        ResponseCallback callback, ErrorCallback errorCallback)
    {
        // The connection details travel as JSON text inside the UserName field of the credentials
        // request.
        var connect = new ConnectDto {UserName = username, GameCenterId = gamecenterId, Version = version};
        var serialized = JsonWriter.Serialize(connect);

        // The "auth/credentials" path is what SetCookies checks to take the session id from the
        // reply.
        QueueRequest<AuthenticateUserResponse>("auth/credentials",
            new AuthenticateUser {UserName = serialized, Password = password, RememberMe = false}, callback,
            errorCallback);
    }

    #endregion

    #region Player
    public void CreateUser(string username, string password, string gameCenterId, string countryCode, ResponseCallback callback, ErrorCallback errorCallback)
    {
        QueueRequest<CreateUserResponseDto>("CreateUser",
            new CreateUser {Username = username, Password = password, GameCenterId = gameCenterId, CountryCode = countryCode},
            callback, errorCallback);
    }

    public void GetPlayer(EndBattle battle, ResponseCallback callback)
    {
        // Passing true makes a successful reply restart the keep-alive countdown. With a null
        // error callback, failures go only to ServiceErrorCallback.
        QueueRequest<GetPlayerResponseDto>("GetPlayer", new GetPlayer { BattleState = battle }, callback, null, true);
    }

    public void VisitPlayer(string playerId, ResponseCallback callback)
    {
        QueueRequest<FindOpponentResponseDto>("VisitPlayer", new VisitPlayer { Id = playerId }, callback, null, true);
    }

    public void FindOpponent(ResponseCallback callback, List<string> excludeIds, string opponentId = "" )
    {
        QueueRequest<FindOpponentResponseDto>("FindOpponent", new FindOpponent { OpponentId = opponentId, ExcludeIds = excludeIds }, callback, null, true);
    }


    #endregion

    #region Battles and Replays

    public void EndBattle(EndBattle battle, ResponseCallback callback, ErrorCallback errorCallback)
    {
        QueueRequest<EndBattleResponseDto>("EndBattle", battle, callback, errorCallback, true);
    }

    public void StartBattle(StartBattle battle, ResponseCallback callback)
    {
        // Not flagged, so its reply leaves the keep-alive countdown running.
        QueueRequest<StartBattleResponseDto>("StartBattle", battle, callback, null);
    }

    public void PauseBattle(PauseBattle battle, ResponseCallback callback, ErrorCallback errorCallback)
    {
        QueueRequest<EndBattleResponseDto>("PauseBattle", battle, callback, errorCallback, true);
    }

    /// <summary>
    /// The message loop calls this with an error callback that returns true. A direct call that
    /// leaves errorCallback null lets failures reach ServiceErrorCallback.
    /// </summary>
    public void KeepAlive(ResponseCallback callback, ErrorCallback errorCallback = null)
    {
        QueueRequest<KeepAliveResponseDto>("KeepAlive", new KeepAlive(), callback, errorCallback, true);
    }

    public void CancelBattle(CancelBattle cancel, ResponseCallback callback)
    {
        QueueRequest<EndBattleResponseDto>("CancelBattle", cancel, callback, null);
    }

    public void GetReplay(int replayId, ResponseCallback callback)
    {
        QueueRequest<GetReplayResponseDto>("GetReplay", new GetReplay { ReplayId = replayId }, callback, null, true);
    }

    public void Ping(ResponseCallback callback, ErrorCallback errorCallback)
    {
        QueueRequest<PingResponseDto>("Ping", new Ping(), callback, errorCallback);
    }
    #endregion

    #region Demo Commands

    public void SendCommands(int sequenceNumber, List<CommandDto> commands,
        ResponseCallback callback)
    {
        var processCommands = new ProcessCommands();
        processCommands.Id = sequenceNumber;
        // Throws NullReferenceException when commands is null, before anything is queued.
        processCommands.CommandDescriptions = new List<CommandDescriptionDto>(commands.Count);

        foreach (var cmd in commands)
        {
            // CommandType is the runtime class name, so a command of class Foo is sent as "Foo"
            // with its own serialized fields as CommandJson.
            processCommands.CommandDescriptions.Add(new CommandDescriptionDto
                    {
                        CommandType = cmd.GetType().Name,
                        CommandJson = JsonWriter.Serialize(cmd)
                    });
        }

        QueueRequest<CommandResponseDto>("ProcessCommands", processCommands, callback, null, true);
    }

    #endregion

    #region GameCenter

    public void ValidateGameCenter(string gamecenterId, string password, ResponseCallback callback)
    {
        var req = new GetPlayerByGameCenter
                      {
                          GameCenterId = gamecenterId,
                          Password = password
                      };

        QueueRequest<GetPlayerByGameCenterResponseDto>(
            "GetPlayerByGameCenter",
            req,
            callback,
            null);
    }

    public void LinkGameCenter(string gamecenterId, string password, ResponseCallback callback)
    {
        var req = new LinkGameCenterId
                      {
                          GameCenterId = gamecenterId,
                          Password = password
                      };

        QueueRequest<LinkGameCenterResponseDto>(
            "LinkGameCenterId",
            req,
            callback,
            null);
    }

    #endregion

    #region Chat
    #region Inbox
    public void GetInboxMessage(GetInboxMessage request, ResponseCallback callback, ErrorCallback errorCallback)
    {
        QueueRequest<GetInboxMessageResponseDto>("/getinboxmessage", request, callback, errorCallback);
    }
    public void SendInboxMessage(SendInboxMessage request)
    {
        // With both callbacks null, the reply is decoded and then dropped, and a failure reaches
        // only ServiceErrorCallback.
        QueueRequest<SendInboxMessageResponseDto>("/sendinboxmessage", request, null, null);
    }
    #endregion

    #region Channel
    public void GetChannelMessage(GetChannelMessage request, ResponseCallback callback, ErrorCallback errorCallback)
    {
        QueueRequest<GetChannelMessageResponseDto>("/getchannelmessage", request, callback, errorCallback);
    }

    public void SendChannelMessage(SendChannelMessage request, ResponseCallback callback)
    {
        QueueRequest<SendChannelMessageResponseDto>("/sendchannelmessage", request, callback, null);
    }

    public void ReportBlackList(ReportBlackList request, ResponseCallback callback)
    {
        QueueRequest<ReportBlackListResponseDto>("/reportblacklist", request, callback, null);
    }

    public void RequestBlackListInfo(RequestBlackListInfo request, ResponseCallback callback)
    {
        QueueRequest<RequestBlackListInfoResponseDto>("/requestblacklistinfo", request, callback, null);
    }
    #endregion

    #endregion

    #region Guild

    /// <summary>
    /// This and the other guild calls pass no error callback, so a connection failure goes only to
    /// ServiceErrorCallback.
    /// </summary>
    public void GuildCreate(GuildCreate request, ResponseCallback callback)
    {
        QueueRequest<GuildCreateResponseDto>("/GuildCreate", request, callback, null);
    }

    public void GuildJoin(GuildJoin request, ResponseCallback callback)
    {
        QueueRequest<GuildJoinResponseDto>("/GuildJoin", request, callback, null);
    }

    public void GuildJoinByRequest(GuildJoinByRequest request, ResponseCallback callback)
    {
        QueueRequest<GuildJoinByRequestResponseDto>("/GuildJoinByRequest", request, callback, null);
    }

    public void GuildJoinByRequestReply(GuildJoinByRequestReply request, ResponseCallback callback)
    {
        QueueRequest<GuildJoinByRequestReplyResponseDto>("/GuildJoinByRequestReply", request, callback, null);
    }

    public void GuildLeave(GuildLeave request, ResponseCallback callback)
    {
        QueueRequest<GuildLeaveResponseDto>("/GuildLeave", request, callback, null);
    }

    public void GuildList(GuildList request, ResponseCallback callback)
    {
        QueueRequest<GuildListResponseDto>("/GuildList", request, callback, null);
    }

    public void GuildSearch(GuildSearch request, ResponseCallback callback)
    {
        QueueRequest<GuildSearchResponseDto>("/GuildSearch", request, callback, null);
    }

    public void GuildGetInfo(GuildGetInfo request, ResponseCallback callback)
    {
        QueueRequest<GuildGetInfoResponseDto>("/GuildGetInfo", request, callback, null);
    }

    public void GuildRequestTroops(GuildRequestTroops request, ResponseCallback callback)
    {
        QueueRequest<GuildRequestTroopsResponseDto>("/GuildRequestTroops", request, callback, null);
    }

    public void GuildSendTroops(GuildSendTroops request, ResponseCallback callback)
    {
        QueueRequest<GuildSendTroopsResponseDto>("/GuildSendTroops", request, callback, null);
    }

    public void GuildGetMyTroopsInfo(GuildGetMyTroopsInfo request, ResponseCallback callback)
    {
        QueueRequest<GuildGetMyTroopsInfoResponseDto>("/GuildGetMyTroopsInfo", request, callback, null);
    }

    public void GetPlayerGuildId(GetPlayerGuildId request, ResponseCallback callback)
    {
        QueueRequest<GetPlayerGuildIdResponseDto>("/GetPlayerGuildId", request, callback, null);
    }

    #endregion Guild
    public void VerifyPayment(VerifyPayment request, ResponseCallback callback, ErrorCallback errorCallback)
    {
        QueueRequest<VerifyPaymentResponseDto>("/verifypayment", request, callback, errorCallback);
    }

    public void GuildInvite(GuildInvite request, ResponseCallback callback)
    {
        QueueRequest<GuildInviteResponseDto>("/GuildInvite", request, callback, null);
    }

    public void GuildInviteAccept(GuildInviteAccept request, ResponseCallback callback)
    {
        QueueRequest<GuildInviteAcceptResponseDto>("/GuildInviteAccept", request, callback, null);
    }

    public void GuildRefershTroops(GuildRefershTroops request, ResponseCallback callback)
    {
        QueueRequest<GuildRefershTroopsResponseDto>("/GuildRefershTroops", request, callback, null);
    }

    public void GuildResetRequestTroopsTimer(GuildResetRequestTroopsTimer request, ResponseCallback callback)
    {
        QueueRequest<GuildResetRequestTroopsTimerResponseDto>("/GuildResetRequestTroopsTimer", request, callback, null);
    }

    public void GuildInviteReject(GuildInviteReject request, ResponseCallback callback)
    {
        QueueRequest<GuildInviteRejectResponseDto>("/GuildInviteReject", request, callback, null);
    }
    
    public void GuildModify(GuildModify request, ResponseCallback callback)
    {
        QueueRequest<GuildModifyResponseDto>("/GuildModify", request, callback, null);
    }

    public void GuildPromote(GuildPromote request, ResponseCallback callback)
    {
        QueueRequest<GuildPromoteResponseDto>("/GuildPromote", request, callback, null);
    }

    public void DeleteInboxMessage(DeleteInboxMessage request, ResponseCallback callback)
    {
        QueueRequest<DeleteInboxMessageResponseDto>("/DeleteInboxMessage", request, callback, null);
    }

    public void ClaimLoginReward(ClaimLoginReward request, ResponseCallback callback)
    {
        QueueRequest<ClaimLoginRewardResponseDto>("/ClaimLoginReward", request, callback, null);
    }

    public void ClaimResource(ClaimResource request, ResponseCallback callback)
    {
        QueueRequest<ClaimResourceResponseDto>("/ClaimResource", request, callback, null);
    }

    public void GetLeaderboard(string name, string category, string id, ResponseCallback callback, ErrorCallback errorCallback)
    {
        QueueRequest<GetLeaderboardResponseDto>("/GetLeaderboard", new GetLeaderboard {Name = name, Category = category, Id = id}, callback, errorCallback, true);
    }

	public void MakePurchase(string categoryId, string shopId, ResponseCallback callback)
	{
		QueueRequest<MakePurchaseResponseDto>("/MakePurchase", new MakePurchase {CategoryId = categoryId, ShopId = shopId}, callback, null, true);
	}

    public void GetUserId(ResponseCallback callback)
    {
        QueueRequest<GetUserIdResponseDto>("/GetUserId", new GetUserId(), callback, null);
    }

    public void GetFriendsPlayerSummaries(string myFacebookId, List<string> facebookIds, List<string> gameCenterIds, ResponseCallback callback, ErrorCallback errorCallback)
    {
        var request = new GetFriendsPlayerSummary();
        request.FacebookId = myFacebookId;
        request.FriendIds = new List<string>();

        // A null list is skipped rather than rejected. Facebook ids come first, then Game Center
        // ids.
        if (facebookIds != null)
        {
            // Each id gets a source prefix, so "123" becomes "fb_123" here and "gc_123" below.
            facebookIds.ForEach(s=>request.FriendIds.Add(String.Format("fb_{0}", s)));
        }

        if (gameCenterIds != null)
        {
            gameCenterIds.ForEach(s=>request.FriendIds.Add(String.Format("gc_{0}", s)));
        }

        QueueRequest<GetFriendsPlayerSummaryResponseDto>("/GetFriendsPlayerSummary", request, callback, errorCallback, true);
    }

    /// <summary>
    /// Returns the Base64 text of an HMAC-SHA1 over the UTF-8 bytes of message, keyed with the
    /// UTF-8 bytes of key. The 20-byte hash always gives 28 characters.
    /// </summary>
    public static string GetHmac(string message, string key)
    {
        HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(key));
        byte[] block = hmac.ComputeHash(Encoding.UTF8.GetBytes(message));
        
        return Convert.ToBase64String(block);
    }


    #endregion

    #region Properties

    /// <summary>
    /// Base address with "/json/reply/" appended; MakeRequest prefixes it to each request's Url
    /// when the request is sent.
    /// </summary>
    private string ServiceUrl { get; set; }

    public GlobalErrorCallback ServiceErrorCallback { get; set; }

    public MessageCallback OnMessage { get; set; }

    /// <summary>
    /// Used both as the first delay and as the repeat period of the timer.
    /// </summary>
    public TimeSpan KeepAliveInterval { get; set; }

    #endregion

    #region Private Functions

    #region Initialization

    public Boolean Initialize(string serviceUrl, int version, GlobalErrorCallback errorCallback,
        TimeSpan keepAliveInterval)
    {
        Log("[ServiceClient] Initialize");

        // An empty URL returns false before the timer, headers or coroutine are set up.
        if (string.IsNullOrEmpty(serviceUrl))
        {
            return false;
        }

        ServiceErrorCallback = errorCallback;
        KeepAliveInterval = keepAliveInterval;

        // The timer starts before the URL is set, so a KeepAlive may be flagged early. It is only
        // sent once the coroutine started below runs.
        EnableKeepAliveTimer(true, KeepAliveInterval);

        // Hashtable.Add throws for a key that is already present. Because these lines sit outside
        // the try, Initialize must run only once per instance.
        clientHeaders.Add("CONTENT-TYPE", ContentType);
        clientHeaders.Add("USER-AGENT", UserAgent);
        clientHeaders.Add("COOKIE", "Version=0");

        try
        {
            SetServiceUrl(serviceUrl);

            Log("[ServiceClient] Starting coroutine");
            // Starts the only consumer of requestQueue; nothing queued is sent before this line
            // runs.
            StartCoroutine(MessageThreadMain());

            // A version of zero skips the lookup and keeps the URL given here. Otherwise the reply
            // type is string, and OnGetServiceUrl swaps in the returned URL.
            if (version != 0)
            {
                QueueRequest<string>("GetServiceUrl", new GetServiceUrl {Version = version},
                    OnGetServiceUrl, OnGetServiceUrlError);
            }
        }
        catch (Exception e)
        {
            Log(e.Message);
            return false;
        }

        return true;
    }

    #endregion Initialization

    /// <summary>
    /// Only records the request; T is stored as ResponseType, and HandleResponse later uses it to
    /// deserialize the reply.
    /// </summary>
    public void QueueRequest<T>(string url, object payload, ResponseCallback callback, ErrorCallback errorCallback, bool resetKeepAliveTimer = false)
    {
        requestQueue.Enqueue(new Request
                                 {
                                     Url = url,
                                     Payload = payload,
                                     OnResponse = callback,
                                     OnError = errorCallback,
                                     ResponseType = typeof (T),
                                     ResetKeepAliveTimer = resetKeepAliveTimer
                                 });
    }

    private void SetServiceUrl(string url)
    {
        // A base of "X" becomes "X/json/reply/", and a request Url of "GetPlayer" is then posted
        // to "X/json/reply/GetPlayer".
        ServiceUrl = String.Format("{0}/json/reply/", url);

        if (!ServiceUrl.EndsWith("/"))
        {
            ServiceUrl += "/";
        }
    }

    public void EnableKeepAliveTimer(Boolean enable, TimeSpan interval)
    {
        if (enable)
        {
            KeepAliveInterval = interval;
            // Due time and period are both the interval, so with 30 seconds the flag is raised at
            // 30, 60, 90 seconds unless UpdateKeepAliveTimer restarts the count.
            keepAliveTimer = new Timer(KeepAliveTimerCallback, null, KeepAliveInterval, KeepAliveInterval);
        }
        else
        {
            if (keepAliveTimer != null)
            {
                keepAliveTimer.Dispose();
                keepAliveTimer = null;
            }
        }
    }

    #region Message Processing

    private IEnumerator MessageThreadMain()
    {
        while (true)
        {
            // Checked once per pass, so the KeepAlive joins the back of the queue behind requests
            // already waiting.
            if (keepAlivePending)
            {
                keepAlivePending = false;
                Log("[ServerClient] Sending Keep Alive");
                KeepAlive(response => { }, errorResponse => true);
            }

            var request = GetNextRequest();

            if (request == null)
            {
                // Idles until the end of the frame when nothing is queued, then checks again.
                yield return new WaitForEndOfFrame();
                continue;
            }
            // Waiting for the inner coroutine keeps requests strictly serial: the next one is not
            // dequeued until this one's callbacks have run.
            yield return StartCoroutine(MakeRequest(request));
        }
        // ReSharper disable FunctionNeverReturns
    }
    // ReSharper restore FunctionNeverReturns

    private Request GetNextRequest()
    {
        if (requestQueue.Count == 0)
        {
            return null;
        }
        return requestQueue.Dequeue();
    }
    private IEnumerator MakeRequest(Request request)
    {
        // Serialized once and reused for each retry.
        var payloadBytes = PrepareRequest(request);

        Log("[ServiceClient] request=" + request.Url + ", ResetKeepAliveTimer=" + request.ResetKeepAliveTimer);
        // Up to three attempts with a one-second pause after each of the first two failures. A
        // success sets the count to zero to leave the loop.
        int retryCount = 3;
        while (retryCount > 0)
        {
            // The using disposes the WWW at the end of each attempt, including when the DRSTATUS
            // branch breaks out.
            using (var www = new WWW(ServiceUrl + request.Url, payloadBytes, clientHeaders))
            {
                while (!www.isDone)
                {
                    yield return new WaitForEndOfFrame();
                }

                // A DRSTATUS header is checked before the error text. Only when the global
                // callback returns true are the pending requests dropped and this request ended
                // without its own callbacks.
                if (HandleDrStatus(request, www.responseHeaders))
                {
                    requestQueue.Clear();
                    break;
                }

                var success = String.IsNullOrEmpty(www.error);
                if (success)
                {
                    // Must be stored before SetCookies, which deserializes these bytes for the
                    // credentials reply.
                    request.ResponseBytes = www.bytes;

                    UpdateKeepAliveTimer(request.ResetKeepAliveTimer);
                    SetCookies(request, www.responseHeaders);
                    HandleResponse(request);
                    retryCount = 0;
                }
                else
                {
                    Log("[ServiceClient][Response] Error=" + www.error);
                    --retryCount;
                    if (retryCount > 0)
                    {
                        Log("[ServerClient] Trying again in 1s. RetryCount=" + retryCount);
                        yield return new WaitForSeconds(1);
                    }
                    else
                    {
                        // Clearing before the error callbacks run means any request they queue in
                        // response survives.
                        requestQueue.Clear();
                        // Connection Error. Clear the queue
                        HandleWebException(request, www.error);
                    }
                }
            }
        }
        yield return null;
    }

    private Boolean HandleDrStatus(Request request, Dictionary<string, string> headers)
    {
        // Only the presence of the header matters here, and the lookup is case-sensitive.
        if (!headers.ContainsKey("DRSTATUS"))
        {
            return false;
        }

        // With no global callback the header is ignored and the reply is handled as usual.
        if (ServiceErrorCallback == null)
        {
            return false;
        }

        var responseStatus = new ResponseStatus
        {
            ErrorCode = "DRSTATUS",
            Message = headers["DRSTATUS"],
            Errors = new List<ResponseError>()
        };

        var encaseDto = new ErrorResponse
        {
            ResponseStatus = responseStatus,
            Url = request.Url
        };

        // The per-request OnError is not consulted for this status.
        return ServiceErrorCallback(encaseDto);
    }

    /// <summary>
    /// Folds Set-Cookie headers into the COOKIE request header sent with every later request.
    /// Earlier values are kept, a new one replaces any of the same name and others are appended
    /// after "; ". For example, starting from
    /// "Version=0", a reply carrying "ss-id=abc; path=/" leaves "Version=0; ss-id=abc".
    /// </summary>
    private void SetCookies(Request request, Dictionary<string, string> headers)
    {
        // Dictionary keys are unique and matched case-sensitively, so this body runs at most once
        // per reply, for a key of exactly "SET-COOKIE".
        foreach (var pair in headers)
        {
            if (pair.Key != "SET-COOKIE")
            {
                continue;
            }
            // SPECIAL HACK TO PASS ServletSession ID
            if (request.Url.Contains("auth/credentials"))
            {
                // The session id is read from the credentials reply body rather than the header. A
                // body that fails to deserialize leaves the cookie as it was.
                try
                {
                    var json = Encoding.UTF8.GetString(request.ResponseBytes);
                    var o = JsonReader.Deserialize(json, request.ResponseType);

                    var response = o as AuthenticateUserResponse;
                    if (response != null)
                    {
                        clientHeaders["COOKIE"] = MergeCookie(clientHeaders["COOKIE"], "ss-id=" + response.SessionId);
                    }
                }
                catch (Exception)
                {
                    // Nothing to do if we fail to deserialize
                }
            }
            // Sliding Expiration
            try
            {
                var body = pair.Value;
                // Both ';' and ',' split the header, so "Version=1, path=/" still yields
                // "Version=1" first, and only that first piece is kept.
                var values = body.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries);

                if (values.Length == 0)
                {
                    continue;
                }
                // Just save the first one which should be the Version
                clientHeaders["COOKIE"] = MergeCookie(clientHeaders["COOKIE"], values[0]);
            }
            catch (Exception)
            {
                // Nothing needed to do if we fail to parse the cookie
            }
        }
    }

    /// <summary>
    /// Drops any existing part with the same name and appends the new one, so an updated cookie
    /// moves to the end. For example, existing "a=1; b=2" with "a=3" gives "b=2; a=3".
    /// </summary>
    private static string MergeCookie(object existing, string cookie)
    {
        // A value without '=' uses the whole string as its name.
        var name = cookie.Split('=')[0].Trim();
        var parts = new List<string>();
        // With no existing header the result is just the trimmed cookie.
        if (existing != null)
        {
            foreach (var part in existing.ToString().Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (part.Split('=')[0].Trim() != name)
                {
                    parts.Add(part);
                }
            }
        }
        parts.Add(cookie.Trim());
        return string.Join("; ", parts.ToArray());
    }

    private byte[] PrepareRequest(Request request)
    {
        // A null payload or one that fails to serialize still sends the request, with an empty
        // body.
        if (request.Payload == null)
        {
            return new byte[0];
        }

        try
        {
            var serialized = JsonWriter.Serialize(request.Payload);
            return Encoding.UTF8.GetBytes(serialized);
        }
        catch (Exception)
        {
            return new byte[0];
        }
    }

    private void HandleResponse(Request request)
    {
        try
        {
            var json = Encoding.UTF8.GetString(request.ResponseBytes);
            // Uses the type recorded by QueueRequest, such as GetPlayerResponseDto.
            var payload = JsonReader.Deserialize(json, request.ResponseType);


            if (request.OnResponse != null)
            {
                // The callback runs inside the try, so an exception it throws is logged here as
                // well and does not stop the message loop.
                request.OnResponse(new Response {Object = payload});
            }
        }
        catch (Exception e)
        {
            Log("[ServerClient] HandleResponse Exception: " + e.ToString());
        }
    }

    private void HandleWebException(Request request, string error)
    {
        ErrorResponse errorResponse = null;

        // The WWW error text serves as both the code and the message.
        var responseStatus = new ResponseStatus
        {
            ErrorCode = error,
            Message = error,
            Errors = new List<ResponseError>()
        };

        errorResponse = new ErrorResponse
        {
            ResponseStatus = responseStatus,
            Url = request.Url
        };

        var errorHandled = false;
        // The per-request callback goes first, and the global one runs only when the first is
        // absent or returns false.
        if (request.OnError != null)
        {
            errorHandled = request.OnError(errorResponse);
        }

        if (!errorHandled)
        {
            if (ServiceErrorCallback != null)
            {
                errorHandled = ServiceErrorCallback(errorResponse);
            }
        }
    }

    private void UpdateKeepAliveTimer(Boolean reset)
    {
        if (keepAliveTimer == null)
        {
            return;
        }

        // Only requests queued with resetKeepAliveTimer true restart the countdown, and only after
        // a successful reply.
        if (!reset)
        {
            return;
        }

        Log("[ServerClient] Reset Keep Alive Timer");
        // Change restarts both the delay and the period, so the next flag comes one full interval
        // after this reply.
        keepAliveTimer.Change(KeepAliveInterval, KeepAliveInterval);
    }

    /// <summary>
    /// Flags a ping for the message loop to queue on the main thread. Its error callback returns
    /// true, so failed pings never reach the global
    /// error callback. The ping is flagged, so a successful one restarts the countdown itself.
    /// </summary>
    private void KeepAliveTimerCallback(object stateInfo)
    {
        keepAlivePending = true;
    }

    #endregion

    #region Private Callbacks

    private void OnGetServiceUrl(Response response)
    {
        Log("[OnGetServiceUrl]");
        // The cast relies on the string response type set when Initialize queued this request.
        var serviceUrl = (string) (response.Object);

        if (string.IsNullOrEmpty(serviceUrl))
        {
            Log("[OnGetServiceUrl] Failed. Empty Url.");
            return;
        }

        // Requests still in the queue are sent to the new address, because MakeRequest builds each
        // URL only when that request is sent.
        SetServiceUrl(serviceUrl);
        Log("[OnGetServiceUrl] ServiceUrl=" + ServiceUrl);
    }

    private Boolean OnGetServiceUrlError(ErrorResponse errorResponse)
    {
        Log("[OnGetServiceUrlError]");

        if (errorResponse == null)
        {
            return false;
        }

        Log("[OnGetServiceUrlError] " + errorResponse.ResponseStatus.Message);
        Log("[OnGetServiceUrlError] ServiceUrl=" + ServiceUrl);

        // Returning false lets HandleWebException pass the same error on to ServiceErrorCallback.
        return false;
    }

    private void Log(string message)
    {
        // Without an OnMessage handler every log line is discarded.
        if (OnMessage != null)
        {
            OnMessage(message);
        }
    }
    #endregion

    #endregion
}
