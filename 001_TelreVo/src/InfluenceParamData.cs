/*
 * Keeps, per world entity, a list of affectors, each tying a source entity id and a spell part to
 * a value and a minimum player rating. The list is stored as JSON under the entity's Param key.
 * Create, Get, Save and Clear move it in and out of that dictionary, while Add and the removal
 * methods edit it in memory, so edits persist only after Save.
 */
using System.Collections.Generic;

using JsonFx.Json;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;

public class InfluenceParamData
{
	public static string name = "InfluenceParamData";

	public class Affector
	{
		public string sid { get; set; }
		public eSpellPartId spid { get; set; }
		public float p { get; set; }
		public int ratingReq { get; set; }
	}

	public InfluenceParamData()
	{
		Affectors = new List<Affector>();
	}

	public List<Affector>   Affectors { get; private set; }

	/// <summary>
	/// Sums p over affectors with the given part whose ratingReq the player meets; e.g. values 0.2
	/// (req 0) and 0.3 (req 500) give 0.2 at rating 400 and 0.5 at 500, and 0 when none match.
	/// </summary>
	public float            GetCompoundValue(eSpellPartId partId, int playerRating)
	{
		var val = 0.0f;

		foreach(Affector eachAffector in Affectors)
		{
			if (eachAffector.spid == partId && playerRating >= eachAffector.ratingReq) {
				val += eachAffector.p;
			}
		}
		return val;
	}

	/// <summary>
	/// Writes and returns a new entry only when none exists; otherwise it returns null and the
	/// existing entry must be read with Get.
	/// </summary>
	public static InfluenceParamData Create(WorldEntityDto dto)
	{
		if(!dto.Param.ContainsKey(name))
		{
			var dataParam = new InfluenceParamData();
			dto.Param.Add(name, JsonWriter.Serialize(dataParam));

			return dataParam;
		}

		return null;
	}

	public static InfluenceParamData Get(WorldEntityDto dto)
	{
		if(dto.Param == null) {
			return null;
		}

		if (dto.Param.ContainsKey(name))
		{
			var str = dto.Param[name];
			return JsonReader.Deserialize<InfluenceParamData>(str);
		}

		return null;
	}


	public static void Clear(WorldEntityDto dto)
	{
		if (dto.Param != null && dto.Param.ContainsKey(name))
		{
			dto.Param.Remove(name);
		}
	}


	public void CheckAndRemove(List<InfluenceMap.InfluenceNode> influences) {
		// Walks backwards so RemoveAt does not shift items not yet visited; drops affectors whose
		// source has no node in influences.
		for (var i = Affectors.Count - 1 ; i >= 0 ; --i)
		{
			var affEntityId = Affectors[i].sid;
			if (influences.Find ( e => e.entityId == affEntityId) == null) {
				Affectors.RemoveAt (i);
			}
		}
	}

	public void RemoveInfluencer(string entityId) {
		
		Affectors.RemoveAll(e => e.sid == entityId);
	}

	public void Add(string entityId, eSpellPartId spellPartId, float param, int rating_req) {
		
		var a = Affectors.Find ( e => e.sid == entityId && e.spid == spellPartId);
		if (a != null) {
			return;
		}

		Affectors.Add(new Affector(){
			sid = entityId,
			spid = spellPartId,
			p = param,
			ratingReq = rating_req
		});
	}

	public void Save(WorldEntityDto dto)
	{
		dto.Param[name] = JsonWriter.Serialize(this);
	}
}
