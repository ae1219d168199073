/*
 * Shows the end screen of a watched replay. The constructor sets the result panel to replay mode
 * with the replay id, hooks the OK button and plays win or lose music from the star count. Update
 * then hides the local player's characters one at a time, with at least 0.05 s between hidden
 * characters, and keeps forwarding frame time to input. Pressing OK goes straight back to the main
 * scene, with no server exchange.
 */
using System;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class ReplayResultGameState : GameState
{
    const float despawnInterval = 0.05f; // 20 teardown per second
    bool responseOK;
    bool userOK;
    float despawnCounter;
    int despawnIndex;
    int numStars;

    public ReplayResultGameState(byte[] actions, BattleResult result, int replayId)
    {
        numStars = result.Stars;
        // The handler is removed before being added, so a reused result panel has only one
        // subscription.
        UIBattleMain.Instance.replayResult.ok.evClick -= OnOK;
        UIBattleMain.Instance.replayResult.ok.evClick += OnOK;
        UIBattleMain.Instance.replayResult.replayId = replayId;
        UIBattleMain.Instance.SetReplayResultMode( result );

        responseOK = false;
        userOK = false;

        PlayResultMusic();

        despawnIndex = 0;
        despawnCounter = 0;
    }

    private void PlayResultMusic()
    {
        if( numStars > 0 )
        {
            MasterAudio.TriggerPlaylistClip( "Bgm_FightWin" );
        }
        else
        {
            MasterAudio.TriggerPlaylistClip("Bgm_FightLose" );
        }
    }

    private void OnOK( object sender )
    {
        GameStateManager.Instance.LoadPvPTransition ("Main", new GamePlayGameState(), true);
    }

    public override void Update(float deltaT)
    {
        base.Update(deltaT);

        int id = Player.Instance.GetPlayerBattleId(Player.Instance.UserState);
        // Characters that are not the local player's are skipped without resetting the counter, so
        // only hidden characters are paced.
        if (despawnCounter >= despawnInterval && despawnIndex < World.Instance.Characters.Count)
        {
            CharacterEntity e = World.Instance.Characters[despawnIndex++];
            if( e.OwnerId == id )
            {
                e.gameObject.SetActive(false);
                if( eEntityAssetIdEnums.IsHeroes(e.assetId))
                {
                    e.Representation.SpawnVfx(GameData.Instance.vfxResource.DefaultGuardianDie, false);
                }
                else
                {
                    e.Representation.SpawnVfx(GameData.Instance.vfxResource.DefaultDie, false);
                }
                despawnCounter = 0;
            }
        }
        despawnCounter += deltaT;

        InputManager manager = InputManager.Instance;
        if (manager!= null )
        {
            manager.GameStateUpdate(deltaT);
        }
    }

    public override void OnBegin()
    {
        UniversalLogger.LogInfo("PvPResultGameState OnBegin");
        base.OnBegin();
        InputManager.Instance.modeCamera.locked = true;
        InputManager.Instance.modeGame.locked = true;
        InputManager.Instance.blockPromptActive = false;
    }
}
