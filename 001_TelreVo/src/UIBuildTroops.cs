/*
 * Drives the troop-training screen for one training shed. Show locks other input, loads the troop
 * panel and calls Refersh, which works out queue and capacity totals and pushes them to the title,
 * the in-progress icons, the timers and the panel items. After that, OnUIUpdate reruns UpdateTimer
 * on each interval. Removing a queued troop or building all changes trainingShed locally first and
 * then queues a TrainingShedBuildTroopCommandDto stamped with the world clock ticks. trainingShed
 * must be set before Show, and Close clears it. crystalAmount and isFading are shared between the
 * timer, the purchase and the navigation handlers.
 */
using System;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using UnityEngine;

public class UIBuildTroops : UIEntity
{
    /// <summary>
    /// Number of queue slots shown. It sizes both slot arrays, so queue entries past this index get
    /// no icon or remove button.
    /// </summary>
    public const int inProgressCount = 4;

    public UIBuildTroops_Panel troopsPanel;
    public UIButton backButton;
    public UIButton buildAll;
    public UIResourceLabel buildAllResource;
    /// <summary>
    /// Crystal cost to finish the whole queue at once. UpdateTimer recomputes it on every tick and
    /// OnBuildAll reads it. It is set to 0 whenever nothing is training or training is stopped.
    /// </summary>
    private int crystalAmount;

    public UIProgressBar firstTrooperTimerPB;
    public UITextMeshShadow firstTrooperTimerText;
    public UITextMeshShadow title;
    public UITextMeshShadow titleDesc;
    public UITextMeshShadow readyDesc;
    public UITextMeshShadow totalTrainingTimerText;
    public UITextMeshShadow tutorialHint;
    public UITextMeshShadow boostText;
    public UITextMeshShadow tipDesc;
    /// <summary>
    /// Set by SetTutorialMode. It makes Refersh use the overall training total in the title, keeps
    /// the build-all row from being turned on or priced, and lets a full queue lock the troop
    /// panel.
    /// </summary>
    private bool tutorialMode;

    /// <summary>
    /// These three caches are filled in Show and reactivated by UpdateTimer, so they must be set
    /// before the first Refersh.
    /// </summary>
    private GameObject firstTrooperTimerTextGobCache;
    private GameObject totalTrainingTimerTextGobCache;
    private GameObject buildAllGobCache;

    public UIButton preBuilding, nextBuilding;
    /// <summary>
    /// Set to true when switching to another training building and back to false in Show. While it
    /// is true, remove clicks and navigation clicks do nothing.
    /// </summary>
    private bool isFading;

    public UIUnitDeployedIcon[] inProgressTroops = new UIUnitDeployedIcon[inProgressCount];
    private UIRepeatButton[] removeButtons = new UIRepeatButton[inProgressCount];

    public override string debugName()
    {
        return "UIBuildTroops";
    }

    /// <summary>
    /// The shed being edited. Refersh returns early when it is null, but most other methods
    /// dereference it directly. Close sets it to null, so purchase callbacks that arrive later
    /// return early.
    /// </summary>
    public TrainingShed trainingShed
    {
        get;
        set;
    }

    // Use this for initialization
    public override void Start()
    {
        base.Start();

        backButton.evClick += OnBackClick;
        buildAll.evClick += OnBuildAll;

        preBuilding.evClick += OnPreBuildingClick;
        nextBuilding.evClick += OnNextBuildingClick;

        // Connects each slot's "item_remove_btn" repeat button to OnTroopRemoveClick. Each button
        // is kept so the navigation handlers can release a held button with ForceOnUp.
        for (var i = 0; i < inProgressCount; i++)
        {
            var removeBtn = inProgressTroops[i].transform.FindChild("item_remove_btn").gameObject;
            var removeRepBtn = removeBtn.GetComponent<UIRepeatButton>();
            removeRepBtn.evRepeat += OnTroopRemoveClick;

            removeButtons[i] = removeRepBtn;
        }
    }

    public void Show()
    {
        isFading = false;
        // Show takes the modal lock and turns off GUI caching. Close undoes both.
        InputManager.Instance.SetUIModalLock(true);
        SetActive(true);

        firstTrooperTimerTextGobCache = firstTrooperTimerText.transform.parent.gameObject;
        totalTrainingTimerTextGobCache = totalTrainingTimerText.gameObject;
        buildAllGobCache = buildAll.transform.parent.gameObject;

        troopsPanel.LoadData();
        InputManager.Instance.modeGUI.cacheUI = false;

        Refersh();
    }

    /// <summary>
    /// Build-all is refused when the queued, producing and inventory troops would exceed fort
    /// capacity. Otherwise the purchaser checks the crystal cost from the last UpdateTimer and
    /// calls OnBuildAll_Finish.
    /// </summary>
    public void OnBuildAll(object sender)
    {
        if (false == IsBuildAllAllowed())
            return;

        UIMain.Instance.purchaser.Check(eItemTypeId.ITY_CRYSTAL, crystalAmount, OnBuildAll_Finish);
    }

    /// <summary>
    /// Applies the build locally through trainingShed.OnBuildAll. Only if that succeeds does it
    /// queue a command with the NULL asset id and a true flag, adding a mission id when
    /// TrainCompleteNow returns one other than NULL.
    /// </summary>
    public void OnBuildAll_Finish(bool isSuccess)
    {
        if (trainingShed == null)
            return;

        if (false == isSuccess)
            return;

        if (trainingShed.OnBuildAll())
        {
            World world = World.Instance;
            long nowTicks = world.Clock.Ticks;
            var build_troop_com_dto = new TrainingShedBuildTroopCommandDto(trainingShed.Dto.Id,
                                                                 eEntityAssetId.NULL.ToString(), true);

            PlayerMissionBaseId missionId = UIMain.Instance.mission.TrainCompleteNow();
            if (missionId != PlayerMissionBaseId.NULL)
            {
                build_troop_com_dto.MissionId = missionId.ToString();
            }

            World.Instance.QueueCommand(build_troop_com_dto, nowTicks);
        }
    }

    public void OnBackClick(object sender)
    {
        Close();
    }

    public void Close()
    {
        SetActive(false);
        InputManager.Instance.SetUIModalLock(false);
        UIMain.Instance.gameObject.SetActive(true);
        trainingShed = null;
        InputManager.Instance.modeGUI.cacheUI = true;

        UIMain.Instance.Refresh();
    }

    /// <summary>
    /// Fires while a slot's remove button is held. It is ignored during a building switch and when
    /// the slot icon is hidden. Slot i matches paramData.TroopsList[i], the same order
    /// UpdateInProgressTroops uses to fill the icons.
    /// </summary>
    public void OnTroopRemoveClick(UIButton sender)
    {
        if (isFading)
            return;

        if (sender == null)
            return;

        if (sender.transform.parent.gameObject.activeSelf == false)
            return;
        MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_MoveItem);
        var icon = sender.transform.parent.GetComponent<UIUnitDeployedIcon>();
        if (icon != null)
        {
            TrainingShedParamData paramData = trainingShed.GetParamData();
            for (int i = 0; i < inProgressCount && i < paramData.TroopsList.Count; i++)
            {
                if (icon == inProgressTroops[i])
                {
                    var charId = paramData.TroopsList[i].Id;

                    // Passing false asks the shed to take one of this troop out of the queue. The
                    // server command is queued only when that local change succeeds, but the icons
                    // are redrawn either way.
                    bool ret = trainingShed.OnBuildTroops(World.Instance.Clock.Ticks, charId,
                        false);
                    if (ret)
                    {
                        var build_troop_com_dto = new TrainingShedBuildTroopCommandDto(trainingShed.Dto.Id,
                            charId.ToString(), false);
                        World.Instance.QueueCommand(build_troop_com_dto, World.Instance.Clock.Ticks);
                    }

                    UpdateInProgressTroops(paramData);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Tutorial mode hides every slot's remove button and the panel's info buttons. Leaving
    /// tutorial mode shows them again.
    /// </summary>
    public void SetTutorialMode(bool enable)
    {
        tutorialMode = enable;
        for (var i = 0; i < inProgressCount; i++)
        {
            var removeBtn = inProgressTroops[i].transform.FindChild("item_remove_btn").gameObject;
            var removeRepBtn = removeBtn.GetComponent<UIButton>();
            removeRepBtn.gameObject.SetActive(!enable);
        }

        troopsPanel.SetTutorialMode(enable);
    }

    public int GetTotalCapacity()
    {
        var total = World.Instance.ArmyFortCapacity;
        return total;
    }

    /// <summary>
    /// Adds this shed's queue, the troops already in inventory and the other queues. For example,
    /// 12 + 20 + 5 gives 37. If the param data is missing it logs an error and returns 0.
    /// </summary>
    public int GetTotalInTrainingQueue()
    {
        TrainingShedParamData pd = trainingShed.GetParamData();
        if (pd == null)
        {
            trainingShed.data.LogError("UIBuildTroops: Cannot get ParamData id:" + trainingShed.data.entity.Id);
            return 0;
        }
        var count = pd.CurrentQueueTroopsCapacity(GameData.Instance.data.CharacterData);
        var inventoryCount = trainingShed.data.GetInventoryTroopsCapacity();
        var total = count + inventoryCount + pd.OthersQueueTroopsCapacity();

        return total;
    }

    /// <summary>
    /// Rebuilds the whole screen from the shed's param data. It does nothing without a shed, and it
    /// logs and stops if the param data is missing.
    /// </summary>
    public void Refersh()
    {
        if (trainingShed == null)
            return;

        // The previous and next arrows only appear when more than one training building is
        // available.
        if (World.Instance.AvailableTrainingBuilingNum > 1)
        {
            preBuilding.SetActive(true);
            nextBuilding.SetActive(true);
        }
        else
        {
            preBuilding.SetActive(false);
            nextBuilding.SetActive(false);
        }

        TrainingShedParamData pd = trainingShed.GetParamData();
        if (pd == null)
        {
            trainingShed.data.LogError("UIBuildTroops: Cannot get ParamData id:" + trainingShed.data.entity.Id);
            return;
        }

        // Normally the title shows this shed's own queue against its maximum. In tutorial mode it
        // shows the combined training total instead.
        var count = pd.CurrentQueueTroopsCapacity(GameData.Instance.data.CharacterData);
        if (tutorialMode)
            count = GetTotalInTrainingQueue();

        var loc = GameData.Instance.data.Localization;
        var currMaxTroopsCapacity = pd.MaxTroopsCapacity();
        var tempStrTitle = string.Format(loc.Get(eLocalizationId.MSG_GEN_POPUP_TRAIN_TITLE),
                                         count, currMaxTroopsCapacity);
        title.SetText(tempStrTitle);

        var trainTotal = GetTotalInTrainingQueue();
        var capacity = GetTotalCapacity();
        var tempStrCurrTroopCount = string.Format(loc.Get(eLocalizationId.MSG_GEN_TOTAL_CAPACITY_AFTER_TRAIN),
                                                  trainTotal, capacity);

        // When anything is queued, the after-training capacity line is shown and the title moves
        // to x = -550. Otherwise the line is hidden and the title is centred at x = 0.
        if (count > 0)
        {
            titleDesc.transform.parent.gameObject.SetActive(true);
            titleDesc.SetText(tempStrCurrTroopCount);
            var localPos = title.transform.localPosition;
            localPos.x = -550;
            title.transform.localPosition = localPos;
        }
        else
        {
            titleDesc.transform.parent.gameObject.SetActive(false);
            var localPos = title.transform.localPosition;
            localPos.x = 0;
            title.transform.localPosition = localPos;
        }

        var armyTroops = trainingShed.data.GetInventoryTroopsCapacity();
        var armyMaxTroops = GetTotalCapacity();
        var tempStrTroopsInside = string.Format(loc.Get(eLocalizationId.MSG_GEN_ARMYFORT_TROOPS_INSIDE),
                                                armyTroops, armyMaxTroops);
        readyDesc.SetText(tempStrTroopsInside);

        UpdateInProgressTroops(pd);
        UpdateTimer();

        // For example, a count of 20 against a maximum of 20 marks the shed full. 40 inventory
        // troops against a capacity of 40 marks the fort full and shows the tip text below.
        var isCharFull = count >= currMaxTroopsCapacity;
        var isInventoryFull = armyTroops >= armyMaxTroops;

        troopsPanel.UpdateCharacter(isCharFull, isInventoryFull, count, currMaxTroopsCapacity);
        // In tutorial mode, a full queue locks the panel so further troop clicks are ignored.
        if (tutorialMode && isCharFull)
        {
            troopsPanel.SetTutorialLock();
        }

        if (isInventoryFull)
        {
            tipDesc.gameObject.SetActive(true);
            var strKey = eLocalizationId.MSG_GEN_TRAIN_ALL_ARMYFORT_FULL_INFO;
            var desc = loc.Get(strKey);
            tipDesc.SetText(desc);
        }
        else
        {
            tipDesc.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills up to inProgressCount icons from the queue in order and hides the unused ones. Each
    /// troop's level is looked up by its id's offset from CharactersFirst.
    /// </summary>
    public void UpdateInProgressTroops(TrainingShedParamData pd)
    {
        for (int i = 0; i < inProgressCount; i++)
        {
            if (i < pd.TroopsList.Count)
            {
                inProgressTroops[i].gameObject.SetActive(true);
                var troopLv =
                    Player.Instance.MapState.Dto.Inventory.ResearchState.TroopsLevel[(int)(pd.TroopsList[i].Id -
                                                                                           eEntityAssetIdEnums.
                                                                                               CharactersFirst)];
                inProgressTroops[i].SetChar(pd.TroopsList[i].Id, pd.TroopsList[i].Count, troopLv);
            }
            else
            {
                inProgressTroops[i].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Called from Refersh and on every OnUIUpdate. It starts each run with a 1 second update
    /// interval, which a boost can shorten.
    /// </summary>
    private void UpdateTimer()
    {
        var loc = GameData.Instance.data.Localization;
        uiUpdateInterval = 1.0f;

        var pd = trainingShed.GetParamData();
        TrainingShedParamData.Node firstData = pd.GetFirstData();

        {
            // Default layout for every tick: the total timer sits at x = 300 in white. The
            // fort-full branch below moves it to x = 0 and turns it red.
            var totalTroopText = totalTrainingTimerText.transform.localPosition;
            totalTroopText.x = 300;
            totalTrainingTimerText.transform.localPosition = totalTroopText;
            totalTrainingTimerText.SetSkinColor(UITextMeshShadow.SkinColor.White);
        }

        // Training counts as stopped when the queue has a first entry but FindEvent returns no
        // event for the shed.
        bool isTrainingStopped = (firstData != null) && (trainingShed.data.FindEvent() == null);
        if (firstData == null || isTrainingStopped)
        {
            firstTrooperTimerText.transform.parent.gameObject.SetActive(false);
            totalTrainingTimerText.gameObject.SetActive(true);
            if (isTrainingStopped)
            {
                totalTrainingTimerText.SetSkinColor(UITextMeshShadow.SkinColor.Red);
                totalTrainingTimerText.SetText(loc.Get(eLocalizationId.MSG_GEN_TRAINING_SLOT_STOPPED));
            }
            else
            {
                var invCount = trainingShed.data.GetInventoryTroopsCapacity();
                var total = GetTotalCapacity();
                if (invCount >= total)
                {
                    var totalTroopText = totalTrainingTimerText.transform.localPosition;
                    totalTroopText.x = 0;
                    totalTrainingTimerText.transform.localPosition = totalTroopText;

                    totalTrainingTimerText.SetSkinColor(UITextMeshShadow.SkinColor.Red);
                    totalTrainingTimerText.SetText(loc.Get(eLocalizationId.MSG_GEN_TRAIN_ALL_ARMYFORT_FULL));
                }
                else
                {
                    totalTrainingTimerText.gameObject.SetActive(false);
                }
            }
            buildAll.transform.parent.gameObject.SetActive(false);
            crystalAmount = 0;

            if(boostText.gameObject.activeSelf)
            {
                boostText.gameObject.SetActive(false);
            }

            return;
        }

        var firstTimerValue = trainingShed.GetFirstTroopTrainingTime(pd);


        if (!firstTrooperTimerTextGobCache.activeSelf)
            firstTrooperTimerTextGobCache.SetActive(true);
        if (!totalTrainingTimerTextGobCache.activeSelf)
            totalTrainingTimerTextGobCache.SetActive(true);

        var cachedFirstLeftTime =
            pd.GetFirstTroopTrainingLeftTime(World.Instance.Clock.Ticks);
        var cachedTotalLeftTime =
            pd.GetQueueTroopsTrainingLeftTime(World.Instance.Clock.Ticks, true);

        var boostMultiplier = pd.GetFirstTroopBoostMultiplier();
        // A boost speeds up refreshing in proportion. For example, a multiplier of 2 sets the
        // interval to 0.5 seconds.
        if(boostMultiplier > 1.0f) 
        {   
            boostText.gameObject.SetActive(true);
            boostText.SetText(loc.Get(eLocalizationId.MSG_GEN_PUNC_ASTERIX) + " " 
                                + loc.Get(eLocalizationId.MSG_GEN_BTN_BOOST) + " " + loc.Get(eLocalizationId.MSG_GEN_PUNC_ASTERIX));
            uiUpdateInterval = 1.0f/boostMultiplier;
        }
        else if(boostText.gameObject.activeSelf)
        {
            boostText.gameObject.SetActive(false);
        }

        var totalTimeSpan = TimeSpan.FromSeconds(cachedTotalLeftTime);
        var totalStrTime = StringUtils.FormatTimeString(totalTimeSpan, string.Empty);
        totalTrainingTimerText.SetText(totalStrTime);


        // The shown first-troop time is the remaining time multiplied by the boost, so 10 seconds
        // at 2x shows 20 seconds. The progress bar below uses the unscaled value.
        float remainingTime = cachedFirstLeftTime * boostMultiplier;

        TimeSpan firstTime = TimeSpan.FromSeconds( remainingTime );

        var firstStrTime = StringUtils.FormatTimeString(firstTime, string.Empty);
        firstTrooperTimerText.SetText(firstStrTime);

        // The bar runs from 0 to 100. With 30 seconds left of 120, it shows (1 - 0.25) * 100 = 75.
        firstTrooperTimerPB.value = (1.0f - Mathf.Clamp01(cachedFirstLeftTime / firstTimerValue)) * 100.0f;


        // The cost is based on the ticks of the whole queue's remaining time. The label turns to
        // not-enough when CanAdd rejects taking that many crystals away. If build-all is not
        // allowed, s_Disable replaces either state.
        crystalAmount = CrystalHelper.CalculateSpeedupCost(0, totalTimeSpan.Ticks);
        var state = UIResourceLabel.State.s_Normal;
        if (!trainingShed.data.CanAdd(eItemTypeId.ITY_CRYSTAL,
                                      -crystalAmount,
                                      Player.Instance.UserState.InventoryMax))
        {
            state = UIResourceLabel.State.s_NotEnoughtResource;
        }

        if (!tutorialMode)
        {
            if (!buildAllGobCache.activeSelf)
                buildAllGobCache.SetActive(true);
        }

        if (!IsBuildAllAllowed())
        {
            state = UIResourceLabel.State.s_Disable;
        }

        if (!tutorialMode)
        {
            buildAllResource.Set(eItemTypeId.ITY_CRYSTAL, crystalAmount, state);
        }
    }

    /// <summary>
    /// True when this queue plus other producing queues plus inventory stays within fort capacity.
    /// For example, 20 + 5 + 10 = 35 against 40 is allowed, while 26 + 5 + 10 = 41 is not.
    /// </summary>
    protected bool IsBuildAllAllowed()
    {
        TrainingShedParamData pd = trainingShed.GetParamData();
        int queue_count = pd.CurrentQueueTroopsCapacity(GameData.Instance.data.CharacterData) +
                          pd.OthersProducingTroopsCapacity() +
                          trainingShed.data.GetInventoryTroopsCapacity();
        int total = GetTotalCapacity();

        return queue_count <= total;
    }

    public override void OnUIUpdate()
    {
        base.OnUIUpdate();

        UpdateTimer();
    }
    /// <summary>
    /// Releases every remove button before switching buildings so held repeats stop. isFading
    /// blocks further clicks until the next Show.
    /// </summary>
    public void OnPreBuildingClick(UIButton sender)
    {
        if (isFading)
            return;

        isFading = true;
        for (int i = 0; i < inProgressCount; i++)
        {
            removeButtons[i].ForceOnUp();
        }
        UIMain.Instance.GoToNextTrainingBuilding(trainingShed, true);
    }

    /// <summary>
    /// Same as OnPreBuildingClick, except that it passes false as the direction flag.
    /// </summary>
    public void OnNextBuildingClick(UIButton sender)
    {
        if (isFading)
            return;

        isFading = true;
        for (int i = 0; i < inProgressCount; i++)
        {
            removeButtons[i].ForceOnUp();
        }
        UIMain.Instance.GoToNextTrainingBuilding(trainingShed, false);
    }
}
