/*
 * One tile in the spell panel. SetSpell binds the tile to a spell id and forge, or makes it a
 * dimmed filler for SPB_NULL. UpdateSpell runs through the panel from UIBuildSpells.Refresh. From
 * the research level, the unlock requirement and forge fullness, it decides whether the tile can
 * be built and shows either the cost or the requirement text. While the tile is held, each UI tick
 * animates it and sends a build click to the panel every 0.08 s, so holding queues repeatedly;
 * release restores 0.8 s.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.GameData;

public class UIBuildSpells_Item : UIButton
{
	public eSpellId							spellId;
	public int								spellLevel;
	public UITextMeshShadow					trainCostDesc;

	public UITextMeshShadow inProgressCount;
	/// <summary>
	/// Text of the unmet unlock requirement. It is empty for blank or unlocked tiles, and the panel
	/// reads it when the tile is clicked.
	/// </summary>
	public string requirementDescStr = string.Empty;
	public UITextMeshShadow					requirementDesc;
	public UITextMeshShadow					countText;
	public exSpriteBorder					countBg;
	public UITextMeshShadow					lvText;
	public UIInfo_PropImg					img;
	public UIButton							infoBtn;
	SpellForge mSpellForge;
	/// <summary>
	/// Whether the tile can be built, as decided by the last UpdateSpell. It is false for blank
	/// tiles and whenever the forge is full.
	/// </summary>
	bool mEnabled = false;
	bool isPressed;
	public bool isEnabled {
		get { return mEnabled; }
	}

	public override string debugName() {
		return "UIBuildSpells_Item";
	}

	public void SetSpell(eSpellId spellId, SpellForge spell_forge_ent)
	{
		mSpellForge = spell_forge_ent;
		this.spellId = spellId;

		if( spellId == eSpellId.SPB_NULL )
		{
			infoBtn.SetActive(false);
			requirementDescStr = string.Empty;
			mEnabled			= false;
			// Blank tiles also disable the base button, whereas UpdateSpell changes only mEnabled.
			Enabled				= false;
			trainCostDesc.gameObject.SetActive(false);
			requirementDesc.gameObject.SetActive(false);
			lvText.gameObject.SetActive(false);
			countText.gameObject.SetActive(false);
			inProgressCount.gameObject.SetActive(false);
			
			exSprite sprite		= img.GetComponent<exSprite>();
			sprite.color		= new Color(1, 1, 1, 0.5f);
			return;
		}
		
		
		// Level 1 is used only for the first image; UpdateSpell replaces it with the researched
		// level.
		spellLevel = 1;
		
		GameObject go = img.gameObject;
		img.SetImage(spellId, spellLevel, UIInfo_PropImg.ImageMode.IM_SLICE);
		UIMain.Instance.buildSpells.spellsPanel.ForceAddPanel(go);
		
		isPressed = false;
		
		// Turns on the periodic OnUIUpdate calls that drive hold-to-repeat building.
		isEnableUpdateUICallBack = true;
		uiUpdateInterval = 0.8f;
		
		infoBtn.AddUniqueEventHandler(OnInfoClicked);
		
		animationSpeed = 3f;
	}

	public void UpdateSpell(bool is_full, bool is_inventory_full)
	{
		// The count background turns red when ready spells fill storage.
		if( is_inventory_full )
		{
			countBg.color = new Color(1, 0, 0, 0.6f);
		}
		else
		{
			countBg.color = new Color(0.2f, 0.2f, 0.2f, 0.8f);
		}
		exSprite sprite = img.GetComponent<exSprite>();
		requirementDescStr = string.Empty;

		if( spellId == eSpellId.SPB_NULL )
		{
			return;
		}

		SpellData			spellData	= GameData.Instance.data.SpellData;
		spellLevel						= ResearchHelper.GetAvailableSpellLevel(spellId, Player.Instance.MapState.Dto.Inventory.ResearchState);
		SpellRequireProperties rp		= spellData.GetRequireProperties(spellId, spellLevel);
		Localization					loc	= GameData.Instance.data.Localization;

		// Buildable only when requirement data exists for this level and the forge meets its
		// unlock condition. Missing data leaves the tile locked with empty requirement text.
		mEnabled						= rp != null && mSpellForge.data.CanUnlock(rp.unlockReqType, rp.unlockReqValue);

		if (!mEnabled)
		{
			trainCostDesc.gameObject.SetActive(false);
			requirementDesc.gameObject.SetActive(true);

			requirementDescStr = rp != null ? loc.GetUnlockRequiredMessage(rp.unlockReqType, rp.unlockReqValue) : string.Empty;

			requirementDesc.SetText(requirementDescStr, 180);

			lvText.gameObject.SetActive(false);

			inProgressCount.gameObject.SetActive(false);

			sprite.color				= new Color(1, 1, 1, 0.5f);
		}
		else
		{
			trainCostDesc.gameObject.SetActive(true);
			requirementDesc.gameObject.SetActive(false);

			lvText.gameObject.SetActive(true);

			inProgressCount.gameObject.SetActive(true);

			// The cost turns red when paying payAmt would fail the inventory check.
			if( mSpellForge.data.CanAdd(rp.payType, -rp.payAmt, Player.Instance.UserState.InventoryMax) == false )
			{
				trainCostDesc.SetSkinColor(UITextMeshShadow.SkinColor.Red);
			}
			else
			{
				trainCostDesc.SetSkinColor(UITextMeshShadow.SkinColor.Essence);
			}
			trainCostDesc.SetText(rp.payAmt.ToString());

			sprite.color				= new Color(1, 1, 1, 1);
		}

		int count						= 0;
		string spellIdString			= spellId.ToString();
		var inventoryDto				= Player.Instance.MapState.Dto.Inventory;
		// The ready count is read from the inventory dictionary keyed by the spell id string; a
		// missing key means 0.
		if (inventoryDto.Spells.ContainsKey(spellIdString))
		{
			count = inventoryDto.Spells[spellIdString];
		}
		
		SpellForgeParamData pd			= mSpellForge.GetParamData();
		if( pd != null )
		{
			int inProgressCountInt = pd.GetInProgressSpellCount(spellId);
			inProgressCount.SetText("x" + inProgressCountInt);

			// The queued badge is hidden when none of this spell is queued.
			if (inProgressCountInt == 0)
			{
				inProgressCount.gameObject.SetActive(false);
			}
		}
		
		countText.SetText(count.ToString());
		
		lvText.SetText("Lv " + spellLevel);
		
		GameObject panelGO				= UIMain.Instance.buildSpells.spellsPanel.gameObject;
		
		// Fullness is applied after the texts are drawn, so a full forge still shows the cost but
		// the tile is sepia and does not build.
		if( is_full )
		{
			mEnabled = false;
		}
		if( isEnabled )
		{
			UIMain.Instance.RemoveSepiaToneClipping(panelGO, img.gameObject);
		}
		else
		{
			UIMain.Instance.SetSepiaToneClipping(panelGO, img.gameObject);
		}
	}

	public override bool OnDown(Vector2 pos)
	{
		isPressed = true;
		return base.OnDown(pos);
	}
	
	public override bool OnMultiTouch(InputManager.MyTouch[] touches)
	{
		// A second touch counts as a release, which stops the hold-to-repeat.
		OnUp(touches[0].pos, false);
		return base.OnMultiTouch(touches);
	}

	public override bool OnUp(Vector2 pos, bool retainHit)
	{
		isPressed = false;
		uiUpdateInterval = 0.8f;
		return base.OnUp(pos, retainHit);
	}

	public override void OnUIUpdate()
	{
		if (isPressed)
		{
			// On each tick while held, the tile plays a press animation and submits a build click,
			// then shortens the interval to 0.08 s.
			StartDownAnimation(0.03f);
			UIMain.Instance.buildSpells.spellsPanel.OnSpellClick(this);
			uiUpdateInterval = 0.08f;
		}

		base.OnUIUpdate();
	}

	public void OnInfoClicked(UIButton sender)
	{
		UIInfo info								= UIMain.Instance.info;
		UIMain.Instance.OpenInfo();
		info.isUpgradeInfo						= false;
		info.SetSpell(spellId);
	}
}
