/*
 * A friends page whose OnShow opens page 0, reloads its leaderboard, hides the main UI and turns
 * on the UI modal input lock. OnCancel undoes each of these steps and shows the HUD again.
 * OnPreShow first moves the shared GUIController leaderboard to this page's transform.
 */
using UnityEngine;

public class UIFriends : UIPage
{
	public UIButton           btnCancel;

    public UIFriendsLeaderboard leaderboard;

    public override string debugName() { return "UIFriends"; }

    public override void Awake()
    {
        base.Awake();
    }

    // Use this for initialization
    public override void Start()
    {
        base.Start();
        // The cancel handler is only attached here, so the button does nothing until Start has
        // run.
        btnCancel.evClick += OnCancel;
        
    }

    void OnPreShow()
	{
		GUIController.Instance.leaderboard.UpdatePosition(transform);
	}
	
    void OnShow()
    {
        ShowPage(0);

        leaderboard.Reload();

        UIMain.Instance.gameObject.SetActive(false);
        InputManager.Instance.SetUIModalLock(true);
    }
 
    public void OnCancel(object sender)
    {
        GUIController.Instance.Friends.Hide();
        
        GUIController.Instance.SetVisibleHUD(true);
		leaderboard.OnCancel();
		UIMain.Instance.gameObject.SetActive(true);
		InputManager.Instance.SetUIModalLock(false);
    }
}
