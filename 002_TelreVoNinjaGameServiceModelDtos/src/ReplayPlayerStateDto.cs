/*
 * Snapshot of one side of a replay: player id, world, inventory and summary.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class ReplayPlayerStateDto
    {
        public string PlayerId { get; set; }

        public WorldDto World { get; set; }

        public InventoryDto Inventory { get; set; }

        public PlayerSummaryDto Summary { get; set; }

        public ReplayPlayerStateDto() { }

        /// <summary>
        /// Reads Id, World and Inventory from player and stores summary as given; a null player
        /// throws NullReferenceException.
        /// </summary>
        public ReplayPlayerStateDto(
            PlayerDto player,
            PlayerSummaryDto summary)
        {
            PlayerId = player.Id;
            World = player.World;
            Inventory = player.Inventory;
            Summary = summary;
        }
    }
}
