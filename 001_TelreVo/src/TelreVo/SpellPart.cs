/*
 * Abstract base for one effect of a spell, holding its properties and owning Spell, with Cast left
 * to subclasses. It offers area helpers that call an Apply callback for characters or buildings
 * inside a circle, plus helpers that pick the plain or modified parameter and scale damage by the
 * attacker's multiplier.
 */
using System;
using UnityEngine;
using TelreVo;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
	public abstract class SpellPart
	{
		public Spell Owner;
		
		public SpellPart(SpellPartProperties props, Spell owner)
		{
			this.Props = props;
			this.Owner = owner;
		}
		
		public abstract void Cast(Entity attacker, Entity target, Vector3 location, GameObject hitVfxTemplate = null);
		
		public SpellPartProperties Props { get; private set; }
		
		/// <summary>
		/// The returned int scales how much capacity the affected character uses up; zero means it
		/// used none.
		/// </summary>
		public delegate int Apply(Entity e);
		
		/// <summary>
		/// Props.affectCapacity can be zero to unlimited.
		/// </summary>
		protected void ForEachCharacterInCircleDo(Vector3 location, float radius, Apply func, CharacterEntity priority_target = null)
		{
			// capacity is a budget spent in storeCapacity units: with affectCapacity 5, a
			// character of storeCapacity 2 whose callback returns 1 leaves 3, a storeCapacity 4
			// character is then skipped, and one of 3 spends the rest, ending the loop.
			int capacity = Props.affectCapacity;
			if (0 == capacity)
				capacity = int.MaxValue;

			// The priority target is tried first so it gets budget ahead of the others, and it is
			// skipped in the loop so it is never applied twice.
			if(null != priority_target) {
				// A negative affectCapacity reaches here as a nonpositive budget and affects
				// nobody.
				if( capacity <= 0 ) {
					UniversalLogger.LogInfo( "capacity 0" );
					return;
				}
		
				if( !priority_target.IsDestroyed && (priority_target.Props.storeCapacity <= capacity) ) {
					if (Math.Utils.PointInSphere( location, radius, priority_target.WorldCentre )) {
			            int ret = func( priority_target );             
						capacity -= ret*priority_target.Props.storeCapacity;
					}
				}
			}
			
			
			foreach (CharacterEntity e in World.Instance.Characters)
			{
				if ( null != priority_target &&  e == priority_target)
					continue;
				
				if( capacity <= 0 ) {
					UniversalLogger.LogInfo( "capacity 0" );
					return;
				}
		
				if (e.IsDestroyed)
					continue;
				
				if (e.Props.storeCapacity > capacity)
					continue;
				
				if (Math.Utils.PointInSphere( location, radius, e.WorldCentre ))
				{
					int ret = func( e );
					capacity -= ret*e.Props.storeCapacity;
				}
			}
			
		}
		
		/// <summary>
		/// Props.affectCapacity will be ignore since building capacity is equal to one.
		/// </summary>
		protected void ForEachBuildingInCircleDo(Vector3 location, float radius, Apply func)
		{
			//distance between building and location
			Collider[] hitColliders = Physics.OverlapSphere(location, radius, InputManager.Instance.selectableMask);
			// The overlap query only gathers candidates from colliders on the selectable layers;
			// the circle-versus-footprint test below decides the hit.
			foreach (Collider collider in hitColliders)
			{
				var building = collider.gameObject.GetComponent<BuildingEntity>();
				
				if (null == building)
					continue;
				
				if(building.type == eEntityTypeId.BTY_OBS_OBS || 
					building.type == eEntityTypeId.BTY_OBS_TOMB || 
					building.type == eEntityTypeId.BTY_OBS_DECO ||
					building.type == eEntityTypeId.BTY_DEF_TRAP)
						continue;
				
				if (building.IsDestroyed)
					continue;
				
				Vector3 c = building.WorldCentre;
				// Half extents of the footprint on the x-z plane in world units: collision size in
				// cells times cell size, halved.
				float size_half_x = building.mCollisionSizeX * Math.Isometric.GridX * 0.5f;
				float size_half_z = building.mCollisionSizeZ * Math.Isometric.GridZ * 0.5f;
				
				if (Math.Utils.CircleRectCollide(location.x, location.z, radius, c.x-size_half_x, c.x+size_half_x, c.z-size_half_z, c.z+size_half_z))
				{
					// The callback's return value is not used, since buildings carry no capacity
					// budget.
					func( building );
				}
			}
		}
		
		protected float GetParameter(Entity attacker, Entity target, int index)
		{
			// Modified parameters apply only when the attacker has a preferred item type and the
			// target matches its preferred asset or type; a null target always gets the plain
			// value.
			if (null != target && eItemTypeId.NULL != attacker.BattleProps.preferTargetItemType)
			{
				if (attacker.BattleProps.preferEntityAsset == target.assetId)
			        return Props.modparameters[index];
				
				if (attacker.BattleProps.preferEntityType == target.type)
					return Props.modparameters[index];
			}
			
		    return Props.parameters[index];
		}
		
		protected float CalculateDamage(Entity attacker, float baseDamage)
		{
			return baseDamage * this.CalculateDamageMultiplier (attacker);
		}
		
		protected float	CalculateDamage (float baseDamage, float damageMultiplier)
		{
			return baseDamage * damageMultiplier;
		}
		
		protected float CalculateDamageMultiplier(Entity attacker)
		{	
			int ratingValue = 0;
			Player player = Player.Instance;
			// The rating counts only for attackers owned by the local player's battle id; all
			// others use a rating of zero.
			if (attacker.OwnerId == player.GetPlayerBattleId(player.MapState))
				ratingValue = player.MapState.Dto.RatingReadOnly;
			
			// The result is SpellDamageMultipllier minus one plus the decoration influence: 1.2
			// and 1.1 give 1.3.
			return attacker.SpellDamageMultipllier - 1.0f +
				DecorationHelper.GetDamageInfluenceMultiplier( attacker.Dto, GameData.Instance.data, ratingValue);
		}
		
	}
}
