// Stand-in for the game's server: a plain in-memory program that answers the calls of ServiceClient.
// It is NOT the real server. This file: the OperationStatus values it answers with.
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Server
{
    /// <summary>
    /// The statuses the client code switches on, by the names it reads. Where the DTO library's OperationStatus
    /// does not hold that name yet, the nearest existing member stands in until it does (comment: the name the
    /// client reads).
    /// </summary>
    internal static class Status
    {
        public const OperationStatus Ok = OperationStatus.Success;                                  // Ok
        public const OperationStatus NotFound = OperationStatus.FailedToGetPlayer;                  // NotFound
        public const OperationStatus Immunity = OperationStatus.PlayerStateIsImmunityLocked;        // Immunity
        public const OperationStatus SameGuild = OperationStatus.RevengeFailSameGuild;              // SameGuild
        public const OperationStatus PlayerStateLocked = OperationStatus.PlayerStateIsLocked;       // PlayerStateLocked
        public const OperationStatus GameCenterIdInUse = OperationStatus.GCFound;                   // GameCenterIdInUse
        public const OperationStatus GameCenterIdNotInUse = OperationStatus.GCNotFound;             // GameCenterIdNotInUse
        public const OperationStatus CantLinkToNewGameCenter = OperationStatus.Failure;             // CantLinkToNewGameCenter
        public const OperationStatus GameCenterLinked = OperationStatus.Success;                    // GameCenterLinked
        public const OperationStatus Failure = OperationStatus.Failure;
    }
}
