/*
 * Stores string preferences in Unity PlayerPrefs, using the ePreferences member names as keys,
 * through a scene singleton set in Awake. Set writes and saves at once. Get returns null when a
 * key is missing. GetSet stores a default only when the key is absent.
 */
using System.Text;
using UnityEngine;
using TelreVo;
using TelreVo.Ninja.Game.Shared;

public class Preferences : MonoBehaviour {
    /// <summary>
    /// Member names are the stored keys, so renaming a member loses access to its saved value.
    /// </summary>
    public enum ePreferences
    {
        language,
        shopNewFlag,
        music,
        sound,
        inboxLastRead,
        dailyMap,
        guildLastRead,
        loginGameCenter,
        lastBattleLogCheckTime,
        requestTroopsMsg,
        cameraZoom,
        credentials,
        battleState,
        chatMuteList,
        lastLoginRating,
    }

    //---------------------------------------------

    private static Preferences sInstance = null;

    /// <summary>
    /// Stays null until a Preferences component has run Awake.
    /// </summary>
    public static Preferences Instance
    {
        get
        {
            return sInstance;
        }
    }

    //---------------------------------------------

    private void Awake()
    {
        if (sInstance == null)
        {
            sInstance = this;
        }
        else
        {
            // Extra instances stay alive, but Instance keeps pointing at the first one.
            UniversalLogger.LogError("More than 1 instance found! " + gameObject.name);
        }
    }

    //---------------------------------------------

    public bool HasKey(ePreferences pref)
    {
        return PlayerPrefs.HasKey(pref.ToString());
    }

    //---------------------------------------------

    public void Set(ePreferences pref, string value)
    {
        string key = pref.ToString();
        if (PlayerPrefs.HasKey(key))
        {
            PlayerPrefs.DeleteKey(key);
        }

        PlayerPrefs.SetString(key, value);
        // Each Set is saved immediately. Delete does not call Save.
        PlayerPrefs.Save();
    }

    //---------------------------------------------

    public string Get(ePreferences pref)
    {
        string key = pref.ToString();
        // Returning null separates a missing key from a stored empty string.
        return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : null;
    }

    //---------------------------------------------

    public void Delete(ePreferences pref)
    {
        PlayerPrefs.DeleteKey(pref.ToString());
    }

    //---------------------------------------------
    public string GetSet(ePreferences pref, string value)
    {
        string key = pref.ToString();
        // An existing stored value wins, and value is written and saved only when the key is
        // absent.
        if (PlayerPrefs.HasKey(key))
        {
            return PlayerPrefs.GetString(key);
        }
        else
        {
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
            return value;
        }
    }
}
