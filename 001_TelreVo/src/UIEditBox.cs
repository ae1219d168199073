/*
 * Turns a button into a single-line text field that takes its input from the shared UIKeyboard in
 * InputManager.Instance. A click claims the keyboard and passes it the label's text. While this
 * box owns the keyboard, Update polls it each frame and copies its text, capped at characterLimit,
 * into the label with a blinking '|' cursor. It also slides the label left inside the optional
 * clipping view, and when input finishes it closes the keyboard, sets isDone and raises evDone.
 * cursorIsVisible decides whether the label ends in '|', so the label text and the cursor state
 * must change together.
 */
#region Using Statements
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
#endregion

[RequireComponent(typeof(exSpriteBorder))]
public class UIEditBox : UIButton
{
	public  UIScrollView    clipping;
	
	public override string debugName ()
	{
		return "EditBox";
	}
	
	public bool  isDone { get; private set; }
	
	public delegate void EditBoxEventHandler(UIEditBox src);
	public event EditBoxEventHandler evDone;
	
	Vector3  textOrgPosition;
	
	public override void Start ()
	{
		isDone  = true;
		evClick += OnClick;
		
		colliderExpand = 1f;
		
		if (clipping != null)
		{
			// Scrolling is done by hand in Update, so the view's own scrolling is turned off.
			clipping.canScroll = false;
			clipping.AddPanel(label.gameObject);
		}
		
		ResetCursor();
		base.Start();
	}
	
	public int  characterLimit = int.MaxValue;
	
	public void Close()
	{
		UIKeyboard _kb = InputManager.Instance.keyboard;
		_kb.Close(this);
	}
	
	private float  cursorBlinkDurationSecs = 0.5f;
	private float  cursorBlinkTimer = 0f;
	private bool   cursorIsVisible = false;
	
	public void Update ()
	{
		if (InputManager.Instance == null)
			return;
		
		UIKeyboard _kb = InputManager.Instance.keyboard;
		
		// Zeroing the timer makes UpdateCursor flip a visible cursor off at once when this box
		// does not hold the keyboard.
		if (_kb.uiEntity != this)
		{
			if (cursorIsVisible)
			{
				cursorBlinkTimer = 0f;
				UpdateCursor();
			}
			
			return;
		}
		
		UpdateCursor();
		
		try
		{
			if (_kb.Update() == false)
				return;
			
			// The keyboard's own text is never trimmed. With a limit of 5 and typed "abcdefg", the
			// label shows "abcde|".
			if (_kb.text.Length > characterLimit)
			{
				ResetCursor();
				SetTextInternal(_kb.text.Substring(0, characterLimit));
			}
			else
			{
				ResetCursor();
				SetTextInternal(_kb.text);
			}
		}
		catch (System.Exception e)
		{
			ResetCursor();
			SetTextInternal(string.Empty);
			UniversalLogger.LogInfo("Illegal text input reset " + e.Message);
		}
		
		// Manual scrolling
		if (clipping != null)
		{
			Vector3    _labelSize = label.GetSize();
			Vector2   _clipSize = clipping.GetClippingSize();
			
			// For example, a label 300 wide in a clip 200 wide moves 100 left of its origin, so
			// the end of the text stays in view.
			if (_labelSize.x > _clipSize.x)
			{
				Vector3  _targetPosition = new Vector3(textOrgPosition.x, textOrgPosition.y, textOrgPosition.z);
				_targetPosition.x -= (_labelSize.x - _clipSize.x);
				
				label.transform.position = _targetPosition;
			}
			else
			{
				label.transform.position = textOrgPosition;
			}
		}
		
		if (_kb.isDone)
		{
			_kb.Close(this);
			isDone = true;
			
			// Show cursor immediately again
			if (cursorIsVisible)
			{
				cursorBlinkTimer = 0f;
				UpdateCursor();
			}
			
			if (evDone != null)
				evDone(this);
		}
	}
	
	public string  GetText ()
	{
		return cursorIsVisible ? label.GetText().TrimEnd(new char[]{ '|' }) : label.GetText();
	}
	
	private void  SetTextInternal (string text)
	{
		label.SetText(text + (cursorIsVisible ? "|" : string.Empty));
	}
	
	private void  ResetCursor ()
	{
		cursorIsVisible = true;
		cursorBlinkTimer = cursorBlinkDurationSecs;
	}
	
	public void OnClick (UIButton sender)
	{
		OnClick(GetText());
	}
	
	public void OnClick(string defaultInput = "")
	{
		if (isFirst)
		{
			textOrgPosition = label.transform.position;
			isFirst = false;
			SetTextInternal(defaultInput);
		}
		
		label.transform.position = textOrgPosition;
		
		UIKeyboard  _kb = InputManager.Instance.keyboard;
		
		_kb.ForceClose();
		_kb.Open(this, GetText());
		isDone = false;

		ResetCursor();
	}
	
	bool isFirst = true;
	
	private void  UpdateCursor ()
	{
		cursorBlinkTimer -= Time.deltaTime;
		
		if (cursorBlinkTimer > 0f)
			return;
		
		// Blink
		cursorBlinkTimer += cursorBlinkDurationSecs;
		
		// This is read before the toggle because GetText strips '|' according to the current
		// visibility.
		string	display = GetText();
		cursorIsVisible = !cursorIsVisible;
		
		UIKeyboard  _kb = InputManager.Instance.keyboard;
		
		// No editing, so delete cursor if its at end
		if (_kb.uiEntity == null && string.IsNullOrEmpty(display) == false)
			cursorIsVisible = false;
		
		SetTextInternal(display);
	}
}
