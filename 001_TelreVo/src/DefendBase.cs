/*
 * Scripts a tutorial sequence in which scripted enemies attack the rock hurler building and a
 * ranger queen hero arrives to defend. InternalStep walks the eStep values in declared order: Next
 * increments it and OnNext runs the handler for the new value. Darkfield clicks, the first damage
 * to the rock hurler and the fourth enemy death each trigger Next. Update does the timed work: it
 * launches enemies only while beginLaunch is set and the step is IncomingEnemies, and it spawns
 * the hero once in FefalasCome. Initialize pushes a TutorialGameState that OnRelease pops, and
 * FefalasShow pushes a PauseGameState that FefalasCome pops.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class DefendBase : TutorialStep
{
	private enum eStep {
		IncomingEnemies,
		FefalaseShow,
		FefalasCome,
		FefalasTalk01,
		FefalasTalk02,
		Complete
	}
	/// <summary>
	/// Current phase; starts at IncomingEnemies and only moves forward through Next.
	/// </summary>
	private eStep InternalStep;
	
	/// <summary>
	/// Gate for Update's spawning, set by IncomingEnemies and FefalasCome. It is cleared after the
	/// last enemy and after the hero spawn, so each launch runs only once.
	/// </summary>
	private bool beginLaunch;
	private int launchCount;
	/// <summary>
	/// Seconds until the next enemy launch; it starts at 0, so the first enemy appears on the first
	/// Update after launching begins.
	/// </summary>
	private float launchInterval;

	private BuildingEntity rockHurler;
	/// <summary>
	/// Counts destroyed enemies; the fourth death advances the step.
	/// </summary>
	private int deadEnemyCount;	// characters

	private CharacterEntity fefalas;

	public DefendBase() : base()
	{
		this.Step = eTutorialStep.DefendBase;
		this.InternalStep = eStep.IncomingEnemies;
		this.launchCount = 0;
		this.deadEnemyCount = 0;
		this.beginLaunch = false;
	}

	public override void Initialize() {
		TutorialController.Instance.ClearUIExceptDarkfield();	// Make sure the name is gone
		UIMain.Instance.SetHudVisibility(false);
		
		// The darkfield stays hidden during the attack, so clicks cannot advance the step until
		// FefalasShow shows it again.
		TutorialController.Instance.Darkfield.SetActive(false);
		TutorialController.Instance.Darkfield.evClick += OnClick;
		
		InputManager.Instance.SetVisitMode();	// Disables MultiTap
		InputGame_MoveEntity move = (InputManager.Instance.modeGame.currMode as InputGame_MoveEntity);	// Disables MultiTouch
		if (null != move) { move.locked = true; }
		
		// Takes the first rock hurler in the world; later steps use it without a null check, so
		// the scene must contain one.
		rockHurler = World.Instance.Buildings.Find((e) => e.assetId == eEntityAssetId.BBS_ROCK_HURLER);

		// Runs IncomingEnemies straight away, since InternalStep starts there.
		OnNext ();

		GameStateManager.Instance.Push(new TutorialGameState());
	}
	
	void OnClick(object sender) {
		Next ();
	}

	public override void Update(float dt) {
		if (!this.beginLaunch) {
			return;
		}

		if (eStep.IncomingEnemies == InternalStep) {	// Launch Lizardmen
			this.launchInterval -= dt;
			if (this.launchInterval <= 0) {
				const float LAUNCH_POS_X = 22;
				const float LAUNCH_POS_Z = 30;
				
				Vector3 InitialPosition = Isometric.GridToWorld(LAUNCH_POS_X, LAUNCH_POS_Z);
				CharacterEntity enemy = null;
				
				this.launchCount++;
				// Launches 1 to 3 are lizardmen and launch 4 is the alligator king, after which
				// beginLaunch is cleared. Exactly four enemies are created, matching the count
				// checked in OnCharacterDead.
				if (this.launchCount < 4) {
					enemy = World.Instance.CreateCharacterEntity(eEntityAssetId.CBS_CHAR_NPC_ENEMY_LIZARDMAN, InitialPosition, "tutNPC", 1);
					enemy.SetBehaviour(EntityBehaviours.CreateTutorialEnemyAttack(enemy, rockHurler));
					MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.CBS_CHAR_NPC_ENEMY_LIZARDMAN, SFXResource.eEvent.UnitDeploy), InitialPosition);
					enemy.Notify.OnDestroyed += OnCharacterDead;
				} else {	// Alligaotr King
					enemy = World.Instance.CreateCharacterEntity(eEntityAssetId.CBS_CHAR_NPC_ENEMY_ALLIGATOR_KING, InitialPosition, "tutNPC", 1);
					enemy.SetBehaviour(EntityBehaviours.CreateTutorialEnemyAttack(enemy, rockHurler));
					MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.CBS_CHAR_NPC_ENEMY_ALLIGATOR_KING, SFXResource.eEvent.UnitDeploy), InitialPosition);
					World.Instance.MainCamera.Shake(50);
					enemy.Notify.OnDestroyed += OnCharacterDead;

					this.beginLaunch = false;
				}
				
				// Example: launches 1 and 2 are each followed by 0.5 s, and launch 3 by 1.0 s,
				// giving a longer pause before the king.
				this.launchInterval = 0.5f;
				if (3 == this.launchCount) {
					this.launchInterval *= 2;
				}
			}
		} else if (eStep.FefalasCome == InternalStep) {	// Launch Fefalas
			const float LAUNCH_POS_X = 18;
			const float LAUNCH_POS_Z = 10;
			Vector3 StartingPosition = Isometric.GridToWorld(LAUNCH_POS_X, LAUNCH_POS_Z);
			
			CharacterData Data = GameData.Instance.data.CharacterData;
			HeroDto RangerQueenFake = HeroHelper.CreateHero(Player.Instance.UserState.Dto.Inventory, eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN, Data);
			RangerQueenFake.Level = 20;
			HeroHelper.EquipSkill(Player.Instance.UserState.Dto.Inventory, RangerQueenFake, eSpellId.SPB_SKILL02_RANGER_QUEEN, GameData.Instance.data);
			fefalas = World.Instance.CreateCharacterEntity(eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN, 
							                               StartingPosition, 
							                               Player.Instance.UserState.Dto.Id, 
							                               20);
			fefalas.Health.SetMax();
			fefalas.SetBehaviour(EntityBehaviours.CharacterDefenseBehaviour(fefalas));
			
			this.beginLaunch = false;
		}
	}
	
	void OnCharacterDead(Entity e) {
		this.deadEnemyCount++;
		// Only the four launched enemies subscribe here, so this fires once all of them are
		// destroyed and advances one step from whatever step is current at that moment.
		if (this.deadEnemyCount == 4) {
			Next ();
		}
	}
	
	void IncomingEnemies() {
		MasterAudio.TriggerPlaylistClip("Bgm_EnemyAttack", true);
		TutorialController.Instance.ClearUIExceptDarkfield();
		
		// Arms the building's spell and targeting so it fights the incoming enemies.
		rockHurler.SetupActiveSpell();
		rockHurler.SetBehaviour(EntityBehaviours.AttackTargets(rockHurler));	// Basically staring a contest
		// The first hit on the rock hurler moves on to FefalasShow; OnRockHurlerDamage
		// unsubscribes itself, so only one hit counts.
		rockHurler.Notify.OnDamage += OnRockHurlerDamage;
		
		this.beginLaunch = true;	// Start launching enemies
	}
	
	void FefalasCome() {
		TutorialController.Instance.Darkfield.SetActive(false);
		TutorialController.Instance.ClearUIExceptDarkfield();

		// Things after this should be back to normal
		this.beginLaunch = true;	// Start launching Fefalas

        // Pops the PauseGameState pushed in FefalasShow, resuming play for the hero spawn.
        GameStateManager.Instance.Pop();
	}
	
	void FefalasTalk01() {
		MasterAudio.TriggerPlaylistClip("Bgm_AvatarWarn", true);
		MasterAudio.PlaySound(MasterAudio.SoundType.TUT_AvatarRelief);
		
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyRanger_Talk, true);
		{
			string bubble = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP10_00);
			TutorialController.Instance.BubbleLeft.Set(bubble, true);
		}
		
		TutorialController.Instance.Darkfield.SetActive(true);
	}
	
	void FefalasShow() {
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyFefalas_Talk, true);
		{
			string bubble = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP09_00);
			TutorialController.Instance.BubbleLeft.Set(bubble, true);
		}
		
		TutorialController.Instance.Darkfield.SetActive(true);

		// Pauses the world while the dialogue is shown; the next darkfield click leads to
		// FefalasCome, which pops this state.
		GameStateManager.Instance.Push(new PauseGameState());
	}
	
	void FefalasTalk02() {
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyFefalas_Talk, true);
		{
			string bubble = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP11_00);
			TutorialController.Instance.BubbleLeft.Set(bubble, true);
		}
	}
	
	void OnRockHurlerDamage(Entity target, Entity attacker, float hitpoints) {
		rockHurler.Notify.OnDamage -= OnRockHurlerDamage;
		Next();
	}
	
	void Next() {
		// Relies on eStep's declared order. Complete has no case in OnNext, so reaching it only
		// makes Completed return true.
		this.InternalStep = (eStep) ((int) this.InternalStep + 1);
		OnNext ();
	}
	
	void OnNext() {
		switch (this.InternalStep) {
		case eStep.IncomingEnemies:
			IncomingEnemies();
			break;
		case eStep.FefalaseShow:
			FefalasShow();
			break;
		case eStep.FefalasCome:
			FefalasCome();
			break;
		case eStep.FefalasTalk01:
			FefalasTalk01();
			break;
		case eStep.FefalasTalk02:
			FefalasTalk02();
			break;
		}
	}
	
	public override void OnRelease() {
		TutorialController.Instance.Darkfield.evClick -= OnClick;
		UIMain.Instance.SetHudVisibility(true);
		
		TutorialController.Instance.ClearUIExceptDarkfield();
		InputManager.Instance.SetGamePlayMode();
		InputGame_MoveEntity move = (InputManager.Instance.modeGame.currMode as InputGame_MoveEntity);	// Disables MultiTouch
		if (null != move) { move.locked = false; }

		TutorialController.Instance.AdvanceTutorial(null);

		HeroHelper.RemoveHero(Player.Instance.UserState.Dto.Inventory, eEntityAssetId.BBS_RANGER_QUEEN_THRONE, GameData.Instance.data);

        // Pops the TutorialGameState pushed in Initialize.
        GameStateManager.Instance.Pop();
	}
	
	public override bool Completed() {
		return InternalStep == eStep.Complete;
	}
}
