/*
 * Command to add or remove troops at a training building: Id names the building, TroopsId the
 * troop and IsAdd the direction.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЮёЦї>CtrlИњ Пт
    /// </summary>
    public class TrainingShedBuildTroopCommandDto : CommandDto
    {
        /// <summary>
        /// ЕД
        /// MV÷ДЖSpell/Troops£ЌЗДЕБЧАСЕ
        /// </summary>
        public string TroopsId { get; set; }

        /// <summary>
        /// true: ADD, false: DEL
        /// </summary>
        public bool IsAdd { get; set; }

        /// <summary>
        /// Neither constructor sets MissionId, so it must be assigned separately.
        /// </summary>
        public string MissionId { get; set; }


        public TrainingShedBuildTroopCommandDto()
            : base(0)
        {
        }

        /// <summary>
        /// Passes tick 0 to the base.
        /// </summary>
        public TrainingShedBuildTroopCommandDto(string ArmyFortId, string troopsId, bool isAdd)
            : base(0)
        {
            Id = ArmyFortId;
            TroopsId = troopsId;
            IsAdd = isAdd;
        }
    }

}
