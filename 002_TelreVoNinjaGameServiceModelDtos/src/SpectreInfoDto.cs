/*
 * A grid position on X and Z, plus a flag for whether it is a hero.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class SpectreInfoDto
    {
        public int characterGridX { get; set; }
        public int characterGridZ { get; set; }
        public bool IsHero { get; set; }
    }
}
