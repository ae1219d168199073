/*
 * Battle input mode that feeds touches into a per-frame action buffer and then plays that buffer
 * back into spawns. UpdateInput copies Unity's raw touches into a fixed pool. FixedUpdate then
 * sends each touch by finger id to its own BattleInput, which writes deploy actions into the
 * static ActionBuffer, and taps on the unit bar write select actions. ProcessActionBuffer reads
 * back the actions stamped with the current FrameCounter, queues them, and releases them one at a
 * time. Each released action either changes the static selection or calls OnDeploy to spawn, cast
 * or build. In replay, touch capture is skipped, so only the recorded buffer drives the battle.
 * While any finger is auto deploying, camera gestures are blocked.
 */
using UnityEngine;
using System;
using TelreVo;
using TelreVo.Math;
using System.Collections.Generic;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class InputGame_Battle : InputModeGameBase
{
	private bool isCameraEnabled = true;
	/// <summary>
	/// Static, so BattleInput and other code can reach the frame counter and buffer without a
	/// reference to this instance. The constructor resets them for each battle.
	/// </summary>
	public static int DeployCount { get; set; }
	public static int FrameCounter { get; set; }
	public static BattleActionBuffer ActionBuffer { get; set; }
	private bool IsReplay { get; set; }

	/// <summary>
	/// MaxTouches caps how many touch samples can build up between fixed steps. MaxInputs caps the
	/// finger ids that are tracked, since ids of 10 or more are dropped.
	/// </summary>
	private static int MaxTouches = 50;
	private static int MaxInputs = 10;

	/// <summary>
	/// The current selection. It is written only when a queued select record is released, and it is
	/// read both by BattleInput's checks and by OnDeploy.
	/// </summary>
	public static eItemTypeId selectedType;
	public static int selectedEnumIndex;

	private bool hasInputFocus = false;
	private int numTouches = 0;

	/// <summary>
	/// Preallocated pools are reused each step, so touch handling creates no new objects per frame.
	/// </summary>
	private BattleTouch[] touches = new BattleTouch[MaxTouches];
	private BattleInput[] inputs = new BattleInput[MaxInputs];
	private Dictionary<eSpellId, Entity> Spells = new Dictionary<eSpellId, Entity>();
	
	public InputGame_Battle(BattleActionBuffer actionBuffer, bool isReplay)
	{
		this.IsReplay = isReplay;
		setCapture();
		ActionBuffer = actionBuffer;
		FrameCounter = 0;
		DeployCount = 0;
		
		hasInputFocus = false;
		isCameraEnabled = true;

		for(int index = 0; index < MaxInputs; index++)
		{
			inputs[index] = new BattleInput();
		}

		for(int index = 0; index < MaxTouches; index++)
		{
			touches[index] = new BattleTouch();
		}

		deployQueue.Clear();
		deployIndex = 0;

		// Stored in statics because BattleInput reports its errors through these strings.
		errorOutOfUnits = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_ALL_TROOPS_USED);
		errorChooseOtherUnit = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_OTHER_TROOP_LEFT);
		errorZone = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_INVALID_PLACEMENT);
	}


	/// <summary>
	/// One queued action. A typeId of ITY_NULL marks a deploy at pos; any other typeId marks a
	/// selection change.
	/// </summary>
	class DeployRecord
	{
		public Vector3 pos;
		public eItemTypeId typeId;
		public int enumIndex;
		public DeployRecord() {}
	}
	
	public delegate void onDeploy(Entity deployed);
	public onDeploy OnDeployUnit;
	
	public static string errorOutOfUnits;
	public static string errorChooseOtherUnit;
	public static string errorZone;
	
	public override string name() { return "Game_Battle"; }

	/// <summary>
	/// Touches are sampled only while a touch sequence has focus. They may build up over several
	/// render frames before the next FixedUpdate uses them.
	/// </summary>
	public override void OnUpdate(float dt)
	{
		if(hasInputFocus == true)
		{
			UpdateInput();
		}
	}

	/// <summary>
	/// Touches are replayed in the order they were captured, so one finger can receive several
	/// phases in a single step.
	/// </summary>
	public void FixedUpdate(float dt)
	{
		if(IsReplay == true)
		{
			return;
		}

		for(var index = 0; index < numTouches; index++)
		{
			BattleTouch touch = touches[index];
			if(touch.fingerId >= MaxInputs)
			{
				continue;
			}

			switch(touch.phase)
			{
				case TouchPhase.Began:
					inputs[touch.fingerId].OnBegin(touch.position);
					break;
				
				case TouchPhase.Moved:
					inputs[touch.fingerId].OnMove(touch.position);
					break;
                
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					inputs[touch.fingerId].OnEnd(touch.position);
					break;

				default:
					break;
			}
		}

		// Clearing the count lets the next UpdateInput refill the pool from the start.
		// isCameraEnabled is then rebuilt from scratch by the loop below.
		numTouches = 0;
		isCameraEnabled = true;
		
		foreach(BattleInput input in inputs)
		{
			input.FixedUpdate(dt);
			// A single finger in auto deploy is enough to keep the camera locked for the next
			// gestures.
			isCameraEnabled &= input.isAutoDeployEnabled == false;
		}
	}

	/// <summary>
	/// Focus begins when any touch begins. It ends only when every touch has ended or been
	/// cancelled, and an empty array also counts as ended.
	/// </summary>
	public override bool OnMultiTouch(InputManager.MyTouch[] touches)
	{
		bool beginCheck = false;
		bool endCheck = true;
		foreach(InputManager.MyTouch t in touches)
		{
			beginCheck |= (t.phase == TouchPhase.Began);
			endCheck &= (t.phase == TouchPhase.Canceled || t.phase == TouchPhase.Ended);
		}
		
		if(beginCheck == true)
		{
			hasInputFocus = true;
		}
		else if (endCheck == true)
		{
			// Sampled before focus is dropped, so the Ended phases reach the pool and the
			// BattleInputs get their OnEnd.
			UpdateInput();

			hasInputFocus = false;
		}

		return true;
	}
	
	public override bool OnTouchBegin(Vector2 pos)
	{
		hasInputFocus = true;

		// Camera gestures are forwarded only when no finger is auto deploying. In replay they are
		// always forwarded, because touches there never deploy.
		if(isCameraEnabled == true || IsReplay == true)
		{	
			InputManager.Instance.modeCamera.OnTouchBegin(pos);
			setCapture();
		}
		return true;
	}

	public override bool OnTouchEnd(Vector2 pos)
	{
		hasInputFocus = false;
		UpdateInput();

		if(isCameraEnabled == true || IsReplay == true)
		{
			InputManager.Instance.modeCamera.OnTouchEnd(pos);
			setCapture();
		}
		return false;
	}
	
	public override bool OnHold(Vector2 pos, float dur)
	{
		if(isCameraEnabled == true || IsReplay == true)
		{
			InputManager.Instance.modeCamera.OnHold(pos, dur);
			setCapture();
		}
		return true;
	}

	public override bool OnDrag(Vector2 pos, Vector2 delta)
	{
		if(isCameraEnabled == true || IsReplay == true)
		{
			InputManager.Instance.modeCamera.OnDrag(pos, delta);
			setCapture();
		}
		return true;
	}

	public override bool OnZoom(float delta, InputManager.MyTouch[] touches)
	{
		hasInputFocus = false;
		UpdateInput();

		if(isCameraEnabled == true || IsReplay == true)
		{
			InputManager.Instance.modeCamera.OnZoom(delta, touches);
			setCapture();
		}
		return true;
	}

	public override bool OnPan(Vector2 pos, Vector2 delta)
	{
		hasInputFocus = false;
		UpdateInput();

		if(isCameraEnabled == true || IsReplay == true)
		{
			InputManager.Instance.modeCamera.OnPan(pos, delta);
			setCapture();
		}
		return true;
	}

	private void UpdateInput()
	{
		if(IsReplay == true)
		{
			return;
		}

		for(int touchIndex = 0; touchIndex < Input.touchCount; ++touchIndex)
		{
			// Touches past 50 are dropped until FixedUpdate empties the pool.
			if(numTouches >= MaxTouches)
			{
				break;
			}
			BattleTouch b = touches[numTouches++];
			
			Touch t = Input.touches[touchIndex];
			b.fingerId = t.fingerId;
			b.phase = t.phase;
			b.position = t.position;
		}
	}

	public void OnTapSelect(eItemTypeId typeId, int enumIndex)
	{
		// Taps on the unit bar are also recorded as actions, so a replay goes through the same
		// selection changes in the same order.
		ActionBuffer.WriteSelect(typeId, enumIndex, FrameCounter);
	}

	/// <summary>
	/// First, every action recorded for the current frame is moved into deployQueue. Then at most
	/// one queued record is released per call.
	/// </summary>
	public void ProcessActionBuffer()
	{
		while(true)
		{
			BattleActionType action = ActionBuffer.GetNextAction(FrameCounter);
			if(action == BattleActionType.None)
			{
				break;
			}

			switch(action)
			{
				case BattleActionType.Deploy:
					Vector3 pos;
					ActionBuffer.ReadDeploy(out pos);
					DeployRecord deployRecord = new DeployRecord();
					deployRecord.pos = pos;
					// Deploy actions carry only a position. The unit is whatever selection is
					// current when the record is released.
					deployRecord.typeId = eItemTypeId.ITY_NULL;
					deployQueue.Add(deployRecord);
					break;

				case BattleActionType.SelectUnit:
					DeployRecord selectRecord = new DeployRecord();
					ActionBuffer.ReadSelect(out selectRecord.typeId, out selectRecord.enumIndex);
					deployQueue.Add(selectRecord);
					break;

				default:
					UniversalLogger.LogError("[InputGame_Battle] Unsupported Action Type");
					break;
			}
		}

		int deployQueueCount = (deployQueue.Count - deployIndex);
		// One record is released when the frame is a multiple of 4, or at once when it is the only
		// one pending. For example, with 3 pending at frame 5, nothing happens. At frame 8, one is
		// released, leaving 2. At frame 12, another is released; the last one then goes out on the
		// next call.
		if((deployQueueCount > 0 && (FrameCounter % 4) == 0) ||
		   deployQueueCount == 1)
		{ // Time to deploy unit
			DeployRecord record = deployQueue[deployIndex++];
			if(record.typeId == eItemTypeId.ITY_NULL)
			{
				OnDeploy(record.pos);
			}
			else
			{
				// Applying selections in queue order means a select placed ahead of a deploy
				// decides what that deploy spawns.
				selectedType = record.typeId;
				selectedEnumIndex = record.enumIndex;
			}
		}
	}


	/// <summary>
	/// Records are never removed from the list; deployIndex marks how far it has been consumed.
	/// </summary>
	private List<DeployRecord> deployQueue = new List<DeployRecord>(2048);
	private int deployIndex = 0;
	/// <summary>
	/// Uses the current static selection. Heroes take their own level, and other characters take
	/// their researched level.
	/// </summary>
	private void OnDeploy(Vector3 pos)
	{
		if(selectedType == eItemTypeId.ITY_CHAR)
		{
			eEntityAssetId eAssetId = (eEntityAssetId)selectedEnumIndex;
			InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;

			int charLevel = eEntityAssetIdEnums.IsHeroes( eAssetId ) 
				? HeroHelper.GetHero(inventory, eAssetId).Level
				: ResearchHelper.GetCharLevel((eEntityAssetId)selectedEnumIndex, inventory.ResearchState);
			
			CharacterEntity createdEntity = World.Instance.CreateCharacterEntity((eEntityAssetId)selectedEnumIndex, pos, Player.Instance.UserState.Dto.Id, charLevel);
			createdEntity.Notify.OnDestroyed += BattleController.Instance.OnCharacterDestroyed;
			if(OnDeployUnit != null)
			{
				OnDeployUnit(createdEntity);
			}
		}
		else if(selectedType == eItemTypeId.ITY_SPELL)
		{
			CastSpell((eSpellId)selectedEnumIndex, pos);
		}
		else if(selectedType == eItemTypeId.ITY_BUILD &&
		       selectedEnumIndex == (int)eEntityAssetId.BBS_GUILD_FORT)
		{
			GuildFort enGuildFort = (GuildFort)(World.Instance.CreateBuildingEntity(eEntityAssetId.BBS_GUILD_FORT, pos, Player.Instance.UserState.Dto.Id));
			enGuildFort.isAttacker = true;
			enGuildFort.AttackingPosition = pos;
		}

		MasterAudio.PlaySound(GameData.Instance.sfxResource.Get((eEntityAssetId)selectedEnumIndex,SFXResource.eEvent.UnitDeploy), pos);

		BattleController.Instance.Result.AddDeployInfo((int)selectedType, selectedEnumIndex);
		DeployCount++;

		// In live play, BattleInput.WriteDeploy has already consumed the stock when the input came
		// in. Replays never pass through it, so stock is consumed here to keep the counts shown in
		// the UI in step.
		if(IsReplay == true)
		{
			if(selectedType == eItemTypeId.ITY_CHAR)
			{
				Player.Instance.UserState.ConsumeTroop((eEntityAssetId)selectedEnumIndex, 1);
			}
			else if(selectedType == eItemTypeId.ITY_SPELL)
			{
				Player.Instance.UserState.ConsumeSpell((eSpellId)selectedEnumIndex, 1);
			}
		}

		UIBattleMain.Instance.Refresh();
	}
	
	private void CastSpell(eSpellId spellId, Vector3 location)
	{
		Entity playerEntity = GetPlayerEntity(spellId);
		if(null == playerEntity)
		{
			return;
		}
		playerEntity.ActiveSpell.Cast(null, location);
	}
	
	/// <summary>
	/// Creates one caster entity per spell id, cached in Spells, with the spell at its currently
	/// researched level. Later casts of the same spell reuse it, so its level stays fixed for the
	/// life of this mode.
	/// </summary>
	private Entity GetPlayerEntity(eSpellId spellId)
	{
		if(Spells.ContainsKey(spellId))
		{
			return Spells[spellId];
		}

		SpellData data = GameData.Instance.data.SpellData;
		PlayerDto player = Player.Instance.UserState.Dto;
		int spellLevel = ResearchHelper.GetAvailableSpellLevel(spellId, player.Inventory.ResearchState);

		GameObject entityRoot = new GameObject();
		Entity entity = entityRoot.AddComponent<Entity>();
		entity.OwnerId = Player.Instance.GetPlayerBattleId(player.Id);
		entity.ActiveSpell = Spell.Create(data, spellId, spellLevel, entity);

		GameObject entityInstance = new GameObject();
		entityInstance.AddComponent<EntityRepresentation>();
		entityInstance.transform.parent = entityRoot.transform;

		BattleProperties battleProps = new BattleProperties
		{
			attributes = 0,
			targetFlags = 0
		};
		// The caster is flagged to target both air and ground.
		battleProps.targetFlags |= EntityFlag.air;
		battleProps.targetFlags |= EntityFlag.ground;
		entity.BattleProps = battleProps;
		if(entity.SpellInfluence == null)
		{
			entity.SpellInfluence = new EntitySpellInfluence(entity);
		}
		
		Spells[spellId] = entity;
		return entity;
	}
}
