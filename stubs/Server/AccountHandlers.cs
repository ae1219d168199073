// Stand-in for the game's server: a plain in-memory program that answers the calls of ServiceClient.
// It is NOT the real server. This file: accounts, sign-in, Game Center links and the small service calls.
using System.Linq;
using Newtonsoft.Json;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Server
{
    internal static class AccountHandlers
    {
        public static void Register(GameServer server)
        {
            server.On<CreateUser>("CreateUser", false, CreateUser);
            server.On<AuthenticateUser>("auth/credentials", false, Authenticate);
            // A JSON string: "" keeps the URL the client already uses.
            server.On<GetServiceUrl>("GetServiceUrl", false, (call, req) => string.Empty);
            server.On<Ping>("Ping", false, (call, req) => new PingResponseDto());
            server.On<KeepAlive>("KeepAlive", true, (call, req) => new KeepAliveResponseDto { status = OperationStatus.Ok });
            server.On<GetUserId>("GetUserId", true,
                (call, req) => new GetUserIdResponseDto { UserId = call.Player.User.Id, status = OperationStatus.Ok });
            server.On<GetPlayerByGameCenter>("GetPlayerByGameCenter", true, ValidateGameCenter);
            server.On<LinkGameCenterId>("LinkGameCenterId", true, LinkGameCenter);
        }

        /// <summary>
        /// Stores the account. Its reply DTO carries nothing, so a missing or taken user name is refused with
        /// HTTP 409, which the client sees as a failed request.
        /// </summary>
        private static object CreateUser(GameServer.Call call, CreateUser req)
        {
            if (string.IsNullOrEmpty(req.Username) || call.Store.FindByUserName(req.Username) != null)
            {
                call.HttpStatus = 409;
                return new ErrorResponse { ResponseStatus = new ResponseStatus("UserNameTaken", "User name missing or taken") };
            }
            call.Store.CreatePlayer(req);
            return new CreateUserResponseDto();
        }

        /// <summary>
        /// UserName carries a ConnectDto as JSON. With the right password: a new session, its id in the reply
        /// and in a Set-Cookie ss-id header. Otherwise: no SessionId, no cookie, and a ResponseStatus.
        /// </summary>
        private static object Authenticate(GameServer.Call call, AuthenticateUser req)
        {
            ConnectDto connect;
            try
            {
                connect = JsonConvert.DeserializeObject<ConnectDto>(req.UserName ?? string.Empty, GameServer.JsonSettings);
            }
            catch (JsonException)
            {
                connect = null;
            }
            connect = connect ?? new ConnectDto { UserName = req.UserName };

            var player = call.Store.FindByUserName(connect.UserName);
            if (player == null || !call.Store.CheckPassword(player, req.Password))
            {
                return new AuthenticateUserResponse
                {
                    UserName = connect.UserName,
                    ResponseStatus = new ResponseStatus("Unauthorized", "Invalid UserName or Password")
                };
            }

            var session = call.Store.SignIn(player, connect.Version);
            call.Headers["Set-Cookie"] = "ss-id=" + session.Id + "; path=/; HttpOnly";
            var drStatus = call.Server.DrStatus(session);
            if (drStatus != null)
            {
                call.Headers["DRSTATUS"] = drStatus;
            }
            return new AuthenticateUserResponse { SessionId = session.Id, UserName = connect.UserName };
        }

        /// <summary>
        /// Ok when the Game Center id is linked to the caller; CantLinkToNewGameCenter when the caller is linked
        /// to another one; GameCenterIdInUse (with that account's id, name and Tree of Life level) when another
        /// account holds it; GameCenterIdNotInUse otherwise. Only a LinkGameCenterId call ever links an id.
        /// </summary>
        private static object ValidateGameCenter(GameServer.Call call, GetPlayerByGameCenter req)
        {
            var me = call.Player;
            if (string.IsNullOrEmpty(req.GameCenterId) ||
                (!string.IsNullOrEmpty(req.Password) && !call.Store.CheckPassword(me, req.Password)))
            {
                return new GetPlayerByGameCenterResponseDto { Status = OperationStatus.Failure };
            }
            var owner = call.Store.Players.Values.FirstOrDefault(p => p.User.GameCenterId == req.GameCenterId);
            if (owner == me)
            {
                return new GetPlayerByGameCenterResponseDto { Status = OperationStatus.Ok, Id = me.Dto.Id, UserName = me.Summary.Name };
            }
            if (!string.IsNullOrEmpty(me.User.GameCenterId))
            {
                return new GetPlayerByGameCenterResponseDto { Status = OperationStatus.CantLinkToNewGameCenter };
            }
            if (owner != null)
            {
                var tree = owner.Dto.World.Entities.FirstOrDefault(e => e.AssetId == "BBS_TREE_OF_LIFE");
                return new GetPlayerByGameCenterResponseDto
                {
                    Status = OperationStatus.GameCenterIdInUse,
                    Id = owner.Dto.Id,
                    UserName = owner.Summary.Name,
                    TreeOfLifeLevel = tree == null ? 0 : tree.Level
                };
            }
            return new GetPlayerByGameCenterResponseDto { Status = OperationStatus.GameCenterIdNotInUse };
        }

        /// <summary>
        /// Links the Game Center id to the caller (taking it from any account that held it), unless the caller
        /// is already linked to another id or the password is wrong.
        /// </summary>
        private static object LinkGameCenter(GameServer.Call call, LinkGameCenterId req)
        {
            var me = call.Player;
            if (string.IsNullOrEmpty(req.GameCenterId) || !call.Store.CheckPassword(me, req.Password))
            {
                return new LinkGameCenterResponseDto { Status = OperationStatus.Failure };
            }
            if (!string.IsNullOrEmpty(me.User.GameCenterId) && me.User.GameCenterId != req.GameCenterId)
            {
                return new LinkGameCenterResponseDto { Status = OperationStatus.CantLinkToNewGameCenter };
            }
            foreach (var other in call.Store.Players.Values.Where(p => p.User.GameCenterId == req.GameCenterId))
            {
                other.User.GameCenterId = null;
            }
            me.User.GameCenterId = req.GameCenterId;
            return new LinkGameCenterResponseDto { Status = OperationStatus.GameCenterLinked };
        }
    }
}
