/*
 * Carries an id and the amount of ammo used for it.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class AmmoInfoDto
    {
        public string Id { get; set; }

        public int UsedAmmo { get; set; }
    }
}
