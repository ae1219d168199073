/*
 * Models one entity's spell: level-specific properties, ammo, a cooldown timer and the parts that
 * apply effects, all built by the static Create factory. Cast checks CanCast, spends a hit and
 * ammo, starts the cooldown and hands off to the caster; Update counts the cooldown back down to
 * exactly zero. Casters are Unity objects cached in a static table by spell id and level, so all
 * spells with the same id and level share one caster instance. A level beyond the data is clamped
 * to the last defined level rather than rejected.
 */
using UnityEngine;
using System.Collections.Generic;

using TelreVo;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
	public class Spell
	{
		public SpellProperties Props { get; private set; }
		public int Level { get; private set; }
		public Entity Attacker { get; private set; }
		public int MaxAmmoCount { get { return Props.levelProps[Level].ammoCount; } }
		/// <summary>
		/// An ammoCount of zero in the level data means unlimited; any other value requires the
		/// attacker's AmmoCount to be positive.
		/// </summary>
		public bool HasUnlimitedAmmo { get { return 0 == MaxAmmoCount; } }
		public List<SpellPart> Parts { get; set; }
		
		SpellCaster Caster { get; set; }
		float CooldownTimer { get; set; }
		public bool IsHeroSkill { get; set; }
		
		class SpellCasterResource
		{
			public SpellCaster[]	spellCasters;
		};
		
		/// <summary>
		/// Indexed directly by the numeric spell id, so ids must be below 72; each entry holds one
		/// caster slot per level.
		/// </summary>
		static SpellCasterResource[] spellCasterResources = new SpellCasterResource[72];
		
		#region Functions
		
		private Spell(SpellProperties props, int level, Entity entity)
		{
			this.Props = props;
			this.CooldownTimer = 0;
			this.Parts = new List<SpellPart>();
			this.Level = level;
			this.Attacker = entity;
			this.IsHeroSkill = false;
		}

		public void SetLevel(int level)
		{
			this.Level = level;
		}
		
		public void SetCooldownTimer(float t)
		{
			CooldownTimer = t;
		}
		
		public bool CanCast()
		{
			// Comparing CooldownTimer with zero works because Update clamps the timer to exactly
			// zero rather than letting it go negative.
			return null != Attacker && CooldownTimer == 0 && (HasUnlimitedAmmo || Attacker.AmmoCount > 0);
		}
		
		public bool Cast(Entity target, Vector3 location)
		{
			if (CanCast() == false)
				return false;

			Attacker.HitCount++;

			if (HasUnlimitedAmmo == false)
				Attacker.AmmoCount--;

			// The cooldown starts even when there is no caster, and the cast still returns true.
			CooldownTimer = this.Props.cooldownSec;
			
			// Parts are not applied here; casters such as the melee one apply them from OnCast.
			if( Caster != null )
		    	Caster.OnCast(Attacker, target, this, location);
			
			return true;
		}
		
		public void Update(float dt)
		{
			// Skipping at zero keeps an idle timer from going negative.
			if (CooldownTimer == 0)
				return;
			
			CooldownTimer -= dt;
			if (CooldownTimer <= 0)
				CooldownTimer = 0;
		}
		
		#endregion
		
		#region Factory
		
		public static Spell Create(SpellData spellData, eSpellId id, int level, Entity entity)
		{
			if (id == eSpellId.NULL || id == eSpellId.SPB_NULL)
				return null;
			
			SpellProperties props;
			Spell spell;
			
			if (null == spellData)
			{
				UniversalLogger.LogError("[SpellFactory] No SpellData set.");
				return null;
			}
			
			props = spellData.GetProperties(id);
			if (null == props)
			{
				UniversalLogger.LogError("[SpellFactory] Missing spell properties for " + id.ToString());
				return null;
			}
			
			// Out-of-range levels are clamped: with three level entries, level 5 becomes 2.
			if (level >= props.levelProps.Count)
			{
				UniversalLogger.LogError("[SpellFactory] Missing spell level properties for " + id.ToString());
				level = props.levelProps.Count-1;
			}
			
			// The spell keeps the clamped level, as do the parts and the caster below.
			spell = new Spell(props, level, entity);
			
			SpellLevelProperties levelProps = props.levelProps[level];
			foreach( SpellPartProperties partProps in levelProps.partProps )
			{
				SpellPart part = CreatePart(partProps, spell);
				if (null != part)
					spell.Parts.Add(part);
			}
			
			spell.Caster = CreateSpellCaster(props, level);
			return spell;
		}
		
		private static SpellPart CreatePart( SpellPartProperties props, Spell owner )
		{
			// The twenty-one listed ids and any unlisted id all get DirectHitDamage; only the push
			// and levitate ids get their own part types.
			switch (props.id)
			{
				case eSpellPartId.SPP_DMG_DIRECT:
				case eSpellPartId.SPP_HEA_DIRECT:
				case eSpellPartId.SPP_DMG_OVER_TIME:
				case eSpellPartId.SPP_HEA_OVER_TIME:
				case eSpellPartId.SPP_DMG_ON_ATT:
				case eSpellPartId.SPP_HEA_ON_ATT:
				case eSpellPartId.SPP_DMG_PERCENT_REFLECT:
				case eSpellPartId.SPP_DMG_PERCENT_ABSORB:
				case eSpellPartId.SPP_STEALTH:
				case eSpellPartId.SPP_DETECT_STEALTH:
				case eSpellPartId.SPP_BREAK_STEALTH:
				case eSpellPartId.SPP_CONFUSE:
				case eSpellPartId.SPP_STUN:
				case eSpellPartId.SPP_SILENCE:
				case eSpellPartId.SPP_ROOT:
				case eSpellPartId.SPP_SPEED_MOVE_UP_PERCENT:
				case eSpellPartId.SPP_SPEED_MOVE_DOWN_PERCENT:
				case eSpellPartId.SPP_SPEED_ATT_UP_PERCENT:
				case eSpellPartId.SPP_SPEED_ATT_DOWN_PERCENT:
				case eSpellPartId.SPP_DMG_UP_PERCENT:
				case eSpellPartId.SPP_DMG_DOWN_PERCENT:
					return new DirectHitDamage(props, owner);
				case eSpellPartId.SPP_PUSHBACK:
				case eSpellPartId.SPP_PUSHFLY:
					return new PushFlyDamage( props, owner );
				case eSpellPartId.SPP_LEVITATE:
					return new Levitate( props, owner );
				default:
					return new DirectHitDamage( props, owner );
			}
		}
		
		private static SpellCaster CreateSpellCaster( SpellProperties spellProps, int level )
		{
			if (level >= spellProps.levelProps.Count)
			{
				UniversalLogger.LogError("[CreateSpellCaster] Missing spell level properties for " + spellProps.id.ToString());
				level = spellProps.levelProps.Count-1;
			}
			
			// some spells don't need a caster
			SpellLevelProperties levelProps = spellProps.levelProps[level];
			string spellTemplate = levelProps.spellTemplate;
			if (null == spellTemplate)
				return null;
			
			// use the existing one if any
			SpellCaster caster = FindSpellCaster(spellProps, level);
			// FindSpellCaster also creates the cache entry and per-level array that the store at
			// the end writes into, so it must run before that store.
			if (null != caster)
				return caster;

			// create the caster object
			string path = "Prefabs/Spell/" + spellProps.levelProps[level].spellTemplate;

			// Initialize based on id
			SpellResource spell_res = GameData.Instance.data.ResourceData.GetSpellResource(spellProps.id);
			if (null == spell_res)
			{
				// A missing resource for these two ids returns null without logging; for any other
				// id it is logged.
				if (spellProps.id != eSpellId.SPB_ATT00_PIG && spellProps.id != eSpellId.SPB_ATT00_FAIRY)
					UniversalLogger.LogError ("[CreateSpellCaster] Cannot find SpellResource for " + spellProps.id.ToString());
				return null;
			}

			GameObject prefab = Resources.Load( path ) as GameObject;
			// A prefab that loaded without a SpellCaster is rejected here; a prefab that failed to
			// load is passed to SpawnObject, whose result is checked below.
			if( null != prefab && null == prefab.GetComponent<SpellCaster>() )
			{
				UniversalLogger.LogError("[CreateSpellCaster] Failed to create Prefab=" + path);
				return null;
			}

			// Spawn a clone from found template
			GameObject res = ObjectPool.Instance.SpawnObject( prefab, Vector3.zero, null );

			if( null == res )
			{
				UniversalLogger.LogError("[CreateSpellCaster] Failed to Load Prefab=" + path);
				return null;
			}
			caster = res.GetComponent<SpellCaster>();
			
			if (null == caster)
			{
				UniversalLogger.LogError("[CreateSpellCaster] Failed to create Prefab=" + path);
				return null;
			}
			
			if (level >= spell_res.levelResources.Count)
			{
				UniversalLogger.LogError("[CreateSpellCaster] Missing SpellResource level for " + spellProps.id.ToString());
				// Only the level passed to Initialize is clamped here, so the caster uses the last
				// resource level the data provides.
				level = spell_res.levelResources.Count-1;
			}
			
			caster.Initialize(spell_res, level);
			
			// set my caster feature
			spellCasterResources[(int)(spellProps.id)].spellCasters[level] = caster;
			return caster;
			
		}
		
		private static SpellCaster FindSpellCaster ( SpellProperties spellProps, int level )
		{	
			if (level >= spellProps.levelProps.Count)
			{
				UniversalLogger.LogError("[CreateSpellCaster] Missing spell level properties for " + spellProps.id.ToString());
				level = spellProps.levelProps.Count-1;
			}
			
			// Creates the id's entry and its per-level array on first lookup, sized from
			// levelProps.Count, and returns null until a caster is stored for that level.
			SpellCasterResource	res = spellCasterResources[(int)(spellProps.id)];
			if (null == res) {
				spellCasterResources[(int)(spellProps.id)] = new SpellCasterResource();
				res = spellCasterResources[(int)(spellProps.id)];
			}
			
			SpellCaster[] casters = res.spellCasters;
			if (null == casters) {
				// allocate array for caster based on level
				res.spellCasters = new SpellCaster[spellProps.levelProps.Count];
				casters = res.spellCasters;
			}

			return res.spellCasters[level];
		}
		#endregion
	}
}
