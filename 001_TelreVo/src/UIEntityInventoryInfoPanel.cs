/*
 * A button-based inventory slot that shows either a character or a spell with its count and level,
 * plus a health bar for heroes. Set picks the kind and fills the icon. SetCount updates the count
 * label and starts a one-second scale bounce, which OnUpdate plays out each frame. Highlight lifts
 * the slot 60 units and tints it, and a zero count greys the slot out.
 */
using TelreVo.Ninja.Game.Shared;
using UnityEngine;

public class UIEntityInventoryInfoPanel : UIButton
{
	public eEntityAssetId entityId;
	public eSpellId spellId;
	public UIUnitDeployedIcon icon;
	public int count;
	public exSprite bg;
	public UITextMeshShadow countLabel;
	public UITextMeshShadow levelLabel;
	public UIHealthbar healthBar;
	public eItemTypeId typeId { get; private set; }

	private float bounceTimer = 0;
	private exSprite iconBacking;
	private Transform cacheTransform;
    private static Color SelColor = new Color(0.08f, 0.72f, 1, 1);
	private static Color DisabledColor = new Color(1, 1, 1, 0.333f);


	public UIEntityInventoryInfoPanel()
	{
		this.entityId = eEntityAssetId.NULL;
		this.spellId = eSpellId.NULL;
	}

	public override void Awake()
	{
		base.Awake();
		cacheTransform = transform;
		// iconBacking is the exSprite on the icon's own object, tinted along with bg whenever the
		// count is zero.
		iconBacking = icon.GetComponent<exSprite>();
		bounceTimer = 0;
	}

	public override void Start()
    {
        base.Start();
    }


	public override void OnUpdate(float deltaT)
	{
		base.OnUpdate(deltaT);
		if(bounceTimer > 0)
		{
			bounceTimer -= deltaT;
			if(bounceTimer <= 0)
			{
				cacheTransform.localScale = Vector3.one;
				bounceTimer = 0;
			}
			else
			{
				// The curve is sampled at 1 - bounceTimer, so a timer running from 1 down to 0
				// walks the curve from 0 to 1; with 0.3 seconds left it samples 0.7.
				float scale = CurveHelper.Instance.UISpeechBubbleShow.Evaluate(1 - bounceTimer);
				cacheTransform.localScale = Vector3.one * scale;
			}
		}
    }
	public void Highlight(bool highlight)
    {
        if (highlight)
        {
			if(count == 0)
			{
				bg.color = DisabledColor;
				iconBacking.color = DisabledColor;
				icon.SetDisabled();
			}
			else
			{
				bg.color = SelColor;
			}
			// The offset is relative, so the slot only returns to its start when each true call is
			// matched by one false call.
			cacheTransform.localPosition += Vector3.up * 60;
		}
        else
        {
			if(count == 0)
			{
				bg.color = DisabledColor;
				iconBacking.color = DisabledColor;
				icon.SetDisabled();
			}
			else
			{
				bg.color = Color.white;
			}

			cacheTransform.localPosition -= Vector3.up * 60;
		}
    }

	public override string debugName() { return "UIEntityInventoryInfoPanel"; }
	public void Set(eEntityAssetId asset, int count, int level)
	{
		this.entityId = asset;
		this.spellId = eSpellId.NULL;
		this.count = count;
		this.typeId = eItemTypeId.ITY_CHAR;

		icon.SetChar(asset, count, level);

		if(eEntityAssetIdEnums.IsHeroes(asset))
		{
			if(healthBar.gameObject.activeSelf == false)
			{
				var h = HeroHelper.GetHero(Player.Instance.UserState.Dto.Inventory, asset);
				if(h != null)
				{
					var p = GameData.Instance.data.CharacterData.GetLevelProperties(asset, h.Level);

					healthBar.Initialize(false, false);
					healthBar.isPermanent = true;
					// Health is shown as a fraction of the maximum health for the hero's current
					// level.
					healthBar.Show(h.Health / p.healthPoints, false);
				}
			}
		}
		else if(healthBar.gameObject.activeSelf)
		{
			healthBar.gameObject.SetActive(false);
		}
	}

	public void Set(eSpellId spell, int count, int level)
	{
		this.entityId = eEntityAssetId.NULL;
		this.spellId = spell;
		this.count = count;
		this.typeId = eItemTypeId.ITY_SPELL;
		
		icon.SetOrb(spell, count, level);

		if(healthBar.gameObject.activeSelf)
		{
			healthBar.gameObject.SetActive(false);
		}
	}

	public void SetGuidFort()
	{
		SetText(eLocalizationId.MSG_NAME_PAC_GUILD);

		this.entityId = eEntityAssetId.BBS_GUILD_FORT;
		this.spellId = eSpellId.NULL;
		this.typeId = eItemTypeId.ITY_BUILD;
		SetCount(1);

		icon.SetGuildFort();
	}

	public void SetCount(int count)
	{
		// An unchanged count returns early, so neither the bounce nor the label refresh happens;
		// Set writes count directly, so calling SetCount with that same number right after Set
		// does nothing.
		if(this.count == count)
			return;
		bounceTimer = 1;
		this.count = count;
		countLabel.SetText("x" + count.ToString());
		if(this.count == 0)
		{
			bg.color = DisabledColor;
			iconBacking.color = DisabledColor;
			icon.SetDisabled();
			if(healthBar.gameObject.activeSelf)
			{
				healthBar.gameObject.SetActive(false);
			}
		}
	}
}
