/*
 * Battle tutorial step that walks the player through deploying the hero and then holding to deploy
 * gladiators. ShowDeployment hides the gladiator button, parents the deploy finger to the hero's
 * troop button and listens for deployments. Deploying the hero hides the finger and moves to
 * ShowDeploymentHold. ShowDeploymentHold shows the gladiator button with a hold animation and sets
 * PendingNext. The next Update call then runs SelectGladiator, which sets a default inventory
 * selection and advances the tutorial.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class TeachDeploymentFinal : TutorialStep
{
    private eStep InternalStep;
    /// <summary>
    /// Set by ShowDeploymentHold so that the move to SelectGladiator happens in the following
    /// Update call rather than inside the deploy event handler.
    /// </summary>
    private bool PendingNext;

    public TeachDeploymentFinal()
    {
        Step = eTutorialStep.TeachDeploymentFinal;
        InternalStep = eStep.ShowDeployment;

        PendingNext = false;
    }

    public override void Initialize()
    {
        TutorialController.Instance.ClearUIExceptDarkfield();
        TutorialController.Instance.Darkfield.SetActive(false);

        OnNext();
    }

    private void ShowDeploymentHold()
    {
        MasterAudio.TriggerPlaylistClip("Bgm_EnemyAttack", true);

        InputManager.Instance.modeCamera.locked = true;

        UIEntityInventoryInfoPanel infoPanelUnit = 
            UIBattleMain.Instance.inventory.GetTroopButton(eEntityAssetId.CBS_CHAR_T1_GLADIATOR);
        infoPanelUnit.gameObject.SetActive(true);

        TutorialController.Instance.DeployFinger.gameObject.SetActive(true);
        // Hold stage uses fefalasMode false with the hold animation; ShowDeployment uses true with
        // the other animation.
        TutorialController.Instance.DeployFinger.fefalasMode = false;
        TutorialController.Instance.DeployFinger.animation.Play("UnitSelectDeployFingerHold");

        // Parenting the finger to the button keeps it with the gladiator button; OnDeployUnit
        // parents it back to the controller.
        TutorialController.Instance.DeployFinger.transform.parent = infoPanelUnit.transform;

        UIBattleMain.Instance.battleLootGroup.SetActive(false);

        InputGame_Battle battleInput = InputManager.Instance.modeGame.currMode as InputGame_Battle;
        // Removing before adding keeps a single subscription, since ShowDeployment already
        // subscribed the same handler.
        battleInput.OnDeployUnit -= OnDeployUnit;
        battleInput.OnDeployUnit += OnDeployUnit;

        string baseMsg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP13_01);
        TutorialController.Instance.SetInstructions(baseMsg);

        PendingNext = true;
    }

    private void SelectGladiator()
    {
        UIBattleMain.Instance.inventory.SetDefaultSelection(eItemTypeId.ITY_CHAR, 100);
        // Called while the deploy handler is still subscribed, so later deployments keep reaching
        // OnDeployUnit.
        TutorialController.Instance.AdvanceTutorial();
    }

    private void ShowDeployment()
    {
        InputManager.Instance.modeCamera.locked = true;

        UIEntityInventoryInfoPanel infoPanelUnit = 
            UIBattleMain.Instance.inventory.GetTroopButton(eEntityAssetId.CBS_CHAR_T1_GLADIATOR);
        // Hidden here and shown again in ShowDeploymentHold.
        infoPanelUnit.gameObject.SetActive(false);

        UIEntityInventoryInfoPanel infoPanelHero =
            UIBattleMain.Instance.inventory.GetTroopButton(eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN);

        TutorialController.Instance.DeployFinger.gameObject.SetActive(true);
        TutorialController.Instance.DeployFinger.fefalasMode = true;
        TutorialController.Instance.DeployFinger.animation.Play("UnitSelectDeployFinger");

        TutorialController.Instance.DeployFinger.transform.parent = infoPanelHero.transform;

        UIBattleMain.Instance.battleLootGroup.SetActive(false);

        InputGame_Battle battleInput = InputManager.Instance.modeGame.currMode as InputGame_Battle;
        battleInput.OnDeployUnit += OnDeployUnit;
        
        UIBattleMain.Instance.inventory.SetDefaultSelection(eItemTypeId.ITY_CHAR, 116);

        string baseMsg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP44_00);
        TutorialController.Instance.SetInstructions(baseMsg);
    }

    private void OnDeployUnit(Entity deployed)
    {      
        // Only a hero deployment advances InternalStep; any other unit just clears the UI and
        // hides the finger without changing the stage.
        if (deployed.assetId == eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN)
        {
            TutorialController.Instance.DeployFinger.gameObject.SetActive(false);
            TutorialController.Instance.DeployFinger.transform.parent = TutorialController.Instance.transform;

            Next();
        }
        else
        {
            TutorialController.Instance.ClearUIExceptDarkfield();   
            TutorialController.Instance.DeployFinger.gameObject.SetActive(false);
            TutorialController.Instance.DeployFinger.transform.parent = TutorialController.Instance.transform;
        }
    }

    public override void Update(float deltaT)
    {
        base.Update(deltaT);

        // Next runs before the flag is cleared; SelectGladiator does not set PendingNext again, so
        // this fires once.
        if (PendingNext)
        {
            Next();
            PendingNext = false;
        }
    }

    private void Next()
    {
        InternalStep++;
        OnNext();
    }

    private void OnNext()
    {
        switch (InternalStep)
        {
            case eStep.ShowDeployment: { ShowDeployment(); } break;
            case eStep.ShowDeploymentHold: { ShowDeploymentHold(); } break;
            case eStep.SelectGladiator: { SelectGladiator(); } break;
        }
    }

    /// <summary>
    /// Never reports completion; the last stage calls AdvanceTutorial directly.
    /// </summary>
    public override bool Completed()
    {
        return false;
    }

    private enum eStep
    {
        ShowDeployment,
        ShowDeploymentHold,
        SelectGladiator,
        Complete
    }
}
