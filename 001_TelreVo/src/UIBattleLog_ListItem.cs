/*
 * Renders one row of the battle log from an attack record and turns touches on the row into events
 * for the owning list. Set must run before the row is used, since it fills every label, icon and
 * button and stores the index and record that the replay and revenge handlers read. OnDrag and
 * OnUp share the isDragging flag so that a touch ending a drag is not also reported as a click.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIBattleLog_ListItem : UIEntity
{
	public delegate void TapEventHandler(UIBattleLog_ListItem item);

	public AttackInfoDto Info { get; set; }

	public UITextMeshShadow attackerNameLabel;
	public UITextMeshShadow attackerValorLabel;

	public exSpriteBorder bg;

	public exSpriteBorder resultHeaderBg;
	public UITextMeshShadow resultHeaderLabel;
	public UITextMeshShadow resultDeltaRating;

	public exSprite[] trophies;

	public UIButton replayButton;
	public UIButton revengeButton;
	public UITextMeshShadow replayLabel;
	public UITextMeshShadow revengeLabel;

	public exSprite guildCrest;
	public UITextMeshShadow guildLabel;

	public UIResourceLabel[] resources;

	public UITextMeshShadow attackTimeLabel;

	public UIHBox troops;
	public exClipping troopsClipper;
	public UITextMeshShadow destroyedLabel;
	
	public UITextMeshShadow noTroopsDeployedLabel;

	public event TapEventHandler evClickItem;
	public event TapEventHandler evDragItem;

	private int itemIndex;
	/// <summary>
	/// OnDrag sets this and the next OnUp consumes it, skipping the click event; Set also clears it
	/// when the row is reused.
	/// </summary>
	private bool isDragging;

	////////////////////////////////////////////////////////////////////////////

	private static Color[] ItemBgDefaultColor = new Color[]
    {
        Color.white, new Color(0.90196079f, 0.874509811f, 0.823529422f)
    };

	/// <summary>
	/// Header background for the result: the first entry when the attacker earned at least one
	/// star, the second otherwise.
	/// </summary>
	private static Color[] ResultColor = new Color[]
    {
        new Color(0.788235307f, 0.341176509f, 0.341176509f), new Color(0.980392158f, 0.7411765f, 0.09411765f)
    };

	////////////////////////////////////////////////////////////////////////////

	public override string debugName()
	{
		return "UIBattleLog_ListItem";
	}

	////////////////////////////////////////////////////////////////////////////

	public override void Start()
	{
		base.Start();

		replayButton.evClick += OnReplay;
		revengeButton.evClick += OnRevenge;
	}

	////////////////////////////////////////////////////////////////////////////

	public void Set(int index, AttackInfoDto info)
	{
		Info = info;
		// The index is the row's position in the log; its parity picks the background (index 5
		// gives 5 & 1 = 1, the second color), and it is later passed to the replay loader.
		itemIndex = index;

		// Alternating row background.
		bg.color = ItemBgDefaultColor[index & 1];

		// Attacker info.
		attackerNameLabel.SetText(info.AttackerName);
		attackerValorLabel.SetText(info.AttackerRating.ToString());

		// Result (Win, Lost).
		TelreVo.Ninja.GameData.Localization Localization = GameData.Instance.data.Localization;
		// won is true as soon as the attacker earned any star; it selects the header color, the
		// header text and the rating delta color.
		bool won = info.AttackerNumStars != 0;

		resultHeaderBg.color = won ? ResultColor[0] : ResultColor[1];
		resultHeaderLabel.SetText(Localization.Get(won ? eLocalizationId.MSG_GEN_NOTIFY_ALERT_ATTACKED_WIN : eLocalizationId.MSG_GEN_NOTIFY_ALERT_ATTACKED_LOSS));

		SetTrophies(info.AttackerNumStars);

		SetGuildInfo(info);
		SetResources(info);
		SetDeployedUnits(info);

		// Result rating delta (Win, Lost).
		resultDeltaRating.SetSkinColor(won ? UITextMeshShadow.SkinColor.s_GarnetBright : UITextMeshShadow.SkinColor.s_OrangeMedium);
		resultDeltaRating.SetText(info.MyRatingDelta.ToString());

		// Percentage destroyed.
		destroyedLabel.SetText(info.PerDestroyed.ToString() + "%");

		// Revenge and replay buttons.
		revengeButton.gameObject.SetActive(info.CanRevenge);
		revengeLabel.gameObject.SetActive(!info.CanRevenge);

		replayButton.gameObject.SetActive(info.ReplayAvailable);
		replayLabel.gameObject.SetActive(!info.ReplayAvailable);

		// Attack time.
		string timeString = Localization.Get(eLocalizationId.MSG_GEN_NOTIFY_AGE);
		// Age is the gap between the current UTC time and the stored attack ticks; an attack two
		// hours old gives a TimeSpan of 2:00:00, which is formatted and inserted into the
		// localized age template.
		timeString = string.Format(timeString, StringUtils.FormatTimeString(System.TimeSpan.FromTicks(System.DateTime.UtcNow.Ticks - info.TimeOfAttackTicks), string.Empty));
		attackTimeLabel.SetText(timeString);

		isDragging = false;
	}

	////////////////////////////////////////////////////////////////////////////

	public override bool OnUp(Vector2 pos, bool retainHit)
	{
		// With no click listener the touch is accepted without further handling; otherwise a touch
		// that ends a drag only resets the flag and returns false instead of raising the click.
		if (evClickItem == null)
		{
			return true;
		}

		if (isDragging)
		{
			isDragging = false;
			return false;
		}

		evClickItem(this);

		return true;
	}

	////////////////////////////////////////////////////////////////////////////

	public override bool OnDrag(Vector2 pos, Vector2 delta)
	{
		// Marks the touch as a drag so the following OnUp raises no click, and notifies the list,
		// which closes its action menu.
		if (evDragItem == null)
		{
			return true;
		}

		isDragging = true;

		evDragItem(this);

		return false;
	}

	////////////////////////////////////////////////////////////////////////////

	private void SetTrophies(int numStars)
	{
		// All three slots are first reset to the empty trophy, then the first numStars are
		// switched to the full one; with 2 stars, slots 0 and 1 are full and slot 2 is empty. Both
		// sprite indices come from the first slot's atlas.
		exAtlas atlas = trophies[0].atlas;

		int emptyIdx = atlas.GetIndexByName("Menu_RAID_ResultScreen_Trophy_Empty");
		int fullIdx = atlas.GetIndexByName("Menu_RAID_ResultScreen_Trophy");

		for (int i = 0; i < 3; ++i)
		{ 
			trophies[i].SetSprite(atlas, emptyIdx, true);
		}

		for (int i = 0; i < numStars; ++i)
		{
			trophies[i].SetSprite(atlas, fullIdx, true);
		}
	}

	////////////////////////////////////////////////////////////////////////////

	private void SetGuildInfo(AttackInfoDto info)
	{
		// The crest is hidden when either the guild name or the guild id is null or empty; the
		// crest and name are filled only when both are present.
		if (string.IsNullOrEmpty(info.AttackerGuildName) || string.IsNullOrEmpty(info.AttackerGuildId))
		{
			guildCrest.gameObject.SetActive(false);
			return;
		}

		guildCrest.gameObject.SetActive(true);
		UIGuildCrest.Set(guildCrest, info.AttackerGuildCrest);
		guildLabel.SetText(info.AttackerGuildName);
	}

	////////////////////////////////////////////////////////////////////////////

	private void SetResources(AttackInfoDto info)
	{
		// All three slots are hidden first, then each nonzero resource fills the next free slot in
		// the order gold dust, essence, rainbow essence. With gold 0, essence 500 and rainbow 20,
		// slot 0 shows essence, slot 1 shows rainbow and slot 2 stays hidden.
		int i = 0;

		for (i = 0; i < 3; ++i)
		{
			resources[i].gameObject.SetActive(false);
		}

		i = 0;

		if (info.GoldDustTaken != 0)
		{
			resources[i].Set(eItemTypeId.ITY_GOLD_DUST, info.GoldDustTaken, UIResourceLabel.State.s_Normal);
			resources[i].gameObject.SetActive(true);
			++i;
		}

		if (info.EssenceTaken != 0)
		{
			resources[i].Set(eItemTypeId.ITY_ESSENCE, info.EssenceTaken, UIResourceLabel.State.s_Normal);
			resources[i].gameObject.SetActive(true);
			++i;
		}

		if (info.RainbowEssenceTaken != 0)
		{
			resources[i].Set(eItemTypeId.ITY_RAINBOWESSENCE, info.RainbowEssenceTaken, UIResourceLabel.State.s_Normal);
			resources[i].gameObject.SetActive(true);
			++i;
		}
	}

	////////////////////////////////////////////////////////////////////////////

	private void SetDeployedUnits(AttackInfoDto info)
	{
		// Appends one icon per deploy entry to the troops box and routes each icon through
		// AddClipping so it is cut to the troops clipping area.
		var list = info.DeployInfos;

		foreach (var unit in list)
		{
			var bar = troops.NewAppendItem();
			var icon = bar.GetComponent<UIUnitDeployedIcon>();

			// Type is compared against item type ids for characters and buildings, but against an
			// entity type id for spells; an entry matching none still gets an appended icon that
			// is left unset.
			if (unit.Type == (int)eItemTypeId.ITY_CHAR)
			{
				icon.SetChar((eEntityAssetId)unit.Id, unit.Count, unit.Level);
			}
			else if (unit.Type == (int)eItemTypeId.ITY_BUILD)
			{
				icon.SetGuildFort();
			}
			else if (unit.Type == (int)eEntityTypeId.BTY_ARM_SPELL)
			{
				icon.SetOrb((eSpellId)unit.Id, unit.Count, unit.Level);
			}

			AddClipping(icon.gameObject, troopsClipper);
		}

		noTroopsDeployedLabel.SetActive(list.Count == 0);
		if (noTroopsDeployedLabel.gameObject.activeSelf)
		{
			string str = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_TROOPS_USED) +
						 " " + GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_BUILD_TIME_INSTANT);
			noTroopsDeployedLabel.SetText(str);
		}
	}
	
	////////////////////////////////////////////////////////////////////////////

	private void OnReplay(object sender)
	{
		UniversalLogger.LogInfo("[UIBattleLog_ListItem] OnReplay");
		
		// Passes the row's log index from Set, so the replay loaded is the one at that position in
		// the battle log.
		GameStateManager.Instance.LoadReplayTransition(itemIndex);
	}

	////////////////////////////////////////////////////////////////////////////

	private void OnRevenge(object sender)
	{
		UniversalLogger.LogInfo("[UIBattleLog_ListItem] OnRevenge");

		if (!Player.Instance.UserState.HaveAnyTroops())
		{
			string errorMsg = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_NO_TROOPS);
			UIStatic.Instance.logger.LogInfo(errorMsg);
			return;
		}

		// With no immunity left the revenge starts at once; otherwise a modal popup asks first,
		// and only its confirm callback starts the revenge while its cancel callback does nothing.
		if (Player.Instance.UserState.GetImmunityTicksLeft() <= 0)
		{
			LoadRevengeState();
		}
		else
		{
			// Attacking removes immunity.
			string title = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_POPUP_IMMUNITY_REMOVAL_TITLE);
			string message = GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_POPUP_IMMUNITY_REMOVAL);

			// Warn the player.
			GUIController.Instance.ModalPopup.Open(title, message, delegate { LoadRevengeState(); }, delegate { }, null, string.Empty, string.Empty);
		}

	}

	////////////////////////////////////////////////////////////////////////////

	public void AddClipping(GameObject obj, exClipping clipping)
	{
		// The shaders come from whichever main UI exists. UIBattleMain supplies only the font
		// shader, so in that case clipShader stays null and sprites are not switched to clipping
		// below.
		Shader clipFontShader = null;
		Shader clipShader = null;

		if (UIMain.Instance != null)
		{
			clipFontShader = UIMain.Instance.clippingFontShader;
			clipShader = UIMain.Instance.clippingShader;
		}
		else if (UIBattleMain.Instance != null)
		{
			clipFontShader = UIBattleMain.Instance.clippingFontShader;
		}
		else
		{
			UniversalLogger.LogError("Cannot find clipping shader in main UI. Missing UIMain or UIBattleMain");
		}

		if (clipping == null || !clipping.enabled) { return; }

		//-- set textmesh or mesh for clipping
		TextMesh txtMesh = obj.GetComponent<TextMesh>();

		if (txtMesh != null)
		{
			Renderer renderer = obj.renderer;

			if (renderer != null && renderer.sharedMaterial != null)
			{
				Texture2D tex = renderer.sharedMaterial.mainTexture as Texture2D;

				if (tex != null)
				{
					// One clipping material is kept per texture in the clipping component's table:
					// the first object using a texture creates and registers it, and later objects
					// reuse the stored material.
					if (!clipping.textureToClipMaterialTable.ContainsKey(tex))
					{
						renderer.material = new Material(clipFontShader);
						renderer.material.mainTexture = tex;
						clipping.AddClipMaterial(tex, renderer.material);
					}
					else
					{
						renderer.material = clipping.textureToClipMaterialTable[tex];
					}
				}
			}
		}

		//-- set clipping for exSprite
		if (obj.GetComponent<exSpriteBase>() != null && clipShader != null)
		{
			Renderer renderer = obj.renderer;
			if (renderer != null && renderer.sharedMaterial != null)
			{
				Texture2D tex = renderer.sharedMaterial.mainTexture as Texture2D;
				if (tex != null)
				{
					if (!clipping.textureToClipMaterialTable.ContainsKey(tex))
					{
						renderer.material = new Material(clipShader);
						renderer.material.mainTexture = tex;
						clipping.AddClipMaterial(tex, renderer.material);
					}
					else
					{
						renderer.material = clipping.textureToClipMaterialTable[tex];
					}
				}
			}
		}

		//-- set clipping for children
		foreach (Transform child in obj.transform)
		{
			if (child.gameObject == obj)
			{
				continue;
			}

			AddClipping(child.gameObject, clipping);
		}
	}

	////////////////////////////////////////////////////////////////////////////

	private void LoadRevengeState()
	{
		// Starts a PvP battle against the attacker recorded in this row's Info.
		GameStateManager.Instance.LoadPvPTransition("Battle", new BattleGameState(null, false, eMapId.LBS_NULL, eMapModeId.LMT_NULL, 0, 0, -1), false, Info.AttackerId);
	}
}
