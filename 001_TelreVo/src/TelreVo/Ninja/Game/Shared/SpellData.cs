/*
 * Loads spell definitions from three CSV texts into an array indexed by the integer value of
 * eSpellId. The base table must be parsed first, since the function and requirement parsers attach
 * per-level rows only to spells it created. Each spell's level and requirement lists start with a
 * placeholder at index 0, so the row for level N lands at index N, and rows must arrive in
 * ascending order starting at 1. All three parses share one try block, so an exception in one
 * skips the later ones and keeps what was read so far.
 */
using TelreVo.Ninja.Game.Shared;
using System;
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.Shared
{
	public class SpellData
	{
		/// <summary>
		/// Slot k holds the spell whose id has integer value k. Spells with no base row stay null.
		/// </summary>
		private SpellProperties[] properties = new SpellProperties[72];

		public SpellData(string baseContent, string funcContent, string reqContent)
		{
			try
			{
				ParseBaseCsv(baseContent);
				ParseFuncCsv(funcContent);
				ParseReqCsv(reqContent);
			}
			catch (Exception ex)
			{
				LogError("[SpellData] Failed to parse cvs. Exception: " + ex.ToString());
			}
		}

		/// <summary>
		/// Bounds-checked, so an out-of-range id returns null instead of throwing.
		/// </summary>
		public SpellProperties GetProperties(eSpellId id)
		{
			if ((int)id < 0 || (int)id >= properties.Length)
			{
				return null;
			}
			return properties[(int)id];
		}

		/// <summary>
		/// Level 0 returns the placeholder entry and levels 1 to N return the parsed rows. Any
		/// level at or past the list length returns null.
		/// </summary>
		public SpellRequireProperties GetRequireProperties(eSpellId id, int level)
		{
			SpellProperties spellProperties = properties[(int)id];
			if (spellProperties == null)
			{
				return null;
			}
			if (level >= spellProperties.requireProps.Count)
			{
				return null;
			}
			return spellProperties.requireProps[level];
		}

		/// <summary>
		/// Subtracts one for the placeholder: a spell with three parsed level rows has Count 4 and
		/// max level 3.
		/// </summary>
		public int GetMaxLevel(eSpellId id)
		{
			SpellProperties properties = GetProperties(id);
			if (properties == null || properties.levelProps.Count == 0)
			{
				return 0;
			}
			return properties.levelProps.Count - 1;
		}

		private void ParseBaseCsv(string content)
		{
			Csv csv = new Csv(content);
			while (csv.reader.ReadNextRecord())
			{
				eSpellId spellId = csv.GetEnum<eSpellId>("Spell Base ID");
				SpellProperties spellProperties = new SpellProperties();
				spellProperties.levelProps = new List<SpellLevelProperties>();
				// The placeholder entries keep each list index equal to its spell level, which the
				// ordering checks in the later parsers rely on.
				spellProperties.levelProps.Add(new SpellLevelProperties());
				spellProperties.requireProps = new List<SpellRequireProperties>();
				spellProperties.requireProps.Add(new SpellRequireProperties());
				spellProperties.id = spellId;
				spellProperties.name = csv.GetEnum<eLocalizationId>("Spell Base Name", "MSG_NULL");
				spellProperties.desc = csv.GetEnum<eLocalizationId>("Spell Base Desc", "MSG_NULL");
				spellProperties.effectTypeName = csv.GetEnum<eLocalizationId>("Info Spell Effect Type Name", "MSG_NULL");
				spellProperties.cooldownSec = csv.GetFloat("Spell Cooldown Sec");
				spellProperties.targetItemTypes[0] = csv.GetEnum<eItemTypeId>("Affect Target Type 1");
				spellProperties.targetItemTypes[1] = csv.GetEnum<eItemTypeId>("Affect Target Type 2");
				spellProperties.radius = csv.GetFloat("Affect Radius");
				spellProperties.randRadius = csv.GetFloat("Affect Rand Radius");
				spellProperties.pulseCount = csv.GetInt("Pulse Count");
				spellProperties.pulseIntervalSec = csv.GetFloat("Pulse Interval Sec");
				spellProperties.storeCapacity = csv.GetBool("Store Capacity");
				spellProperties.isPassive = csv.GetBool("Passive Flag");
				spellProperties.isTargetFriendlySOS = csv.GetBool("Friendly SOS Target Flag");
				// A repeated base id replaces the earlier spell.
				properties[(int)spellId] = spellProperties;
			}
		}

		private void ParseFuncCsv(string content)
		{
			Csv csv = new Csv(content);
			while (csv.reader.ReadNextRecord())
			{
				eSpellId spellId;
				try
				{
					// A row whose spell id cannot be read is skipped without a log entry.
					spellId = csv.GetEnum<eSpellId>("Belong Spell Base ID");
				}
				catch (Exception)
				{
					continue;
				}
				SpellProperties properties = GetProperties(spellId);
				if (properties == null)
				{
					LogError("[SpellData] Misssing base properties for SpellId=" + spellId);
					continue;
				}
				SpellLevelProperties spellLevelProperties = new SpellLevelProperties();
				int level = csv.GetInt("Spell Base Lv");
				// Accepts only the next level: with levels 1 and 2 stored (Count 3), only a
				// level-3 row is taken. Out-of-order or duplicate rows are logged and dropped.
				if (properties.levelProps.Count != level)
				{
					LogError("[SpellData] Levels not ordered in Spell Func csv:SpellId=" + spellId);
					continue;
				}
				string template = csv.Get("Spell Template ID");
				// An empty or "0" template falls back to MeleeSpellCaster, which the melee
				// adjustment below then applies to.
				if (string.IsNullOrEmpty(template) || "0" == template)
				{
					template = "MeleeSpellCaster";
				}
				spellLevelProperties.spellTemplate = template;
				spellLevelProperties.ammoTemplate = csv.Get("Ammo Template ID");
				spellLevelProperties.ammoCount = csv.GetInt("Ammo Count");
				spellLevelProperties.minHitRange = csv.GetFloat("Min Hit Range");
				// Squared copies of the ranges are stored next to the plain values.
				spellLevelProperties.minHitRange2 = spellLevelProperties.minHitRange * spellLevelProperties.minHitRange;
				spellLevelProperties.maxHitRange = csv.GetFloat("Hit Range");
				spellLevelProperties.maxHitRange2 = spellLevelProperties.maxHitRange * spellLevelProperties.maxHitRange;
				// displayHitRange keeps the CSV range from before the melee adjustment below.
				spellLevelProperties.displayHitRange = spellLevelProperties.maxHitRange;
				// For melee or zero-range spells, the minimum range is zeroed and the maximum goes
				// through DrUtils.Clamp with a lower bound of 0.5. Its square is then recomputed.
				if (spellLevelProperties.maxHitRange == 0f || (!string.IsNullOrEmpty(template) && template == "MeleeSpellCaster"))
				{
					spellLevelProperties.minHitRange = 0f;
					spellLevelProperties.minHitRange2 = 0f;
					spellLevelProperties.maxHitRange = DrUtils.Clamp(spellLevelProperties.maxHitRange, 0.5f, spellLevelProperties.maxHitRange);
					spellLevelProperties.maxHitRange2 = spellLevelProperties.maxHitRange * spellLevelProperties.maxHitRange;
				}
				spellLevelProperties.partProps = new List<SpellPartProperties>();
				// Reads part groups 1, 2, 3 and so on until the header for the next index is
				// missing; GetFieldIndex returns -1 for an absent header. A NULL part id skips
				// that group, but the loop moves on to the next index.
				for (int i = 1; csv.reader.GetFieldIndex($"Spell Parts {i} ID") != -1; i++)
				{
					SpellPartProperties spellPartProperties = new SpellPartProperties();
					spellPartProperties.id = csv.GetEnum<eSpellPartId>($"Spell Parts {i} ID", "SPP_NULL");
					if (spellPartProperties.id == eSpellPartId.SPP_NULL)
					{
						continue;
					}
					spellPartProperties.targetType = csv.GetEnum<eSpellTargetTypeId>($"Spell Parts {i} Target Type ID");
					// A parameter that does not parse as a float is kept as text in strparameters
					// at the same position, and the float slot is left unchanged.
					try
					{
						spellPartProperties.parameters[0] = csv.GetFloat($"Spell Parts {i} Parameter 1");
					}
					catch (Exception)
					{
						spellPartProperties.strparameters[0] = csv.Get($"Spell Parts {i} Parameter 1");
					}
					try
					{
						spellPartProperties.parameters[1] = csv.GetFloat($"Spell Parts {i} Parameter 2");
					}
					catch (Exception)
					{
						spellPartProperties.strparameters[1] = csv.Get($"Spell Parts {i} Parameter 2");
					}
					try
					{
						spellPartProperties.parameters[2] = csv.GetFloat($"Spell Parts {i} Parameter 3");
					}
					catch (Exception)
					{
						spellPartProperties.strparameters[2] = csv.Get($"Spell Parts {i} Parameter 3");
					}
					string header = $"Spell Parts {i} Prefer Target Param";
					// Values 1 to 3 select a parameter; 0 or less means no preferred-target
					// modifier.
					int paramIndex = csv.GetInt(header);
					if (paramIndex > 3)
					{
						LogError("[SpellData] Parameter index too high for header " + header);
					}
					if (paramIndex > 0)
					{
						float mod = csv.GetFloat($"Spell Parts {i} Prefer Target Mod");
						// The modifier scales the chosen parameter: index 2, mod 1.5 and a second
						// parameter of 40 give modparameters[1] = 60.
						spellPartProperties.modparameters[paramIndex - 1] = mod * spellPartProperties.parameters[paramIndex - 1];
					}
					spellPartProperties.affectCapacity = csv.GetInt($"Spell Parts {i} Affect Capacity");
					// For these three spell ids, some part parameters are forced to 1 whatever the
					// CSV says. After the loop, the template for these spells is also set to
					// OrbSpellCaster.
					if (spellId == eSpellId.SPB_RATING_AOI_EFFECT00_CHAMPION || spellId == eSpellId.SPB_RATING_AOI_EFFECT00_WARLORD || spellId == eSpellId.SPB_RATING_AOI_EFFECT00_HIGHWARLORD)
					{
						if (spellPartProperties.id == eSpellPartId.SPP_DMG_ON_ATT)
						{
							spellPartProperties.parameters[2] = 1f;
						}
						if (spellPartProperties.id == eSpellPartId.SPP_DETECT_STEALTH)
						{
							spellPartProperties.parameters[0] = 1f;
						}
					}
					spellLevelProperties.partProps.Add(spellPartProperties);
				}
				if (spellId == eSpellId.SPB_RATING_AOI_EFFECT00_CHAMPION || spellId == eSpellId.SPB_RATING_AOI_EFFECT00_WARLORD || spellId == eSpellId.SPB_RATING_AOI_EFFECT00_HIGHWARLORD)
				{
					spellLevelProperties.spellTemplate = "OrbSpellCaster";
				}
				properties.levelProps.Add(spellLevelProperties);
			}
		}

		private void ParseReqCsv(string content)
		{
			Csv csv = new Csv(content);
			while (csv.reader.ReadNextRecord())
			{
				eSpellId spellId;
				try
				{
					spellId = csv.GetEnum<eSpellId>("Belong Spell Base ID");
				}
				catch (Exception)
				{
					continue;
				}
				SpellProperties properties = GetProperties(spellId);
				if (properties == null)
				{
					LogError("[SpellData] Misssing base properties for SpellId=" + spellId);
					continue;
				}
				SpellRequireProperties spellRequireProperties = new SpellRequireProperties();
				int level = csv.GetInt("Spell Base Lv");
				// Same ordering rule as the function table: each spell's requirement rows must run
				// 1, 2, 3 without gaps.
				if (properties.requireProps.Count != level)
				{
					LogError("[SpellData] Levels not ordered in Spell Req csv:SpellId=" + spellId);
					continue;
				}
				spellRequireProperties.payType = csv.GetEnum<eItemTypeId>("Build Pay Type ID");
				spellRequireProperties.payAmt = csv.GetInt("Build Pay Amt");
				spellRequireProperties.buildTimeSecs = csv.GetInt("Total Build Time Secs");
				spellRequireProperties.ammoPayType = csv.GetEnum<eItemTypeId>("Ammo Pay Type ID");
				spellRequireProperties.ammoPayAmt = csv.GetFloat("Ammo Pay Amt");
				spellRequireProperties.unlockReqType = csv.GetEnum<UnlockRequireType>("Unlock Require Type ID");
				spellRequireProperties.unlockReqValue = csv.GetInt("Unlock Require Value");
				spellRequireProperties.unlockPayType = csv.GetEnum<eItemTypeId>("Unlock Pay Type ID");
				spellRequireProperties.unlockPayAmt = csv.GetInt("Unlock Pay Amt");
				spellRequireProperties.unlockTimeSec = csv.GetInt("Total Unlock Time Secs");
				properties.requireProps.Add(spellRequireProperties);
			}
		}

		private void LogError(string msg)
		{
			UniversalLogger.LogError(msg);
		}
	}
}
