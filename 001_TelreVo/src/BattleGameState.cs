/*
 * Runs one battle, live or replayed, as a game state. Preload sets up timers, UI and audio, and
 * OnBegin creates the battle input over a BattleActionBuffer. Each FixedUpdate call then advances
 * one or more fixed steps. Every step runs the preparation or battle phase, applies actions
 * through the input, simulates the world, increments the shared InputGame_Battle.FrameCounter and
 * checks for an end. Ending pops this state and pushes a result state that gets a copy of the
 * recorded actions.
 */
using System.IO;
using UnityEngine;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using System;
using JsonFx.Json;

public class BattleGameState : GameState
{
    /// <summary>
    /// Preparation lasts until its countdown runs out or a unit is deployed, and Battle covers the
    /// rest.
    /// </summary>
    enum eState
    {
        Preparation,
        Battle
    }

    /// <summary>
    /// These fixed durations, in seconds, are used only to rebuild the clocks when a replay is spun
    /// up. Live timers come from map data in Preload.
    /// </summary>
    private const float PreparationTime = 30f;
    private const float BattleTime = 180f;
    /// <summary>
    /// This is the number of seconds between keep-alive calls while the battle clock is untimed.
    /// </summary>
    private const float KeepAliveInterval = 180f;
    
    private InputGame_Battle input;
    /// <summary>
    /// A countdown of -1 means the phase has no time limit.
    /// </summary>
    private float PreparationCountdown = 0f;
    private float BattleCountdown = 0f;
    private float KeepAliveCountdown = 0f;
    private bool MusicOn = false;
    /// <summary>
    /// These are the clock ticks taken when the app lost focus. They are used on return to work out
    /// how much time to simulate.
    /// </summary>
    private long lostFocusTicks = 0;
    private int replayId = -1;
    private eState State = eState.Preparation;
    
    bool IsPVE = false;
    /// <summary>
    /// This flag is cleared once a pause request is sent, so the request goes out only once, and it
    /// is set back if the request fails. Replays never send.
    /// </summary>
    bool sendOnPause = true;

    public BattleGameState(byte[] actionBuffer, bool isPVE, eMapId mapId, eMapModeId mode, long startTicks=0, int endFrame = 0, int replayId = -1)
    {
        // A non-null buffer means playback of recorded actions. Null means a live battle that
        // records into a fresh buffer.
        IsReplay = !(null == actionBuffer);
        this.replayId = replayId;

        IsPVE = isPVE;
        this.Mode = mode;
        this.MapId = mapId;

        // This starts at normal speed and also resets Unity's time scale to 1.
        SetReplayMultiplier(1);
        EndBattleNow = false;
        IsInResultState = false;
        sendOnPause = true;

        ActionBuffer = new BattleActionBuffer(actionBuffer);
        if (IsReplay)
        {
            // Replays keep the recorded start ticks and stop at the recorded end frame instead of
            // reading the clock.
            BattleStartTicks = startTicks;
            BattleEndFrame = endFrame;
            sendOnPause = false;
        }
    }

    private BattleActionBuffer ActionBuffer { get; set; }

    private eMapModeId Mode { get; set; }
    private eMapId MapId { get; set; }
    public bool IsReplay { get; private set; }

    public long BattleStartTicks { get; private set; }
    public int BattleEndFrame { get; private set; }
    bool EndBattleNow { get; set; }

    /// <summary>
    /// This is the number of simulation steps each FixedUpdate call runs.
    /// </summary>
    public int ReplayMultiplier { get; private set; }

    bool IsInResultState = false;
	bool SpinningUp = false;

    /// <summary>
    /// Scans the recorded actions frame by frame for the first deploy, then rewinds the stream so
    /// playback starts from the beginning. For example, a select and a deploy both at frame 40
    /// return 40. It returns BattleEndFrame when no deploy is found.
    /// </summary>
    public int GetFirstDeployFrame()
    {
        for (int i = 0; i < BattleEndFrame; i++)
        {
            // GetNextAction returns None on frames without a record, and only select and deploy
            // are matched.
            var action = ActionBuffer.GetNextAction(i);
            switch (action)
            {
                case BattleActionType.SelectUnit:
                    eItemTypeId typeId;
                    int enumIndex;
                    ActionBuffer.ReadSelect(out typeId, out enumIndex);
                    // The same frame is read again: a deploy may follow it there, as
                    // ProcessActionBuffer reads every action of a frame.
                    i--;
                    break;
                case BattleActionType.Deploy:
                    ActionBuffer.ResetStream();
                    return i;
            }
        }

        // No deploys, buffer will be read at the conclusion of the battle.
        ActionBuffer.ResetStream();

        return BattleEndFrame;
    }

    public override void Preload()
    {
        State = eState.Preparation;

        if (!IsReplay)
        {
            // Live battles take their start time from the world clock now, and
            // BattleController.Initialize below receives it.
            BattleStartTicks = World.Instance.Clock.Ticks;
        
            if (!IsPVE)
            {
                GUIController.Instance.BattleLoot.SetPVP();
                GUIController.Instance.BattleLoot.NextMapBtn.evClick += OnNextMapClick;
            }
            else
            {
                GUIController.Instance.BattleLoot.SetPVE();
            }
        }
        else
        {
            GUIController.Instance.BattleLoot.SetReplay();
        }
        // The end button is subscribed in every mode. OnEnd removes both handlers, and removing a
        // next-map handler that was never added has no effect.
        GUIController.Instance.BattleLoot.EndBattleBtn.evClick += OnEndBattleClick;

        BattleController.Instance.Initialize(BattleStartTicks, IsPVE,this.Mode);

        // PvP uses the player base map's timings, and PvE uses the selected map.
        ProgressionData.LandFuncProperties mapFunc = GameData.Instance.data.ProgressionData.GetFunc(IsPVE ? MapId : eMapId.LBS_PLAYER_BASE_000, this.Mode);
        // A configured time of zero becomes -1, the untimed value that UpdatePreparation and
        // UpdateBattle test for.
        BattleCountdown = mapFunc.FightTimeSec == 0 ? -1f : mapFunc.FightTimeSec;
        PreparationCountdown = mapFunc.PrepTimeSec == 0 ? -1f : mapFunc.PrepTimeSec;
        if (PreparationCountdown == -1f)
        {
            GUIController.Instance.BattleLoot.SetTimer(-1f);
            // Keep-alive counting is armed here only when preparation is untimed.
            KeepAliveCountdown = KeepAliveInterval;
        }

        // AudioSource requires a call to Play() before Pause() to initialize for future Stop() commands to function properly.
        BattleController.Instance.audio.Play();
        BattleController.Instance.audio.Pause();

        MasterAudio.TriggerPlaylistClip("Bgm_FightPrep", true);
        World.Instance.mBuildingBoundary.Enable(true);
        World.Instance.mBuildingBoundary.UpdateBoundaryDisplay();

        World.Instance.Preload();

		foreach (var b in World.Instance.Buildings)
		{
			b.ShowAmmoBar(true);
		}
 
        // The stored value goes through bool.Parse, so it must read True or False in any letter
        // case. With no key, music defaults to on.
        if (PlayerPrefs.HasKey("music"))
        {
            var isOn = PlayerPrefs.GetString("music");
            MusicOn = bool.Parse(isOn);
        }
        else
        {
            MusicOn = true;
        }
       
    }

    public override void OnBegin()
    {
        base.OnBegin();
        // In replay the input reads recorded actions from ActionBuffer, and in a live battle it
        // writes new ones.
        input = new InputGame_Battle(ActionBuffer, IsReplay);
        input.init();

        InputManager inputManager = InputManager.Instance;
        if (inputManager != null)
        {
            inputManager.SetGamePlayMode();
            inputManager.SetEnable(true);
        }
        
        BattleController.Instance.OnUnitSelection = input.OnTapSelect;
        if (!IsReplay)
        {
            // Mission 8308: First unit should be auto-selected at the beginning of preparation battle.
            UIBattleMain.Instance.inventory.SelectFirstAvailable();
        }
        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.Initialize();
        }

        GuildFort guildFort = (GuildFort)World.Instance.FindEntityByAssetId(eEntityAssetId.BBS_GUILD_FORT);
        if (guildFort != null)
        {
            guildFort.SetGuildIcon(Player.Instance.MapState.Summary);
        }

        if (IsReplay)
        {
            // If the first deployment happens late, spin up the replay silently
            // to shortly before it and play back the rest as normal to buffer
            // music and sound effects.
            int firstDeployFrame = GetFirstDeployFrame();
            SpinupReplay(firstDeployFrame);
        }
    }

    /// <summary>
    /// Simulates silently up to three seconds before targetFrame, then rebuilds the clocks as if
    /// the time had passed normally.
    /// </summary>
    private void SpinupReplay(int targetFrame)
    {
        // This flag keeps PlayBattleBGM from starting music during the silent steps.
        SpinningUp = true;

        // With a 0.02 s fixed step, 3 / 0.02 gives 150 frames. A first deploy at frame 400
        // therefore runs 250 muted frames, and a deploy before frame 150 runs none.
        int frames = Mathf.Max(0, targetFrame - (int)(3.0f / Time.fixedDeltaTime));

        MasterAudio.MuteAllGroup(true);
        for (int i = 0; i < frames; ++i)
        {
            FixedUpdate(Time.fixedDeltaTime);
        }
        
        // At most three seconds of preparation are left before the deploy: frame 400 at 0.02 s
        // gives min(8, 3) = 3.
        PreparationCountdown = Mathf.Min(targetFrame * Time.fixedDeltaTime, 3.0f);
        
        // The battle clock is rebuilt only when the silent run went past the 30 s preparation,
        // which is 1500 frames at 0.02 s. A deploy at frame 2000 leaves 180 - (40 - 30) = 170
        // seconds.
        if (frames > PreparationTime / Time.fixedDeltaTime)
        {
            BattleCountdown = BattleTime - (targetFrame * Time.fixedDeltaTime - PreparationTime);
            // Preparation timer won't deplete, so it won't switch the state.
            State = eState.Preparation;
        }
        MasterAudio.MuteAllGroup(false);

        SpinningUp = false;
    }

    private void SendKeepAliveInterval()
    {
        InputManager.Instance.KeepAlive();
    }

    public override void OnEnd()
    {
        if (BattleController.Instance != null)
        {
            BattleController.Instance.SaveHeroHealthInfo();
        }
        World.Instance.MainCamera.SaveUserZoom();
        if (GUIController.Instance != null)
        {
            GUIController.Instance.BattleLoot.EndBattleBtn.evClick -= OnEndBattleClick;
            GUIController.Instance.BattleLoot.NextMapBtn.evClick -= OnNextMapClick;
        }
        // Releases the input capture. input stays null if OnBegin never ran.
        if (input != null)
            input.releaseCapture();
    }

    public override void Update(float deltaT)
    {
        // Once a result state is pushed, input updates stop.
        if (IsInResultState)
            return;

        InputManager inputMan = InputManager.Instance;
        if (inputMan != null)
        {
            inputMan.GameStateUpdate(deltaT);
        }

        input.OnUpdate(deltaT);
    }

    private void PlayBattleBGM()
    {
        // Battle music does not start when the player turned it off or during a silent replay
        // spin-up.
        if (!MusicOn || SpinningUp)
            return;
        MasterAudio.StopPlaylist();
        BattleController.Instance.audio.loop = true;
        BattleController.Instance.audio.Play();
    }

    private void UpdatePreparation(float dt)
    {
        // Untimed preparation ends only with the first deploy.
        if (PreparationCountdown == -1f)
        {
            if (InputGame_Battle.DeployCount > 0)
            {
                State = eState.Battle;
                PlayBattleBGM();
                GUIController.Instance.BattleLoot.SetBattleConfiguration(IsReplay);
                World.Instance.mBuildingBoundary.Enable(false);
                InputManager.Instance.modeGUI.cacheUI = true;

                // An untimed battle shows the no-limit timer, while a timed battle's countdown is
                // shown by UpdateBattle.
                if (BattleCountdown == -1f)
                    GUIController.Instance.BattleLoot.SetTimer(-1f);

                // Hide ammo bars
                foreach (var b in World.Instance.Buildings)
                {
                    b.ShowAmmoBar(false);
                }
            }
        }
        else
        {
            PreparationCountdown -= dt;
            // Preparation ends on timeout or on the first deploy, whichever comes first. The
            // countdown is clamped to 0 so both timers display zero.
            if (PreparationCountdown <= 0f || InputGame_Battle.DeployCount > 0)
            {
                PreparationCountdown = 0f;
                State = eState.Battle;
                PlayBattleBGM();
                GUIController.Instance.BattleLoot.SetBattleConfiguration(IsReplay);
                World.Instance.mBuildingBoundary.Enable(false);
                InputManager.Instance.modeGUI.cacheUI = true;

                // Hide ammo bars
                foreach (var b in World.Instance.Buildings)
                {
                    b.ShowAmmoBar(false);
                }
            }
            GUIController.Instance.BattleLoot.SetTimer(PreparationCountdown);
            GUIController.Instance.BattleLoot.SetBigTimer(PreparationCountdown);
        }
    }

    /// <summary>
    /// This can be reached from several paths in the same step: the win or loss check, countdown
    /// expiry or the replay end frame. The IsInResultState flag makes every later call return at
    /// once.
    /// </summary>
    public void SwitchToResultState()
    {
        UniversalLogger.LogInfo("SWITCH TO RESULT STATE " + IsInResultState);
        if (IsInResultState) {
            return;
        }
        // This re-shows the camera, which background catch-up hides while it simulates.
        World.Instance.MainCamera.gameObject.SetActive(true);
        IsInResultState = true;
        BattleController.Instance.audio.Stop();
        SetReplayMultiplier(1);
        // The battle state is popped before the result state is pushed, and each result state gets
        // its bytes from GetBuffer.
        GameStateManager.Instance.Pop();
        if (IsReplay)
        {
            BattleController.Instance.Result.OnBattleEnd(false);
            GameStateManager.Instance.Push(new ReplayResultGameState(ActionBuffer.GetBuffer(), BattleController.Instance.Result, replayId), false);
        }
        else
        {
            if (World.Instance.mode == World.eMode.PVP)
            {
                // On this path only PvP results are stamped with the current frame, whereas
                // Surrender stamps both modes.
                BattleController.Instance.Result.BattleEndFrame = InputGame_Battle.FrameCounter;

                BattleController.Instance.Result.OnBattleEnd(false);
                GameStateManager.Instance.Push(new PvPResultGameState(ActionBuffer.GetBuffer(), BattleController.Instance.Result), false);
            }
            else
            {
                BattleController.Instance.Result.OnBattleEnd(true);
                GameStateManager.Instance.Push(new PvEResultGameState(ActionBuffer.GetBuffer(), BattleController.Instance.Result), false);
            }
        }
    }

    public override void OnApplicationWillResignActive(string param)
    {
        World.Instance.Clock.Update();
        // Ticks are taken after refreshing the clock, so background time is measured from this
        // moment.
        lostFocusTicks = World.Instance.Clock.Ticks;

        // Only a live battle past preparation is saved, and not when param is "alert".
        if (State == eState.Battle && "alert" != param && sendOnPause && !IsReplay)
        {
            // The end-of-battle record is stored in preferences before any server call, so it
            // exists even if the pause request fails.
            EndBattle endBattle = CreateAndSaveEndBattle();

            if (World.Instance.mode == World.eMode.PVP && sendOnPause)
            {
                // The flag is cleared before sending so that another focus loss does not send
                // again, and the error handler sets it back.
                sendOnPause = false;

                PauseBattle pauseBattle = new PauseBattle();
                pauseBattle.BattleState = endBattle;
                Connection.Instance.Server.PauseBattle(pauseBattle, null,
                (ErrorResponse ErrorResponse) =>
                {
                    // silently fail
                    sendOnPause = true;
                    return true;
                });
            }
                        
            InputManager.Instance.blockPromptActive = true;
        }
    }

    public override void OnApplicationDidBecomeActive(string param, out bool cancelReboot)
    {
        World.Instance.Clock.Update();
        long currentTicks = World.Instance.Clock.Ticks;

        // A clock that moved backwards gives no catch-up and lets the reboot go ahead.
        if (currentTicks < lostFocusTicks)
        {
            cancelReboot = false;
            return;
        }

        if (IsReplay)
        {
            cancelReboot = false;
            return;
        }

        // From here on the reboot is cancelled and the missed time is simulated instead.
        cancelReboot = true;

        long inBackgroundTicks = currentTicks - lostFocusTicks;
        long FIXED_TIME_STEP = TimeSpan.FromSeconds(Time.fixedDeltaTime).Ticks;

        // Catch-up is capped at one minute. At 0.02 s per step, 10 s away runs 500 FixedUpdate
        // calls, and 5 minutes away runs 3000 calls and then switches to the result state.
        bool TimeExceedsOneMinute = false;
        if (TimeSpan.FromTicks(inBackgroundTicks).TotalMinutes > 1)
        {
            inBackgroundTicks = TimeSpan.FromMinutes(1).Ticks;
            TimeExceedsOneMinute = true;
        }

        MasterAudio.MuteAllGroup(true);
        //hide the camera during calibration
        World.Instance.MainCamera.gameObject.SetActive(false);

        while (inBackgroundTicks > 0)
        {
            FixedUpdate(Time.fixedDeltaTime);
            // The loop stops as soon as the battle ends during catch-up.
            if (IsInResultState)
            {
                break;
            }
            inBackgroundTicks -= FIXED_TIME_STEP;
        }
        MasterAudio.MuteAllGroup(false);
        World.Instance.MainCamera.gameObject.SetActive(true);

        if (!IsInResultState && TimeExceedsOneMinute)
        {
            SwitchToResultState();
        }
    }

    private void UpdateBattle(float dt)
    {
        // Win or loss is checked first, but the countdown below still runs in the same step, and a
        // second SwitchToResultState call returns at once.
        if(BattleController.Instance.CheckWin() || BattleController.Instance.CheckLose())
        {
            SwitchToResultState();
        }

        if (BattleCountdown > -1)
        {
            BattleCountdown -= dt;
            GUIController.Instance.BattleLoot.SetTimer(BattleCountdown);
            if (BattleCountdown <= 0)
            {
                SwitchToResultState();
            }
        }
        else if (BattleCountdown == -1)
        {
            // With no battle time limit, a keep-alive goes out every 180 seconds of battle.
            KeepAliveCountdown -= dt;
            if (KeepAliveCountdown <= 0f)
            {
                SendKeepAliveInterval();
                KeepAliveCountdown = KeepAliveInterval;
            }
        }
    }

    public override void FixedUpdate(float deltaT)
    {
        if (IsInResultState) {
            return;
        }
        // Each call runs ReplayMultiplier full steps, so a multiplier of 4 advances four frames
        // per fixed update.
        for (int replayIndex = 0; replayIndex < ReplayMultiplier; replayIndex++)
        {
            switch (State)
            {
                case eState.Preparation:
                    UpdatePreparation(deltaT);
                    break;
                case eState.Battle:
                    UpdateBattle(deltaT);
                    break;
            }

            base.FixedUpdate(deltaT);
            input.FixedUpdate(deltaT);

            // Synchronized input handling after all FixedUpdates in the step. 
            input.ProcessActionBuffer();
            World.Instance.SimulationUpdate(deltaT);

            // FrameCounter is incremented after the world step and before CheckEndBattle, so the
            // end check sees the number of frames completed.
            InputGame_Battle.FrameCounter++;
            CheckEndBattle();
        }
    }

    /// <summary>
    /// Values of zero or below fall back to 1. Both Unity's time scale and the number of steps per
    /// FixedUpdate call are set to the multiplier.
    /// </summary>
    public void SetReplayMultiplier(int multiplier)
    {
        if (multiplier <= 0)
        {
            multiplier = 1;
        }
        ReplayMultiplier = multiplier;
        Time.timeScale = multiplier;
    }

    private void OnNextMapClick(UIButton btn)
    {
        eItemTypeId currencyType;
        int amount;

        int treeLevel = WorldDtoHelper.TreeOfLifeLevel(Player.Instance.UserState.Dto.World);
        if (GameData.Instance.data.ProgressionData.GetMatchCost(treeLevel, out currencyType, out amount))
        {
            // The handler is removed before the purchase check so another click cannot start a
            // second check. A level with no match cost leaves the button active and does nothing.
            btn.evClick -= OnNextMapClick;
            UIBattleMain.Instance.purchaser.Check(currencyType, amount, OnMatchCostCheck);
        }
    }

    private void OnMatchCostCheck(bool isSuccess)
    {
        if (!isSuccess)
            return;

        eItemTypeId currencyType;
        int amount;
        // The cost is looked up again because the purchase callback receives only a success flag.
        int treeLevel = WorldDtoHelper.TreeOfLifeLevel(Player.Instance.UserState.Dto.World);
        GameData.Instance.data.ProgressionData.GetMatchCost(treeLevel, out currencyType, out amount);

        var inventory = Player.Instance.UserState.InventoryMax;

        // The cost is deducted by adding its negative amount.
        InventoryHelper.Add(Player.Instance.UserState.Dto.Id, Player.Instance.UserState.Dto.Inventory, inventory, currencyType, -amount, "BattleGameState_OnMatchCostCheck", false, string.Empty, string.Empty);
        // This starts a new live PvP battle with a null buffer, no map and no mode.
        GameStateManager.Instance.LoadPvPTransition("Battle", new BattleGameState(null, false, eMapId.LBS_NULL, eMapModeId.LMT_NULL), false, string.Empty);
    }

    private void ConfirmBattleEnd()
    {
        // The request is acted on at the end of the next simulation step, in CheckEndBattle,
        // rather than inside the UI callback.
        EndBattleNow = true;
    }

    private void CheckEndBattle()
    {
        // Replays end by themselves at the recorded end frame: with BattleEndFrame 9000, the step
        // that brings FrameCounter to 9000 ends it.
        if (IsReplay && InputGame_Battle.FrameCounter >= BattleEndFrame)
        {
            SwitchToResultState();
            return;
        }

        if (!EndBattleNow)
        {
            return;
        }

        // Leaving a replay early goes through the replay transition instead of a result screen.
        if (IsReplay)
        {
            SetReplayMultiplier(1);
            GameStateManager.Instance.LoadReplayTransition(-1);
        }
        else
        {
            // A live battle that is already fighting ends as a surrender with results, while
            // ending during preparation cancels the match.
            if (State == eState.Battle)
            {
                Surrender();
            }
            else
            {
                EndBattle();
            }
        }
    }

    private void CancelBattleEnd() {}

    private void OnEndBattleClick(UIButton btn)
    {
        if (IsReplay)
        {
            ConfirmBattleEnd();
        }
        else
        {
            // The confirmation text depends on the phase, and without a popup the end is confirmed
            // at once.
            if (GUIController.Instance.ModalPopup != null)
            {
                string title, message;
                if (State == eState.Battle)
                {
                    title = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_SURRENDER_POPUP_TITLE);
                    message = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_SURRENDER_POPUP_TEXT);
                }
                else
                {
                    title = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_END_BATTLE_POPUP_TITLE);
                    message = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_END_BATTLE_POPUP_TEXT);
                }
                GUIController.Instance.ModalPopup.Open(title, message, ConfirmBattleEnd, CancelBattleEnd);
            }
            else
            {
                ConfirmBattleEnd();
            }
        }
    }

    private void OnSurrenderClick(UIButton btn)
    {
    }

    private void EndBattle()
    {
        SetReplayMultiplier(1);

        Preferences.Instance.Delete(Preferences.ePreferences.battleState);
        // The saved battle state is dropped and the server is told to cancel against this
        // opponent, with no response awaited.
        Connection.Instance.Server.CancelBattle(new CancelBattle()
        {
            OpponentId = Player.Instance.MapState.Dto.Id
        }, null);

        GameStateManager.Instance.LoadPvPTransition("Main", new GamePlayGameState(), true, string.Empty);
    }

    /// <summary>
    /// Follows the same flow as SwitchToResultState for a live battle, but the end frame is stamped
    /// for both PvP and PvE and the camera is left alone.
    /// </summary>
    private void Surrender()
    {
        UniversalLogger.LogInfo("SURRENDER SWITCH TO RESULT STATE " + IsInResultState);
        if (IsInResultState) {
            return;
        }
        IsInResultState = true;
        SetReplayMultiplier(1);
        BattleController.Instance.audio.Stop();
        GameStateManager.Instance.Pop();

        BattleController.Instance.Result.BattleEndFrame = InputGame_Battle.FrameCounter;
        if (World.Instance.mode == World.eMode.PVP)
        {
            BattleController.Instance.Result.OnBattleEnd(false);
            GameStateManager.Instance.Push(new PvPResultGameState(ActionBuffer.GetBuffer(), BattleController.Instance.Result), false);
        }
        else
        {
            BattleController.Instance.Result.OnBattleEnd(true);
            GameStateManager.Instance.Push(new PvEResultGameState(ActionBuffer.GetBuffer(), BattleController.Instance.Result), false);
        }
    }

    /// <summary>
    /// Stamps the current frame, builds the PvE or PvP end-battle record from a copy of the action
    /// buffer, and stores it as JSON under the battleState preference that EndBattle deletes.
    /// </summary>
    EndBattle CreateAndSaveEndBattle()
    {
        BattleController.Instance.Result.BattleEndFrame = InputGame_Battle.FrameCounter;

        EndBattle endBattle = IsPVE ? 
            PvEResultGameState.CreateEndBattle(ActionBuffer.GetBuffer(), BattleController.Instance.Result) : 	
            PvPResultGameState.CreateEndBattle(ActionBuffer.GetBuffer(), BattleController.Instance.Result);
        Preferences.Instance.Set(Preferences.ePreferences.battleState, JsonWriter.Serialize(endBattle));
        return endBattle;
    }

    /// <summary>
    /// Calls to this method and to DebugLoadReplay are compiled only when DEBUG_REPLAY is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_REPLAY")]
    void DebugSaveReplay()
    {
        // Only live battles are written out.
        if(!IsReplay)
            File.WriteAllBytes("replay.bin", ActionBuffer.GetBuffer());
    }

    [System.Diagnostics.Conditional("DEBUG_REPLAY")]
    void DebugLoadReplay(ref byte[] buffer)
    {
        if (File.Exists("replay.bin"))
        {
            // The file is deleted after loading, so a saved replay is picked up once.
            buffer = File.ReadAllBytes("replay.bin");
            File.Delete("replay.bin");
        }
    }
}
