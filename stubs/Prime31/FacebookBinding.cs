// Stands in for Prime31 Facebook's FacebookBinding: a sign-in stand-in where nobody is signed in.
using UnityEngine;

public static class FacebookBinding
{
    internal const string NotSignedIn = "No Facebook session: nobody is signed in.";

    public static bool isSessionValid()
    {
        return false;
    }

    /// <summary>
    /// Fails on the next frame: nobody can sign in.
    /// </summary>
    public static void login()
    {
        StandIn.Post(() => FacebookManager.RaiseLoginFailed(NotSignedIn));
    }

    public static void logout()
    {
    }
}
