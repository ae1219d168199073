/*
 * Chat panel for the public or the guild channel that sends messages and polls the server for new
 * and older ones. Typed text is filtered, then SendMsg posts it and shows a temporary local
 * message, which is removed if the server reports failure or a blacklist. TryGetMsg throttles
 * polling through lastUpdateTicks and the isRequestingUpdate flag before _GetMsg sends the
 * request. OnLoadMore asks for messages older than the panel's last item, one request at a time
 * and at most once per second. Server callbacks hand all panel and popup work to the Unity thread
 * through UnityThreadHelper.Dispatcher.
 */
using System;
using UnityEngine;


using System.Linq;
using System.Text.RegularExpressions;

using TelreVo.Ninja;
using TelreVo.Ninja.Game;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Net;

using TelreVo;
using TelreVo.Ninja.Game.Shared;

public class UIChannelChat : UIPanel 
{
	public enum ChannelUIID
	{
		Public = 1,
		Guild = 2,
	}
	
	/// <summary>
	/// Seconds between polls while the left panel is open; inactiveUpdateFeq applies while it is
	/// closed.
	/// </summary>
	[HideInInspector]
	public static float activeUpdateFeq = 15;
	
	[HideInInspector]
	public static float inactiveUpdateFeq = 60;

	public UIButton btnSend;
	public UIEditBox editBox;
	public UIChannelChat_Panel panel;
	public ActionList actionList;
	
	public UITextMeshShadow textLoading;
	
	[HideInInspector]
	public bool isRequestingUpdate = false;
	
	[HideInInspector]
	public bool isRequestingHistory = false;
	
	/// <summary>
	/// Sent as the Ticks cursor of each poll; CleanRefersh resets it to 0.
	/// </summary>
	[HideInInspector]
	public long lastRequestUpdateTicks = 0;
	
	[HideInInspector]
	public long lastRequestHistoryTicks = 0;
	
	/// <summary>
	/// World-clock ticks of the last poll; the error handler can set it in the future to delay the
	/// next poll.
	/// </summary>
	[HideInInspector]
	public long lastUpdateTicks = 0;
	
	[HideInInspector]
	public bool isFirstRequestUpdate = true;
	
	[HideInInspector]
	public string currCountry = string.Empty;
	
	public ChannelUIID channelUIId  { get; set; }

	
	public override string debugName()
	{
		return "UIChannelChat";
	}
	
	/// <summary>
	/// For the guild channel, the edit box and send button are hidden while the player has no
	/// guild. The message pool is cleared before the panel is forced to redraw.
	/// </summary>
	public override void OnShow ()
	{
		InputManager.Instance.keyboard.ForceClose();
		
		actionList.Hide();
		
		if(channelUIId == ChannelUIID.Guild)
		{
			string guildId = Player.Instance.UserState.Summary.GuildId;
			if(string.IsNullOrEmpty(guildId))
			{
				editBox.SetActive(false);
				btnSend.SetActive(false);
			}
			else
			{
				editBox.SetActive(true);
				btnSend.SetActive(true);
			}
		}
		
		panel.ClearPool();
		panel.ForceUpdate ();
	}
	
	/// <summary>
	/// Resets all cursors and timers to their start values, so the TryGetMsg call below passes the
	/// throttle and polls at once.
	/// </summary>
	public void CleanRefersh()
	{
		panel.Clear();
		isFirstRequestUpdate 		= true;
		lastUpdateTicks 			= 0;
		lastRequestUpdateTicks 		= 0;
		lastRequestHistoryTicks 	= 0;
		TryGetMsg();
	}
	
	public override void Start ()
	{
		base.Start ();
		
		// Both the send button and the edit box's done event end in SendMessage.
		btnSend.evClick += OnSendMessage;
		editBox.evDone += OnEditBoxDone;
		
		editBox.characterLimit = (int) GameDefinitions.DEF_GENERAL_CHAT_MESSAGE_LENGTH;
		
		panel._parent = this;

	}
	private void SendMessage()
	{	
		var msg = editBox.GetText();
		msg = GameData.Instance.profanityChecker.Filter(msg);
		SendMsg(msg);
		InputManager.Instance.keyboard.ForceClose();
		editBox.SetText( string.Empty );
	}
	
	public void OnEditBoxDone(UIEditBox sender)
	{
		SendMessage();
	}
	
	public void OnSendMessage(UIButton sender)
	{
		actionList.Hide();
		SendMessage();
	}
	
	/// <summary>
	/// Returns false only for the guild channel when the player has no guild. The public channel
	/// gets an empty id and true.
	/// </summary>
	private bool GetChannelId(out string str)
	{
		if(channelUIId == ChannelUIID.Guild)
		{
			str = Player.Instance.UserState.Summary.GuildId;
			if(string.IsNullOrEmpty(str))
				return false;
		}
		else
		{
			str = string.Empty;
		}
		
		return true;
	}

	public void SendMsg(string str)
	{
		string channelId;
		bool channelIdreturn = GetChannelId(out channelId);
		if(!channelIdreturn)
		{
			return;
		}
		
		
		var msg = new SendChannelMessage();
		try
		{
			// Turns typed escape sequences such as a backslash followed by n into real characters;
			// an invalid sequence throws ArgumentException, and the text is then kept as typed.
			str = Regex.Unescape(str);
		}
		catch(System.ArgumentException)
		{}
		
		try
		{
			msg.ChannelId 	= channelId;
			// Trimmed, cut to the chat length limit, then trimmed again because the cut can leave
			// trailing spaces.
			msg.Message 	= DrUtils.StringTruncate(str.Trim(), (int)GameDefinitions.DEF_GENERAL_CHAT_MESSAGE_LENGTH).Trim();
			msg.Country 	= GetCountry();
		}
		catch(System.Exception e)
		{
			UniversalLogger.LogInfo("Message send exception " + e.Message);
			return;
		}
		
		// Text that is empty after trimming is not sent and gets no temporary message.
		if(string.IsNullOrEmpty(msg.Message))
		{
			return;
		}
		
		Connection.Instance.Server.SendChannelMessage(msg, OnChannelMessageSent);

		try
		{
			// The temporary message shows the unescaped text before truncation; if adding it
			// throws, any partial entry is deleted.
			panel.AddTempMessage(str);
		}
		catch(System.Exception e)
		{
			panel.DeleteTempMessage();
			UniversalLogger.LogInfo("Failed to parse message " + e.Message);
		}
	}
	
	
	private void OnChannelMessageSent(Response response)
	{
		var dto = (SendChannelMessageResponseDto) response.Object;
		if(dto == null)
			return;
		
		// On r_ok the temporary message stays. Failure and blacklist remove it on the Unity
		// thread; a blacklist also fetches the ban details.
		switch (dto.RespondCode)
		{
		case (int)SendChannelMessageResponseDto.Respond.r_ok:
			
			break;
		case (int)SendChannelMessageResponseDto.Respond.r_fail:
			UniversalLogger.LogInfo("Cannot send channel message");
			UnityThreadHelper.Dispatcher.Dispatch(()=>
			{
				panel.DeleteTempMessage();
			});
			break;
		case (int)SendChannelMessageResponseDto.Respond.r_blacklist:
			UniversalLogger.LogInfo("You are blacklist!!");
			Connection.Instance.Server.RequestBlackListInfo(new RequestBlackListInfo(), OnRequestBlackListInfo);
			UnityThreadHelper.Dispatcher.Dispatch(()=>
			{
				panel.DeleteTempMessage();
			});
			break;
		};
	}
	
	void OnRequestBlackListInfo(Response response)
	{
		RequestBlackListInfoResponseDto dto 	= (RequestBlackListInfoResponseDto) response.Object;
		if(dto == null)										return;
		
		// EndTicks is read as UTC; the time left is its difference from the world clock, which is
		// then formatted for the popup.
		DateTime endTime 			= new DateTime(dto.EndTicks, DateTimeKind.Utc);
		TimeSpan leftTimeSpan 		= TimeSpan.FromTicks(endTime.Ticks - World.Instance.Clock.Ticks);
		
		Localization data 			= GameData.Instance.data.Localization;
		var title 					= data.Get(eLocalizationId.MSG_GEN_CHAT_UNAVAILABLE);
		string body 				= data.Get(eLocalizationId.MSG_GEN_CHAT_JUST_BANNED) + "\n\n";
		body 						+= data.Get(eLocalizationId.MSG_GEN_CHAT_BANNED_PERIOD_OF) + dto.Days + 
															data.Get(eLocalizationId.MSG_GEN_RANKINGS_TIMER_TIME_DAYS) + "\n";
		body 						+= data.Get(eLocalizationId.MSG_GEN_POPUP_TRY_AGAIN) + 
																StringUtils.FormatTimeString(leftTimeSpan, string.Empty);

		UnityThreadHelper.Dispatcher.Dispatch(()=>
		{
			UIMain.Instance.messageBox.Open(title, body, null);
		});
	}
	
	public void TryGetMsg()
	{
		World world = World.Instance;

		if(world == null)
			return;

		if(isRequestingUpdate) return;
		
		float period = 0;
		if(UIMain.Instance.leftPanel.isOpen)
		{
			period = activeUpdateFeq;
		}
		else
		{
			period = inactiveUpdateFeq;
		}

		// Example: with the left panel open the period is 15 s, or 150,000,000 ticks. If only
		// 100,000,000 ticks have passed since lastUpdateTicks, nothing is sent.
		if(world.Clock.Ticks - lastUpdateTicks < TimeSpan.FromSeconds(period).Ticks) 
			return;
		
		_GetMsg();
	}
	
	public void _GetMsg()
	{
		var currentTimeTicks = World.Instance.Clock.Ticks;
		// Guards direct callers while the error back-off has moved lastUpdateTicks into the
		// future.
		if(currentTimeTicks < lastUpdateTicks)
		{
			return;
		}
		
		string channelId;
		bool channelIdreturn = GetChannelId(out channelId);
		if(!channelIdreturn)
		{
			return;
		}
		
		var param 		= new GetChannelMessage();
		param.ChannelId = channelId;
		
		param.Ticks 	= lastRequestUpdateTicks;
		param.Country 	= GetCountry();
		
		lastUpdateTicks = currentTimeTicks;
		
		// Stays set until a callback clears it, so TryGetMsg sends no second poll while one is in
		// flight.
		isRequestingUpdate = true;
		Connection.Instance.Server.GetChannelMessage(param, OnGetMsgResponse, OnGetMsgErrorResponse);
	}
	
	bool OnGetMsgErrorResponse(ErrorResponse response)
	{
		try
		{
			isRequestingUpdate	= false;
			
			// Backs off by pushing the last update 5 s into the future, so the next poll waits 20
			// s with the panel open and 65 s with it closed.
			lastUpdateTicks 	= World.Instance.Clock.Ticks + TimeSpan.FromSeconds(5).Ticks;
		}
		catch(System.Exception)
		{}
		
		return true;
	}
	
	public string GetCountry()
	{
		// The result is cached after the first call. A missing PlayerPrefs value falls back to the
		// literal default, and the result is lower-cased.
		if(currCountry.Length > 0) return currCountry;
		
		currCountry = PlayerPrefs.GetString("DR_CountryCode");
		
		if(string.IsNullOrEmpty(currCountry))
		{
			currCountry = "sg";
		}
		
		currCountry = currCountry.ToLower();
		return currCountry;
	}

	private void OnGetMsgResponse(Response response)
	{
		var dto = (GetChannelMessageResponseDto) response.Object;
		
		if(dto == null)
		{
			OnGetMsgErrorResponse(null);
			return;
		}
		
		if(!dto.IsOk)
		{
			OnGetMsgErrorResponse(null);
			return;
		}
		
		// A reply for a guild other than the player's current one is dropped.
		if( channelUIId == ChannelUIID.Guild &&
			dto.ChannelId != Player.Instance.UserState.Summary.GuildId)
		{
			isRequestingUpdate = false;
			return;
		}
		
		if(dto.Messages.Count <= 0)
		{
			isFirstRequestUpdate = false;
			isRequestingUpdate = false;
			return;
		}
		
		// Reversed before it goes to the panel on the Unity thread.
		dto.Messages.Reverse();
		
   		panel._parent = this;
	
		UnityThreadHelper.Dispatcher.Dispatch(()=>
		{
			if(null != panel)
				panel.ProcessMessageList(dto, true);
		});
	}
	
	public void OnLoadMore()
	{
		string str;
		bool strReturn = GetChannelId(out str);
		if(!strReturn)
		{
			return;
		}
			
		// The public channel has an empty id, so history is only loaded for a guild.
		if(string.IsNullOrEmpty(str))
		{
			return;
		}
		
		if(isRequestingHistory)
		{
			return;
		}
		
		// Permits at most one history request per second.
		TimeSpan timeSpan = TimeSpan.FromTicks(World.Instance.Clock.Ticks-lastRequestHistoryTicks);
		if(timeSpan.TotalSeconds < 1)
		{
			return;
		}
		
		lastRequestHistoryTicks = World.Instance.Clock.Ticks;
		var dto = panel.GetLastMessageItem();
		if(dto == null)
		{
			return;
		}
		
		var param 			= new GetChannelMessage();
		param.ChannelId 	= str;
		// Uses the ticks of the panel's last message as the cursor, and IsGetHistory marks the
		// request as a history request.
		param.Ticks 		= dto.Ticks;
		param.Country 		= GetCountry();
		param.IsGetHistory 	= true;
		
		isRequestingHistory = true;
		
		if(textLoading != null)
			textLoading.SetActive(true);
		
		Connection.Instance.Server.GetChannelMessage(param, OnGetMoreMsgResponse, OnGetMoreMsgErrorResponse);
	}
	
	bool OnGetMoreMsgErrorResponse(ErrorResponse response)
	{
		isRequestingHistory = false;
		textLoading.SetActive(false);
		return true;
	}
	
	private void OnGetMoreMsgResponse(Response response)
	{
		var dto = (GetChannelMessageResponseDto) response.Object;
		
		if(dto == null)
		{
			UnityThreadHelper.Dispatcher.Dispatch(()=>
			{
				OnGetMoreMsgErrorResponse(null);
			});
			return;
		}
		
		if(!dto.IsOk)
		{
			UnityThreadHelper.Dispatcher.Dispatch(()=>
			{
				OnGetMoreMsgErrorResponse(null);
			});
			return;
		}
		
		if(dto.Messages.Count == 0)
		{
			isRequestingHistory = false;
			
			UnityThreadHelper.Dispatcher.Dispatch(()=>
			{
				textLoading.SetActive(false);
			});
		}
		else
		{
			UnityThreadHelper.Dispatcher.Dispatch(()=>
			{
				if(null != panel)
					panel.ProcessHistoryList(dto);
			});
		}
	}
}
