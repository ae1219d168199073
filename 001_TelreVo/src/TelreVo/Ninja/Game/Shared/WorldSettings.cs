/*
 * Static world constants; MapSize is a read-only 40.
 */
namespace TelreVo.Ninja.Game.Shared
{
    public static class WorldSettings
    {

        // ====   Territory related   ====
        public static readonly int MapSize = 40;
    }
}
