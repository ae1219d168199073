/*
 * Ends a live PvP battle. It builds the EndBattle record and saves it as JSON in Preferences
 * before anything else, then applies the reward pack locally and shows the result screen. Each
 * Update hides one of the attacker's remaining characters on a short timer. It also runs a
 * ping-then-send sequence: the result is sent to the server only after a health-check ping calls
 * back, and pings repeat every 5 s until that happens. The player goes back to the main scene only
 * after both the player's OK and a successful server response, in either order. That transition
 * also deletes the saved record; a failed response leads to the error state instead.
 */
using System;
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Net;

public class PvPResultGameState : GameState
{
    private const float despawnInterval = 0.05f; // 20 teardown per second
    private const float pingInterval = 5f; // ping every 5s
    private EndBattle battle;
    private bool responseOK;
    private bool userOK;
    private float despawnCounter;
    private int despawnIndex;
    private bool sendResult;
    private bool sendPing;
    private bool sentResult;
    private float pingCounter;

    public PvPResultGameState(byte[] actions, BattleResult result)
    {
        battle = CreateEndBattle(actions, result);
        // Saved before rewards are applied or the server is contacted, so the battle result is on
        // disk until a successful exchange deletes it.
        Preferences.Instance.Set (Preferences.ePreferences.battleState, JsonFx.Json.JsonWriter.Serialize (battle));

        PlayerDto playerDto = Player.Instance.UserState.Dto;

        // evaluate rewards
        List<RewardPackItem> rewards = PlayerDtoHelper.AddRewardPack(playerDto, playerDto.Inventory, eMapId.LBS_PLAYER_BASE_000, eMapModeId.LMT_NULL, result.Stars, GameData.Instance.data);

        // Removing the handler before adding it keeps a single subscription when this screen is
        // reused for another battle.
        UIBattleMain.Instance.battleResult.ok.evClick -= OnOK;
        UIBattleMain.Instance.battleResult.ok.evClick += OnOK;
        UIBattleMain.Instance.SetBattleResultMode(result, rewards);
        
        responseOK = false;
        userOK = false;
        
        PlayResultMusic();

        despawnIndex = 0;
        despawnCounter = 0;
        
        sendResult = false;
		sentResult = false;
        // The first Update sends a ping straight away. pingCounter then measures the 5 s wait
        // before another ping if no callback has arrived.
        sendPing = true;
        pingCounter = pingInterval;
    }

    /// <summary>
    /// Static, so the same record can be built without entering this state.
    /// </summary>
    public static EndBattle CreateEndBattle(byte[] actions, BattleResult result)
    {
        EndBattle battle = new EndBattle();
        battle.Version = GameDataCommon.Version; 
        battle.LastUpdateTicks = World.Instance.Clock.Ticks;
        battle.Seed = World.Instance.SimulationRand.Seed;
        battle.Actions = Convert.ToBase64String (actions);

        // buildings
        battle.DeployInfos = result.DeployInfos;
        battle.DamagedBuildings = new List<DamagedBuildingInfoDto>(result.DamagedBuildings);
        battle.DamagedBuildings.AddRange(result.DestroyedBarriers);
        // A building whose Health equals HealthRemain was left untouched and is dropped. Null
        // entries are kept.
        battle.DamagedBuildings.RemoveAll(b=> b != null && b.Health == b.HealthRemain); // don't include if health = health remain

        // characters
        battle.DestroyedCharacters = result.DestroyedCharacters;

        // traps
        battle.RemovedTraps = result.RemovedTraps;

        // loots
        battle.GoldDustTaken = result.DefenderLostGoldDustInt;
        battle.EssenceTaken = result.DefenderLostEssenceInt;
        battle.RainbowEssenceTaken = result.DefenderLostREssenceInt;
        battle.GoldDustAvailable = result.AvailGoldDust;
        battle.EssenceAvailable = result.AvailEssence;
        battle.RainbowEssenceAvailable = result.AvailREssence;
        battle.GoldDustGained = result.StolenGoldDustInt;
        battle.EssenceGained = result.StolenEssenceInt;
        battle.RainbowEssenceGained = result.StolenREssenceInt;

        battle.PerDestroyed = result.GetWorldPercentageDestroyed();
        battle.XPOnDestroyed = result.XPOnDestroyed;
        battle.OpponentId = Player.Instance.MapState.Dto.Id;
        battle.BattleStartTime = result.BattleStartTime;
        battle.BattleEndFrame = result.BattleEndFrame;

        // stars
        battle.NumStars = result.Stars;
		battle.PvEMapMode = eMapModeId.LMT_NULL.ToString ();	// for generic battle pass, always send LMT_NULL
		
		// hero info
		battle.AttackerHeroInfo = result.AttackerHeroInfo;
		battle.OpponentHeroInfo = result.OpponentHeroInfo;
		
		// troops damage info
		battle.AttackerGuildTroopsDamageInfo = result.AttackerGuildTroopsDamageInfo;
		battle.OpponentGuildTroopsDamageInfo = result.OpponentGuildTroopsDamageInfo;
		
		// ammo info
		battle.AmmoInfos = result.GetAmmoInfos();

        return battle;
    }

    private void PlayResultMusic()
    {
        if( battle.NumStars > 0 )
        {
            MasterAudio.TriggerPlaylistClip( "Bgm_FightWin" );
        }
        else
        {
            MasterAudio.TriggerPlaylistClip ("Bgm_FightLose" );
        }
    }

    /// <summary>
    /// Matches the check in OnEndBattleResponse, so whichever of the two events comes second
    /// performs the transition.
    /// </summary>
    private void OnOK( object sender )
    {
        userOK = true;
        if (responseOK && userOK) 
        {
            Preferences.Instance.Delete(Preferences.ePreferences.battleState);
            GameStateManager.Instance.LoadPvPTransition ("Main", new GamePlayGameState(), true);
        }
    }

    void SendResult()
    {
		sentResult = true;
        Connection.Instance.Server.EndBattle( battle, OnEndBattleResponse, null);
    }

    public override void Update(float deltaT)
    {
        base.Update(deltaT);

        int id = Player.Instance.GetPlayerBattleId(Player.Instance.UserState);
        // Checks one character per pass once 0.05 s have passed. The counter is reset only when
        // one of the attacker's characters is hidden. Characters owned by others are therefore
        // skipped on consecutive frames without waiting.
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
        
        if(sendPing)
        {
            sendPing = false;
            ConnectionHealthCheck.Instance.CheckCommandEndpointHealth(delegate(long responseTicks) {
                // The health-check callback only raises a flag; the send itself happens in Update.
                sendResult = true;
            });
        }
        if(sendResult)
        {
            // sentResult limits the result to one send, even if later pings call back again.
            if(!sentResult)
            {
                SendResult();
            }
            sendResult = false;
        }
        else
        {
            // The countdown runs only on frames with no pending send, and it keeps re-arming pings
            // every 5 s after the result has been sent.
            pingCounter -= deltaT;
            if(pingCounter <= 0 && !sendResult)
            {
                sendPing = true;
                pingCounter = pingInterval;
            }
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

    private void OnEndBattleResponse(Response response)
    {
        EndBattleResponseDto dto = response.Object as EndBattleResponseDto;

        if (dto.Status == OperationStatus.Success)
        {
            responseOK = true;
            if (responseOK && userOK) 
            {
                // The scene transition is handed to UnityThreadHelper's dispatcher instead of
                // being run inside the response callback.
                UnityThreadHelper.Dispatcher.Dispatch(delegate()
                {
                    Preferences.Instance.Delete(Preferences.ePreferences.battleState);
                    GameStateManager.Instance.LoadPvPTransition ("Main", new GamePlayGameState(), true);
                }, true);
            }
        }
        else
        {
            Connection.SendFlurryEvent(Connection.FlurryErrorEvent.Error_UserEndBattlePVP.ToString(), "status" , dto.Status.ToString());
            // Any status other than success leads to the error state with a restart prompt. The
            // saved battle record stays in Preferences.
            GameStateManager.Instance.SetErrorGameState("Error", "Player State out of sync", "Restart" );
        }
    }
}
