// Stands in for the Partytrack install-tracking plug-in: calls are accepted and dropped.
public static class Partytrack
{
    public static void start(int appId, string appKey)
    {
    }

    public static void sendEvent(int eventId)
    {
    }
}
