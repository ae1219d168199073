/*
 * Shows an icon for a world entity asset at a given level. It does this by enabling one of several
 * prebuilt templates and pointing its sprite at an atlas entry whose name is built from the asset
 * and the level. SetIcon stores the asset id, hides the templates and all venom heads, then routes
 * to the banner, army fort, drake outpost, venom spitter or default builder. SetSepiaToneClipping,
 * RemoveSepiaToneClipping and AdjustSize all branch on that stored id, so SetIcon has to run
 * before them. Banners are recognised by their enum name and get a cloth material rather than an
 * atlas sprite.
 */
using UnityEngine;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Animation;

public class UIEntityIcon : MonoBehaviour
{
	public exAtlas entityIconAtlas;

	public GameObject DefaultTemplate;

	public GameObject ArmyFortTemplate;
	public GameObject ArmyFortBaseTemplate;
	
	public GameObject DrakeOutpostTemplate;
	public GameObject Drake;
	
	public GameObject VenomSpitterTemplate;
	public exSprite[] VenomHeads;
	
	public GameObject BannerTemplate;
	public Material[] BannerMaterials;
	public GameObject cloth;

	/// <summary>
	/// Records the asset id from the last SetIcon call; the sepia and sizing methods read it to
	/// decide which templates to act on.
	/// </summary>
	eEntityAssetId assetId = eEntityAssetId.CBS_NULL;

	
	public void SetIcon(eEntityAssetId assetId, int level)
	{
		this.assetId = assetId;
		
		// Everything is hidden first so parts of a previous icon don't stay visible when the same
		// component is reused.
		ArmyFortTemplate.SetActive(false);
		DefaultTemplate.SetActive(false);
		DrakeOutpostTemplate.SetActive(false);
		VenomSpitterTemplate.SetActive(false);
		foreach (exSprite venomHead in VenomHeads)
		{
			venomHead.gameObject.SetActive(false);
		}
		BannerTemplate.SetActive(false);
		
		// Banners are matched by name, not by case, so any enum member whose name contains
		// "_BANNER" takes this path and skips the switch.
		if (assetId.ToString().Contains("_BANNER"))
		{
			SetBanner(assetId);
			return;
		}

		switch (assetId)
		{
		case eEntityAssetId.BBS_ARMY_FORT:
			SetArmyFort(level);
			break;
		case eEntityAssetId.BBS_GOLD_DUST_STORAGE:
		case eEntityAssetId.BBS_ESSENCE_STORAGE:
			// Storage buildings at level 1 use the level 5 art; for example, level 1 resolves the
			// clip for level 5, while other levels pass through unchanged.
			if (level == 1) level = 5;
			SetDefaultIcon(assetId, level);
			break;
		case eEntityAssetId.BBS_DRAKE_OUTPOST:
			SetDrakeOutpost(level);
			break;
		case eEntityAssetId.BBS_VENOM_SPITTER_DECK:
			SetVenomSpitter(level);
			break;
		default:
			SetDefaultIcon(assetId, level);
			break;
		}
	}

	/// <summary>
	/// Finds the material whose name equals the asset's enum name. If none matches, the banner
	/// template is still shown but the cloth keeps its current material.
	/// </summary>
	void SetBanner(eEntityAssetId assetId)
	{
		BannerTemplate.SetActive(true);

		Material bannerMat = null;

		string id = assetId.ToString();
		foreach (Material mat in BannerMaterials)
		{
			if (mat.name == id)
			{
				bannerMat = mat;
				break;
			}
		}

		if (bannerMat == null)
		{
			return;
		}

			if (cloth != null)
			{
				cloth.renderer.material = bannerMat;
			}
	}

	/// <summary>
	/// Shows the deck base sprite for the level, then enables and fills the first N heads, where N
	/// is VenomSpitter.LvlHeadCount at index level-1. Level 1 therefore reads the first entry.
	/// </summary>
	void SetVenomSpitter(int level)
	{
		VenomSpitterTemplate.SetActive(true);

		exSprite spr = VenomSpitterTemplate.GetComponent<exSprite>();
		string clipName = "Base_Lv" + level;
		// Atlas names are the enum name plus the clip; for example, level 3 gives
		// "BBS_VENOM_SPITTER_DECK_Base_Lv3".
		string atlasName = eEntityAssetId.BBS_VENOM_SPITTER_DECK.ToString() + "_" + clipName;
		int idx = entityIconAtlas.GetIndexByName(atlasName);
		if (idx >= 0)
		{
			spr.SetSprite(entityIconAtlas, idx);
		}

		int numHeads = VenomSpitter.LvlHeadCount[level-1];
		atlasName = eEntityAssetId.BBS_VENOM_SPITTER_DECK.ToString() + "_Idle_Lv" + level;
		// Every enabled head gets the same idle sprite for the deck's level.
		idx = entityIconAtlas.GetIndexByName(atlasName);
		for (int i = 0; i < numHeads; i++)
		{
			VenomHeads[i].gameObject.SetActive(true);
			VenomHeads[i].SetSprite(entityIconAtlas, idx);
		}
	}

	/// <summary>
	/// Shows the outpost's idle sprite for its level, plus a drake sprite whose level comes from
	/// DrakeOutpost.LvlDragonWithBase at index level-1. The drake's level can therefore differ from
	/// the outpost's.
	/// </summary>
	void SetDrakeOutpost(int level)
	{
		string clipName = eEntityAssetId.BBS_DRAKE_OUTPOST.ToString() + "_Idle" + "_Lv" + level;
		exSprite spr = DrakeOutpostTemplate.GetComponent<exSprite>();
		DrakeOutpostTemplate.SetActive(true);
		int idx = entityIconAtlas.GetIndexByName(clipName);
		if (idx >= 0)
		{
			spr.SetSprite(entityIconAtlas, idx);
		}

		spr = Drake.GetComponent<exSprite>();
		int dragon_level = DrakeOutpost.LvlDragonWithBase[level-1];
		clipName = eEntityAssetId.CBS_CHAR_T3_DRAKE.ToString() + "_Idle_Lv" + dragon_level;
		idx = entityIconAtlas.GetIndexByName(clipName);
		if (idx >= 0)
		{
			spr.SetSprite(entityIconAtlas, idx);
		}
	}

	/// <summary>
	/// Gets the level's idle clip name from the animation metadata and prefixes the enum name to
	/// find the atlas entry. If the entry is missing, the sprite is left unchanged.
	/// </summary>
	void SetArmyFort(int level)
	{
		ArmyFortTemplate.SetActive(true);

		exSprite spr = ArmyFortTemplate.GetComponent<exSprite>();
		string clipName = GameData.Instance.gameAnimationMeta.GetAnimationClipName(eEntityAssetId.BBS_ARMY_FORT, level, eAnimation.Idle);	
		string atlasName = eEntityAssetId.BBS_ARMY_FORT.ToString() + "_" + clipName;
		int idx = entityIconAtlas.GetIndexByName(atlasName);
		if (idx >= 0)
		{
			spr.SetSprite(entityIconAtlas, idx);
		}
	}
	
	/// <summary>
	/// Shows any named atlas entry on the default template. It returns false when the name isn't in
	/// the atlas or the template has no exSprite, but the template stays enabled in either case.
	/// </summary>
	public bool SetImage(exAtlas atlas, string iconName)
	{
		DefaultTemplate.SetActive(true);
		
		int idx = atlas.GetIndexByName(iconName);
		if (idx < 0)
		{
			return false;
		}
		
		exSprite spr = DefaultTemplate.GetComponent<exSprite>();
		if (spr == null)
		{
			return false;
		}
		spr.SetSprite(atlas, idx, true);
		return true;
	}

	/// <summary>
	/// Serves every asset without its own builder. Unlike the special builders, it logs a warning
	/// when the atlas entry is missing.
	/// </summary>
	void SetDefaultIcon(eEntityAssetId assetId, int level)
	{
		DefaultTemplate.SetActive(true);
			
		exSprite spr = DefaultTemplate.GetComponent<exSprite>();

		// Level 0 is treated as level 1 so that a clip name can still be resolved.
		if (level == 0) level = 1;
		
		string clipName = GameData.Instance.gameAnimationMeta.GetAnimationClipName(assetId, level, eAnimation.Idle);

		string atlasName = assetId.ToString() + "_" + clipName;
		int idx = entityIconAtlas.GetIndexByName(atlasName);
		if (idx >= 0)
		{
			spr.SetSprite(entityIconAtlas, idx);
		}
		else
		{
			UniversalLogger.LogWarning("Missing " + atlasName + " in " + entityIconAtlas.name);
		}
	}

	/// <summary>
	/// Applies one scale to every template that carries an exSprite, whether or not that template
	/// is currently shown.
	/// </summary>
	public void SetScale(Vector2 s)
	{
		exSprite spr = DefaultTemplate.GetComponent<exSprite>();
		if (spr != null)
		{
			spr.scale = s;
		}
		
		spr = ArmyFortTemplate.GetComponent<exSprite>();
		if (spr != null)
		{
			spr.scale = s;
		}

		spr = DrakeOutpostTemplate.GetComponent<exSprite>();
		if (spr != null)
		{
			spr.scale = s;
		}

		spr = VenomSpitterTemplate.GetComponent<exSprite>();
		if (spr != null)
		{
			spr.scale = s;
		}

		spr = BannerTemplate.GetComponent<exSprite>();
		if (spr != null)
		{
			spr.scale = s;
		}
	}

	/// <summary>
	/// Picks a uniform icon scale from the sprite's area. For example, 40×50 = 2000 gives 3.7;
	/// 80×100 = 8000 gives 2.7; 200×100 = 20000 gives 2.3. Bounds are inclusive, so exactly 2500
	/// gives 3.7. The tree of life always gets 1.5.
	/// </summary>
	private float GetAdjustedScale(float old_width, float old_height)
	{
		if(assetId == eEntityAssetId.BBS_TREE_OF_LIFE)
		{
			return 1.5f;
		}
		if (old_width * old_height <= 2500)
		{
			return 3.7f;
		}
		else if (old_width * old_height <= 10000)
		{
			return 2.7f;
		}
		else
		{
			return 2.3f;
		}
	}

	/// <summary>
	/// Registers each visible piece of the current icon with UIMain against the clipping object;
	/// composite icons register two objects. For banners it also sets the cloth material's _Sepia
	/// to 1.
	/// </summary>
	public void SetSepiaToneClipping(GameObject clippingObj)
	{
		if (assetId.ToString().Contains("_BANNER"))
		{
			UIMain.Instance.SetSepiaToneClipping(clippingObj, BannerTemplate);
			cloth.renderer.material.SetFloat("_Sepia", 1.0f);
			return;
		}

		switch(assetId)
		{
		case eEntityAssetId.BBS_ARMY_FORT:
			UIMain.Instance.SetSepiaToneClipping(clippingObj, ArmyFortTemplate);
			UIMain.Instance.SetSepiaToneClipping(clippingObj, ArmyFortBaseTemplate);
			break;
		case eEntityAssetId.BBS_DRAKE_OUTPOST:
			UIMain.Instance.SetSepiaToneClipping(clippingObj, DrakeOutpostTemplate);
			UIMain.Instance.SetSepiaToneClipping(clippingObj, Drake);
			break;
		case eEntityAssetId.BBS_VENOM_SPITTER_DECK:
			UIMain.Instance.SetSepiaToneClipping(clippingObj, VenomSpitterTemplate);
			// Only heads that SetVenomSpitter enabled are registered, and the same activeSelf test
			// selects them again for removal.
			for (int i = 0; i < VenomHeads.Length; i++)
			{
				if (VenomHeads[i].gameObject.activeSelf)
				{
					UIMain.Instance.SetSepiaToneClipping(clippingObj, VenomHeads[i].gameObject);
				}
			}
			break;
		default:
			UIMain.Instance.SetSepiaToneClipping(clippingObj, DefaultTemplate);
			break;
		}
	}

	/// <summary>
	/// Mirrors SetSepiaToneClipping case by case, so each registered object is removed; banners get
	/// _Sepia reset to 0.
	/// </summary>
	public void RemoveSepiaToneClipping(GameObject clippingObj)
	{
		if (assetId.ToString().Contains("_BANNER"))
		{
			UIMain.Instance.RemoveSepiaToneClipping(clippingObj, BannerTemplate);
			cloth.renderer.material.SetFloat("_Sepia", 0.0f);
			return;
		}
		
		switch(assetId)
		{
		case eEntityAssetId.BBS_ARMY_FORT:
			UIMain.Instance.RemoveSepiaToneClipping(clippingObj, ArmyFortTemplate);
			UIMain.Instance.RemoveSepiaToneClipping(clippingObj, ArmyFortBaseTemplate);
			break;
		case eEntityAssetId.BBS_DRAKE_OUTPOST:
			UIMain.Instance.RemoveSepiaToneClipping(clippingObj, DrakeOutpostTemplate);
			UIMain.Instance.RemoveSepiaToneClipping(clippingObj, Drake);
			break;
		case eEntityAssetId.BBS_VENOM_SPITTER_DECK:
			UIMain.Instance.RemoveSepiaToneClipping(clippingObj, VenomSpitterTemplate);
			for (int i = 0; i < VenomHeads.Length; i++)
			{
				if (VenomHeads[i].gameObject.activeSelf)
				{
					UIMain.Instance.RemoveSepiaToneClipping(clippingObj, VenomHeads[i].gameObject);
				}
			}
			break;
		default:
			UIMain.Instance.RemoveSepiaToneClipping(clippingObj, DefaultTemplate);
			break;
		}
	}

	/// <summary>
	/// Sets the whole icon object's scale from the size of the active template's sprite, via
	/// GetAdjustedScale. Storage buildings fall into the default case.
	/// </summary>
	public void AdjustSize()
	{
		if (assetId.ToString().Contains("_BANNER"))
		{
			exSprite spr = BannerTemplate.GetComponent<exSprite>();
			if (spr != null)
			{
				float scale = GetAdjustedScale(spr.width, spr.height);
				gameObject.transform.localScale = new Vector3(scale, scale, 1.0f);
			}
			return;
		}

		switch(assetId)
		{
		case eEntityAssetId.BBS_ARMY_FORT:
			exSprite spr = ArmyFortTemplate.GetComponent<exSprite>();
			if (spr != null)
			{
				float scale = GetAdjustedScale(spr.width, spr.height);
				gameObject.transform.localScale = new Vector3(scale, scale, 1.0f);
			}
			break;
		case eEntityAssetId.BBS_DRAKE_OUTPOST:
			spr = DrakeOutpostTemplate.GetComponent<exSprite>();
			if (spr != null)
			{
				float scale = GetAdjustedScale(spr.width, spr.height);
				gameObject.transform.localScale = new Vector3(scale, scale, 1.0f);
			}
			break;
		case eEntityAssetId.BBS_VENOM_SPITTER_DECK:
			spr = VenomSpitterTemplate.GetComponent<exSprite>();
			if (spr != null)
			{
				float scale = GetAdjustedScale(spr.width, spr.height);
				gameObject.transform.localScale = new Vector3(scale, scale, 1.0f);
			}
			break;
		default:
			spr = DefaultTemplate.GetComponent<exSprite>();
			if (spr != null)
			{
				float scale = GetAdjustedScale(spr.width, spr.height);
				gameObject.transform.localScale = new Vector3(scale, scale, 1.0f);
			}
			break;
		}
	}
}
