/*
 * Shared text-entry source that one UIEntity at a time can own. On iPhone and Android it wraps a
 * TouchScreenKeyboard; elsewhere it builds text from key presses read through Input. Open claims
 * the keyboard and fails while another owner, touch keyboard or simulation is active. Update,
 * polled once per frame, returns true when the text changed or entry finished, and Close or
 * ForceClose releases ownership. Once isDone is set, Update returns false until the next Open.
 */
#region Using Statements
using UnityEngine;
#endregion

public class UIKeyboard
{
	public	bool  isDone { get; private set; }
	public 	UIEntity  uiEntity { get; private set; }
	public 	string    text { get; private set; }
	
	private TouchScreenKeyboard  _touch;
	private bool			     _isSim;
	

	public UIKeyboard ()
	{
		isDone = false;
		uiEntity = null;
	}

	private bool IsShiftDown()
	{
		return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
	}

	public bool Update ()
	{
		if (isDone)
			return false;

		// Mobile
		if (_touch != null)
		{	
			// The touch keyboard is dropped on completion but uiEntity stays set, so Open keeps
			// failing until the owner calls Close.
			if (_touch.done)
			{
				text = _touch.text;
				_touch = null;
				isDone = true;
				return true;
			}
			else if (text != _touch.text)
			{
				text = _touch.text;
				return true;
			}
			
			return false;
		}
		
		if (_isSim == false)
			return false;
		
		// Only one key is handled per frame, in the order of this chain. Backspace on empty text
		// still reports a change.
		if (Input.GetKeyDown(KeyCode.Backspace) || Input.GetKeyDown(KeyCode.Delete))
		{
			if (text.Length > 0)
			{
				text = text.Remove(text.Length-1, 1);
			}
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.Space))
		{
			text += " ";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.BackQuote))
		{
			if (IsShiftDown())
				text += "~";
			else
				text += "`";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.Minus))
		{
			if (IsShiftDown())
				text += "_";
			else
				text += "-";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.Equals))
		{
			if (IsShiftDown())
				text += "+";
			else
				text += "=";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.LeftBracket))
		{
			if (IsShiftDown())
				text += "{";
			else
				text += "[";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.RightBracket))
		{
			if (IsShiftDown())
				text += "}";
			else
				text += "]";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.Backslash))
		{
			if (IsShiftDown())
				text += "|";
			else
				text += "\\";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.Semicolon))
		{
			if (IsShiftDown())
				text += ":";
			else
				text += ";";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.Quote))
		{
			if (IsShiftDown())
				text += "\"";
			else
				text += "\'";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.Comma))
		{
			if (IsShiftDown())
				text += "<";
			else
				text += ",";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.Period))
		{
			if (IsShiftDown())
				text += ">";
			else
				text += ".";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.Slash))
		{
			if (IsShiftDown())
				text += "?";
			else
				text += "/";
			return true;
		}
		else if (Input.GetKeyDown(KeyCode.Return))
		{
			// Ownership is kept here, as on mobile, so the owner must still call Close.
			_isSim = false;
			isDone = true;
			return true;
		}
		else
		{
			for (KeyCode k = KeyCode.Alpha0; k <= KeyCode.Alpha9; k++)
			{
				if (Input.GetKeyDown(k))
				{
					// Adding an int appends its decimal digits: Alpha7 minus Alpha0 gives 7, which
					// appends "7".
					text += ((int)k) - ((int) KeyCode.Alpha0);
					return true;
				}
			}
			
			for (KeyCode k = KeyCode.Keypad0; k <= KeyCode.Keypad9; k++)
			{
				if (Input.GetKeyDown(k))
				{
					if (IsShiftDown() )
					{
						// Every keypad key 0-9 has a case, so the shifted path always returns.
						switch (k)
						{
						case KeyCode.Keypad1: 	text += "!"; return true;
						case KeyCode.Keypad2: 	text += "@"; return true;
						case KeyCode.Keypad3: 	text += "#"; return true;
						case KeyCode.Keypad4: 	text += "$"; return true;
						case KeyCode.Keypad5: 	text += "%"; return true;
						case KeyCode.Keypad6: 	text += "^"; return true;
						case KeyCode.Keypad7: 	text += "&"; return true;
						case KeyCode.Keypad8: 	text += "*"; return true;
						case KeyCode.Keypad9: 	text += "("; return true;
						case KeyCode.Keypad0: 	text += ")"; return true;
						}
					}
					else
					{
						text += ((int)k) - ((int) KeyCode.Keypad0);
						return true;
					}
				}
			}
			
			for (KeyCode k = KeyCode.A; k <= KeyCode.Z; k++)
			{
				if (Input.GetKeyDown(k))
				{
					// k.ToString() yields the enum name, a single letter such as "A", which is
					// then cased according to Shift.
					if (IsShiftDown() )
						text += k.ToString().ToUpper();
					else
						text += k.ToString().ToLower();
					return true;
				}
			}
		}
		
		return false;
	}
	
	public void ForceClose ()
	{
		if (_touch != null)
			_touch.active = false;
		
		// isDone and text are left as they are for the owner to read.
		uiEntity = null;
		_touch = null;
		_isSim = false;
	}
	
	public bool Close (UIEntity e)
	{
		if (uiEntity != e)
			return false;
		
		ForceClose();
		
		return true;
	}
	
	public bool  Open (UIEntity e, string default_text = "")
	{
		if (_isSim || _touch != null || uiEntity != null)
			return false;
		
		uiEntity = e;
		
		isDone = false;
		// Text starts empty. default_text reaches only the touch keyboard, so desktop entry begins
		// blank.
		text = string.Empty;
		
		// Open on Mobile
		if (Application.platform == RuntimePlatform.IPhonePlayer ||
			Application.platform == RuntimePlatform.Android)
		{
			TouchScreenKeyboard.hideInput = true;
			_touch = TouchScreenKeyboard.Open(default_text);
			
			return true;
		}
		
		// Not on mobile, so open 
		_isSim = true;
		
		return true;
	}
}
