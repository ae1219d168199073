/*
 * Spell part that damages, heals or attaches timed effects to entities. Cast picks targets by the
 * part's target type. Single-target types act on the given target if it is active and alive;
 * splash types roll a radius and visit characters, then buildings, in the circle, filtering each
 * through IdentityValidation. ApplyDamage applies direct damage or healing at once and turns every
 * other part id into a spell affector on the target. Damage parts finally report their first raw
 * parameter to the attacker's SpellInfluence.
 */
using System.ComponentModel.Design;
using UnityEngine;
using TelreVo;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Animation;

namespace TelreVo
{
	public class DirectHitDamage : SpellPart
	{
        public DirectHitDamage(SpellPartProperties props, Spell owner) : base(props, owner) { }

        public void ApplyDamage(Entity attacker, Entity target, float paramValue, GameObject hitVfxTemplate) {
            if (Props.id == eSpellPartId.SPP_DMG_DIRECT) {
                target.OnDamage(attacker, paramValue, hitVfxTemplate);
                return;
            }

            if (Props.id == eSpellPartId.SPP_HEA_DIRECT) {
                target.OnHeal(attacker, paramValue);
                return;
            }
            
            var ownerProp = Owner.Props;
            // Parameter 1 is the duration by default; for percent-based ids it becomes the percent
            // and the duration moves to parameter 2.
            float time = GetParameter(attacker, target, 1);
            float percent = 0;
            
            if (Props.id == eSpellPartId.SPP_DMG_PERCENT_ABSORB ||
                Props.id == eSpellPartId.SPP_DMG_PERCENT_REFLECT ||
                Props.id == eSpellPartId.SPP_DMG_ON_ATT ||
                Props.id == eSpellPartId.SPP_HEA_ON_ATT ) {
                percent = GetParameter(attacker, target, 1);
                time = GetParameter(attacker, target, 2);
            }

            if (Props.id == eSpellPartId.SPP_DETECT_STEALTH)
                time = Props.parameters[0];

            target.AddSpellAffector(ownerProp.id, Props.id, paramValue, percent, time, this, hitVfxTemplate);            
        }

		public bool IdentityValidation(Entity attacker, Entity target, bool targetFriendly = false) {
            // A hero hitting friendly targets may include itself, which the self check below
            // otherwise forbids.
            bool isHeroDmgSource = eEntityAssetIdEnums.IsHeroes(attacker.assetId) && targetFriendly;
			if (target.Indestructable) return false;

			if (target.IsDestroyed) return false; // destroyed building
            
            if (target == attacker && !isHeroDmgSource) // must not attack self
				return false;

            if (!targetFriendly) // enemy target
            {
                if (!attacker.IsEnemy(target))
				    return false;
				
				// Stealthed enemies are skipped unless this part is the one that breaks stealth.
				if (Props.id != eSpellPartId.SPP_BREAK_STEALTH && target.IsInStealth(attacker))
					return false;
			}
			else
				if (attacker.IsEnemy(target)) return false;

			// The attacker's target flags must share a bit with the target's attributes: flags
			// 0b0101 against attributes 0b0010 give 0 and reject the target.
			if ((attacker.BattleProps.targetFlags & target.BattleProps.attributes) == 0) return false;

			if (target.IsImmuneToSpell(Owner)) return false; // target has immunity to the spell

			return true;
		}

        public override void Cast(Entity attacker, Entity target, Vector3 location, GameObject hitVfxTemplate = null)
		{
            float damageMultiplier = CalculateDamageMultiplier(attacker);
			switch (Props.targetType)
            {
                case eSpellTargetTypeId.STT_ENEMY_SINGLE:
                case eSpellTargetTypeId.STT_FRIEND_SINGLE:

                    // Single targets skip IdentityValidation and are only checked for null,
                    // inactive or destroyed.
                    if ( target != null && target.gameObject.activeSelf && !target.IsDestroyed)
				    {
                        float paramValue = this.GetParameter(attacker, target, 0);                        
						// Only damage ids are scaled by the multiplier; heals and affectors use
						// the raw parameter.
						if (Props.id == eSpellPartId.SPP_DMG_DIRECT
						    || Props.id == eSpellPartId.SPP_DMG_OVER_TIME)
							paramValue = this.CalculateDamage(paramValue, damageMultiplier);

                        ApplyDamage(attacker, target, paramValue, hitVfxTemplate);
                    }

                    break;

                case eSpellTargetTypeId.STT_ENEMY_SPLASH:
                case eSpellTargetTypeId.STT_FRIEND_SPLASH:
                    SpellProperties ownerProp = Owner.Props;
					
					CharacterEntity skipEntity = null;
                    // For a hero's friendly splash skill, the hero is passed as the entity to skip
                    // in the character pass.
                    if( attacker != null && Owner.IsHeroSkill && Props.targetType == eSpellTargetTypeId.STT_FRIEND_SPLASH )
                        skipEntity = attacker as CharacterEntity;

                    // The radius in tiles is the base plus a random share of randRadius, then
                    // scaled by GridX: radius 2, randRadius 1 and a roll of 0.5 give 2.5 tiles.
                    // The roll advances the shared simulation random stream.
                    float damageRadius = (ownerProp.radius  + ((float)World.Instance.SimulationRand.Rand.NextDouble() * ownerProp.randRadius)) * Isometric.GridX;
                    
                    this.ForEachCharacterInCircleDo(location, damageRadius, delegate (Entity cEntity) {
                        bool frendy = Props.targetType == eSpellTargetTypeId.STT_FRIEND_SPLASH;

						if (this.IdentityValidation(attacker, cEntity, frendy) == false)
                            return 0;

						var pvF = this.GetParameter(attacker, cEntity, 0);
						if (Props.id == eSpellPartId.SPP_DMG_DIRECT
						    || Props.id == eSpellPartId.SPP_DMG_OVER_TIME)
							pvF = this.CalculateDamage(pvF, damageMultiplier);

                        ApplyDamage(attacker, cEntity, pvF, hitVfxTemplate);

                        // Returns 1 for an entity that was hit and 0 for one that was filtered
                        // out.
                        return 1;
					}, skipEntity);

                    this.ForEachBuildingInCircleDo(location, damageRadius, delegate (Entity cEntity) {

                        bool frendy = Props.targetType == eSpellTargetTypeId.STT_FRIEND_SPLASH;
                        
						if (this.IdentityValidation(attacker, cEntity, frendy) == false)
                            return 0;
                            
						var pvF = this.GetParameter(attacker, cEntity, 0);
						if (Props.id == eSpellPartId.SPP_DMG_DIRECT
						    || Props.id == eSpellPartId.SPP_DMG_OVER_TIME)
							pvF = this.CalculateDamage(pvF, damageMultiplier);
						
						GameObject cvfxHitTaplate = hitVfxTemplate;
						// Traps and self-destructive buildings get no hit effect, and base
						// buildings always use the default one.
						if (cEntity.type == eEntityTypeId.BTY_DEF_TRAP || cEntity.IsSelfDestructive())
							cvfxHitTaplate = null;
						if (cEntity.type == eEntityTypeId.BTY_DEF_BASE)
							cvfxHitTaplate = GameData.Instance.vfxResource.DefaultHit;
                        
                        ApplyDamage(attacker, cEntity, pvF, cvfxHitTaplate);

                        return 1;
                    });

                    break;
                default:
                    break;
			}

			// Reported once per cast even if nothing was hit, with the unscaled first parameter.
			if (Props.id == eSpellPartId.SPP_DMG_DIRECT
			    || Props.id == eSpellPartId.SPP_DMG_OVER_TIME) {
			    if ( attacker != null ) {
	                var amt = Props.parameters[0];
	                attacker.SpellInfluence.OnAttack(amt);
			    }

			}

		}
	}
}
