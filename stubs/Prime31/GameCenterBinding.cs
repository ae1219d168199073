// Stands in for Prime31 GameCenter's GameCenterBinding: a sign-in stand-in where nobody is signed in.
using UnityEngine;

public static class GameCenterBinding
{
    private const string NotSignedIn = "No player is signed in to Game Center.";

    /// <summary>
    /// Fails on the next frame: nobody can sign in.
    /// </summary>
    public static void authenticateLocalPlayer()
    {
        StandIn.Post(() => GameCenterManager.RaisePlayerFailedToAuthenticate(NotSignedIn));
    }

    public static bool isPlayerAuthenticated()
    {
        return false;
    }

    /// <summary>
    /// The signed-in player's id: null, nobody is signed in.
    /// </summary>
    public static string playerIdentifier()
    {
        return null;
    }

    public static void resetAchievements()
    {
    }

    /// <summary>
    /// Fails on the next frame: there are no friends without a signed-in player.
    /// </summary>
    public static void retrieveFriends(bool loadProfileImages, bool loadLargeProfileImages)
    {
        StandIn.Post(() => GameCenterManager.RaiseLoadPlayerDataFailed(NotSignedIn));
    }
}
