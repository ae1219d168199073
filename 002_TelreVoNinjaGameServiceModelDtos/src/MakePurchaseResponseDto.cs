/*
 * Purchase result status together with an immunity snapshot.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class MakePurchaseResponseDto
    {
        public OperationStatus Status { get; set; }
        public ImmunityDto Immunity { get; set; }  
    }
}
