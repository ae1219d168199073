/*
 * Battle tutorial step that teaches unit deployment. Initialize hides the darkfield, wires its
 * click to Next and runs ShowDeployment. ShowDeployment plays battle music, shows the deploy
 * example and subscribes to the battle input's deploy event. The first deployment advances the
 * tutorial while this handler stays subscribed. The first three deployed units get level 3, and
 * the third unsubscribes the handler and destroys the tutorial controller.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class TeachDeployment : TutorialStep
{
    private eStep InternalStep;
    private int deployedCount;

    public TeachDeployment()
    {
        Step = eTutorialStep.TeachDeployment;
        InternalStep = eStep.ShowDeployment;
        deployedCount = 0;
    }

    public override void Initialize()
    {
        TutorialController.Instance.ClearUIExceptDarkfield();
        TutorialController.Instance.Darkfield.SetActive(false);
        TutorialController.Instance.Darkfield.evClick += OnClick;
        OnNext();
    }

    private void OnClick(object sender)
    {
        Next();
    }

    private void ShowDeployment()
    {
        MasterAudio.TriggerPlaylistClip("Bgm_EnemyAttack", true);

        TutorialController.Instance.DeployExample.SetActive(true);

        UIBattleMain.Instance.battleLootGroup.SetActive(false);

        // as yields null when the current mode is not InputGame_Battle, so the next line needs a
        // battle mode to be active.
        InputGame_Battle battleInput = InputManager.Instance.modeGame.currMode as InputGame_Battle;
        battleInput.OnDeployUnit += OnDeployUnit;

        string baseMsg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP13_00);
        TutorialController.Instance.SetInstructions(baseMsg);
    }

    private void OnDeployUnit(Entity deployed)
    {
        if (deployedCount == 0)
        {
            TutorialController.Instance.ClearUIExceptDarkfield();
            TutorialController.Instance.AdvanceTutorial();
        }

        deployedCount++;

        // Runs for each handled deployment, including the first, after the counter is incremented.
        deployed.Dto.Level = 3;

        if (deployedCount == 3)
        {
            InputGame_Battle battleInput = InputManager.Instance.modeGame.currMode as InputGame_Battle;
            battleInput.OnDeployUnit -= OnDeployUnit;

            MonoBehaviour.Destroy(TutorialController.Instance.gameObject);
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
        }
    }

    /// <summary>
    /// Never reports completion; the only teardown in this class is the controller destruction on
    /// the third deployment.
    /// </summary>
    public override bool Completed()
    {
        return false;
    }

    private enum eStep
    {
        ShowDeployment,
        Complete
    }
}
