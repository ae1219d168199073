/*
 * Runs a tutorial step that stages an enemy incursion and then sends the player into the first
 * scripted PvE battle. Initialize hides the HUD, switches input to visit mode, looks up the army
 * fort and enters the first internal step, which shows the speech bubble and arms spawning. Update
 * then spawns five sorcerers one at a time, and after the fifth, Next moves on to
 * ShowAttackButton, whose raid button starts the battle. InternalStep only changes through Next,
 * which calls OnNext to run the step it lands on.
 */
using TelreVo.Ninja.Game.Shared;
using TelreVo.Math;

public class AttackPVE01 : TutorialStep
{
	private enum eStep
	{
		FefalasTalk01,
		ShowAttackButton,
		Complete,
	}
	
	/// <summary>
	/// Advanced one enum value at a time by Next; Completed reports true only once this reaches
	/// Complete.
	/// </summary>
	private eStep InternalStep;
	
	public AttackPVE01()
	{
		Step = eTutorialStep.AttackPVE01;

		InternalStep = eStep.FefalasTalk01;
	}

	public override void Initialize()
	{
		UniversalLogger.LogInfo("Attack pve01 init");
		TutorialController.Instance.ClearUIExceptDarkfield();
		UIMain.Instance.SetHudVisibility(false);
		InputManager.Instance.SetVisitMode();

		// The fort is kept for Update, which hands it to each spawned sorcerer's patrol behaviour.
		armyFort = World.Instance.Buildings.Find (e => e.assetId == eEntityAssetId.BBS_ARMY_FORT);
		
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
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyFefalas_Talk, false);
		string text = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP12_00);
		TutorialController.Instance.BubbleLeft.Set(text, true);
		
		// Arms Update, so the sorcerers appear while the speech bubble is on screen.
		this.beginSpawn = true;
	}
	
	void FefalasTalk02()
	{
		TutorialController.Instance.Darkfield.SetActive(false);
		
		this.beginSpawn = true;
	}
	
	void ShowAttackButton()
	{
		float	height = TutorialController.Instance.Raid.GetComponent<exSpriteBorder>().height;
		UnityEngine.Vector3 raidPos = TutorialController.Instance.Raid.transform.localPosition;
		
        var bubble = TutorialController.Instance.BubbleLeft.Bubble;
        // Grows the bubble by 1.2 button heights to make room for the raid button inside it.
        bubble.height += height * 1.2f;
		
		// Places the button in the added space: with a height of 40 and a bubble of 100, the
		// bubble becomes 148 and the button's y is -(148 - 20 - 8) = -120.
		raidPos.y = -(bubble.height - height / 2.0f - height * 0.2f);
		TutorialController.Instance.Raid.transform.localPosition = raidPos;
		TutorialController.Instance.Raid.gameObject.SetActive(true);
		TutorialController.Instance.Raid.evClick += BeginRaid;
	}
	
	void BeginRaid(object source)
	{
        TutorialController.Instance.AdvanceTutorialLocal();
        // Troops is indexed by the offset from the first character asset id, and the gladiator
        // stock is set to exactly five before the battle map loads.
        int troopCountIndex = eEntityAssetId.CBS_CHAR_T1_GLADIATOR - eEntityAssetIdEnums.CharactersFirst;
        Player.Instance.UserState.Dto.Inventory.Troops[troopCountIndex] = 5;
        GameStateManager.Instance.LoadPvETransition("Battle", false, eMapId.LBS_NPC_PVE_001, eMapModeId.LMT_NORMAL);
	}
	
	public override void Update(float deltaT)
	{
		if (false == beginSpawn)
			return;
		
		// spawnInterval starts at zero, so the first sorcerer appears on the first Update after
		// the talk; later ones follow after 0.05 s, with at most one per call.
		spawnInterval -= deltaT;
		if (spawnInterval <= 0)
		{
			UnityEngine.Vector3 spawn_grid = Isometric.GridToWorld(24f, 15f);
			
			var pin = World.Instance.CreateCharacterEntity(eEntityAssetId.CBS_CHAR_T2_SORCERER, spawn_grid,
								Player.Instance.UserState.Dto.Id, 3);
			
			pin.SetBehaviour(TelreVo.EntityBehaviours.CreatePatrolInArmyFort(pin, armyFort));
			MasterAudio.PlaySound(GameData.Instance.sfxResource.Get( eEntityAssetId.CBS_CHAR_T2_SORCERER, SFXResource.eEvent.UnitDeploy  ) , spawn_grid);
			
			spawnCounter++;
			spawnInterval = 0.05f;
		}
		
		// Once five have spawned, Next moves on to ShowAttackButton and spawning stops, so this
		// block runs only once.
		if (spawnCounter == 5)
		{
			Next ();
			beginSpawn = false;
		}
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
			this.FefalasTalk01();
			break;
			
		case eStep.ShowAttackButton:
			this.ShowAttackButton();
			break;
		}
	}
	
	public override void OnRelease()
	{
		TutorialController.Instance.Darkfield.evClick -= OnClick;
		UIMain.Instance.SetHudVisibility(true);
		TutorialController.Instance.ClearUIExceptDarkfield();
		InputManager.Instance.SetGamePlayMode();
		TutorialController.Instance.AdvanceTutorialLocal();
	}
	
	public override bool Completed()
	{
		return (this.InternalStep == eStep.Complete);
	}
	
    bool beginSpawn;
    int spawnCounter;
    float spawnInterval;
    BuildingEntity armyFort;
}
