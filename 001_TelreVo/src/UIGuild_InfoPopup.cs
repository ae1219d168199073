/*
 * Popup wrapper that creates one UIGuild_Info from the template on the first Show and reuses it
 * afterwards. Close detaches the leaderboard position, hides the popup and restores the guild
 * panel's current page if that panel is still open.
 */
using UnityEngine;
using TelreVo.Ninja;

public class UIGuild_InfoPopup : UIEntity
{
	// buttons
	public UIButton backButton;
	
	// templates
	public UIGuild_Info infoTemplate;
	private UIGuild_Info info;

	public override string debugName ()
	{
		return "UIGuild_InfoPopup";
	}

	public void HideActionList ()
	{
		if (info != null) {
			info.HideActionList ();
		}
	}

	public override void Start ()
	{
		base.Start ();

		backButton.evClick += OnClose;
	}

	public void Close ()
	{
		GUIController.Instance.leaderboard.UpdatePosition (null);

		SetActive (false);

		UIGuild guild = UIMain.Instance.guild;
		guild.HideAllPopup ();

		if (guild.activeSelf ()) {
			guild.pages [guild.currPage].SetActive (true);
		}
	}

	public void OnClose (UIButton sender)
	{
		Close ();
	}

	// 선택한 길드 정보를 보여주는 정보창
	// guildId: 길드 아이디
	public void Show (string guildId, bool showYourself)
	{
		SetActive (true);
		
		if (info == null) {
			GameObject obj = Instantiate(infoTemplate.gameObject) as GameObject;
			// The copy keeps the template's world Y as its local Y, is centred on X and sits at Z
			// -1 under this popup.
			float posY = obj.transform.position.y;
			obj.transform.parent = this.transform;
			obj.transform.localPosition = new Vector3(0, posY, -1.0f);
			obj.SetActive(true);
			
			info = obj.GetComponent<UIGuild_Info>();
		}
		
		info.Show(guildId, showYourself);
	}
}
