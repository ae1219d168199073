/*
 * Tracks one research at a time in a research lab building: a type code, 6 for troops and 8 for
 * spells, and an item id, both -1 when idle. The pair is stored as JSON in the entity's Param;
 * Create restores it or starts idle, and SetData must follow before any call that uses the
 * building. Starting research checks, charges, adds a timed event and marks the building busy;
 * OnEvent, called when it ends or by OnFinishNow, raises the level and resets to idle.
 */
using JsonFx.Json;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo.Ninja.Game.Shared {
public class ResearchLabParamData
{
	public static string name = "ResearchLab_ParamData";

	public ResearchLabParamData()
	{
		Reset();
	}

	/// <summary>
	/// Returns a new idle instance when no entry exists; it is not written to Param until Save.
	/// </summary>
	public static ResearchLabParamData Create(WorldEntityDto Dto)
	{
		if (Dto.Param.ContainsKey(name))
		{
			var str = Dto.Param[name];
			return JsonReader.Deserialize<ResearchLabParamData>(str);
		}
		else
		{
			return new ResearchLabParamData();
		}
	}

	public int currentResearchType { get; set; }
	public int currentResearchItemId { get; set; }


	public void SetData(BuildingEntityCommon d)
	{
		this.data = d;
	}
    /// <summary>
    /// Changes to the research fields reach Param only through this call.
    /// </summary>
    public void Save()
	{
		this.data.entity.Param[name] = JsonWriter.Serialize(this);
		Notifier.Refresh ();
    }
	private void Reset() {
		currentResearchType = -1;
		currentResearchItemId = -1;
	}

	protected void LogError(string msg)
	{
		this.data.LogError("ResearchLab.ParamData(" + this.data.entity.Id + ") " + msg);
	}




	/// <summary>
	/// Applies the finished research by raising the troop or spell level by one; for any other
	/// type, or a troop id that is not a character, it returns false and leaves the lab as it is.
	/// </summary>
	public bool OnEvent()
	{
		if (currentResearchType == 6) {
			if (!eEntityAssetIdEnums.IsCharacters ((eEntityAssetId)currentResearchItemId)) {
				return false;
			}
			var index = currentResearchItemId - (int)eEntityAssetIdEnums.CharactersFirst;
			var researchState = data.player.Inventory.ResearchState;
			researchState.TroopsLevel [index]++;
		} else if (currentResearchType == 8) {
			var spellId = (eSpellId)currentResearchItemId;
			var researchState = data.player.Inventory.ResearchState;
			researchState.SpellLevel [spellId.ToString()]++;
		} else {
			return false;
		}


		this.Reset ();		
		this.Save ();
		this.data.entity.State = WorldEntityState.READY;

		return true;
	}


	/// <summary>
	/// Finishes early for crystals: fails without an event or when inputCrystal is below the
	/// speedup cost for the ticks remaining. The whole inputCrystal is taken, not just the cost,
	/// and the event is invalidated before OnEvent applies the result.
	/// </summary>
	public bool OnFinishNow(long ticksNow, TransactionData transaction, int inputCrystal)
	{
		var findEvent = data.FindEvent();
		if (findEvent == null)
		{
			return false;
		}

		int cost = CrystalHelper.CalculateSpeedupCost(ticksNow, findEvent.TicksTrigger);
		if (cost > inputCrystal)
		{
			return false;
		}

		var result = data.InventoryAdd(eItemTypeId.ITY_CRYSTAL, -inputCrystal, "ResearchLabParamData_OnFinishNow", false, transaction.UserId, transaction.GameCenterId);
		if (!result)
		{
			return false;
		}

		// event remove
		data.InvalidateEvent(findEvent);

		// set new building data
		result = this.OnEvent();
		if (result) {
			data.entity.State = WorldEntityState.READY;
		}

		return result;
	}

	/// <summary>
	/// Fails while any event is pending or prerequisites are unmet. It records the spell as the
	/// current research before the cost checks, and OnResearchSpell relies on that since it does
	/// not set the fields itself.
	/// </summary>
	public bool CanResearchSpell(eSpellId spellId, out SpellRequireProperties req) {
		req = null;

		if (data.FindEvent() != null) {
			// already research in progress
			return false;
		}

		var spellData = data.GetGameData().SpellData;

		// must meet all prereq
		if (!ResearchHelper.CanUpgradeSpell (spellId, spellData)) {
			return false;
		}


		currentResearchType = 8;
		currentResearchItemId = (int)spellId;

		// must meet spell requir
		var researchState = data.player.Inventory.ResearchState;
		var spellLevel = researchState.SpellLevel [spellId.ToString ()];
		req = spellData.GetRequireProperties (spellId, spellLevel + 1);
		if(req == null) {
			return false;
		}

		// The cost is checked as a negative add against the player's inventory cap, matching the
		// charge made later.
		if(!data.CanAdd(req.unlockPayType, -req.unlockPayAmt, Player.Instance.UserState.InventoryMax)) {
			return false;
		}

		return true;
	}

	public bool OnResearchSpell(long ticksNow, eSpellId spellId) {
		SpellRequireProperties req;
		if (!CanResearchSpell (spellId, out req)) {
			return false;
		}

		if(!data.InventoryAdd(req.unlockPayType, -req.unlockPayAmt, "ResearchLabParamData_OnResearchSpell", false, string.Empty, string.Empty)) {
			return false;
		}

		this.data.entity.State = WorldEntityState.BUSY;
		data.AddEvent (ticksNow, req.unlockTimeSec);
		this.Save ();

		return true;
	}

	/// <summary>
	/// Unlike the spell path, this only checks and leaves the research fields untouched;
	/// OnResearchChar sets them after paying.
	/// </summary>
	public bool CanResearchChar(eEntityAssetId assetId, out CharacterRequireProperties req) {
		req = null;

		if (data.FindEvent() != null) {
			// already research in progress
			return false;
		}

		if (!eEntityAssetIdEnums.IsCharacters (assetId)) {
			return false;
		}

		var researchState = data.player.Inventory.ResearchState;
		var index = (int)assetId - (int)eEntityAssetIdEnums.CharactersFirst;
		var level = researchState.TroopsLevel [index];

		req = data.GetCharRequireProperties(assetId, level + 1);
		if(req == null) {
			return false;
		}


		if(!data.CanUnlock(req.unlockReqType, req.unlockReqValue)) {
			return false;
		}

		if(!data.CanAdd(req.unlockPayType, -req.unlockPayAmt, Player.Instance.UserState.InventoryMax)) {
			return false;
		}

		return true;
	}

	public bool OnResearchChar(long ticksNow, eEntityAssetId assetId) {
		CharacterRequireProperties req;
		if (!CanResearchChar (assetId, out req)) {
			return false;
		}

		if(!data.InventoryAdd(req.unlockPayType, -req.unlockPayAmt, "ResearchLabParamData_OnResearchChar", false, string.Empty, string.Empty)) {
			return false;
		}


		currentResearchType = 6;
		currentResearchItemId = (int)assetId;



		this.data.entity.State = WorldEntityState.BUSY;
		data.AddEvent (ticksNow, req.unlockTimeSec);
		this.Save ();

		return true;
	}


	
	/// <summary>
	/// Returns the level the research leads to, capped at the max; e.g. a troop at level 4 with max
	/// 5 gives 5, and at level 5 also gives 5. Idle gives 0.
	/// </summary>
	public int currentResearchLevel() {
		if (currentResearchType == 6) {
			var researchState = data.player.Inventory.ResearchState;
			var level = researchState.TroopsLevel [currentResearchItemId - (int)eEntityAssetIdEnums.CharactersFirst] + 1;
			var maxLevel = data.GetGameData().CharacterData.GetMaxLevel ((eEntityAssetId)currentResearchItemId);
			if (level > maxLevel)
				level = maxLevel;
			return level;
		} else if (currentResearchType == 8) {
			var researchState = data.player.Inventory.ResearchState;
			var spellId = (eSpellId)currentResearchItemId;
			var level = researchState.SpellLevel [spellId.ToString()] + 1;
			var maxLevel = data.GetGameData().SpellData.GetMaxLevel (spellId);
			if (level > maxLevel)
				level = maxLevel;
			return level;
		}
		return 0;
	}

	public eLocalizationId currentResearchName() {
		if (currentResearchType == 6) {
			var charData = data.GetGameData().CharacterData;
			var charProp = charData.GetProperties ((eEntityAssetId)currentResearchItemId);
			if (charProp == null) {
				return eLocalizationId.MSG_NULL;
			}
			return charProp.name;
		} else if (currentResearchType == 8) {
			var spellData = data.GetGameData().SpellData;
			var spellProps = spellData.GetProperties ((eSpellId)currentResearchItemId);
			if (spellProps == null) {
				return eLocalizationId.MSG_NULL;
			}
			return spellProps.name;
		}
		return eLocalizationId.MSG_NULL;
	}


	/// <summary>
	/// Event ticks are 100 ns units, so dividing by 10,000,000 gives seconds; e.g. 300,000,000
	/// ticks left gives 30. Past-due events give 0.
	/// </summary>
	public float GetCurrentResearchTimeLeft(long ticksNow) {
		var investEvent = data.FindEvent ();
		if (investEvent == null)
		{
			return 0.0f;
		}

		float timeLeft = (investEvent.TicksTrigger - ticksNow) / 10000000f;

		if (timeLeft <= 0)
			timeLeft = 0.0f;

		return timeLeft;
	}

	public long GetCurrentResearchTimeStarted() {
		var invEvt = data.FindEvent ();
		if (invEvt == null) {
			return 0;
		}

		return invEvt.TicksStarted;
	}

	private BuildingEntityCommon data;
}
}
