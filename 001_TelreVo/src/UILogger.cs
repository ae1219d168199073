using System;
using System.Collections;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

/// <summary>
/// Uses a fixed pool of maxMessageCount text slots made in Awake. mMessages and mMessageTypes are
/// parallel lists that must always be added to and removed from together. Index 0 is the oldest
/// message.
/// </summary>
public class UILogger : MonoBehaviour {
	private const float	messageHeightCutoff	= 800f;

	// define in editor
	public GameObject		logMessagePrefab;
	public float			displayDuration		= 2.5f;
	public int				maxMessageCount		= 6;
	private Vector3			offset				= Vector3.forward * 50f;
	private Vector2			padding				= new Vector2(50f, 32f);
	private float			fadeoutTime			= 0.5f;
	private Color			messageColor		= Color.white;
	private Color			errorColor			= new Color(1f, 0.2f, 0.2f, 1f);
	private Color			bgColor				= new Color(0f, 0f, 0f, 0.5f);

	// list of current messages
	private List<string>		mMessages		= new List<string>();
	private List<MSG_TYPE>		mMessageTypes	= new List<MSG_TYPE>();

	// list of messages
	private List<TextMesh>		textMeshes		= new List<TextMesh>();
	private List<exSpriteBorder>	bgList		= new List<exSpriteBorder>();

	private float				mDisplayTimer;
	private bool fading;

	private enum MSG_TYPE {
		MT_INFO,
		MT_ERROR
	};

	private void Awake() {
		// set display timer
		mDisplayTimer = displayDuration;

		// create messages GO
		for (int i = 0; i < maxMessageCount; ++i) {
			GameObject go = Instantiate (logMessagePrefab) as GameObject;
			go.transform.parent = transform;
			go.transform.localPosition = Vector3.zero;

			textMeshes.Add(go.GetComponent<TextMesh>());
			bgList.Add(go.GetComponentInChildren<exSpriteBorder>());

			go.SetActive(false);
		}

		// offset from click
		if (textMeshes.Count > 0)
			offset += Vector3.up * textMeshes[0].fontSize * 0.5f;
	}

	/// <summary>
	/// Fades slot index, by default the oldest, but always removes message 0 at the end. If
	/// StopAllCoroutines ends it early, nothing is removed and fading must be cleared by the
	/// caller.
	/// </summary>
	private IEnumerator Fade(float duration, int index = 0) {

		float t = 0f;

		Color to = textMeshes[index].color;
		Color fr = textMeshes[index].color;
		to.a = 0;

		while (t < 1f) {
			t += (Time.deltaTime / duration);

			textMeshes[index].color = Color.Lerp (fr, to, t);
			bgList[index].color = Color.Lerp (bgColor, Color.clear, t);
			yield return null;
		}

		mMessages.RemoveAt (0);
		mMessageTypes.RemoveAt(0);
		UpdateMessages();
		fading = false;
	}

	/// <summary>
	/// Updates the messages. (Performance heavy!)
	/// </summary>
	private void UpdateMessages() {
		Vector3 pos = Vector3.zero;

		// set position, with a time delay
		for (int i = maxMessageCount - 1; i >= 0; --i) {
			TextMesh tm = textMeshes[i];

			if (i < mMessages.Count) {
				tm.gameObject.SetActive(true);
				Color c = (mMessageTypes[i] == MSG_TYPE.MT_INFO) ? messageColor : errorColor;
				// fade the old ones
				c.a = (i < mMessages.Count - 1) ? 0.75f : 1f;
				tm.color = c;
				tm.text = mMessages[i];
				tm.transform.localPosition = pos;
				// Bounds are read after the text is set, so the size matches the new string.
				Bounds bound = tm.renderer.bounds;
				pos += Vector3.up * (bound.size.y + padding.y);
				
				exSpriteBorder bg = bgList[i];
				bg.width = bound.size.x + padding.x;
				bg.height = bound.size.y + padding.y;
				bg.transform.position = bound.center + offset;
				bg.color = bgColor;
			} else {
				tm.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Clear all messages
	/// </summary>
	public void Clear () {
		mMessages.Clear();
		mMessageTypes.Clear();
		UpdateMessages();
	}

	public void LogInfo(eLocalizationId id) { LogInfo(GameData.Instance.data.Localization.Get(id)); }

	/// <summary>
	/// Add a message.
	/// </summary>
	public void LogInfo ( string str ) {
		if (str.Length == 0)
			return;

		// this should always be true when UI is showing
		if (mMessages.Count == 0)
			this.gameObject.SetActive (true);

		// if nothing has changed, we don't care. no need to update the GUI
		if (mMessages.Count == 0 || mMessages[mMessages.Count - 1] != str) {
			// add message to the bottom of the list
			mMessages.Add (str);
			mMessageTypes.Add (MSG_TYPE.MT_INFO);
		} else if (mMessages.Count == 1 && mMessages[0] == str) {
			// repeated messages, increase displaytime
			mDisplayTimer = displayDuration;

			// kill ongoing fading effect if exists
			if (fading) {
				StopAllCoroutines();
				fading = false;
				UpdateMessages();
			}
		}

		// Keeps at most maxMessageCount entries. With 6, the seventh add drops the oldest.
		if (mMessages.Count >= maxMessageCount + 1) {
			// remove top message
			mMessages.RemoveAt(0);
			mMessageTypes.RemoveAt(0);
		}

		UpdateMessages();
	}

	public void LogError(eLocalizationId id) { LogError(GameData.Instance.data.Localization.Get(id)); }

	public void LogError ( string str ) {
		if (str.Length == 0)
			return;

		// this should always be true when UI is showing
		if (mMessages.Count == 0)
			this.gameObject.SetActive (true);

		// if nothing has changed, we don't care. no need to update the GUI
		if (mMessages.Count == 0 || mMessages[mMessages.Count - 1] != str) {
			// add message to the bottom of the list
			mMessages.Add (str);
			mMessageTypes.Add (MSG_TYPE.MT_ERROR);
		} else if (mMessages.Count == 1 && mMessages[0] == str) {
			// repeated messages, increase displaytime
			mDisplayTimer = displayDuration;

			// kill ongoing fading effect if exists
			if (fading) {
				StopAllCoroutines();
				fading = false;
				UpdateMessages();
			}
		}

		if (mMessages.Count >= maxMessageCount + 1) {
			// remove top message
			mMessages.RemoveAt(0);
			mMessageTypes.RemoveAt(0);
		}

		UpdateMessages();
	}

	/// <summary>
	/// Return all messages in one string
	/// </summary>
	public override string ToString () {
		// Gives one line per message, oldest first, each ending in a newline. Returns an empty
		// string when there are no messages.
		string s = string.Empty;
		foreach (string m in mMessages) s = s + m + "\n";
		return s;
	}


	/// <summary>
	/// to be used to show debug in ui
	/// </summary>
	/// <returns>The color string.</returns>
	protected string ToColorString() {
		string s = string.Empty;

		for (int n = 0; n < mMessages.Count; ++n) {
			string message = mMessages[n];

			// The newest entry is at full alpha and older ones use alpha aa. The newest info line
			// gets no color tag.
			if (mMessageTypes[n] == MSG_TYPE.MT_ERROR) {
				if (n == mMessages.Count - 1)
					s = s + "<color=#ff4040ff>" + message + "</color>\n";
				else s = s + "<color=#ff4040aa>" + message + "</color>\n";
			} else if (n == mMessages.Count - 1)
				s = s + message + "\n";
			else s = s + "<color=#ffffffaa>" + message + "</color>\n";
		}

		return s;
	}

	/// <summary>
	/// Sums every pooled slot, not just the slots in use.
	/// </summary>
	public float MessageHeight() {
		float height = 0f;
		foreach (TextMesh tm in textMeshes) {
			height += tm.renderer.bounds.size.y + padding.y;
		}
		return height;
	}

	public void Update() {

		// console is empty. why would anyone want to waste processing power
		if (mMessages.Count == 0) {
			// The logger turns itself off when empty, and the first new message turns it back on.
			this.gameObject.SetActive (false);
			return;
		}
		
		mDisplayTimer -= Time.deltaTime;

		// remove messages when the log is too long
		if (MessageHeight() > messageHeightCutoff) {
			mMessages.RemoveAt(0);
			mMessageTypes.RemoveAt(0);
			UpdateMessages();
		}

		// remove extra lines when there are too many chatlines
		if (mMessages.Count > 2 && !fading)
			mDisplayTimer = 0f;

		// hide the UI if this is taking up too much screen space or is lingering for too long
		if (mDisplayTimer <= 0f) {
			fading = true;
			// The timer is reset so the next normal fade waits another displayDuration.
			StartCoroutine(Fade(fadeoutTime));
			mDisplayTimer = displayDuration;
		}
	}	
}
