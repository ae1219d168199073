/*
 * Base for spell entities: Initialize stores the caster, and SimulationUpdate returns false here,
 * while subclasses return true while active.
 */
using UnityEngine;

namespace TelreVo
{

	public class SpellEntity : MonoBehaviour
	{
		public float CameraShakeIntensityOnImpact;
		/// <summary>
		/// Set by Initialize; subclasses use it for hit effects and templates.
		/// </summary>
		protected SpellCaster Caster;

		public Entity Attacker
		{
			get;
			protected set;
		}

		public virtual void Initialize(Entity attacker, Entity target, SpellCaster caster, Spell spell, Vector3 location)
		{
			Caster = caster;
		}

		public virtual bool SimulationUpdate(float dt)
		{
			return false;
		}
	}
}
