/*
 * Fills one info popup for a building, a character, a spell or a relic. Each public Set method
 * first calls DisableAll to hide every section, then sets the title and description and fills the
 * progress bar group. It then stacks the later sections downward using the running yOffset, which
 * drops after each placed section by that section's visible height plus lineHeight. The upgrade
 * flag, set through isUpgradeInfo, reaches the bar and label groups and changes the title, hides
 * descriptions and raises label levels by one. Start wires the buttons that close the popup, go
 * back, or jump to the hero skill page using the throne stored by SetCharacter.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using Localization = TelreVo.Ninja.GameData.Localization;

public class UIInfo : UIEntity {

	public const int descTextWidth = 1850;
	/// <summary>
	/// Vertical gap subtracted from yOffset after each stacked section.
	/// </summary>
	public const int lineHeight = 30;

	/// <summary>
	/// When non-null, DisableAll shows the back button. OnCloseClick and OnHeroSkillClick both
	/// clear it.
	/// </summary>
	public GameObject	previousPanel;

	public TextMesh			titleText;
	public UITextMeshShadow		spellDescText;
	public UITextMeshShadow		descText;		// This desc text is default all disabled;
	public UIButton				backButton;
	public UIButton				closeButton;
	public UIInfo_PropImg		mainImgae;
	public UIInfo_PropProgressBarGroup			progressBarGroup;
	public UIInfo_PropLabelGroup				labelGroup;
	public UIInfo_PropImgGroup                  imgGroup;
    public UIInfo_Upgrade                       upgradeGroup;

    public UIButton             heroSkillButton;            // Only for Hero info, clicking this button will direct go to skill page

    /// <summary>
    /// Set only in SetCharacter when the skill button is shown, cleared by DisableAll, and read by
    /// OnHeroSkillClick to open the skill page.
    /// </summary>
    private HeroThrone          heroThroneBuilding;


	/// <summary>
	/// Running local Y where the next section's top edge goes. Each Set method recomputes it, and
	/// SetRelic sets it to a fixed value.
	/// </summary>
	private float		yOffset;

    private bool        mIsUpgradeInfo = false;

	/// <summary>
	/// Only SetSpell reads this. When false, the label group keeps its current position and yOffset
	/// is not moved past it.
	/// </summary>
	private bool		autoAdjustPositionY = true;

	public override string debugName()
	{
		return "UIInfo";
	}
	/// <summary>
	/// When true and upgradeGroup exists, the back button reopens the character in upgrade mode
	/// instead of closing. Close and OnBackClick reset it.
	/// </summary>
	public bool backToInfoSelf
	{
		get;set;
	}

    public bool isUpgradeInfo
    {
        get
        {
            return this.mIsUpgradeInfo;
        }
        // The bar and label groups keep their own copy of the flag, so they are updated here.
        // Groups that are null are skipped.
        set
        {
            this.mIsUpgradeInfo = value;

            if (this.progressBarGroup != null)
                this.progressBarGroup.isUpgradeInfo = value;

            if (this.labelGroup != null)
                this.labelGroup.isUpgradeInfo = value;
        }
    }

	public bool isAutoAdjustPositionY
	{
		set
		{
			autoAdjustPositionY = value;
		}
	}

	/// <summary>
	/// Buttons left unassigned are skipped, so a popup variant without a back or skill button still
	/// starts.
	/// </summary>
	public override void Start()
	{
		base.Start();
		if (closeButton != null)
		{
			closeButton.evClick += OnCloseClick;
		}
		if (backButton != null)
		{
			backButton.evClick += OnBackClick;
		}

        if (heroSkillButton != null)
        {
            heroSkillButton.evClick += OnHeroSkillClick;
        }
	}

	/// <summary>
	/// building_ent may be null, for example when showing a building not yet placed. In that case
	/// level 1 is used and the decoration check is skipped.
	/// </summary>
	public void SetBuildingEntity(eEntityAssetId assetId, BuildingEntity building_ent)
	{
		DisableAll();
		
		// Text
		BuildingProperties props = GameData.Instance.data.BuildingData.GetProperties(assetId);

		if (props.Type == eEntityTypeId.BTY_ARM_HERO)		// if this is hero throne, handle specially as character
		{
			eEntityAssetId heroassetId = HeroHelper.GetHeroIdByThrone(assetId.ToString(), GameData.Instance.data);
			// SetCharacter runs DisableAll again and fills the whole popup, so nothing after this
			// applies to hero thrones.
			SetCharacter(heroassetId);
			return;
		}

		string	id_str = assetId.ToString();
		int level = 1;
		if (building_ent != null)
		{
			level = building_ent.Level;
		}

        // Passing 0 makes SetTitle drop the level suffix for these types.
        if (props.Type == eEntityTypeId.BTY_DEF_TRAP ||
            props.Type == eEntityTypeId.BTY_OBS_DECO ||
            props.Type == eEntityTypeId.BTY_RES_FAIRY)
        {
            SetTitle(id_str, 0);

        }
        else
        {
            SetTitle(id_str, level);

        }
		SetDesc(id_str);
		
		// Progress bar
		progressBarGroup.SetBuildingEntity(assetId, building_ent);
		// yOffset starts at the bar group's top edge (parent Y plus half its clipping height),
		// then moves below its visible content and one gap. Example: parent Y 200, clipping height
		// 300, content 120 gives 200 + 150 - 120 - 30 = 200.
		yOffset = progressBarGroup.transform.parent.localPosition.y + progressBarGroup.GetClippingSize().y * 0.5f;
		yOffset -= progressBarGroup.GetVisibleContentHeight();	
		yOffset -= lineHeight;

		// Label
        if (props.Type == eEntityTypeId.BTY_DEF_GENERAL || props.Type == eEntityTypeId.BTY_DEF_TRAP)
		{
			labelGroup.SetBuildingEntity(assetId, building_ent);
			Vector3 loc = labelGroup.transform.parent.localPosition;
			// Centres the label group half its clipping height below yOffset, so its top edge sits
			// at yOffset.
			loc.y = yOffset - labelGroup.GetClippingSize().y * 0.5f;
			labelGroup.transform.parent.localPosition = loc;
			yOffset -= labelGroup.GetVisibleContentHeight();
			yOffset -= lineHeight;
        }

        // The image group is only filled for the army fort, spell buildings and guild forts, and
        // it is not placed by yOffset.
        if (assetId == eEntityAssetId.BBS_ARMY_FORT || props.Type == eEntityTypeId.BTY_ARM_SPELL || props.Type == eEntityTypeId.BTY_ARM_GUILDFORT)
        {
            if (imgGroup != null)
            {
                imgGroup.SetBuildingEntity(assetId, building_ent);
            }
        }
		// Image
		mainImgae.SetImage(assetId, level, UIInfo_PropImg.ImageMode.IM_IN_GAME);

		// Spell
		BuildingFunctionData.Data data = GameData.Instance.data.BuildingFunctionData.Get(assetId, level);
		// Function data may be missing for this asset and level, in which case no spell text is
		// set here.
		if (data != null)
		{
			SetSpellDesc(data.spellBaseID);
		}


		// Check decoration influence
		if (building_ent != null)
		{
			// If any influence spells are found, the list overload rewrites the spell text at the
			// same yOffset, replacing the text set just above.
			List<eSpellId> spell_ids = new List<eSpellId>();
			DecorationHelper.GetInfluenceSpellList(building_ent.data.player, building_ent.data.world, building_ent.Dto, GameData.Instance.data.BuildingFunctionData, ref spell_ids);
			if (spell_ids.Count > 0)
			{
				SetSpellDesc(spell_ids);	
			}
		}
	}

	public void SetCharacter(eEntityAssetId assetId)
	{
		DisableAll();

		bool isHero = eEntityAssetIdEnums.IsHeroes(assetId);
		HeroDto hDto = null;

		if (isHero)
		{
			hDto = HeroHelper.GetHero(Player.Instance.MapState.Dto.Inventory, assetId);
		}

		// Level
		int level = 0;
		if (isHero)
		{
			if (hDto != null)
			{
				level = hDto.Level;
			}
		}
		else
		{
			// Troop levels are indexed by distance from CharactersFirst. For example, an asset
			// three past CharactersFirst reads TroopsLevel[3].
			level = Player.Instance.MapState.Dto.Inventory.ResearchState.TroopsLevel[(int)assetId - (int)eEntityAssetIdEnums.CharactersFirst];
		}


		// If there is no level, that means this user haven't unlocked this character.
		// It is usually looking show army item list, and click not unlocked character.
		// We want to show this character as level 1
		if (level == 0)
		{
			level = 1;
		}


		string	id_str = assetId.ToString();
		SetTitle(id_str, level);
		SetDesc(id_str);

		// Bar
		progressBarGroup.isUpgradeInfo = this.mIsUpgradeInfo;
		progressBarGroup.SetCharacter(assetId, level, isHero, hDto);
		yOffset = progressBarGroup.transform.parent.localPosition.y + progressBarGroup.GetClippingSize().y * 0.5f;
		yOffset -= progressBarGroup.GetVisibleContentHeight();	
		yOffset -= lineHeight;

		// Label
        int label_level = level;
        // Upgrade mode shows next-level stats, capped at the maximum level. At level 5 with
        // maximum 5, label_level becomes 6 and is clamped back to 5.
        if (mIsUpgradeInfo)
        {
            label_level = level + 1;

            int max_level = GameData.Instance.data.CharacterData.GetMaxLevel(assetId);
            if (label_level > max_level)
            {
                label_level = max_level;
            }
        }
		labelGroup.SetCharacter(assetId, label_level, isHero, hDto);
		Vector3 loc = labelGroup.transform.parent.localPosition;
		loc.y = yOffset - labelGroup.GetClippingSize().y * 0.5f;
		labelGroup.transform.parent.localPosition = loc;
		yOffset -= labelGroup.GetVisibleContentHeight();		
		yOffset -= lineHeight;
		
		// Image
		mainImgae.SetImage(assetId, level, UIInfo_PropImg.ImageMode.IM_IMAGE);
		
		// Spell
		CharacterProperties props = GameData.Instance.data.CharacterData.GetProperties(assetId);
		// Uses the display level, which is at least 1 by this point, as the index into levelProps.
		CharacterLevelProperties level_props = props.levelProps[level];
		SetSpellDesc(level_props.spellId);


        // The skill shortcut appears only outside upgrade mode, for a hero the player owns, and
        // only when the map being viewed is the user's own.
        if (!mIsUpgradeInfo && 
            isHero &&
            heroSkillButton != null && hDto != null &&
            Player.Instance.UserState.Dto.Id == Player.Instance.MapState.Dto.Id)
        {
            heroThroneBuilding = World.Instance.GetHeroThrone(assetId);
            if (heroThroneBuilding != null)
            {
                // move to the position the show desc text will be show.
                loc = heroSkillButton.gameObject.transform.localPosition;
                // The button takes the yOffset slot below the labels.
                loc.y = yOffset;
                heroSkillButton.gameObject.transform.localPosition = loc;
                heroSkillButton.gameObject.SetActive(true);

                UIUnitDeployedIcon unit_deployed_icon = heroSkillButton.gameObject.transform.GetComponentInChildren<UIUnitDeployedIcon>();
                // The hero's spell id string is parsed into eSpellId, and Enum.Parse throws if it
                // names no member.
                unit_deployed_icon.SetSkill((eSpellId)System.Enum.Parse(typeof(eSpellId), hDto.SpellId), 0, 1);
                heroSkillButton.SetText(GameData.Instance.data.Localization.Get("MSG_NAME_" + hDto.SpellId), 350f);
            }
            
        }

        if (mIsUpgradeInfo && this.upgradeGroup != null)
        {
            this.upgradeGroup.gameObject.SetActive(true);
        }
	}

	public void SetSpell(eSpellId spellId)
	{
		DisableAll();

        // For NULL the popup stays fully hidden after DisableAll.
        if (spellId == eSpellId.NULL)
            return;

        eEntityAssetId owner_entityAssetID = eEntityAssetId.CBS_NULL;
        // The spell is looked up at level 1. A positive result marks it as a hero skill and fills
        // owner_entityAssetID with the owning hero.
        bool isOwnerHERO = HeroHelper.IsHeroSkill(spellId, 1, ref owner_entityAssetID, GameData.Instance.data) > 0;
		
		
		// Level
		string	id_str = spellId.ToString();
		int level = 0;
        bool IsNotUnlockedHeroSkill = false;
        if (!isOwnerHERO)
        {
            ResearchStateDto ResearchState = Player.Instance.MapState.Dto.Inventory.ResearchState;
            if (ResearchState.SpellLevel.ContainsKey(id_str))
                level = Player.Instance.MapState.Dto.Inventory.ResearchState.SpellLevel[id_str];
        }
        else
        {
            HeroDto hDto = HeroHelper.GetHero(Player.Instance.MapState.Dto.Inventory, owner_entityAssetID);
            if (hDto != null)
            {
                // A level of 0 here marks the skill as not unlocked. That flag goes to the label
                // group, while the title still shows level 1 below.
                level = HeroHelper.GetSkillLevel(spellId, owner_entityAssetID, hDto.Level, GameData.Instance.data);
                if (level == 0)
                    IsNotUnlockedHeroSkill = true;
            }
        }
        
        if (level == 0)   // maybe no research data because during tutorial.
            level = 1;

		SetTitle(id_str, level);
		SetDesc(id_str);
		
		// Bar
		progressBarGroup.SetSpell(spellId, level);
		yOffset = progressBarGroup.transform.parent.localPosition.y + progressBarGroup.GetClippingSize().y * 0.5f;
		yOffset -= progressBarGroup.GetVisibleContentHeight();	
		yOffset -= lineHeight;

		// Label
        int label_level = level;
        if (mIsUpgradeInfo)
        {
            label_level = level + 1;

            int max_level = GameData.Instance.data.SpellData.GetMaxLevel(spellId);
            if (label_level > max_level)
            {
                label_level = max_level;
            }
        }
		labelGroup.SetSpell(spellId, label_level, IsNotUnlockedHeroSkill);
		if (autoAdjustPositionY)
		{
			Vector3 loc = labelGroup.transform.parent.localPosition;
			loc.y = yOffset - labelGroup.GetClippingSize().y * 0.5f;
			labelGroup.transform.parent.localPosition = loc;
			yOffset -= labelGroup.GetVisibleContentHeight();
			yOffset -= lineHeight;
		}
		
		// Image
        mainImgae.SetImage(spellId, level, isOwnerHERO ? UIInfo_PropImg.ImageMode.IM_SKILL : UIInfo_PropImg.ImageMode.IM_SPELL);


        if (mIsUpgradeInfo && this.upgradeGroup != null)
        {
            this.upgradeGroup.gameObject.SetActive(true);
        }

	}

	/// <summary>
	/// Relics have no bar or label group. Their text goes in the spell description area at a fixed
	/// yOffset, and the title has no level.
	/// </summary>
	public void SetRelic(eRelicId relicId, exAtlas atlas, string iconName)
	{
		DisableAll();
	
		string	id_str = relicId.ToString();
		SetTitle(id_str, 0);


		// Bar : We don't show bar with relic, but we will use desc area as like spell's desc area
		yOffset = 400f;

		// Label
		Localization localization = GameData.Instance.data.Localization;
		// Enum.Parse throws ArgumentException if no MSG_DESC_ key exists for this relic.
		string label_str = localization.Get((eLocalizationId)System.Enum.Parse(typeof(eLocalizationId), "MSG_DESC_" + id_str));
		SetSpellDesc(label_str);
		
		// Image
		mainImgae.SetImage(atlas, iconName);
	}

	private void SetTitle(string id_str, int level)
	{
		Localization localization = GameData.Instance.data.Localization;

        // In upgrade mode the title shows the next level, so level 3 shows the upgrade title with
        // 4. The name is not used.
        if (mIsUpgradeInfo)
        {
            string str = string.Format(localization.Get(eLocalizationId.MSG_GEN_POPUP_UPGRADE_TITLE), level + 1);
            titleText.gameObject.GetComponent<UITextMeshShadow>().SetText(str);
            return;
        }

		string title_str = localization.Get((eLocalizationId)System.Enum.Parse(typeof(eLocalizationId), "MSG_NAME_" + id_str));
		string level_str = string.Empty;
		if (level > 0)
		{
			level_str = string.Format(localization.Get(eLocalizationId.MSG_GEN_LEVEL_NUM), level);
		}

		// When level is 0, level_str is empty and the title ends with a trailing space.
		titleText.gameObject.GetComponent<UITextMeshShadow>().SetText(title_str + " " + level_str);
	}

	private void SetDesc(string id_str)
	{
        // Upgrade mode returns before activation, so descText stays hidden from DisableAll.
        if (mIsUpgradeInfo)
            return;

		descText.gameObject.SetActive(true);
		
		Localization localization = GameData.Instance.data.Localization;
		string desc_str = localization.Get((eLocalizationId)System.Enum.Parse(typeof(eLocalizationId), "MSG_DESC_" + id_str));
		descText.SetText(desc_str);
	}
	
	private void SetSpellDesc(eSpellId spellId)
	{
		// Returns in upgrade mode, so the spell panel stays hidden there. Matching text is placed
		// at yOffset and wrapped at width 750.
		if (spellDescText == null || mIsUpgradeInfo)
			return;

		SpellProperties props = GameData.Instance.data.SpellData.GetProperties(spellId);
		// Only spells whose effect type is MSG_NAME_SET_SPECIAL get a text. For other spells, and
		// for buildings without one (NULL has no properties), the panel stays hidden.
		if (props != null && props.effectTypeName == eLocalizationId.MSG_NAME_SET_SPECIAL)
		{
			spellDescText.transform.parent.gameObject.SetActive(true);
			Vector3 loc = spellDescText.transform.parent.localPosition;
			loc.y = yOffset;
			spellDescText.transform.parent.localPosition = loc;
			
			Localization localization = GameData.Instance.data.Localization;
			string str = localization.Get(props.name) + ": ";
			str += localization.Get((eLocalizationId)System.Enum.Parse(typeof(eLocalizationId), "MSG_DESC_" + spellId.ToString()));
			spellDescText.SetText(str, 750f, null);
		}
	}

	/// <summary>
	/// Builds a heading line followed by each influencing spell's name on its own line. An empty
	/// list leaves the panel hidden.
	/// </summary>
	private void SetSpellDesc(List<eSpellId> spell_list)
	{
		if (spellDescText == null || mIsUpgradeInfo)
			return;

		if (spell_list.Count == 0)
			return;


		Vector3 loc = spellDescText.transform.parent.localPosition;
		loc.y = yOffset;
		spellDescText.transform.parent.localPosition = loc;

		spellDescText.transform.parent.gameObject.SetActive(true);

		Localization localization = GameData.Instance.data.Localization;
		string str = localization.Get(eLocalizationId.MSG_GEN_AOF_ITEM_GAIN_EFFECT) + "\n";

		foreach (eSpellId spellId in spell_list)
		{
			SpellProperties props = GameData.Instance.data.SpellData.GetProperties(spellId);
			
			// props is used without a null check here, unlike the single-spell overload.
			str += localization.Get(props.name);
			str += "\n";
		}

		spellDescText.SetText(str, -1f, null);

	}
	/// <summary>
	/// Unlike the other overloads, this one does not check mIsUpgradeInfo.
	/// </summary>
	private void SetSpellDesc(string desc_str)
	{
		if (spellDescText == null)
			return;
		
		Vector3 loc = spellDescText.transform.parent.localPosition;
		loc.y = yOffset;
		spellDescText.transform.parent.localPosition = loc;
		
		spellDescText.transform.parent.gameObject.SetActive(true);
			
		spellDescText.SetText(desc_str, 750f, null);
	}

	/// <summary>
	/// Resets the popup before refilling. It hides every section, sets back button visibility from
	/// previousPanel, and drops the stored hero throne.
	/// </summary>
	private void DisableAll()
	{
		descText.gameObject.SetActive(false);
		
		if (spellDescText != null)
		{
			spellDescText.transform.parent.gameObject.SetActive(false);
		}

		progressBarGroup.transform.parent.gameObject.SetActive(false);
		labelGroup.transform.parent.gameObject.SetActive(false);

        if(imgGroup != null)
        {
            imgGroup.SetActive(false);
        }

        if (upgradeGroup != null)
        {
            upgradeGroup.gameObject.SetActive(false);
        }

		// back button
		if (backButton != null)
		{
			if (previousPanel != null)
			{
				backButton.gameObject.SetActive(true);
			}
			else
			{
				backButton.gameObject.SetActive(false);
			}
		}


        if (heroSkillButton != null)
        {
            heroSkillButton.gameObject.SetActive(false);
            heroThroneBuilding = null;
        }
    }

    /// <summary>
    /// Close runs first, then previousPanel is cleared. If no throne was stored, nothing else
    /// opens.
    /// </summary>
    public void OnHeroSkillClick(UIButton sender)
    {
        Close();

        // Go to Skill page.
        previousPanel = null;
        if (heroThroneBuilding == null)
            return;

        if (UIMain.Instance != null)
        {
            UIMain.Instance.OpenHeroSkillPanel(heroThroneBuilding);
            UIMain.Instance.heroThrone.previousButton.SetActive(true);
        }
    }

	public void OnCloseClick(UIButton sender)
	{
		Close();

		if (UIMain.Instance != null)
		{
			UIMain.Instance.CloseInfo(false);
		}

		// Unlock the Map.
		if (InputManager.Instance.modeCamera.locked)
		{
			InputManager.Instance.SetUIModalLock(false);
		}

		previousPanel = null;
	}

	public void OnBackClick(UIButton sender)
	{
		// In the upgrade-info flow the back button returns to this popup's upgrade view of
		// upgradeGroup.currentCharacterId rather than closing.
		if (upgradeGroup != null && backToInfoSelf)
		{
			isUpgradeInfo = true;
			SetCharacter(upgradeGroup.currentCharacterId);
			backToInfoSelf = false;
		}
		else
		{
			Close();

			if (UIMain.Instance != null)
			{
				UIMain.Instance.CloseInfo(true);
			}

			if (TutorialController.Instance != null)
			{
				TutorialController.Instance.OnInfoClosed();
			}
		}
	}

	public void Close()
	{
		// Clears the back-to-self flag so a later back click closes normally, then hides this
		// popup and reactivates the main UI.
		backToInfoSelf = false;
		gameObject.SetActive(false);

		if (UIMain.Instance != null)
		{
			UIMain.Instance.gameObject.SetActive(true);
		}
	}
}
