/*
 * Ties a building to one hero and keeps the hero's inventory record and its walking character in
 * step. After a build or a new Dto, CreateHeroDto resolves the hero from the throne's asset id and
 * finds or creates its HeroDto. The character is created lazily and retried from TickUpdate and
 * SimulationUpdate until it exists. Waking, sleeping, instant healing, skill equipping and the
 * regeneration event all go through HeroHelper. While the throne is selected, the attack range
 * circles follow the hero.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Math;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja;

public class HeroThrone : BuildingEntity
{
	private HeroDto mHero;
	public HeroDto hero
	{
		get
		{
			return mHero;
		}
	}
	
	private CharacterEntity mHeroEnt;
	/// <summary>
	/// Set once CreateHeroEntity succeeds, so the update loops stop retrying.
	/// </summary>
	private bool IsHeroCharacterCreated;
	
	public override bool OnBuild(long ticksNow)
	{
		// The && keeps the base build from running when the relic cost cannot be deducted.
		bool success = data.DeductRelicCost() && base.OnBuild(ticksNow);
		if (success)
		{
			CreateHeroDto();
		}
		return success;
	}

	public override bool SetDto (WorldEntityDto dto, PlayerDto player)
	{
		bool success = base.SetDto (dto, player);
		if (success)
		{
			CreateHeroDto();
		}
		return success;
	}
	
	public void CreateHeroDto()
	{
		GameDataCommon gameData = data.GetGameData();
		heroId = HeroHelper.GetHeroIdByThrone(data.entity.AssetId, gameData);
		mHero = HeroHelper.GetHero(data.player.Inventory, heroId);
		if (mHero == null)
		{
			// A hero is created only when the player's inventory has none for this throne;
			// otherwise the existing record is reused.
			mHero = HeroHelper.CreateHero(data.player.Inventory, heroId, gameData.CharacterData);
		}
	}
	
	
    public override void Preload()
	{
		CreateHeroEntity();
	}
	
	
	eEntityAssetId heroId;

	protected void CreateHeroEntity()
	{
		if (mHeroEnt != null)
			return;
		
		// No character is made for a missing hero, for a sleeping hero unless
		// IsUsingTickDeltaTime, or for a throne at level 0 or still building. The next update
		// tries again.
		if (mHero == null || 
			mHero.State == HeroState.Sleep.ToString() && !World.Instance.IsUsingTickDeltaTime)
			return;

        //why hero level = 0. hero portal event may not completed, so level will be 0
        if (Dto.Level == 0 || Dto.State == WorldEntityState.Building)
            return;
        
		Vector3 spawnPosition = WorldCentre;
		bool isAwake = mHero.State == HeroState.Wake.ToString();
		if (isAwake)
		{
			// An awake hero starts beside the throne. With a collision size of 3 it moves 1.5 +
			// 0.5 = 2 grid widths along x.
			spawnPosition.x += (mCollisionSizeX * 0.5f + 0.5f) * Isometric.GridX;
		}
		
		mHeroEnt = World.Instance.CreateCharacterEntity( heroId, spawnPosition, Player.Instance.MapState.Dto.Id, GetHeroLevel());
		mHeroEnt.SetVisible(true);
		Patrol p = new Patrol(mHeroEnt);
		if (isAwake)
		{
			mHeroEnt.SetBehaviour(p);
		}
		else
		{
			// A sleeping hero rests first and patrols afterwards, while an awake one patrols at
			// once.
			mHeroEnt.SetBehaviour(new Sequence(new Rest(mHeroEnt), p));
		}
	}
    
    public bool OnChangeHeroState(long ticksNow)
    {
		bool success = false;
		if (mHero.State == HeroState.Wake.ToString())
		{
			success = HeroHelper.GotoSleep(data.world, mHero, data.GetGameData(), ticksNow);
			if (success)
			{
				if ( mHeroEnt != null )
				{
					// Going to sleep clears the current behaviour and puts the hero back at the
					// throne centre before it rests.
					mHeroEnt.SetBehaviour(null);
					mHeroEnt.WorldPosition = WorldCentre;
					mHeroEnt.SetBehaviour(new Sequence(new Rest(mHeroEnt), new Patrol(mHeroEnt)));
				}
			}
		}
		else
		{
			success = HeroHelper.WakeUp(data.world, mHero, data.GetGameData(), ticksNow);
		}
		
        if (success)
        {
            OnEventChanged();
            RefreshAttackRange();
        }
		
		// An awake hero drops the tint that TickUpdate copies onto a sleeping hero while the
		// throne is selected.
		if (mHero.State == HeroState.Wake.ToString() && mHeroEnt != null)
		{
			mHeroEnt.Representation.ResetSpriteColor();
		}
		return success;
    }
    
    public bool OnInstantHealHero(long ticksNow)
    {
        // Instant healing applies only during hero regeneration. Once the cost is paid, the hero's
        // health is set to its level's maximum.
        if (data.entity.State != WorldEntityState.Repairing_HeroRegen)
            return false;

        bool success = DeductFinishNowCost(ticksNow);
        if (success)
        {
            OnFinishNow(ticksNow);
            GameDataCommon gameData = data.GetGameData();
            CharacterLevelProperties curLevelProp = gameData.CharacterData.GetLevelProperties(heroId, mHero.Level);
            mHero.Health = curLevelProp.healthPoints;
        }
        return success;
    }
    
    public bool OnSetHeroSkill(eSpellId skillId)
    {
        // Rejects the empty skill and the skill already equipped, returning false without calling
        // HeroHelper.
        if (skillId == eSpellId.NULL || skillId.ToString() == mHero.SpellId)
            return false;
        
        return HeroHelper.EquipSkill(data.player.Inventory, mHero, skillId, data.GetGameData());
    }
    
    public override void OnEvent(EventDto eventDto)
    {
        if (data.entity.State != WorldEntityState.Repairing_HeroRegen)
        {
            base.OnEvent(eventDto);
        }
        else
        {
            float oldHp = mHero.Health;
            // During regeneration the event wakes the hero. The notice, sound and effect play only
            // when health actually rose.
            HeroHelper.WakeUp(data.world, mHero, data.GetGameData(), World.Instance.Clock.Ticks, false, eventDto);
            if (mHero.Health > oldHp)
            {
                TelreVo.Ninja.GameData.Localization dic = GameData.Instance.data.Localization;
                string msgPrefix = dic.Get(eLocalizationId.MSG_GEN_LOCAL_NOTIFICATION_HERO_HAS_FULL_HEALTH);
                BuildingProperties buildingProp = data.GetBuildingProp();
                if (buildingProp != null)
                {
                    UIStatic.Instance.logger.LogInfo(string.Format(msgPrefix,dic.Get(buildingProp.Name)));
                }            
                MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(eEntityAssetId.NULL, SFXResource.eEvent.Upgrade), 
                        WorldCentre);
    			Representation.SpawnVfx(GameData.Instance.vfxResource.DefaultUpgradeComplete);
            }
			UIStatic.Instance.CancelTimer(this);
			RefreshCommandButtons();	
			RefreshAttackRange();
			UIMain.Instance.Refresh();
        }
    }
    
    public eEntityAssetId GetHeroId()
    {
        return heroId;
    }
	
	public HeroState GetHeroState()
	{
		if (mHero == null)
			return HeroState.Undefined;
		
		// The hero's state is stored as an enum name string and parsed back here.
		return (HeroState)System.Enum.Parse(typeof(HeroState), mHero.State);
	}
    
    public override void RefreshAttackRange()
    {
        if (mHero == null || mHeroEnt == null)
            return;

        if (IsSelected == false)
            return;

        if (mHero.State == HeroState.Sleep.ToString())
        {
            World.Instance.EnableAttackRangeDisplay(false, mHeroEnt.WorldCentre, 1f);
            World.Instance.EnableMinAttackRangeDisplay(false, mHeroEnt.WorldCentre, 0f);
            return;
        }

        CharacterLevelProperties curLevelProp = GameData.Instance.data.CharacterData.GetLevelProperties(heroId, mHero.Level);
        // The scan radius is in grid cells, so a radius of 5 draws a circle of 5 * Isometric.GridX
        // world units around the hero.
        float scanRadius = curLevelProp.scanRadius * Isometric.GridX;
        World.Instance.EnableAttackRangeDisplay(true, mHeroEnt.WorldCentre, scanRadius);
        World.Instance.EnableMinAttackRangeDisplay(true, mHeroEnt.WorldCentre, 0f);
    }


	public override void TickUpdate(float dt)
	{
		if (!IsHeroCharacterCreated)
		{
			CreateHeroEntity();
			IsHeroCharacterCreated = mHeroEnt != null;
		}
		
		base.TickUpdate(dt);
		
		if (Level == 0)
			return;
		
		if (IsSelected == false)
			return;
		
		if (mHero == null || mHeroEnt == null)
			return;

		if (mHero.State == HeroState.Sleep.ToString())
		{
			// A sleeping hero takes the throne's sprite colour, so the selection tint covers both.
			// An awake hero instead keeps the range circles centred on where it walks.
			mHeroEnt.Representation.exSprite.color = Representation.exSprite.color;
			return;	
		}
		
        World.Instance.UpdateAttackRangePosition(mHeroEnt.WorldCentre);
		World.Instance.UpdateMinAttackRangePosition(mHeroEnt.WorldCentre);
	}
	
	
	public override void SimulationUpdate(float dt)
	{
		if (!IsHeroCharacterCreated)
		{
			CreateHeroEntity();
			IsHeroCharacterCreated = mHeroEnt != null;
		}
		
		base.SimulationUpdate(dt);
	}

    public override void OnDeselected()
    {
        base.OnDeselected();
        if (mHeroEnt != null)
        {
            mHeroEnt.Representation.ResetSpriteColor();
        }
    }
    
    public bool IsHeroFullHeath()
    {
        if (mHero == null)
            return false;

        CharacterLevelProperties curLevelProp = GameData.Instance.data.CharacterData.GetLevelProperties(heroId, mHero.Level);
        return (mHero.Health >= curLevelProp.healthPoints);
    }
    
    public int GetHeroLevel()
    {
        if (mHero == null)
            return 0;

        return mHero.Level;
    }
    
    public float GetHeroCurrentHP(out float maxHP)
    {
        maxHP = 0f;
        if (mHero == null)
            return 0.0f;

        CharacterLevelProperties curLevelProp = GameData.Instance.data.CharacterData.GetLevelProperties(heroId, mHero.Level);

        maxHP = curLevelProp.healthPoints;
        
        EventDto eventDto = data.FindEvent();
        if (data.entity.State != WorldEntityState.Repairing_HeroRegen || eventDto == null)
        {
            return mHero.Health;
        }

        // Clock ticks are 100 ns, so dividing by 10,000,000 gives the seconds left. With 600 s of
        // total regeneration and 150 s left, HP is (1 - 0.25) * max = 0.75 * max, clamped to
        // 0..max. Outside regeneration, or with no event, the stored Health is returned.
        float secs = (eventDto.TicksTrigger - World.Instance.Clock.Ticks) / 10000000f;
        return Mathf.Clamp((1f - (secs / curLevelProp.totalRegenTimeSecs)) * (float)curLevelProp.healthPoints, 0f, (float)curLevelProp.healthPoints);
		
    }

    public override void RefreshPriority()
    {
		base.RefreshPriority();
        if (mHeroEnt != null)
        {
            mHeroEnt.Representation.disableRefreshPriority = false;
            mHeroEnt.RefreshPriority();
        }
    }
    
    
    public override void SetMaxPriority()
    {
        base.SetMaxPriority();        
		if (mHeroEnt != null)
        {
            // Draws the hero one step above the highest priority and stops it recomputing its own
            // depth. RefreshPriority turns that recomputing back on.
            mHeroEnt.Representation.AdjustDepthFromPriority(Isometric.MaxPriority + 1);
            mHeroEnt.Representation.disableRefreshPriority = true;
        }
    }
}
