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
        Count
    }

    public enum HeroState
    {
        NULL = 0,
        Sleep,
        Awake,

        Count
    }
}
