/*
 * Shows the rankings page over the game. While it is open, the page hides the main UI, takes the
 * modal input lock and lets the leaderboard refresh; OnCancel undoes all of this and shows the HUD
 * again. OnPreShow turns refresh off and hooks the leaderboard's pre-fetch event, and OnShow turns
 * refresh back on.
 */
using UnityEngine;

public class UIRankings : UIPage
{
	public UIButton btnCancel;
	public ActionList actionList;
	public UILeaguePanel leaguePanel;

	public override string debugName ()
	{
		return "UIRankings";
	}

	public override void Awake()
	{
		base.Awake();

		UILeaderboard.enableRefresh = false;
	}

	public override void Start ()
	{
		base.Start ();

		btnCancel.evClick += OnCancel;

	}


	public void Refresh()
	{
		// Refresh redraws only while the page is active; a hidden page ignores it.
		if(null == gameObject || !gameObject.activeSelf)
			return;

		OnShow();
	}


	private void OnPreShow()
	{
		UILeaderboard.enableRefresh = false;

		// Removing before adding keeps the handler hooked only once across repeated shows.
		UILeaderboard.evPreGetLeaderboard -= OnPreGetLeaderboard;
		UILeaderboard.evPreGetLeaderboard += OnPreGetLeaderboard;

		GUIController.Instance.leaderboard.UpdatePosition (transform);


		ShowPage (0);
	}

	private void OnShow()
	{		
		UILeaderboard.enableRefresh = true;

		InputManager.Instance.SetUIModalLock(true);
		ShowPage(0);
		UIMain.Instance.gameObject.SetActive(false);
	}

	public void OnCancel(System.Object sender) 
	{
		UILeaderboard.enableRefresh = true;
		UILeaderboard .evPreGetLeaderboard -= OnPreGetLeaderboard;

		InputManager.Instance.SetUIModalLock(false);		

		actionList.Hide ();
		GUIController.Instance.Rankings.Hide();
		GUIController.Instance.leaderboard.SetActive (false);
		GUIController.Instance.SetVisibleHUD (true);

		leaguePanel.OnCancel ();

		SetActive(false);

		UIMain.Instance.gameObject.SetActive(true);
	}

    void OnPreGetLeaderboard(UILeaderboard leaderboard)
    {
        if (null == actionList)
            return;

        if (null == gameObject || !gameObject.activeSelf)
            return;
    }
}
