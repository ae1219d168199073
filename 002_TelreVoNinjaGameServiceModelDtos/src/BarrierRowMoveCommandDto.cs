/*
 * Carries a barrier-row move as a command: target X and Z, start and end offsets on each axis, and
 * a rotation. The eight-argument constructor forwards to the nine-argument one with tick zero, and
 * only that one fills the fields.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class BarrierRowMoveCommandDto : CommandDto
    {
        public int ToX { get; set; }
        public int ToZ { get; set; }
        public int XOffsetStart { get; set; }
        public int XOffsetEnd { get; set; }
        public int ZOffsetStart { get; set; }
        public int ZOffsetEnd { get; set; }
        public int Rotation { get; set; }
        public BarrierRowMoveCommandDto()
            : base(0)
        {
        }
        /// <summary>
        /// Delegating keeps every assignment in the nine-argument constructor, so a new field needs
        /// setting in one place.
        /// </summary>
        public BarrierRowMoveCommandDto(string buildingId, int toX, int toZ, int offset_start_x, int offset_end_x, int offset_start_z, int offset_end_z, int rotation)
            : this(buildingId, toX, toZ, offset_start_x, offset_end_x, offset_start_z, offset_end_z, rotation, 0)
        {
        }
        public BarrierRowMoveCommandDto(string buildingId, int toX, int toZ, int offset_start_x, int offset_end_x, int offset_start_z,int offset_end_z, int rotation, long tickExecuted)
            : base(tickExecuted)
        {
            // The building id goes into the Id inherited from CommandDto, because this class
            // declares no id property of its own.
            this.Id = buildingId;
            this.ToX = toX;
            this.ToZ = toZ;
            this.XOffsetStart = offset_start_x;
            this.XOffsetEnd = offset_end_x;
            this.ZOffsetStart = offset_start_z;
            this.ZOffsetEnd = offset_end_z;
            this.Rotation = rotation;
        }
    }
}
