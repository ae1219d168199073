/*
 * Base for tutorial steps. It marks itself Complete and reports Completed at once, and each
 * virtual hook does nothing unless a step overrides it.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

public class TutorialStep
{
	public	eTutorialStep	Step { get; protected set; }

	public TutorialStep()
	{
		Step = eTutorialStep.Complete;
	}
	
	public virtual void Initialize()
	{
	}
	
	public virtual void Update(float deltaT)
	{
	}
	
	public virtual void OnRelease()
	{
	}
	
	public virtual bool Completed()
	{
		return true;
	}
	
	public virtual void OnInfoClicked()
	{
	}
	
	public virtual void OnInfoClosed()
	{
	}
}
