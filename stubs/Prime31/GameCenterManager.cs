// Stands in for Prime31 GameCenter's GameCenterManager: the sign-in service's answers, raised on the frame thread.
using System;
using System.Collections.Generic;

/// <summary>
/// Raises only the two failure events, and only when a handler is subscribed.
/// </summary>
public static class GameCenterManager
{
#pragma warning disable 0067 // nobody signs in, so authentication and friend loads never succeed

    public static event Action playerAuthenticated;
    public static event Action<string> playerFailedToAuthenticate;
    public static event Action<List<GameCenterPlayer>> playerDataLoaded;
    public static event Action<string> loadPlayerDataFailed;

    internal static void RaisePlayerFailedToAuthenticate(string error)
    {
        if (playerFailedToAuthenticate != null)
            playerFailedToAuthenticate(error);
    }

    internal static void RaiseLoadPlayerDataFailed(string error)
    {
        if (loadPlayerDataFailed != null)
            loadPlayerDataFailed(error);
    }
}
