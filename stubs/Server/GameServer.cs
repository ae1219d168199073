// Stand-in for the game's server: a plain in-memory program that answers the calls of ServiceClient.
// It is NOT the real server. This file: the listener, routing, sessions, DRSTATUS and JSON.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Server
{
    using Task = System.Threading.Tasks.Task; // not the game's TelreVo.Task

    public class GameServer
    {
        /// <summary>
        /// JSON as the client's JsonFx stand-in writes and reads it: members by exact name, enums as names
        /// (read from names or numbers), nulls written, no indentation, unknown members ignored.
        /// </summary>
        internal static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter() },
            NullValueHandling = NullValueHandling.Include,
            DateParseHandling = DateParseHandling.None,
            Formatting = Formatting.None
        };

        /// <summary>
        /// One call in progress: the stored records, the caller (when the call carries a known session) and
        /// what the reply carries besides its body.
        /// </summary>
        internal class Call
        {
            public GameServer Server;
            public Store Store;
            public Store.Session Session;
            public Store.Player Player { get { return Session == null ? null : Session.Player; } }
            public int HttpStatus = 200;
            public readonly Dictionary<string, string> Headers = new Dictionary<string, string>();
        }

        private class Route
        {
            public Type RequestType;
            public bool NeedsSession;
            public Func<Call, object, object> Handle;
        }

        private readonly Dictionary<string, Route> routes = new Dictionary<string, Route>();
        private readonly HttpListener listener = new HttpListener();
        private readonly int port;

        public GameServer(int port)
        {
            this.port = port;
            Store = new Store();
            AccountHandlers.Register(this);
            PlayerHandlers.Register(this);
            BattleHandlers.Register(this);
            GuildHandlers.Register(this);
            ChatHandlers.Register(this);
        }

        public string BaseUrl { get { return "http://127.0.0.1:" + port; } }

        internal Store Store { get; private set; }

        // Server settings (command line: --min-version, --max-version, --maintenance, --maintenance-message).
        public int MinClientVersion { get; set; } = int.MinValue;
        public int MaxClientVersion { get; set; } = int.MaxValue;
        public DateTime? MaintenanceStart { get; set; }
        public DateTime? MaintenanceEnd { get; set; }
        public string MaintenanceMessage { get; set; }

        /// <summary>
        /// The operator's system mail: a resource message (type 3) put into a stored player's inbox, for the
        /// client to claim with ClaimResource. False when no such player is stored.
        /// </summary>
        public bool SendResource(string playerId, InboxMessage.ResourceData resource)
        {
            lock (Store)
            {
                var player = Store.FindPlayer(playerId);
                if (player != null)
                {
                    Store.Send(player, Store.MsgResource, null, resource);
                }
                return player != null;
            }
        }

        public void Start()
        {
            listener.Prefixes.Add(BaseUrl + "/");
            listener.Start();
            Task.Run(Listen);
        }

        public void Stop()
        {
            if (listener.IsListening)
            {
                listener.Stop();
            }
            listener.Close();
        }

        /// <summary>
        /// Registers operation <paramref name="op"/> (compared without case). Calls that need a session and
        /// carry no known ss-id cookie get HTTP 401; the others never look at the cookie.
        /// </summary>
        internal void On<TReq>(string op, bool needsSession, Func<Call, TReq, object> handler) where TReq : new()
        {
            routes[op.ToLowerInvariant()] = new Route
            {
                RequestType = typeof(TReq),
                NeedsSession = needsSession,
                Handle = (call, req) => handler(call, (TReq)req)
            };
        }

        /// <summary>
        /// Ticks of the start of a maintenance window that has not ended yet, 0 when none is set.
        /// </summary>
        internal long MaintenanceTicks()
        {
            if (MaintenanceStart == null || MaintenanceEnd == null || MaintenanceEnd.Value <= DateTime.UtcNow)
            {
                return 0;
            }
            return MaintenanceStart.Value.Ticks;
        }

        private async Task Listen()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            int status;
            string body;
            var call = new Call { Server = this, Store = Store };
            string op = Operation(context.Request.Url.AbsolutePath);
            try
            {
                Route route;
                if (context.Request.HttpMethod != "POST" || op == null || !routes.TryGetValue(op, out route))
                {
                    status = 404;
                    body = Error("NotFound", "No such operation");
                }
                else
                {
                    string json;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        json = reader.ReadToEnd();
                    }
                    lock (Store)
                    {
                        // Calls that need no session (sign-up, sign-in, service URL, ping) ignore the cookie.
                        call.Session = route.NeedsSession ? Store.FindSession(SessionId(context.Request.Headers["Cookie"])) : null;
                        string drStatus = DrStatus(call.Session);
                        if (drStatus != null)
                        {
                            // The client drops the call on this header, so nothing is done for it.
                            call.Headers["DRSTATUS"] = drStatus;
                            status = 200;
                            body = "{}";
                        }
                        else if (route.NeedsSession && call.Session == null)
                        {
                            status = 401;
                            body = Error("Unauthorized", "Not authenticated");
                        }
                        else
                        {
                            object request = string.IsNullOrWhiteSpace(json)
                                ? Activator.CreateInstance(route.RequestType)
                                : JsonConvert.DeserializeObject(json, route.RequestType, JsonSettings);
                            body = Json(route.Handle(call, request ?? Activator.CreateInstance(route.RequestType)));
                            status = call.HttpStatus;
                        }
                    }
                }
            }
            catch (JsonException e)
            {
                status = 400;
                body = Error("BadRequest", e.Message);
            }
            catch (Exception e)
            {
                status = 500;
                body = Error("Exception", e.ToString());
            }

            Console.WriteLine("[Server] " + op + " " + (call.Player == null ? "-" : call.Player.Dto.Id) + " -> " + status);
            try
            {
                foreach (var header in call.Headers)
                {
                    context.Response.AddHeader(header.Key, header.Value);
                }
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        /// <summary>
        /// "/json/reply/GetPlayer", "/json/reply//getinboxmessage" and "/json/reply/auth/credentials" give
        /// "getplayer", "getinboxmessage" and "auth/credentials"; anything else gives null.
        /// </summary>
        private static string Operation(string path)
        {
            var parts = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 3 || !parts[0].Equals("json", StringComparison.OrdinalIgnoreCase) ||
                !parts[1].Equals("reply", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return string.Join("/", parts.Skip(2)).ToLowerInvariant();
        }

        /// <summary>
        /// The first ss-id in the Cookie header counts ("Version=0; ss-id=a; ss-id=a" gives "a").
        /// </summary>
        private static string SessionId(string cookie)
        {
            if (cookie == null)
            {
                return null;
            }
            foreach (var part in cookie.Split(';', ','))
            {
                var pair = part.Trim();
                if (pair.StartsWith("ss-id="))
                {
                    return pair.Substring("ss-id=".Length);
                }
            }
            return null;
        }

        /// <summary>
        /// The DRSTATUS value for a call: Maintenance (with its MaintenanceMessageDto) while now is inside the
        /// maintenance window; MultipleDevice when the session's user has logged in again since; UpdateRequired
        /// or ServerOutdated when the version the session logged in with is outside the accepted range.
        /// </summary>
        internal string DrStatus(Store.Session session)
        {
            var now = DateTime.UtcNow;
            if (MaintenanceStart != null && MaintenanceEnd != null && MaintenanceStart.Value <= now && now <= MaintenanceEnd.Value)
            {
                var message = new MaintenanceMessageDto
                {
                    StartDate = MaintenanceStart.Value.ToString("o"),
                    EndDate = MaintenanceEnd.Value.ToString("o"),
                    Message = new Dictionary<string, string>()
                };
                if (!string.IsNullOrEmpty(MaintenanceMessage))
                {
                    message.Message["en-US"] = MaintenanceMessage;
                }
                return "Maintenance " + Json(message);
            }
            if (session == null)
            {
                return null;
            }
            if (session.Player.LatestSessionId != session.Id)
            {
                return "MultipleDevice";
            }
            if (session.ClientVersion < MinClientVersion)
            {
                return "UpdateRequired";
            }
            if (session.ClientVersion > MaxClientVersion)
            {
                return "ServerOutdated";
            }
            return null;
        }

        internal static string Json(object value)
        {
            return JsonConvert.SerializeObject(value, JsonSettings);
        }

        private static string Error(string code, string message)
        {
            return Json(new ErrorResponse { ResponseStatus = new ResponseStatus(code, message) });
        }
    }
}
