/*
 * Fills a deployed-unit medal. CharTable maps the enum names of characters, orbs, skills and the
 * guild fort to sprite names. Each setter looks its id up there, sets the sprite from its own
 * atlas and writes the count and level captions. SetChar and SetGuildFort use the icon atlas,
 * SetOrb uses the orb atlas and SetSkill uses the skill atlas. An id missing from the table leaves
 * the sprite and count untouched, though SetOrb, SetSkill and SetChar still write the level.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIUnitDeployedIcon : UIEntity
{
	public exSprite sprite;
	public exAtlas  iconAtlas;
	public exAtlas	orbAtlas;
	public exAtlas	skillAtlas;

	public UITextMeshShadow count;
	public UITextMeshShadow level;
	
	/// <summary>
	/// Keeps full colour at about a third opacity; SetDisabled applies it to the sprite alone and
	/// leaves the captions as they are.
	/// </summary>
	private static Color 			DisabledColor		= new Color( 1f, 1f, 1f, 0.333f );
	
	public void SetOrb( eSpellId spellId, int count, int level )
	{
		string name = string.Empty;
			
		// TryGetValue leaves name null on a miss, and then the whole branch is skipped.
		if( CharTable.TryGetValue( spellId.ToString(), out name ) )
		{
			// A name absent from the atlas gives a negative index and keeps the old sprite.
			int index = orbAtlas.GetIndexByName( name );
			if( index >= 0 )
			{
				sprite.SetSprite( orbAtlas, index );
			}
			
			// A count of zero or less leaves the caption as it was, unlike in SetSkill, which
			// always writes it.
			if( count > 0 )
			{
				this.count.SetText( "x" + count.ToString() );
			}
		}
		
		SetLevel( level );
	}
	
	public void SetSkill( eSpellId spellId, int count, int level )
	{
		string name = string.Empty;
			
		if( CharTable.TryGetValue( spellId.ToString(), out name ) )
		{
			int index = skillAtlas.GetIndexByName( name );
			if( index >= 0 )
			{
				sprite.SetSprite( skillAtlas, index );
			}
			
			// Writes the count even when it is zero.
			this.count.SetText( "x" + count.ToString() );
		}
		
		SetLevel( level );
	}
	
	public void SetDisabled()
	{
		sprite.color = DisabledColor;
	}
	
	public void SetChar( eEntityAssetId characterId, int count, int level )
	{		
		Set( characterId.ToString(), count );
		SetLevel( level );
	}
	
	public void SetGuildFort()
	{
		// The fort is shown as x1, and its level caption is hidden rather than blanked.
		Set( eEntityAssetId.BBS_GUILD_FORT.ToString(), 1 );
		if( level != null )
		{
			level.gameObject.SetActive( false );
		}
	}
	
	/// <summary>
	/// Shared by SetChar and SetGuildFort: looks the id up in the table and sets the icon-atlas
	/// sprite and the x-count caption.
	/// </summary>
	private void Set( string id, int count )
	{
		string name = string.Empty;
			
		if( CharTable.TryGetValue( id, out name ) )
		{
			int index = iconAtlas.GetIndexByName( name );
			if( index >= 0 )
			{
				sprite.SetSprite( iconAtlas, index );
			}
			
			// Of the three setters, only this path allows for a missing count caption.
			if( this.count != null )
			{
				this.count.SetText( "x" + count.ToString() );
			}
		}
	}
	
	/// <summary>
	/// Allows for a missing level caption, so medals built without one still accept SetLevel.
	/// </summary>
	public void SetLevel( int level )
	{	
		if( null == this.level )
			return;
	
		// Level 0 blanks the caption, and level 3 shows Lv 3.
		this.level.SetText( level == 0 ? string.Empty : ("Lv " + level.ToString()) );
	}
	
	/// <summary>
	/// Returns the table's sprite name for an enum name string, or an empty string when the key is
	/// absent.
	/// </summary>
	public static string GetIconName( string id_str )
	{
		if(  CharTable.ContainsKey( id_str ) )
		{
			return CharTable[ id_str ];
		}
		return string.Empty;
	}

	/// <summary>
	/// Keys are ToString names from eEntityAssetId and eSpellId and must stay unique, because the
	/// collection initializer calls Add, which throws on a repeated key and fails the type's static
	/// setup.
	/// </summary>
	private static Dictionary<string, string> CharTable = new Dictionary<string, string>
	{
		{ eEntityAssetId.CBS_CHAR_T1_GLADIATOR.ToString().ToString(),		"Menu_GenericUnitIcon_Gladiator" },
		{ eEntityAssetId.CBS_CHAR_T1_LADY_RANGER.ToString(),		"Menu_GenericUnitIcon_LadyRanger" },
		{ eEntityAssetId.CBS_CHAR_T1_THIEF.ToString(),				"Menu_GenericUnitIcon_Thief" },
	
		{ eEntityAssetId.CBS_CHAR_T2_SKY_BOMBER.ToString(),			"Menu_GenericUnitIcon_MadFLyer" },
		{ eEntityAssetId.CBS_CHAR_T2_SORCERER.ToString(),			"Menu_GenericUnitIcon_Sorcerer" },
		{ eEntityAssetId.CBS_CHAR_T2_TANKER.ToString(),				"Menu_GenericUnitIcon_Crusher" },
		{ eEntityAssetId.CBS_CHAR_T2_VANDAL.ToString(),				"Menu_GenericUnitIcon_KaBoom" },
	
		{ eEntityAssetId.CBS_CHAR_T3_BLOOD_WITCH.ToString(),		"Menu_GenericUnitIcon_BloodWitch" },
		{ eEntityAssetId.CBS_CHAR_T3_CHAMPION.ToString(),			"Menu_GenericUnitIcon_CHAMP" },
		{ eEntityAssetId.CBS_CHAR_T3_DRAKE.ToString(),				"Menu_GenericUnitIcon_Drake" },
		
		// heroes
		{ eEntityAssetId.CBS_CHAR_HERO_SINGA_KING.ToString(),     	"Menu_GenericUnitIcon_LordSinga" },
		{ eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN.ToString(),     "Menu_GenericUnitIcon_Fefalas" },
		{ eEntityAssetId.CBS_CHAR_HERO_MAMAKI_KING.ToString(),     	"Menu_GenericUnitIcon_Uruga" },
		
		// orbs
		{ eSpellId.SPB_ORB_FURY00.ToString(),				"Menu_Spell_BigPic_Fury" },
		{ eSpellId.SPB_ORB_LEVITATE00.ToString(),			"Menu_Spell_BigPic_Levitate" },
		{ eSpellId.SPB_ORB_MAELSTROM00.ToString(),			"Menu_Spell_BigPic_Maelstrom" },
		{ eSpellId.SPB_ORB_TRANQUILITY00.ToString(),		"Menu_Spell_BigPic_Tranquility" },		
	
		{ eEntityAssetId.BBS_GUILD_FORT.ToString(),			"Menu_GenericUnitIcon_GuildFort" },
		
		//skills
		{ eSpellId.SPB_SKILL01_SINGA_KING.ToString(),     		"Menu_AbilityIcon_Skill01SingaKing" },
		{ eSpellId.SPB_SKILL02_SINGA_KING.ToString(),     		"Menu_AbilityIcon_Skill02SingaKing" },
		{ eSpellId.SPB_SKILL03_SINGA_KING.ToString(),     		"Menu_AbilityIcon_Skill03SingaKing" },
		{ eSpellId.SPB_SKILL04_SINGA_KING.ToString(),     		"Menu_AbilityIcon_Skill04SingaKing" },
		{ eSpellId.SPB_SKILL05_SINGA_KING.ToString(),     		"Menu_AbilityIcon_Skill05SingaKing" },
		{ eSpellId.SPB_SKILL06_SINGA_KING.ToString(),     		"Menu_AbilityIcon_Skill06SingaKing" },
		{ eSpellId.SPB_SKILL07_SINGA_KING.ToString(),     		"Menu_AbilityIcon_Skill07SingaKing" },

		{ eSpellId.SPB_SKILL01_RANGER_QUEEN.ToString(),     		"Menu_AbilityIcon_Skill01RangerQueen" },
		{ eSpellId.SPB_SKILL02_RANGER_QUEEN.ToString(),     		"Menu_AbilityIcon_Skill02RangerQueen" },
		{ eSpellId.SPB_SKILL03_RANGER_QUEEN.ToString(),     		"Menu_AbilityIcon_Skill03RangerQueen" },
		{ eSpellId.SPB_SKILL04_RANGER_QUEEN.ToString(),     		"Menu_AbilityIcon_Skill04RangerQueen" },
		{ eSpellId.SPB_SKILL05_RANGER_QUEEN.ToString(),     		"Menu_AbilityIcon_Skill05RangerQueen" },
		{ eSpellId.SPB_SKILL06_RANGER_QUEEN.ToString(),     		"Menu_AbilityIcon_Skill06RangerQueen" },
		{ eSpellId.SPB_SKILL07_RANGER_QUEEN.ToString(),     		"Menu_AbilityIcon_Skill07RangerQueen" },

		{ eSpellId.SPB_SKILL01_MAMAKI_KING.ToString(),     		    "Menu_AbilityIcon_Skill01MamakiKing" },
		{ eSpellId.SPB_SKILL02_MAMAKI_KING.ToString(),     			"Menu_AbilityIcon_Skill02MamakiKing" },
		{ eSpellId.SPB_SKILL03_MAMAKI_KING.ToString(),     		    "Menu_AbilityIcon_Skill03MamakiKing" },
		{ eSpellId.SPB_SKILL04_MAMAKI_KING.ToString(),     		    "Menu_AbilityIcon_Skill04MamakiKing" },
		{ eSpellId.SPB_SKILL05_MAMAKI_KING.ToString(),     		    "Menu_AbilityIcon_Skill05MamakiKing" },
		{ eSpellId.SPB_SKILL06_MAMAKI_KING.ToString(),     		    "Menu_AbilityIcon_Skill06MamakiKing" },
		{ eSpellId.SPB_SKILL07_MAMAKI_KING.ToString(),     		    "Menu_AbilityIcon_Skill07MamakiKing" },

	};	
}
