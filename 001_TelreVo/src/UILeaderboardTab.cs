/*
 * Tab panel that, when shown, sets up the leaderboard held by GUIController from its inspector
 * fields and displays it. A tab named "guild" uses the top-guilds setup instead and ignores the
 * troop, reward and tip fields.
 */
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UILeaderboardTab : UIPanel
{
	public string leaderboardName;
	public bool showTroopsInfo;
	public bool showRewardInfo;
	
	public eLocalizationId tipGlobal;
	public eLocalizationId tipLocal;

	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		UniversalLogger.LogInfo("[UILeaderboardTab] " + leaderboardName);
		base.Start();
	}

	public override void OnShow()
	{
		UniversalLogger.LogInfo("[UILeaderboardTab][OnShow] Showing " + leaderboardName);
		
		var leaderboard = GUIController.Instance.leaderboard;
		
		if(leaderboardName == "guild")
		{
			leaderboard.InitializeTopGuilds();
		}
		else
		{
			leaderboard.Initialize(leaderboardName, showTroopsInfo, showRewardInfo, false, true, tipGlobal, tipLocal);
		}
		
		leaderboard.OnShow();
	}
}
