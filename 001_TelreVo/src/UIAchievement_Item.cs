/*
 * Draws one row of the achievement list for one achievement base, which is a chain of numbered
 * levels. SetData stores its arguments and shows or hides the category header, which grows the
 * row's collider and pushes the item group down. It then uses GetProgress to find the first
 * unclaimed level and chooses between the progress bar, the claim button and the complete text. It
 * also fills the rewards, the trophy sprites and the detail text built by GetDetailText. The claim
 * button passes currFunId to UIAchievement.Claim, and Refersh then redraws the row from the stored
 * fields and has the panel recount the category's trophies.
 */
using System.Collections;
using UnityEngine;
using TelreVo;
using TelreVo.Ninja;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.ServiceModel;

public class UIAchievement_Item : UIEntity
{	            
	/// <summary>
	/// Header block. Its collider height is the extra height a row needs when it heads its
	/// category.
	/// </summary>
	public BoxCollider     categoryGroup;	
	public UITextMeshShadow textCategoryText;
	public UITextMeshShadow textTrophiesCount;
	
	public exSpriteBorder  spBg;       // 배경
	public exSpriteBorder  spDeco;     // 배경 장식
	
	public GameObject      itemGroup;    
    /// <summary>
    /// The three trophy sprites show the first three claimed levels.
    /// </summary>
    public exSprite        trophy0;
    public exSprite        trophy1;    
    public exSprite        trophy2;    
    public UITextMeshShadow textTitle;
    public UITextMeshShadow textDetail;
    public UIProgressBar   progess;
    public UIResourceLabel rewards1;
    public UIResourceLabel rewards2;
    public UITextMeshShadow textComplete;    
    public UIButton        btnClaim;
    
    /// <summary>
    /// Shared by every row and passed into SetText together with the detail text.
    /// </summary>
    static public Hashtable dictTextDetail = new Hashtable();
    
	/// <summary>
	/// Kept by SetData so that Refersh can redraw the row with the same arguments.
	/// </summary>
	public PlayerAchievementCategory     _catData  { get; set; }
	public PlayerAchievementBase         _baseData { get; set; }	
	public bool             _isFirst  { get; set; }

	/// <summary>
	/// Id of the level that the last successful SetData chose. OnClaim claims this level.
	/// </summary>
	PlayerAchievementFuncId currFunId;
	/// <summary>
	/// Extra collider height currently applied. It lets SetExpandColliderY take an absolute target
	/// height instead of a delta.
	/// </summary>
	float      _expandColliderOffY;

	public override string debugName()
	{
	    return "UIAchievement_Item"; 
	}

	public override void Start()
	{
		base.Start();
		btnClaim.evClick += OnClaim;
	}

	public void Refersh()
	{
		SetData(_catData, _baseData, _isFirst);
		UIMain.Instance.achievement.panel.RecalcTrophyCount(_catData.catId);
	}
	
	/// <summary>
	/// Claims first, then updates the count, then redraws, so the row reads the new claim state.
	/// </summary>
	public void OnClaim(UIButton sender)
	{
		UIMain.Instance.achievement.Claim(currFunId);
		UIMain.Instance.UpdateAchievementCount();
		Refersh();
	}
	   
	public void SetExpandColliderY(float offY)
	{						   	                             
		// Turns the absolute target into a change. With 0 applied, a target of 40 gives a change
		// of 40, and a later target of 0 gives -40, which undoes it.
		offY -= _expandColliderOffY;
		if(offY == 0)
		{
			return;
		}
				
		var coll = gameObject.GetComponent<BoxCollider>();
		// With no BoxCollider, the item group is not moved and the applied height is not recorded.
		if(coll == null)
		{
			return;
		}
		
		Vector3 coellCenter = coll.center;
		// Moving the center down by half the growth keeps the top edge fixed, so only the bottom
		// edge moves. Growing by 40 moves the center down 20.
		coellCenter.y -= offY / 2;
		coll.center    = coellCenter;
		Vector3 coellSize = coll.size;
		coellSize.y   += offY;
		coll.size      = coellSize;
				
		_expandColliderOffY += offY;
		
		Vector3 itemGroupPos = itemGroup.transform.position.Clone();
		// Moves the item group down by the same change, making room for the header above it.
		itemGroupPos.y      -= offY;
		itemGroup.transform.position = itemGroupPos; 
	}
	          		
	/// <summary>
	/// Counts every level of every base in the category: curr counts the claimed levels and total
	/// counts all of them. Two bases of three levels each with four claimed gives 4/6. Bases whose
	/// id is NULL or has integer value 0 are skipped.
	/// </summary>
	public void TrophysCountByCategory(PlayerAchievementCategoryId catId, out int curr, out int total)
	{
		curr = 0;
		total = 0;
		PlayerAchievementBase[] baseDatas = GameData.Instance.data.PlayerAchievementBaseData.data;   
		PlayerAchievementItem[]     funDatas  = GameData.Instance.data.PlayerAchievementData.data;                
	                	                
		foreach(var baseData in baseDatas)
		{
			if(baseData.baseId == PlayerAchievementBaseId.NULL)
			{
				continue;
			}
			if((int)baseData.baseId == 0)
			{
				continue;
			}
			if(baseData.catId != catId)
			{
				continue;
			}
			
			foreach(var funData in funDatas)
			{
				if(funData.baseId != baseData.baseId)
				{
					continue;
				}
				
				if(Player.Instance.UserState.Dto.Achievement.IsClaim(funData.id.ToString()))
				{				   
					curr = curr + 1;
				}
				
				total = total + 1;
			}
		}    		
	}

	/// <summary>
	/// Walks levels 1 up to the highest level in order and counts claimed levels until the first
	/// unclaimed one, which becomes nextData. With a highest level of 3 and levels 1 and 2 claimed,
	/// this gives currTrophy 2, maxTrophy 3 and the level 3 entry. A claimed level after an
	/// unclaimed one is not counted. A missing level entry makes the method return false.
	/// </summary>
	public bool GetProgress(
		  PlayerAchievementBaseId baseId
		, out PlayerAchievementItem       nextData
		, out int currTrophy
		, out int maxTrophy
		, out float currProgress
		, out float reqProgress
	)
	{				
		PlayerAchievementData funDatas       = GameData.Instance.data.PlayerAchievementData;
		nextData      = null;		
		currTrophy    = 0;
		maxTrophy     = 0;
		currProgress  = 0;
		reqProgress   = 0;

		PlayerAchievementItem maxData = funDatas.GetMaxLevel(baseId);
		if (maxData == null)
		{
			UniversalLogger.LogInfo("maxData == null");
			return false;
		}
		maxTrophy = maxData.level;

		for (int i = 1; i <= maxData.level; i++)
		{                                    
		    var funData = funDatas.Get(baseId, i);
		    if (funData == null)
		    {
		    	UniversalLogger.LogInfo("funDatas.Get " + baseId.ToString() + " i " + i);
		    	return false;
		    }
		    		    
		    if (Player.Instance.UserState.Dto.Achievement.IsClaim(funData.id.ToString()))
		    {
		        currTrophy = currTrophy + 1;
		    }
		    else
		    {
		    	nextData = funData;
		    	break; 
		    }
		}

		// When every level is claimed, the highest level stands in as nextData, so currTrophy
		// equals maxTrophy.
		if(nextData == null)
		{
			nextData = maxData;
		}

		// The returned value and the two progress numbers come from the shared achievement helper
		// for the chosen level.
		return AchievementHelper.GetProgress(Player.Instance.UserState.Dto, World.Instance.Dto, nextData, out currProgress, out reqProgress);   
	}
	
	public void SetTrophy(exSprite sp, bool b)
	{
		string strName = string.Empty;
		if(b)
		{
			strName = "Menu_RAID_ResultScreen_Trophy";
		}
		else
		{
			strName = "Menu_RAID_ResultScreen_Trophy_Empty";
		}
		
		// The sprite index is looked up by name in the sprite's own atlas.
		int index = sp.atlas.GetIndexByName(strName);
		sp.SetSprite(sp.atlas, index, true);
	}
	
	/// <summary>
	/// Picks the localized description for the item's type, indexed by the integer value of typeId.
	/// Each case turns typeParam fields into enums and looks up names, then fills the format's
	/// placeholders. The argument order in each case must match the placeholder order in the
	/// localized text. A parse failure, an asset of the wrong kind, a missing properties entry or
	/// an unlisted type yields an empty string.
	/// </summary>
	public string GetDetailText(PlayerAchievementItem item, float currProgress)
	{
		Localization local        = GameData.Instance.data.Localization;
		GameData.Data gameData    = GameData.Instance.data;
		PlayerAchievementType[] playerAchievementTypeDatas = gameData.PlayerAchievementTypeData.data;
		
		// 설명
		string format = local.Get(playerAchievementTypeDatas[(int)item.typeId].desc);

		switch(item.typeId)
		{
		case PlayerAchievementTypeId.PAT_BUILD_REMOVE_STRUCTURE:
		case PlayerAchievementTypeId.PAT_BUILD_MAKE_STRUCTURE_TYPE_COUNT:
			{
				bool      boRetVal   = false;
				
				eEntityTypeId entityTyepeId;
				// In this group typeParam1 holds an entity type and typeParam2 is passed through
				// as written.
				boRetVal = DrUtils.GetEnum(out entityTyepeId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				return string.Format(format, local.Get(entityTyepeId), item.typeParam2);
			}							
		case PlayerAchievementTypeId.PAT_BUILD_ENHANCE_STRUCTURE:
		case PlayerAchievementTypeId.PAT_BUILD_ENHANCE_STRUCTURE_START:
		case PlayerAchievementTypeId.PAT_BUILD_ENHANCE_COMPLETE_NOW_USE:
			{ 
				bool      boRetVal   = false;
				
				eEntityAssetId entityAssetId;
				boRetVal = DrUtils.GetEnum(out entityAssetId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				BuildingProperties buildingProperties = gameData.BuildingData.GetProperties(entityAssetId);
				if(buildingProperties == null)
				{
					return string.Empty;
				}

				return string.Format(format, local.Get(buildingProperties.Name), item.typeParam2);
			}		
		case PlayerAchievementTypeId.PAT_BUILD_REPAIR_STRUCTURE:
		case PlayerAchievementTypeId.PAT_BUILD_MAKE_STRUCTURE:
		case PlayerAchievementTypeId.PAT_BUILD_COLLECT_RESOURCE_STRUCTURE:
		case PlayerAchievementTypeId.PAT_BUILD_MAKE_STRUCTURE_START:
		case PlayerAchievementTypeId.PAT_BUILD_MAKE_COMPLETE_NOW_USE:
		case PlayerAchievementTypeId.PAT_CHAR_TRAIN_COMPLETE_NOW_USE:
			{ 
				bool      boRetVal   = false;
				
				eEntityAssetId entityAssetId;
				boRetVal = DrUtils.GetEnum(out entityAssetId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				// Rejects an asset id that parses but is not a building.
				if(!entityAssetId.IsBuildings())
				{
					return string.Empty;
				}
				
				BuildingProperties buildingProperties = gameData.BuildingData.GetProperties(entityAssetId);
				if(buildingProperties == null)
				{
					return string.Empty;
				}

				return string.Format(format, local.Get(buildingProperties.Name));
			}									
		case PlayerAchievementTypeId.PAT_SPELL_ENHANCE_STRUCTURE_UNLOCK:
			{ 
				bool      boRetVal   = false;
				
				eEntityAssetId entityAssetId;
				boRetVal = DrUtils.GetEnum(out entityAssetId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				if(!entityAssetId.IsBuildings())
				{
					return string.Empty;
				}
				
				eSpellId spellId;
				// In this case typeParam3 holds the spell, and typeParam2 becomes the middle
				// argument.
				boRetVal = DrUtils.GetEnum(out spellId, item.typeParam3);
				if(!boRetVal)
				{
					return string.Empty;
				}   
				
				BuildingProperties buildingProperties = gameData.BuildingData.GetProperties(entityAssetId);
				if(buildingProperties == null)
				{
					return string.Empty;
				}
				
				SpellProperties spellProperties = gameData.SpellData.GetProperties(spellId);   
				if(spellProperties == null)
				{
					return string.Empty;
				}
				
				return string.Format(format, local.Get(buildingProperties.Name), item.typeParam2, local.Get(spellProperties.name));
			}													
		case PlayerAchievementTypeId.PAT_BUILD_MAKE_STRUCTURE_HERO:
			{ 
				bool      boRetVal   = false;
				
				eEntityAssetId entityAssetId;
				boRetVal = DrUtils.GetEnum(out entityAssetId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				// Only character assets are accepted here.
				if(!entityAssetId.IsCharacters())
				{
					return string.Empty;
				}
				
				CharacterProperties characterProperties = gameData.CharacterData.GetProperties(entityAssetId);
				if(characterProperties == null)
				{
					return string.Empty;
				}
				
				return string.Format(format, local.Get(characterProperties.name));
			}		
		case PlayerAchievementTypeId.PAT_CHAR_ENHANCE_CHARACTER:
			{ 
				bool      boRetVal   = false;
				
				eEntityAssetId entityAssetId;
				boRetVal = DrUtils.GetEnum(out entityAssetId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				if(!entityAssetId.IsCharacters())
				{
					return string.Empty;
				}
				
				eSpellId spellId;
				boRetVal = DrUtils.GetEnum(out spellId, item.typeParam3);
				if(!boRetVal)
				{
					return string.Empty;
				}   
				
				CharacterProperties characterProperties = gameData.CharacterData.GetProperties(entityAssetId);
				if(characterProperties == null)
				{
					return string.Empty;
				}
				
				SpellProperties spellProperties = gameData.SpellData.GetProperties(spellId);   
				if(spellProperties == null)
				{
					return string.Empty;
				}
				
				return string.Format(format, local.Get(characterProperties.name), item.typeParam2, local.Get(spellProperties.name));
			}		
		case PlayerAchievementTypeId.PAT_CHAR_ENHANCE_STRUCTURE_UNLOCK:
			{ 
				bool      boRetVal   = false;
				
				eEntityAssetId strEntityAssetId;
				boRetVal = DrUtils.GetEnum(out strEntityAssetId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				if(!strEntityAssetId.IsBuildings())
				{
					return string.Empty;
				}
				
				eEntityAssetId chrEntityAssetId;
				// Here typeParam1 must be a building and typeParam3 must be a character.
				boRetVal = DrUtils.GetEnum(out chrEntityAssetId, item.typeParam3);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				if(!chrEntityAssetId.IsCharacters())
				{
					return string.Empty;
				}
				
				BuildingProperties buildingProperties = gameData.BuildingData.GetProperties(strEntityAssetId);
				if(buildingProperties == null)
				{
					return string.Empty;
				}
				
				CharacterProperties characterProperties = gameData.CharacterData.GetProperties(chrEntityAssetId);   
				if(characterProperties == null)
				{
					return string.Empty;
				}
				
				return string.Format(format, local.Get(buildingProperties.Name), item.typeParam2, local.Get(characterProperties.name));
			}				
		case PlayerAchievementTypeId.PAT_SPELL_USE_ORB:
			{ 
				bool      boRetVal   = false;
				
				eSpellId spellId;
				boRetVal = DrUtils.GetEnum(out spellId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}           
				
				SpellProperties spellProperties = gameData.SpellData.GetProperties(spellId);
				if(spellProperties == null)
				{
					return string.Empty;
				}
				
				return string.Format(format, local.Get(spellProperties.name), item.typeParam2);
			}		
		case PlayerAchievementTypeId.PAT_SPELL_MAKE_ORB:
			{ 
				bool      boRetVal   = false;
				
				eSpellId spellId;
				boRetVal = DrUtils.GetEnum(out spellId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}                      
				
				SpellProperties spellProperties = gameData.SpellData.GetProperties(spellId);
				if(spellProperties == null)
				{
					return string.Empty;
				}

				eEntityAssetId entityAssetId;
				// The building comes from typeParam3 and becomes the third argument, after the
				// spell name and typeParam2.
				boRetVal = DrUtils.GetEnum(out entityAssetId, item.typeParam3);
				if(!boRetVal)
				{
					return string.Empty;
				}

				if(!entityAssetId.IsBuildings())
				{
					return string.Empty;
				}

				BuildingProperties buildingProperties = gameData.BuildingData.GetProperties(entityAssetId);
				if(buildingProperties == null)
				{
					return string.Empty;
				}
				
				return string.Format(format, local.Get(spellProperties.name), item.typeParam2, local.Get(buildingProperties.Name));
			}		
		case PlayerAchievementTypeId.PAT_PVP_ITEM_GET:
		case PlayerAchievementTypeId.PAT_PVE_DAILY_ITEM_GET:
			{ 
				bool      boRetVal   = false;
				
				eItemTypeId itemTypeId;
				boRetVal = DrUtils.GetEnum(out itemTypeId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				return string.Format(format, local.Get(itemTypeId), item.typeParam2);
			}	
		case PlayerAchievementTypeId.PAT_PVP_BUILD_DESTROY:
		case PlayerAchievementTypeId.PAT_PVP_BUILD_LV_DESTROY:
			{ 
				bool      boRetVal   = false;
				
				eEntityAssetId entityAssetId;
				boRetVal = DrUtils.GetEnum(out entityAssetId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				if(!entityAssetId.IsBuildings())
				{
					return string.Empty;
				}
				
				BuildingProperties buildingProperties = gameData.BuildingData.GetProperties(entityAssetId);
				if(buildingProperties == null)
				{
					return string.Empty;
				}
				
				// Both typeParam2 and typeParam3 are passed through as written, after the building
				// name.
				return string.Format(format, local.Get(buildingProperties.Name), item.typeParam2, item.typeParam3);
			}				
		case PlayerAchievementTypeId.PAT_PVP_WIN_RAID_COUNT:
		case PlayerAchievementTypeId.PAT_PVP_WIN_DEFEND_RAID_COUNT:			
		case PlayerAchievementTypeId.PAT_GUILD_DONATE_TROOPS_COUNT:
		case PlayerAchievementTypeId.PAT_SOCIAL_FB_SEND_INV:
		case PlayerAchievementTypeId.PAT_SOCIAL_PC_KEY_IN:
			{ 

				// These types take only the raw typeParam1.
				return string.Format(format, item.typeParam1);
			}			
		case PlayerAchievementTypeId.PAT_PVE_CAMPAIGN_ITEM_GET:
			{ 
				bool      boRetVal   = false;
				
				eItemTypeId itemTypeId;
				boRetVal = DrUtils.GetEnum(out itemTypeId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				eMapModeId mapModeId;
				// The map mode comes from typeParam3 and is localized as the third argument.
				boRetVal = DrUtils.GetEnum(out mapModeId, item.typeParam3);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				return string.Format(format, local.Get(itemTypeId), item.typeParam2, local.Get(mapModeId));
			}							
		case PlayerAchievementTypeId.PAT_GUILD_REQUEST_TROOPS:
			{ 
				// The text has no placeholders to fill, so the format is returned as it is.
				return format;
			}							
		case PlayerAchievementTypeId.PAT_SHOP_ITEM_PURCHASE:
			{ 
				eShop_Id shopItemId;
				DrUtils.GetEnum(out shopItemId, item.typeParam1);
				
				ShopData.ShopItem shopItemData = gameData.ShopData.FindById(shopItemId);
				
				return string.Format(format, local.Get(shopItemData.name));
			}							
		case PlayerAchievementTypeId.PAT_BUILD_REMOVE_STRUCTURE_REPOP:
			{ 
				bool      boRetVal   = false;
				
				eEntityAssetId entityAssetId;
				// In this type the building comes from typeParam3, and typeParam1 and typeParam2
				// fill the first two placeholders.
				boRetVal = DrUtils.GetEnum(out entityAssetId, item.typeParam3);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				BuildingProperties buildingProperties = gameData.BuildingData.GetProperties(entityAssetId);
				if(buildingProperties == null)
				{
					return string.Empty;
				}
				
				return string.Format(format, item.typeParam1, item.typeParam2, local.Get(buildingProperties.Name));				
			}			
		case PlayerAchievementTypeId.PAT_PVE_CAMPAIGN_CLEAR:
			{ 
				bool      boRetVal   = false;
								
				eMapId mapId;
				boRetVal = DrUtils.GetEnum(out mapId, item.typeParam1);
				if(!boRetVal)
				{
					return string.Empty;
				}
				                                    
				// The map's land entry supplies the localized name for the first placeholder, and
				// typeParam2 gives the map mode.
				ProgressionData.LandBaseProperties landPropertiesData = gameData.ProgressionData.Get(mapId);		
				if (landPropertiesData == null)
				{
					return string.Empty;
				}
				
				eMapModeId mapModeId;
				boRetVal = DrUtils.GetEnum(out mapModeId, item.typeParam2);
				if(!boRetVal)
				{
					return string.Empty;
				}
				
				return string.Format(format, local.Get(landPropertiesData.StringId), local.Get(mapModeId));						
			}			
		default:
			{ 
				break;
			}
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// Only the first row of a category shows the header, grows by the header's height and shows
	/// the claimed/total trophy text. Every other row hides the header and sets its expansion back
	/// to 0, so a row that once headed a category returns to the plain layout.
	/// </summary>
	public void SetCategoryUIByData()
	{
		Localization local = GameData.Instance.data.Localization;   
			
		if(_isFirst)
		{
			float     categoryOffY = 0;

			categoryGroup.gameObject.SetActive(true);
			categoryOffY = categoryGroup.size.y;
			
			textCategoryText.SetText(_catData.name);						
			SetExpandColliderY(categoryOffY);
			
			int curr = 0;
			int total = 0;
			TrophysCountByCategory(_catData.catId, out curr, out total);
			textTrophiesCount.SetText(local.Get(eLocalizationId.MSG_GEN_CONQUEST_TROPHIES_TOTAL) + " " + curr + "/" + total);	
		}
		else
		{
			categoryGroup.gameObject.SetActive(false);
			SetExpandColliderY(0);
		}
	}

	public void SetData(PlayerAchievementCategory catData, PlayerAchievementBase baseData, bool isFirst)
	{				
		_catData = catData;
		_baseData = baseData;
		_isFirst = isFirst;
		SetCategoryUIByData();
		
		// Starts with both the complete text and the claim button hidden, so each branch below
		// only turns on what it needs.
		textComplete.SetActive(false);
		btnClaim.SetActive(false);

		textTitle.SetText(baseData.name);

		PlayerAchievementItem nextFunData = null; 
		int  currTrophy = 0;
		int  maxTrophy = 0;
		float currProgress = 0;
		float reqProgress = 0;
		// If this fails, the error is logged and the rewards, trophies, detail text and currFunId
		// are left as they were.
		bool b = GetProgress(baseData.baseId, out nextFunData, out currTrophy, out maxTrophy, out currProgress, out reqProgress);
		if (b)
		{   
			currFunId = nextFunData.id;

			// With a requirement of 0, the progress bar is not touched.
			if(reqProgress > 0)
			{
				if (currProgress >= reqProgress)
				{
				    progess.SetActive(false);

				    // Progress is met. If every level is claimed the row shows complete, otherwise
				    // it offers the claim button.
				    if (currTrophy == maxTrophy)
				        textComplete.SetActive(true);
				    else
				        btnClaim.SetActive(true);
				}
				else
				{
					btnClaim.SetActive(false);
					textComplete.SetActive(false);
				}

                // Whenever levels remain, the bar is shown again. For a claimable level it shows
                // as full, because the progress is clamped to the requirement.
                if (currTrophy != maxTrophy)
                {
					progess.SetActive(true);
				    
				    currProgress = DrUtils.Clamp(currProgress, 0, reqProgress);
				    
				    // For example, 3 of 12 gives 25 and the label "3/12", while 7 of 5 is clamped
				    // to 5 and gives 100 and "5/5".
				    float progressPercent = ((float)currProgress * 100 / (float)reqProgress);
				    if(progressPercent > 100)
				    {
				        progressPercent = 100;
				    }				    
				    
				    progess.value = progressPercent;
				    progess.text.SetText("" + currProgress.ToString("F0") + "/" + reqProgress.ToString("F0") + "");
				}
			}
			
			rewards1.Set(nextFunData.reward1Type, (int)nextFunData.reward1Amount, UIResourceLabel.State.s_Normal);
		    rewards2.Set(nextFunData.reward2Type, (int)nextFunData.reward2Amount, UIResourceLabel.State.s_Normal);                                    
    
		    // Only the first three levels have a trophy sprite, so claims beyond three show no
		    // change.
		    SetTrophy(trophy0, (currTrophy >= 1));
		    SetTrophy(trophy1, (currTrophy >= 2));
		    SetTrophy(trophy2, (currTrophy >= 3));	
		    
		    // The row is wrapped at a width of 800 using the shared cache. The second argument to
		    // GetDetailText is the requirement value.
		    textDetail.SetText(GetDetailText(nextFunData, reqProgress), 800, dictTextDetail);
		}
		else
		{
			UniversalLogger.LogInfo("error: baseData.baseId " + baseData.baseId);
		}		
	}
}
