/*
 * Loads either the player's own map, when the id is −1, or a recorded battle from the server.
 * OnBegin fades to black. OnFadeOut loads the Loader scene and fades in, which sets BeginLoad. The
 * next Update sends the request once, and the callback stores the DTOs and starts an additive
 * async load of "Main" or "Battle". Update polls that load until it is done. OnLevelLoadComplete
 * then sets up the players and the world and fades in. Finally, OnLevelLoadFadeInComplete removes
 * the loader and either pushes a BattleGameState to play the replay or pops back. Unsuccessful
 * responses go straight back to the main game.
 */
using UnityEngine;
using System;

using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class ReplayLoadGameState: GameState
{
    GameObject Loader;
    GetPlayerResponseDto PlayerDto;
    GetPlayerResponseDto AttackerDto;
    string PlayerId;
    bool BeginLoad;

    public ReplayLoadGameState(int replayId): base()
    {
        ReplayId = replayId;
        // The world mode is set right away so anything reacting during loading already sees replay
        // or normal mode. It is set again after the level has loaded.
        World.Instance.mode = (ReplayId == -1) ? World.eMode.NONE : World.eMode.REPLAY;
        BeginLoad = false;
    }

    int ReplayId {get;set;}
    byte[] Actions {get;set;}
    int Seed {get;set;}
    long BattleStartTicks {get;set;}
    int BattleEndFrame {get;set;} // used as timer

    public override void OnBegin()
    {
        UniversalLogger.LogInfo("ReplayLoadGameState OnBegin");
        GameStateManager.Instance.fader.FadeToBlack(OnFadeOut);
    }

    private void OnGetPlayerComplete(TelreVo.Ninja.Game.ServiceModel.Dtos.GetPlayerResponseDto dto)
    {
        // Clearing the callback means it runs once per request.
        Connection.Instance.OnGetPlayerComplete = null;
        PlayerDto = dto;
        if (dto.Status == OperationStatus.Success)
        {
            Loader = GameObject.FindGameObjectWithTag("Loader");
            // load main map scene for replay
            if (GameStateManager.Instance.async != null)
            {
                UniversalLogger.LogError("Failed to enter async load as there is already another in progress!");
            }
            else
            {
                GameStateManager.Instance.async = Application.LoadLevelAdditiveAsync("Main");
            }
        }
        else
        {
            // A locked or failed player map fetch goes straight back to the main game.
            if (dto.Status == OperationStatus.Locked)
            {
                UniversalLogger.LogInfo("Player state is locked");
            }
            else
            {
                UniversalLogger.LogInfo("Failed to load player map");
            }
            GameStateManager.Instance.LoadPvPTransition ("Main", new GamePlayGameState(), true);
        }
    }

    private void OnGetReplayComplete(TelreVo.Ninja.Game.ServiceModel.Dtos.GetReplayResponseDto dto)
    {
        Connection.Instance.OnGetReplayComplete = null;

        // ERROR scenes
        if (dto.Status != OperationStatus.Success)
        {
            UniversalLogger.LogInfo("Failed to load replay");
            GameStateManager.Instance.LoadPvPTransition ("Main", new GamePlayGameState(), true);
            return;
        }

        // base 64 decode
        Actions = System.Convert.FromBase64String(dto.Replay.Actions);
        Seed = dto.Replay.Seed;
        BattleStartTicks = dto.Replay.StartTicks;
        BattleEndFrame = dto.Replay.EndFrame;

        // defender
        ReplayPlayerStateDto defender = dto.Replay.Defender;
        // The defender's map is the world being attacked. The attacker, built below, becomes the
        // local player in OnLevelLoadComplete.
        PlayerDto = new GetPlayerResponseDto()
        {
            PlayerId = defender.PlayerId,
            World = defender.World,
            Inventory = defender.Inventory,
            Summary = defender.Summary
        };
        // attacker
        ReplayPlayerStateDto attacker = dto.Replay.Attacker;
        AttackerDto = new GetPlayerResponseDto()
        {
            PlayerId = attacker.PlayerId,
            World = attacker.World,
            Inventory = attacker.Inventory,
            Summary = attacker.Summary
        };

        Loader = GameObject.FindGameObjectWithTag("Loader");
        // Replays load the "Battle" scene; the player's own map loads "Main".
        if (ReplayId == -1)
        {
            if (GameStateManager.Instance.async != null)
            {
                UniversalLogger.LogError("Failed to enter async load as there is already another in progress!");
            }
            else
            {
                GameStateManager.Instance.async = Application.LoadLevelAdditiveAsync("Main");
            }
        }
        else
        {
            if (GameStateManager.Instance.async != null)
            {
                UniversalLogger.LogError("Failed to enter async load as there is already another in progress!");
            }
            else
            {
                GameStateManager.Instance.async = Application.LoadLevelAdditiveAsync("Battle");
            }
        }
    }

    public override void Update(float deltaT)
    {
        // The async handle is cleared after completion so the next load can start.
        if (GameStateManager.Instance.async != null && GameStateManager.Instance.async.isDone)
        {
            OnLevelLoadComplete();
            GameStateManager.Instance.async = null;
        }

        if (BeginLoad)
        {
			//ReplayId refers to battle id
			if (ReplayId == -1)
            {
                // grab Player Details, insert responseDto into OnGetPlayerComplete
                Connection.Instance.OnGetPlayerComplete = OnGetPlayerComplete;
                Connection.Instance.GetPlayerMap();
            }
            else
            {
                // grab Replay Details, insert responseDto into OnGetReplayComplete
                Connection.Instance.OnGetReplayComplete = OnGetReplayComplete;
                Connection.Instance.GetReplay(ReplayId);
            }
            // Cleared right after the request so it is issued only once.
            BeginLoad = false;
        }
    }

    public override void OnApplicationDidBecomeActive(string param, out bool cancelReboot)
    {
        cancelReboot = true;    // tell the application state manager not to restart during this state
    }

    private void OnLevelLoadComplete()
    {
		// For a replay, the attacker becomes the local player and the defender the remote one. The
		// world is then built from the defender's map.
		if (ReplayId == -1) {
			Player.Instance.InitializeFromServerLocal (PlayerDto);
		} else {
			Player.Instance.InitializeFromServerLocal (AttackerDto);
			Player.Instance.InitializeFromServerRemote (PlayerDto);
			UIBattleMain.Instance.SetReplayMode ();
		}

        World.Instance.mode = (ReplayId == -1) ? World.eMode.NONE : World.eMode.REPLAY;
        // The seed comes from the replay, so the simulation can follow the recorded battle from
        // the same start.
        World.Instance.InitializeFromServer(PlayerDto, Seed);
        Environment.Instance.SetPVPMode();
        GameStateManager.Instance.fader.FadeIn(OnLevelLoadFadeInComplete);
    }

    private void OnLevelLoadFadeInComplete()
    {
        World.Instance.PostInitialize();

        GameObject.Destroy(Loader);

        if (ReplayId != -1 )
        {
            // ReplayFlag is true only when actions were decoded.
            World.Instance.ReplayFlag = !(Actions == null);
            BattleGameState state = new BattleGameState(Actions,
                                                        false, 
                                                        eMapId.LBS_NULL, 
                                                        eMapModeId.LMT_NULL, 
                                                        BattleStartTicks, 
                                                        BattleEndFrame,
                                                        ReplayId);
            state.Preload();

            GameStateManager.Instance.Push(state, false);
        }
        else
        {
            // With the player's own map loaded, this state is simply removed.
            GameStateManager.Instance.Pop();
        }
    }

    public override void OnEnd()
    {
    }

    private void OnFadeOut()
    {
        Application.LoadLevel("Loader");
        // BeginLoad is set only once the fade-in ends, so the server request goes out after the
        // Loader scene is showing.
        GameStateManager.Instance.fader.FadeIn(() => BeginLoad = true);
    }
}
