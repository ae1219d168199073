// Stands in for Prime31 Etcetera's EtceteraBinding: native alerts and activity views are recorded, not shown.
using System.Collections.Generic;

public static class EtceteraBinding
{
    /// <summary>
    /// Stand-in only, for tests: one line per call, in order, e.g. "alert: title | message | OK".
    /// No button is ever pressed.
    /// </summary>
    public static readonly List<string> StandInShown = new List<string>();

    public static void showAlertWithTitleMessageAndButton(string title, string message, string buttonTitle)
    {
        StandInShown.Add("alert: " + title + " | " + message + " | " + buttonTitle);
    }

    public static void showAlertWithTitleMessageAndButtons(string title, string message, string[] buttons)
    {
        StandInShown.Add("alert: " + title + " | " + message + " | " + string.Join(", ", buttons));
    }

    public static void showActivityView()
    {
        StandInShown.Add("activityView");
    }

    public static void showBezelActivityViewWithLabel(string label)
    {
        StandInShown.Add("bezelActivityView: " + label);
    }

    public static void hideActivityView()
    {
        StandInShown.Add("hideActivityView");
    }

    public static void setBadgeCount(int badgeCount)
    {
        StandInShown.Add("badgeCount: " + badgeCount);
    }
}
