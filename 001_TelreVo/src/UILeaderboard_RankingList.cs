/*
 * Virtualized ranking list. Refresh flattens a leaderboard response into _items and inserts an
 * empty spacer row before positions 10, 25, 50, 75 and 100. The base list then builds rows on
 * demand through NumbersOfItem, ItemFixedHeight and CreateItem. A pinned row, created once from
 * playerRankTemplate, shows the local player or guild. Row clicks open the shared action list, and
 * any drag closes it. UILeaderboard sets the show flags before each refresh, and every row
 * receives them.
 */
using TelreVo.Extensions;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using System.Collections.Generic;
using UnityEngine;

public class UILeaderboard_RankingList : UIVListDynamic
{
	/// <summary>
	/// One row: idx is the position in the server's entry list, and a null entry marks a spacer.
	/// </summary>
	public class Item
	{
		public int idx;
		public LeaderboardDto.Entry entry;
		public GetLeaderboardResponseDto.PlayerDetailsDto playerDetails;
	}
	
	/// <summary>
	/// A spacer shares the idx of the entry after it, so this list can be longer than the response.
	/// </summary>
	public List<Item> _items = new List<Item>();

	public UILeaderboard_RankingListItem playerRankTemplate;
	public GameObject playerRankAnchor;
	public ActionList actionList;

	private UILeaderboard_RankingListItem localPlayerRankItem = null;
	private exClipping clippingRect;
	
	public string playerId;
	
	public bool showTroopsInfo;
	public bool showRewardInfo;
	public bool showActionListBg;
	public bool showYourself;
	public bool showDeltaRating;
	public bool isGuildDetails;

	public override int ItemFixedHeight()
	{
		// Every row takes the height of the template itemObject.
		return (int)itemObject.GetSize().y;
	}
	
	public override int NumbersOfItem()
	{
		return _items.Count;
	}

	public override UIEntity CreateItem(int idx)
	{
		var data = _items[idx];

		// Init item
		var go = GetItemFromPool();
		go.transform.parent = this.transform;
		var item = go.GetComponent<UILeaderboard_RankingListItem>();
		// A pooled object without the row component is hidden and yields null.
		if (null == item)
		{
			go.SetActive(false);
			
		    return null;
		}
		
		if (data.entry == null)
		{
			// A spacer is inactive but still takes a slot, which leaves a visible gap.
			go.SetActive(false); // start with no rank item for top 10,25,50,75,100
			go.name = "Leaderboard_RankingList_Space_" + data.idx;
		}
		else
		{
			go.SetActive(true);
			go.name = "Leaderboard_RankingList_" + data.idx;
			bool isLocalPlayer = CheckAndSetLocalPlayerRankItem(data);
			item.Set(data.idx, data.entry, data.playerDetails, isLocalPlayer, showTroopsInfo, showRewardInfo, showDeltaRating, isGuildDetails);
			item.guildRole.SetActive(showTroopsInfo);
	
			// Handlers are removed before they are added because a pooled row may already carry
			// them from earlier use.
			item.evClickItem -= this.OnItemClicked;
			item.evClickItem += this.OnItemClicked;

			item.evDragItem -= this.OnItemDrag;
			item.evDragItem += this.OnItemDrag;
		}

	    return item;
	}

	/// <summary>
	/// In guild mode the entry id is compared with the player's guild id, otherwise with the player
	/// id. On a match with showYourself, the pinned row is refilled with the server's entry. It
	/// relies on InitLocalPlayerRankItem having created the row.
	/// </summary>
	private bool CheckAndSetLocalPlayerRankItem(Item item)
	{
		bool isLocalPlayer = false;
		if (isGuildDetails)
		{
			isLocalPlayer = item.entry.PlayerId == Player.Instance.UserState.Summary.GuildId;
			if (isLocalPlayer && showYourself)
			{
				localPlayerRankItem.Set(item.idx, item.entry, item.playerDetails, true, showTroopsInfo, showRewardInfo, showDeltaRating, true);
			}
		}
		else
		{
			isLocalPlayer = item.entry.PlayerId == Player.Instance.UserState.Summary.PlayerId;
			if (isLocalPlayer && showYourself)
			{
				localPlayerRankItem.Set(item.idx, item.entry, item.playerDetails, true, showTroopsInfo, showRewardInfo, showDeltaRating, false);
			}
		}

		return isLocalPlayer;
	}
	
	public override void Start()
    {
		evDrag += OnItemPanelDrag;
		clippingRect = this.GetComponent<exClipping>();
    }

	/// <summary>
	/// The pinned row is hidden as well as the rows.
	/// </summary>
	public override void Clear()
	{
		base.Clear();
		
	    _items.Clear();
		
		if( null != localPlayerRankItem ) localPlayerRankItem.SetActive(false);
	}

	/// <summary>
	/// Order matters: InitLocalPlayerRankItem may change showYourself in guild mode, Clear hides
	/// the pinned row, and the next line shows it again only if the server also sets
	/// ShowLocalDetails.
	/// </summary>
	public void Refresh(GetLeaderboardResponseDto response)
	{
		actionList.Hide();
		
		InitLocalPlayerRankItem(response);
		
		Clear();
		
		localPlayerRankItem.SetActive(showYourself && response.ShowLocalDetails);

		List<LeaderboardDto.Entry> entries = response.Leaderboard.Entries;
		List<GetLeaderboardResponseDto.PlayerDetailsDto> details = response.PlayerDetails;
		// Entries and details are read by the same index. For example, 30 entries give 32 rows:
		// spacers with idx 10 and 25 sit before entries 10 and 25.
		for (int i = 0; i < entries.Count; i++)
		{
			if (i == 10 || i == 25 || i == 50 || i == 75 || i == 100)
			{
				var spaceItem = new Item();
				spaceItem.idx = i;
				spaceItem.entry = null;
				spaceItem.playerDetails = null;
				_items.Add(spaceItem);
			}
			
			var item = new Item();
			item.idx = i;
			item.entry = entries[i];
			item.playerDetails = details[i];
			
			_items.Add(item);

			CheckAndSetLocalPlayerRankItem(item);
		}
		
		Show();
		
		UIMain.Instance.UpdateInputGUIElements(null);
	}

	/// <summary>
	/// The pinned row is instantiated once and afterwards only refilled. In guild mode,
	/// showYourself is recomputed from whether the player has a guild, and the row is built from
	/// the response's guild totals.
	/// </summary>
	private void InitLocalPlayerRankItem(GetLeaderboardResponseDto response)
	{
		if (null == localPlayerRankItem)
		{
			var go = Instantiate(playerRankTemplate.gameObject) as GameObject;
			
			go.transform.parent = playerRankAnchor.transform;
			go.transform.localPosition = new Vector3(0, 0, 0);
			go.transform.localScale = Vector3.one;
			go.SetActive(true);
			
			localPlayerRankItem = go.GetComponent<UILeaderboard_RankingListItem>();
		}
		
		var summary = Player.Instance.UserState.Summary;
		var playerRank = response.PlayerRank;
		if (isGuildDetails)
		{
			showYourself = !string.IsNullOrEmpty(summary.GuildId);
			localPlayerRankItem.Set(playerRank, GetLocalGuildEntry(playerRank, response, summary), GetLocalPlayerDetails(summary), true, showTroopsInfo, showRewardInfo, showDeltaRating, isGuildDetails);
		}
		else if(showYourself)
		{
			localPlayerRankItem.Set(playerRank, GetLocalEntry(playerRank, summary), GetLocalPlayerDetails(summary), true, showTroopsInfo, showRewardInfo, showDeltaRating, isGuildDetails);
		}
		
		localPlayerRankItem.SetActive(showYourself);
	}
	
	/// <summary>
	/// Builds the pinned row's entry from the local summary, to be used until a matching server
	/// entry replaces it.
	/// </summary>
	private LeaderboardDto.Entry GetLocalEntry(int rank, PlayerSummaryDto summary)
	{
		var entry = new LeaderboardDto.Entry();
		entry.PlayerId = summary.PlayerId;
		entry.BaseRank = rank;
		entry.EntryDate = System.DateTime.UtcNow.ToIso8601String();
		entry.Rating = summary.Rating;
		entry.AttacksWon = summary.AttacksWon;
		entry.DefendsWon = summary.DefendsWon;
		entry.TroopsDonated = summary.TroopsDonated;
		entry.TroopsReceived = summary.TroopsReceived;
		entry.Level = summary.Level;
		return entry;
	}

	private LeaderboardDto.Entry GetLocalGuildEntry(int rank, GetLeaderboardResponseDto response, PlayerSummaryDto summary)
	{
		var entry = new LeaderboardDto.Entry();
		entry.PlayerId = summary.GuildId;
		entry.BaseRank = rank;
		entry.EntryDate = System.DateTime.UtcNow.ToIso8601String();
		entry.Rating = response.GuildRating;
		entry.AttacksWon = response.GuildAttacksWon;
		entry.DefendsWon = response.GuildDefendsWon;
		entry.TroopsDonated = response.GuildTroopsDonated;
		entry.TroopsReceived = response.GuildTroopsDonated;
		entry.GuildName = summary.GuildName;
		entry.GuildMemberCount = response.GuildMemberCount;
		entry.GuildCrest = summary.GuildCrest;
		entry.Level = summary.Level;
		return entry;
	}
	
	private GetLeaderboardResponseDto.PlayerDetailsDto GetLocalPlayerDetails(PlayerSummaryDto summary)
	{
		var details = new GetLeaderboardResponseDto.PlayerDetailsDto();
		details.Name = summary.Name;
		details.Title = summary.Title;
		details.GuildId = summary.GuildId;
		details.GuildName = summary.GuildName;
		details.GuildCrest = summary.GuildCrest;
		details.GuildRole = summary.GuildRole;
		return details;
	}
	
	/// <summary>
	/// A click on the player's own row, matched by account id or by the pinned row's entry id (the
	/// guild id in guild mode), only closes the action list.
	/// </summary>
	private void OnItemClicked(UILeaderboard_RankingListItem item)
	{
		
		if (item.Entry.PlayerId == Player.Instance.UserState.Dto.Id)
		{
			actionList.Hide();
			return;
		}
		
		if (localPlayerRankItem != null && localPlayerRankItem.Entry != null && item.Entry.PlayerId == localPlayerRankItem.Entry.PlayerId)
		{
			actionList.Hide();
			return;
		}
		
		actionList.Show(item, clippingRect);
		// The action list background follows the flag set by Initialize.
		actionList.background.SetActive(showActionListBg);
	}

	/// <summary>
	/// Any drag of a row or of the panel closes the action list.
	/// </summary>
	public void OnItemDrag(UILeaderboard_RankingListItem item)
	{
		actionList.Hide();
	}

	public void OnItemPanelDrag(Vector2 pos, Vector2 delta)
	{
		actionList.Hide();
	}
}
