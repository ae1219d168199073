/*
 * Fills a vertical list with what a building holds and writes a caption into descText.
 * SetBuildingEntity clears the list, then picks a filler by building kind: army fort troops,
 * spells, guild fort troops, or heroes at a level-0 hero portal. Each filler reads the player's
 * inventory, appends items through NewAppendItem and ForceAddPanel, and returns whether the panel
 * should stay visible. The object is deactivated when the chosen filler returns false or when no
 * filler matches.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UIInfo_PropImgGroup : UIHBox
{
	public UITextMeshShadow descText, infoMsg;
	override public string debugName() {
		return "UIInfo_PropImgGroup";
	}

	/// <summary>
	/// Restores one column of vertically scrolling items and hides infoMsg, which only the guild
	/// fort filler turns on.
	/// </summary>
	public override void Clear() {
		base.Clear();

		vScroll = true;
		hScroll = false;	
		noOfItemPerCol = 1;
		if (infoMsg != null) {
			infoMsg.SetActive(false);
		}
	}
	
	public void SetBuildingEntity(eEntityAssetId assetId, BuildingEntity build_ent) {
		Clear();
		// With no building, the object keeps whatever active state it had before.
		if (build_ent == null) {
			return;
		}
		gameObject.SetActive(true);
		
		bool hasItem = false;
		
		BuildingProperties prop = build_ent.data.GetBuildingProp();
		
		// These tests are separate ifs, so if more than one matched, the last filler's result
		// would decide visibility. The army fort is matched by asset id, the others by building
		// type.
		if (build_ent.assetId == eEntityAssetId.BBS_ARMY_FORT) {
			hasItem = SetTroopers();
		}
		
		if (prop.Type == eEntityTypeId.BTY_ARM_SPELL) {
			hasItem = SetSpells(build_ent);
		}

        if (prop.Type == eEntityTypeId.BTY_ARM_GUILDFORT) {
            hasItem = SetGuildTroopers(build_ent);
        }
		
        if (prop.Type == eEntityTypeId.BTY_ARM_HEROPORTAL && build_ent.Level == 0) 
        {
            hasItem = SetHeroes(build_ent);
        }
		
       
        if (!hasItem) {
            gameObject.SetActive(false);
        }
    }

	private bool SetTroopers() 
	{
		bool hasItem = false;
			
		TelreVo.Ninja.Game.ServiceModel.Dtos.InventoryDto inv = Player.Instance.MapState.Dto.Inventory;

		// Heroes are skipped. Troops and TroopsLevel are indexed by offset from CharactersFirst,
		// so CharactersFirst reads slot 0 and the next value reads slot 1. Only kinds with a
		// nonzero count get an item.
		foreach (var assetId in eEntityAssetIdEnums.Characters)
		{
            if(eEntityAssetIdEnums.IsHeroes(assetId))
            {
                continue;
            }
            
			int index = (int)assetId - (int)eEntityAssetIdEnums.CharactersFirst;
			int charCount = inv.Troops[index];			
			int level = inv.ResearchState.TroopsLevel[index];			
			
			if (charCount > 0) {
				GameObject obj = NewAppendItem();
				UIUnitDeployedIcon entityIcon = obj.GetComponent<UIUnitDeployedIcon>();
				entityIcon.SetChar(assetId, charCount, level);	
				ForceAddPanel(obj);
				hasItem = true;
			}			
		}
		
		TelreVo.Ninja.Game.ServiceModel.Dtos.InventoryDto inv2 = Player.Instance.MapState.Dto.Inventory;		
		GameDataCommon commonData = GameData.Instance.data;
		// The caption shows the count from GetTroopsCapacity against World's fort capacity and
		// turns red when the count exceeds the capacity. It is set even when no item was added.
		int insideTroopsCount = InventoryHelper.GetTroopsCapacity(inv2, commonData.CharacterData);	
		int capacity = World.Instance.ArmyFortCapacity;
		
		Localization loc = GameData.Instance.data.Localization;		
		string text = loc.Get(eLocalizationId.MSG_GEN_ARMYFORT_TROOPS_INSIDE);	
		text = string.Format(text, insideTroopsCount, capacity);
		
		if (insideTroopsCount > capacity) {
			descText.SetSkinColor(UITextMeshShadow.SkinColor.Red);
		}else {
			descText.SetSkinColor(UITextMeshShadow.SkinColor.Black);
		}		
		
		descText.SetText(text);
		return hasItem;
	}
    
    /// <summary>
    /// One node per (charId, level) pair, holding how many guild troop entries match that pair.
    /// </summary>
    public class GuildTroopsNode
    {
        public string charId;
        public int level;
        public int count;
        
        public GuildTroopsNode() {
        }
    }
    
    private bool SetGuildTroopers(BuildingEntity build_ent) {
        bool hasItem = false;
        
        TelreVo.Ninja.Game.ServiceModel.Dtos.InventoryDto inv = Player.Instance.MapState.Dto.Inventory;
        List<GuildTroopsNode> nodeList = new List<GuildTroopsNode>();
        foreach(TelreVo.Ninja.Game.ServiceModel.Dtos.InventoryDto.GuildTroop guildTroop in inv.GuildTroops) {

            // For example, entries A level 2, A level 2 and A level 3 give two nodes: A/2 with
            // count 2 and A/3 with count 1.
            GuildTroopsNode node = nodeList.Find(n => n.charId == guildTroop.CharId && n.level == guildTroop.Level);
            
            if (node == null) {
                node = new GuildTroopsNode();
                node.charId = guildTroop.CharId;
                node.level = guildTroop.Level;
                nodeList.Add(node);
            }
            
            node.count++;
        }
        
        foreach(GuildTroopsNode node in nodeList) {
        
            eEntityAssetId entId;                
            // A charId that does not name an eEntityAssetId gets no item.
            bool succ = DrUtils.GetEnum<eEntityAssetId>(out entId, node.charId);
            if (!succ) {
                continue;
            }
            
            GameObject obj = NewAppendItem();
            UIUnitDeployedIcon entityIcon = obj.GetComponent<UIUnitDeployedIcon>();
            entityIcon.SetChar(entId, node.count, node.level);
            ForceAddPanel(obj);
            hasItem = true;
        }
        
        Localization loc = GameData.Instance.data.Localization;
        
        string text = loc.Get(eLocalizationId.MSG_GEN_GUILD_FORT_TROOPS_INSIDE);        
        descText.SetText(text);
                    
        
        // An empty guild fort shows a message in infoMsg instead of items. The method returns true
        // either way, so the panel stays visible.
        if (!hasItem) {
            infoMsg.SetText(loc.Get(eLocalizationId.MSG_GEN_GUILD_FORT_NO_TROOPS_INSIDE), 820.0f);   
            infoMsg.SetActive(true);     
        }

          
        return true;
    }	
	
	private bool SetSpells(BuildingEntity build_ent) {
        bool hasItem = false;
		TelreVo.Ninja.Game.ServiceModel.Dtos.InventoryDto inv = Player.Instance.MapState.Dto.Inventory;
		foreach(var pair in inv.Spells)
        {
			// Enum.Parse throws if a key is not an eSpellId name. The level is looked up with the
			// same key, and spells with a zero count are skipped.
			eSpellId spellId = (eSpellId)System.Enum.Parse(typeof(eSpellId), pair.Key);			
			int level  = inv.ResearchState.SpellLevel[pair.Key];
			int count = inv.Spells[pair.Key];
			
			if (count == 0) {
				continue;
			}			
			
			GameObject obj = NewAppendItem();			
			UIUnitDeployedIcon entityIcon = obj.GetComponent<UIUnitDeployedIcon>();
			entityIcon.SetOrb(spellId, count, level);
			entityIcon.sprite.scale = Vector2.one;
			
			ForceAddPanel(obj);
			hasItem = true;
			
		}
		
		TelreVo.Ninja.Game.ServiceModel.Dtos.InventoryDto inv2 = Player.Instance.MapState.Dto.Inventory;		
		int totalUsedSlots = InventoryHelper.GetTotalSpellCount(inv2);	
		// The building's queue capacity plus its storage capacity, shown against the inventory's
		// total spell count.
		int capacity = build_ent.data.GetQueueCapacity() + build_ent.data.GetStorageCapacity();
		
		Localization loc = GameData.Instance.data.Localization;		
		string text = loc.Get(eLocalizationId.MSG_GEN_SPELLS_INSIDE);		
		text = string.Format(text, totalUsedSlots, capacity);		
		
		descText.SetText(text);
        
        return hasItem;
	}
	
	private bool SetHeroes(BuildingEntity build_ent) 
	{
        // Every hero is listed regardless of inventory, and the caption gets the hero count. The
        // method returns true, so the panel stays visible.
        foreach(var assetId in eEntityAssetIdEnums.Heroes)
        {
            GameObject obj = NewAppendItem();
            UIUpgradeUnlockHeroItem entityIcon = obj.GetComponent<UIUpgradeUnlockHeroItem>();
            entityIcon.SetHero(assetId);
            ForceAddPanel(obj);
        }

        Localization loc = GameData.Instance.data.Localization;
        string text = loc.Get(eLocalizationId.MSG_GEN_HEROES_AVAILABLE);
        text = string.Format(text, eEntityAssetIdEnums.Heroes.Count);
        
        descText.SetText(text);
        
        return true;
	}
}
