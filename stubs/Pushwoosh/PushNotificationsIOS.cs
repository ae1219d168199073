// Stands in for the Pushwoosh push-notification plug-in: calls are accepted and dropped.
public static class PushNotificationsIOS
{
    public static void registerForRemoteNotifications()
    {
    }

    public static void setStringTag(string tagName, string tagValue)
    {
    }
}
