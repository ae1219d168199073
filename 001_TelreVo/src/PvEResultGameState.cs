/*
 * Shows the PvE battle result and reports it to the server. The constructor builds the EndBattle
 * report with CreateEndBattle, prepares the reward pack for display, wires the OK button and
 * stores the serialized report in Preferences. Update hides the player's characters one at a time
 * and runs a ping handshake: a health-check reply sets sendResult, which posts the report at most
 * once, with the ping repeated every ten seconds. Once the server reports success and the user has
 * pressed OK, it transitions back to the Main scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using Object = UnityEngine.Object;
using Serializable = System.SerializableAttribute;

using Shared = TelreVo.Ninja.Game.Shared;
using RestDto = TelreVo.Ninja.Game.ServiceModel.Dtos;
using Net = TelreVo.Ninja.Net;

public class PvEResultGameState : GameState
{
    /// <summary>
    /// Seconds between hiding two of the player's characters.
    /// </summary>
    const float despawnInterval = 0.05f;
    /// <summary>
    /// Seconds to wait for a health-check reply before pinging again.
    /// </summary>
    const float pingInterval = 10.0f;

    private RestDto.EndBattle battle;
    private bool responseOK;
    private bool userOK;
    private float despawnCounter;
    private int despawnIndex;
    private bool sendResult;
    private bool sendPing;
    /// <summary>
    /// Guards SendResult so the report is posted only once, even if later pings succeed.
    /// </summary>
    private bool sentResult;
    private float pingCounter;

    public PvEResultGameState(byte[] actions, BattleResult result)
    {
        battle = CreateEndBattle(actions, result);

        //  construct rewardpack data as UI BattleResult display callback
        RestDto.PlayerDto playerDto = Player.Instance.UserState.Dto;
        List<Shared.RewardPackItem> rewardpack = null;

        // Rewards are added only for at least one star; with zero stars rewardpack stays null.
        // OpponentId must parse as an eMapId name or Enum.Parse throws.
        if (result.Stars > 0)
        {
            // save for offline, to be added after server confirm result
            rewardpack = Shared.PlayerDtoHelper.AddRewardPack(playerDto, playerDto.Inventory, (Shared.eMapId)Enum.Parse(typeof(Shared.eMapId), battle.OpponentId), result.MapMode, result.Stars, GameData.Instance.data);
        }

        // Removing before adding keeps OnOK subscribed exactly once if the button already had it.
        UIBattleMain.Instance.battleResult.ok.evClick -= OnOK;
        UIBattleMain.Instance.battleResult.ok.evClick += OnOK;
        UIBattleMain.Instance.SetBattleResultMode(result, rewardpack);
        responseOK = false;
        userOK = false;
        PlayResultMusic();

        // Until the tutorial is complete, the deployments of the troops it hands out are dropped
        // from the report that is stored and sent.
        if( Player.Instance.UserState.GetTutorialProgression() <(uint)Shared.eTutorialStep.Complete )
        {
            battle.DeployInfos.RemoveAll(e => e.Id == (uint)Shared.eEntityAssetId.CBS_CHAR_T1_GLADIATOR);
            battle.DeployInfos.RemoveAll(e => e.Id == (uint)Shared.eEntityAssetId.CBS_CHAR_T1_LADY_RANGER);
        }


        // Saved before sending so the report outlives a failed or interrupted submission; a
        // successful response deletes it.
        Preferences.Instance.Set(Preferences.ePreferences.battleState, JsonWriter.Serialize(battle));

        // Ping first, the result is sent once the endpoint responds
        sendResult = false;
        sentResult = false;
        sendPing = true;
        pingCounter = pingInterval;
    }

    /// <summary>
    /// Copies the battle result into an EndBattle DTO; the action bytes are Base64 encoded, and
    /// each gained currency equals the taken one.
    /// </summary>
    public static RestDto.EndBattle CreateEndBattle(byte[] actions, BattleResult result)
    {
        RestDto.EndBattle battle = new RestDto.EndBattle();
        battle.Version = Shared.GameDataCommon.Version;
        battle.LastUpdateTicks = World.Instance.Clock.Ticks;
        battle.Seed = World.Instance.SimulationRand.Seed;
        battle.Actions = Convert.ToBase64String(actions);

        battle.DeployInfos = result.DeployInfos;
        battle.DamagedBuildings = new List<RestDto.DamagedBuildingInfoDto>(result.DamagedBuildings);
        battle.DamagedBuildings.AddRange(result.DestroyedBarriers);
        // Drops entries whose remaining health equals full health, so only damaged buildings and
        // barriers are reported: Health 500 with HealthRemain 500 is removed, 500 with 320 is
        // kept. Null entries stay.
        battle.DamagedBuildings.RemoveAll(delegate(RestDto.DamagedBuildingInfoDto b)
            {
                return (b != null) && (b.Health == b.HealthRemain);
            });
        battle.DestroyedCharacters = result.DestroyedCharacters;
        battle.RemovedTraps = result.RemovedTraps;

        battle.EssenceTaken = result.StolenEssenceInt;
        battle.GoldDustTaken = result.StolenGoldDustInt;
        battle.RainbowEssenceTaken = result.StolenREssenceInt;

        battle.PerDestroyed = result.GetWorldPercentageDestroyed();
        battle.XPOnDestroyed = result.XPOnDestroyed;

        battle.GoldDustAvailable = result.AvailGoldDust;
        battle.EssenceAvailable = result.AvailEssence;
        battle.RainbowEssenceAvailable = result.AvailREssence;

        battle.GoldDustGained = result.StolenGoldDustInt;
        battle.EssenceGained = result.StolenEssenceInt;
        battle.RainbowEssenceGained = result.StolenREssenceInt;
        battle.OpponentId = Player.Instance.MapState.Dto.Id;
        battle.BattleStartTime = result.BattleStartTime;
        battle.NumStars = result.Stars;
        battle.PvEMapMode = result.MapMode.ToString();
        battle.AttackerHeroInfo = result.AttackerHeroInfo;
        battle.OpponentHeroInfo = result.OpponentHeroInfo;
        battle.AttackerGuildTroopsDamageInfo = result.AttackerGuildTroopsDamageInfo;
        battle.OpponentGuildTroopsDamageInfo = result.OpponentGuildTroopsDamageInfo;

        return battle;
    }

    void OnOK(object sender)
    {
        userOK = true;
    }

    void PlayResultMusic()
    {
        if (battle.NumStars > 0)
        {
            MasterAudio.TriggerPlaylistClip("Bgm_FightWin",false);
        }
        else
        {
            MasterAudio.TriggerPlaylistClip("Bgm_FightLose",false);

        }
    }

    public override void Update(float deltaT)
    {
        // Only update UI (battle result button)
        base.Update(deltaT);

        InputManager inputMgr = InputManager.Instance;
        if (inputMgr != null)
        {
            inputMgr.GameStateUpdate(deltaT);
        }

        // Network func is serialized
        if (responseOK && userOK)
        {
            // Both flags are needed: the server confirmed the result and the user pressed OK. They
            // are cleared so the transition is requested once.
            GameStateManager.Instance.LoadPvETransition("Main", true,Shared.eMapId.LBS_NULL,Shared.eMapModeId.NULL);
            responseOK = userOK = false;
        }


        int playerId = Player.Instance.GetPlayerBattleId(Player.Instance.UserState);
        // Once the interval has passed, one character is examined per frame. Only the player's own
        // are hidden, with a hero or default death effect, and only they reset the counter, so
        // they vanish 0.05 seconds apart while others are skipped frame by frame.
        if (despawnCounter >= despawnInterval)
        {
            if (despawnIndex < World.Instance.Characters.Count)
            {
                CharacterEntity character = World.Instance.Characters[despawnIndex++];
                if (character.OwnerId == playerId)
                {
                    character.gameObject.SetActive(false);
                    if( Shared.eEntityAssetIdEnums.IsHeroes( character.assetId ) )
                        character.Representation.SpawnVfx(GameData.Instance.vfxResource.DefaultGuardianDie);
                    else
                        character.Representation.SpawnVfx(GameData.Instance.vfxResource.DefaultDie);

                    despawnCounter = 0.0f;
                }
            }
        }

        despawnCounter += deltaT;

        // The ping's callback only raises sendResult; the post happens on a later Update.
        if (sendPing)
        {
            sendPing = false;
            ConnectionHealthCheck.Instance.CheckCommandEndpointHealth(delegate(long responseTicks)
            {
                sendResult = true;
            });
        }

        if (sendResult)
        {
            // Post result and end battle
            if (!sentResult)
            {
                SendResult();
            }
            sendResult = false;
        }
        else
        {
            // If can't send result just wait
            pingCounter -= deltaT;
            // Pings again every pingInterval seconds until a reply arrives; after the post the
            // pings still repeat, but sentResult blocks a second post.
            if (pingCounter <= 0.0f && !sendResult)
            {
                sendPing = true;
                pingCounter = pingInterval;
            }
        }
    }

    /// <summary>
    /// The flag is set before posting so no second request goes out while one is pending.
    /// </summary>
    private void SendResult()
    {
        sentResult = true;
        Connection.Instance.Server.EndBattle(battle, OnEndBattleResponse, null);
    }

    public override void OnBegin()
    {
        Shared.UniversalLogger.LogInfo("PvEResultGameState OnBegin");

        base.OnBegin();

        // Locks camera and game input modes while the result screen is up.
        InputManager.Instance.modeCamera.locked = true;
        InputManager.Instance.modeGame.locked = true;
        InputManager.Instance.blockPromptActive = false;
    }

    #region Network Callback
    /// <summary>
    /// Success marks the response ready and deletes the stored report through the main-thread
    /// dispatcher. Any other status logs an error event and switches to an error state that offers
    /// Restart.
    /// </summary>
    void OnEndBattleResponse(Net.Response response)
    {
        RestDto.EndBattleResponseDto endBattleResponse = response.Object as RestDto.EndBattleResponseDto;
        if (endBattleResponse.Status == RestDto.OperationStatus.Success)
        {
            Shared.UniversalLogger.LogInfo("End battle response success");
            responseOK = true;

            UnityThreadHelper.Dispatcher.Dispatch(delegate()
            {
                // Delete server state since we can assume it submit result okay
                Preferences.Instance.Delete(Preferences.ePreferences.battleState);
            }, true);
        }
        else if (endBattleResponse.Status != RestDto.OperationStatus.Success)
        {
            Connection.SendFlurryEvent(Connection.FlurryErrorEvent.Error_UserEndBattlePVE.ToString(), "status", endBattleResponse.Status.ToString());
            GameStateManager.Instance.SetErrorGameState("Error", "Player State out of sync - " + endBattleResponse.Status.ToString(), "Restart");
        }
    }
    #endregion
}
