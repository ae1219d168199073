/*
 * Moves a projectile in a straight line from the attacker toward the target's current centre,
 * re-aiming every frame, and resolves the hit once it has covered the distance. On arrival it
 * either hands off to a follow-up spell entity spawned on the ground or casts each spell part on
 * the target. Either way it plays the hit sound and releases its trail.
 */
#region


using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using System;


#endregion

namespace TelreVo
{

	public class ProjectileSpellEntity : SpellEntity
	{
		public float Speed = 80f;

		public float startHeight;

		public bool grounded = false; //use this to aim the hit closer to the ground

		public GameObject TrailTemplate;
		public GameObject OrbAttackTemplate;
		private GameObject trail = null;
		private Vector3 targetPos;
		private Transform shadow = null;
		private Transform projSprite = null;
		private Vector3 projectilePoint;
		private float projDistance;
		private List<SpellPart> Parts { get; set; }
		private Entity Target { get; set; }
		private Spell mSpell { get; set; }
		private float MiddlePointDistance { get; set; }
		private float MaxDistance2 { get; set; }

		public override void Initialize(Entity attacker, Entity target, SpellCaster caster, Spell spell, Vector3 location)
		{
			Attacker = attacker;
			Target = target;
			Parts = spell.Parts;
			mSpell = spell;
			// Sets Caster directly instead of calling the base Initialize.
			Caster = caster;
			projectilePoint = attacker.GetProjectilePoint();
			// startHeight lifts the launch point only when the attacker's projectile point equals
			// its centre.
			if (projectilePoint == attacker.WorldCentre)
			{
				projectilePoint = projectilePoint + Vector3.up * startHeight;
			}

			projDistance = 0f;

			shadow = transform.FindChild("Shadow");
			projSprite = transform.FindChild("SpriteObject");

			if (TrailTemplate != null)
			{
				trail = ObjectPool.Instance.SpawnObject(TrailTemplate, projSprite.position, projSprite);
				trail.GetComponentInChildren<OnParticleEndDelete>().particle.Play();
			}
		}

		public override bool SimulationUpdate(float dt)
		{
			// Distance travelled grows by Speed*dt; the position is recomputed from the launch
			// point, not stepped from the last one.
			projDistance += Speed * dt;

			Vector3 projectileVector = Target.WorldCentre - projectilePoint;
			float distance2 = projectileVector.sqrMagnitude;
			float proj2 = projDistance * projDistance;
			// Squared lengths avoid a square root; e.g. Speed 80 at dt 0.5 covers 40, 80, 120, so
			// a target 100 away is reached on the third update (14400 >= 10000).
			if (proj2 >= distance2)
			{
				targetPos = Target.WorldCentre;
				if (!grounded)
				{
					targetPos += Vector3.up * Math.Isometric.Max3DTileToUnityTileHalf;
				}
				Math.Isometric.WorldToPriorityPosition(ref targetPos);
				// Hero skills skip the caster's hit effect here and pass the caster's hit template
				// to the parts instead.
				if (!mSpell.IsHeroSkill)
				{
					Caster.SpawnHitVfx(targetPos);
				}
				MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(Attacker.assetId, SFXResource.eEvent.AttHit),
					Target.WorldCentre);

				CastSpellParts();
				DetachTrail();
				return false;
			}

			Vector3 vector = projectilePoint;
			Vector3 direction = Target.WorldCentre - vector;
			direction.Normalize();
			// Launch point plus distance travelled along the direction to the target's current
			// centre, so a moving target bends the path each frame.
			Vector3 newLocation = vector + projDistance * direction;
			transform.position = newLocation;
			var priority = Math.Isometric.CalculatePriority(newLocation, 1f, 1f);
			projSprite.localPosition = -projSprite.forward * priority;
			var shadowPosition = newLocation;
			shadowPosition.y = 0f;
			priority = Math.Isometric.CalculatePriority(shadowPosition, 4f, 4f);
			shadow.localPosition = -shadow.forward * priority;
			shadow.position = shadowPosition;

			return true;
		}

		private void CastSpellParts()
		{
			// A ground target with a follow-up template gets a new spell entity at the impact
			// point on the ground; it is initialized with the same spell and added to the world
			// list, and no parts are cast here.
			if (OrbAttackTemplate != null && !Target.IsAir())
			{
				Vector3 pos = transform.position;
				pos.y = 0;
				GameObject vfx = ObjectPool.Instance.SpawnObject(OrbAttackTemplate, pos, null);
				SpellEntity spellEntity = vfx.GetComponent<SpellEntity>();
				spellEntity.Initialize(Attacker, Target, Caster, mSpell, pos);
				World.Instance.SpellEntities.Add(spellEntity);
			}
			else
			{
				// Zero-radius spells do nothing if the target was destroyed in flight.
				if (Target.IsDestroyed && mSpell.Props.radius == 0f)
				{
					return;
				}

				GameObject hitTemplate = null;
				if (mSpell.IsHeroSkill)
				{
					hitTemplate = Caster.HitTemplate;
				}

				foreach (var part in Parts)
				{
					part.Cast(Attacker, Target, Target.WorldCentre, hitTemplate);
				}
			}
		}

		private void DetachTrail()
		{
			if (null == trail)
			{
				return;
			}

			trail.transform.parent = null;
			var particleSystem = trail.GetComponentInChildren<OnParticleEndDelete>();
			if (null != particleSystem)
			{
				particleSystem.particle.Stop();
			}
		}
	}
}
