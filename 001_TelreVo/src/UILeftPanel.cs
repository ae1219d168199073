/*
 * A side panel with public and guild chat that slides open and closed horizontally. It shows
 * either the player's guild name and crest or a no-guild or rebuild-fort prompt, and it counts
 * unread guild messages. OnOpenClose toggles isOpen and starts the motion. MovePanel runs from
 * OnUpdate every frame and moves detlaX toward width or toward 0, placing the panel at orgX plus
 * detlaX. Unread messages are compared with a last-read tick value kept in Preferences. Opening
 * the panel resets the count, saves the world clock's ticks and closes the right panel if it is
 * open.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.GameData;

public class UILeftPanel : UIPage
{
	public exSpriteBorder background;
    public UIChannelChat    publicChat;
    public UIChannelChat    guildChat;

    public UIButton         openClose;
    public GameObject       openSprite;
    public GameObject       closeSprite;

    public UIButton         guildInfo;
    public UITextMeshShadow guildName;
    public exSprite         guildCrest;
    public GameObject       newTag;
    public UITextMeshShadow newText;

    public GameObject       noGuildGroup;
    public UITextMeshShadow noGuildText;

    public GameObject       rebuildGuildGroup;
    public UITextMeshShadow rebuildGuildText;

    /// <summary>
    /// True until the first open/close click, which records orgX and turns off viewport
    /// positioning.
    /// </summary>
    bool isFirst = true;
    bool isMoving = false;
    float width;
    /// <summary>
    /// Current slide offset from orgX, kept between 0 (closed) and width (open).
    /// </summary>
    float detlaX;
    float orgX;
    int newCount;
    /// <summary>
    /// Slide speed in position units per second; MovePanel multiplies it by Time.deltaTime.
    /// </summary>
    static float speed = 3000.0f;

    public override string debugName() { return "UISidePanel"; }
    public bool isOpen
    {
        get;
        private set;
    }
 
    public override void Start()
    {
        base.Start();

        isOpen = false;
        openSprite.SetActive(true);
        closeSprite.SetActive(false);

        // The slide distance is the scaled background width minus one, so a width of 200 at scale
        // 1.5 gives 299.
        width = background.width * background.scale.x - 1;

        openClose.evClick += OnOpenClose;
        guildInfo.evClick += OnGuildInfo;

        publicChat.channelUIId = UIChannelChat.ChannelUIID.Public;
        guildChat.channelUIId  = UIChannelChat.ChannelUIID.Guild;

        GuildRead_GetFromDevice();

        publicChat.panel.GetMuteListFromDevice();
    }

    public void CleanRefershGuild()
    {
        guildChat.CleanRefersh();
        Refersh();
    }

    public void Refersh()
    {
        // Both objects are activated while SetGuildData runs; each one that was inactive before is
        // deactivated again afterwards.
        bool a = gameObject.activeSelf;
        bool b = guildChat.activeSelf();

        gameObject.SetActive(true);
        guildChat.SetActive(true);

        SetGuildData();

        if (a == false) gameObject.SetActive(false);
        if (b == false) guildChat.SetActive(false);
    }

    void ResetNewCount()
    {
        newCount = 0;
        newTag.SetActive(false);
        // Saving the current world ticks marks every guild message received up to now as read.
        GuildLastRead_Save(World.Instance.Clock.Ticks);
    }
    [HideInInspector]
    public long GuildLastReadTicks;
    public void GuildLastRead_Save(long ticks)
    {
        // The value is stored as a decimal string under guildLastRead and read back by
        // GuildRead_GetFromDevice.
        GuildLastReadTicks = ticks;
        Preferences.ePreferences key = Preferences.ePreferences.guildLastRead;
        Preferences pref = Preferences.Instance;
        pref.Set(key, ticks.ToString());
    }
    public void GuildRead_GetFromDevice()
    {
        Preferences.ePreferences key = Preferences.ePreferences.guildLastRead;
        Preferences pref = Preferences.Instance;
        string str = pref.Get(key);

        // If nothing is stored, GuildLastReadTicks keeps its current value.
        if (string.IsNullOrEmpty(str))
            return;

        // long.Parse throws if the stored text is not a valid long.
        GuildLastReadTicks = long.Parse(str);
    }

	public void IncomeingMessage(long ticks)
	{
		// Messages older than the last read time are ignored; a message with equal ticks is still
		// counted.
		if (GuildLastReadTicks  > ticks) return;
		// While the panel is open, an incoming message counts as read at once and only moves the
		// saved time forward.
		if (isOpen == true)
		{
			GuildLastRead_Save(ticks);
			return;
		}

		newTag.SetActive(true);
		newCount++;
		// From 100 unread messages on the label shows "99+", while newCount keeps counting.
		if (newCount > 99) newText.SetText("99+");                    
		else               newText.SetText("" + newCount);
	}

    public void SetGuildData()
    {
        PlayerSummaryDto summary = Player.Instance.UserState.Summary;
        if (summary == null)
            return;

        if (string.IsNullOrEmpty(summary.GuildId) == true) // Guild Info not
        {
            guildName.SetActive(false);
            guildCrest.gameObject.SetActive(false);

            // check fort
            int gLv = WorldDtoHelper.GuildLevel(World.Instance.Dto);
            Localization loca = GameData.Instance.data.Localization;
            // With no guild, the guild fort level chooses the prompt: level 0 or below shows the
            // rebuild text with the fort name formatted into the message.
            if (gLv <= 0) // Fort not have
            {
                guildInfo.SetActive(false);
                rebuildGuildGroup.SetActive(true);
                noGuildGroup.SetActive(false);
                string msg = loca.Get(eLocalizationId.MSG_GEN_REPAIR_GUILD_FORT_2);
                string fortName = loca.Get(eLocalizationId.MSG_NAME_BBS_GUILD_FORT);
                string formatMsg = System.String.Format(msg, fortName);
                rebuildGuildText.SetText(formatMsg);
            }
            else // not have
            {
                guildInfo.SetActive(true);
                noGuildGroup.SetActive(true);
                rebuildGuildGroup.SetActive(false);
                noGuildText.SetText(loca.Get(eLocalizationId.MSG_GEN_REPAIR_GUILD_FORT));
            }
        }
        else // Have Guild Info
        {
            guildInfo.SetActive(true);
            noGuildGroup.SetActive(false);
            rebuildGuildGroup.SetActive(false);

            guildName.SetActive(true);
            guildCrest.gameObject.SetActive(true);

            guildName.SetText(summary.GuildName);
            UIGuildCrest.Set(guildCrest, summary.GuildCrest);
        }
    }

    public void MovePanel()
    {
        if (isMoving == false)
            return;

        float moveAmount = speed * Time.deltaTime;
        // With speed 3000 and a deltaTime of 0.02 the panel moves 60 units a frame, so a width of
        // 299 opens in 5 frames and the last step is clamped to width.
        if (isOpen == true)
        {
            detlaX += moveAmount;
            if (detlaX >= width)
            {
                detlaX = width;
                isMoving = false;
                openSprite.SetActive(false);
                closeSprite.SetActive(true);
            }
        }
        else
        {
            detlaX -= moveAmount;
            // When closing, the offset is clamped to 0 and the open/close sprites swap back.
            if (detlaX < 0.0f)
            {
                detlaX = 0.0f;
                isMoving = false;
                openSprite.SetActive(true);
                closeSprite.SetActive(false);
            }

        }

        // Only x changes; y and z keep the panel's current values.
        transform.position = new Vector3(orgX + detlaX, transform.position.y, transform.position.z);
    }

    public override void OnUpdate(float deltaT)
    {
        base.OnUpdate(deltaT);
        MovePanel();

        // Get New
        TryGetMsg();
    }

    public void OnGuildInfo(UIButton sender)
    {
        UIMain.Instance.OnGuildCommand(null);
    }

    public void OnOpenClose(UIButton sender)
    {
        InputManager.Instance.keyboard.ForceClose();

        // Player Position Cache
        InputManager.Instance.modeGUI.cacheUI = isOpen;

        if (isFirst == true)
        {
            // orgX is read here, on the first click, and fixes the closed position for every later
            // slide.
            orgX = transform.position.x;
            GetComponent<exViewportPosition>().enabled = false;
            isFirst = false;
            ShowPage(0);

            Refersh();
        }

        isOpen = !isOpen;
        isMoving = true;
        if (isOpen == true)
        {
            // Opening clears the unread badge and closes the right panel, so the two side panels
            // are never open together.
            ResetNewCount();

            UIRightPanel rp = UIMain.Instance.rightPanel;
            if (rp.isOpen == true)
                rp.OnOpenClose(null);
        }
    }

    public void TryGetMsg()
    {
        // Both channels are polled on every OnUpdate, whether the panel is open or not.
        publicChat.TryGetMsg();
        guildChat.TryGetMsg();
    }
}
