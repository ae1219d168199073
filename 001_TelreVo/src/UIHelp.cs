/*
 * Help screen with a close button and a back button around a list panel of help questions. Close
 * shuts any help popup, clears the panel, hides this screen and then runs the settings screen's
 * close handler. Back does the same first three steps but reactivates the settings screen instead.
 */
using UnityEngine;

public class UIHelp : UIEntity
{
    public UIButton btnClose;
    public UIButton btnBack;

    public UIHelp_Panel panel;

    //popup
    public GameObject PopupPrefab;
    public UIHelp_Popup helpPopup
    {
        get;
        set;
    }

    public override string debugName()
    {
        return "UIHelp";
    }

    public override void Start()
    {
        base.Start();

        btnClose.evClick += OnClose;
        btnBack.evClick += OnBackClicked;
    }

    public void OnClose(UIButton sender)
    {
        Close();
    }

    public void Close()
    {
        UIMain.Instance.CloseHelpPopup();
        panel.Clear();
        SetActive(false);

        UIMain.Instance.setting.OnClose(null);
    }

    public void OnBackClicked(UIButton sender)
    {
        UIMain.Instance.CloseHelpPopup();
        panel.Clear();
        SetActive(false);

        UIMain.Instance.setting.SetActive(true);
    }

    public void Show()
    {
        SetActive(true);
        panel.Show();

        // Refreshes input elements after the panel is shown, as the guild list does after it
        // rebuilds.
        UIMain.Instance.UpdateInputGUIElements(null);
    }
}
