/*
 * Shows a confirmation dialog with a title and text, and reports the choice to the evHandle
 * subscribers: true for OK, false for Cancel.
 */
using UnityEngine;

public class ActionListPopup : UIEntity
{
	public UIButton btnOkay;
	public UIButton btnCancel;
	public UITextMeshShadow textTitle;
	public UITextMeshShadow textDesc;
	
	public delegate void ActionListPopupEventHandler(bool isOk);
	public event ActionListPopupEventHandler evHandle;

	public override string debugName()
	{
		return "ActionListPopup";
	}

	public void Show(string title, string desc)
	{
		SetActive (true);
		textTitle.SetText (title);
		textDesc.SetText (desc);
	}

	public override void Start()
	{
		base.Start ();
		btnOkay.evClick += OnOkay;
		btnCancel.evClick += OnCancel;
	}
	
	public void OnCancel(UIButton sender)
	{
		Close (false);
	}
	
	public void OnOkay(UIButton sender)
	{
		Close (true);
	}

	private void Close(bool isOk)
	{
		// Subscribers are copied and cleared before hiding, so each Show answers its handlers once
		// and a handler may subscribe again.
		ActionListPopupEventHandler handler = evHandle;
		evHandle = null;
		SetActive (false);
		if (handler != null) 
		{
			handler.Invoke(isOk);
		}
	}
}
