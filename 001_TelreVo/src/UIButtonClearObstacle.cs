/*
 * A plain button that also carries a resource label reference.
 */
using UnityEngine;

public class UIButtonClearObstacle : UIButton
{
	public UIResourceLabel resourceLabel;

	public override string debugName() { return "UIButtonClearObstacle"; }
}
