/*
 * Fires a projectile: the base caster first attaches the attack effect to the target, then a
 * pooled SpellEntity is spawned from the projectile template at the cast location, initialized
 * with attacker, target and this caster, and registered with the world.
 */
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class ProjectileSpellCaster : SpellCaster
    {
        public ProjectileSpellCaster() 
        {

        }
		
		public override void Initialize(SpellResource spellRes, int level)
		{
			base.Initialize(spellRes, level);
		}
		
        public override void OnCast(Entity attacker, Entity target, Spell spell, Vector3 location)
        {
			base.OnCast(attacker, target, spell, location);
			var proj_vfx  = ObjectPool.Instance.SpawnObject(this.ProjectileTemplate, location, null);
			var spell_entity = proj_vfx.GetComponent<SpellEntity>();
			spell_entity.Initialize(attacker, target, this, spell, location);
			World.Instance.SpellEntities.Add(spell_entity);
        }
	}
}
