/*
 * Scene-wide singleton holding two PlayerState objects: UserState for the signed-in player and
 * MapState for whichever map is on screen. Awake gives both properties the same fresh state.
 * InitializeFromServerLocal fills that shared object, so the two stay one.
 * InitializeFromServerRemote swaps in a separate MapState and leaves UserState alone. A changed
 * maintenance tick value triggers a Notifier refresh.
 */
using TelreVo;
using TelreVo.Math;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Economy;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

public class Player : MonoBehaviour
{
    #region Singleton
    public static Player Instance { get; private set; }

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            UniversalLogger.LogInfo("More than 1 instance of " + gameObject.name);
        }

        // One shared object, so edits through either property show in both until a remote map is
        // loaded.
        UserState = MapState = new PlayerState();
    }
    #endregion

    public PlayerState UserState { get; set; }
    public PlayerState MapState { get; set; }

    public long MaintenanceTicks { get; private set; }

    public int GetPlayerBattleId(string playerId)
    {
        // Any id other than the user's own, including an unknown one, yields Player2.
        return UserState.Dto.Id == playerId ? (int)eBattleId.Player1 : (int)eBattleId.Player2;
    }

    public int GetPlayerBattleId(PlayerState playerState)
    {
        return GetPlayerBattleId(playerState.Dto.Id);
    }

    public void HandleMaintenance(long ticks)
    {
        // Only a new value refreshes notifications; repeating the same ticks does nothing.
        if (MaintenanceTicks != ticks)
        {
            MaintenanceTicks = ticks;

            Notifier.Refresh();
        }
    }

    public void InitializeFromServerLocal(GetPlayerResponseDto dto)
    {
        MapState.InitializeFromServer(dto);
        UserState = MapState;
    }

    public void InitializeFromServerRemote(GetPlayerResponseDto dto)
    {
        MapState = new PlayerState();
        MapState.InitializeFromServer(dto);
    }

    public bool IsViewingGuildMemberMap()
    {
        PlayerSummaryDto principalSummary = UserState.Summary;
        PlayerSummaryDto mapSummary = MapState.Summary;

        // True only when both summaries exist, the user has a guild, and the map owner's GuildId
        // equals it.
        if (principalSummary != null && mapSummary != null
            && principalSummary.GuildId != null
            && principalSummary.GuildId == mapSummary.GuildId)
        {
            return true;
        }

        return false;
    }

}
