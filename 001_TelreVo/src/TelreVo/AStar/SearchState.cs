/*
 * Enumerates search states, from NotInitialized at 0 to Invalid at 5.
 */
namespace TelreVo.AStar
{
    public enum SearchState
    {
        NotInitialized,
        Searching,
        Succeeded,
        Failed,
        OutOfMemory,
        Invalid,
    };
}
