/*
 * Runs the main play session once the world has loaded: Preload readies the world and refreshes UI
 * counters before the state starts, OnBegin switches input to play mode and runs the login-time
 * checks, and Update ticks input and the world each frame. About every 25 seconds Update also
 * forces a generation-0 collection and starts an asset unload, skipping a round while the last
 * unload is still running. When the app loses focus the state flushes queued world commands and
 * records the time. When the app comes back, it asks the manager to skip the reboot if it was away
 * five minutes or less. OnEnd saves the camera zoom and flushes commands before the world is torn
 * down.
 */
using System;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Extensions;
using UnityEngine;

public class GamePlayGameState : GameState
{
    /// <summary>
    /// Seconds of accumulated frame time between asset-unload attempts in Update.
    /// </summary>
    const float ResourceRecoveryInterval = 25.0f;
    float ResourceRecoveryTimer;
    /// <summary>
    /// Handle to the last Resources.UnloadUnusedAssets call; Update checks isDone on it so two
    /// unloads never overlap.
    /// </summary>
    AsyncOperation ResourceRecoveryOperation;
    /// <summary>
    /// UTC tick count stamped when the app resigns active; OnApplicationDidBecomeActive measures
    /// the time away from it.
    /// </summary>
    long LostFocusTicks;

    public GamePlayGameState()
    {
    }

    /// <summary>
    /// LoginGameState calls this before its final fade, ahead of OnBegin, so world and UI data are
    /// ready when play starts.
    /// </summary>
    public override void Preload()
    {
        UniversalLogger.LogInfo("Preloading world");

        World.Instance.Preload();
        UIMain.Instance.CheckNewlyUnlockedItems();
        UIMain.Instance.UpdateAchievementCount();
    }

    public override void OnBegin()
    {
        base.OnBegin();

        InputManager input = InputManager.Instance;
        if (input != null)
        {
            input.SetGamePlayMode();
            input.SetEnable(true);

            // Turns on UI caching for the GUI input mode, then refreshes that mode.
            input.modeGUI.cacheUI = true;
            input.modeGUI.Refresh();
        }

        // While the tutorial is active it is initialized instead; the push tag,
        // remote-notification registration and badge reset happen only outside the tutorial and
        // only on iOS.
        if (TutorialController.Instance != null)
        {
            TutorialController.Instance.Initialize();            
        }
        else
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                PushNotificationsIOS.setStringTag("PID", Player.Instance.UserState.Dto.Id);
                UniversalLogger.LogInfo("Setting push notification tag " + Player.Instance.UserState.Dto.Id);
                PushNotificationsIOS.registerForRemoteNotifications();
                EtceteraBinding.setBadgeCount(0);
            }
        }

        Player.Instance.UserState.CheckUnlockedTitles();
        UIMain.Instance.CheckLoginBonus();
        UIMain.Instance.mission.RefreshAll();

        CheckNewRaids();
        UIMain.Instance.shop.PopupNewAOIItem();
    }

    /// <summary>
    /// Shows the attacked-by popup when any battle log entry is newer than the stored check time.
    /// The first newer entry in log order is stored as the new check time and the loop stops there;
    /// e.g. stored 50 with entries 100 then 200 stores 100.
    /// </summary>
    private void CheckNewRaids()
    {
        long lastBattleLogCheckTime = 0L;

        // If we're still in the tutorial, don't check for new raids.
        if (TutorialController.Instance != null)
        {
            return;
        }

        // Find out the last known battle check time.
        string battleLogCheckTime = Preferences.Instance.GetSet(Preferences.ePreferences.lastBattleLogCheckTime, "0");
        // An empty stored value leaves the check time at 0, so every logged attack counts as new;
        // a non-numeric value makes Int64.Parse throw.
        if (!String.IsNullOrEmpty(battleLogCheckTime))
        {
            lastBattleLogCheckTime = Int64.Parse(battleLogCheckTime);
        }

        // Find out whether we have any raids
        bool foundNewBattleInfo = false;
        foreach (AttackInfoDto battleInfo in Player.Instance.UserState.BattleLog)
        {
            if (battleInfo.TimeOfAttackTicks > lastBattleLogCheckTime)
            {
                foundNewBattleInfo = true;
                Preferences.Instance.Set(Preferences.ePreferences.lastBattleLogCheckTime, battleInfo.TimeOfAttackTicks.ToString());
                break;
            }
        }

        if (foundNewBattleInfo)
        {
            string title = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_POPUP_TITLE_ATTACKED_BY);
            string message = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_POPUP_CAPTION);
            // Confirming the popup opens the battle log through ShowBattleLog.
            GUIController.Instance.ModalPopup.Open(title, message, ShowBattleLog);
        }
    }

    private void ShowBattleLog()
    {
        UIMain.Instance.OnBattleLogClick(null);
    }

    public override void Update(float deltaT)
    {	
        InputManager input = InputManager.Instance;
        if (input != null)
        {
            input.GameStateUpdate(deltaT);
        }
        World.Instance.TickUpdate(deltaT);

        // The timer is reset in both branches, so a busy unload delays the next attempt by a full
        // interval rather than retrying on the next frame.
        if (ResourceRecoveryTimer > ResourceRecoveryInterval)
        {
            if (null != ResourceRecoveryOperation 
                && !ResourceRecoveryOperation.isDone)
            {
                // if previous async operation is not complete, reset timer and skip this round
                ResourceRecoveryTimer = 0f;
            }
            else // either first time or previous async operation is complete
            {
                // initialize timer
                ResourceRecoveryTimer = 0f;

                // blocking GC
                System.GC.Collect(0);

                // free up unused objects
                ResourceRecoveryOperation = Resources.UnloadUnusedAssets();
            }
        }
        // The timer advances after the check, so the first attempt comes on the frame after the
        // total first exceeds 25 seconds.
        ResourceRecoveryTimer += Time.deltaTime;
    }

    public override void OnApplicationDidBecomeActive(string param, out bool cancelReboot)
    {
        long ticks = DateTime.UtcNow.Ticks;
        // If the current time is before the stamp, the gap cannot be measured and the reboot is
        // not cancelled.
        if (ticks < LostFocusTicks)
        {
            cancelReboot = false;
            return;
        }

        TimeSpan span = new TimeSpan(ticks - LostFocusTicks);
        // If the app never resigned, LostFocusTicks is 0 and the span is huge, so the reboot goes
        // ahead; 3 minutes away gives TotalMinutes 3 and cancels it.
        if (span.TotalMinutes > 5)
        {
            cancelReboot = false;
            return;
        }

        cancelReboot = true;
    }

    public override void OnApplicationWillResignActive(string param)
    {
        base.OnApplicationWillResignActive(param);

        if (World.Instance != null)
        {
            // Flushes queued world commands, with true, before the app may be suspended.
            World.Instance.FlushCommands(true);
        }

        Notifier.Update();
        // Stamped last, after the flush and the notifier update.
        LostFocusTicks = DateTime.UtcNow.Ticks;
    }

    public override void OnEnd()
    {
        if (World.Instance != null)
        {
            World.Instance.MainCamera.SaveUserZoom();

            UniversalLogger.LogInfo("Flushing commands before world is destroyed");
            // Commands are flushed only outside the tutorial.
            if ( null == TutorialController.Instance)
            {
                World.Instance.FlushCommands(true);
            }
        }
    }
}
