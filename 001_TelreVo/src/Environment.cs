/*
 * Tunes the scene to the iOS device model read from iPhone.generation. Awake registers a single
 * instance and enables one of two global shader keywords. The static checks sort models into
 * performance, screen and memory classes. SetPVPMode and SetPVEMode spawn the mode's background
 * under this object and, except on low-performance models, the mode's effect prefab.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class Environment : MonoBehaviour
{	
	//instantiate all the appropriate objects, values and retrieve correct configurations, etc.
	public GameObject pveBG;
	public GameObject pvpBG;
	public GameObject pvpBGlow;
    public GameObject fxPVP;
    public GameObject fxPVE;
	public static Environment Instance { get ; private set;} //there would only be 1 environment in the game
	
	void Awake()
	{
		// A later instance logs an error and returns before setting keywords; it is not destroyed,
		// and Instance keeps the first one.
		if(Instance == null) {
			Instance = this;
		}else 
		{
            UniversalLogger.LogError("Environment has already been added");
			return;
		}

        SetShaderKeyword();
        UniversalLogger.LogInfo("iOS device detected as " + iPhone.generation.ToString());
	}
	
	/// <summary>
	/// True only for the five listed iPhone models; every other generation, including the Unknown
	/// values, is not low.
	/// </summary>
	public static bool IsLowPerformance() {
		// iPhone, iPhone 3G, iPhone 3GS, iPhone 4, iPhone 4S
		switch ( iPhone.generation )
		{
		case iPhoneGeneration.iPhone:
		case iPhoneGeneration.iPhone3G:
		case iPhoneGeneration.iPhone3GS:
		case iPhoneGeneration.iPhone4:
		case iPhoneGeneration.iPhone4S:
			return true;
		default:
			return false;
		}
	}

    /// <summary>
    /// The Unknown generations count as high performance along with the three named models.
    /// </summary>
    public static bool IsHighPerformance()
    {
        switch (iPhone.generation)
        {
            // iPad 4Gen, iPhone 5C, iPhone 5S, unknown devices
            case iPhoneGeneration.iPad4Gen:
            case iPhoneGeneration.iPhone5C:
            case iPhoneGeneration.iPhone5S:
            case iPhoneGeneration.iPhoneUnknown:
            case iPhoneGeneration.iPadUnknown:
            case iPhoneGeneration.iPodTouchUnknown:
            case iPhoneGeneration.Unknown:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Every generation not listed returns true, including iPhoneUnknown and iPodTouchUnknown,
    /// while Unknown and iPadUnknown return false.
    /// </summary>
    public static bool IsSmallScreen()
    {
        switch (iPhone.generation)
        {
            // definitely not small screen: iPads
            case iPhoneGeneration.iPad1Gen:
            case iPhoneGeneration.iPad2Gen:
            case iPhoneGeneration.iPad3Gen:
            case iPhoneGeneration.iPadMini1Gen:
            case iPhoneGeneration.iPad4Gen:
            case iPhoneGeneration.Unknown:
            case iPhoneGeneration.iPadUnknown:
                return false;
        }
        return true;
    }

    /// <summary>
    /// Logs which texture set applies on every call, not only the first.
    /// </summary>
    public static bool IsLowMemory()
    {
        switch (iPhone.generation)
        {
            // iPhone, iPhone 3G, iPhone 3GS, iPad original, iPhone 4, iPhone 4S
            case iPhoneGeneration.iPhone:
            case iPhoneGeneration.iPhone3G:
            case iPhoneGeneration.iPhone3GS:
            case iPhoneGeneration.iPad1Gen:
            case iPhoneGeneration.iPhone4:
            case iPhoneGeneration.iPhone4S:
                UniversalLogger.LogInfo("Using low memory textures");
                return true;
            default:
                UniversalLogger.LogInfo("Using hi memory textures");
                return false;
        }
    }

    /// <summary>
    /// Unknown gets the hi-res background; iPad1Gen and every model not listed, including all
    /// iPhones, get pvpBGlow.
    /// </summary>
    private GameObject GetDevicePVPBG()
    {
        switch (iPhone.generation)
        {
            case iPhoneGeneration.iPad2Gen:
            case iPhoneGeneration.iPad3Gen:
            case iPhoneGeneration.iPadMini1Gen:
            case iPhoneGeneration.iPad4Gen:
            case iPhoneGeneration.Unknown:
                UniversalLogger.LogInfo("Using hi-res settings");
                return pvpBG;
            default:
                UniversalLogger.LogInfo("Using low-res settings");
                return pvpBGlow;
        }
    }

    /// <summary>
    /// Exactly one of HIGH_END_DEVICE and LOW_END_DEVICE is enabled globally. This list differs
    /// from IsHighPerformance; for example iPodTouch4Gen is high end here.
    /// </summary>
    private void SetShaderKeyword()
    {
        switch (iPhone.generation)
        {
            case iPhoneGeneration.Unknown:
            case iPhoneGeneration.iPodTouch4Gen:
            case iPhoneGeneration.iPad2Gen:
            case iPhoneGeneration.iPad3Gen:
            case iPhoneGeneration.iPhone5:
            case iPhoneGeneration.iPodTouch5Gen:
            case iPhoneGeneration.iPadMini1Gen:
            case iPhoneGeneration.iPad4Gen:
            case iPhoneGeneration.iPhone5C:
            case iPhoneGeneration.iPhone5S:
            case iPhoneGeneration.iPhoneUnknown:
            case iPhoneGeneration.iPadUnknown:
            case iPhoneGeneration.iPodTouchUnknown:
                Shader.EnableKeyword("HIGH_END_DEVICE");
                Shader.DisableKeyword("LOW_END_DEVICE");
                break;
            default:
                Shader.DisableKeyword("HIGH_END_DEVICE");
                Shader.EnableKeyword("LOW_END_DEVICE");
                break;
        }

    }

	public void SetPVPMode()
	{
        // The background is placed at the origin and parented to this object; the effect prefab
        // below is left unparented.
        GameObject bg = GameObject.Instantiate(GetDevicePVPBG(), Vector3.zero, Quaternion.identity) as GameObject;
		bg.transform.parent = this.transform;
        if (IsLowPerformance() == true)
        {
            return; // remove to enable all graphics
        }
        GameObject.Instantiate(fxPVP);
	}
	
	public void SetPVEMode()
	{
        UniversalLogger.LogInfo("Set PVE environment mode");
		GameObject bg = GameObject.Instantiate(pveBG,Vector3.zero,Quaternion.identity) as GameObject;
		bg.transform.parent = this.transform;
        // Low-performance models stop after the background and never get the effect prefab.
        if (IsLowPerformance() == true)
        {
            return; // remove to enable all graphics
        }
		GameObject.Instantiate(fxPVE);
	}
}
