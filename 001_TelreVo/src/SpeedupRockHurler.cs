/*
 * Tutorial step that has the player finish the rock hurler's construction with the Finish Now
 * command. Initialize either marks the step done at once or hides the HUD and runs AskSpeedUp.
 * AskSpeedUp selects the building, swaps in the Finish Now command button, shows a zero cost and
 * waits for the building's upgrade notification. OnSelfUpgraded then deselects the building and
 * moves InternalStep to Complete, which Completed reports. OnRelease restores the HUD and gameplay
 * input and advances the tutorial.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class SpeedupRockHurler : TutorialStep
{
    /// <summary>
    /// Sub-stage within this step; OnNext acts only on AskSpeedUp, so reaching Complete runs
    /// nothing further.
    /// </summary>
    private eStep InternalStep;
    private BuildingEntity rockHurler;

    public SpeedupRockHurler()
    {
        Step = eTutorialStep.SpeedupRockHurler;
        InternalStep = eStep.AskSpeedUp;
    }

    public override void Initialize()
    {
        rockHurler = World.Instance.Buildings.Find(e => e.assetId == eEntityAssetId.BBS_ROCK_HURLER);

        // If the rock hurler already exists and is built (Idle), the step finishes at once without
        // showing anything. Otherwise the HUD is hidden and AskSpeedUp runs.
        if (rockHurler != null && rockHurler.Dto.State == WorldEntityState.Idle)
        {
            InternalStep = eStep.Complete;
        }
        else
        {
            TutorialController.Instance.ClearUIExceptDarkfield();
            UIMain.Instance.SetHudVisibility(false);
            OnNext();
        }
    }

    /// <summary>
    /// Selects the building, then builds a move-entity input mode for it whose locked flag mirrors
    /// lockMove; the flag is set before init is called.
    /// </summary>
    public void ForceSelectEntity(BuildingEntity entity, bool lockMove)
    {
        entity.OnSelected(lockMove);

        //input
        InputGame_MoveEntity cm = new InputGame_MoveEntity(entity);
        cm.locked = lockMove;
        cm.init();
    }

    private void AskSpeedUp()
    {
        TutorialController.Instance.ClearUIExceptDarkfield();
        TutorialController.Instance.Darkfield.SetActive(false);

        ForceSelectEntity(rockHurler, true);

        UIMain.Instance.btnCancelCommand.SetActive(false);
        UIMain.Instance.btnInfo.SetActive(false);
        UIMain.Instance.OverwriteCommandButton(UIMain.Instance.btnFinishNowCommand);
        TutorialController.Instance.PointArrowDownAt(UIMain.Instance.btnFinishNowCommand.GetComponent<exSprite>(), true);

        // Sets only the displayed cost label; no price value is changed here.
        UIMain.Instance.textFinishNowCost.SetText("0");

        // Subscribed here and removed at the start of OnSelfUpgraded, so the handler runs once per
        // AskSpeedUp.
        rockHurler.Notify.OnUpgrade += OnSelfUpgraded;

        TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk, true);
        string baseMsg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP07_00);
        TutorialController.Instance.BubbleLeft.Set(baseMsg, true);
    }

    private void OnSelfUpgraded(object sender)
    {
        rockHurler.Notify.OnUpgrade -= OnSelfUpgraded;

        UIMain.Instance.OnSelectBuilding(null);
        InputModeBase mode = InputManager.Instance.modeGame.currMode;
        // Direct cast: throws InvalidCastException if the current game mode is not an
        // InputGame_MoveEntity.
        InputGame_MoveEntity cme = (InputGame_MoveEntity)mode;
        cme.SwitchTarget(null);
        rockHurler.OnDeselected();

        Next();
    }

    private void Next()
    {
        // Moves AskSpeedUp to Complete; OnNext has no case for Complete, so nothing else runs and
        // Completed now returns true.
        InternalStep++;
        OnNext();
    }

    private void OnNext()
    {
        switch (InternalStep)
        {
            case eStep.AskSpeedUp: { AskSpeedUp(); } break;
        }
    }

    public override void OnRelease()
    {
        UIMain.Instance.SetHudVisibility(true);
        TutorialController.Instance.ClearUIExceptDarkfield();
        InputManager.Instance.SetGamePlayMode();

        TutorialController.Instance.AdvanceTutorial();
    }

    public override bool Completed()
    {
        return InternalStep == eStep.Complete;
    }

    private enum eStep
    {
        AskSpeedUp,
        Complete,
    }
}
