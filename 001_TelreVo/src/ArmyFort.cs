/*
 * Drives a building that, from level 5 up, shows two extra pillar sprites beside its main sprite
 * and keeps them in step with it. Initialization, priority refreshes, deselection, per-tick
 * selection tinting and animation all branch on Level >= 5. Below that level the pillars are
 * hidden or left alone. Upgrades also resume training sheds and refresh every army fort label
 * through World.
 */
using UnityEngine;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class ArmyFort : BuildingEntity
{
	public EntityRepresentation	pillarLeft;
	public EntityRepresentation	pillarRight;
	
	/// <summary>
	/// Per-sprite offsets passed to RefreshPriority, so the main sprite and each pillar sort at
	/// their own points around the fort.
	/// </summary>
	private static Vector3 mainPillarOffset	= new Vector3(-2.0f,  0.0f,  2.0f);
	private static Vector3 leftPillarOffset	= new Vector3(-1.5f,  0.0f, -2.75f);
	private static Vector3 rightPillarOffset = new Vector3( 2.75f, 0.0f,  1.5f);

    /// <summary>
    /// Indexed by Level - 5, so the three entries cover levels 5, 6 and 7 in that order.
    /// </summary>
    private static string[] PillarLeftAnimNames = { "PillarLeft_Lv5_045", "PillarLeft_Lv6_045", "PillarLeft_Lv7_045" };
    private static string[] PillarRightAnimNames = { "PillarRight_Lv5_045", "PillarRight_Lv6_045", "PillarRight_Lv7_045" };

    public override void Initialize(WorldEntityDto serverData)
	{
		base.Initialize(serverData);

		pillarLeft.Initialize();
		pillarRight.Initialize();
		
		RefreshPriority();
		
		// Pillars are enabled and given their sort offsets only from level 5; below it they stay
		// inactive.
		if (Level >= 5)
		{
			pillarLeft.gameObject.SetActive(true);
			pillarRight.gameObject.SetActive(true);
			
			pillarLeft.RefreshPriority(leftPillarOffset);
			pillarRight.RefreshPriority(rightPillarOffset);
		}
		else
		{
			pillarLeft.gameObject.SetActive(false);
			pillarRight.gameObject.SetActive(false);
		}
	}
   
	public override void OnDeselected()
	{
		base.OnDeselected();
		if (Level >= 5)
		{
			pillarLeft.ResetSpriteColor();
			pillarRight.ResetSpriteColor();
		}
	}
   
	public override void TickUpdate(float dt)
	{
		base.TickUpdate(dt);
		// While the fort is selected, the pillars copy the main sprite's colour each tick so the
		// selection tint covers the whole fort; OnDeselected puts their colour back.
		if(Level >= 5 && IsSelected)
		{
			pillarLeft.exSprite.color	= Representation.exSprite.color;
			pillarRight.exSprite.color	= Representation.exSprite.color;
		}
	}
	
	public void RefreshLabel()
	{
		SetUIAttachment(UIStatic.eLabelType.Timer, HasActionLabel(), 0, 0, null, null, null);	
	}
	
	
	protected override bool HasActionLabel()
	{
        return true;
	}
	
	public override void OnEvent(EventDto eventDto)
	{
		base.OnEvent(eventDto);
		// refresh all UI
		UIMain.Instance.Refresh();

	}

	protected override void OnUpgrade()
	{
		base.OnUpgrade();

        World.Instance.ResumeAllTrainingShed();
        World.Instance.RefershAllArmyFortLabel();

		// At level 1 the ambient character manager, when one exists, is notified as for a placed
		// building.
		if(Level == 1 && AmbientCharacterManager.Instance != null)
		{
			AmbientCharacterManager.Instance.OnBuildingPlaced();
		}
	}

	public override void RefreshPriority()
	{
		base.RefreshPriority();

		Representation.RefreshPriority(mainPillarOffset);
		
		if (Level >= 5)
		{
			pillarLeft.RefreshPriority(leftPillarOffset);
			pillarRight.RefreshPriority(rightPillarOffset);
		}
	}
	
	public override void SetMaxPriority()
	{
		base.SetMaxPriority();
		if (InGameUIAttachment != null)
			InGameUIAttachment.SetMaxPriority();
		
		if (Level >= 5)
		{
			pillarLeft.SetMaxPriority();
			pillarRight.SetMaxPriority();
		}
	}
	
	public override void PlayerAnimationRandomFrame(eAnimation animId)
	{
		PlayAnimation(animId);
	}

	public override void PlayAnimation(eAnimation animId)
	{
		// Level 0 plays nothing. The damage animation hides both pillars at any level and returns
		// before they could be shown again.
		if (Level == 0)
			return;
		
		if (animId == eAnimation.Dmg)
		{		
			Representation.PlayAnimation(animId, false);
			pillarLeft.gameObject.SetActive(false);
			pillarRight.gameObject.SetActive(false);
			return;
		}
		
		Representation.PlayAnimation(animId, false);
		
		if (Level >= 5)
		{
			pillarLeft.gameObject.SetActive(true);
			pillarRight.gameObject.SetActive(true);
			
			// For example, Level 6 plays PillarLeft_Lv6_045 and PillarRight_Lv6_045.
			pillarLeft.SpriteAnimation.Play(PillarLeftAnimNames[Level-5]);
			pillarRight.SpriteAnimation.Play(PillarRightAnimNames[Level-5]);
		}
		else
		{
			pillarLeft.gameObject.SetActive(false);
			pillarRight.gameObject.SetActive(false);
		}
	}
}
