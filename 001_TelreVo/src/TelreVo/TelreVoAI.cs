/*
 * Declares delegate types for a bool guard, a task reporting a RunStatus and a no-argument success
 * callback, plus status and AI state enums.
 */
using UnityEngine;

namespace TelreVo
{
    //Universal AI Logic Tree

    public delegate bool CanRunDelegate();

    public delegate RunStatus TaskDelegate();
    public delegate void TaskSucceedDelegate();


    public enum RunStatus
    {
        Invalid,
        Success,
        Failure,
        Running,
        FailWithContinue,
        Aborted
    }

    public enum AiState
    {
        Idle,
        AttackBuilding,
        AttackCharacter,
        Patrol,

        /// <summary>
        /// Count is 4, one past Patrol.
        /// </summary>
        Count


    }

} // end of namespace TelreVo
