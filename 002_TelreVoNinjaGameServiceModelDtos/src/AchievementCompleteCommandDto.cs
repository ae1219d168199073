/*
 * Carries an AchievementFuncId string as a command; the parameterless constructor gives CommandDto
 * tick zero, the other passes the caller's tick.
 */
namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class AchievementCompleteCommandDto : CommandDto
    {
        public string AchievementFuncId { get; set; }

        public AchievementCompleteCommandDto():base(0)
        {
            
        }

        public AchievementCompleteCommandDto(long tickExecuted) :base(tickExecuted)
        {
            
        }
    }
}
