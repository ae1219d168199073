namespace TelreVo.Ninja.Game.Shared
{
    /// <summary>
    /// Each flag is its own bit, so several combine with | into one uint mask and are tested with
    /// &amp;.
    /// </summary>
    public static class EntityFlag
    {
        public static uint air = (1 << 0);
        public static uint ground = (1 << 1);
        public static uint preferModOnly = (1 << 2); // 모드인 경우 해당 몹만 등장하도록
        public static uint removeOnHit = (1 << 3);  // 이 경우, isLanded에 의해 Enemy를 Stage에서 제거하는 코드가 무시되을 수 있음.  
        public static uint noFight = (1 << 4);   // Should not do any battle as a stance (이 경우, 향후 타겟팅에서 제외되고, 미사용 사운드/이펙트가 재생됨)
        public static uint donate = (1 << 5);
        public static uint hasAltMode = (1 << 6);   // If this applies, the enemy can be changed to an alternative form while it is alive.
        public static uint stealth = (1 << 7);
    };
}
