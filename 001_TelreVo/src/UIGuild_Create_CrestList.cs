/*
 * Popup grid of crest buttons shared by the create panel and the edit popup. Open rebuilds ids 1
 * to DEF_GUILD_CREST_COUNT each time. A click passes the id to whichever of _pCreate and _pEdit is
 * set, or to both if both are, then hides the grid and its background.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;


public class UIGuild_Create_CrestList : UIHBox 
{
	public UIButton btnClose;
	public GameObject bg;

	public override string debugName ()
	{
		return "UIGuild_Create_CrestList";
	}

	public UIGuild_Create _pCreate { get; set; }
	public UIGuild_EditPopup _pEdit { get; set; }
	
	public override void Start ()
	{
		base.Start ();

		btnClose.evClick += OnClose;
	}

	public void OnClose (UIButton sender)
	{
		Close ();
	}

	public void Open ()
	{
		InputManager.Instance.keyboard.ForceClose( );

		// Clearing first keeps repeated opens from stacking items. A null new item stops the build
		// early, while an item without the crest component is skipped.
		this.Clear ();
		bg.SetActive (true);
		this.SetActive (true);
		for (int i = 1; i <= GameDefinitions.DEF_GUILD_CREST_COUNT; i++) {

			GameObject go = this.NewAppendItem_Only();
			if (go == null) {
				return;
			}
			
			UIGuild_Create_CrestItem uiCrestBtn = go.GetComponent<UIGuild_Create_CrestItem> ();
			
			if (uiCrestBtn == null) {
				continue;
			}

			uiCrestBtn.Set (i);
			uiCrestBtn.evClick += OnClick;
			
			AddPanel (go);
		}
		
		UpdatePosition(0);

		UIMain.Instance.UpdateInputGUIElements( null );
	}

	public void OnClick (UIButton sender)
	{
		UIGuild_Create_CrestItem cc = (UIGuild_Create_CrestItem)sender;
		
		if (cc == null) {
			return;
		}

		if (_pCreate != null) {
			_pCreate.SetCrestId( cc.CrestId );
		}

		if (_pEdit != null) {
			_pEdit.SetCrestId( cc.CrestId );
		}

		Close ();
	}

	public void Close ()
	{
		bg.SetActive (false);
		this.SetActive (false);
	}
}
