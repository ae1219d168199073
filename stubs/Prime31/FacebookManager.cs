// Stands in for Prime31 Facebook's FacebookManager: the sign-in service's answers, raised on the frame thread.
using System;

public static class FacebookManager
{
#pragma warning disable 0067 // nobody signs in, so the session and reauthorization events never come

    public static event Action sessionOpenedEvent;
    public static event Action<string> loginFailedEvent;
    public static event Action reauthorizationSucceededEvent;
    public static event Action<string> reauthorizationFailedEvent;

    internal static void RaiseLoginFailed(string error)
    {
        if (loginFailedEvent != null)
            loginFailedEvent(error);
    }
}
