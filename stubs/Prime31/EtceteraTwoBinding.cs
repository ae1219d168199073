// Stands in for Prime31 Etcetera's EtceteraTwoBinding: local notifications are recorded, not scheduled.
using System.Collections.Generic;

public static class EtceteraTwoBinding
{
    /// <summary>
    /// Stand-in only, for tests: the notifications scheduled and not cancelled, in order.
    /// </summary>
    public static readonly List<(int secondsFromNow, string text, string action)> StandInScheduled = new List<(int secondsFromNow, string text, string action)>();

    public static void scheduleLocalNotification(int secondsFromNow, string text, string action)
    {
        StandInScheduled.Add((secondsFromNow, text, action));
    }

    public static void cancelAllLocalNotifications()
    {
        StandInScheduled.Clear();
    }
}
