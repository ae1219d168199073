/*
 * Builds a list of the player's battle log, with one row per attack entry, and manages a shared
 * action menu over it. Refresh rebuilds the rows from the player's user state and subscribes to
 * each row's click and drag events. A click opens the action list for that row inside the clipping
 * area cached in Start. Any drag of a row or of the list closes the menu.
 */
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;

public class UIBattleLog_List : UIPanel
{
	public UIVBox battleList;
	public ActionList actionList;

	private exClipping clippingRect;

	////////////////////////////////////////////////////////////////////////////

	public override void Awake()
	{
		base.Awake();
	}

	////////////////////////////////////////////////////////////////////////////

	public override void Start()
	{
		battleList.evDrag += OnItemPanelDrag;

		clippingRect = battleList.GetComponent<exClipping>();
	}

	////////////////////////////////////////////////////////////////////////////

	public bool Refresh()
	{
		UniversalLogger.LogInfo("[UIBattleLog_List] Refresh");

		// A null or empty log returns false before the list is activated or cleared, so any
		// existing rows stay as they were.
		if (Player.Instance.UserState.BattleLog == null)
		{
			return false;
		}

		List<TelreVo.Ninja.Game.ServiceModel.Dtos.AttackInfoDto> log = Player.Instance.UserState.BattleLog;

		if (log.Count == 0)
		{
			return false;
		}

		battleList.SetActive(true);

		battleList.Clear();
		for (int i = 0; i < log.Count; ++i)
		{
			var info = log[i];

			var bar = battleList.NewAppendItem();
			var item = bar.GetComponent<UIBattleLog_ListItem>();
			item.Set(i, info);

			item.evClickItem += OnItemClicked;
			item.evDragItem += OnItemDrag;
		}

		UIMain.Instance.UpdateInputGUIElements(null);
		
		return true;
	}

	////////////////////////////////////////////////////////////////////////////

	private void OnItemClicked(UIBattleLog_ListItem item)
	{
		actionList.Show(item, clippingRect);
	}

	////////////////////////////////////////////////////////////////////////////

	public void OnItemDrag(UIBattleLog_ListItem item)
	{
		actionList.Hide();
	}

	////////////////////////////////////////////////////////////////////////////

	public void OnItemPanelDrag(UnityEngine.Vector2 pos, UnityEngine.Vector2 delta)
	{
		actionList.Hide();
	}
}
