/*
 * Shows the name, unlock time and unlock cost of one character or one spell, and starts its
 * purchase. SetCharacter or SetSpell picks the mode, clears the other mode's fields and calls
 * Refresh, so exactly one of characterId or spellId is set afterwards. Refresh fills the labels,
 * tints the button by resource state and, for heroes, fills a relic panel. Pressing OK asks the
 * purchaser to check the cost; on success the click is passed back to the matching research lab
 * panel and the info view closes.
 */
using System;
using UnityEngine;

using TelreVo.Ninja.Game.Shared;

using TelreVo.Ninja.GameData;


public class UIInfo_Upgrade : UIEntity {
	public override string
		debugName() {
		return "UIUpgrade";
	}
	
	public UIButton	btnOK;
	public UITextMeshShadow textName;
	public UITextMeshShadow textTime;

	private CharacterRequireProperties	characterReqProp; // Current character Requirements. Null means this info panel is for Spell.
	/// <summary>
	/// Returns CBS_NULL while a spell is shown, because SetSpell resets characterId.
	/// </summary>
	public eEntityAssetId currentCharacterId { get { return characterId; } }
	
	private SpellRequireProperties		spellReqProp; // Current spell Requirements. Null means this info panel is for Characters.

	private string						requirementDescStr; // why require/disable to open this upgrade info page, string

	public UITextMeshShadow requirementDesc;
	public exSpriteBorder buttonBg;
	public UIResourceLabel	resourceCost;
    private UIResourceLabel.State   resourceState;

	public UIHeroPortal_RelicPanel  relicPanel;

	private eEntityAssetId		characterId;
	private eSpellId			spellId;
	private UIButton			clickedButton;

	public override void Start() {
		base.Start();
		
		btnOK.evClick += OnOKClick;
	}
	
	/// <summary>
	/// req_str is kept but is only displayed, or logged on OK, when res_state is s_Disable.
	/// </summary>
	public void SetCharacter(
		eEntityAssetId charId, CharacterRequireProperties char_req_prop, UIResourceLabel.State res_state,
		string req_str, UIButton clicked_btn
	) {
		characterId 				= charId;
		characterReqProp 			= char_req_prop;
        resourceState				= res_state;
		clickedButton				= clicked_btn;

		spellId 					= eSpellId.SPB_NULL;
		spellReqProp 				= null;

		requirementDescStr			= req_str;

		Refresh();
	}

	public void SetSpell(
		eSpellId spellId, SpellRequireProperties spell_req_porp, UIResourceLabel.State res_state,
		string req_str, UIButton clicked_btn
	) {
		// Must be cleared: Refresh and OnOKClick_Finish test characterId before spellId, so a
		// leftover character id would hide the spell.
		characterId 				= eEntityAssetId.CBS_NULL;
		characterReqProp 			= null;
		this.spellId 				= spellId;
		spellReqProp 				= spell_req_porp;
        resourceState				= res_state;
		clickedButton				= clicked_btn;

		requirementDescStr			= req_str;

		Refresh();
	}

	public void Refresh() {
		Localization loclzn	= GameData.Instance.data.Localization;
        
        // Hidden first so a relic panel from an earlier hero does not stay visible for a spell or
        // non-hero; only the hero branch turns it back on.
        relicPanel.transform.parent.gameObject.SetActive(false);

        if (characterId != eEntityAssetId.CBS_NULL) { // Character
			textName.SetText(loclzn.Get("MSG_NAME_" + characterId.ToString()));
			// unlockTimeSec is in seconds; TimeSpan turns it into a duration for formatting.
			textTime.SetText(StringUtils.FormatTimeString(TimeSpan.FromSeconds(characterReqProp.unlockTimeSec), string.Empty));
			resourceCost.Set(characterReqProp.unlockPayType, characterReqProp.unlockPayAmt, resourceState);
        
            if (characterId.IsHeroes()) {
                // A null clickedButton casts to null and skips the relic panel; a non-null button
                // of another type makes the cast throw.
                UIResearchLab_HeroPanel_Item heroButton = (UIResearchLab_HeroPanel_Item)clickedButton;
        
                if (heroButton != null) {

                    int level = heroButton.characterLevel; // Hero's Character Level
                    int maxLevel = GameData.Instance.data.CharacterData.GetMaxLevel(characterId);
                    // Clamps the looked-up level, e.g. level 12 with a max of 10 fetches the
                    // relics for level 10.
                    if (level > maxLevel) level = maxLevel;
        
                    relicPanel.transform.parent.gameObject.SetActive(true);
        
                    relicPanel.displayRelicCount = 5;

                    relicPanel.isEnhanceHero = true;

                    RelicCollectionProperties reliCollProps = GameData.Instance.data.HeroData.GetRelicCollectionPropertiesByReward(characterId, level);
                    relicPanel.SetRelics(reliCollProps);

                    // Every relic item found under this panel's hierarchy is registered with the
                    // relic panel before its Refresh.
                    UIHeroPortal_RelicItem[] relicItems = gameObject.GetComponentsInChildren<UIHeroPortal_RelicItem>();
                    foreach(var ritem in relicItems) {
                        relicPanel.ForceAddPanel(ritem.gameObject);
                    }
                    
                    relicPanel.Refresh(relicPanel.gameObject);
                }
            }
		} else if (spellId != eSpellId.SPB_NULL) { // Spell
			textName.SetText(loclzn.Get("MSG_NAME_" + spellId.ToString()));
			textTime.SetText(StringUtils.FormatTimeString(TimeSpan.FromSeconds(spellReqProp.unlockTimeSec), string.Empty));
			resourceCost.Set(spellReqProp.unlockPayType, spellReqProp.unlockPayAmt, resourceState);
		}

        // Button
        if (resourceState == UIResourceLabel.State.s_Normal) {
            // Only s_Normal keeps the button white; every other state, s_Disable included, tints
            // it red.
            buttonBg.color = Color.white;
		} else {
            buttonBg.color = new Color(1f, 0.137f, 0.1764f, 1f);
		}

        // Description for the Requirments 
		requirementDesc.SetSkinColor(UITextMeshShadow.SkinColor.Red);
		// The requirement text appears only for s_Disable; other non-normal states get a red
		// button with an empty description.
		if (resourceState == UIResourceLabel.State.s_Disable) {
			requirementDesc.SetText(requirementDescStr);
		} else {
			requirementDesc.SetText(string.Empty);
		}
	}
	
	public void OnOKClick(UIButton sender) {
		// A disabled state stops here, before any purchase check, and leaves the panel open.
		if (resourceState == UIResourceLabel.State.s_Disable) {
			// Not meet level requirements
			UIStatic.Instance.logger.LogError(requirementDescStr);
			return;
		}
		
		// The only purpose is to use the money of the character/spell to use.
		if (characterReqProp != null) {
			// The purchaser reports back through OnOKClick_Finish with a success flag. If neither
			// requirement set is present, OK does nothing.
			UIMain.Instance.purchaser.Check(characterReqProp.unlockPayType, characterReqProp.unlockPayAmt, OnOKClick_Finish); 
			// we still need to pay resource to unlock them.
			// And we shouldn't check again when updating character, because we have already checked when entering upgrade page  (UIResearchLab_HeroPanel_Item)
		} else if (spellReqProp != null) {  
			UIMain.Instance.purchaser.Check(spellReqProp.unlockPayType, spellReqProp.unlockPayAmt, OnOKClick_Finish); // see above
		}
	}

	public void OnOKClick_Finish(bool isSuccess) {
		// A failed check leaves the panel open and the selection unchanged.
		if (isSuccess == false) {
			return;
		}

        UIResearchLab modelView = UIMain.Instance.researchLab;

        // Character is higher priority
        if (characterId != eEntityAssetId.CBS_NULL) { // Character
            if (characterId.IsHeroes()) {
                // The originally clicked button is handed back so the hero or character panel
                // knows which item to act on.
                modelView.main.heroPanel.OnCharClick_OK(clickedButton);
            } else {
                modelView.main.charPanel.OnCharClick_OK(clickedButton);
            }
       
        } else if (spellId != eSpellId.SPB_NULL) { // Spell
            modelView.main.spellPanel.OnSpellClick_OK(clickedButton);
        }
        
        // Closed only after the click is forwarded, and only on success.
        UIMain.Instance.CloseInfo(true);
	}
}
