/*
 * Formats durations as localized text and wraps strings to a width by measuring each character on
 * a TextMesh. Measured widths are cached in a char-to-float Hashtable that callers can pass
 * between calls to skip re-measuring.
 */
using System;
using UnityEngine;
using System.Collections;

using TelreVo.Ninja.Game.Shared;

public class StringUtils
{
	/// <summary>
	/// Appends days, hours and minutes in that order, skipping zero ones, each followed by sp and a
	/// space. It stops after two have been written and otherwise ends with seconds. For example, 3h
	/// 0m 7s gives hours then seconds, and a zero span gives only the seconds text.
	/// </summary>
	public static string FormatTimeString(TimeSpan ts, string sp="")
	{
		string rValue = string.Empty;
		
		TelreVo.Ninja.GameData.Localization l10n = GameData.Instance.data.Localization;
		int firstNoneZeroMeasurement = 0;
		
		if (ts.Days>0)
		{
			rValue += ts.Days.ToString()+l10n.Get(eLocalizationId.MSG_GEN_TIME_DAYS);
			rValue += sp+" ";
			++firstNoneZeroMeasurement;
		}
		if (ts.Hours>0)
		{
			rValue += ts.Hours.ToString()+l10n.Get(eLocalizationId.MSG_GEN_TIME_HOURS);
			rValue += sp+" ";
			++firstNoneZeroMeasurement;
		}
		if (firstNoneZeroMeasurement>=2)
		{
			return rValue;
		}
		if (ts.Minutes>0)
		{
			rValue += ts.Minutes.ToString()+l10n.Get(eLocalizationId.MSG_GEN_TIME_MINS);
			rValue += sp+" ";
			++firstNoneZeroMeasurement;
		}
		if (firstNoneZeroMeasurement>=2)
		{
			return rValue;
		}
		rValue += ts.Seconds.ToString()+l10n.Get(eLocalizationId.MSG_GEN_TIME_SECS);
		++firstNoneZeroMeasurement;
		
		return rValue;
	}

	/// <summary>
	/// Measures each distinct non-space character by rendering it alone. It leaves textMesh.text
	/// set to the last measured character and skips zero-width results.
	/// </summary>
	public static void StringWidthToDict(Hashtable dict, TextMesh textMesh, string str)
	{
		// Cache render for width calculate
		Renderer rend = textMesh.renderer;
		
		foreach (char c in str.ToCharArray())
		{
			if (c == ' ')
			{
				continue;  // Skip whitespace
			}
			
			// Dict already have the value or not
			if (dict.ContainsKey(c))
				continue;
			
			textMesh.text = "" + c;
			float charWidth = rend.bounds.size.x;
			if (charWidth <= 0f)
				continue;
			
			dict.Add (c, charWidth);
		}
	}
	
	// String wrapper, put this function after you parse localization
	public static string StringWrap(TextMesh textMesh, string str, float width, bool isAllowDash, Hashtable dict=null)
	{
		if (textMesh == null)
			return string.Empty;
		
		string sourceText = textMesh.text;		
		string rValue = string.Empty;
		
		char[] chars = str.ToCharArray();
		
		// Cache render for width calculate
		Renderer rend = textMesh.renderer;

		// Setup dictionary of dash or "'" and white space
		if (dict == null)
			dict = new Hashtable();
		
		// Space width is derived because a lone space renders no width. It is the width of "a a"
		// minus two "a" widths, so 26 and 10 give 6. A zero "a" width means the object is
		// inactive, and str is returned unwrapped.
		if (!dict.Contains(' '))
		{
			textMesh.gameObject.SetActive(true);
			rend.enabled = true;
			
			textMesh.text = "a";
			float oneCharWidth = rend.bounds.size.x;
			
			if (oneCharWidth == 0f)
			{
				TelreVo.Ninja.Game.Shared.UniversalLogger.LogInfo("" +textMesh.gameObject.name+" StringWrap Error, Please active object before call StringWrap");
				return str;
			}
			
			textMesh.text = "a a";
			float spaceWidth = rend.bounds.size.x - (2f*oneCharWidth);
			
			dict.Add (' ', spaceWidth);
			
			if (!dict.Contains('a'))
			{
				dict.Add ('a', oneCharWidth);
			}
		}
		
		string line = string.Empty;
		float lineWidth = 0f;
		float curPos = 0f;
		
		for(int i=0; i<chars.Length; i++)
		{
			float charWidth = 0f;

			char c = chars[i];
			bool isPunctuation = char.IsPunctuation(c);
			
			// Try get char width from dictionary first
			if (dict.ContainsKey(c))
			{
				charWidth = (float)dict[c];
			}
			else
			{
				textMesh.text = "" + c;
				charWidth = rend.bounds.size.x;
				
				if (charWidth > 0f)
				{
					dict.Add(c, charWidth);
				}
			}
			
			// line holds the current word, lineWidth its width, and curPos the width already
			// committed on the output line. Punctuation never triggers a wrap.
			if (!isPunctuation && curPos + lineWidth + charWidth > width)
			{
				// The word alone overflows, so it is broken mid-word, with a dash if allowed and
				// the part is not blank. The overflowing character starts the new line.
				if (curPos == 0f)
				{
					if(isAllowDash && !string.IsNullOrEmpty(line.Trim()))
					{
						rValue += line + "-\n";
					}
					else
					{
						rValue += line + "\n";
					}
					line = string.Empty + c;
					lineWidth = charWidth;
				}
				else
				{
					// Earlier words fill this line, so a break goes before the uncommitted word
					// and the word carries on from the new line.
					rValue += "\n";
					curPos = 0f;
					
					line += c;
					lineWidth += charWidth;
				}
			}
			else
			{
				line += c;
				lineWidth += charWidth;
				
				// A space commits the word, trailing space included, to the output.
				if (c == ' ')
				{
					rValue += line;
					curPos += lineWidth;
					lineWidth = 0f;
					line = string.Empty;
				}
				
				if (c == '\n')
				{
					curPos = 0f;
					lineWidth = 0f;
				}
			}
		}
		
		if (!string.IsNullOrEmpty(line))
		{
			rValue += line;
		}
		
		// The measurements overwrote the text, so the caller's original text is put back.
		textMesh.text = sourceText;
		
		return rValue;
	}
}
