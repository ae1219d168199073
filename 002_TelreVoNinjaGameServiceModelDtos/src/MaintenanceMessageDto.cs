using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    /// <summary>
    /// ЗўЯдЪОЮЌЛиВО
    /// </summary>
    public class MaintenanceMessageDto
    {
        /// <summary>
        /// ЮЌЛи
        /// </summary>
        public string StartDate { get; set; }
        /// <summary>
        /// ЮЌЛи
        /// </summary>
        public string EndDate { get; set; }
        /// <summary>
        /// key=Local Value= p ЮЌ
        /// </summary>
        public Dictionary<string, string> Message { get; set; }
    }
}
