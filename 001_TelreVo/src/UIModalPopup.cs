/*
 * Holds one static alert request at a time: each Show overwrites the title, message, button labels
 * and callback. On iPhone the native alert is shown at once and OnOK is hooked to its button
 * event; on other platforms only the show flag is set. Hide only clears that flag.
 */
using UnityEngine;

public class UIModalPopup : MonoBehaviour
{
    public delegate void onClick(string label);

    private static bool show          = false;
    private static string Message     = string.Empty;
    private static string Title       = string.Empty;

    private static string[] ButtonLabel = null;

    private static onClick okCallback;

    private static void OnOK(string cbstr)
    {
        show = false;

        if (okCallback != null)
        {
            okCallback(cbstr);
        }

        // The handler unhooks itself after one click, so a later alert does not reach this
        // callback unless Show hooks it again.
        EtceteraManager.alertButtonClickedEvent -= OnOK;
    }

    public static void Show(string title, string msg, string buttonlabel, onClick callback)
    {
        Message = msg;
        Title   = title;

        ButtonLabel = new string[1];
        ButtonLabel[0] = buttonlabel;

        okCallback = callback;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            EtceteraBinding.showAlertWithTitleMessageAndButton(Title, Message, buttonlabel);
            // Removing before adding keeps OnOK hooked only once, even if Show runs twice before a
            // click.
            EtceteraManager.alertButtonClickedEvent -= OnOK;
            EtceteraManager.alertButtonClickedEvent += OnOK;
        }
        else
        {
            show = true;
        }
    }

    public static void Show(string title, string msg, string buttonALabel, string buttonBLabel, onClick callback)
    {
        Message = msg;
        Title = title;

        ButtonLabel = new string[2];
        ButtonLabel[0] = buttonALabel;
        ButtonLabel[1] = buttonBLabel;
        

        okCallback = callback;

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            EtceteraBinding.showAlertWithTitleMessageAndButtons(Title, Message, ButtonLabel);
            EtceteraManager.alertButtonClickedEvent -= OnOK;
            EtceteraManager.alertButtonClickedEvent += OnOK;
        }
        else
        {
            show = true;
        }

    }
    public static void Hide()
    {
        show = false;
    }
}
