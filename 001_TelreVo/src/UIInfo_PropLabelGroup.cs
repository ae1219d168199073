/*
 * Fills a vertical list of name/description label rows with stats for a building, a character or a
 * spell, pulling values from the shared game data and localization tables. Each public Set method
 * first calls Clear, which hides every pooled row, and then adds rows in display order through
 * AddLabelNameAndDesc. That method reuses the first hidden row or appends a new one, so the
 * visible rows always form a leading run. The damage bonus text is computed first and stored in a
 * field so that SetBattleProps can add it as a highlighted row after the preferred-target row.
 */
using System;
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIInfo_PropLabelGroup : UIVBox {
	/// <summary>
	/// Building being shown, or null for a character, a spell or a building not yet placed;
	/// SetSpellProps reads it to decide whether the range is scaled by rating.
	/// </summary>
	BuildingEntity mBuildingEnt = null;
	/// <summary>
	/// Damage bonus text set before SetBattleProps runs, which reads it; an empty string means no
	/// bonus row is added.
	/// </summary>
	string mDamageBonusStr;
	/// <summary>
	/// When true, the range is never scaled by rating, and heroes show the ability unlocked at the
	/// level instead of the current-ability row.
	/// </summary>
	bool mIsUpgradeInfo = false;

	public UIInfo_PropLabelGroup() : base() {}
	public bool isUpgradeInfo {
		set { mIsUpgradeInfo = value; }
	}

	public override string debugName() { return "UIInfo_PropLabelGroup"; }

	/// <summary>
	/// Rows are pooled rather than destroyed: each one is hidden and its description colour is
	/// reset to Info2, which undoes any LighOrange highlight left by an earlier fill.
	/// </summary>
	public override void Clear() {
		vScroll = false;
		hScroll = false;

		mBuildingEnt = null;
		mDamageBonusStr = "";

		foreach(UIEntity child in _list) {
			foreach(UnityEngine.Transform childTransform in child.gameObject.transform) {
				if(childTransform.name.Contains("_Desc")) {
					UITextMeshShadow descText = childTransform.gameObject.GetComponent<UITextMeshShadow>();
					descText.SetSkinColor(UITextMeshShadow.SkinColor.Info2);
				}
			}

			child.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Counts active rows from the top and stops at the first hidden one, which matches the leading
	/// run that AddLabelNameAndDesc keeps. Example: padding.y 4, row height 20 and 3 visible rows
	/// give 4 + (20 + 4) * 3 = 76.
	/// </summary>
	public float GetVisibleContentHeight() {
		int visibleCount = 0;
		for (; visibleCount < _list.Count; visibleCount++) {
			if (_list [visibleCount].gameObject.activeSelf == false) {
				break;
			}
		}

		return padding.y + (itemObject.GetSize ().y + padding.y) * visibleCount;
	}


	/// <summary>
	/// With no entity, the level defaults to 1 and battle properties come from the static building
	/// data. This covers a building that has not been placed yet.
	/// </summary>
	public void SetBuildingEntity(eEntityAssetId assetId, BuildingEntity build_ent) {
		GameData gameData = GameData.Instance;
		TelreVo.Ninja.GameData.Localization locData = gameData.data.Localization;
		BuildingFunctionData buildData = gameData.data.BuildingFunctionData;

		Clear();
		mBuildingEnt = build_ent;

		int buildLevel = 1;
		if(build_ent != null) {
			buildLevel = build_ent.Level;
		}

		BuildingFunctionData.Data buildFuncData = buildData.Get( assetId, buildLevel );
		// Clear has already run, so a missing function entry leaves an empty group and the parent
		// is not activated.
		if(buildFuncData == null) return;

		eSpellId spellId = buildFuncData.spellBaseID;
		int spellLevel = buildFuncData.spellBaseLv;

		// Alt mode swaps in the alternate spell and its level for both the bonus text and the
		// spell rows.
		if(build_ent != null && AltModeParamData.IsAltMode(build_ent.Dto)) {
			spellId = buildFuncData.altSpellBaseID;
			spellLevel = buildFuncData.altSpellBaseLv;
		}

		gameObject.transform.parent.gameObject.SetActive(true);

		// Must run before SetBattleProps, which reads mDamageBonusStr.
		mDamageBonusStr = GetDamageBonusString(spellId, spellLevel);
		SetSpellProps(spellId, spellLevel, locData);

		BattleProperties battle_prop;
		if(build_ent == null) {
			battle_prop = gameData.data.BuildingData.GetProperties(assetId).BattleProps;
		} else {
			battle_prop = build_ent.BattleProps;
		}

		SetBattleProps(battle_prop, locData);
	}
	
	/// <summary>
	/// Both levelProps and reqProps are indexed directly by char_level, so the level must exist in
	/// the character data.
	/// </summary>
	public void SetCharacter(eEntityAssetId assetId, int char_level, bool is_hero = false, HeroDto hero = null) {
		gameObject.transform.parent.gameObject.SetActive(true);

		GameData gameData = GameData.Instance;
		TelreVo.Ninja.GameData.Localization locData = gameData.data.Localization;
		Clear();

		CharacterProperties char_data = gameData.data.CharacterData.GetProperties(assetId);
		CharacterLevelProperties char_level_data = char_data.levelProps[char_level];

		mDamageBonusStr = GetDamageBonusString(char_level_data.spellId, char_level_data.spellLevel);
		SetSpellProps(char_level_data.spellId, char_level_data.spellLevel, locData);
		SetBattleProps(char_data.battleProps, locData);

		string title_str = locData.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_MOVEMENT_SPEED);
		AddLabelNameAndDesc(title_str, char_data.distancePerSec.ToString());

		// Non-heroes get housing space and training time. Heroes get an ability row only when a
		// hero DTO is passed.
		if(is_hero == false) {
			title_str = locData.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_HOUSING);
			AddLabelNameAndDesc(title_str, char_data.storeCapacity.ToString());

			CharacterRequireProperties req_data = char_data.reqProps[char_level];

			title_str = locData.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_TRAINING_TIME);
			AddLabelNameAndDesc(title_str, StringUtils.FormatTimeString(TimeSpan.FromSeconds(req_data.buildTimeSec), string.Empty));

		} else if(hero != null) {

			string targetName;

			if(mIsUpgradeInfo == false) {
				// The current-ability row is shown only when the hero has a spell and the map
				// being viewed belongs to the player (user id equals map id). Its description is
				// left empty.
				if(hero.SpellId != eSpellId.SPB_NULL.ToString() && Player.Instance.UserState.Dto.Id == Player.Instance.MapState.Dto.Id) {
					targetName = locData.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_HERO_INFO_CURRENT_ABILITY);
					AddLabelNameAndDesc(targetName, string.Empty);
				}
			} else {
				targetName = locData.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_UNLOCK_HERO_PORTAL_ABILITIES);

				CharacterLevelProperties char_lev_props = char_data.levelProps[char_level];
				string abilityName = string.Empty;
				// Only a spell unlock is named, as its localized name plus " lv " and its level.
				// Any other unlock type shows the "none" text.
				if(char_lev_props.unlockItemType == eItemTypeId.ITY_SPELL) {
					abilityName = locData.Get("MSG_NAME_" + char_lev_props.unlockItem) + " lv " + char_lev_props.unlockItemLevel;
					AddLabelNameAndDesc(targetName, abilityName);
				} else {
					AddLabelNameAndDesc(targetName, locData.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_UNLOCK_HERO_ABILITIES_NONE));
				}
			}
		}

	}

	public void SetSpell(eSpellId spellId, int spellLevel, bool is_locked = false) {
		gameObject.transform.parent.gameObject.SetActive(true);

		GameData gameData = GameData.Instance;
		TelreVo.Ninja.GameData.Localization locData = gameData.data.Localization;
		Clear();

		eEntityAssetId asset_d = eEntityAssetId.CBS_NULL;
		// IsHeroSkill returns a positive value for hero skills. Hero skills skip the generic
		// ground-and-air target row.
		bool is_hero_spell = TelreVo.Ninja.Game.Shared.HeroHelper.IsHeroSkill(spellId, 1, ref asset_d, GameData.Instance.data) > 0;

		if(!is_hero_spell) {
			AddLabelNameAndDesc(locData.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_TARGET_TYPE),
				                   locData.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_TARGET_TYPE_GROUND_AND_AIR));
		}

		SetSpellProps(spellId, spellLevel, locData, true, is_locked);
	}

	/// <summary>
	/// is_spell marks a direct spell display rather than a unit or building attack. It hides the
	/// range row and enables the duration row.
	/// </summary>
	void SetSpellProps(eSpellId spellId, int spellLevel, TelreVo.Ninja.GameData.Localization loc_data, bool is_spell = false, bool is_locked = false) {
		GameData gameData = GameData.Instance;
		SpellProperties spell_data = gameData.data.SpellData.GetProperties(spellId);

		string title_str;
		string desc_str;

		title_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_CHAR_ATTACK_TYPE);
		if(is_spell) {
			// Assigns the effect-type text to this.name; title_str still holds the attack-type
			// label used below.
			this.name = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_SPELL_EFFECT_TYPE);
		}

		// Any non-zero radius is shown as area damage; zero is shown as single target.
		if(spell_data.radius != 0) {
			desc_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_DAMAGE_TYPE_AOE);
		} else {
			desc_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_DAMAGE_TYPE_SINGLE);
		}

		AddLabelNameAndDesc(title_str, desc_str);

		SpellLevelProperties spell_lev_data = spell_data.levelProps[spellLevel];
		float range_value = spell_lev_data.displayHitRange;
		// Example: displayHitRange 7 on a BTY_DEF_GENERAL building with a multiplier of 1.2 shows
		// 8.4, highlighted. A multiplier of 1 or less leaves the row unhighlighted.
		if(range_value != 0 && is_spell == false) {

			bool isHighlitRange = false;
			if (!mIsUpgradeInfo 
				&& mBuildingEnt != null
				&& mBuildingEnt.type == eEntityTypeId.BTY_DEF_GENERAL
				) {

				float ratingInfluence = TelreVo.Ninja.Game.Shared.DecorationHelper.GetRangeInfluenceMultiplier(mBuildingEnt.Dto, GameData.Instance.data, Player.Instance.MapState.Dto.RatingReadOnly);
				range_value *= ratingInfluence;

				if(ratingInfluence > 1f) {
					isHighlitRange = true;
				}
				
			}

			title_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_SPELL_INFO_RANGE);
			desc_str = String.Format(loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_RANGE_VALUE), range_value);

			AddLabelNameAndDesc(title_str, desc_str, isHighlitRange);
		}
		
		if(spell_data.storeCapacity) {
			title_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_SPELL_HOUSING);
			AddLabelNameAndDesc(title_str, "1");
		}

		eEntityAssetId asset_id = eEntityAssetId.CBS_NULL;
		// Called with level 1 only to test for a hero skill and to fill asset_id with the owning
		// hero's asset, which names the hero below.
		bool is_hero_spell = TelreVo.Ninja.Game.Shared.HeroHelper.IsHeroSkill(spellId, 1, ref asset_id, GameData.Instance.data) > 0;

		if(is_spell == true && is_hero_spell == false && spell_data.pulseIntervalSec != 0 && spell_data.pulseCount != 0) {
			title_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_SPELL_DURATION);
			// The duration is the interval times the pulse count, so 0.5 s × 20 pulses is shown as
			// 10 seconds.
			desc_str = StringUtils.FormatTimeString(TimeSpan.FromSeconds(spell_data.pulseIntervalSec * spell_data.pulseCount), string.Empty);
			AddLabelNameAndDesc(title_str, desc_str);
		}

		if(is_hero_spell == true) {

			title_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_SPELL_COOLDOWN);
			desc_str = StringUtils.FormatTimeString(TimeSpan.FromSeconds(spell_data.cooldownSec), string.Empty);
			AddLabelNameAndDesc(title_str, desc_str);

			title_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_GUARDIAN_ABILITY_NEXT_LV_UNLOCK);
			// Enum.Parse throws if no localization id named MSG_NAME_ plus the asset exists.
			string heroName = loc_data.Get((eLocalizationId)Enum.Parse(typeof(eLocalizationId), "MSG_NAME_" + asset_id));

			// Asks for the next level, or level 1 when the skill is locked. A positive result is
			// taken as the required hero level; otherwise the "instant" text is shown.
			int reqLv = TelreVo.Ninja.Game.Shared.HeroHelper.IsHeroSkill(spellId, is_locked ? 1 : spellLevel + 1, ref asset_id, GameData.Instance.data);
			if(reqLv > 0) {
				desc_str = String.Format(loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_REQUIRED_HERO_LEVEL), reqLv, heroName);
			} else {
				desc_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_BUILD_TIME_INSTANT);
			}
			AddLabelNameAndDesc(title_str, desc_str);
		}
	}

	/// <summary>
	/// Compares the modified value with the base value of part 0's first parameter. Example: 300 /
	/// 100 gives a bonus of 3, which is formatted into the text. Zero values, or a ratio within
	/// 0.000001 of 1, return an empty string.
	/// </summary>
	string GetDamageBonusString(eSpellId  spellId, int spellLevel) {

		GameData gameData = GameData.Instance;

		SpellProperties spell_data = gameData.data.SpellData.GetProperties(spellId);
		SpellLevelProperties spell_lev_data = spell_data.levelProps[spellLevel];

		int partidx = 0;

		SpellPartProperties mainPart = spell_lev_data.partProps[partidx];	// damage
		float modParam = mainPart.modparameters[0];
		if(modParam != 0 && (mainPart.parameters[0]) != 0 ) {
			float damageBonus = modParam / mainPart.parameters[0];

			if(Mathf.Abs(damageBonus - 1f) > 0.000001f) {
				string damageBonusStr = string.Format(gameData.data.Localization.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_PREFERRED_TARGET_DAMAGE_BONUS), damageBonus);
				return damageBonusStr;
			}
		}
		return "";
	}

	void SetBattleProps(BattleProperties battle_prop, TelreVo.Ninja.GameData.Localization loc_data) {
		string title_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_TARGET_TYPE);
		string desc_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_PUNC_DASH);

		// Both flags select ground-and-air; only one selects that type; neither leaves the dash.
		if((battle_prop.targetFlags & TelreVo.Ninja.Game.Shared.EntityFlag.ground) != 0
			&& (battle_prop.targetFlags & TelreVo.Ninja.Game.Shared.EntityFlag.air) != 0) {
			desc_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_TARGET_TYPE_GROUND_AND_AIR);
		} else {
			if((battle_prop.targetFlags & TelreVo.Ninja.Game.Shared.EntityFlag.ground) != 0) {
				desc_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_TARGET_TYPE_GROUND);
			}
			if((battle_prop.targetFlags & TelreVo.Ninja.Game.Shared.EntityFlag.air) != 0) {
				desc_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_TARGET_TYPE_AIR);
			}
		}
		AddLabelNameAndDesc(title_str, desc_str);


		string damageBonusStr = mDamageBonusStr;
		// A preferModOnly attribute hides both the preferred target name and the damage bonus row.
		bool preferModOnly = ((battle_prop.attributes & TelreVo.Ninja.Game.Shared.EntityFlag.preferModOnly) != 0);
		if(preferModOnly) {
			damageBonusStr = string.Empty;
		}

		title_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_INFO_PREFERRED_TARGET);
		desc_str = loc_data.Get(TelreVo.Ninja.Game.Shared.eLocalizationId.MSG_GEN_PREFERRED_TARGET_ANY);
		if (battle_prop.preferTargetItemType != eItemTypeId.NULL && !preferModOnly) {
			// If both an entity asset and an entity type are set, the type is assigned last and is
			// the one shown.
			if (battle_prop.preferEntityAsset != eEntityAssetId.NULL) {
				desc_str = loc_data.Get((TelreVo.Ninja.Game.Shared.eLocalizationId)Enum.Parse (typeof(TelreVo.Ninja.Game.Shared.eLocalizationId), "MSG_NAME_" + battle_prop.preferEntityAsset.ToString()));
			}
			if (battle_prop.preferEntityType != eEntityTypeId.NULL) {
				desc_str = loc_data.Get(battle_prop.preferEntityType);
			}
		}

		AddLabelNameAndDesc(title_str, desc_str);


		// The bonus row has an empty title and a highlighted description.
		if(damageBonusStr != string.Empty) {
			title_str = string.Empty;
			desc_str = damageBonusStr;

			AddLabelNameAndDesc(title_str, desc_str, true);
		}

	}

	/// <summary>
	/// The row is found among the child transforms whose names contain "_Name" and "_Desc".
	/// Highlight only ever sets a colour, and Clear is what resets it.
	/// </summary>
	void AddLabelNameAndDesc(string name_str, string desc_str, bool highlight = false) {
		GameObject addObj = null;
		for(int i = 0; i < _list.Count; i++) {
			if(_list[i].gameObject.activeSelf == false) {
				addObj = _list [i].gameObject;
				addObj.SetActive(true);
				break;
			}

		}

		// No hidden row is left, so the list grows by one. Later fills reuse that row after Clear.
		if(addObj == null) {
			addObj = NewAppendItem();
		}

		foreach(UnityEngine.Transform childTransform in addObj.transform) {
			if(childTransform.name.Contains("_Name")) {
				UITextMeshShadow nameText = childTransform.gameObject.GetComponent<UITextMeshShadow>();

				nameText.SetText(name_str);
			}
			if(childTransform.name.Contains("_Desc")) {

				UITextMeshShadow descText = childTransform.gameObject.GetComponent<UITextMeshShadow>();

				if(highlight) {
					descText.SetSkinColor(UITextMeshShadow.SkinColor.LighOrange);
				}

				descText.SetText(desc_str);
			}
		}

	}
}
