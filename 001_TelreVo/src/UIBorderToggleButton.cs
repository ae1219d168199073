/*
 * A button that shows either the on object or the off object; SetState switches both together, so
 * one is active and the other inactive.
 */
using UnityEngine;

public class UIBorderToggleButton : UIButton
{
	public GameObject on;
	public GameObject off;

	public override string debugName() { return "UIBorderToggleButton"; }

	// Use this for initialization
	public override void Start()
	{
		base.Start();
	}

	public void SetState(bool on)
	{
		this.on.SetActive( on );
		this.off.SetActive( !on );
	}
}
