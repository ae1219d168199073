using UnityEngine;
using TelreVo;

/// <summary>
/// A simple component to display a version number onto a UI or something of the like
/// </summary>
public class VersionLabel : MonoBehaviour 
{
	public TextMesh label;
	public TextAsset version;

	// Use this for initialization
	void Start () 
	{
		// Shows the file's text prefixed with "v". Without an asset the whole object is destroyed,
		// so no empty label stays.
		if (version != null)
		{
			label.text = "v" + version.text;
		}
		else 
		{
			Destroy(gameObject);	// Destroy our self if we have no version number to display
		}
	}
}
