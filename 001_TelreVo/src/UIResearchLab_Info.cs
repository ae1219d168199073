/*
 * A UI entity with no behavior of its own beyond returning its debug name.
 */
using UnityEngine;

public class UIResearchLab_Info : UIEntity
{

	public UIResearchLab_Info() : base()
	{
	}

	public override string debugName()
	{
		return "UIResearchLab_Info";
	}

}
