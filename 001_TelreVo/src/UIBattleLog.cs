/*
 * Drives the battle log page: Start hooks the cancel button and opens page 0, OnShow locks input,
 * hides the main UI and refreshes the defense list, and OnCancel undoes those steps and hides the
 * log.
 */
using UnityEngine;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class UIBattleLog : UIPage 
{
	public UIButton btnCancel;
	
	public ActionList actionList;
	public UIBattleLog_List   defenseList;

	public UITextMeshShadow	emptyLogText;
	
	public override string  debugName() { return "UIBattleLog"; }
	
	public override void Awake()
	{
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		btnCancel.evClick += OnCancel;
		
		ShowPage(0);
	}
	
	private void OnShow()
	{
		InputManager.Instance.SetUIModalLock( true );
		UIMain.Instance.gameObject.SetActive( false );
		// Refresh returning false means the list has no entries, so the empty-log text appears
		// only then.
		emptyLogText.SetActive( ! defenseList.Refresh() );
	}
	
	public void OnCancel(object sender)
	{
		InputManager.Instance.SetUIModalLock( false );
		actionList.Hide();
		emptyLogText.SetActive( false );

		GUIController.Instance.SetVisibleHUD(true);
		UIMain.Instance.gameObject.SetActive( true );
		GUIController.Instance.SetVisibleBattleLog( false );
	}
}
