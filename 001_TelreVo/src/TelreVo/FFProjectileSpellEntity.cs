/*
 * Flies a projectile along a three-point curved path from the attacker to a cast location, and can
 * re-aim at a moving target each frame. Initialize builds the path and attaches a trail effect.
 * SimulationUpdate advances along the path using a speed curve and keeps the sprite and its ground
 * shadow sorted. On arrival it casts the spell parts, spawns the hit effect and sound, and
 * releases the trail. UpdateSpline rewrites the path and cast location while tracking is on.
 */
#region


using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;


#endregion

namespace TelreVo
{

	public class FFProjectileSpellEntity : SpellEntity
	{
		/// <summary>
		/// Sampled at the current path progress (0 to 1) and multiplied by ProjectileSpeed, so the
		/// curve shapes speed over the flight.
		/// </summary>
		public AnimationCurve Speed;

		/// <summary>
		/// When true the path bulges upward by TrajHeightOffset; when false it bulges sideways in
		/// the ground plane.
		/// </summary>
		public bool IsVertical = true;

		private exSpriteAnimation projEntityRenderer;

		public bool grounded = true;
		public float heightOffset;
		public bool IsTrackingTarget;
		public float TrajHeightOffset = 200;
		/// <summary>
		/// Progress along splinePoints, advanced by Spline.MoveOnPath; reaching 1 ends the flight.
		/// </summary>
		private float splineT;

		private Spell mSpell { get; set; }
		private List<SpellPart> Parts { get; set; }
		private Entity Target { get; set; }

		private Transform CacheTransform { get; set; }
		public float ProjectileSpeed = 300f;
		private Vector3[] splinePoints = null;
		private Vector3 CastLocation = new Vector3();
		private Vector3 targetHeightOffset = new Vector3();
		public GameObject BoulderTrailTemplate;
		private GameObject boulderTrail = null;
		private Transform shadow = null;
		private Transform projSprite = null;

		public override void Initialize(Entity attacker, Entity target, SpellCaster caster, Spell spell, Vector3 location)
		{
			// Called first so the base class stores the caster used later for hit effects.
			base.Initialize(attacker, target, caster, spell, location);

			// if grounded, there is no need for offset
			// else add a half-tile offset to Y axis
			targetHeightOffset = grounded
				? Vector3.zero
				: (Vector3.up * Math.Isometric.Max3DTileToUnityTileHalf);

			Attacker = attacker;
			Target = target;
			Parts = spell.Parts;
			mSpell = spell;
			CastLocation = location;
			CacheTransform = transform;
			// heightOffset lifts the launch point above the attacker's projectile point.
			CacheTransform.position = attacker.GetProjectilePoint() + Vector3.up * heightOffset;

			shadow = CacheTransform.FindChild("Shadow");
			projSprite = CacheTransform.FindChild("SpriteObject");
			projEntityRenderer = projSprite.gameObject.GetComponent<exSpriteAnimation>();

			Vector3 projectileVector = location - CacheTransform.position;
			// Midpoint between start and cast location, which becomes the middle control point
			// once offset.
			Vector3 targetVector = CacheTransform.position + projectileVector * 0.5f;
			// we still apply the offset (for scale)
			if (IsVertical)
			{
				targetVector.y += TrajHeightOffset;
			}
			else
			{
				projectileVector.y = 0f;
				projectileVector.Normalize();
				// (z, 0, -x) is perpendicular to the flattened direction in the ground plane; e.g.
				// direction (1,0,0) gives (0,0,-1), so the bulge sits to one side of the flight
				// line.
				Vector3 rot = new Vector3(projectileVector.z, 0, -projectileVector.x);
				targetVector += rot * TrajHeightOffset;
			}

			splineT = 0f;
			// Start, bulged midpoint and raised end; UpdateSpline overwrites the last two while
			// tracking.
			splinePoints = new[] {
				CacheTransform.position,
				targetVector,
				location + targetHeightOffset
			};

			// spawn boulder trail
			boulderTrail = ObjectPool.Instance.SpawnObject(BoulderTrailTemplate,
				projSprite.position, projSprite);

			// The trail is parented to the sprite so it follows the projectile until DetachTrail
			// unparents it.
			boulderTrail.GetComponentInChildren<OnParticleEndDelete>().particle.Play();
		}

		public override bool SimulationUpdate(float dt)
		{
			if (IsTrackingTarget)
			{
				// Re-aims before moving so this frame's step heads for the target's current
				// position.
				UpdateSpline();
			}

			float speed = (Speed.Evaluate(splineT)) * ProjectileSpeed;

			CacheTransform.position = Spline.MoveOnPath(splinePoints, CacheTransform.position, dt, ref splineT, speed, easeType: EasingType.EaseIn, isFollowingNormal: false, toUseOnlyZ: false);
			// Arrival: every earlier frame returns true, and this branch returns false.
			if (splineT >= 1)
			{
				// cast damage
				CastSpellParts();

				// spawn hit vfx
				Math.Isometric.WorldToPriorityPosition(ref CastLocation);
				Caster.SpawnHitVfx(CastLocation + targetHeightOffset);
				MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(Attacker.assetId, SFXResource.eEvent.AttHit),
					CastLocation + targetHeightOffset);

				// detach boulder trail
				DetachTrail();
				return false;
			}

			// we only update sprite renderer if there's an active projectile entity
			if (projEntityRenderer)
			{
				projEntityRenderer.SimulationUpdate(dt);
			}
			var priority = Math.Isometric.CalculatePriority(CacheTransform.position, 1f, 1f);
			// Pushes the sprite along its negative forward axis by the isometric priority so it
			// draws in order; the shadow is the position dropped to y=0 with its own priority.
			projSprite.localPosition = -projSprite.forward * priority;
			var shadowPosition = CacheTransform.position;
			shadowPosition.y = 0f;
			priority = Math.Isometric.CalculatePriority(shadowPosition, 4f, 4f);
			shadow.localPosition = -shadow.forward * priority;
			shadow.position = shadowPosition;
			return true;
		}

		private void CastSpellParts()
		{
			if (CameraShakeIntensityOnImpact > 0)
			{
				World.Instance.MainCamera.Shake(CameraShakeIntensityOnImpact);
			}
			// Skips single-target (zero-radius) spells whose target is gone; area spells still
			// land at CastLocation.
			if (Target.IsDestroyed && mSpell.Props.radius == 0f)
			{
				return;
			}

			foreach (var part in Parts)
			{
				part.Cast(Attacker, Target, CastLocation);
			}
		}

		private void DetachTrail()
		{
			if (boulderTrail != null)
			{
				// Unparenting lets the trail stay behind while its particles stop emitting.
				boulderTrail.transform.parent = null;
				var particleSystem = boulderTrail.GetComponentInChildren<OnParticleEndDelete>();
				if (particleSystem != null)
				{
					particleSystem.particle.Stop();
				}
			}
		}

		private void UpdateSpline()
		{
			splinePoints[2] = Target.WorldCentre + targetHeightOffset;
			Vector3 projectileVector = Target.WorldCentre + targetHeightOffset - splinePoints[0];
			splinePoints[1] = ((Target.WorldCentre + targetHeightOffset + splinePoints[0])) * 0.5f;
			// we still apply the offset (for scale)
			if (IsVertical)
			{
				splinePoints[1].y += TrajHeightOffset;
			}
			else
			{
				projectileVector.y = 0f;
				projectileVector.Normalize();
				Vector3 rot = new Vector3(projectileVector.z, 0, -projectileVector.x);
				splinePoints[1] += rot * TrajHeightOffset;
			}

			// Unlike the path's end point, this always adds a half-tile lift, even when grounded.
			CastLocation = Target.WorldCentre + Vector3.up * Math.Isometric.Max3DTileToUnityTileHalf;
		}
	}
}
