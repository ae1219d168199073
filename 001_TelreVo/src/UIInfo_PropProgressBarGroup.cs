/*
 * Fills a vertical list of reusable info rows to describe a building, a character or a spell. Each
 * row has a description text, a progress bar, an optional next-level bar and a set of icons.
 * SetBuildingEntity, SetCharacter and SetSpell each activate the parent object, call Clear to hide
 * every row, then add rows through AddProgressBar. AddProgressBar reuses the first hidden row or
 * appends a new one, so visible rows stay packed at the top in the order they were added. The
 * mIsUpgradeInfo flag switches between current-state text ("cur/max") and upgrade text (value plus
 * signed delta, with a second bar for the next level). Rows for produced amount and hero health
 * are kept in fields so OnUIUpdate can refresh them while isEnableUpdateUICallBack is on.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using System;

public class UIInfo_PropProgressBarGroup : UIVBox
{
	/// <summary>
	/// AddProgressBar matches these names as substrings of a row's child object names to choose
	/// which icon child to switch on, and Clear hides every child whose name contains "_IT_".
	/// IT_NULL is what GetIconType returns for unmapped item types.
	/// </summary>
	public enum IconType
	{ 
		IT_NULL,
		IT_HP,
		IT_GOLD_RES,
		IT_ESSENCE_RES,
		IT_RAINBOW_RES,
		IT_GOLD_CAP,
		IT_ESSENCE_CAP,
		IT_RAINBOW_CAP,
		IT_DAMAGE,
		IT_HEAL,
		IT_UNIT_CAP,
		IT_DMG_UP,
		IT_DMG_DN,
		IT_ATT_UP,
		IT_ATT_DN,
		IT_MOV_UP,
		IT_MOV_DN,
		IT_SPELL_CAP,
		IT_TIME
	}

	/// <summary>
	/// Row showing the stored produced amount, kept so OnUIUpdate can refresh it; null when the
	/// building is not a producer.
	/// </summary>
	GameObject	mProduceAmountPB	= null;
	/// <summary>
	/// Row showing hero health, set only by SetCharacter for a hero with a HeroDto, and refreshed
	/// by OnUIUpdate.
	/// </summary>
	GameObject  mHeroHPPB			= null;
	
	/// <summary>
	/// Set by SetBuildingEntity, or by SetCharacter to the hero's throne. OnUIUpdate reads it, and
	/// SetSpellProps reads it for the damage multiplier.
	/// </summary>
	BuildingEntity	mBuildEnt;
	/// <summary>
	/// Clear does not reset this flag, so set isUpgradeInfo before calling a Set method. It changes
	/// AddHealthProp, the compare strings, whether next-level bars show, and it disables live
	/// updates.
	/// </summary>
	bool			mIsUpgradeInfo	= false;

	/// <summary>
	/// Write-only; nothing in this class reads the value back except through mIsUpgradeInfo.
	/// </summary>
	public bool isUpgradeInfo
	{
		set
		{
			mIsUpgradeInfo = value;
		}
	}
	

	public override string debugName() 
	{
		return "UIInfo_PropProgressBarGroup";
	}

	public UIInfo_PropProgressBarGroup() 
	{
	}
	
	/// <summary>
	/// Rows are hidden, not destroyed, so AddProgressBar can reuse them. Live updates are switched
	/// off and the interval goes back to one second until a Set method enables them again.
	/// </summary>
	public override void Clear()
	{
		mProduceAmountPB	=	null;
		mHeroHPPB			=	null;
		mBuildEnt = null;
		
		isEnableUpdateUICallBack = false;
		uiUpdateInterval = 1.0f;
		
		vScroll = false;
		hScroll = false;
		
		foreach(UIEntity item in _list)
		{
			foreach(Transform child in item.gameObject.transform)
			{
				if ( child.gameObject.activeSelf )
				{
						// Only active icon and next-level children are hidden here; the bar and
						// description children stay as they are.
						if(child.name.Contains("_IT_")||
							child.name.Contains("_Next"))
						{
							child.gameObject.SetActive(false);
						}
				}
				
				// Resets every description to white, including inactive ones, so a LighOrange
				// highlight from a previous fill does not carry over to a reused row.
				if(child.name.Contains("_Desc"))
				{
					UITextMeshShadow childDesc = child.gameObject.GetComponent<UITextMeshShadow>();
					childDesc.SetSkinColor(UITextMeshShadow.SkinColor.White);
				}
			}
			item.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Counts visible rows from the top and stops at the first hidden one, which works because
	/// AddProgressBar fills hidden rows in order. Example: item height 40, padding.y 4, three
	/// visible rows gives 4 + 44 * 3 = 136.
	/// </summary>
	public float GetVisibleContentHeight()
	{
		int	visible_item_count	= 0;
		for ( int i=0; i<_list.Count; i++ )
		{
			if ( !_list[i].gameObject.activeSelf )
				break;
			visible_item_count++;
		}

		return padding.y + (itemObject.GetSize().y + padding.y) * visible_item_count;
	}

	/// <summary>
	/// build_ent may be null to describe a building that is not placed. Level 1 data is used then,
	/// and stored and produced amounts are shown as full.
	/// </summary>
	public void SetBuildingEntity(eEntityAssetId assetId, BuildingEntity build_ent)
	{
		// The parent may have been hidden by an earlier display, so it is switched on before the
		// rows are rebuilt.
		gameObject.transform.parent.gameObject.SetActive(true);
		
		Clear();

		var loc_data		= GameData.Instance.data.Localization;
		
		mBuildEnt = build_ent;
		
		int	build_level		= 1;
		if ( build_ent != null )
			build_level	= build_ent.Level;
		BuildingFunctionData.Data	buildingFuncData		= GameData.Instance.data.BuildingFunctionData.Get(assetId, build_level);

		//-------------------
		// HP
		if ( build_ent != null )
		{
			// The HP row is highlighted when a decoration health multiplier above zero applies,
			// but never in upgrade mode. Passing Max as both next and max HP means no delta
			// appears in upgrade mode.
			var has_influence		= !mIsUpgradeInfo && DecorationHelper.GetHealthInfluenceMultiplier(build_ent.Dto, GameData.Instance.data, Player.Instance.MapState.Dto.RatingReadOnly) > 0.0f;
			AddHealthProp(build_ent.Health.Amount, build_ent.Health.Max, build_ent.Health.Max, build_ent.Health.Max, loc_data, has_influence);
		}
		else
		{
			// With no entity every HP value is the base HP, so the bar is full.
			AddHealthProp(buildingFuncData.buildBaseHP, buildingFuncData.buildBaseHP, buildingFuncData.buildBaseHP, buildingFuncData.buildBaseHP, loc_data);
		}

		//-------------------
		// resource production
		bool	is_res_production	= buildingFuncData.IsResourceProduction();
		
		if ( !is_res_production )
		{
			// Storage capacity rows are built only for non-producing buildings; producers take the
			// other branch.
			if ( InventoryCommon.IsStorage(assetId, build_level, GameData.Instance.data.BuildingFunctionData) )
			{
				var inventoryHelper		= Player.Instance.MapState.InventoryHelper;
				// gold	
				int	gold					= 0;
				int	essence					= 0;
				int	rainbow					= 0;
				int maxgold, maxessence, maxrainbow;
				// Capacities are looked up by level and by the asset id's enum name.
				inventoryHelper.GetBuildingMaxCapacity(build_level, assetId.ToString(), out maxgold, out maxessence, out maxrainbow);
				
				if ( build_ent != null )
				{
					gold			= inventoryHelper.GetGoldStorage(build_ent.Uid);
					essence			= inventoryHelper.GetEssenceStorage(build_ent.Uid);
					rainbow			= inventoryHelper.GetRainbowEssenceStorage(build_ent.Uid);
				}
				else
				{
					// Without an entity the stored amounts equal capacity, so each bar reads 100.
					gold			= maxgold;
					essence			= maxessence;
					rainbow			= maxrainbow;
				}
				
				string desc_str;
				// Each resource row is added only when its capacity is non-zero, which also keeps
				// the division defined. Example: 500 gold stored of 2000 gives 25.
				if ( maxgold != 0 )
				{
					desc_str = string.Format(loc_data.Get(eLocalizationId.MSG_GEN_RESOURCE_STORAGE_CAPACITY),
						gold.ToString() + "/" + maxgold.ToString());
					AddProgressBar(desc_str, (float)(gold) / (float)(maxgold) * 100, -1, IconType.IT_GOLD_CAP);
				}
				
				if ( maxessence != 0 )
				{
					desc_str = string.Format(loc_data.Get(eLocalizationId.MSG_GEN_RESOURCE_STORAGE_CAPACITY),
						essence.ToString() + "/" + maxessence.ToString());
					AddProgressBar(desc_str, essence / (float)(maxessence) * 100, -1, IconType.IT_ESSENCE_CAP);
				}
				if ( maxrainbow != 0 )
				{
					desc_str = string.Format(loc_data.Get(eLocalizationId.MSG_GEN_RESOURCE_STORAGE_CAPACITY),
						rainbow.ToString() + "/" + maxrainbow.ToString());
					AddProgressBar(desc_str, rainbow / (float)(maxrainbow) * 100, -1, IconType.IT_RAINBOW_CAP);
				}
			}
		}
		else
		{
			// Producers get two rows: production rate and stored produced amount.
			mProduceAmountPB = null;
			
			IconType		icon_type		= GetIconType(buildingFuncData.produceType, false);
			float			produce_per_hr	= buildingFuncData.producePerHr;
			
			int				max_build_level	= GameData.Instance.data.BuildingData.GetProperties(assetId).GetMaxLevel();
			BuildingFunctionData.Data	max_level_buildingFuncData	= GameData.Instance.data.BuildingFunctionData.Get(assetId, max_build_level);
			float			next_lv_production_per_hr	= max_level_buildingFuncData.producePerHr;

			// The rate bar is scaled against the max-level rate. Example: 200 per hour against a
			// max-level rate of 800 gives 25.
			float		progress_val	= produce_per_hr / next_lv_production_per_hr * 100;
			
			string desc_str	= string.Format(loc_data.Get(eLocalizationId.MSG_GEN_PRODUCTION_RATE), produce_per_hr);
			AddProgressBar(desc_str, progress_val, -1, icon_type);
			
			// produce
			icon_type		= GetIconType(buildingFuncData.produceType, true);
			
			int	cur_produce_amount			= 0;
			int produce_amount_max			= buildingFuncData.produceAmtMax;
			
			if ( build_ent != null )
			{
				// The current amount depends on the world clock, which is why this row is
				// refreshed later by OnUIUpdate.
				cur_produce_amount			= build_ent.data.ProduceAmount(World.Instance.Clock.Ticks);
			}
			else
			{
				cur_produce_amount			= produce_amount_max;
			}
			
			progress_val		= (float)(cur_produce_amount) / (float)(produce_amount_max) * 100;
			
			desc_str	= string.Format(loc_data.Get(eLocalizationId.MSG_GEN_PRODUCTION_CAPACITY),
				cur_produce_amount.ToString() + "/" + produce_amount_max.ToString());
			// Kept so OnUIUpdate can rewrite this row's text and bar in place.
			mProduceAmountPB = AddProgressBar(desc_str, progress_val, -1, icon_type);
			
			isEnableUpdateUICallBack = true;
			if ( build_ent != null )
			{
				// ratio_hr is units produced per second including boost. Above one unit per
				// second, the refresh interval shrinks to about one unit per tick; otherwise it
				// stays at the one second set by Clear. Example: 7200 per hour with boost 1 gives
				// 2 per second, so the interval is 0.5 seconds.
				float	ratio_hr 		= produce_per_hr / 3600 * build_ent.data.GetBoostMultiplier(World.Instance.Clock.Ticks);
				if ( ratio_hr > 1 )
					uiUpdateInterval	= 1.0f / ratio_hr;
			}
		}

		// Queue and storage rows need live inventory, so they appear only for a placed building.
		if ( mBuildEnt != null )
		{
			//-----------------------------------------------------
			// Queue
			var inventory					= Player.Instance.MapState.Dto.Inventory;
			var game_data		= GameData.Instance.data;
			if ( assetId == eEntityAssetId.BBS_ARMY_FORT)
			{
				// Used troop capacity is compared with the combined capacity of all army forts in
				// the world, not just this one.
				int used_queue				= InventoryHelper.GetTroopsCapacity(inventory, game_data.CharacterData);
				int max_queue				= WorldDtoHelper.GetAllArmyFortCapacity(World.Instance.Dto, game_data.BuildingFunctionData);
				
				float progress_val			= (float)(used_queue) / (float)(max_queue) * 100;
						
				string desc_str	= string.Format(loc_data.Get(eLocalizationId.MSG_GEN_TROOP_STORAGE_CAPACITY),
					used_queue.ToString() + "/" + max_queue.ToString());
				
				AddProgressBar(desc_str, progress_val, -1, IconType.IT_UNIT_CAP);
			}
			
			if ( assetId == eEntityAssetId.BBS_SPELL_FORGE )
			{
				int used_queue				= InventoryHelper.GetTotalSpellCount(inventory);
				// The spell forge's limit is its queue capacity plus its storage capacity.
				int max_queue				= mBuildEnt.data.GetQueueCapacity() + mBuildEnt.data.GetStorageCapacity();
				float progress_val			= (float)(used_queue) / (float)(max_queue) * 100;
						
				string desc_str	= string.Format(loc_data.Get(eLocalizationId.MSG_GEN_SPELL_STORAGE_CAPACITY),
					used_queue.ToString() + "/" + max_queue.ToString());
				
				AddProgressBar(desc_str, progress_val, -1, IconType.IT_SPELL_CAP);
			}
			
			if ( assetId == eEntityAssetId.BBS_GUILD_FORT)
			{
				int used_queue				= InventoryHelper.GuildTroopsCapacityCount(inventory, game_data.CharacterData);
				// The guild fort limit depends on this building's level.
				int max_queue				= InventoryHelper.GuildTroopsCapacityMax(inventory, game_data.BuildingFunctionData, mBuildEnt.Level);
				
				float progress_val			= (float)(used_queue) / (float)(max_queue) * 100;
						
				string desc_str	= string.Format(loc_data.Get(eLocalizationId.MSG_GEN_TROOP_STORAGE_CAPACITY),
					used_queue.ToString() + "/" + max_queue.ToString());
				
				AddProgressBar(desc_str, progress_val, -1, IconType.IT_UNIT_CAP);
			}
		}

		// Buildings with a base spell also show its rows; SetSpellProps returns at once for
		// SPB_NULL.
		SetSpellProps(buildingFuncData.spellBaseID, buildingFuncData.spellBaseLv, loc_data);
	}	
	
	/// <summary>
	/// char_level indexes levelProps and reqProps directly, so it must be a valid index into both.
	/// The last entry is treated as the max level.
	/// </summary>
	public void SetCharacter(eEntityAssetId assetId, int char_level, bool is_hero = false, HeroDto hero = null)
	{
		gameObject.transform.parent.gameObject.SetActive(true);
		
		Clear();
		
	    var loc_data		= GameData.Instance.data.Localization;
		
	    CharacterProperties cur_asset_prop		= GameData.Instance.data.CharacterData.GetProperties(assetId);
		if ( cur_asset_prop == null )
			return;
		
		// A missing asset returns before any row is added, leaving the list empty after Clear.
		CharacterLevelProperties props		= cur_asset_prop.levelProps[char_level];
		int	char_level_count					= cur_asset_prop.levelProps.Count - 1;
		
       	CharacterLevelProperties max_level_props		= cur_asset_prop.levelProps[char_level_count];
		int next_char_level						= char_level + 1;
		
		// The next level is clamped to the last index. Example: six entries make index 5 the last;
		// char_level 5 gives next 5, so the compare string is empty.
		if ( next_char_level > char_level_count )
			next_char_level		= char_level_count;
		
		CharacterLevelProperties next_level_props		= cur_asset_prop.levelProps[next_char_level];
		
		if ( !is_hero )
		{
			//---------------
			// HP
			AddHealthProp(props.healthPoints, props.healthPoints, next_level_props.healthPoints, max_level_props.healthPoints, loc_data);
			
			//---------------
			// Train Cost
			CharacterRequireProperties		reqProps			= cur_asset_prop.reqProps[char_level];
			CharacterRequireProperties		max_lv_reqProps		= cur_asset_prop.reqProps[char_level_count];
			CharacterRequireProperties		next_lv_reqProps	= cur_asset_prop.reqProps[next_char_level];
			
			// Signed cost delta to the next level, empty unless in upgrade mode.
			string	cost_compare		= GetCompareString(reqProps.payAmt, next_lv_reqProps.payAmt);
			
			// The currency name key is built from the pay type's enum name. Enum.Parse throws an
			// ArgumentException if eLocalizationId has no matching member.
			string item_name 		= loc_data.Get( (eLocalizationId)System.Enum.Parse(typeof(eLocalizationId), "MSG_NAME_" + reqProps.payType.ToString()) );
			string temparg1 = reqProps.payAmt.ToString() + cost_compare;
			string desc_str	= string.Format(loc_data.Get(eLocalizationId.MSG_GEN_TRAIN_COST), temparg1, item_name);
			
			IconType	icon_type			= this.GetIconType(reqProps.payType, false);
			
			// Cost bars are scaled against the max-level cost; the second value feeds the
			// next-level bar.
			float		progress_val		= (float)(reqProps.payAmt) / (float)(max_lv_reqProps.payAmt) * 100;
			float		next_lv_progress_val= (float)(next_lv_reqProps.payAmt) / (float)(max_lv_reqProps.payAmt) * 100;
			
			AddProgressBar(desc_str, progress_val, next_lv_progress_val, icon_type);
		}
		else
		{
			if ( hero != null )
			{
				// Tracking the throne lets OnUIUpdate refresh the hero's HP.
				mBuildEnt		= World.Instance.GetHeroThrone(assetId);
				
				float hero_hp	= hero.Health;
				
				HeroThrone hero_ent = mBuildEnt as HeroThrone;
				if ( hero_ent != null )
				{
					float tempf;
					// When a throne is found, its current HP replaces the value from the HeroDto.
					hero_hp = hero_ent.GetHeroCurrentHP(out tempf);
				}
				
				// Outside upgrade mode AddHealthProp caps the bar at props.healthPoints. Live
				// updates are enabled only in this case.
				mHeroHPPB		= AddHealthProp(hero_hp, props.healthPoints, next_level_props.healthPoints, max_level_props.healthPoints, loc_data);
				isEnableUpdateUICallBack = true;
			}
			else
			{
				AddHealthProp(props.healthPoints, props.healthPoints, next_level_props.healthPoints, max_level_props.healthPoints, loc_data);
			}
			
			// Regeneration per hour is full HP divided by regen time in hours. Example: 1200 HP
			// over 1800 seconds gives 1200 / 0.5 = 2400 per hour.
			float	regen_amount_per_hour		= props.healthPoints / ( props.totalRegenTimeSecs / 3600.0f );
			float	next_lv_regen_amount_per_hour		= next_level_props.healthPoints / ( next_level_props.totalRegenTimeSecs / 3600.0f );
			float	max_lv_regen_amount_per_hour		= max_level_props.healthPoints / ( max_level_props.totalRegenTimeSecs / 3600.0f );
			
			
			// Both regeneration bars are scaled against the max-level rate; the text shows the
			// current rate truncated to an int.
			float		progress_val		= regen_amount_per_hour / max_lv_regen_amount_per_hour * 100;
			float		next_lv_progress_val= next_lv_regen_amount_per_hour / max_lv_regen_amount_per_hour * 100;
					
			string desc_str	= string.Format(loc_data.Get(eLocalizationId.MSG_GEN_GUARDIAN_REGENERATION_RATE),
				((int)regen_amount_per_hour).ToString() + GetCompareString(regen_amount_per_hour, next_lv_regen_amount_per_hour));
			AddProgressBar(desc_str, progress_val, next_lv_progress_val, IconType.IT_HEAL);
		}

		// Characters with an attached spell get that spell's rows after their own.
		SetSpellProps(props.spellId, props.spellLevel, loc_data);
	}
	
	public void SetSpell(eSpellId spellId, int spellLevel)
	{
		gameObject.transform.parent.gameObject.SetActive(true);
		
		Clear();

		var loc_data		= GameData.Instance.data.Localization;
		
		SetSpellProps(spellId, spellLevel, loc_data);
	}

	/// <summary>
	/// Maps the three resource item types to their rate or capacity icon; any other type gives
	/// IT_NULL.
	/// </summary>
	IconType GetIconType(eItemTypeId itemType, bool is_cap)
	{
		IconType icon_type = IconType.IT_NULL;
		switch(itemType)
		{
			case eItemTypeId.ITY_GOLD_DUST:
			{
				if ( is_cap )
					icon_type = IconType.IT_GOLD_CAP;
				else
					icon_type = IconType.IT_GOLD_RES;
			}
			break;
			case eItemTypeId.ITY_ESSENCE:
			{
				if ( is_cap )
					icon_type = IconType.IT_ESSENCE_CAP;
				else
					icon_type = IconType.IT_ESSENCE_RES;
			}
			break;
			case eItemTypeId.ITY_RAINBOWESSENCE:
			{
				if ( is_cap )
					icon_type = IconType.IT_RAINBOW_CAP;
				else
					icon_type = IconType.IT_RAINBOW_RES;
			}
			break;
		}
		
		return icon_type;
	}
	
	/// <summary>
	/// Runs on the interval set up by SetBuildingEntity or SetCharacter. Upgrade mode shows fixed
	/// data, so nothing is refreshed then.
	/// </summary>
	public override void OnUIUpdate()
	{
		base.OnUIUpdate();
		
		if ( mIsUpgradeInfo )
			return;
		
		var loc_data		= GameData.Instance.data.Localization;
		
		if ( mBuildEnt != null && mProduceAmountPB != null )
		{
			int	cur_produce_amount			= mBuildEnt.data.ProduceAmount(World.Instance.Clock.Ticks);
			// The maximum is read from the entity's current function data, so it follows the
			// entity's level.
			int produce_amount_max			= mBuildEnt.data.GetBuildFunData().produceAmtMax;
						
			float progress_val		= cur_produce_amount / (float)(produce_amount_max) * 100;
						
			string desc_str	= string.Format(loc_data.Get(eLocalizationId.MSG_GEN_PRODUCTION_CAPACITY), cur_produce_amount.ToString() + "/" + produce_amount_max.ToString());
						
			UpdateProgressBar(mProduceAmountPB, desc_str, progress_val);
		}

		if ( mBuildEnt != null && mHeroHPPB!= null )
		{
			if ( mBuildEnt is HeroThrone )
			{
				float	cur_hp				= 0.0f;
				float	hp					= 0.0f;
				
				// GetHeroCurrentHP returns current HP and writes the full HP to hp, which becomes
				// the bar's denominator.
				cur_hp		= ( mBuildEnt as HeroThrone ).GetHeroCurrentHP(out hp);
				
				string desc_hp_str	= ((int)cur_hp).ToString() + "/" + ((int)hp).ToString();
				float progress_val	= cur_hp / hp * 100;
									
				string desc_str	= string.Format(loc_data.Get(eLocalizationId.MSG_GEN_HITPOINTS), desc_hp_str);
				UpdateProgressBar(mHeroHPPB, desc_str, progress_val);
			}
		}
	}
	
	/// <summary>
	/// Outside upgrade mode max_hp is replaced by hp, so the bar is current HP over full HP. A zero
	/// maximum adds no row and returns null. In upgrade mode the bars are hp and next_hp over the
	/// max-level HP.
	/// </summary>
	GameObject AddHealthProp(float cur_hp, float hp, float next_hp, float max_hp, Localization loc_data, bool is_highlighted = false)
	{
		if ( !mIsUpgradeInfo )
			max_hp	= hp;
		
		if ( max_hp == 0.0f )
			return null;
		
		string desc_hp_str		= string.Empty;
		float progress_val	= 0.0f;
		float next_lv_progress_val	= -1.0f;
		
		if ( mIsUpgradeInfo )
		{
			desc_hp_str			= ((int)hp).ToString() + GetCompareString(hp, next_hp);
			progress_val		= hp / max_hp * 100;
			next_lv_progress_val	= next_hp/ max_hp * 100;
		}
		else
		{
			// Current HP is clamped to the maximum. Example: 1200 current with 1000 max shows
			// "1000/1000" and a bar of 100.
			if ( cur_hp > max_hp )
				cur_hp = max_hp;
			desc_hp_str		= ((int)cur_hp).ToString() + "/" + ((int)max_hp).ToString();
			progress_val		= cur_hp / max_hp * 100;
		}
		
		string desc_str	= string.Format(loc_data.Get(eLocalizationId.MSG_GEN_HITPOINTS), desc_hp_str);
		
		return AddProgressBar(desc_str, progress_val, next_lv_progress_val, IconType.IT_HP, is_highlighted);
	}
	
	/// <summary>
	/// Adds an effect row for the spell, then time and cost rows from its requirements. spellLevel
	/// indexes levelProps directly.
	/// </summary>
	void SetSpellProps(eSpellId spellId, int spellLevel, Localization loc_data)
	{
		if ( spellId == eSpellId.SPB_NULL )
			return;
		
		SpellProperties	spell_prop		= GameData.Instance.data.SpellData.GetProperties(spellId);
		
		if ( spell_prop == null )
			return;
		
		SpellLevelProperties spell_level_prop		= spell_prop.levelProps[spellLevel];
		SpellLevelProperties max_prop				= spell_prop.levelProps[spell_prop.levelProps.Count - 1];

		int next_spell_level				= spellLevel + 1;
		int spellMaxLv						= spell_prop.levelProps.Count - 1;
		if ( next_spell_level > spellMaxLv )
			next_spell_level		= spellMaxLv;
		SpellLevelProperties next_spell_level_prop		= spell_prop.levelProps[next_spell_level];
		
		int part_Index		= 0;
		
		// Only the first part is read here, for the damage or heal fallback values.
		SpellPartProperties partProp			= spell_level_prop.partProps[part_Index];
		SpellPartProperties partMaxLvProp		= max_prop.partProps[part_Index];
		
		SpellPartProperties next_level_partProp	= next_spell_level_prop.partProps[part_Index];
		
		switch(spell_prop.effectTypeName)
		{
			case(eLocalizationId.MSG_NAME_SET_DAMAGE):
			case(eLocalizationId.MSG_NAME_SET_HEAL):
			{
				float progress_val		= 0;
				string desc_str;
				float next_lv_progress_val	= -1.0f;
			
				float cur_val				= 0;
				float next_val				= 0;
				float max_val				= 0;
				
				IconType icon_type			= IconType.IT_NULL;
				
				if ( spell_prop.effectTypeName == eLocalizationId.MSG_NAME_SET_DAMAGE )
				{	
					// next_lv_progress_val still holds -1.0 at this point, and that value is what
					// each per-second call receives.
					cur_val				= spell_prop.DamagePerSecond(spellLevel, next_lv_progress_val);
					max_val				= spell_prop.DamagePerSecond(spell_prop.levelProps.Count - 1, next_lv_progress_val);
					next_val		= spell_prop.DamagePerSecond(next_spell_level, next_lv_progress_val);
					icon_type			= IconType.IT_DAMAGE;
				}
				else
				{
					cur_val			= spell_prop.HealPerSecond(spellLevel, next_lv_progress_val);
					max_val			= spell_prop.HealPerSecond(spell_prop.levelProps.Count - 1, next_lv_progress_val);
					next_val		= spell_prop.HealPerSecond(next_spell_level, next_lv_progress_val);
					
					icon_type		= IconType.IT_HEAL;
				}
				
				// When either per-second value is zero, the first parameter of part 0 at each
				// level is used instead.
				if ( cur_val == 0 || max_val == 0 )
				{
					cur_val			= partProp.parameters[0];
					max_val			= partMaxLvProp.parameters[0];
					next_val		= next_level_partProp.parameters[0];
				}
				
				progress_val		= cur_val / max_val * 100;
				next_lv_progress_val	= next_val / max_val * 100;
					
				if ( spell_prop.effectTypeName == eLocalizationId.MSG_NAME_SET_HEAL )
				{
					desc_str = loc_data.Get(eLocalizationId.MSG_GEN_SPELL_HPS);
				}
				else
				{
					desc_str = loc_data.Get(eLocalizationId.MSG_GEN_SPELL_DPS);
				}
				bool is_highlighted	= false;
				// For BTY_DEF_GENERAL buildings outside upgrade mode, the decoration multiplier
				// scales cur_val. progress_val was computed earlier, so only the text changes; the
				// row is highlighted when the multiplier exceeds 1.
				if ( !mIsUpgradeInfo && mBuildEnt != null && mBuildEnt.type == eEntityTypeId.BTY_DEF_GENERAL )
				{
					float dmg_multiplier	= DecorationHelper.GetDamageInfluenceMultiplier(mBuildEnt.Dto, GameData.Instance.data, Player.Instance.MapState.Dto.RatingReadOnly);
					cur_val	*= dmg_multiplier;
					if ( dmg_multiplier > 1.0f )
						is_highlighted	= true;
				}
				// The displayed value is rounded to the nearest int, and the delta is based on the
				// multiplied current value.
				AddProgressBar(string.Format(desc_str, Mathf.RoundToInt(cur_val).ToString() + GetCompareString(cur_val, next_val)), progress_val, next_lv_progress_val, icon_type, is_highlighted);
			}
			break;
			
			case(eLocalizationId.MSG_NAME_SET_BOOST):
			case(eLocalizationId.MSG_NAME_SET_CURSE):
			{
				// Boost and curse spells get one row per supported part instead of a single effect
				// row.
				AddProgressBarsForSpellParts(spell_prop, spell_level_prop, next_spell_level_prop, max_prop, loc_data);
			}
			break;
		}
		
		//---------------------------------
		// Require
		SpellRequireProperties spell_require_prop	= GameData.Instance.data.SpellData.GetRequireProperties(spellId, spellLevel);
		SpellRequireProperties spell_max_require_prop	= GameData.Instance.data.SpellData.GetRequireProperties(spellId, spellMaxLv);
		
		SpellRequireProperties next_spell_require_prop	= GameData.Instance.data.SpellData.GetRequireProperties(spellId, next_spell_level);
		
		// Requirement rows need the current and max-level records; the next-level record is read
		// without a null check.
		if ( spell_require_prop != null && spell_max_require_prop != null)
		{
			// Brew time and cost rows appear only when the spell has a pay type.
			if ( spell_require_prop.payType != eItemTypeId.ITY_NULL)
			{
				// time
				var strLoc_BrewTime					= loc_data.Get(eLocalizationId.MSG_GEN_SPELL_FORGE_INFO_TIME);
				// Time is shown through StringUtils.FormatTimeString on the build seconds.
				string desc_str						= string.Format(strLoc_BrewTime, StringUtils.FormatTimeString(TimeSpan.FromSeconds(spell_require_prop.buildTimeSecs), string.Empty));
			
			float progress_val				= (float)(spell_require_prop.buildTimeSecs) / (float)(spell_max_require_prop.buildTimeSecs) * 100;			
				
			float next_lv_progress_val		= (float)(next_spell_require_prop.buildTimeSecs) / (float)(spell_max_require_prop.buildTimeSecs) * 100;			
			// The time delta is appended after formatting, so it sits outside the localized
			// sentence.
			AddProgressBar(desc_str + GetTimeCompareString(spell_require_prop.buildTimeSecs, next_spell_require_prop.buildTimeSecs), progress_val, 
				next_lv_progress_val, IconType.IT_TIME);
				
				// cost
				IconType	icon_type	= GetIconType(spell_require_prop.payType, false);
				string item_name 		= loc_data.Get( (eLocalizationId)System.Enum.Parse(typeof(eLocalizationId), "MSG_NAME_" + spell_require_prop.payType.ToString()) );
				
				desc_str				= string.Format( loc_data.Get(eLocalizationId.MSG_GEN_SPELL_FORGE_COST),
					spell_require_prop.payAmt.ToString() + GetCompareString(spell_require_prop.payAmt, next_spell_require_prop.payAmt),
					item_name );
				
				progress_val			= (float)(spell_require_prop.payAmt) / (float)(spell_max_require_prop.payAmt) * 100;			
				
				
				next_lv_progress_val	= (float)(next_spell_require_prop.payAmt) / (float)(spell_max_require_prop.payAmt) * 100;			
				AddProgressBar(desc_str, progress_val, next_lv_progress_val, icon_type);
			}

			// A separate loading-cost row appears when the spell has an ammo pay type.
			if ( spell_require_prop.ammoPayType != eItemTypeId.ITY_NULL)
			{
				// cost
				IconType	icon_type	= GetIconType(spell_require_prop.ammoPayType, false);
				string item_name 		= loc_data.Get( (eLocalizationId)System.Enum.Parse(typeof(eLocalizationId), "MSG_NAME_" + spell_require_prop.ammoPayType.ToString()) );
				
				string desc_str			= string.Format(loc_data.Get(eLocalizationId.MSG_GEN_BAMBOOSHOOTER_LOADING_COST),
					((int)spell_require_prop.ammoPayAmt).ToString() + GetCompareString(spell_require_prop.ammoPayAmt, next_spell_require_prop.ammoPayAmt),
					item_name );
				
				float progress_val			= spell_require_prop.ammoPayAmt / spell_max_require_prop.ammoPayAmt * 100;			
				
				
				float next_lv_progress_val	= next_spell_require_prop.ammoPayAmt / spell_max_require_prop.ammoPayAmt * 100;			
				AddProgressBar(desc_str, progress_val, next_lv_progress_val, icon_type);
			}
		}
	}
	
	/// <summary>
	/// Parts of the next and max levels are read at the same index as the current level, so every
	/// level must have at least as many parts. Parts with ids not listed below add no row.
	/// </summary>
	void AddProgressBarsForSpellParts(SpellProperties spell_prop, SpellLevelProperties spell_level_prop, SpellLevelProperties spell_level_prop_next, SpellLevelProperties spell_level_prop_max, Localization loc_data)
	{
		for ( int i=0; i<spell_level_prop.partProps.Count; i++ )
		{
			SpellPartProperties	part_prop			= spell_level_prop.partProps[i];
			
			SpellPartProperties max_prop			= spell_level_prop_max.partProps[i];
			
			SpellPartProperties next_part_prop	= spell_level_prop_next.partProps[i];
							
			IconType icon_type			= IconType.IT_HEAL;
			
			string desc_str				= string.Empty;
			float progress_val			= 0;
			float next_lv_progress_val	= 0;
			
			var supported				= true;
			
			eLocalizationId str_id			= eLocalizationId.MSG_NULL;
			switch(part_prop.id)
			{
				case(eSpellPartId.SPP_DMG_UP_PERCENT):
					str_id			= eLocalizationId.MSG_GEN_INFO_SPELL_BOOST_DMG_UP_PERCENT;
					icon_type		= IconType.IT_DMG_UP;
					break;

				case(eSpellPartId.SPP_DMG_DOWN_PERCENT):
					str_id			= eLocalizationId.MSG_GEN_INFO_SPELL_CURSE_DMG_DOWN_PERCENT;
					icon_type		= IconType.IT_DMG_DN;
					break;
				
				case(eSpellPartId.SPP_SPEED_ATT_UP_PERCENT):
					str_id			= eLocalizationId.MSG_GEN_INFO_SPELL_BOOST_ATT_UP_PERCENT;
					icon_type		= IconType.IT_ATT_UP;
					break;
				
				case(eSpellPartId.SPP_SPEED_ATT_DOWN_PERCENT):
					str_id			= eLocalizationId.MSG_GEN_INFO_SPELL_CURSE_ATT_DOWN_PERCENT;
					icon_type		= IconType.IT_ATT_DN;
					break;
				
				case(eSpellPartId.SPP_SPEED_MOVE_UP_PERCENT):
					str_id			= eLocalizationId.MSG_GEN_INFO_SPELL_BOOST_MOVE_UP_PERCENT;
					icon_type		= IconType.IT_MOV_UP;
					break;
				
				case(eSpellPartId.SPP_SPEED_MOVE_DOWN_PERCENT):
					str_id			= eLocalizationId.MSG_GEN_INFO_SPELL_CURSE_MOVE_DOWN_PERCENT;
					icon_type		= IconType.IT_MOV_DN;
					break;

				default:
					supported		= false;
					break;
			}

			if ( supported )
			{
				// The first parameter is shown with its next-level delta; both bars are scaled
				// against the max-level parameter.
				desc_str			= string.Format(loc_data.Get(str_id), part_prop.parameters[0].ToString() + GetCompareString(part_prop.parameters[0], next_part_prop.parameters[0]));
				progress_val		= part_prop.parameters[0] / max_prop.parameters[0] * 100;
				next_lv_progress_val	= next_part_prop.parameters[0] / max_prop.parameters[0] * 100;

				AddProgressBar(desc_str, progress_val, next_lv_progress_val, icon_type);
			}
		}
	}
	
	/// <summary>
	/// Both values are truncated to int before subtracting. Example: current 10.9 and next 12.2
	/// give 12 - 10 = 2, shown as " ( +2 )". A negative delta gets its minus sign from ToString,
	/// for example " ( -3 )".
	/// </summary>
	string GetCompareString(float cur_value, float next_value)
	{
		if ( !mIsUpgradeInfo )
			return string.Empty;
		
		int val		= (int)next_value - (int)cur_value;
		
		if ( val == 0 )
			return string.Empty;
	
		return val > 0 ? " ( +" + val.ToString() + " )" : " ( " + val.ToString() + " )";
	}
	
	/// <summary>
	/// Same rule as GetCompareString, but the delta is formatted as a time span; negative deltas
	/// are negated so the span stays positive after the explicit "-".
	/// </summary>
	string GetTimeCompareString(float cur_value, float next_value)
	{
		if ( !mIsUpgradeInfo )
			return string.Empty;
		
		int val		= (int)next_value - (int)cur_value;
		
		if ( val == 0 )
			return string.Empty;
		
		 return val > 0 ? " ( +" + StringUtils.FormatTimeString(TimeSpan.FromSeconds(val), string.Empty) + " )" :
		 	" ( -" + StringUtils.FormatTimeString(TimeSpan.FromSeconds(-val) , string.Empty) + " )";
	}
	
	/// <summary>
	/// Reuses the first hidden row, or appends one when all are visible, which keeps visible rows
	/// contiguous for GetVisibleContentHeight. A row that is not highlighted keeps the white color
	/// set by Clear.
	/// </summary>
	GameObject AddProgressBar(string desc_str, float progress_value, float next_level_progress_value = -1.0f, IconType icon_type = IconType.IT_NULL, bool is_highlighted = false)
	{
		GameObject newGameObj		= null;
		
		for ( int i=0; i<_list.Count; i++ )
		{
			if ( !_list[i].gameObject.activeSelf )
			{
				newGameObj		= _list[i].gameObject;
				newGameObj.SetActive(true);
				break;
			}
		}
		
		if ( newGameObj == null )
			newGameObj		= NewAppendItem();
		
		string	icon_type_str	= icon_type.ToString();
		
		foreach(Transform child in newGameObj.transform)
		{
			if(child.name.Contains("_Desc"))
			{
				UITextMeshShadow childDesc = child.gameObject.GetComponent<UITextMeshShadow>();
				if(is_highlighted)
				{
					childDesc.SetSkinColor(UITextMeshShadow.SkinColor.LighOrange);
				}
				childDesc.SetText(desc_str);
			}
			
			if(child.name.Contains("_Thumb"))
			{
				UIProgressBar	childProBar = child.gameObject.GetComponent<UIProgressBar>();
				childProBar.value = progress_value;
			}
						
			// The next-level bar shows only in upgrade mode with a value of at least 0; the
			// default -1 hides it.
			if(child.name.Contains("_Next"))
			{
				if ( mIsUpgradeInfo && next_level_progress_value >= 0.0f )
				{
					child.gameObject.SetActive(true);
					UIProgressBar	childProBar = child.gameObject.GetComponent<UIProgressBar>();
					childProBar.value = next_level_progress_value;
				}
				else
				{
					child.gameObject.SetActive(false);
				}
			}
			
			// Every child whose name contains the enum text is switched on; icons from an earlier
			// use were hidden by Clear.
			if ( child.name.Contains(icon_type_str) )
			{
				child.gameObject.SetActive(true);
			}
		}
		
		return newGameObj;
	}
	
	/// <summary>
	/// Rewrites only the text and main bar of an existing row; icons and the next-level bar stay as
	/// they are. It does nothing in upgrade mode.
	/// </summary>
	void UpdateProgressBar(GameObject game_obj, string desc_str, float progress_value)
	{
		if ( mIsUpgradeInfo )
			return;
		
		foreach(Transform child in game_obj.transform)
		{
			if(child.name.Contains("_Desc"))
			{
				UITextMeshShadow childPro = child.gameObject.GetComponent<UITextMeshShadow>();
				childPro.SetText(desc_str);
			}
			
			if(child.name.Contains("_Thumb"))
			{
				UIProgressBar childPro = child.gameObject.GetComponent<UIProgressBar>();
				childPro.value = progress_value;
			}
		}
	}
}
