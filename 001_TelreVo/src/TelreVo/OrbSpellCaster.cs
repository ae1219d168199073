/*
 * Launches an orb spell as a pooled SpellEntity spawned from the attack template at the cast
 * location, initialized with attacker, target and this caster, and registered with the world's
 * spell entities. The base OnCast is not called, so no attack effect is attached to the target,
 * and the sound is chosen by spell id rather than by attacker.
 */
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class OrbSpellCaster : SpellCaster
    {
        public OrbSpellCaster() 
        {

        }
        
		public override void Initialize(SpellResource spellRes, int level)
		{
			base.Initialize(spellRes, level);
		}
		
        public override void OnCast(Entity attacker, Entity target, Spell spell, Vector3 location)
        {
            var attack_vfx  = ObjectPool.Instance.SpawnObject(this.AttackTemplate, location, null);
			var spell_entity = attack_vfx.GetComponent<SpellEntity>();
			spell_entity.Initialize(attacker, target, this, spell, location);
			MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(spell.Props.id, SFXResource.eEvent.Target), location);
			World.Instance.SpellEntities.Add(spell_entity);
        }
    }
}
