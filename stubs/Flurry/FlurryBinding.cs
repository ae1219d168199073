// Stands in for the Flurry analytics plug-in: calls are accepted and dropped.
public static class FlurryBinding
{
    public static void setUserId(string userId)
    {
    }

    public static void logEvent(string eventName, System.Collections.Generic.Dictionary<string, string> parameters)
    {
    }
}
