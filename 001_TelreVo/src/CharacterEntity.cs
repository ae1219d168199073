/*
 * Builds and drives a battlefield character from a server world-entity record. OnReplicate loads
 * the character's level data, spells, health and hero state, then sets flying height and the idle
 * animation. Initialize runs the base setup and then OnReplicate. After that, SimulationUpdate
 * picks an AI behaviour whenever the character has none, and TickUpdate runs it until it stops
 * reporting Running. OnDamage and OnHeal add the death and heal effects on top of the base health
 * handling.
 */
using UnityEngine;
using TelreVo;
using TelreVo.AStar;
using PathFinding = TelreVo.PathFinding;
using TelreVo.Ninja;
using TelreVo.Ninja.Animation;
using TelreVo.Ninja.Game;
using TelreVo.Ninja.Game.ServiceModel;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Math;
using SB = System.Text.StringBuilder;


////////////////////////////////////////////////////////////////////////////////
//! \brief		CharacterEntity.
////////////////////////////////////////////////////////////////////////////////

public class CharacterEntity : Entity
{
    /// <summary>
    /// Filled by OnReplicate from the character data for assetId, and left null when that lookup
    /// fails.
    /// </summary>
    public CharacterProperties Props { get; private set; }
    public CharacterPath Path { get; set; }
    public bool CauseDisplayingTarget { get; set; }
    public bool isGuildTroop { get; set; }

    /// <summary>
    /// Heal effect held by OnHeal so another heal does not spawn a second one while it is still
    /// active; both buff effects are hidden when the character dies.
    /// </summary>
    GameObject GoodBuffVfx;
    GameObject BadBuffVfx;

    /// <summary>
    /// Writes the level to both the entity and its DTO; health and spells, which OnReplicate
    /// derives from Level, are not recomputed here.
    /// </summary>
    public void FieldPromotion(int level)
    {
        // base rules
        Level = Dto.Level = level;
    }

    public override void OnReplicate(WorldEntityDto serverData)
    {
        base.OnReplicate(serverData);

        CauseDisplayingTarget = true;

        Props = GameData.Instance.data.CharacterData.GetProperties(assetId);
        // On a missing entry the method stops here, so battle props, level, spells, health and
        // levitation are not set for this entity.
        if (Props == null)
        {
            UniversalLogger.LogError("Characted Properties not found for " + assetId.ToString());
            return;
        }

        BattleProps = Props.battleProps;
        Level = serverData.Level;

        // Level is used directly as the index into levelProps, so the level data must contain an
        // entry for every level the server can send.
        CharacterLevelProperties lvlProps = Props.levelProps[Level];
        ActiveSpell = Spell.Create(GameData.Instance.data.SpellData, lvlProps.spellId, lvlProps.spellLevel, this);

        if (ActiveSpell != null)
        {
            float cooldown = ActiveSpell.Props.cooldownSec;
            float animLength = Representation.GetAnimationLength(eAnimation.Att);

            // Speeds up the attack animation only when it is longer than the spell cooldown, so a
            // full swing fits into one cooldown plus a small margin; for example, a 1.5 s
            // animation with a 1.0 s cooldown gives 1.5 / 1.033, about 1.45 times speed.
            if (cooldown != 0f && animLength != 0f && animLength > cooldown)
            {
                mBaseAttackAnimationSpeed = (animLength / (cooldown + 0.033f));
            }
        }

        Health.Set(lvlProps.healthPoints, 0, false);

        // A level with zero health points makes the character indestructible.
        Indestructable = (Health.Amount == 0f);


        if (eEntityAssetIdEnums.IsHeroes(assetId))
        {
            // Owner 0 reads heroes from the local user's inventory, and any other owner reads them
            // from the map state's inventory.
            InventoryDto inventory = (OwnerId == 0) ? Player.Instance.UserState.Dto.Inventory : Player.Instance.MapState.Dto.Inventory;
            HeroDto heroDto = HeroHelper.GetHero(inventory, assetId);
            Health.SetCurrent(heroDto.Health, 0);   // retrieve health from persistent

            // The hero stores its skill as an enum name string; Enum.Parse throws if the string
            // names no eSpellId value.
            eSpellId skillId = (eSpellId)System.Enum.Parse(typeof(eSpellId), heroDto.SpellId);
            if (skillId != eSpellId.SPB_NULL)
            {
                int lvlSkill = HeroHelper.GetSkillLevel(skillId, assetId, heroDto.Level, GameData.Instance.data);
                // A secondary spell is created only when the skill has reached a level above zero
                // for this hero and hero level.
                if (lvlSkill > 0)
                {
                    mSecondarySpell = Spell.Create(GameData.Instance.data.SpellData, skillId, lvlSkill, this);
                    mSecondarySpell.IsHeroSkill = true;
                }
            }

            var collider = gameObject.GetComponent<BoxCollider>();
            if (collider != null)
            {
                // The hero's box collider is on only when the world runs on tick delta time.
                collider.enabled = World.Instance.IsUsingTickDeltaTime;
            }
            bool isReplayFame = World.Instance.ReplayFlag;

            if (!World.Instance.IsUsingTickDeltaTime)
            {
                // The level icon goes on owner 0's heroes during a replay and on owner 1's heroes
                // otherwise, and only when not using tick delta time.
                if ((isReplayFame && OwnerId == 0) || (!isReplayFame && OwnerId == 1))
                {
                    ShowHeadIcon(true);
                    if (headIcon != null)
                        headIcon.SetHeroIcon(heroDto.Level);
                }
            }
        }

        bool isAir = IsAir();
        CanLevitate = !isAir;

        mWorldCentreOffset = Vector3.zero;  // assume zero first, as we need WorldPosition for terrain height
        if (isAir)
        {
            // Flying units get a random height between 2 and 3 grid widths, drawn from the world's
            // simulation random source.
            float levitateHeight = Isometric.GridX * 2f + Isometric.GridX * (float)(World.Instance.SimulationRand.Rand.NextDouble());
            WorldPosition += Vector3.up * levitateHeight;
            // The shadow is moved down by the same height so it stays on the ground under the
            // raised unit.
            shadow.localPosition = -Vector3.up * levitateHeight;
        }

        PathSearchPriority = TelreVo.PathFinding.SearchPriority.High;

        SpellImmunities = Props.spellImmunities;
        PlayerAnimationRandomFrame(eAnimation.Idle);
    }

    /// <summary>
    /// Air units never show Idle; the request is replaced by Walk, and the random-frame variant
    /// below does the same.
    /// </summary>
    public override void PlayAnimation(eAnimation animId)
    {
        // Go to Walking animation if character level jump
        if (IsAir() && animId == eAnimation.Idle)
            animId = eAnimation.Walk;

        base.PlayAnimation(animId);
    }

    public override void PlayerAnimationRandomFrame(eAnimation animId)
    {
        if (IsAir() && animId == eAnimation.Idle)
            animId = eAnimation.Walk;

        base.PlayerAnimationRandomFrame(animId);
    }


    Transform shadow;
    UICharacterHeadIcon headIcon = null;
    /// <summary>
    /// Hiding only deactivates an existing icon. Showing creates the icon the first time it is
    /// needed and reuses it afterwards.
    /// </summary>
    private void ShowHeadIcon(bool show)
    {
        if (show == false)
        {
            if (headIcon != null)
            {
                if (headIcon.gameObject.activeSelf)
                    headIcon.gameObject.SetActive(false);
            }
        }
        else
        {
            if (headIcon == null)
            {
                // Head Icon
                GameObject gameObject = GameObject.Instantiate(GameData.Instance.vfxResource.CharacterHeadIcon) as GameObject;
                // If instantiation gives no GameObject, the method returns and headIcon stays
                // null, so callers check it before use.
                if (gameObject == null) return;
                gameObject.transform.parent = Representation.transform;
                headIcon = gameObject.GetComponent<UICharacterHeadIcon>();
                float height = Representation.exSprite.height;
                // Places the icon at the sprite's height above the character, with a z of -10.
                gameObject.transform.localPosition = new Vector3(0, height, -10);
                gameObject.transform.localRotation = Quaternion.identity;
            }
            headIcon.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The crest is applied only after ShowHeadIcon has made sure an icon exists.
    /// </summary>
    public void ShowGuildIcon(bool show, int crestId)
    {
        this.ShowHeadIcon(show);
        if (show && headIcon != null)
        {
            headIcon.SetGuildIcon(crestId);
        }
    }

    public override void Initialize(WorldEntityDto serverData)
    {
        base.Initialize(serverData);

        // OnReplicate runs after base initialization, so the first setup and later replications
        // share one path.
        OnReplicate(serverData);

        // Range checks for this character use its bounding box.
        IsInRange = IsInRangeBoundingBox;

        if (Environment.IsLowPerformance())
        {
            shadow.gameObject.SetActive(false);
        }
    }


    protected override void Awake()
    {
        base.Awake();
        Path = new CharacterPath();
        // Looks up the "Shadow" child in Awake, because OnReplicate and Initialize use it.
        shadow = mCacheTransform.FindChild("Shadow");
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void OnDamage(Entity attacker, float hitPoints, GameObject hitVfxTemplate = null)
    {
        // Health is read before base.OnDamage so that isDead is true only on the hit that takes
        // the character from above zero to zero or below, not on later hits.
        float prevHealth = Health.Amount;

        base.OnDamage(attacker, hitPoints, hitVfxTemplate);

        bool isDead = Health.Amount <= 0f && prevHealth > 0;

        // assumes the killer should take care of this entity's death animation
        Representation.FlashDamage();

        if (isDead)
        {
            MasterAudio.PlaySound(GameData.Instance.sfxResource.Get(assetId, SFXResource.eEvent.UnitDeath), WorldPosition);
            Vector3 centerPos = WorldCentre;
            // The death effect is spawned at the character's centre, converted to a priority
            // position.
            Isometric.WorldToPriorityPosition(ref centerPos);

            ShowHeadIcon(false);


            // Clearing the behaviour stops the AI. The object is then deactivated, with a separate
            // death effect for heroes.
            SetBehaviour(null);
            if (eEntityAssetIdEnums.IsHeroes(assetId))
            {
                ObjectPool.Instance.SpawnObject(GameData.Instance.vfxResource.DefaultGuardianDie, centerPos, null);
                gameObject.SetActive(false);		// die
            }
            else
            {
                ObjectPool.Instance.SpawnObject(GameData.Instance.vfxResource.DefaultDie, centerPos, null);
                gameObject.SetActive(false);		// die
            }

            if (GoodBuffVfx != null)
            {
                if (GoodBuffVfx.activeSelf)
                {
                    GoodBuffVfx.SetActive(false);
                }
            }

            if (BadBuffVfx != null)
            {
                if (BadBuffVfx.activeSelf)
                {
                    BadBuffVfx.SetActive(false);
                }
            }

        }
    }

    public override void OnHeal(Entity healer, float hitPoints)
    {
        base.OnHeal(healer, hitPoints);

        // A new heal effect is spawned only when none is held or the held one has gone inactive.
        if (GoodBuffVfx == null || GoodBuffVfx.activeSelf == false)
        {
            GameObject heal = GameData.Instance.vfxResource.GetHeal();
            GoodBuffVfx = ObjectPool.Instance.SpawnObject(heal, Representation.transform.position, Representation.transform);
        }
    }

    public override void TickUpdate(float dt)
    {
        base.TickUpdate(dt);

        if (Behaviour != null)
        {
            var runStatus = Behaviour.Update();
            // Any result other than Running drops the behaviour, so the next SimulationUpdate
            // chooses a new one.
            if (runStatus != RunStatus.Running)
            {
                SetBehaviour(null);
            }
        }

        Representation.SimulationUpdate(dt);
        RefreshPriority();
    }

    /// <summary>
    /// Returns how long the cooldown outlasts the attack animation, e.g. cooldown 2.0 s and
    /// animation 0.5 s give 1.5 s. Without mPrimarySpell, or when the animation is as long or
    /// longer, it returns a tiny negative value.
    /// </summary>
    public float GetAttackAnimationCooldownTimeDelta()
    {
        if (mPrimarySpell != null)
        {
            float cooldown = mPrimarySpell.Props.cooldownSec;
            float animLength = Representation.GetAnimationLength(eAnimation.Att);

            if (animLength < cooldown)
            {
                return cooldown - animLength;
            }
        }
        return -1e-06f;
    }

    public void SpawnSkillIcon()
    {
        if (mSecondarySpell == null)
            return;

        Vector3 pos = WorldCentre;
        pos.y += Isometric.GridY;
        // Moves the icon one grid row above the centre, then pulls it toward the camera by the
        // sprite depth plus five grid widths.
        Vector3 fwdDepth = World.Instance.MainCamera.transform.forward * (Representation.depth + Isometric.GridX * 5f);

        pos = pos - fwdDepth;
        GameObject go = (GameObject.Instantiate(GameData.Instance.vfxResource.IconHeroSkill, pos, Quaternion.identity) as GameObject);
        UIUnitDeployedIcon utd = go.GetComponent<UIUnitDeployedIcon>();
        utd.SetSkill(mSecondarySpell.Props.id, 0, 1);
    }

    public override void SimulationUpdate(float dt)
    {
        // Inactive or destroyed characters are not simulated.
        if (!gameObject.activeSelf || IsDestroyed)
            return;

        base.SimulationUpdate(dt);

        UpdateLevitation(dt);
        RefreshPriority();

        // A new behaviour is chosen only when collision data exists, no behaviour is running, and
        // the world is not in normalonline mode.
        if (PathFinding.MapNode.MapCollision != null && Behaviour == null && !IsDestroyed)
        {
            if (World.Instance.mode != World.eMode.normalonline)
            {
                Player player = Player.Instance;

                // A unit defends when it belongs to the player's battle id; confusion reverses
                // this, so the other side's units defend instead.
                bool needToDefend =
                    (SpellInfluence.SpellConfuseEnabled == false && OwnerId == player.GetPlayerBattleId(player.MapState)) ||
                    (SpellInfluence.SpellConfuseEnabled == true && OwnerId != player.GetPlayerBattleId(player.MapState));

                if (needToDefend)
                {
                    if (eEntityAssetIdEnums.IsHeroes(assetId))
                    {
                        SetBehaviour(EntityBehaviours.HeroDefenseBehaviour(this));
                    }
                    else
                    {
                        SetBehaviour(EntityBehaviours.CharacterDefenseBehaviour(this));
                    }
                }
                else
                {
                    if (eEntityAssetIdEnums.IsHeroes(assetId))
                    {
                        SetBehaviour(EntityBehaviours.HeroBattleBehaviour(this));
                    }
                    else
                    {
                        // Non-hero attackers whose active spell targets friendly units get the
                        // heal behaviour, and all others get the attack behaviour.
                        if (this.ActiveSpell != null && this.ActiveSpell.Props.isTargetFriendlySOS)
                        {
                            SetBehaviour(EntityBehaviours.CharacterHealBehaviour(this));
                        }
                        else
                        {
                            SetBehaviour(EntityBehaviours.CharacterAttackBehaviour(this));
                        }
                    }
                }
            }
        }
    }
}
