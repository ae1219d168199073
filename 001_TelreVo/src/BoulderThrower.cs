/*
 * Draws a two-part defensive building. Representation is the base sprite, shown from level 4 with
 * a per-level clip, and Body is the part whose animation, projectile locator and timing are used.
 * Body follows Representation's angle on each animate step and copies its selection tint on each
 * tick. The damage animation shows only the base sprite and hides Body.
 */
using System;
using UnityEngine;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class BoulderThrower : BuildingEntity
{
	public EntityRepresentation	Body;

	/// <summary>
	/// Indexed by Level - 4, covering levels 4 to 7.
	/// </summary>
	private static String[] BaseAnim = { "Base_Lv4_000","Base_Lv5_000", "Base_Lv6_000", "Base_Lv7_000"};
	
	public override void Initialize(WorldEntityDto serverData)
	{
		// The base sprite is hidden before base initialization; later animation calls decide
		// whether it shows.
		Representation.renderer.enabled = false;

		base.Initialize(serverData);
	}

	bool IsBaseVisible()
	{
		return (Level >= 4);
	}

	public override void PlayerAnimationRandomFrame(eAnimation animId)
	{
		if (animId == eAnimation.Dmg)
		{
			Representation.renderer.enabled = true;
			Representation.PlayAnimation(animId, false);
			Body.gameObject.SetActive(false);
			return;
		}

		// Do the normal
		if (IsBaseVisible())
		{
			Representation.renderer.enabled = true;
			Representation.PlayAnimationWithSpecifiedName(animId, BaseAnim[Level-4]);
		}
		else
		{
			Representation.renderer.enabled = false;
			Representation.PlayAnimationWithSpecifiedName(animId, String.Empty);
		}

		// The offset read for Idle_Lv plus the level, for example Idle_Lv5, is scaled by the
		// sprite scale: (2, 3) at scale 0.5 becomes (1, 1.5).
		String animName = "Idle_Lv" + Level.ToString();
		Point2f pos = GameData.Instance.gameAnimationMeta.GetSpriteOffset(assetId, animName);
		if (pos != null)
		{
			exSprite sprite = Representation.exSprite;
			sprite.offset = new Vector2(pos.x * sprite.scale.x, pos.y * sprite.scale.y);
			sprite.anchor = exPlane.Anchor.BotCenter;
		}

		if (!Body.gameObject.activeSelf)
		{
			Body.gameObject.SetActive(true);
		}

		Body.PlayAnimation(animId, false);
	}

	public override void PlayAnimation(eAnimation animId)
	{
		if (animId == eAnimation.Dmg)
		{
			Representation.renderer.enabled = true;
			Representation.PlayAnimation(animId, false);
			Body.gameObject.SetActive(false);
			return;
		}

		if (IsBaseVisible())
		{
			Representation.renderer.enabled = true;
			Representation.PlayAnimationWithSpecifiedName(animId, BaseAnim[Level-4]);
		}
		else
		{
			Representation.PlayAnimationWithSpecifiedName(animId, String.Empty);
		}

		Body.gameObject.SetActive(true);
		Body.PlayAnimation(animId, false);
	}
		
	public override Vector3 GetProjectilePoint()
	{
		return Body.GetLocatorPosition(ProjLocId);
	}

	public override void SimulationUpdate(float dt)
	{
		base.SimulationUpdate(dt);
	}
	
	public override void SimulationAnimate(float dt)
	{
		base.SimulationAnimate(dt);

		Body.SimulationUpdate(dt);
		// Body is aimed by the base representation's angle on each animate step.
		Body.SetOrientation(Representation.Angle);
	}

    protected override void OnObjectDestroyed()
	{
		base.OnObjectDestroyed();
		Body.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Animation speed, time, stopping and clip queries go to Body, not to the base sprite.
	/// </summary>
	public override void SetCurrentAnimationSpeed(float speed)
	{
		Body.SetCurrentAnimationSpeed(speed);
	}
	
	public override float GetAnimationTime()
	{
		return Body.GetAnimationTime();
	}
	
	public override void StopAnimation()
	{
		Body.SpriteAnimation.Stop();
	}
	
	public override bool IsAnimationClipAvailable(eAnimation animId)
	{
		return Body.IsAnimationClipAvailable(animId);
	}
	
	public override float GetAnimationEventTime(eAnimationEvent key)
	{
		return Body.GetAnimationEventTime(key);
	}
	
	public override void OnDeselected()
	{
		base.OnDeselected();
		Body.ResetSpriteColor();
	}

	public override void TickUpdate(float dt)
	{
		base.TickUpdate(dt);
		Body.SimulationUpdate(dt);
		if (IsSelected)
		{
			Body.exSprite.color = Representation.exSprite.color;
		}
	}
	
}
