/*
 * Map background item entity that adds only its debug name.
 */
using UnityEngine;

public class UIAttack_MapBGItem : UIEntity
{
	public override string debugName()
	{
	    return "UIAttack_MapBGItem";
	}
	
	// Use this for initialization
	public override void Start ()
	{
		base.Start();
	}
}
