/*
 * A button with enabled and disabled sprite sets and a countdown label. SetDisbale shows the
 * disabled look and, for a positive finish time, runs PerSecondUpdate every second. That update
 * shows the time left until the world clock passes the finish time, then stops itself and
 * re-enables the button.
 */
using System;
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class UICommandButton : UIButton
{
	public UITextMeshShadow textTimer;
	
	public Texture2D enableBackground;
	public Texture2D disableBackground;
	public Texture2D enableIcon;
	public Texture2D disableIcon;

	public exSprite icon;

	private long finishTime;
	
	private static string invokeName = "PerSecondUpdate";

	public override string debugName() { return "UICommandButton"; }

	public bool IsEnable { get; private set; }
	
	public void SetFinishTime(long finishTime)
	{
		// A zero or negative time starts no countdown, so a button disabled this way stays
		// disabled.
		if (finishTime > 0)
		{
			InvokeRepeating(invokeName, 0, 1);
			textTimer.SetActive(true);
			textTimer.SetText(string.Empty);
			this.finishTime = finishTime;
		}
	}

	public void SetDisbale(long finishTime)
	{
		SetEnable(false);
		CancelInvoke(invokeName);
		SetFinishTime(finishTime);
	}

	public void SetEnable(bool isEnabled = true)
	{
		// Each call hides the timer label, and SetFinishTime shows it again; with no exSprite on
		// this object, only IsEnable changes.
		if (textTimer != null) textTimer.gameObject.SetActive(false);
		
		IsEnable = isEnabled;
		var exSprite = gameObject.GetComponent<exSprite>();
		if (exSprite == null)
			return;
		var atlas = icon.atlas;
		int iconId = -1;
		if (isEnabled)
		{
			SetSprite(enableBackground.name);
			iconId = atlas.GetIndexByName(enableIcon.name);
		}
		else
		{
			SetSprite(disableBackground.name);
			iconId = atlas.GetIndexByName(disableIcon.name);;
		}
		
		icon.SetSprite(atlas, iconId, true);
	}
	
	public override void Start ()
	{
		base.Start();
		InvokeRepeating ("PerSecondUpdate", 0, 1);
	}
	
	private void PerSecondUpdate()
	{
		if (textTimer == null)
			return;
		
		// finishTime and the clock are compared in ticks; once the remaining time drops below
		// zero, the countdown ends.
		TimeSpan totalTime = TimeSpan.FromTicks(finishTime - World.Instance.Clock.Ticks);
		
		if (totalTime.Ticks < 0)
		{
			CancelInvoke(invokeName);
			SetEnable(true);
			textTimer.SetActive(false);
		}
		else
		{
			textTimer.SetText(StringUtils.FormatTimeString(totalTime, string.Empty));
		}
	}
}
