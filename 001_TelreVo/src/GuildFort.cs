/*
 * Spawns guild troops from a building and shows a guild-request cooldown label. In attacker mode,
 * SimulationUpdate spawns the first entry of the player's own GuildTroops at AttackingPosition
 * right away, then one more every autoDeployInterval. In defence mode it checks for enemies every
 * detectInterval and spawns at most one troop from the map owner's inventory at the fort's grid
 * cell. Spawned troops record their destruction in BattleController's result. In VISIT mode the
 * label runs in a loop: CheckCooldownTimer starts a timer whose end callback runs RefreshLabel,
 * and RefreshLabel either restarts the timer or shows the plain label.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Math;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class GuildFort : BuildingEntity
{		
	/// <summary>
	/// Chooses the SimulationUpdate branch: true spawns from Player.UserState at AttackingPosition,
	/// and false spawns defenders from Player.MapState.
	/// </summary>
	public bool isAttacker = false;	
	public bool isFirstAttack = true; // indicate its first attack
	/// <summary>
	/// The interval is subtracted rather than reset, so leftover time carries over. With dt 0.1,
	/// the sums 0.1, 0.2 and 0.3 trigger a spawn and keep 0.05.
	/// </summary>
	private float autoDeployTimer = 0;
	private float autoDeployInterval = 0.25f;
	/// <summary>
	/// Defence mode uses the same carry-over accumulator and triggers a target check once per
	/// second.
	/// </summary>
	private float detectTimer = 0;
	private float detectInterval = 1f;
	private exSprite spGUildIcon = null;
			
	public Vector3 AttackingPosition {get;set;}
		
	/// <summary>
	/// True only while the world clock is before the next allowed troop request and the player has
	/// a guild id. Without a guild the label never takes the timer path.
	/// </summary>
	public bool isCooldown
	{
		get
		{
			return World.Instance.Clock.Ticks < UIMain.Instance.requestTroops.NextSendTime() 
					&& !string.IsNullOrEmpty(Player.Instance.UserState.Summary.GuildId);
		}
		
	}

	protected virtual void OnGuildAttackerTroopsDestroyed(Entity c)
	{
		BattleController.Instance.Result.AddAttackerGuildTroopsDamage(c.assetId, c.Level);		
	}
	
	protected virtual void OnGuildDefenceTroopsDestroyed(Entity c)
	{
		BattleController.Instance.Result.AddOpponentGuildTroopsDamage(c.assetId, c.Level);
	}

    public override void Initialize(WorldEntityDto serverData)
    {
        base.Initialize(serverData);

		// The crest is a child of InGameUIAttachment and is created inactive. It is placed at a
		// fixed offset with the (40, 315, 0) tilt and starts with the first sprite of the guild
		// crest atlas.
		GameObject label = new GameObject("GuildIcon", typeof(exSprite));
		if (label == null)
			return;	
		
        label.transform.parent = InGameUIAttachment.transform;
        label.SetActive(false);
        spGUildIcon = label.GetComponent<exSprite>();
		
		if (spGUildIcon == null)
			return;
		
		spGUildIcon.transform.position = Vector3.zero;
		spGUildIcon.transform.localPosition = new Vector3(-45f,76f,-15f);
        spGUildIcon.transform.rotation = Quaternion.identity;
        spGUildIcon.transform.localRotation = Quaternion.identity;
        spGUildIcon.transform.Rotate(40f, 315f, 0);
		spGUildIcon.SetSprite(UIMain.Instance.atlasGuildCrest, 0, false);

        CheckCooldownTimer();
    }
	
    /// <summary>
    /// Goes through RefreshLabel. CheckCooldownTimer skips a regenerating fort, and OnRegenerated
    /// calls it again afterwards.
    /// </summary>
    public override void SetRegenerateState()
    {
        base.SetRegenerateState();
		DisableCooldownTimer();
    }

    protected override void OnRegenerated(Entity entity)
    {
        base.OnRegenerated(entity);
        CheckCooldownTimer();
    }

    /// <summary>
    /// Lets the label switch between its timer and plain forms according to the new cooldown state.
    /// </summary>
    public void OnTroopsReceived()
    {
        RefreshLabel();
    }

    public void RefreshLabel()
    {
        if (isCooldown)
        {
            CheckCooldownTimer();
        }
        else
        {
            SetUIAttachment(UIStatic.eLabelType.Timer, HasActionLabel());
        }
    }

    /// <summary>
    /// Runs only in VISIT mode, for a fort that is not regenerating and is in cooldown. The timer
    /// spans GuildLastRequestToopsTicks to NextSendTime, and its end callback loops back into
    /// RefreshLabel.
    /// </summary>
    private void CheckCooldownTimer()
    {
        if (World.Instance.mode != World.eMode.VISIT || IsRegenerating())
            return;

        if (!isCooldown)
            return;

        var timerEndTime = UIMain.Instance.requestTroops.NextSendTime();
        var timeAdded = Player.Instance.UserState.Dto.Inventory.GuildLastRequestToopsTicks;
        SetUIAttachment(UIStatic.eLabelType.Timer, true, timerEndTime,timeAdded, null, null, DisableCooldownTimer);
    }

    private void DisableCooldownTimer()
    {
        DisableCooldownTimer(this);
    }

    /// <summary>
    /// This overload has the signature the timer's end callback expects. Both overloads end in
    /// RefreshLabel.
    /// </summary>
    private void DisableCooldownTimer(Entity e)
    {
        RefreshLabel();
    }
	
	
	public void SetGuildIcon(PlayerSummaryDto summary)
	{
		if (spGUildIcon == null || summary == null)
		{
			spGUildIcon.gameObject.SetActive(false);
			return;
		}
		
		// The crest shows only when the summary has a non-empty GuildId, and UIGuildCrest then
		// applies that guild's crest.
		if (string.IsNullOrEmpty(summary.GuildId))
		{
			spGUildIcon.gameObject.SetActive(false);
		}
		else
		{
			spGUildIcon.gameObject.SetActive(true);
			UIGuildCrest.Set(spGUildIcon, summary.GuildCrest);
		}
	}
		
	public void RefreshIcon()
	{
		SetGuildIcon( Player.Instance.UserState.Summary );
	}
		
	protected override bool HasActionLabel()
	{
		return true;
	}

    public override void OnDamage(Entity attacker, float hitPoints, GameObject hitVfxTemplate)
    {
        base.OnDamage(attacker, hitPoints, hitVfxTemplate);
		if (IsDestroyed && spGUildIcon.gameObject.activeSelf)
		{
			spGUildIcon.gameObject.SetActive(false);
		}       
    }
	
    public override void SimulationUpdate(float dt)
    {
		if (!gameObject.activeSelf)
        {
            return;
        }
		
		base.SimulationUpdate(dt);	

        if (isAttacker)
        {
			
			bool trigger = false;
			// The first update spawns at once, resets the timer and shows the player's own crest.
			if (isFirstAttack)
			{
				trigger = true;
				autoDeployTimer = 0;
				isFirstAttack = false;
				SetGuildIcon( Player.Instance.UserState.Summary ); // show my own player guild crest			
			}			
			else
			{
	            autoDeployTimer += dt;
	            if (autoDeployTimer >= autoDeployInterval)
	            {
	                autoDeployTimer -= autoDeployInterval;
	                trigger = true;	            
				}
			}
			
            if (trigger)
            {
                var playerState = Player.Instance.UserState;
                var playerInventory = playerState.Dto.Inventory;
                var attackingPosition  = AttackingPosition;
                // Only the head of the list spawns per trigger. It is removed even when its CharId
                // fails to parse, so a bad entry cannot block the rest.
                if (playerInventory.GuildTroops.Count > 0)
                {
                    var guildTroop = playerInventory.GuildTroops[0];
					eEntityAssetId charId;
					bool success = DrUtils.GetEnum<eEntityAssetId>(out charId, guildTroop.CharId);
					if (success)
					{
						var ent = World.Instance.CreateCharacterEntity(charId, 
													  attackingPosition, 
													  playerState.Dto.Id, 
													  guildTroop.Level); 
						
						ent.ShowGuildIcon(!string.IsNullOrEmpty(Player.Instance.UserState.Summary.GuildId),
						                   Player.Instance.UserState.Summary.GuildCrest);
						
                        ent.Notify.OnDestroyed += OnGuildAttackerTroopsDestroyed;					   
					}					
					
                    playerInventory.GuildTroops.Remove(guildTroop);
                }
            }			
        }
        else
        {
            var playerState = Player.Instance.MapState;
            var playerInventory = playerState.Dto.Inventory;
            
            // Defence stops while the map owner has no guild troops or the fort is destroyed, and
            // detectTimer does not advance meanwhile.
            if (!InventoryHelper.IsHaveAnyGuildTroops(playerInventory)
                || IsDestroyed)
                return;

            bool trigger = false;
            detectTimer += dt;
            if (detectTimer >= detectInterval)
            {
                detectTimer -= detectInterval;
                trigger = true;
            }


            if (trigger)
            {
                var guildTroops = playerInventory.GuildTroops;
                if (guildTroops.Count > 0)
                {
                    CharacterEntity enemyUnit, enemyBuilding;
                    // Nothing spawns until DetectTarget reports an enemy unit or building near
                    // this fort.
                    GameUtils.DetectTarget(out enemyUnit, out enemyBuilding, this);
                    if (enemyUnit != null || enemyBuilding != null)
                    {
                        var spawnPosition = Isometric.GridToWorld(Dto.GridX, Dto.GridZ);
                        // Walks the troops in list order and spawns the first whose targetFlags
                        // fit. An enemy unit needs the ground flag; failing that, an enemy
                        // building needs the air flag. Entries with unknown ids or properties stay
                        // in the list.
                        foreach (var guildTroop in guildTroops)
                        {
							eEntityAssetId charId;
							bool success = DrUtils.GetEnum<eEntityAssetId>(out charId, guildTroop.CharId);
							if (!success)
								continue;
							
                            var unitProperties = GameData.Instance.data.CharacterData.GetProperties(charId);
                            if (unitProperties == null)
                                continue;

                            // check if able to attack the target
                            bool canAttack = false;
                            if (enemyUnit != null)
                            {
                                canAttack = (unitProperties.battleProps.targetFlags & EntityFlag.ground) == EntityFlag.ground;
                            }

                            if ( enemyBuilding != null && !canAttack)
                            {
                                canAttack = (unitProperties.battleProps.targetFlags & EntityFlag.air) == EntityFlag.air;
                            }

                            if (!canAttack)
                                continue;

                            var ent = World.Instance.CreateCharacterEntity(charId, 
                                                          spawnPosition, 
                                                          playerState.Dto.Id, 
                                                          guildTroop.Level); 
							
							ent.ShowGuildIcon(!string.IsNullOrEmpty(Player.Instance.MapState.Summary.GuildId),
							                  Player.Instance.MapState.Summary.GuildCrest);
							
							ent.Notify.OnDestroyed += OnGuildDefenceTroopsDestroyed;
							ent.baseCampEntity = this;
	
							
							// Breaking right after Remove means at most one defender spawns per
							// check, and the loop never continues over the changed list.
							guildTroops.Remove(guildTroop);
                            break;
                        }
                    }

                }
            }
            
        }
    }

}
