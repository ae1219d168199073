/*
 * Forwards analytics calls from C# to native functions linked into the iOS app binary through
 * "__Internal" P/Invoke. A lazily created singleton exposes lowercase instance methods, and each
 * one hands its arguments unchanged to the matching extern. The parameterized logEvent is the only
 * one that transforms its input: it flattens a dictionary into parallel key and value arrays.
 * Dispose is empty, so this class holds no native state and releases none.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

public class FlurryAgent : IDisposable
{

	//==============================================================
	// Native Interface - iOS
	#region iOS Native Interface

	[DllImport("__Internal")]
	private static extern void LogEvent(string eventId);

	/// <summary>
	/// Receives two parallel arrays whose shared length is passed as size, and key[i] pairs with
	/// val[i].
	/// </summary>
	[DllImport("__Internal")]
	private static extern void LogEventParams(string eventId, string[] key, string[] val, int size);

	[DllImport("__Internal")]
	private static extern void SetUserID(string user);

	[DllImport("__Internal")]
	private static extern void SetAge(int age);

	[DllImport("__Internal")]
	private static extern void SetGender(string gender);

	[DllImport("__Internal")]
	private static extern void SetLatitude(double l1, double l2, float hA, float vA);

	[DllImport("__Internal")]
	private static extern void SetSessionReportsOnCloseEnabled(bool b);

	[DllImport("__Internal")]
	private static extern void SetSessionReportsOnPauseEnabled(bool b);

	[DllImport("__Internal")]
	private static extern void SetBackgroundSessionEnabled(bool b);

	[DllImport("__Internal")]
	private static extern void SetEventLoggingEnabled(bool b);

	[DllImport("__Internal")]
	private static extern void SetPushToken(string token);

	[DllImport("__Internal")]
	private static extern void SetAppVersion(string version);

	[DllImport("__Internal")]
	private static extern void SetShowErrorInLogEnabled(bool b);

	[DllImport("__Internal")]
	private static extern void SetDebugLogEnabled(bool b);

	[DllImport("__Internal")]
	private static extern void SetSessionContinueSeconds(int seconds);

	[DllImport("__Internal")]
	private static extern void SetSecureTransportEnabled(bool b);

	[DllImport("__Internal")]
	private static extern void SetCrashReportingEnabled(bool b);

	#endregion

	//==============================================================

	private static FlurryAgent _instance;

	/// <summary>
	/// Built on the first read and reused after that. No constructor is declared, so the default
	/// public constructor can still create other instances.
	/// </summary>
	public static FlurryAgent Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new FlurryAgent();
			}
			return _instance;
		}
	}

	//==============================================================
	// Log functions

	public void logEvent(string eventId)
	{
		LogEvent(eventId);
	}

	/// <summary>
	/// Throws at parameters.Count if parameters is null. An empty dictionary sends two zero-length
	/// arrays with size 0.
	/// </summary>
	public void logEvent(string eventId, Dictionary<string, string> parameters)
	{
		int count = parameters.Count;
		string[] keys = new string[count];
		string[] vals = new string[count];
		
		// A Dictionary's Keys and Values enumerate in matching order, so each key lands at the
		// same index as its value. For example, entries level=3 and mode=pvp give two-element
		// arrays with level and 3 at the same index, and count 2.
		parameters.Keys.CopyTo(keys, 0);
		parameters.Values.CopyTo(vals, 0);

		LogEventParams(eventId, keys, vals, count);
	}

	//==============================================================

	public void setUserID(string userId)
	{
		SetUserID(userId);
	}

	public void setAge(int age)
	{
		SetAge(age);
	}

	public void setGender(string gender)
	{
		SetGender(gender);
	}

	/// <summary>
	/// All four values are forwarded as given, in the same order, with no conversion between double
	/// and float.
	/// </summary>
	public void setLatitude(double l1, double l2, float hA, float vA)
	{
		SetLatitude(l1, l2, hA, vA);
	}

	public void setSessionReportsOnCloseEnabled(bool b)
	{
		SetSessionReportsOnCloseEnabled(b);
	}
	public void setSessionReportsOnPauseEnabled(bool b)
	{
		SetSessionReportsOnPauseEnabled(b);
	}

	public void setBackgroundSessionEnabled(bool b)
	{
		SetBackgroundSessionEnabled(b);
	}

	public void setEventLoggingEnabled(bool b)
	{
		SetEventLoggingEnabled(b);
	}

	public void setPushToken(string token)
	{
		SetPushToken(token);
	}

	public void setAppVersion(string version)
	{
		SetAppVersion(version);
	}

	public void setShowErrorInLogEnabled(bool b)
	{
		SetShowErrorInLogEnabled(b);
	}

	public void setDebugLogEnabled(bool b)
	{
		SetDebugLogEnabled(b);
	}

	/// <summary>
	/// The value is passed on without any range check.
	/// </summary>
	public void setSessionContinueSeconds(int seconds)
	{
		SetSessionContinueSeconds(seconds);
	}

	public void setSecureTransportEnabled(bool b)
	{
		SetSecureTransportEnabled(b);
	}

	public void setCrashReportingEnabled(bool b)
	{
		SetCrashReportingEnabled(b);
	}
	
	//==============================================================

	public void Dispose()
	{
	}

}
