/*
 * Runs an area spell at a fixed location as a series of timed pulses, and each pulse casts every
 * spell part. Initialize reads the pulse count and interval from the spell, then spawns the attack
 * effect. For orbs with an attack effect, the first pulse waits for that effect's lifetime, and
 * the effect's end spawns the lingering area effect. SimulationUpdate counts down the timer and
 * casts, and after the last pulse it stops the area effect's particles and returns false.
 */
#region


using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using System;


#endregion

namespace TelreVo
{

	public class OrbSpellEntity : SpellEntity
	{
		public bool IsOrb = true;
		public GameObject AttackVfxTemplate;
		private List<SpellPart> Parts { get; set; }
		private Vector3 CastLocation { get; set; }
		private bool IsCasterEnabled { get; set; }
		private int PulsesLeft { get; set; }
		private float PulseTimer { get; set; }
		private float PulseIntervalSecs { get; set; }
		private bool IsPermanent { get; set; }

		public bool FromProjectile = false;

		private GameObject AoeVfx { get; set; }
		public override void Initialize(Entity attacker, Entity target, SpellCaster caster, Spell spell, Vector3 location)
		{
			base.Initialize(attacker, target, caster, spell, location);
			Parts = spell.Parts;
			CastLocation = location;
			Attacker = attacker;

			IsCasterEnabled = true;
			PulsesLeft = spell.Props.pulseCount;
			PulseIntervalSecs = spell.Props.pulseIntervalSec;
			PulseTimer = 0f;
			IsPermanent = false;

			// For non-orbs, a pulse count of 0 means pulsing forever, a zero interval falls back
			// to 1 second, and the first pulse waits 1 second.
			if (!IsOrb)
			{
				if (PulsesLeft == 0)
				{
					IsPermanent = true;
				}

				if (PulseIntervalSecs == 0)
				{
					PulseIntervalSecs = 1f;
				}
				PulseTimer = 1f;
			}

			// Must run after the timers above, since SpawnAttackVfx may overwrite PulseTimer.
			Math.Isometric.WorldToPriorityPosition(ref location);
			SpawnAttackVfx(location);
		}

		public override bool SimulationUpdate(float dt)
		{
			if (!IsCasterEnabled)
			{
				return true;
			}

			PulseTimer -= dt;
			if (PulseTimer > 0f)
			{
				return true;
			}

			CastSpellParts();

			// Counted pulses: e.g. a count of 3 casts three times, one interval apart, then ends;
			// an orb with a count of 0 drops to -1 after its first cast and so ends after one
			// pulse.
			if (!IsPermanent)
			{
				PulsesLeft--;
				if (PulsesLeft <= 0)
				{
					// With the flag cleared, later calls return true without casting.
					IsCasterEnabled = false;

					if (AoeVfx != null)
					{
						var particleSystem = AoeVfx.GetComponentInChildren<OnParticleEndDelete>();
						if (null != particleSystem)
						{
							particleSystem.particle.Stop();
						}
					}
					return false;
				}
			}

			PulseTimer = PulseIntervalSecs;

			return true;
		}

		void OnAttackVfxEnded(ParticleSystem ps)
		{
			if (CameraShakeIntensityOnImpact > 0)
			{
				World.Instance.MainCamera.Shake(CameraShakeIntensityOnImpact);
			}
			// Spawned unparented at the cast location; this is the effect the last pulse stops.
			AoeVfx = ObjectPool.Instance.SpawnObject(Caster.ProjectileTemplate, this.CastLocation, null);

			var ops = AoeVfx.GetComponentInChildren<OnParticleEndDelete>();
			if (ops != null)
			{
				ops.particle.Play();
			}

			// Registered on the attacker only while the attacker still has a target.
			if (Attacker != null && Attacker.Target != null)
			{
				Attacker.SetActiveVfx(Caster.ProjectileTemplate, AoeVfx);
			}
		}

		/// <summary>
		///  cast spell parts
		/// </summary>
		private void CastSpellParts()
		{
			foreach (SpellPart part in this.Parts)
			{
				// Single-target parts hit the attacker's current target at its centre and are
				// skipped if it is missing or destroyed; all other parts hit the cast location
				// with no target.
				if (part.Props.targetType == eSpellTargetTypeId.STT_ENEMY_SINGLE || part.Props.targetType == eSpellTargetTypeId.STT_FRIEND_SINGLE)
				{
					if (this.Attacker.Target != null && !this.Attacker.Target.IsDestroyed)
					{
						part.Cast(Attacker, Attacker.Target, Attacker.Target.WorldCentre, Caster.HitTemplate);
					}
				}
				else
				{
					part.Cast(Attacker, null, this.CastLocation, Caster.HitTemplate);
				}
			}
		}

		private void SpawnAttackVfx(Vector3 location)
		{
			GameObject vfx = null;
			OnParticleEndDelete ops = null;

			// No new attack effect is spawned when the attacker's target already shows one.
			bool hasVfxAssignedOntoTarget = false;
			if (Attacker != null && Attacker.Target != null)
			{
				hasVfxAssignedOntoTarget = Attacker.Target.VfxActive != null;
			}

			if (this.AttackVfxTemplate != null && !hasVfxAssignedOntoTarget)
			{
				vfx = ObjectPool.Instance.SpawnObject(this.AttackVfxTemplate, location, null);
				ops = vfx.GetComponentInChildren<OnParticleEndDelete>();
				if (ops != null)
				{
					ops.particle.Play();
				}
			}

			// Non-orbs, orbs without an attack template and orbs fired from a projectile keep the
			// attack effect (or null) as their area effect and keep the timer from Initialize.
			if (!this.IsOrb || this.AttackVfxTemplate == null || this.FromProjectile)
			{
				this.AoeVfx = vfx;
				return;
			}

			if (ops != null)
			{
				ops.OnDelete = this.OnAttackVfxEnded;
				// The first pulse waits for the attack effect's full lifetime, which is when
				// OnAttackVfxEnded also spawns the area effect.
				this.PulseTimer = ops.TotalLifetime();
			}
			else
			{
				this.PulseTimer = this.PulseIntervalSecs;
			}
		}
	}
}
