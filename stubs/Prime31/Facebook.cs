// Stands in for Prime31 Facebook's Facebook: graph requests, answered with an error since nobody is signed in.
using System;
using UnityEngine;

public class Facebook
{
    public static readonly Facebook instance = new Facebook();

    /// <summary>
    /// Answers on the next frame with an error and no result.
    /// </summary>
    public void graphRequest(string graphPath, HTTPVerb httpMethod, Action<string, object> completionHandler)
    {
        StandIn.Post(() => completionHandler(FacebookBinding.NotSignedIn, null));
    }

    /// <summary>
    /// Answers on the next frame with an error and no friends.
    /// </summary>
    public void getFriendsUsingApplication(Action<string, object> completionHandler)
    {
        StandIn.Post(() => completionHandler(FacebookBinding.NotSignedIn, null));
    }
}
