using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;

public class SpellAffector
{
	public eSpellId SpellId;
	public eSpellPartId SpellPartId;
	public float ParamValue;
	public float ExtraParamValue;
	public float TimeDuration;

	public float AffectRadius;
	public int AffectCapacity;
	public GameObject HitVfxTemplate;
}

public class EntitySpellInfluence
{
	/// <summary>
	/// At most one affector per spell and part pair; reapplying only refreshes its duration.
	/// </summary>
	protected List<SpellAffector> mAffectors = new List<SpellAffector>();
	Entity mEntity;
	
	/// <summary>
	/// Influences are sums of every live affector's ParamValue, added on apply and subtracted on
	/// removal, so ParamValue must not change while an affector is in the list.
	/// </summary>
	public float AttackSpeedInfluence;		// 0.23f for 23%
	public float MoveSpeedInfluence;		// 0.23f for 23%
	public float SpellDamageInfluence;		// 0.23f for 23%
	
	public bool SpellDamageReflectionEnabled;
	public bool SpellDamageAbsorbEnabled;
	public bool SpellConfuseEnabled;
	public bool AttackDisabled;
	public bool MoveDisabled;
	public bool SpellDamageOnAttackEnabled;
	public bool SpellHealOnAttackEnabled;
	public bool SpellDetectStealthEnabled;
	
	public EntitySpellInfluence(Entity ent)
	{
		mEntity = ent;
	}

	/// <summary>
	/// Spell damage check
	/// </summary>
	public void AddSpellAffector(eSpellId spell_id, eSpellPartId spell_part_id, float para_value, float extra_para_value, float time, SpellPart spell_part, GameObject hitVfxTemplate)
	{
		if (spell_part_id == eSpellPartId.SPP_DMG_OVER_TIME
		    || spell_part_id == eSpellPartId.SPP_HEA_OVER_TIME)
		{
			// Over-time totals become per-tick values, one tick per second: 100 over 5 seconds
			// deals 20 per tick.
			para_value /= time;
		}

		// Check the percentage if spell cast is not guaranted
		if (spell_part_id == eSpellPartId.SPP_STEALTH
		    || spell_part_id == eSpellPartId.SPP_BREAK_STEALTH
		    || spell_part_id == eSpellPartId.SPP_STUN
		    || spell_part_id == eSpellPartId.SPP_SILENCE
		    || spell_part_id == eSpellPartId.SPP_ROOT
		    || spell_part_id == eSpellPartId.SPP_CONFUSE)
		{
			// For these parts para_value is a percent chance: 30 passes when the roll is 30 or
			// less. Every roll draws from the shared SimulationRand, so adding or removing a roll
			// shifts all later results.
			if (World.Instance.SimulationRand.Rand.NextDouble() * 100 > para_value)
				return;
		}
		
		if (spell_part_id == eSpellPartId.SPP_BREAK_STEALTH)
		{
			if (hitVfxTemplate != null)
				mEntity.PlayVfx(hitVfxTemplate, false);

			// This is a special buff affector for removing any stealth buff affectors
			for (int i = mAffectors.Count - 1; i >= 0; i--)
			{
				SpellAffector af = mAffectors[i];
				if (af.SpellPartId != eSpellPartId.SPP_STEALTH)
					continue;
				
				// Zeroing the duration lets the next UpdateSpellAffectors remove it and run the
				// usual removal path.
				af.TimeDuration = 0;

				// Under UpdateSpellAffectors(),
				// if TimeDuration <= 0, remove the buff tag.
			}
			return;
		}

		// Stealth that exists without a stealth affector is left alone and no affector is added.
		if (spell_part_id == eSpellPartId.SPP_STEALTH
		    && !CheckSpellAffector(eSpellPartId.SPP_STEALTH)
		    && mEntity.StealthMode)
		{
			// Don't reset the timer while stealth is already exists
			return;
		}
		
		// A refreshed affector keeps its first ParamValue and is not applied again, so repeated
		// casts do not stack.
		SpellAffector af1 = mAffectors.Find((a) => a.SpellId == spell_id && a.SpellPartId == spell_part_id);
		bool isNewSpell = (af1 == null);
		if (isNewSpell)
		{
			af1 = new SpellAffector();
			af1.SpellId = spell_id;
			af1.SpellPartId = spell_part_id;
			af1.ParamValue = para_value;
			af1.ExtraParamValue = extra_para_value;

			af1.HitVfxTemplate = hitVfxTemplate;
			
			// Get the spell affecting area
			if (spell_part != null && spell_id == eSpellId.SPB_ATT00_BARRIERS_MAGMA)
			{
				af1.AffectRadius = spell_part.Owner.Props.radius;
				af1.AffectCapacity = spell_part.Props.affectCapacity;
			}
		}
		
		af1.TimeDuration = time;
		
		if (isNewSpell)
		{ 
			mAffectors.Add(af1);
			
			//Apply now if this is a new spell affector
			OnAddSpellAffector(af1);
		}
	}
	
	/// <summary>
	/// This method end all spell affectors
	/// </summary>
	public void ClearSpellAffectors()
	{
		// Each affector leaves the list before its removal runs, so CheckSpellAffector there sees
		// only the ones still active.
		for (int i = mAffectors.Count - 1; i >= 0; i--)
		{
			SpellAffector af = mAffectors[i];
			
			mAffectors.RemoveAt(i);
			
			//Remove the affector
			OnRemoveSpellAffector(af);
		}
	}
	
	/// <summary>
	/// These timers are shared by all affectors, so ticks do not line up with when each spell was
	/// added.
	/// </summary>
	float mVfxTimer = 0.5f;
	float mOverTimeTimer = 1.0f;
	
	/// <summary>
	/// This method is called on every entity update.  Update the spell affectors
	/// </summary>
	public void UpdateSpellAffectors(float dt)
	{
		if (null == mEntity)
			return;

		if (mAffectors.Count == 0)
		{
			// Reset the stealth mode after entity attribute changed and the stealth buff is off
			if (mEntity.itemType == eItemTypeId.ITY_CHAR && mEntity.StealthMode)
			{
				mEntity.StealthMode = false;
				mEntity.Representation.SetTransparent(false);
			}
			
			return;
		}

		bool isDead = mEntity.Health.Amount <= 0;

		if (isDead || !mEntity.gameObject.activeSelf)
		{
			ClearSpellAffectors();
			return;
		}

		// Runs over-time damage and healing once per second; stop dealing damage once health has
		// reached zero during the loop.
		mOverTimeTimer -= dt;
		if (mOverTimeTimer <= 0.0f)
		{
			bool stealthExists = false;
			foreach (SpellAffector af in mAffectors)
			{
				if (af.SpellPartId == eSpellPartId.SPP_DMG_OVER_TIME)
				{
					if (mEntity.Health.Amount <= 0)
					{
						isDead = true;
						break;
					}

					mEntity.OnDamage(null, af.ParamValue, af.HitVfxTemplate);
				}

				if (af.SpellPartId == eSpellPartId.SPP_HEA_OVER_TIME)
					mEntity.OnHeal(null, af.ParamValue);

				if (af.SpellPartId == eSpellPartId.SPP_STEALTH)
					stealthExists = true;
			}

			// Reset the stealth mode after entity attribute changed and the stealth buff is off
			if (mEntity.itemType == eItemTypeId.ITY_CHAR && !stealthExists && mEntity.StealthMode)
			{
				mEntity.StealthMode = false;
				mEntity.Representation.SetTransparent(false);				
			}
			
			mOverTimeTimer = 1.0f;
		}
		
		if (isDead)
		{
			ClearSpellAffectors();
			return;
		}
		
		// Walked backwards so RemoveAt does not skip the next entry.
		for (int i = mAffectors.Count - 1; i >= 0; i--)
		{
			SpellAffector af = mAffectors[i];
			af.TimeDuration -= dt;
			
			if (af.TimeDuration <= 0)
			{
				mAffectors.RemoveAt(i);
				
				//Remove the affector
				OnRemoveSpellAffector(af);
			}
		}
		
		mVfxTimer -= dt;
		if (mVfxTimer <= 0)
		{
			foreach (SpellAffector af in mAffectors)
			{

				if (null != af.HitVfxTemplate)
					mEntity.PlayVfx(af.HitVfxTemplate, true);
			}
			mVfxTimer = 0.5f;
		}
	}
	
	/// <summary>
	/// This method applied incoming damage.  Return the actual damage value to be applied
	/// </summary>
	public float OnDamage(Entity attacker, float hitPoints, GameObject hitVfxTemplate)
	{
		// Absorb and reflect are both taken from the original hitPoints and each rolls on its own:
		// 100 damage with 20% absorb and 30% reflect deals 50, and the attacker takes 30.
		float dmg = hitPoints;
		if (SpellDamageAbsorbEnabled
		    || SpellDamageReflectionEnabled)
		{	
			foreach (SpellAffector af in mAffectors)
			{
				// Damage absorb
				if (af.SpellPartId == eSpellPartId.SPP_DMG_PERCENT_ABSORB
				    && World.Instance.SimulationRand.Rand.NextDouble() * 100 <= af.ExtraParamValue)
				{
					float dec = hitPoints * af.ParamValue / 100.0f;
					dmg -= dec;
				}
				
				// Damage reflection
				if (attacker != null
				    && af.SpellPartId == eSpellPartId.SPP_DMG_PERCENT_REFLECT
				    && World.Instance.SimulationRand.Rand.NextDouble() * 100 <= af.ExtraParamValue)
				{
					float inc = hitPoints * af.ParamValue / 100.0f;
					// The attacker is passed as null, so reflected damage cannot be reflected
					// back.
					attacker.OnDamage(null, inc, null);

					dmg -= inc;
				}
			}
		}
		
		// Several absorb or reflect parts can push damage below zero; it is limited at zero.
		if (dmg <= 0)
			dmg = 0;
		
		return dmg;
	}
	
	/// <summary>
	/// This method is called after damage is applied, handle reflect damage, damage on attack, and heal on attack
	/// </summary>
	public void OnAttack(float hitPoints)
	{
		Entity obj = mEntity;

		if (null == obj || !obj.gameObject.activeSelf || obj.Health == null || obj.IsDestroyed)
			return;
		
		if (hitPoints > 0)
		{
			if (obj.SpellInfluence.SpellDamageOnAttackEnabled
			    || obj.SpellInfluence.SpellHealOnAttackEnabled)
			{
				foreach (SpellAffector af in obj.SpellInfluence.mAffectors)
				{
					// Include Magma Barrier (eSpellId.SPB_ATT00_BARRIERS_MAGMA)
					if (af.SpellPartId == eSpellPartId.SPP_DMG_ON_ATT)
					{
						if (af.SpellId == eSpellId.SPB_ATT00_BARRIERS_MAGMA)
						{
							// Get the affect range on target
							float affectRange = af.AffectRadius * Isometric.GridX;
							
							// Affect capacity
							int remainingCapacity = af.AffectCapacity;
							
							// Affected center
							Vector3 affectedCenter = obj.WorldCentre;
							
							// A capacity of zero means no limit.
							if (remainingCapacity == 0)
								remainingCapacity = int.MaxValue;
							
							// Check the nearby conditions for each target
							foreach (CharacterEntity ce in World.Instance.Characters)
							{
								if (remainingCapacity <= 0)
									break;
								
								if (ce == null || !ce.gameObject.activeSelf || ce.IsDestroyed)
									continue;
								
								// Check enemy condition
								if (obj.IsEnemy(ce))
									continue;
								
								// Check unit capacity condition
								if (ce.Props.storeCapacity > remainingCapacity)
									continue;
								
								if (Utils.PointInSphere(affectedCenter, affectRange, ce.WorldCentre))
								{
									if (World.Instance.SimulationRand.Rand.NextDouble() * 100 <= af.ExtraParamValue)
									{
										float inc = hitPoints * af.ParamValue / 100.0f;
										ce.OnDamage(null, inc, null);
									}
									
									// Capacity is used up by every unit in range, whether or not
									// its damage roll passed.
									remainingCapacity -= ce.Props.storeCapacity;
								}
							}
						}
						else
						{
							// damage ramdom condition
							if (World.Instance.SimulationRand.Rand.NextDouble() * 100 <= af.ExtraParamValue)
							{
								float inc = hitPoints * af.ParamValue / 100.0f;

								obj.OnDamage(null, inc, null);
							}
						}
					}
					
					if (af.SpellPartId == eSpellPartId.SPP_HEA_ON_ATT
					    && World.Instance.SimulationRand.Rand.NextDouble() * 100 <= af.ExtraParamValue)
					{
						float inc = hitPoints * af.ParamValue / 100.0f;
						obj.OnHeal(null, inc);
					}
				}
			}
		}
	}
	
	protected bool OnAddSpellAffector(SpellAffector aft)
	{
		// Play vfx for Hit spell id
		if (null != aft.HitVfxTemplate)
			mEntity.PlayVfx(aft.HitVfxTemplate, true);
		
		switch (aft.SpellPartId)
		{
		//Add attack speed
		case eSpellPartId.SPP_SPEED_ATT_UP_PERCENT:
			AttackSpeedInfluence += aft.ParamValue;
			break;
			
			//Reduce attack speed
		case eSpellPartId.SPP_SPEED_ATT_DOWN_PERCENT:
			AttackSpeedInfluence -= aft.ParamValue;
			break;
			
			//Add unit movement speed
		case eSpellPartId.SPP_SPEED_MOVE_UP_PERCENT:
			MoveSpeedInfluence += aft.ParamValue;
			break;
			
			//Reduce unit movement speed
		case eSpellPartId.SPP_SPEED_MOVE_DOWN_PERCENT:
			MoveSpeedInfluence -= aft.ParamValue;
			break;
			
			//Add spell damage
		case eSpellPartId.SPP_DMG_UP_PERCENT:
			SpellDamageInfluence += aft.ParamValue;
			break;
			
			//Reduce spell damage
		case eSpellPartId.SPP_DMG_DOWN_PERCENT:
			SpellDamageInfluence -= aft.ParamValue;
			break;
			
			//Stealth
		case eSpellPartId.SPP_STEALTH:
			mEntity.StealthMode = true;
			mEntity.Representation.SetTransparent(true);
			break;
			
			// Detect stealth
		case eSpellPartId.SPP_DETECT_STEALTH:
			SpellDetectStealthEnabled = true;
			break;
			
			//Damage reflection
		case eSpellPartId.SPP_DMG_PERCENT_REFLECT:
			SpellDamageReflectionEnabled = true;
			break;
			
			//Damage absorb
		case eSpellPartId.SPP_DMG_PERCENT_ABSORB:
			SpellDamageAbsorbEnabled = true;
			break;
			
			//Damage on attack
		case eSpellPartId.SPP_DMG_ON_ATT:
			SpellDamageOnAttackEnabled = true;
			break;
			
			//Heal on attack
		case eSpellPartId.SPP_HEA_ON_ATT:
			SpellHealOnAttackEnabled = true;
			break;
			
			//Control - Stun
		case eSpellPartId.SPP_STUN:
			// Stun sets both flags; on removal each flag is rebuilt from whatever stun, silence or
			// root remains.
			AttackDisabled = true;
			MoveDisabled = true;
			break;
			
			//Control - Silence
		case eSpellPartId.SPP_SILENCE:
			AttackDisabled = true;
			break;
			
			//Control - Root
		case eSpellPartId.SPP_ROOT:
			MoveDisabled = true;
			break;
			
			//Control - confuse
		case eSpellPartId.SPP_CONFUSE:
			// Behaviour and target are only reset when confuse starts, not when it is refreshed.
			if (!SpellConfuseEnabled)
			{
				SpellConfuseEnabled = true;
				
				// Force cancel the current behavior and reset the target
				mEntity.SetBehaviour(null);
				mEntity.Target = null;
			}
			break;
		}
		
		return true;
	}
	
	protected void OnRemoveSpellAffector(SpellAffector aft)
	{
		// Stop vfx
		if (null != aft.HitVfxTemplate)
			mEntity.StopVfx(aft.HitVfxTemplate);
		
		switch (aft.SpellPartId)
		{
		//Add attack speed
		case eSpellPartId.SPP_SPEED_ATT_UP_PERCENT:
			AttackSpeedInfluence -= aft.ParamValue;
			break;
			
			//Reduce attack speed
		case eSpellPartId.SPP_SPEED_ATT_DOWN_PERCENT:
			AttackSpeedInfluence += aft.ParamValue;
			break;
	
			//Add unit movement speed
		case eSpellPartId.SPP_SPEED_MOVE_UP_PERCENT:
			MoveSpeedInfluence -= aft.ParamValue;
			break;
	
			//Reduce unit movement speed
		case eSpellPartId.SPP_SPEED_MOVE_DOWN_PERCENT:
			MoveSpeedInfluence += aft.ParamValue;
			break;
	
			//Add spell damage
		case eSpellPartId.SPP_DMG_UP_PERCENT:
			SpellDamageInfluence -= aft.ParamValue;
			break;
	
			//Reduce spell damage
		case eSpellPartId.SPP_DMG_DOWN_PERCENT:
			SpellDamageInfluence += aft.ParamValue;
			break;
	
			//Stealth
		case eSpellPartId.SPP_STEALTH:
			// Remove the stealth only
			if (!CheckSpellAffector(eSpellPartId.SPP_STEALTH))
			{
				mEntity.StealthMode = false;
				mEntity.Representation.SetTransparent(false);
			}
			break;

			// Detect stealth
		case eSpellPartId.SPP_DETECT_STEALTH:
			// Several affectors can share a part, so on removal the flag is rebuilt from the
			// remaining list instead of being cleared.
			SpellDetectStealthEnabled = CheckSpellAffector(eSpellPartId.SPP_DETECT_STEALTH);
			break;
	
			//Damage reflection
		case eSpellPartId.SPP_DMG_PERCENT_REFLECT:
			SpellDamageReflectionEnabled = CheckSpellAffector(eSpellPartId.SPP_DMG_PERCENT_REFLECT);
			break;

			//Damage absorb
		case eSpellPartId.SPP_DMG_PERCENT_ABSORB:
			SpellDamageAbsorbEnabled = CheckSpellAffector(eSpellPartId.SPP_DMG_PERCENT_ABSORB);
			break;

			//Damage on attack
		case eSpellPartId.SPP_DMG_ON_ATT:
			SpellDamageOnAttackEnabled = CheckSpellAffector(eSpellPartId.SPP_DMG_ON_ATT);
			break;

			//Heal on attack
		case eSpellPartId.SPP_HEA_ON_ATT:
			SpellHealOnAttackEnabled = CheckSpellAffector(eSpellPartId.SPP_HEA_ON_ATT);
			break;
	
			//Control - Stun
		case eSpellPartId.SPP_STUN:
			AttackDisabled = (CheckSpellAffector(eSpellPartId.SPP_SILENCE) || CheckSpellAffector (eSpellPartId.SPP_STUN));
			MoveDisabled = (CheckSpellAffector(eSpellPartId.SPP_ROOT) || CheckSpellAffector (eSpellPartId.SPP_STUN));
			break;
	
			//Control - Silence
		case eSpellPartId.SPP_SILENCE:
			AttackDisabled = (CheckSpellAffector(eSpellPartId.SPP_SILENCE) || CheckSpellAffector (eSpellPartId.SPP_STUN));
			break;
	
			//Control - Root
		case eSpellPartId.SPP_ROOT:
			MoveDisabled = (CheckSpellAffector(eSpellPartId.SPP_ROOT) || CheckSpellAffector (eSpellPartId.SPP_STUN));
			break;
	
			//Control - confuse
		case eSpellPartId.SPP_CONFUSE:
			SpellConfuseEnabled = CheckSpellAffector(eSpellPartId.SPP_CONFUSE);
			
			// When the last confuse ends, behaviour and target are reset again so the entity picks
			// a new target.
			if (!SpellConfuseEnabled)
			{
				// Force cancel the current behavior and reset the target
				mEntity.SetBehaviour(null);
				mEntity.Target = null;
			}
			break;
		}
	}
	
	protected bool CheckSpellAffector(eSpellPartId part_id)
	{
		return (null != mAffectors.Find((a) => a.SpellPartId == part_id));
	}
}
