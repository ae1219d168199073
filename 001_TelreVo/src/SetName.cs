/*
 * Runs the tutorial step where the player chooses a name: a ranger portrait introduction, then a
 * name entry dialog with validation, then a confirmation dialog. InternalStep advances through
 * eStep by Next and OnNext. A darkfield click leaves the introduction, and the confirm button
 * finishes the step. The entered name is applied locally once it is validated and is passed to
 * TutorialController.AdvanceTutorial on confirmation.
 */
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using UnityEngine;


public class SetName : TutorialStep
{
    private enum eStep
    {
        FefalasIntro01,
        EnterName,

        Complete
    }
    /// <summary>
    /// Starts at FefalasIntro01, the enum's default value.
    /// </summary>
    private eStep InternalStep;

    public SetName()
        : base()
    {
        Step = eTutorialStep.SetName;
    }

    public override void Initialize()
    {
        TutorialController.Instance.ClearUIExceptDarkfield();
        UIMain.Instance.SetHudVisibility(false);
		
		UIMain.Instance.pbGoldDust.gameObject.SetActive(true);
		UIMain.Instance.pbEssence.gameObject.SetActive(true);
		UIMain.Instance.pbCrystal.gameObject.SetActive(true);
		UIMain.Instance.btnAddCrystal.gameObject.SetActive(false);
        
        TutorialController.Instance.Darkfield.SetActive(true);
        TutorialController.Instance.Darkfield.evClick += OnClick;
        // The confirm-dialog handlers are attached once here and removed only in ConfirmSendName,
        // so Back can be used any number of times.
        TutorialController.Instance.ConfirmNameBackBtn.evClick += ConfirmBack;
        TutorialController.Instance.ConfirmNameSendBtn.evClick += ConfirmSendName;
        
        OnNext();
    }

    void OnClick(object sender)
    {
        Next();
    }

    void FefalasIntro01()
    {
        MasterAudio.TriggerPlaylistClip("Bgm_AvatarTalk", true);
        MasterAudio.PlaySound(MasterAudio.SoundType.TUT_AvatarHappy);

        TutorialController.Instance.ClearUIExceptDarkfield();

        TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk, true);
        {
            string bubble = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP46_00);
            TutorialController.Instance.BubbleLeft.Set(bubble, true);
        }
    }

    void EnterName()
    {
        TutorialController.Instance.ClearUIExceptDarkfield();
        // Detaching the darkfield stops clicks from advancing past EnterName; from here on, only
        // ConfirmSendName moves the step forward.
        TutorialController.Instance.Darkfield.evClick -= OnClick;
        TutorialController.Instance.RequestNameDialog.SetActive(true);
        TutorialController.Instance.RequestNameDoneBtn.evClick += OnSendName;
        uint charLimit = (uint)GameDefinitions.DEF_GENERAL_MAX_PLAYER_NAME_MESSAGE_LENGTH;
        string warning = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_NAME_INSTRUCTIONS);
        // string.Format fills the character limit into the localized instructions.
        warning = string.Format(warning, charLimit);
        TutorialController.Instance.RequestGroup.characterLimit = (int)charLimit;
        TutorialController.Instance.RequestWarning.SetText(warning);

        // Unity's integer Random.Range excludes its upper bound, so each digit is 0 to 8. Example:
        // 4, 0 and 7 give the suggested name player_407.
        string randomString = UnityEngine.Random.Range(0, 9) + "" +
                              UnityEngine.Random.Range(0, 9) + "" +
                              UnityEngine.Random.Range(0, 9);
        TutorialController.Instance.RequestGroup.OnClick("player_" + randomString);
    }

    void OnSendName(object sender)
    {
        uint maxLength = (uint)GameDefinitions.DEF_GENERAL_MAX_PLAYER_NAME_MESSAGE_LENGTH;
        string theName = TutorialController.Instance.RequestGroup.GetText();
        // The checks run in order and stop at the first failure: empty, then too long or rejected
        // by the profanity checker, then shorter than the minimum, then profanity again. Each logs
        // its own message and leaves the request dialog open.
        if (string.IsNullOrEmpty(theName))
        {
            UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_NAME_TOO_SHORT);
            return;
        }
        int theNameLength = theName.Length;
        if (theNameLength > maxLength ||
            !GameData.Instance.profanityChecker.IsValid(theName))
        {
            UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_INVALID_NAME);
            return;
        }

        if (theNameLength < GameDefinitions.DEF_GENERAL_MIN_PLAYER_NAME_MESSAGE_LENGTH)
        {
            UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_NAME_TOO_SHORT);
            return;
        }

        if (!GameData.Instance.profanityChecker.IsValid(theName))
        {
            UIStatic.Instance.logger.LogError(eLocalizationId.MSG_GEN_TEXT_PROFANITY_ERROR);
            return;
        }

        // Name changes locally immediately
        Player.Instance.UserState.SetName(theName);
        UIMain.Instance.UpdatePlayerName(Player.Instance.UserState.Summary);

        // Swaps to the confirm dialog showing the name; ConfirmBack swaps back for another try.
        TutorialController.Instance.RequestNameDialog.SetActive(false);
        TutorialController.Instance.ConfirmNameDialog.SetActive(true);
        TutorialController.Instance.ConfirmName.SetText(theName);

    }

    void ConfirmBack(object sender)
    {
        TutorialController.Instance.RequestNameDialog.SetActive(true);
        TutorialController.Instance.ConfirmNameDialog.SetActive(false);
    }
    void ConfirmSendName(object sender)
    {
        TutorialController.Instance.ConfirmNameSendBtn.evClick -= ConfirmSendName;
        TutorialController.Instance.ConfirmNameBackBtn.evClick -= ConfirmBack;
        TutorialController.Instance.ConfirmNameDialog.SetActive(false);

        // Sends the confirmed text on; Next then moves to Complete, which has no case in OnNext.
        TutorialController.Instance.AdvanceTutorial(TutorialController.Instance.ConfirmName.GetText());
        Next();
    }

    void Next()
    {
        InternalStep = (eStep)((int)InternalStep + 1);
        OnNext();
    }
    void OnNext()
    {
        switch (InternalStep)
        {
            case eStep.FefalasIntro01:
                FefalasIntro01();
                break;
            case eStep.EnterName:
                EnterName();
                break;
        }
    }

    public override void OnRelease()
    {
        // The name is passed to AdvanceTutorial in ConfirmSendName, so release only restores the
        // HUD, the darkfield handler and the input mode.
        TutorialController.Instance.Darkfield.evClick -= OnClick;
        UIMain.Instance.SetHudVisibility(true);
        TutorialController.Instance.ClearUIExceptDarkfield();
        InputManager.Instance.SetGamePlayMode();
    }

    public override bool Completed()
    {
        return InternalStep == eStep.Complete;
    }
}
