/*
 * Tutorial step that makes the player open the training shed's troop menu and fill the training
 * queue. Initialize hides most of the HUD, caches parts of the troop menu, sets essence and a star
 * count in the player state, and runs FefalasIntro01, which selects the shed and waits for the
 * Build Troops button. Opening the menu moves to FefalasTeachTrain, where Update shows queued
 * troops against capacity and, once the queue is full, reveals a Build All button. Pressing it, or
 * Troops[0] reaching 25, calls OnBuildAll, which closes the menu and moves to Complete.
 * OnInfoClicked and OnInfoClosed pause that tracking while an info view is open and restart it
 * afterwards.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class TrainTroops : TutorialStep
{
    private enum eStep : int
    {
        FefalasIntro01,
        FefalasTeachTrain,
        Complete,
    }

    /// <summary>
    /// Advanced only through Next: by a darkfield click, by opening the training menu and by
    /// OnBuildAll; each advance runs the matching method through OnNext.
    /// </summary>
    private eStep InternalStep;

    //fefalas_train
    private TrainingShed TrainingShed;
    private UIBuildTroops TrainMenu;
    /// <summary>
    /// Parent object of the Build All button; its active state also tells Update whether the Build
    /// All prompt has already been set up.
    /// </summary>
    private GameObject TrainMenuBuildAllGroup;
    private UIResourceLabel TrainMenuBuildAllLabel;

    //all
    private bool trackTroops; //requires Update
    /// <summary>
    /// Set by OnInfoClosed; Update then waits until the troop menu has been active for two Update
    /// calls before rerunning FefalasTeachTrain.
    /// </summary>
    private bool openFefalasTeachTrain;
    /// <summary>
    /// Counts Update calls with the troop menu active; reset to 0 once it reaches 2.
    /// </summary>
    private int openTime;

    public TrainTroops()
    {
        Step = eTutorialStep.TrainTroops;
        InternalStep = eStep.FefalasIntro01;
    }

    public override void Initialize()
    {
        TutorialController.Instance.ClearUIExceptDarkfield();
        UIMain.Instance.SetHudVisibility(false);
        UIMain.Instance.pbGoldDust.gameObject.SetActive(true);
        UIMain.Instance.pbEssence.gameObject.SetActive(true);
        UIMain.Instance.pbCrystal.gameObject.SetActive(true);
        UIMain.Instance.btnAddCrystal.gameObject.SetActive(false);
        TutorialController.Instance.Darkfield.SetActive(false);
        TutorialController.Instance.Darkfield.evClick += OnClick;

        TrainMenu = UIMain.Instance.troops;
        TrainMenuBuildAllGroup = TrainMenu.buildAll.transform.parent.gameObject;
        TrainMenuBuildAllLabel = TrainMenu.buildAllResource;

        //make sure the player gets all the troop options
        Player.Instance.UserState.Dto.Inventory.Essence = 1500;
        Player.Instance.UserState.Dto.Progression.Loot[0].StarCount[0] = 3;

        OnNext();
    }

    private void OnClick(object sender)
    {
        Next();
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
            case eStep.FefalasIntro01: { FefalasIntro01(); } break;
            case eStep.FefalasTeachTrain: { FefalasTeachTrain(); } break;
        }
    }

    private void ForceSelectEntity(BuildingEntity entity, bool lockMove)
    {
        entity.OnSelected(lockMove);

        //input
        InputGame_MoveEntity cm = new InputGame_MoveEntity(entity);
        cm.locked = lockMove;
        cm.init();
    }

    private void FefalasIntro01()
    {
        UniversalLogger.LogInfo("Fefalas intro");

        MasterAudio.TriggerPlaylistClip("Bgm_EnemyTalk", true);
        MasterAudio.PlaySound(MasterAudio.SoundType.TUT_AvatarUrgent);

        TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk, true);
        string baseMsg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP39_00);
        TutorialController.Instance.BubbleLeft.Set(baseMsg, true);

        TrainingShed = World.Instance.Buildings.Find(e => e.assetId == eEntityAssetId.BBS_TRAINING_SHED) as TrainingShed;

        ForceSelectEntity(TrainingShed, true);

        UIMain.Instance.btnInfo.SetActive(false);
        UIMain.Instance.btnUpgradeCommand.SetActive(false);
        UIMain.Instance.OverwriteCommandButton(UIMain.Instance.btnBuildTroops);
        TutorialController.Instance.PointArrowDownAt(UIMain.Instance.btnBuildTroops.GetComponent<exSprite>(), true);
        UIMain.Instance.btnBuildTroops.evClick += OnTrainingMenuOpen;
    }

    private void OnTrainingMenuOpen(UIButton src)
    {
        UIMain.Instance.btnBuildTroops.evClick -= OnTrainingMenuOpen;

        // Next runs first, so FefalasTeachTrain clears the UI and places the menu arrow before the
        // shed is deselected and the move mode unlocked below.
        Next();

        UIMain.Instance.OnSelectBuilding(null);
        InputModeBase mode = InputManager.Instance.modeGame.currMode;
        // Direct cast that assumes the current game mode is still the move mode; any other mode
        // throws InvalidCastException.
        InputGame_MoveEntity cme = (InputGame_MoveEntity)mode;
        cme.SwitchTarget(null);
        cme.locked = false;
        TutorialController.Instance.TutProgress.gameObject.SetActive(false);
        TrainingShed.OnDeselected();
    }

    private void FefalasTeachTrain()
    {
        TutorialController.Instance.ClearUIExceptDarkfield();
        UIBuildTroops_Item item =
            UIMain.Instance.troops.troopsPanel.GetItemByAssetId(eEntityAssetId.CBS_CHAR_T1_GLADIATOR);
        // Requires the troop item to have a child named item_char_image for the arrow target.
        Transform trans = item.gameObject.transform.FindChild("item_char_image");
        TutorialController.Instance.PointArrowDownAt(trans.GetComponent<exSprite>(), false);
        TutorialController.Instance.Arrow.TextTitle.gameObject.SetActive(true);
        TutorialController.Instance.Arrow.TextCount.gameObject.SetActive(true);
        SetBuildMenuToTutorial(true);

        trackTroops = true;
    }

    private void SetBuildMenuToTutorial(bool enable)
    {
        // The back button is hidden while tutorial mode is on; OnBuildAll turns tutorial mode off
        // before closing the menu itself.
        TrainMenu.backButton.gameObject.SetActive(!enable);
        TrainMenu.SetTutorialMode(enable);
    }

    public override void OnInfoClicked()
    {
        if (InternalStep == eStep.FefalasTeachTrain)
        {
            trackTroops = false;
            TutorialController.Instance.ResetArrow();
            // Hiding the group makes Update's activeSelf check true again, so once tracking
            // resumes the Build All prompt is rebuilt and resubscribed when the queue is full.
            TrainMenuBuildAllGroup.SetActive(false);

            // Matches the subscription added in Update, keeping at most one subscription across
            // info views.
            TrainMenu.buildAll.evClick -= OnBuildAll;
        }
    }

    public override void OnInfoClosed()
    {
        if (InternalStep == eStep.FefalasTeachTrain)
        {
            openFefalasTeachTrain = true;
        }
    }

    public override void Update(float deltaT)
    {
        if (trackTroops)
        {
            string baseMsg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP40_00);
            if (TutorialController.Instance.Arrow.TextTitle != null)
            {
                TutorialController.Instance.Arrow.TextTitle.SetText(baseMsg);
            }

            int totalCapacity = TrainMenu.GetTotalCapacity();
            int totalInQueue = TrainMenu.GetTotalInTrainingQueue();

            // Example: 10 troops queued against a capacity of 25 shows 10/25.
            TutorialController.Instance.Arrow.TextCount.SetText(string.Format("{0}/{1}", totalInQueue, totalCapacity));

            // Requiring the group to be inactive makes this block run once per full queue instead
            // of on every Update, so OnBuildAll is subscribed once.
            if (totalCapacity == totalInQueue && !TrainMenuBuildAllGroup.activeSelf)
            {
                TrainMenuBuildAllGroup.SetActive(true);
                TutorialController.Instance.PointArrowDownAt(TrainMenu.buildAll.GetComponent<exSpriteBorder>());
                TutorialController.Instance.Arrow.TextTitle.gameObject.SetActive(false);
                TutorialController.Instance.Arrow.TextCount.gameObject.SetActive(false);
                // The Build All cost label shows 0 crystals.
                TrainMenuBuildAllLabel.Set(eItemTypeId.ITY_CRYSTAL, 0, UIResourceLabel.State.s_Normal);

                TrainMenu.buildAll.evClick += OnBuildAll;
            }

            //check if gladiator in progress
            if (Player.Instance.UserState.Dto.Inventory.Troops[0] == 25)
            {
                // A null sender makes OnBuildAll unsubscribe from the Build All button directly.
                OnBuildAll(null);
            }
        }

        if (openFefalasTeachTrain)
        {
            // Counts only Update calls while the troop menu is active; with it closed the flag
            // stays set and nothing happens.
            if (UIMain.Instance.troops.activeSelf())
            {
                openTime++;

                // Example: the menu reopens, the first active Update makes openTime 1, the second
                // makes it 2 and reruns FefalasTeachTrain, which turns tracking back on.
                if (openTime == 2)
                {
                    FefalasTeachTrain();
                    openFefalasTeachTrain = false;
                    openTime = 0;
                }
            }
        }
    }

    private void OnBuildAll(UIButton sender)
    {
        if (sender != null)
        {
            // Removing a handler that was never added has no effect, which covers the 25-troop
            // check calling this before the Build All prompt appeared.
            sender.evClick -= OnBuildAll;
        }
        else
        {
            TrainMenu.buildAll.evClick -= OnBuildAll;
        }

        trackTroops = false;
        SetBuildMenuToTutorial(false);

        // Closes the troop menu through its back handler after tutorial mode has been switched
        // off.
        TrainMenu.OnBackClick(TrainMenu.backButton);
        TutorialController.Instance.TutProgress.gameObject.SetActive(true);
        // Moves FefalasTeachTrain to Complete; OnNext has no case for it, so Completed now returns
        // true.
        Next();
    }

    public override void OnRelease()
    {
        UniversalLogger.LogInfo("Fefalas release");

        // Matches the darkfield subscription made in Initialize.
        TutorialController.Instance.Darkfield.evClick -= OnClick;

        UIMain.Instance.SetHudVisibility(true);
        TutorialController.Instance.ClearUIExceptDarkfield();
        InputManager.Instance.SetGamePlayMode();

        TutorialController.Instance.AdvanceTutorial();
    }

    public override bool Completed()
    {
        return InternalStep == eStep.Complete;
    }
}
