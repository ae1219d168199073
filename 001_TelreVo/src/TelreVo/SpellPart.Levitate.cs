/*
 * Spell part that levitates friendly ground units inside a circle of randomized radius around the
 * cast location; only the friend-splash target type does anything.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
	public class Levitate : SpellPart
	{

		public Levitate(SpellPartProperties props, Spell owner) : base(props, owner)
		{
		}

		public bool IdentityValidation(Entity attacker, Entity target)
		{
			// Only non-enemies with the ground attribute qualify.
			if (attacker.IsEnemy(target))
				return false;

			if ((target.BattleProps.attributes & EntityFlag.ground) == 0)
				return false;

			return true;
		}

		public override void Cast(Entity attacker, Entity target, Vector3 location, GameObject hitVfxTemplate = null)
		{
			switch (this.Props.targetType)
			{
				case eSpellTargetTypeId.STT_FRIEND_SPLASH:
					var ownerProps = Owner.Props;
					// Base radius in tiles plus a random share of randRadius, scaled to world
					// units; e.g. radius 2, randRadius 1 and a draw of 0.5 give 2.5 * GridX.
					float randomRadius = (ownerProps.radius + (float)World.Instance.SimulationRand.Rand.NextDouble() * ownerProps.randRadius) * Math.Isometric.GridX;

					ForEachCharacterInCircleDo(location, randomRadius, (e) =>
					{
						if (IdentityValidation(attacker, e) == false)
						{
							// The callback returns 0 for skipped units and 1 for levitated ones.
							return 0;

						}

						e.OnLevitate(attacker, GetParameter(attacker, e, 0), hitVfxTemplate);

						return 1;
					});
					break;
			}
		}
	}
}
