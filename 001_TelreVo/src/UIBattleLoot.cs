/*
 * Drives the battle HUD panel for a base attack: loot counters, percent destroyed with its damage
 * bar, conquest stars, countdown timers and the attacker and defender name plates. Start resets
 * stars and damage and caches the damage bar's rest position. Update uses that position for a
 * vertical bounce of the bar, which SetStars restarts once the previous bounce has finished. Each
 * loot setter shows the looted amount here and forwards the same pair to UIBattleMain, which
 * displays what remains. SetPVP, SetReplay, SetPVE and SetBattleConfiguration switch the visible
 * buttons, texts and rating groups for the kind of battle.
 */
using UnityEngine;
// defines the output when attacking the enemy base

public class UIBattleLoot : MonoBehaviour
{
    public UITextMeshShadow GoldDustLootBar;
    public UITextMeshShadow EssenceLootBar;
    public UITextMeshShadow RainbowEssenceLootBar;
    public UITextMeshShadow LoseRating;
    public UITextMeshShadow WinRating;
    public UITextMeshShadow PercentDestroyed;
    public exSpriteBorder DamageBarInner;
    public UIProgressBar DamageBar;

    /// <summary>
    /// Cached in Start; Update offsets this transform from DamageBarLocalPos and puts it back there
    /// when the bounce ends.
    /// </summary>
    Transform DamageBarTrans;
    Vector3 DamageBarLocalPos;

    public UITextMeshShadow Stars;
    public UITextMeshShadow Timer;     // UITextMeshShadow showing the countdown. 

    public UITextMeshShadow BigTimer;
    public UIButton EndBattleBtn;
    public UITextMeshShadow EndBattleBtnText;  // shows the button text either end BATTLE or Back. 
    public UITextMeshShadow SurrenderBtnText;  // shows the button text either surrender BATTLE or Back. 
    public UIButton NextMapBtn;               // the button that kicks off a new mission battle
    public UITextMeshShadow NextMapCost;    // the label on the next button that shows you how much it costs to kick off a PVP battle ( to scout enemy bases for attack)

    public UITextMeshShadow DefenderName;
    public UITextMeshShadow DefenderMode;

    public UITextMeshShadow AttackerName;
    public UITextMeshShadow AttackerMode;
    public UITextMeshShadow AttackerGuild;
    public exSprite AttackerGuildCrest;
    public UITextMeshShadow DefenderGuild;
    public exSprite DefenderGuildCrest;
    public UITextMeshShadow AttackerTitle;
    public UITextMeshShadow DefenderTitle;
    public UIBattleTrophies Trophies;
    public UIRatingIcon DefenderRatingIcon;
    public UIRatingIcon AttackerRatingIcon;

    float bounceTimer;      // keeps track of the bounce timing.
    /// <summary>
    /// Length of the UIPanelOpen curve; the bounce is idle whenever bounceTimer has reached it.
    /// </summary>
    float duration;
    public GameObject WinRatingGroup;
    public GameObject LoseRatingGroup;

    public UITextMeshShadow textLevelVisit;
    public exSprite imgPlayerTitleVisit;
    public exSprite iconPlayerTitleVisit;
    public UITextMeshShadow playerNameVisit;
    public UITextMeshShadow playerTitleTextVisit;
    public UITextMeshShadow ValorPointsVisit;
    public UIRatingIcon RatingIconVisit;

    public void Start()
    {
        // These run before bounceTimer and duration are taken from the curve; setting both to its
        // length afterwards leaves the bounce idle when the panel opens.
        SetStars(0);
        SetPercentDestroyed(0.0f);
        DamageBarTrans = DamageBar.transform;
        DamageBarLocalPos = DamageBarTrans.localPosition;

        bounceTimer = duration = CurveHelper.Instance.GetDuration(CurveHelper.Instance.UIPanelOpen);
        NextMapBtn.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides the crest when either argument is null or the player has no guild id, otherwise shows
    /// it with the summary's crest.
    /// </summary>
    private void SetGuildIcon(exSprite guildIcon, TelreVo.Ninja.Game.ServiceModel.Dtos.PlayerSummaryDto summary)
    {
        if (guildIcon == null || summary == null)
        {
            if (guildIcon != null)
                guildIcon.gameObject.SetActive(false); 
            return; 
        }

        if (string.IsNullOrEmpty(summary.GuildId))
        {
            guildIcon.gameObject.SetActive(false);
        }
        else
        {
            guildIcon.gameObject.SetActive(true);
            UIGuildCrest.Set(guildIcon, summary.GuildCrest);
        }
    }

    /// <summary>
    /// Fills the visit plates from the local player's own map summary and passes that summary to
    /// SetDefender, so the defender side shows the player's name, title, guild and rating.
    /// </summary>
    public void SetVisit()
    {
        var playerSummary = Player.Instance.MapState.Summary;

        textLevelVisit.SetText(playerSummary.Level.ToString());
        ValorPointsVisit.SetText(playerSummary.Rating.ToString());
        RatingIconVisit.Set(playerSummary.Rating);

        var atlasShop = UIMain.Instance.atlasShop;
        var localize = GameData.Instance.data.Localization;
        TelreVo.Ninja.Game.Shared.ePlayerTitleId idTitle = TelreVo.Ninja.Game.Shared.ePlayerTitleId.TBS_DEFAULT_TITLE;

        // An empty title keeps the default title id; a non-empty one must match an ePlayerTitleId
        // name exactly, since Enum.Parse throws ArgumentException otherwise.
        if (!string.IsNullOrEmpty(playerSummary.Title))
        {
            idTitle = (TelreVo.Ninja.Game.Shared.ePlayerTitleId)System.Enum.Parse(typeof(TelreVo.Ninja.Game.Shared.ePlayerTitleId), playerSummary.Title);

        }
        TelreVo.Ninja.Game.Shared.PlayerData playerData = GameData.Instance.data.PlayerData;
        TelreVo.Ninja.Game.Shared.TitleProperties titleProperties = playerData.GetTitleProperties(idTitle);

        string playerTitleName = localize.Get(titleProperties.name);
        SetDefender(playerSummary.Name, playerTitleName, playerSummary);

        playerNameVisit.SetText(playerSummary.Name);
        playerTitleTextVisit.SetText(playerTitleName);
        // GetIndexByName gives -1 when the atlas has no frame of that name, and the frame image is
        // then hidden instead of drawn.
        int spriteIndex = atlasShop.GetIndexByName(titleProperties.frameName);
        if (spriteIndex != -1)
        {
            if (imgPlayerTitleVisit.gameObject.activeSelf == false)
                imgPlayerTitleVisit.gameObject.SetActive(true);

            imgPlayerTitleVisit.SetSprite(atlasShop, spriteIndex, false);
        }
        else
        {
            imgPlayerTitleVisit.gameObject.SetActive(false);
        }

        if (iconPlayerTitleVisit.gameObject.activeSelf == false)
            iconPlayerTitleVisit.gameObject.SetActive(true);
        spriteIndex = atlasShop.GetIndexByName(titleProperties.iconName);
        iconPlayerTitleVisit.SetSprite(atlasShop, spriteIndex, false);
    }

    /// <summary>
    /// Without a summary the guild, crest, rating icon and title are hidden and the labels move
    /// into the freed space (name 120 left, mode 51.5 up); with one, they are filled from it.
    /// </summary>
    public void SetDefender(string name, string label, TelreVo.Ninja.Game.ServiceModel.Dtos.PlayerSummaryDto summary = null)
    {
        DefenderName.SetText(name);
        DefenderMode.SetText(label);

        if (summary == null)             // not LBS_PLAYER_BASE_000
        {
            DefenderGuild.SetActive(false);
            DefenderGuildCrest.gameObject.SetActive(false);
            DefenderRatingIcon.gameObject.SetActive(false);
            DefenderName.transform.localPosition     -= Vector3.right  * 120f;
            DefenderMode.transform.localPosition     += Vector3.up     * 51.5f;
            DefenderTitle.gameObject.SetActive(false);
            return;
        }

        DefenderGuild.SetText(summary.GuildName);
        SetGuildIcon(DefenderGuildCrest, summary);
        DefenderRatingIcon.Set(summary.Rating);
        DefenderTitle.SetText(GameData.Instance.data.Localization.GetTitleName(summary.Title));
    }
    /// <summary>
    /// Works like SetDefender for the attacker plate, except that without a summary the name moves
    /// 120 right instead of left.
    /// </summary>
    public void SetAttacker(string name, TelreVo.Ninja.Game.ServiceModel.Dtos.PlayerSummaryDto summary = null )
    {
        AttackerName.SetText(name);

        if (summary == null)        // // not LBS_PLAYER_BASE_000
        {
            AttackerGuild.SetActive(false);
            AttackerGuildCrest.gameObject.SetActive(false);
            AttackerRatingIcon.gameObject.SetActive(false);
            AttackerName.transform.localPosition     += Vector3.right  * 120f;
            AttackerMode.transform.localPosition     += Vector3.up     * 51.5f;
            AttackerTitle.gameObject.SetActive(false);
            return;
        }

        AttackerGuild.SetText(summary.GuildName);
        SetGuildIcon(AttackerGuildCrest, summary);
        AttackerRatingIcon.Set(summary.Rating);
        AttackerTitle.SetText(GameData.Instance.data.Localization.GetTitleName(summary.Title));
    }

    /// <summary>
    /// Shows the looted amount here; UIBattleMain shows max minus amt, so amt 300 and max 1000
    /// leave 700 on its counter.
    /// </summary>
    public void SetGoldDustLoot(int amt, int max)
    {
        GoldDustLootBar.SetText(amt.ToString());
        UIBattleMain.Instance.RefreshGoldText(amt, max);
    }

    public void SetEssenceLoot(int amt, int max)
    {
        EssenceLootBar.SetText(amt.ToString());
        UIBattleMain.Instance.RefreshEssenceText(amt, max);
    }

    public void SetRainbowEssenceLoot(int amt, int max)
    {
        RainbowEssenceLootBar.SetText(amt.ToString());
        UIBattleMain.Instance.RefreshRainbowEssenceText(amt, max);
    }

    public void SetWinLoseRating(int win, int lose)
    {
        WinRating.SetText(win.ToString());
        LoseRating.SetText(lose.ToString());
    }

    /// <summary>
    /// The value is clamped to 0..100 for both bar and label; the label truncates, so 99.7 shows as
    /// 99% while the bar gets 99.7.
    /// </summary>
    public void SetPercentDestroyed(float percent)
    {
        string msg = GameData.Instance.data.Localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_OVERALL_DAMAGE);
        float percentClamped = Mathf.Clamp(percent, 0f, 100f);
        PercentDestroyed.SetText(msg + ((int)percentClamped).ToString() + "%");
        DamageBar.value = percentClamped;        
    }

    /// <summary>
    /// Sets the star label, turns the inner damage bar orange-yellow exactly when star equals 1,
    /// and restarts the bounce only if the previous one has finished, so a running bounce is never
    /// cut short.
    /// </summary>
    public void SetStars(int star)
    {
        string star_msg = GameData.Instance.data.Localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_NAME_ITY_TROPHY_CONQUEST);
        Stars.SetText(string.Format("{0} {1}", star, star_msg));

        if (star == 1)
        {
            DamageBarInner.color = new Color(1.0f, 0.73f, 0.0f);
        }

        // Refresh the bounce effect.
        if (bounceTimer >= duration)
        {
            bounceTimer = 0.0f;
        }
    }

    /// <summary>
    /// Advances the bounce at twice real time; the bar sits at its rest position plus (t - 1) * 500
    /// upward, so a curve value of 1 puts it at rest and 0 puts it 500 units below.
    /// </summary>
    public void Update()
    {
        if (bounceTimer < duration)
        {
            float t = CurveHelper.Instance.UIPanelOpen.Evaluate(bounceTimer);
            DamageBarTrans.localPosition = DamageBarLocalPos + Vector3.up * (t - 1.0f) * 500.0f;
 
            bounceTimer += Time.deltaTime * 2.0f;

            // Ending puts the bar exactly at rest and clamps the timer, so the bounce stays idle
            // until SetStars resets it.
            if (bounceTimer >= duration)
            {                
                DamageBarTrans.localPosition = DamageBarLocalPos;               
                bounceTimer = duration;
            }
        }
    }

    /// <summary>
    /// Shows the large countdown digit only for 0 &lt; seconds &lt; 3 and hides it otherwise; the
    /// digit is rounded up, so 2.1 shows 3.
    /// </summary>
    public void SetBigTimer(float seconds)
    {         
        if (seconds > 0.0f && seconds < 3.0f)
        {
            if (!BigTimer.gameObject.activeSelf)
                BigTimer.SetActive(true);

            BigTimer.SetText(Mathf.CeilToInt(seconds).ToString());

            int wholeSeconds = (int)seconds;
            float timeLeft = seconds - wholeSeconds;

            // Scale from the fractional part f is max(0, 4f - 3)^2 + 1. For 2.9, f is 0.9, giving
            // 0.6^2 + 1 = 1.36; any f at or below 0.75 gives 1, so each new digit appears at up to
            // nearly 2x and shrinks to normal within its first quarter second.
            timeLeft = timeLeft * 4.0f - 3.0f;
            timeLeft = Mathf.Max(0f, timeLeft);
            timeLeft = timeLeft * timeLeft + 1.0f;
            BigTimer.transform.localScale = Vector3.one * timeLeft;
        }
        else
        {
            BigTimer.SetActive(false);
        }
    }
        

    public void SetTimer(float seconds)
    {
		// Rounding up turns any value above -2 and up to -1 into -1, the infinite-timer marker;
		// the dashes are written only while Timer is active, and the method returns either way.
		int currentSeconds = Mathf.CeilToInt(seconds);
        if ( currentSeconds == -1 ) // infinite timer
        {
            if ( Timer.gameObject.activeSelf )
            {
                Timer.SetText("--:--");
            }
            return;
        }

		System.TimeSpan ts = System.TimeSpan.FromSeconds((double)currentSeconds);
        Timer.SetText(StringUtils.FormatTimeString(ts, string.Empty));
    }

    /// <summary>
    /// Hides the next-map button in revenge battles and shows the match cost for the player's Tree
    /// of Life level; if GetMatchCost returns false the cost label keeps its previous text.
    /// </summary>
    public void SetPVP()
    {
		NextMapBtn.gameObject.SetActive(!World.Instance.RevengeFlag);
        int level = TelreVo.Ninja.Game.Shared.WorldDtoHelper.TreeOfLifeLevel(Player.Instance.UserState.Dto.World);
        TelreVo.Ninja.Game.Shared.eItemTypeId cost;
        int amount;
        if (GameData.Instance.data.ProgressionData.GetMatchCost(level, out cost, out amount))
        {
            NextMapCost.SetText(amount.ToString());
        }   
        WinRatingGroup.SetActive(true);
        LoseRatingGroup.SetActive(true);
    }

    /// <summary>
    /// Replays hide the next-map button and relabel the end-battle button with the localized back
    /// text.
    /// </summary>
    public void SetReplay()
    {
        NextMapBtn.gameObject.SetActive(false);
        WinRatingGroup.SetActive(true);
        LoseRatingGroup.SetActive(true);             
        var localStr = GameData.Instance.data.Localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_BACK_BTN);        
        EndBattleBtnText.SetText(localStr);
    }

    public void SetPVE()
    {
        WinRatingGroup.SetActive(false);
        LoseRatingGroup.SetActive(false);
    }
    /// <summary>
    /// For replays the surrender label's localization id becomes the back text; in every case the
    /// next-map button and end-battle label are hidden and the surrender label shown.
    /// </summary>
    public void SetBattleConfiguration(bool IsReplay)
    {
        if (IsReplay)
        {
            SurrenderBtnText.locId = TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_BACK_BTN.ToString();

        }
        NextMapBtn.gameObject.SetActive(false);
        EndBattleBtnText.gameObject.SetActive(false);
        SurrenderBtnText.gameObject.SetActive(true);
    }
}
