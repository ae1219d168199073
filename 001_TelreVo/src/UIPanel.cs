/*
 * Page base used by UIPage: pageName becomes the tab button's locId, and OnShow and the preload
 * hooks do nothing unless overridden.
 */
#region Using Statements
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
#endregion

[RequireComponent(typeof(exSpriteBorder))]
public class UIPanel : UIEntity
{	
	[UIEnumSearchBox]
    public string	pageName;
	
	public override string debugName ()
	{
		return "Panel";
	}
	
	public virtual void OnShow ()
	{
		
	}

	public virtual void OnStartPreLoad()
	{

	}

	public virtual void OnEndPreLoad()
	{
		
	}
}
