/*
 * Holds references to the game's top-level UI panels and publishes itself through the static
 * Instance set in Awake, so other screens reach the HUD, the Friends panel and the shared
 * leaderboard through it. A second instance only logs an error, and Instance keeps pointing at the
 * first. The SetVisible methods turn a bool into either activating the HUD object or calling Show
 * or Hide on a panel.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class GUIController : MonoBehaviour
{
    public GameObject HUD;
    public UIPanelVisibilityControl AttackSelection;
    public UIBattleLoot BattleLoot;
    public UIPanelVisibilityControl Rankings;
    public UIPanelVisibilityControl Friends;
    public UIPanelVisibilityControl BattleLog;

    // For Leaderborad Updating Location;
    public UILeaderboard leaderboard;

    public static GUIController Instance { get; private set; }

    public UIRankings RankingsWindow;
    public UIFriends FriendsWindow;
    public UIMessageBox ModalPopup;

    void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            UniversalLogger.LogError("More than 1 instance of "+gameObject.name);
    }
    
    public void SetVisibleHUD(bool visible)
    {
        HUD.SetActive(visible);
    }

    public void SetVisibleAttackSelection(bool visible)
    {
        if (visible)
            AttackSelection.Show();
        else
            AttackSelection.Hide();
    }
    
    public void SetVisibleBattleLog(bool visible)
    {
        if (visible)
            BattleLog.Show();
        else
            BattleLog.Hide();
    }
}
