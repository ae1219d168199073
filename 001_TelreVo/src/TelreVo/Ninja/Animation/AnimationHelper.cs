using UnityEngine;

namespace TelreVo.Ninja.Animation
{
    public enum eAnimation
    {
        Idle,
        Idle2,
        Busy,
        Salute,
        Att,
        Att2,
        Walk,
        Rest,
        Trigg,
        Dmg,

        /// <summary>
        /// None and Count sit after the real clips, so Count is 11 and includes None.
        /// </summary>
        None,
        Count,
        // The clip a building plays when it attacks, as AttackTarget plays it.
        Arm = Trigg
    }

    public enum eAnimationEvent
    {
        AtkOnFire
    }

}
