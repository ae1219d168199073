/*
 * Guides the player through picking the second PvE map and attacking it, and grants a hero along
 * the way. Initialize prepares the HUD and darkfield and enters the talk step; a darkfield click
 * then advances to ShowRaidButton, which limits the attack selection to one map and waits for that
 * screen to open. OpenPVE and OnNodeSelect lead on to PointAtAttackButton, and the attack click
 * advances the shared tutorial. Each UI handler unsubscribes itself when it fires, and OnRelease
 * restores the attack-selection screen that OpenPVE stripped down.
 */
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class AttackPVE02 : TutorialStep
{
	private enum eStep
	{
		FefalasTalk01,
		ShowRaidButton,
		PointAtAttackButton,
		Complete,
	}
	
	private eStep InternalStep;
	
	public AttackPVE02()
	{
		Step = eTutorialStep.AttackPVE02;
		
		InternalStep = eStep.FefalasTalk01;
	}

	public override void Initialize()
	{
		TutorialController.Instance.ClearUIExceptDarkfield();
		UIMain.Instance.SetHudVisibility(false);
		
		// Only the three resource bars come back while the rest of the HUD stays hidden; the
		// add-crystal button is kept off.
		UIMain.Instance.pbGoldDust.gameObject.SetActive(true);
		UIMain.Instance.pbEssence.gameObject.SetActive(true);
		UIMain.Instance.pbCrystal.gameObject.SetActive(true);
		UIMain.Instance.btnAddCrystal.gameObject.SetActive(false);
		
		TutorialController.Instance.Darkfield.SetActive(true);
		// This click handler moves the talk step on to ShowRaidButton; OnRelease removes it.
		TutorialController.Instance.Darkfield.evClick += OnClick;
		
		InputManager.Instance.SetVisitMode();
		
		int premiumTroopIndex = eEntityAssetId.CBS_CHAR_T3_CHAMPION - eEntityAssetIdEnums.CharactersFirst;
		// The count is overwritten, so the premium (tier 3) troop stock is always 25 at this point.
		Player.Instance.UserState.Dto.Inventory.Troops[premiumTroopIndex] = 25;
		
		OnNext();
	}
	
	void OnClick(System.Object sender)
	{
		Next();
	}
	
	void FefalasTalk01()
	{
        MasterAudio.TriggerPlaylistClip("Bgm_EnemyTalk", true);
        MasterAudio.PlaySound(MasterAudio.SoundType.TUT_AvatarUrgent);
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk, true);
		string text = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP41_00);
		TutorialController.Instance.BubbleLeft.Set(text, true);

		TutorialController.Instance.Darkfield.SetActive(true);
	}
	
	void ShowRaidButton()
	{
		TutorialController.Instance.ClearUIExceptDarkfield();
		// Hiding the darkfield here also stops its click handler from firing further Next calls.
		TutorialController.Instance.Darkfield.gameObject.SetActive(false);
		UIMain.Instance.btnAttack.gameObject.SetActive(true);
		TutorialController.Instance.PointArrowDownAt(UIMain.Instance.btnAttack.GetComponent<exSprite>(), false);
		
		
		UIAttackSelection uIAtSel = GUIController.Instance.AttackSelection.GetComponent<UIAttackSelection>();
		// Limits the selection screen to the second PvE map; OnRelease resets this to LBS_NULL.
		uIAtSel.tutorialMapFilter = eMapId.LBS_NPC_PVE_002;
		// OpenPVE runs when the selection screen is shown and removes itself, so the screen is
		// stripped down only the first time it appears.
		uIAtSel.OnShowNotify += OpenPVE;
	}
	
	void OpenPVE()
	{
		UIAttackSelection uIAtSel = GUIController.Instance.AttackSelection.GetComponent<UIAttackSelection>();
		uIAtSel.OnShowNotify -= OpenPVE;
		
		TutorialController.Instance.TutProgress.gameObject.SetActive(false);
		
		uIAtSel.btnCancel.gameObject.SetActive(false);
		uIAtSel.btnRating.gameObject.SetActive(false);
		uIAtSel.dailyNodeHighlight.SetActive(false);
		uIAtSel.rankingText.SetActive(false);
		
		uIAtSel.SetVisibleModeButtons (false);
		
		UIButtonPVEMapNode	node = uIAtSel.GetMapNode(eMapId.LBS_NPC_PVE_002);	
		// Selecting this node moves on to PointAtAttackButton.
		node.evClick += OnNodeSelect;
		
		// Points at whichever of the node's two visuals, cave or pit, is active.
		if (node.Cave.activeSelf)
			TutorialController.Instance.PointArrowDownAt(node.Cave.GetComponent<exSprite>(), false);
		else
			TutorialController.Instance.PointArrowDownAt(node.Pit.GetComponent<exSprite>(), false);
	}
	
	void OnNodeSelect(UIButton sender)
	{
		sender.evClick -= OnNodeSelect;
		Next();
	}
	
	void PointAtAttackButton()
	{
		UIAttackSelection uIAtSel = GUIController.Instance.AttackSelection.GetComponent<UIAttackSelection>();
		UIButtonPVEMapNode	node = uIAtSel.GetMapNode(eMapId.LBS_NPC_PVE_002);	
		node.AttackButton.evClick += OnAttack;
		TutorialController.Instance.PointArrowDownAt(node.AttackButton.GetComponent<exSpriteBorder>());
		
		// Grants the hero at level 20 with that level's full health and its first skill, then sets
		// its troop entry to one, all before the attack is launched.
		HeroDto heroDto= HeroHelper.CreateHero(Player.Instance.UserState.Dto.Inventory, eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN, GameData.Instance.data.CharacterData);
		heroDto.Level = 20;
		CharacterLevelProperties charLvProps = GameData.Instance.data.CharacterData.GetLevelProperties(eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN, 20);
		heroDto.Health = charLvProps.healthPoints;
		HeroHelper.EquipSkill(Player.Instance.UserState.Dto.Inventory, heroDto, eSpellId.SPB_SKILL01_RANGER_QUEEN, GameData.Instance.data);
		
		InventoryCommon.SetTroop (Player.Instance.UserState.Dto.Inventory.Troops, eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN, 1);
	}
	
	void OnAttack(UIButton sender)
	{
		sender.evClick -= OnAttack;
		// Next moves to Complete, which OnNext has no case for, so no further step runs; Completed
		// still returns false.
		TutorialController.Instance.AdvanceTutorialLocal();
		Next();
	}
	
	private void Next()
	{
		this.InternalStep = (eStep)((int)this.InternalStep + 1);
		this.OnNext();
	}
	
	private void OnNext()
	{
		switch(this.InternalStep)
		{
		case eStep.FefalasTalk01:
			FefalasTalk01();
			break;
			
		case eStep.ShowRaidButton:
			ShowRaidButton();
			break;
			
		case eStep.PointAtAttackButton:
			PointAtAttackButton();
			break;
		}
	}
	
	public override void OnRelease()
	{
		TutorialController.Instance.Darkfield.evClick -= OnClick;
		UIMain.Instance.SetHudVisibility(true);
		TutorialController.Instance.ClearUIExceptDarkfield();
		InputManager.Instance.SetGamePlayMode();
		
		UIAttackSelection uIAtSel = GUIController.Instance.AttackSelection.GetComponent<UIAttackSelection>();
		// Undoes the changes made in ShowRaidButton and OpenPVE so the selection screen behaves
		// normally outside the tutorial.
		uIAtSel.tutorialMapFilter = eMapId.LBS_NULL;
		uIAtSel.btnCancel.gameObject.SetActive(true);
		uIAtSel.SetVisibleModeButtons (true);
		uIAtSel.btnRating.gameObject.SetActive(true);
		uIAtSel.dailyNodeHighlight.SetActive(true);
		uIAtSel.rankingText.SetActive(true);
	}
	
	public override bool Completed()
	{
		return false;
	}
	
}
