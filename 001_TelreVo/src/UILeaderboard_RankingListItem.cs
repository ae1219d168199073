/*
 * A single leaderboard row that shows one entry's rank, rating, battle stats and guild data, and
 * reports taps and drags to whoever subscribes. Set fills every label from a leaderboard entry and
 * its player details. It picks one of three layouts: troop totals with the guild role, player info
 * with a small guild crest and name, or a large guild view that hides the player-specific parts.
 * Clear resets visibility and the drag flag before a row is filled again. SetRankDirection chooses
 * one arrow by comparing the current rank with the entry's base rank. OnDrag and OnUp share
 * isDragging, so a touch that drags the row does not also count as a click.
 */
using UnityEngine;
using System;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Extensions;

/***********************************************************
 This class represents a row in UILeaderboard.
 ***********************************************************/
public class UILeaderboard_RankingListItem : UIEntity
{
    /// <summary>
    /// Signature shared by the click and drag events; the handler receives the row itself, so it
    /// can read Entry and Details.
    /// </summary>
    public delegate void TapEventHandler(UILeaderboard_RankingListItem item);

    public UITextMeshShadow rankLabel;
    public UITextMeshShadow valorPointsLabel;
    public UITextMeshShadow playerNameLabel;
    public UITextMeshShadow playerTitleLable;
    public UITextMeshShadow levelLabel;
    public UITextMeshShadow numAttWonLabel;
    public UITextMeshShadow numDefWonLabel;
    public UITextMeshShadow numTroopsReceivedLabel;
    public UITextMeshShadow troopsReceivedLabel;
    public UITextMeshShadow numTroopsDonatedLabel;
    public UITextMeshShadow rewardsLabel;
    public UITextMeshShadow numCrystalsLabel;
    public UITextMeshShadow rankDeltaLabel;
    public UITextMeshShadow guildNameBigLabel;
    public UITextMeshShadow guildMembersLabel;
    public UIRatingIcon ratingIcon;
    public exSprite guildCrest;
    public exSprite guildCrestBig;
    public UITextMeshShadow guildLabel;
    /// <summary>
    /// guildRoleId and guildId are copied from the player details in Set, and SetGuildInfo writes
    /// guildId again when a guild is shown.
    /// </summary>
    public int guildRoleId;
    public string guildId;
    public UITextMeshShadow guildRole;
    public exSpriteBorder bg;
    public GameObject[] rankDirections;
    public GameObject attInfo;
    public GameObject troopsInfo;
    public GameObject rewardInfo;
    public GameObject guildInfo;
    public GameObject guildBigInfo;
    public GameObject playerInfo;
    public GameObject playerLevel;

    public LeaderboardDto.Entry Entry
    {
        get; private set;
    }
    public GetLeaderboardResponseDto.PlayerDetailsDto Details
    {
        get; private set;
    }

    private bool isDragging;
    /// <summary>
    /// Background used when Set is called with highlight true, in place of the alternating colours.
    /// </summary>
    private static readonly Color ItemBgHighlightColor = new Color(200f/255f, 237f/255f, 89f/255f);
    /// <summary>
    /// Alternating row backgrounds picked by rank &amp; 1: even ranks (rank 0, 2, …) get white and
    /// odd ranks get the second colour.
    /// </summary>
    private static readonly Color[] ItemBgDefaultColor = new Color[]
    {
        Color.white,
        new Color(230f/255f, 223f/255f, 210f/255f),
    };

    public event TapEventHandler evClickItem;
    public event TapEventHandler evDragItem;

    public override string debugName() { return "UILeaderboard_RankingListItem"; }

    public override void Start()
    {
        base.Start();
    }

    public void Clear()
    {
        troopsInfo.SetActive(false);
        rewardInfo.SetActive(false);
        guildCrest.gameObject.SetActive(false);
        guildLabel.SetActive(false);
        guildRole.SetActive(false);
        guildBigInfo.SetActive(false);
        guildNameBigLabel.SetActive(false);
        guildMembersLabel.SetActive(false);
        numTroopsReceivedLabel.SetActive(true);
        troopsReceivedLabel.SetActive(true);
        playerLevel.SetActive(true);

        isDragging = false;
    }

    /// <summary>
    /// rank is 0-based. The optional flags add a "+" to positive ratings and switch to the large
    /// guild layout.
    /// </summary>
    public virtual void Set(int rank, LeaderboardDto.Entry entry, GetLeaderboardResponseDto.PlayerDetailsDto details, bool highlight, bool showTroopsInfo, bool showRewardInfo, bool showDeltaRating = false, bool isGuildDetails = false)
    {
        this.Entry = entry;
        this.Details = details;

        bg.color = highlight ? ItemBgHighlightColor : ItemBgDefaultColor[rank & 1];

        // An entry dated less than 7 days before now (UTC) counts as new and shows the new marker
        // instead of a rank change, for ranks 0–99 only.
        DateTime v = entry.EntryDate.FromIso8601String();
        SetRankDirection(rank, entry.BaseRank, (DateTime.UtcNow - v).TotalDays < 7);

        playerInfo.SetActive(true);
        playerLevel.SetActive(true);
        int displayRank = rank + 1;
        string rankLabel = displayRank + ".";
        // Ranks past 9999 display as ">9999." with the label moved to 29 units left of the delta
        // label. Otherwise x is reset to 0, because this row may have been shifted by an earlier
        // call.
        if (displayRank > 9999)
        {
            displayRank = 9999;
            rankLabel = ">9999.";

            var offsetv = this.rankLabel.transform.localPosition;
            offsetv.x = rankDeltaLabel.transform.localPosition.x - 29;
            this.rankLabel.transform.localPosition = offsetv;
        }
        else
        {
            var offsetv = this.rankLabel.transform.localPosition;
            offsetv.x = 0f;
            this.rankLabel.transform.localPosition = offsetv;
        }

        this.rankLabel.SetText(rankLabel);

        string rateStr = entry.Rating.ToString();
        // Only positive ratings gain a "+"; zero is left unchanged and negative values already
        // carry their own minus sign.
        if (showDeltaRating && entry.Rating > 0)
        {
            rateStr = "+" + rateStr;
        }

        valorPointsLabel.SetText(rateStr);
        levelLabel.SetText(entry.Level.ToString());
        playerNameLabel.SetText(details.Name);

        var loc = GameData.Instance.data.Localization;
        playerTitleLable.SetText(loc.GetTitleName(details.Title));

        troopsReceivedLabel.SetActive(true);
        numTroopsReceivedLabel.SetActive(true);

        numAttWonLabel.SetText(entry.AttacksWon.ToString());
        numDefWonLabel.SetText(entry.DefendsWon.ToString());
        numTroopsReceivedLabel.SetText(entry.TroopsReceived.ToString());
        numTroopsDonatedLabel.SetText(entry.TroopsDonated.ToString());
        rewardsLabel.SetText(loc.Get(eLocalizationId.MSG_GEN_RANKINGS_REWARD));
        int numRewardCrystals = entry.NumRewardCrystals;
        // The reward block appears only when the caller asks for it and the entry actually has
        // reward crystals; 0 crystals hides it.
        showRewardInfo &= numRewardCrystals != 0;

        numCrystalsLabel.SetText(numRewardCrystals.ToString());
        ratingIcon.gameObject.SetActive(true);
        ratingIcon.Set(entry.IconRating);

        var attpos = attInfo.transform.position;
        // Attack info sits at world x 322 when the troops column is shown, and moves to 519 to
        // fill the space when it is not.
        attpos.x = showTroopsInfo ? 322 : 519;
        attInfo.transform.position = attpos;

        troopsInfo.SetActive(showTroopsInfo);
        rewardInfo.SetActive(showRewardInfo);

        guildRoleId = details.GuildRole;
        guildId = details.GuildId;
        guildInfo.SetActive(false);
        guildRole.SetActive(false);

        // Troop layout shows the guild role text; the other layout shows the guild crest and name
        // via SetGuildInfo.
        if (showTroopsInfo == true)
        {
            guildRole.SetActive(true);
            guildRole.SetText(UIGuild_Info.RoleToText(guildRoleId));
        }
        else
        {
            SetGuildInfo(details);
        }

        // The guild layout is applied last, so it overrides the player elements turned on above.
        if(isGuildDetails == true)
        {
            SetGuildBigDetails(entry, details);
        }
        else
        {
            guildBigInfo.SetActive(false);
        }
    }

    /// <summary>
    /// Hides player name, level, troop labels and rating icon, then shows guild name, big crest and
    /// member count. The count fills the localized format with the entry's member count and the
    /// maximum guild size.
    /// </summary>
    private void SetGuildBigDetails(LeaderboardDto.Entry entry, GetLeaderboardResponseDto.PlayerDetailsDto details)
    {
        playerInfo.SetActive(false);
        playerLevel.SetActive(false);

        numTroopsReceivedLabel.SetActive(false);
        troopsReceivedLabel.SetActive(false);

        ratingIcon.gameObject.SetActive(false);

        guildInfo.SetActive(false);
        guildBigInfo.SetActive(true);

        guildNameBigLabel.SetText(details.GuildName);
        UIGuildCrest.Set(guildCrestBig, details.GuildCrest);

        var localization = GameData.Instance.data.Localization;
        string text = localization.Get(eLocalizationId.MSG_GEN_GUILD_MEMBERS_COUNT);
        guildMembersLabel.SetText(string.Format(text, entry.GuildMemberCount, GameDefinitions.DEF_GUILD_MAX_SIZE));
    }

    // @rank : 0-based rank
    private void SetRankDirection(int rank, int baseRank, bool isNew)
    {
        // All arrows are hidden first so that at most one is visible after this call.
        foreach (var d in rankDirections)
        {
            d.SetActive(false);
        }

        // Ranks beyond the top 100 (rank > 99) show no arrow and no delta.
        if (rank > 99)
        {
            rankDeltaLabel.SetActive(false);
            return;
        }

        // rankDirections[3] is the new-entry marker; the array needs at least four elements.
        if (isNew)
        {
            rankDirections[3].SetActive(true);
            rankDeltaLabel.SetActive(false);
            return;
        }

        // Example: baseRank 10, rank 7 gives delta 3, so index 2 shows with the RankUp colour and
        // "3". baseRank 5, rank 8 gives -3, so index 0 shows "-3". Equal ranks show index 1 and no
        // number.
        int delta = baseRank - rank;
        if (delta > 0)
        {
            rankDirections[2].SetActive(true);
            rankDeltaLabel.SetActive(true);
            rankDeltaLabel.SetSkinColor(UITextMeshShadow.SkinColor.RankUp);
            rankDeltaLabel.SetText(delta.ToString());
        }
        else if (delta < 0)
        {
            rankDirections[0].SetActive(true);
            rankDeltaLabel.SetActive(true);
            rankDeltaLabel.SetSkinColor(UITextMeshShadow.SkinColor.RankDown);
            rankDeltaLabel.SetText(delta.ToString());
        }
        else
        {
            rankDirections[1].SetActive(true);
            rankDeltaLabel.SetActive(false);
        }
    }

    private void SetGuildInfo(GetLeaderboardResponseDto.PlayerDetailsDto details)
    {
        // Without both a guild name and an id, only the crest is hidden; guildInfo stays off as
        // Set left it.
        if (string.IsNullOrEmpty(details.GuildName) || string.IsNullOrEmpty(details.GuildId))
        {
            guildCrest.gameObject.SetActive(false);
            return;
        }

        guildInfo.SetActive(true);
        guildCrest.gameObject.SetActive(true);
        guildId = details.GuildId;
        UIGuildCrest.Set(guildCrest, details.GuildCrest);
        guildLabel.SetActive(true);
        guildLabel.SetText(details.GuildName);
    }

    /// <summary>
    /// With no listener the release is always accepted. After a drag, the flag is cleared and the
    /// release is not treated as a click.
    /// </summary>
    public override bool OnUp(Vector2 pos, bool retainHit)
    {
        if (evClickItem == null)
        {
            return true;
        }
        if (isDragging)
        {
            isDragging = false;
            return false;
        }

        evClickItem(this);
        return true;
    }

    /// <summary>
    /// Marks the touch as a drag so the following OnUp does not fire evClickItem.
    /// </summary>
    public override bool OnDrag(Vector2 pos, Vector2 delta)
    {
        if (evDragItem == null)
        {
            return true;
        }
        isDragging = true;

        evDragItem(this);
        return false;
    }
}
