/*
 * Shows a picture of a unit or spell, either through a child UIEntityIcon created on demand or
 * through this object's own exSprite loaded from one of four atlases. The assetId and spellId
 * SetImage overloads choose the atlas and the sprite name, mostly from the static tables keyed by
 * enum names, and then call SetImage(atlas, name). EnableMainSprite keeps only one of the two
 * visuals active at a time.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;

public class UIInfo_PropImg : UIEntity
{
	/// <summary>
	/// Selects what SetImage draws: IM_IN_GAME uses the child entity icon, and the other modes load
	/// a named sprite from an atlas that depends on the mode and the overload.
	/// </summary>
	public enum ImageMode {
		IM_IN_GAME,
		IM_ICON,
		IM_IMAGE,
		IM_SLICE,
		// The info panel's names: a hero skill shows its icon, a spell its orb image.
		IM_SKILL = IM_ICON,
		IM_SPELL = IM_IMAGE
	};
	
	public exAtlas characterImgAtlas;
	public exAtlas iconAtlas;
	public exAtlas skillAtlas;
	public exAtlas orbImgAtls;
	public UIEntityIcon entityIconPrefab;
	
	/// <summary>
	/// Built from entityIconPrefab on first use, parented here at the local origin, and reused by
	/// later calls; null until then.
	/// </summary>
	private UIEntityIcon entityIcon;
	
	override public string debugName() {
		return "UIInfo_PropImg";
	}
	
	/// <summary>
	/// Clears the exSprite while the MeshFilter holds no mesh, then puts the same mesh back.
	/// Neither lookup is checked, so this object needs both components.
	/// </summary>
	protected void ClearAtlas() {
		exSprite ssprite = GetComponent<exSprite>();
		
		MeshFilter f = gameObject.GetComponent<MeshFilter>();
		var mesh = f.sharedMesh;
		f.sharedMesh = null;		
		
		ssprite.Clear();

		f.sharedMesh = mesh;		
		
	}
	
	public void SetScale(float scale) {
		
		exSprite ssprite = GetComponent<exSprite>();
		if (ssprite != null) {
			ssprite.scale = new Vector2(scale, scale);
		}		
	}
	
	
	/// <summary>
	/// The sprite and the child icon are switched oppositely: true shows only the sprite, false
	/// only the icon. A missing part is skipped.
	/// </summary>
	void EnableMainSprite(bool enabled) {
		
		exSprite ssprite = GetComponent<exSprite>();
		if (ssprite != null) {
			ssprite.enabled = enabled;
		}
		
		
		if (entityIcon != null) {
			entityIcon.gameObject.SetActive(!enabled);
		}
		
	}
	
	/// <summary>
	/// Returns false and changes nothing when the name isn't in the atlas or there is no exSprite.
	/// </summary>
	public bool SetImage(exAtlas atlas, string iconName) {
		
		int index = atlas.GetIndexByName(iconName);
		if (index < 0) {
			return false;
		}		
		
		exSprite ssprite = GetComponent<exSprite>();
		if (ssprite == null) {
			return false;
		}
		
		EnableMainSprite(true);
		
		ssprite.SetSprite(atlas, index, true);
		return true;
	}
	
	/// <summary>
	/// The child-icon path is taken for IM_IN_GAME and for any asset that IsCharacters rejects,
	/// whatever the mode. level is used only on that path.
	/// </summary>
	public void SetImage(eEntityAssetId assetId, int level, ImageMode mode = ImageMode.IM_IN_GAME) {
		
		if (mode == ImageMode.IM_IN_GAME || eEntityAssetIdEnums.IsCharacters(assetId) == false) {
			if (entityIcon == null) {
				
				GameObject obj = Instantiate(entityIconPrefab.gameObject) as GameObject;
				obj.transform.parent = gameObject.transform;
				obj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
				entityIcon = obj.GetComponent<UIEntityIcon>();
			}
			entityIcon.SetIcon(assetId, level);
			entityIcon.AdjustSize();
			
			EnableMainSprite(false);
			return;
		}
		
		// The sprite is shown before the lookup, so a missing table entry leaves the previous
		// sprite on screen. For example, CBS_CHAR_HERO_SINGA_KING with IM_SLICE has no SliceTable
		// key and draws nothing new.
		EnableMainSprite(true);
		string assetIdString = assetId.ToString();
		
		switch (mode) {
			case ImageMode.IM_IMAGE:
				if (CharImgTable.ContainsKey(assetIdString)) {
					SetImage(characterImgAtlas, CharImgTable[assetIdString]);
				}	
				break;
			case ImageMode.IM_SLICE:
				if (SliceTable.ContainsKey(assetIdString)) {
					SetImage(iconAtlas, SliceTable[assetIdString]);
				}				
				break;
			case ImageMode.IM_ICON:
				string res = UIUnitDeployedIcon.GetIconName(assetIdString);
					if (res != string.Empty) {
						SetImage(iconAtlas, res);
					}
				break;
		}		
	}
	
	/// <summary>
	/// Always draws with the main sprite. IM_IN_GAME falls to default and only shows the sprite.
	/// </summary>
	public void SetImage(eSpellId spellId, int level, ImageMode mode = ImageMode.IM_ICON) {
		
		EnableMainSprite(true);
		string spellIdString = spellId.ToString();
		
		switch (mode) {
			case ImageMode.IM_ICON:
				// Requirements are read for level 1, not for the given level. A non-NULL payType
				// picks the generic deploy icon from IconTable in iconAtlas. Otherwise, including
				// a null result, the name comes from GetIconName and is drawn from skillAtlas.
				SpellRequireProperties required = GameData.Instance.data.SpellData.GetRequireProperties(spellId, 1);
				if (required != null && required.payType != eItemTypeId.NULL) {
					if (IconTable.ContainsKey(spellIdString)) {
						SetImage(iconAtlas, IconTable[spellIdString]);
					}		
				}else {
					string res = UIUnitDeployedIcon.GetIconName(spellIdString);
					if (res != string.Empty) {
						SetImage(skillAtlas, res);
					}
				}
				break;
			// Spell big pictures share CharImgTable with characters but are drawn from orbImgAtls.
			case ImageMode.IM_IMAGE:
				if (CharImgTable.ContainsKey(spellIdString)) {
					SetImage(orbImgAtls, CharImgTable[spellIdString]);
				}			
				break;
			case ImageMode.IM_SLICE:
				if (SliceTable.ContainsKey(spellIdString)) {
					SetImage(iconAtlas, SliceTable[spellIdString]);
				}			
				break;
			default:
				break;
		}
	}	
	
	/// <summary>
	/// Keys are enum names from ToString, the same strings the SetImage overloads build. A
	/// duplicate name would make the initializer throw.
	/// </summary>
	static Dictionary<string, string> CharImgTable = new Dictionary<string, string> {	
		{eEntityAssetId.CBS_CHAR_T1_GLADIATOR.ToString(), "Menu_Character_BigPic_Gladiator"},
		{eEntityAssetId.CBS_CHAR_T1_LADY_RANGER.ToString(), "Menu_Character_BigPic_LadyRanger"},
		{eEntityAssetId.CBS_CHAR_T1_THIEF.ToString(), "Menu_Character_BigPic_Thief"},
		{eEntityAssetId.CBS_CHAR_T2_SKY_BOMBER.ToString(), "Menu_Character_BigPic_MadFlyer"},
		{eEntityAssetId.CBS_CHAR_T2_SORCERER.ToString(), "Menu_Character_BigPic_Sorcerer"},
		{eEntityAssetId.CBS_CHAR_T2_TANKER.ToString(), "Menu_Character_BigPic_Crusher"},
		{eEntityAssetId.CBS_CHAR_T2_VANDAL.ToString(), "Menu_Character_BigPic_KaBoom"},
		{eEntityAssetId.CBS_CHAR_T3_BLOOD_WITCH.ToString(), "Menu_Character_BigPic_BloodWitch"},
		{eEntityAssetId.CBS_CHAR_T3_CHAMPION.ToString(), "Menu_Character_BigPic_CHAMP"},
		{eEntityAssetId.CBS_CHAR_T3_DRAKE.ToString(), "Menu_Character_BigPic_Drake"},
		{eEntityAssetId.CBS_CHAR_HERO_SINGA_KING.ToString(), "Menu_Character_BigPic_LordSinga"},
		{eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN.ToString(), "Menu_Character_BigPic_LadyFefalas"},
		{eEntityAssetId.CBS_CHAR_HERO_MAMAKI_KING.ToString(), "Menu_Character_BigPic_LordUruga"},
		
		{eSpellId.SPB_ORB_FURY00.ToString(), "Menu_Spell_BigPic_Fury"},
		{eSpellId.SPB_ORB_LEVITATE00.ToString(), "Menu_Spell_BigPic_Levitate"},
		{eSpellId.SPB_ORB_MAELSTROM00.ToString(), "Menu_Spell_BigPic_Maelstrom"},
		{eSpellId.SPB_ORB_TRANQUILITY00.ToString(), "Menu_Spell_BigPic_Tranquility"},
	};	
	
	/// <summary>
	/// Used by IM_SLICE in both overloads, always with iconAtlas. It has no hero entries.
	/// </summary>
	static Dictionary<string, string> SliceTable = new Dictionary<string, string> {	
		{eEntityAssetId.CBS_CHAR_T1_GLADIATOR.ToString(), "Menu_Character_Slice_Gladiator"},
		{eEntityAssetId.CBS_CHAR_T1_LADY_RANGER.ToString(), "Menu_Character_Slice_LadyRanger"},
		{eEntityAssetId.CBS_CHAR_T1_THIEF.ToString(), "Menu_Character_Slice_Thief"},
		{eEntityAssetId.CBS_CHAR_T2_SKY_BOMBER.ToString(), "Menu_Character_Slice_MadFlyer"},
		{eEntityAssetId.CBS_CHAR_T2_SORCERER.ToString(), "Menu_Character_Slice_Sorcerer"},
		{eEntityAssetId.CBS_CHAR_T2_TANKER.ToString(), "Menu_Character_Slice_Crusher"},
		{eEntityAssetId.CBS_CHAR_T2_VANDAL.ToString(), "Menu_Character_Slice_KaBoom"},
		{eEntityAssetId.CBS_CHAR_T3_BLOOD_WITCH.ToString(), "Menu_Character_Slice_BloodWitch"},
		{eEntityAssetId.CBS_CHAR_T3_CHAMPION.ToString(), "Menu_Character_Slice_CHAMP"},
		{eEntityAssetId.CBS_CHAR_T3_DRAKE.ToString(), "Menu_Character_Slice_Drake"},
		
		{eSpellId.SPB_ORB_FURY00.ToString(), "Menu_Spell_Slice_Fury"},
		{eSpellId.SPB_ORB_LEVITATE00.ToString(), "Menu_Spell_Slice_Levitate"},
		{eSpellId.SPB_ORB_MAELSTROM00.ToString(), "Menu_Spell_Slice_Maelstrom"},
		{eSpellId.SPB_ORB_TRANQUILITY00.ToString(), "Menu_Spell_Slice_Tranquility"},
	};		
	
	/// <summary>
	/// Consulted only in spell IM_ICON mode, when the level-1 payType is not NULL.
	/// </summary>
	static Dictionary<string, string> IconTable = new Dictionary<string, string> {	
		{eSpellId.SPB_ORB_FURY00.ToString(), "Menu_GenericSpellIconDeploy_Fury"},
		{eSpellId.SPB_ORB_LEVITATE00.ToString(), "Menu_GenericSpellIconDeploy_Levitate"},
		{eSpellId.SPB_ORB_MAELSTROM00.ToString(), "Menu_GenericSpellIconDeploy_Maelstrom"},
		{eSpellId.SPB_ORB_TRANQUILITY00.ToString(), "Menu_GenericSpellIconDeploy_Tranquility"},
	};	
	
	
}
