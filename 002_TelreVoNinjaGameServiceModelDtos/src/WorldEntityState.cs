namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public enum WorldEntityState
    {
        NULL = 0,
        UnderConstruction,
        Idle,
        Busy,
        Full,
        Broken,

        /// <summary>
        /// Count is 6, the number of members before it including NULL.
        /// </summary>
        Count,

        /// <summary>
        /// Working with its event pending: producing, training, forging spells, researching,
        /// upgrading a hero or healing one. Busy is a build or an upgrade of the building itself.
        /// </summary>
        Active,
        LOCK,
        Operate,
        Destroying,
        TraveRemoving,
        Removed,
        Debris,

        // Other names the game code uses for the same states; they share its value, so ToString and the JSON may give any of them.
        NONE = NULL,
        Undefined = NULL,
        IDLE = Idle,
        Normal = Idle,
        READY = Idle,
        VALID = Idle,
        ALIVE = Idle,
        Completed = Idle,
        Constructing = Busy,
        CONSTRUCTING = Busy,
        CONSTRUCT = Busy,
        Building = Busy,
        BUILDING = Busy,
        Upgrading = Busy,
        Creating = Busy,
        INCOMPLETE = Busy,
        REPAIR = Busy,
        ErrorIdleFull = Full,
        COOLDOWN = Full,
        BROKEN = Broken,
        Destroyed = Broken,
        DESTROYED = Broken,
        RECOVERING = Broken,
        REFURBISH = Broken,
        GENERATING = Active,
        PRODUCING = Active,
        ENHANCING = Active,
        InProgress = Active,
        Collecting = Active,
        BUSY = Active,
        Ready = Active,
        Repairing_HeroRegen = Active,
        ToBeDestroyed = Destroying,
        Deleted = Removed,
    }

    public enum HeroState
    {
        NULL = 0,
        Sleep,
        Awake,

        Count,

        // Other names the game code uses for the same states; they share its value, so ToString and the JSON may give any of them.
        Undefined = NULL,
        Healing = Sleep,
        IN_POSSESS = Sleep,
        Wake = Awake,
        Ready = Awake,
        ACTIVE = Awake,
    }
}
