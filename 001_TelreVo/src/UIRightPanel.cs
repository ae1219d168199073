using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Net;

public class UIRightPanel : UIEntity
{
	public exSpriteBorder background;
	public UIInboxMessage_Panel inbox;
	public UIButton openClose;
	public UIButton claimAll;
	public UIButton promotion;
	public GameObject openSprite;
	public GameObject closeSprite;
	public bool isOpen
    {
        get;
        private set;
    }
	public GameObject newTag;
	public UITextMeshShadow newText;
	
	private bool isMoving;
	private float width;
	private static float speed = 3000f;
	private float detlaX;
	private float orgX;
	[HideInInspector]
	public bool isRequesting = false;
	[HideInInspector]
	public long lastUpdateTicks = 0;
	private int newCount = 0;
	[HideInInspector]
	public long InBoxLastReadTicks = 0;
	
	public override string debugName() { return "UIRightPanel"; }
	private bool isFirst = true;
	[HideInInspector]
	public bool isFirstRequest = true;
	private float activeUpdateFeq = 15f;
	private float inactiveUpdateFeq = 60f;

	public void Refersh()
	{
		claimAll.SetActive(inbox.HaveAnyResourceMessage());
	}

	public override void Start()
	{
		base.Start();

		isOpen = false;
		openSprite.SetActive(true);
		closeSprite.SetActive(false);

		width = background.width * background.scale.x - 1;

		openClose.evClick += OnOpenClose;
		claimAll.evClick += OnClaimAll;
		promotion.evClick += OnPromotion;

		InBoxLastRead_GetFromDevice();
	}

	public void MovePanel()
	{
		if(!isMoving)
			return;

		float dist = speed * Time.deltaTime;

		if(isOpen)
		{
			detlaX -= dist;
			if(detlaX <= -width)
			{
				detlaX = -width;
				isMoving = false;
				openSprite.SetActive(false);
				closeSprite.SetActive(true);
			}
		}
		else
		{
			detlaX += dist;
			if(detlaX > 0)
			{
				detlaX = 0;
				isMoving = false;
				openSprite.SetActive(true);
				closeSprite.SetActive(false);
			}
		}

		transform.position = new Vector3(orgX + detlaX, transform.position.y, transform.position.z);
	}

	public override void OnUpdate(float deltaT)
	{
		base.OnUpdate(deltaT);
		MovePanel();
		TryGetMsg();
	}

	public void OnPromotion(UIButton sender)
	{
		Application.OpenURL("http://ninja.preregister.example/PreRegister.html?PlayerId=" + Player.Instance.UserState.Dto.Id);
	}

	public void OnClaimAll(UIButton sender)
	{
		inbox.ClaimAll();
	}

	public void OnOpenClose(UIButton sender)
	{
		InputManager.Instance.keyboard.ForceClose();
		InputManager.Instance.modeGUI.cacheUI = isOpen;

		if(isFirst)
		{
			orgX = transform.position.x;
			GetComponent<exViewportPosition>().enabled = false;

			isFirst = false;
		}
		isOpen = !isOpen;
		isMoving = true;
		if(isOpen)
		{
			inbox.ForceUpdate();
			ResetNewCount();
			var left = UIMain.Instance.leftPanel;
			if(left.isOpen)
				left.OnOpenClose(null);
		}
		else
		{
			inbox.ClearPool();
		}
	}

	public void TryGetMsg()
	{
		var world = World.Instance;
		if(world == null)
			return;
		if(isRequesting)
			return;

		float feq;
		if(isOpen)
			feq = activeUpdateFeq;
		else
			feq = inactiveUpdateFeq;
		if(world.Clock.Ticks - lastUpdateTicks < System.TimeSpan.FromSeconds(feq).Ticks)
			return;

		_GetMsg();
	}

	public void _GetMsg()
	{
		if(isRequesting)
			return;
		var clock = World.Instance.Clock.Ticks;
		if(clock < lastUpdateTicks)
			return;
		var r1 = new TelreVo.Ninja.Game.ServiceModel.Dtos.GetInboxMessage();
		r1.Ticks = lastUpdateTicks;
		Connection.Instance.Server.GetInboxMessage(r1, OnGetMsgResponse, OnGetMsgErrorResponse);
		lastUpdateTicks = clock;
		isRequesting = true;
	}

	private bool OnGetMsgErrorResponse(TelreVo.Ninja.Game.ServiceModel.Dtos.ErrorResponse response)
	{
		try
		{
			UniversalLogger.LogWarning("OnGetMsgErrorResponse");
			isRequesting = false;
			lastUpdateTicks = World.Instance.Clock.Ticks + System.TimeSpan.FromSeconds(5).Ticks;
		}
		catch(System.Exception)
		{
		}
		return true;
	}

	private void OnGetMsgResponse(TelreVo.Ninja.Net.Response response)
	{
		var dto = (TelreVo.Ninja.Game.ServiceModel.Dtos.GetInboxMessageResponseDto)response.Object;
		if(dto == null)
		{
			OnGetMsgErrorResponse(null);
			return;
		}
		if(dto.IsOk == false)
		{
			OnGetMsgErrorResponse(null);
			return;
		}
		if(dto.Messages.Count <= 0)
		{
			isFirstRequest = false;
			isRequesting = false;
			return;
		}
		dto.Messages.Reverse();
		UnityThreadHelper.Dispatcher.Dispatch(() =>
		{
			if(null == this.inbox)
				return;
			this.inbox.ProcessMessageList(dto);
			return;
		}, true);
	}

	private void ResetNewCount()
	{
		newCount = 0; 
		newTag.SetActive(false);
		InBoxLastRead_Save(World.Instance.Clock.Ticks);
	}
	
	public void IncomeingMessage(long ticks)
	{
		if(InBoxLastReadTicks > ticks)
			return;

		if(isOpen)
		{
			InBoxLastRead_Save(ticks);
		}
		else
		{
			newTag.SetActive(true);
			newCount++;
			if(newCount > 99)
				newText.SetText("99+");
			else
				newText.SetText("" + newCount);
		}
	}
	
	public void InBoxLastRead_Save(long ticks)
	{
		InBoxLastReadTicks = ticks;
		Preferences.ePreferences pref = Preferences.ePreferences.inboxLastRead;
		Preferences pInstance = Preferences.Instance;
		pInstance.Set(pref, ticks.ToString());
	}

	public void InBoxLastRead_GetFromDevice()
	{
		Preferences.ePreferences pref = Preferences.ePreferences.inboxLastRead;
		Preferences pInstance = Preferences.Instance;
		string strJson = pInstance.Get(pref);
		if (string.IsNullOrEmpty(strJson)) {
			return;
		}
		InBoxLastReadTicks = long.Parse(strJson);
	}
}
