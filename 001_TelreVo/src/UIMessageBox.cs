/*
 * Runs one reusable message box that shows a title, body text and either one centred OK button or
 * OK and Cancel side by side. Open only queues the request. When the popup manager runs it, the
 * arguments are copied into the temp fields and _Show applies them, takes the modal input lock and
 * wires up the callbacks. Each of the three buttons calls its callback first and then Close, which
 * drops the lock, hides the box and calls the popup manager's Hide.
 */
using UnityEngine;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

/// <summary>
/// There is one shared box. Open queues a popup that stores that call's arguments in the fields and
/// then runs _Show, which reads them.
/// </summary>
public class UIMessageBox : UIEntity
{
    public delegate void OnOKHandler();
    public UIButton btnOkay;
    public UIButton btnCancel;
    public UIButton btnClose;
    public UITextMeshShadow text;
    public UITextMeshShadow title;

    public OnOKHandler onOKClicked;
    public OnOKHandler onCancelClicked;
    public OnOKHandler onCloseClicked;

    #region Temp variable
    private string _strTitle;
    private string _strText;
    private OnOKHandler _okCallback;
    private OnOKHandler _cancelCallback;
    private OnOKHandler _closeCallback;

    private string _strOkay;
    private string _strCancel;
    #endregion

    public override string debugName()
    {
        return "MessageBox";
    }

    public override void Start()
    {
        base.Start();

        btnClose.evClick += OnClose;
        btnOkay.evClick += OnOK;
        btnCancel.evClick += OnCancel;
    }

    public void Close()
    {
        InputManager.Instance.SetUIModalLock(false);
        gameObject.SetActive(false);

        // Only the OK handler is cleared here; the cancel and close handlers stay until the next
        // _Show replaces them.
        onOKClicked = null;

        UIMain.Instance.popupManager.Hide();
    }

    public void OnClose(UIButton sender)
    {
        if(onCloseClicked != null)
        {
            onCloseClicked();
        }

        Close();
    }

    public void OnOK(UIButton sender)
    {
        // The callback runs while the box is still active and input is still locked; Close follows
        // after it returns.
        if (onOKClicked != null)
        {
			onOKClicked();
        }

        Close();
    }

    public void OnCancel(UIButton sender)
    {
        if (onCancelClicked != null)
        {
			onCancelClicked();
        }
        Close();
    }

    public void Open(string strTitle, string strText, OnOKHandler okCallback, OnOKHandler cancelCallback = null, OnOKHandler closeCallback = null, string strOkay = "", string strCancel = "")
    {
        UIMain.Instance.popupManager.QueuePopup(() =>
        {
            _strTitle = strTitle;
            _strText = strText;
            _okCallback = okCallback;
            _cancelCallback = cancelCallback;
            _closeCallback = closeCallback;

            _strOkay = strOkay;
            _strCancel = strCancel;

            _Show();
        });
    }

    #region private function
    public void _Show()
    {
        InputManager.Instance.SetUIModalLock(true);

        gameObject.SetActive(true);
        title.SetText(_strTitle);
        text.SetText(_strText, 1050f);

        onOKClicked = _okCallback;
        onCancelClicked = _cancelCallback;
        onCloseClicked = _closeCallback;

        // Null or empty text falls back to the localized default label.
        if (string.IsNullOrEmpty(_strOkay))
        {
            btnOkay.SetText(eLocalizationId.MSG_GEN_OKAY_BTN);
        }
        else
			btnOkay.SetText(_strOkay);

        if (string.IsNullOrEmpty(_strCancel))
        {
            btnCancel.SetText(eLocalizationId.MSG_GEN_CANCEL_BTN);
        }
        else
            btnCancel.SetText(_strCancel);

        // The cancel callback alone decides the layout. With a callback, Cancel sits at x -200 and
        // OK at x 200; without one, Cancel is hidden and OK is centred at x 0, so a custom cancel
        // label passed without a callback never shows.
        if (_cancelCallback != null)
        {
            btnCancel.gameObject.SetActive(true);
            btnCancel.transform.localPosition = new Vector3(-200, -190, -3);
            btnOkay.transform.localPosition = new Vector3(200, -190, -3);
        }
        else
        {

            btnCancel.gameObject.SetActive(false);
            btnOkay.transform.localPosition = new Vector3(0, -190, -3);
        }
    }
    #endregion
}
