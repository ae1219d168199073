/*
 * Spell part that, for enemy-splash targeting, rolls a hit chance for each enemy inside the
 * spell's radius and then, by part id, either pushes the unit back or ejects it with damage.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
	public class PushFlyDamage : SpellPart
	{

		public PushFlyDamage(SpellPartProperties props, Spell owner) : base(props, owner)
		{
		}

		public bool IdentityValidation(Entity attacker, Entity target)
		{
			// Rejects self and non-enemies, then requires the target to carry every ground or air
			// flag the attacker targets, so an attacker targeting both only hits units with both.
			if (target == attacker)
				return false;

			if (attacker.IsEnemy(target) == false)
				return false;

			if ((attacker.BattleProps.targetFlags & EntityFlag.ground) != 0 && (target.BattleProps.attributes & EntityFlag.ground) == 0)
				return false;

			if ((attacker.BattleProps.targetFlags & EntityFlag.air) != 0 && (target.BattleProps.attributes & EntityFlag.air) == 0)
				return false;

			return true;
		}

		private bool CanKill(Entity target, float damage)
		{
			return target.Health.Amount <= damage;
		}

		public override void Cast(Entity attacker, Entity target, Vector3 location, GameObject hitVfxTemplate = null)
		{
			// Computed once per cast and shared by every unit hit.
			var damageMultiplier = CalculateDamageMultiplier(attacker);
			// Hit chance in percent, compared against a roll in [0, 100).
			var hitchance = Props.parameters[1];

			switch (this.Props.targetType)
			{

				case eSpellTargetTypeId.STT_ENEMY_SPLASH:
					float distance = this.Owner.Props.radius * TelreVo.Math.Isometric.GridX;
					ForEachCharacterInCircleDo(location, distance, (cEntity) =>
					{
						if (IdentityValidation(attacker, cEntity) == false)
						{
							return 0;
						}

						//chance to affect
						float dice = (float)World.Instance.SimulationRand.Rand.NextDouble() * 100;
						if (dice > hitchance)
						{
							return 0;
						}

						if (this.Props.id == eSpellPartId.SPP_PUSHBACK)
						{
							// parameters[0] is passed to PushTarget here, but is the base damage
							// for SPP_PUSHFLY below.
							cEntity.SetBehaviour(new PushTarget(attacker, cEntity, Props.parameters[0]));
						}

						if (this.Props.id == eSpellPartId.SPP_PUSHFLY)
						{
							float damage = CalculateDamage(Props.parameters[0], damageMultiplier);
							cEntity.SetBehaviour(EntityBehaviours.CharacterEjectBehaviour(attacker, cEntity as CharacterEntity, damage));
						}

						return 1;
					});
					break;

			}
		}
	}
}
