/*
 * Serializes popups: callbacks queue up in order, and only one runs at a time. The isShowing flag
 * stays set until Hide is called, and Hide then starts the next queued popup. A popup that never
 * calls Hide stalls the queue.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

////////////////////////////////////////////////////////////////////////////////////

public class UIPopupManager
{
	//--------------------------------------------------------------------------
	public delegate void UIPopup();
	Queue<UIPopup> qEvent = new Queue<UIPopup>();

	public UIPopupManager()
	{
		isShowing = false;
	}

	//--------------------------------------------------------------------------
	public bool isShowing { get; private set; }
	
	public void QueuePopup(UIPopup p)
	{
		qEvent.Enqueue(p);
		
		Show();
	}
	
	public void Show()
	{
		if (isShowing)
			return;
			
		if (qEvent.Count == 0)
			return;
		
		isShowing = true;
		UIPopup p = qEvent.Dequeue();
		
		// If the callback calls Hide synchronously, the next popup is shown before this call
		// returns.
		p();
	}
	
	public void Hide()
	{
		isShowing = false;
		
		Show();
	}
	
}
