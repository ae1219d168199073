/*
 * Drives the army features of a new player's home base through their rule objects and UI handlers,
 * then checks inventories, building states and events. Home or HomeScene must run first in every
 * test, because they set the static world that Now, Send and Sync read. Building adds a finished
 * building's DTO to the player's world before binding its rules object, so rules that search the
 * world can find it. Handlers queue commands on the world. Send queues extra commands at Now and
 * flushes them all. Sync first asserts that something is still unsynced, then flushes. Some tests
 * then reload the player to check what the server stored.
 */
using System.Collections.Generic;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using UnityEngine;
using Xunit;

/// <summary>
/// Troops, spells, research and heroes. The spell and hero jobs run their panels'
/// handlers in the home scene (Scene.Home) on buildings made from their prefabs; the other
/// tests run the rules on the building's own BuildingEntity.Data. Commands go as World sends them and
/// the result is read off the player's DTOs and, where the server keeps it, a fresh GetPlayer.
/// </summary>
public class ArmyJobs
{
    /// <summary>
    /// Static and shared by every test in the class; it holds whatever the latest Home call built.
    /// </summary>
    static World world;
    /// <summary>
    /// Read through Player.Instance on every use, so it follows the player last loaded rather than
    /// a cached copy.
    /// </summary>
    static PlayerDto Player_ { get { return Player.Instance.UserState.Dto; } }
    /// <summary>
    /// The world clock's ticks, used both for the commands queued and the rule calls, so both see
    /// the same time.
    /// </summary>
    static long Now { get { return world.Clock.Ticks; } }

    /// <summary>The home base of a new player, with what World.Load keeps of it for the rules.</summary>
    internal static World Home()
    {
        world = Harness.HomeWorld();
        return world;
    }

    /// <summary>A finished building of the player's world, as the server would store it.</summary>
    internal static BuildingEntity.Data Building(eEntityAssetId assetId, int level = 1)
    {
        // A finished building, unlike a fresh placement: it gets the given level and the Idle
        // state, and its Id is generated from the entities already in the world.
        var dto = new WorldEntityDto
        {
            Id = new IdGenerator().Generate(Player_.World.Entities),
            Level = level,
            AssetId = assetId.ToString(),
            AssetType = GameData.Instance.data.BuildingData.GetProperties(assetId).Type.ToString(),
            State = WorldEntityState.Idle,
            Param = new Dictionary<string, string>()
        };
        // Added before SetDto so that rules looking through the player's world entities see this
        // building.
        Player_.World.Entities.Add(dto);
        Harness.Keep(dto);
        var data = new BuildingEntity.Data();
        // Binds the rules object to this DTO, the player and the user state's transaction.
        data.SetDto(dto, Player_, Player.Instance.UserState.Transaction);
        return data;
    }


    /// <summary>A throne already standing, with its hero as HeroThrone.SetDto creates it on load.</summary>
    static HeroDto Throne(out BuildingEntity.Data throne)
    {
        throne = Building(eEntityAssetId.BBS_SINGA_KING_THRONE);
        // The hero's asset id comes from the throne's own AssetId through the game data, so the
        // hero matches the throne built above.
        eEntityAssetId heroId = HeroHelper.GetHeroIdByThrone(throne.entity.AssetId, GameData.Instance.data);
        return HeroHelper.CreateHero(Player_.Inventory, heroId, GameData.Instance.data.CharacterData);
    }

    /// <summary>The home base with its scene's camera, input and interface.</summary>
    static UIMain HomeScene()
    {
        Home();
        return Scene.Home();
    }

    /// <summary>A throne standing in the home scene, its hero as HeroThrone.SetDto creates it, selected.</summary>
    static HeroThrone Throne()
    {
        // Placed at cell 10,10; the tests that also place a portal put it at 20,10.
        HeroThrone throne = Scene.Building<HeroThrone>(eEntityAssetId.BBS_SINGA_KING_THRONE, 10, 10);
        // Selected so that the UIMain throne buttons pressed afterwards act on this throne.
        Scene.Select(throne);
        return throne;
    }

    /// <summary>
    /// With no arguments it only flushes what handlers have already queued; that is how Sync uses
    /// it.
    /// </summary>
    static void Send(params CommandDto[] commands)
    {
        foreach (CommandDto command in commands)
        {
            world.QueueCommand(command, Now);
        }
        Harness.Flush();
    }

    /// <summary>Sends what the handler queued, as World does every few seconds; the server acknowledges it.</summary>
    static void Sync()
    {
        // A handler that queued nothing makes the test fail here instead of passing silently.
        Assert.False(world.IsCommandSynced());
        Send();
    }

    static int TroopCount(eEntityAssetId id)
    {
        // Troops is indexed by the asset id minus CharactersFirst, so CharactersFirst itself is
        // slot 0; heroes are counted here too.
        return Player_.Inventory.Troops[(int)id - (int)eEntityAssetIdEnums.CharactersFirst];
    }

    const eEntityAssetId Gladiator = eEntityAssetId.CBS_CHAR_T1_GLADIATOR;
    const eEntityAssetId SingaKing = eEntityAssetId.CBS_CHAR_HERO_SINGA_KING;
    const eSpellId Fury = eSpellId.SPB_ORB_FURY00;

    [Fact]
    public void EveryTroopIsNamedByItsIdAsTheInfoPanelsLookItUp()
    {
        Harness.Boot();
        TelreVo.Ninja.GameData.Localization texts = GameData.Instance.data.Localization;
        // The range is inclusive, so CharactersLast is checked as well.
        for (eEntityAssetId id = eEntityAssetIdEnums.CharactersFirst; id <= eEntityAssetIdEnums.CharactersLast; id++)
        {
            // The lookup returns "UNDEF" for a missing key, which is the value the assertion
            // rejects.
            Assert.NotEqual("UNDEF", texts.Get("MSG_NAME_" + id));
        }
        Assert.NotEqual("UNDEF", texts.Get("MSG_NAME_" + eItemTypeId.ITY_SPELL));
    }

    [Fact]
    public void TrainTroopsQueueRemoveAndFinishAllNow()
    {
        Home();
        UIMain main = Scene.Home();
        TrainingShed shed = Scene.Building<TrainingShed>(Building(eEntityAssetId.BBS_TRAINING_SHED).entity);
        UIBuildTroops troops = main.troops;
        // Snapshots taken before any clicks; the assertions below compare against them.
        int essence = Player_.Inventory.Essence, crystal = Player_.Inventory.Crystal, trained = TroopCount(Gladiator);

        // With no army fort yet, the troops queued wait for room; the shed still opens its queue.
        Scene.Select(shed);
        // The same Gladiator item is clicked twice, queuing two troops that cost 50 essence in
        // all.
        main.OnBuildTroops(main.btnBuildTroops);
        UIBuildTroops_Item gladiator = troops.troopsPanel.GetItemByAssetId(Gladiator);
        troops.troopsPanel.OnTroopsClick(gladiator);
        troops.troopsPanel.OnTroopsClick(gladiator);
        Assert.Equal(WorldEntityState.ErrorIdleFull, shed.Dto.State);
        Assert.Equal(essence - 50, Player_.Inventory.Essence);
        // Closing the panel and selecting the shed again checks that the button is still offered;
        // reopening rebuilds the in-progress list that the remove button is taken from.
        troops.OnBackClick(null);
        Scene.Select(shed);
        Assert.True(main.btnBuildTroops.gameObject.activeSelf);
        main.OnBuildTroops(main.btnBuildTroops);
        UIRepeatButton remove = troops.inProgressTroops[0].transform.FindChild("item_remove_btn").GetComponent<UIRepeatButton>();
        // Two removes undo both clicks, so the essence returns to the snapshot.
        troops.OnTroopRemoveClick(remove);
        troops.OnTroopRemoveClick(remove);
        Assert.Equal(essence, Player_.Inventory.Essence);

        // With a fort the troop trains; finishing all now pays the queue's crystal price.
        Building(eEntityAssetId.BBS_ARMY_FORT);
        troops.troopsPanel.OnTroopsClick(gladiator);
        Assert.Equal(WorldEntityState.InProgress, shed.Dto.State);
        // Priced at Now, before the finish-all button runs, so it can be compared with the
        // crystals spent.
        int cost = shed.GetParamData().GetTotalCrystalCost(Now);
        Assert.True(cost > 0);
        // The update runs before the button so that the panel has priced the queue.
        troops.OnUIUpdate();
        troops.OnBuildAll(troops.buildAll);
        Assert.Equal(trained + 1, TroopCount(Gladiator));
        Assert.Equal(crystal - cost, Player_.Inventory.Crystal);
        Assert.Equal(WorldEntityState.Idle, shed.Dto.State);
        // Sends what the UI queued so that no command is left pending.
        Harness.Flush();
    }

    [Fact]
    public void BuildSpellsQueueCancelAndFinishAllNow()
    {
        UIMain ui = HomeScene();
        UIBuildSpells panel = ui.buildSpells;
        SpellForge forge = Scene.Building<SpellForge>(eEntityAssetId.BBS_SPELL_FORGE, 20, 10);
        Scene.Select(forge);
        int essence = Player_.Inventory.Essence, crystal = Player_.Inventory.Crystal;

        ui.OnBuildSpells(ui.btnBuildSpells);
        UIBuildSpells_Item fury = panel.spellsPanel.allItems.Find(i => i.spellId == Fury);
        panel.spellsPanel.OnSpellClick(fury);
        // Two Fury orbs are queued; the next lines cancel one of them.
        panel.spellsPanel.OnSpellClick(fury);
        // The HUD redraws the queue at the frame's end; the first slot's cancel asks, then removes one.
        StandIn.RunFrame();
        panel.OnSpellRemoveClick(panel.inProgressSpells[0].transform.FindChild("item_remove_btn").GetComponent<UIButton>());
        // The cancel first opens a confirmation; its OK is what removes the orb.
        ui.messageBox.OnOK(ui.messageBox.btnOkay);
        var pd = forge.GetParamData();
        // The two builds took 200 essence and the cancel gave back 50, leaving one Fury in
        // progress.
        Assert.Equal(essence - 200 + 50, Player_.Inventory.Essence);
        Assert.Equal(1, pd.GetInProgressSpellCount(Fury));
        Assert.Equal(WorldEntityState.InProgress, forge.Dto.State);

        // The panel's update prices the queue; its button finishes it.
        panel.OnUIUpdate();
        // The queue's time left, in seconds, is turned into ticks and priced as a speed-up
        // starting at tick 0, matching the crystals the button takes.
        int cost = CrystalHelper.CalculateSpeedupCost(0, System.TimeSpan.FromSeconds(pd.GetQueueSpellsTrainingLeftTime(Now, true)).Ticks);
        panel.OnBuildAll(panel.buildAll);
        Assert.Equal(1, Player_.Inventory.Spells[Fury.ToString()]);
        Assert.Equal(crystal - cost, Player_.Inventory.Crystal);
        Assert.Equal(WorldEntityState.Idle, forge.Dto.State);
        // Finishing the whole queue leaves the forge with no timed event.
        Assert.Null(forge.data.FindEvent());

        // The Tranquility and Levitate orbs are not offered at the forge's second level; at its third each is, at its level-1 price.
        forge.Dto.Level = 2;
        panel.Refresh();
        Assert.False(panel.spellsPanel.allItems.Find(i => i.spellId == eSpellId.SPB_ORB_TRANQUILITY00).isEnabled);
        forge.Dto.Level = 3;
        panel.Refresh();
        // Each pair holds an orb and the price text its item must show.
        foreach (var orb in new[] { (eSpellId.SPB_ORB_TRANQUILITY00, "150"), (eSpellId.SPB_ORB_LEVITATE00, "200") })
        {
            UIBuildSpells_Item item = panel.spellsPanel.allItems.Find(i => i.spellId == orb.Item1);
            Assert.True(item.isEnabled);
            Assert.Equal(orb.Item2, item.trainCostDesc.GetText());
        }
        Sync();
    }

    [Fact]
    public void ResearchTroopFinishNowThenSpellOnItsTimer()
    {
        Home();
        BuildingEntity.Data lab = Building(eEntityAssetId.BBS_RESEARCH_LAB);
        // Create reads the lab entity and SetData binds the rules object to the lab's data; both
        // run again after each change.
        ResearchLabParamData pd = ResearchLabParamData.Create(lab.entity);
        pd.SetData(lab);
        int essence = Player_.Inventory.Essence, crystal = Player_.Inventory.Crystal;

        Assert.True(pd.OnResearchChar(Now, Gladiator));
        // The troop panel sends 6, the value the lab records for a troop (eItemTypeId.ITY_CHAR).
        var start = new ResearchLabStartResearchCommandDto(lab.entity.Id, 6, Gladiator.ToString());
        // A fresh Create reads back the type the lab stored, and it must equal the 6 the command
        // carries.
        Assert.Equal(start.Type, ResearchLabParamData.Create(lab.entity).currentResearchType);
        Assert.Equal(essence - 200, Player_.Inventory.Essence);
        Assert.Equal(WorldEntityState.BUSY, lab.entity.State);

        // Priced from Now to the research event's trigger, the same span OnFinishNow is paid for.
        int cost = CrystalHelper.CalculateSpeedupCost(Now, lab.FindEvent().TicksTrigger);
        // Paying exactly the cost is accepted; the rules test below shows one crystal less is
        // refused.
        Assert.True(pd.OnFinishNow(Now, Player.Instance.UserState.Transaction, cost));
        Assert.Equal(2, Player_.Inventory.ResearchState.TroopsLevel[(int)Gladiator - (int)eEntityAssetIdEnums.CharactersFirst]);
        Assert.Equal(crystal - cost, Player_.Inventory.Crystal);
        Assert.Equal(WorldEntityState.READY, lab.entity.State);
        // Start is sent before its finish-now, so the server sees the research before it is
        // completed.
        Send(start, new ResearchLabFinishNowCommandDto(lab.entity.Id) { Crystal = cost });

        // Rebuilt because the lab's state changed when the troop research finished.
        pd = ResearchLabParamData.Create(lab.entity);
        pd.SetData(lab);
        Assert.True(pd.OnResearchSpell(Now, Fury));
        var spell = new ResearchLabStartResearchCommandDto(lab.entity.Id, (int)eItemTypeId.ITY_SPELL, Fury.ToString());
        Assert.Equal(spell.Type, ResearchLabParamData.Create(lab.entity).currentResearchType);
        // The event completes the spell research without crystals, so the final crystal check only
        // sees the troop's finish-now.
        Assert.True(pd.OnEvent());
        Assert.Equal(2, Player_.Inventory.ResearchState.SpellLevel[Fury.ToString()]);
        Send(spell);
        // After a fresh GetPlayer the server's crystals match the one speed-up paid.
        Assert.Equal(crystal - cost, Harness.Reload().Inventory.Crystal);
    }

    [Fact]
    public void SummonHeroFromACompleteRelicCollection()
    {
        UIMain ui = HomeScene();
        UIHeroPortal_HeroPanel heroes = ui.heroPortal.heroPanel;
        // The throne's prefab is registered so that the portal can place a throne in the scene.
        Scene.BuildingPrefab(eEntityAssetId.BBS_SINGA_KING_THRONE);
        HeroPortal portal = Scene.Building<HeroPortal>(eEntityAssetId.BBS_HERO_PORTAL, 20, 10);
        int[] relics = Player_.Inventory.Relics;
        relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R1] = 3;
        relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R2] = 1;
        Scene.Select(portal);

        // The hero's tile closes the portal and places its throne; the placement's OK builds it.
        ui.OnSummonHeroClick(ui.btnSummonHero);
        // The hero tile is found by heroId among the panel's children and its button is clicked.
        heroes.OnHeroItemClick(System.Array.Find(heroes.GetComponentsInChildren<UIHeroPortal_HeroItem>(), i => i.heroId == SingaKing).heroBtn);
        Assert.False(ui.heroPortal.gameObject.activeSelf);
        // After the tile is clicked the construct mode holds the throne being placed.
        var throne = (HeroThrone)((InputGame_ConstructEntity)InputManager.Instance.modeGame.currMode).selectedEntity;
        UIStatic.Instance.okCancelOption.okButton.OnClick();
        Assert.Equal(0, relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R1] + relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R2]);
        Assert.Equal(WorldEntityState.Building, throne.Dto.State);
        Assert.Equal(1, throne.hero.Level);
        // A summoned hero is counted in the troops array at its own id's slot.
        Assert.Equal(1, TroopCount(SingaKing));
        Assert.True(HeroHelper.CanDeploy(Player_.Inventory, SingaKing));
        Sync();
    }

    [Fact]
    public void UpgradeHeroAndFinishNow()
    {
        UIMain ui = HomeScene();
        UIInfo_Upgrade upgrade = ui.info.upgradeGroup;
        HeroPortal portal = Scene.Building<HeroPortal>(eEntityAssetId.BBS_HERO_PORTAL, 20, 10);
        HeroThrone throne = Throne();
        HeroDto hero = throne.hero;
        // Relics R1 and R5 are set for the upgrade, and the essence is snapshotted after them.
        Player_.Inventory.Relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R1] = 2;
        Player_.Inventory.Relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R5] = 1;
        int essence = Player_.Inventory.Essence, crystal = Player_.Inventory.Crystal;

        // The throne's upgrade button opens the portal's lab on its hero's upgrade; its OK upgrades it.
        ui.OnResearchClick(ui.btnUpgradeHero);
        upgrade.OnOKClick(upgrade.btnOK);
        // The upgrade costs 500 essence; the rules test below refuses it at 499.
        Assert.Equal(essence - 500, Player_.Inventory.Essence);
        Assert.Equal(WorldEntityState.BUSY, portal.Dto.State);
        Assert.Equal(SingaKing, portal.GetUpgradingHeroId());

        // The lab's UI update, once a second, prices the time left; its button pays it.
        int cost = CrystalHelper.CalculateSpeedupCost(Now, portal.data.FindEvent().TicksTrigger);
        StandIn.RunFrame();
        // A one-second game-state update is what lets the lab price the time left before its
        // finish-now button is pressed.
        InputManager.Instance.GameStateUpdate(1f);
        ui.researchLab.main.OnFinishNow(ui.researchLab.main.finishNowButton);
        Assert.Equal(2, hero.Level);
        // The level-2 hero has 600 health, against 500 at level 1 in the tests below.
        Assert.Equal(600f, hero.Health);
        Assert.Equal(WorldEntityState.READY, portal.Dto.State);
        Assert.Equal(eEntityAssetId.CBS_NULL, portal.GetUpgradingHeroId());
        Assert.Equal(crystal - cost, Player_.Inventory.Crystal);
        Sync();
        Assert.Equal(crystal - cost, Harness.Reload().Inventory.Crystal);
    }

    [Fact]
    public void ChooseAHeroSkillItsLevelHasUnlocked()
    {
        UIMain ui = HomeScene();
        UIHeroThrone_SkillPanel skills = ui.heroThrone.skillPanel;
        HeroThrone throne = Throne();
        HeroDto hero = throne.hero;
        // A new hero starts with its first skill equipped.
        Assert.Equal(eSpellId.SPB_SKILL01_SINGA_KING.ToString(), hero.SpellId);

        ui.OnHeroEquipSkillClick(ui.btnHeroEquipSkill);
        skills.OnSkillClick(SkillItem(skills, eSpellId.SPB_SKILL02_SINGA_KING));
        // The click at level 1 leaves the first skill in place.
        Assert.Equal(eSpellId.SPB_SKILL01_SINGA_KING.ToString(), hero.SpellId);

        // The level is set directly and the panel reopened so that it lists the skills again with
        // the new level.
        hero.Level = 2;
        ui.OnHeroEquipSkillClick(ui.btnHeroEquipSkill);
        skills.OnSkillClick(SkillItem(skills, eSpellId.SPB_SKILL02_SINGA_KING));
        Assert.Equal(eSpellId.SPB_SKILL02_SINGA_KING.ToString(), hero.SpellId);
        Sync();
    }

    /// <summary>The skill's button as the panel last listed it.</summary>
    static UIHeroThrone_SkillItem SkillItem(UIHeroThrone_SkillPanel skills, eSpellId skill)
    {
        return System.Array.FindLast(skills.GetComponentsInChildren<UIHeroThrone_SkillItem>(), i => i.spellId == skill);
    }

    [Fact]
    public void PutHeroToSleepAndWakeIt()
    {
        UIMain ui = HomeScene();
        HeroThrone throne = Throne();
        HeroDto hero = throne.hero;

        ui.OnChangeHeroStateClick(ui.btnHeroSleep);
        // Sleep marks the hero's state only; the throne stays Idle, and the hero can't be
        // deployed.
        Assert.Equal(HeroState.Sleep.ToString(), hero.State);
        Assert.False(HeroHelper.CanDeploy(Player_.Inventory, SingaKing));
        Assert.Equal(WorldEntityState.Idle, throne.Dto.State);
        Sync();

        // Waking makes the hero deployable again, and a second Sync sends this change on its own.
        ui.OnChangeHeroStateClick(ui.btnHeroWakeUp);
        Assert.True(HeroHelper.CanDeploy(Player_.Inventory, SingaKing));
        Sync();
    }

    [Fact]
    public void HealHeroInstantly()
    {
        UIMain ui = HomeScene();
        HeroThrone throne = Throne();
        HeroDto hero = throne.hero;
        int crystal = Player_.Inventory.Crystal;
        // A raid on the base hurts the hero: it rests on its throne to regenerate.
        HeroHelper.ReviveAllHeroes(new List<HeroDamageInfoDto> { new HeroDamageInfoDto { Id = hero.Id, Damage = 400 } },
            throne.data.world, Player_.Inventory, GameData.Instance.data, Now);
        Assert.Equal(WorldEntityState.Repairing_HeroRegen, throne.Dto.State);

        // The throne's speed-up multiplier is applied to the base price, which is what the heal
        // button charges.
        int cost = throne.data.ApplySpeedupCostMultiplier(CrystalHelper.CalculateSpeedupCost(Now, throne.data.FindEvent().TicksTrigger));
        Assert.True(cost > 0);
        ui.OnHealHeroClick(ui.btnHeroHeal);
        // Healed back to the level-1 full health of 500.
        Assert.Equal(500f, hero.Health);
        Assert.Equal(HeroState.Ready.ToString(), hero.State);
        Assert.Equal(WorldEntityState.Idle, throne.Dto.State);
        Assert.Equal(crystal - cost, Player_.Inventory.Crystal);
        Sync();
        Assert.Equal(crystal - cost, Harness.Reload().Inventory.Crystal);
    }

    /// <summary>
    /// Ticks from Now, for example Secs(20) is Now plus 200,000,000 ticks, since a tick is 100 ns.
    /// </summary>
    static long Secs(double seconds)
    {
        return Now + System.TimeSpan.FromSeconds(seconds).Ticks;
    }

    [Fact]
    public void Training_RefusesPastTheShedsRoomOrPurseAndWaitsForArmyRoom()
    {
        Home();
        BuildingEntity.Data shed = Building(eEntityAssetId.BBS_TRAINING_SHED);
        var pd = TrainingShedParamData.Create(shed.entity);
        pd.SetData(shed);

        // No army fort yet: the troop is queued but waits, with no timer, for room in the army.
        Assert.True(pd.OnBuildTroops(Now, Gladiator, 1));
        Assert.Equal(WorldEntityState.ErrorIdleFull, shed.entity.State);
        Assert.Null(shed.FindEvent());

        // A count of -1 removes a troop; no Lady Ranger is queued, so it is refused.
        Assert.False(pd.OnBuildTroops(Now, eEntityAssetId.CBS_CHAR_T1_LADY_RANGER, -1));
        // A batch is refused whole when it does not fit beside what is queued.
        int essence = Player_.Inventory.Essence;
        // One Gladiator is already queued, so a batch of the full capacity does not fit and is
        // refused whole.
        Assert.False(pd.OnBuildTroops(Now, Gladiator, pd.MaxTroopsCapacity()));
        Assert.Equal(essence, Player_.Inventory.Essence);
        // Starting from 1 fills the queue exactly to MaxTroopsCapacity.
        for (int i = 1; i < pd.MaxTroopsCapacity(); i++)
        {
            Assert.True(pd.OnBuildTroops(Now, Gladiator, 1));
        }
        Assert.False(pd.OnBuildTroops(Now, Gladiator, 1));

        // One slot is freed, so the refusal at 24 essence can only come from the price.
        pd.OnBuildTroops(Now, Gladiator, -1);
        Player_.Inventory.Essence = 24;
        Assert.False(pd.OnBuildTroops(Now, Gladiator, 1));
        Assert.Equal(24, Player_.Inventory.Essence);
    }

    [Fact]
    public void Training_TimerHandsOverEveryTroopDoneMeanwhile()
    {
        Home();
        BuildingEntity.Data shed = Building(eEntityAssetId.BBS_TRAINING_SHED);
        Building(eEntityAssetId.BBS_ARMY_FORT);
        var pd = TrainingShedParamData.Create(shed.entity);
        pd.SetData(shed);
        int troops = TroopCount(Gladiator);
        pd.OnBuildTroops(Now, Gladiator, 3);
        long trigger = shed.FindEvent().TicksTrigger;
        // Three troops are queued and the first one's timer ends 20 s after Now.
        Assert.Equal(Secs(20), trigger);

        // Collected 45 s after the first troop's timer: that one and two more of 20 s each.
        pd.OnEvent(trigger, trigger + System.TimeSpan.FromSeconds(45).Ticks);
        Assert.Equal(troops + 3, TroopCount(Gladiator));
        // The queue is empty after the hand-over, and the shed goes back to Idle.
        Assert.Null(pd.GetFirstData());
        Assert.Equal(WorldEntityState.Idle, shed.entity.State);
    }

    [Fact]
    public void SpellForge_RefusesWhenFullOrUnpaidAndItsTimerDeliversTheOrbs()
    {
        Home();
        BuildingEntity.Data forge = Building(eEntityAssetId.BBS_SPELL_FORGE);
        var pd = new SpellForgeParamData();
        pd.SetData(forge);
        // Nothing is queued, so removing a Fury is refused.
        Assert.False(pd.OnRemoveSpell(Fury, Now));
        Assert.True(pd.OnBuildSpell(Fury, Now));
        Assert.True(pd.OnBuildSpell(Fury, Now));
        long trigger = forge.FindEvent().TicksTrigger;
        // Sixty seconds past the first trigger covers both orbs, so both are delivered in one
        // call.
        pd.OnEvent(forge, trigger, trigger + System.TimeSpan.FromSeconds(60).Ticks);
        Assert.Equal(2, Player_.Inventory.Spells[Fury.ToString()]);
        Assert.Equal(WorldEntityState.Idle, forge.entity.State);

        // The forge holds two orbs and queues two more.
        Assert.True(pd.OnBuildSpell(Fury, Now));
        Assert.True(pd.OnBuildSpell(Fury, Now));
        Assert.True(pd.IsFull());
        Assert.False(pd.OnBuildSpell(Fury, Now));

        // One orb is removed so that the refusal at 99 essence can only come from the price.
        pd.OnRemoveSpell(Fury, Now);
        Player_.Inventory.Essence = 99;
        Assert.False(pd.OnBuildSpell(Fury, Now));
        Assert.Equal(99, Player_.Inventory.Essence);
    }

    [Fact]
    public void Research_RefusesABusyOrTooLowLabTheTopLevelAndShortPayment()
    {
        Home();
        BuildingEntity.Data lab = Building(eEntityAssetId.BBS_RESEARCH_LAB);
        ResearchLabParamData pd = ResearchLabParamData.Create(lab.entity);
        pd.SetData(lab);
        CharacterRequireProperties req;
        SpellRequireProperties spellReq;
        // The level-1 lab refuses the Lady Ranger before any research starts.
        Assert.False(pd.CanResearchChar(eEntityAssetId.CBS_CHAR_T1_LADY_RANGER, out req));

        Assert.True(pd.OnResearchChar(Now, Gladiator));
        // While the troop research runs, the lab refuses a spell.
        Assert.False(pd.CanResearchSpell(Fury, out spellReq));
        int crystal = Player_.Inventory.Crystal;
        int cost = CrystalHelper.CalculateSpeedupCost(Now, lab.FindEvent().TicksTrigger);
        // One crystal short of the price is refused, and nothing is taken.
        Assert.False(pd.OnFinishNow(Now, Player.Instance.UserState.Transaction, cost - 1));
        Assert.Equal(crystal, Player_.Inventory.Crystal);

        Assert.True(pd.OnEvent());
        Assert.Equal(2, Player_.Inventory.ResearchState.TroopsLevel[(int)Gladiator - (int)eEntityAssetIdEnums.CharactersFirst]);
        // Once the Gladiator is at level 2, this lab offers it no further research.
        Assert.False(pd.CanResearchChar(Gladiator, out req));

        // The lab's own finish-now, short of crystals, charges nothing and the research runs on.
        Scene.Home();
        ResearchLab building = Scene.Building<ResearchLab>(eEntityAssetId.BBS_RESEARCH_LAB, 20, 10);
        pd = ResearchLabParamData.Create(building.data.entity);
        pd.SetData(building.data);
        Assert.True(pd.OnResearchSpell(Now, Fury));
        // With the crystals emptied, the building's finish-now must fail and leave the timer and
        // the BUSY state in place.
        Player_.Inventory.Crystal = 0;
        Assert.False(building.FinishResearchNow(Now));
        Assert.NotNull(building.data.FindEvent());
        Assert.Equal(WorldEntityState.BUSY, building.Dto.State);
    }

    [Fact]
    public void Heroes_SummonAndUpgradeRefusedWithoutTheRelicsOrWhileAnUpgradeRuns()
    {
        Home();
        BuildingEntity.Data portal = Building(eEntityAssetId.BBS_HERO_PORTAL);
        int[] relics = Player_.Inventory.Relics;
        relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R1] = 2;
        relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R2] = 1;
        // A level-0 throne stands for the summon; with R1 at 2 and R2 at 1 its relic cost is
        // refused and the relics stay.
        BuildingEntity.Data newThrone = Building(eEntityAssetId.BBS_SINGA_KING_THRONE, 0);
        Assert.False(newThrone.DeductRelicCost());
        Assert.Equal(2, relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R1]);
        // Removed so that the throne that Throne adds next is the only one in the world.
        Player_.World.Entities.Remove(newThrone.entity);

        BuildingEntity.Data throne;
        HeroDto hero = Throne(out throne);
        var pd = new HeroPortalParamData();
        pd.SetData(portal);
        int essence = Player_.Inventory.Essence;
        // R5 is still missing, so the upgrade is refused and no essence is taken.
        Assert.False(pd.OnUpgradeHero(SingaKing, Now));
        Assert.Equal(essence, Player_.Inventory.Essence);

        relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R5] = 1;
        // The relics are complete but the essence is short: both stay where they were.
        Player_.Inventory.Essence = 499;
        Assert.False(pd.OnUpgradeHero(SingaKing, Now));
        Assert.Equal(499, Player_.Inventory.Essence);
        Assert.Equal(2, relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R1]);
        Assert.Equal(1, relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R5]);
        // The portal's timer is taken (its own event): the essence is paid back and the relics kept.
        Player_.Inventory.Essence = essence;
        Assert.True(WorldDtoHelper.AddEvent(Player_.World, Now, 60, portal.entity.Id, Now));
        Assert.False(pd.OnUpgradeHero(SingaKing, Now));
        Assert.Equal(essence, Player_.Inventory.Essence);
        Assert.Equal(2, relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R1]);
        Assert.Equal(1, relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R5]);
        // Freeing the portal's timer lets the upgrade go through.
        Player_.World.Events.Remove(WorldDtoHelper.FindEvent(Player_.World, portal.entity.Id));
        Assert.True(pd.OnUpgradeHero(SingaKing, Now));
        // The relics are put back so that the refusal that follows comes only from the upgrade
        // already running.
        relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R1] = 2;
        relics[(int)eRelicId.RBS_CHAR_HERO_SINGA_KING_RELIC_R5] = 1;
        Assert.False(pd.OnUpgradeHero(SingaKing, Now));
        // That upgrade has not finished, so the hero is still at level 1.
        Assert.Equal(1, hero.Level);
    }

    [Fact]
    public void Heroes_RegenerateInProportionToTheDamageAndWakeWithWhatTheyRegained()
    {
        Home();
        BuildingEntity.Data throne;
        HeroDto hero = Throne(out throne);
        // Half of the level-1 health of 500 is left.
        hero.Health = 250;

        // Half the health lost: half the 600 s regeneration.
        Assert.True(HeroHelper.GotoSleep(throne.world, hero, GameData.Instance.data, Now));
        Assert.Equal(Secs(300), throne.FindEvent().TicksTrigger);
        Assert.Equal(WorldEntityState.Repairing_HeroRegen, throne.entity.State);
        // A hero already asleep can't be put to sleep again.
        Assert.False(HeroHelper.GotoSleep(throne.world, hero, GameData.Instance.data, Now));

        // Woken 150 s in: a quarter of the health is back.
        Assert.True(HeroHelper.WakeUp(throne.world, hero, GameData.Instance.data, Secs(150)));
        // 250 is lost over a 300 s rest, so 150 s in restores 125: 250 + 125 = 375.
        Assert.Equal(375f, hero.Health);
        Assert.Null(throne.FindEvent());
        Assert.Equal(WorldEntityState.Idle, throne.entity.State);

        // Left to rest, the throne's event (HeroThrone.OnEvent) brings it back whole.
        Assert.True(HeroHelper.GotoSleep(throne.world, hero, GameData.Instance.data, Now));
        EventDto regen = throne.FindEvent();
        // Woken at the event's trigger time with that event, the hero returns at full health.
        Assert.True(HeroHelper.WakeUp(throne.world, hero, GameData.Instance.data, regen.TicksTrigger, false, regen));
        Assert.Equal(500f, hero.Health);
        Assert.True(HeroHelper.CanDeploy(Player_.Inventory, SingaKing));
    }
}
