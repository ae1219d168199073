/*
 * Scripts a tutorial battle in which dialogue from the alligator and the ranger queen alternates
 * with three waves of enemies that attack buildings. Each wave waits until every enemy spawned in
 * it is destroyed. internalStep moves through eStep in declared order via Next and OnNext.
 * Darkfield clicks advance the dialogue steps, while Update, OnCharacterDead and
 * FefalasRemoveBuilding advance the spawn, wait and removal steps. Spawn sets per-wave targets and
 * counters that Update drains over time. Initialize pushes a TutorialGameState and switches the
 * world to PVP mode, and OnRelease pops that state first.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Math;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class EnemyThreat : TutorialStep
{
	enum eStep {
		Alligatortalkcock,
		Fefalastalkcock,
		PopulateBaseDefense,
		Alligatorcock1,
		SpawnWave1,
		Wait1,
		Alligatorcock2,
		SpawnWave2,
		Wait2,
		Alligatorcock3,
		SpawnWave3,
		Wait3,
		Fefalastalkcock2,
		RemoveBaseDefense,
		complete
	}
	private eStep internalStep;

	/// <summary>
	/// Seconds until the next spawn: 0.2 s before the first enemy of the first wave, then reset to
	/// 0.3 s after each spawn and carried across waves.
	/// </summary>
	private float spawnInterval= 200.0f / 1000;
	private int buildingSpawnIndex;
	/// <summary>
	/// Source of building data for PopulateBaseDefense; while it is null, Update treats the
	/// building count as zero.
	/// </summary>
	private TelreVo.Ninja.Game.ServiceModel.Dtos.PlayerDto sampleMap;

	/// <summary>
	/// Enemies still to spawn in the current wave, set by Spawn and decremented on each spawn.
	/// </summary>
	private int spawnTargetLizardMen;
	private int spawnTargetAlliKing;
	/// <summary>
	/// totalDead and totalSpawned are reset for each wave by Spawn; a wave ends when they are
	/// equal.
	/// </summary>
	private int totalDead;
	private int totalSpawned;

	/// <summary>
	/// Buildings that RemoveBaseDefense takes down, removed from the front one per Update.
	/// </summary>
	private List<BuildingEntity> spawnedBuildings;

	public EnemyThreat() : base() {
		this.Step = eTutorialStep.EnemyThreat;
		this.internalStep = eStep.Alligatortalkcock;
		this.spawnTargetLizardMen = 0;
		this.spawnTargetAlliKing = 0;
		this.spawnedBuildings = new List<BuildingEntity>();
	}

	public override void Initialize() {
		TutorialController.Instance.ClearUIExceptDarkfield();
		UIMain.Instance.SetHudVisibility(false);
		
		// Darkfield clicks drive the dialogue steps from the start.
		TutorialController.Instance.Darkfield.SetActive(true);
		TutorialController.Instance.Darkfield.evClick += OnClick;
		
		this.buildingSpawnIndex = 0;
		
		GameStateManager.Instance.Push(new TutorialGameState());
		World.Instance.mode = World.eMode.PVP;

		OnNext ();
	}

	void OnClick(UIButton sender) {
		Next ();
	}

	public override void OnRelease() {
        // Pops the TutorialGameState pushed in Initialize.
        GameStateManager.Instance.Pop();

		TutorialController.Instance.Darkfield.evClick -= OnClick;
		UIMain.Instance.SetHudVisibility(true);
		
		TutorialController.Instance.ClearUIExceptDarkfield();
		InputManager.Instance.SetGamePlayMode();
		
		TutorialController.Instance.AdvanceTutorial(null);
	}

	void Alligatortalkcock() {
		MasterAudio.TriggerPlaylistClip("Bgm_EnemyTalk", true);
		MasterAudio.PlaySound(MasterAudio.SoundType.TUT_EnemyTalk);
		
		TutorialController.Instance.RightPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_Alligator_Talk, true);
		{
			string bubble = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP34_00);
			TutorialController.Instance.BubbleRight.Set(bubble, true);
		}
		
		World.Instance.MainCamera.Shake(50);
	}

	public override void Update(float deltaT) {
		base.Update(deltaT);

		// Example: with sampleMap null the count is 0, so buildingSpawnIndex 0 is not below it and
		// no building spawning happens.
		int buildingDataCount = (null != this.sampleMap) ? this.sampleMap.World.Entities.Count : 0;
		
		if (this.internalStep == eStep.PopulateBaseDefense) {
			if (this.buildingSpawnIndex < buildingDataCount) {
				FefalasSpamBuildings(buildingDataCount);
			}
		} else if (this.internalStep == eStep.RemoveBaseDefense) {
			// Removes one building per frame; when the list is already empty, it advances straight
			// to complete.
			if (this.spawnedBuildings.Count > 0) {
				FefalasRemoveBuilding();
			} else {
				Next ();
			}
		}
		
		if (eStep.SpawnWave1 == this.internalStep || 
		    eStep.SpawnWave2 == this.internalStep || 
		    eStep.SpawnWave3 == this.internalStep) {
			// Both targets at zero means the wave has finished spawning. The step then moves on to
			// the matching Wait step, where OnNext does nothing and only deaths advance.
			if (0 == this.spawnTargetLizardMen && 0 == this.spawnTargetAlliKing) {
				Next();
			} else {
				// Example: wave 1 spawns 10 lizardmen, the first after 0.2 s and the rest about
				// 0.3 s apart, so all are out roughly 2.9 s after spawning starts.
				this.spawnInterval -= deltaT;
				if (this.spawnInterval < 0) {
					this.spawnInterval = 300.0f / 1000;

					// Lizardmen are spawned before any alligator king, so in wave 3 the single
					// king comes after all 30 lizardmen. Both appear at grid (22, 35), lizardmen
					// at level 5 and the king at level 15.
					if (this.spawnTargetLizardMen > 0) {
						Vector3 InitialPosition = Isometric.GridToWorld(22, 35);
						CharacterEntity enemy = World.Instance.CreateCharacterEntity(eEntityAssetId.CBS_CHAR_NPC_ENEMY_LIZARDMAN, InitialPosition, "tutNPC", 5);
						enemy.SetBehaviour(EntityBehaviours.CharacterAttackBuildingSequence(enemy));
						MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.CBS_CHAR_NPC_ENEMY_LIZARDMAN, SFXResource.eEvent.UnitDeploy), InitialPosition);
						enemy.Notify.OnDestroyed += OnCharacterDead;
						this.spawnTargetLizardMen--;
					} else if (this.spawnTargetAlliKing > 0) {
						Vector3 InitialPosition = Isometric.GridToWorld(22, 35);
						CharacterEntity enemy = World.Instance.CreateCharacterEntity(eEntityAssetId.CBS_CHAR_NPC_ENEMY_ALLIGATOR_KING, InitialPosition, "tutNPC", 15);
						enemy.SetBehaviour(EntityBehaviours.CharacterAttackBuildingSequence(enemy));
						MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.CBS_CHAR_NPC_ENEMY_ALLIGATOR_KING, SFXResource.eEvent.UnitDeploy), InitialPosition);
						World.Instance.MainCamera.Shake(50);
						enemy.Notify.OnDestroyed += OnCharacterDead;
						this.spawnTargetAlliKing--;
					}
				}
			}
		}
	}
	
	void OnCharacterDead(Entity e) {
		this.totalDead++;
		
		// Unsubscribes so a destroyed enemy cannot be counted again.
		e.Notify.OnDestroyed -= OnCharacterDead;
		
		// Because totalSpawned is set in full before spawning starts, this matches only after
		// every enemy in the wave has spawned and died. That moves the step from a Wait step to
		// the next dialogue step.
		if (this.totalDead == this.totalSpawned) {
			Next();
		}
	}
	
	void FefalasSpamBuildings(int buildingCount) {
	}
	
	void FefalasRemoveBuilding() {
		BuildingEntity removing = this.spawnedBuildings[0];
		this.spawnedBuildings.RemoveAt(0);
		
		// Plays the default death effect at the building's centre before destroying it.
		ObjectPool.Instance.SpawnObject(GameData.Instance.vfxResource.DefaultDie, removing.WorldCentre, null);
		World.Instance.DestroyBuilding(removing, false);
		
		// Advances from RemoveBaseDefense to complete as soon as the last building is gone.
		if (spawnedBuildings.Count == 0) {
			Next ();
		}
	}

	void Fefalastalkcock() {
		// Spawns a ranger queen only when none is in the world and otherwise keeps the existing
		// one. A new hero is built as in DefendBase: grid (18, 10), level 20, full health.
		if (World.Instance.Characters.Find(e => e.assetId == eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN)== null) {
			const float LAUNCH_POS_X = 18;
			const float LAUNCH_POS_Z = 10;
			Vector3 StartingPosition = Isometric.GridToWorld(LAUNCH_POS_X, LAUNCH_POS_Z);
			
			CharacterData Data = GameData.Instance.data.CharacterData;
			HeroDto RangerQueenFake = HeroHelper.CreateHero(Player.Instance.UserState.Dto.Inventory, eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN, Data);
			RangerQueenFake.Level = 20;
			HeroHelper.EquipSkill(Player.Instance.UserState.Dto.Inventory, RangerQueenFake, eSpellId.SPB_SKILL02_RANGER_QUEEN, GameData.Instance.data);
			
			CharacterEntity fefalas = World.Instance.CreateCharacterEntity(eEntityAssetId.CBS_CHAR_HERO_RANGER_QUEEN, 
			                                                               StartingPosition, 
			                                                               Player.Instance.UserState.Dto.Id, 
			                                                               20);
			fefalas.Health.SetMax();
			fefalas.SetBehaviour(EntityBehaviours.CharacterDefenseBehaviour(fefalas));
		}

		TutorialController.Instance.ClearUIExceptDarkfield();
		
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyFefalas_Talk, true);
		{
			string bubble = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP_FIX_A_00);
			TutorialController.Instance.BubbleLeft.Set(bubble, true);
		}
	}

	void AlligatorCockGeneric(eLocalizationId locId) {
		// Shows the darkfield again, so the next click advances to the following SpawnWave step;
		// this bubble is cleared by Spawn when the wave begins.
		TutorialController.Instance.Darkfield.SetActive(true);
		
		MasterAudio.PlaySound(MasterAudio.SoundType.TUT_EnemyTalk);
		
		TutorialController.Instance.RightPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_Alligator_Talk, true);
		{
			string bubble = GameData.Instance.data.Localization.Get(locId);
			TutorialController.Instance.BubbleRight.Set(bubble, true);
		}
	}

	void PopulateBaseDefense() {
		TutorialController.Instance.ClearUIExceptDarkfield();
		// Hides the darkfield, so clicks no longer advance this step.
		TutorialController.Instance.Darkfield.SetActive(false);
		
		MasterAudio.PlaySound(MasterAudio.SoundType.DEFAULT_GetRelic, World.Instance.MainCamera.ListenerPosition());
	}

	void Spawn(int lizardMen, int alliKing) {
		TutorialController.Instance.ClearUIExceptDarkfield();
		TutorialController.Instance.Darkfield.SetActive(false);
		
		// Sets the wave's spawn targets and resets the death count; Update then spawns the enemies
		// and moves to the Wait step.
		this.spawnTargetLizardMen = lizardMen;
		this.spawnTargetAlliKing = alliKing;
		this.totalSpawned = lizardMen + alliKing;
		this.totalDead = 0;
	}

	void Fefalastalkcock2() {
		TutorialController.Instance.ClearUIExceptDarkfield();
		// Turns the darkfield back on; its click moves on to RemoveBaseDefense.
		TutorialController.Instance.Darkfield.SetActive(true);
		
		TutorialController.Instance.LeftPortrait.Set(UIPortrait.ePortraits.Menu_Character_BigPic_LadyFefalas_Talk, true);
		{
			string bubble = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TUTORIAL_STEP_FIX_E_00);
			TutorialController.Instance.BubbleLeft.Set(bubble, true);
		}
	}

	void Next() {
		this.internalStep = (eStep) ((int) this.internalStep + 1);
		OnNext ();
	}
	
	void OnNext() {
		switch(this.internalStep) {
		case eStep.Alligatortalkcock:
			Alligatortalkcock();
			break;
		case eStep.Fefalastalkcock:
			Fefalastalkcock();
			break;
		case eStep.PopulateBaseDefense:
			PopulateBaseDefense();
			break;
		case eStep.Alligatorcock1:
			AlligatorCockGeneric(eLocalizationId.MSG_GEN_TUTORIAL_STEP_FIX_B_00);
			break;
		case eStep.SpawnWave1:
			Spawn(10, 0);
			break;
		case eStep.Wait1:
			break;
		case eStep.Alligatorcock2:
			AlligatorCockGeneric(eLocalizationId.MSG_GEN_TUTORIAL_STEP_FIX_C_00);
			break;
		case eStep.SpawnWave2:
			Spawn(20, 0);
			break;
		case eStep.Wait2:
			break;
		case eStep.Alligatorcock3:
			AlligatorCockGeneric(eLocalizationId.MSG_GEN_TUTORIAL_STEP_FIX_D_00);
			break;
		case eStep.SpawnWave3:
			Spawn(30, 1);
			break;
		case eStep.Wait3:
			break;
		case eStep.Fefalastalkcock2:
			Fefalastalkcock2();
			break;
		// No setup for RemoveBaseDefense; Update does the removal and advances.
		case eStep.RemoveBaseDefense:
			break;
		}
	}

	public override bool Completed() {
		return this.internalStep == eStep.complete;
	}
}
