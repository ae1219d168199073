namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public enum OperationStatus
    {
        /// <summary>
        /// Only Success is pinned, so later codes follow declaration order and inserting a member
        /// renumbers the rest.
        /// </summary>
        Success = 0,
        PlayerStateIsLocked,
        PlayerStateIsLockedByOwner,
        RevengeFailSameGuild,
        FailedToGetPlayer,
        FailedToProcessCommands,
        FailedInvalidState,
        ReAuth,
        GCFound,
        GCNotFound,
        Continue,
        Failure,
        PlayerStateIsImmunityLocked,

        // Other names the game code uses for the same results; they share its value, so ToString and the JSON may give any of them.
        Ok = Success,
        GameCenterLinked = Success,
        Locked = PlayerStateIsLocked,
        PlayerStateLocked = PlayerStateIsLocked,
        TargetOnline = PlayerStateIsLockedByOwner,
        SameGuild = RevengeFailSameGuild,
        NotFound = FailedToGetPlayer,
        GameCenterIdInUse = GCFound,
        GameCenterIdNotInUse = GCNotFound,
        CantLinkToNewGameCenter = Failure,
        Immunity = PlayerStateIsImmunityLocked,
    }
}
