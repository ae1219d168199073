using UnityEngine;
using TelreVo.Ninja.Game.Shared;


public class ErrorGameState : GameState
{

    string Title;
    string ErrorMessage;
    string ButtonLabel;
    bool WaitForAsyncEnd;

    public ErrorGameState(string title, string message, string buttonlabel)
    {
        Title = title;
        ErrorMessage = message;
        ButtonLabel = buttonlabel;
        WaitForAsyncEnd = (null != GameStateManager.Instance.async && false == GameStateManager.Instance.async.isDone);

        UniversalLogger.LogInfo("On error reboot: " + ErrorMessage);
    }

    public override void OnBegin()
    {
        if (null != InputManager.Instance)
        {
            InputManager.Instance.SetEnable(false);
        }

        if (false == WaitForAsyncEnd)
        {
            UIModalPopup.Show(Title, ErrorMessage, ButtonLabel, OnOK);
        }
    }

    public override void Update(float deltaT)
    {
        base.Update(deltaT);

        if (WaitForAsyncEnd && GameStateManager.Instance.async.isDone)
        {
            WaitForAsyncEnd = false;
            GameStateManager.Instance.async = null;
            UIModalPopup.Show(Title, ErrorMessage, ButtonLabel, OnOK);
        }
    }


    void OnOK(string btnLabel)
    {
        string upgradeLabel = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_ERROR_POP_UP_WRONG_CLIENT_VERSION_BTN);
        if (btnLabel == upgradeLabel)
        {
            string url;
#if UNITY_IPHONE
            url = "itms-apps://itunes.apple.com/app/id000000000";

#else
            url = "https://play.google.com/store/apps/details?id=com.example.app";
#endif
            Application.OpenURL(url);
        }
        else
        {
            GameStateManager.Instance.Reboot();
        }
    }
}
