/*
 * Casts a melee hit: the base caster places the attack effect on the target, the hit sound plays
 * at the impact point, and every part of the spell is applied immediately with this caster's hit
 * effect template.
 */
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

namespace TelreVo
{
    public class MeleeSpellCaster : SpellCaster
    {
        public MeleeSpellCaster() 
        {

        }
        
        public override void OnCast(Entity attacker, Entity target, Spell spell, Vector3 location)
        {
			base.OnCast(attacker, target, spell, location);
            MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(attacker.assetId, SFXResource.eEvent.AttHit), location);
			
            foreach (SpellPart part in spell.Parts)
			    part.Cast(attacker, target, location, HitTemplate);
		}
	}
}
