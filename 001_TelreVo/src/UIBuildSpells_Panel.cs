/*
 * Builds and keeps the row of spell tiles. The first LoadData adds one tile for each spell id
 * before COUNT that ResearchHelper.CanUpgradeSpell accepts. It then pads the row with blank
 * SPB_NULL tiles up to ten, and later calls only reactivate the tiles. A click goes through
 * OnSpellClick, which checks the tile and asks the purchaser to confirm the cost. Then
 * OnSpellClick_OK builds locally and queues the server command only if the local build succeeded.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class UIBuildSpells_Panel : UIHBox
{
	public const int				totalSpellCount = 10;
	/// <summary>
	/// Set after the first build, so later Show calls reuse the same tiles.
	/// </summary>
	bool							loaded;
	public List<UIBuildSpells_Item> allItems = new List<UIBuildSpells_Item>();
	UIBuildSpells_Item				currentClickedItem;

	public override string debugName() {
		return "UIBuildSpells_Panel";
	}

	public void LoadData()
	{
		enableClipping = false;
		vScroll = false;
		hScroll = false;

		if( loaded == false )
		{
			Clear();
			allItems.Clear();

			SpellData spellData = GameData.Instance.data.SpellData;
			int spellCount		= 0;
			// Walks the ids in declared order and stops at COUNT, so ids declared after it are
			// never added.
			foreach( eSpellId spellId in Enum.GetValues(typeof(eSpellId)) )
			{
				if( spellId == eSpellId.COUNT )
				{
					break;
				}

				if( ResearchHelper.CanUpgradeSpell(spellId, spellData) == false )
				{
					continue;
				}

				UIBuildSpells_Item item = Add(spellId);
				allItems.Add(item);
				++spellCount;
			}

			// Padding only: if ten or more spells qualify, no blanks are added.
			for( ; spellCount < totalSpellCount; ++spellCount )
			{
				// empty item
				UIBuildSpells_Item item = Add(eSpellId.SPB_NULL);
				allItems.Add(item);
			}
			
			loaded = true;
		}
		else
		{
			foreach( UIBuildSpells_Item item in allItems )
			{
				item.SetActive(true);
			}
		}
	}

	public UIBuildSpells_Item Add(eSpellId spellId)
	{
		GameObject go		= NewAppendItem();
		go.SetActive(true);
		go.transform.parent = transform;

		UIBuildSpells_Item item = go.GetComponentInChildren<UIBuildSpells_Item>();
		// Reads the popup's spellForge, so the forge has to be set before LoadData.
		item.SetSpell(spellId, UIMain.Instance.buildSpells.spellForge);

		if( spellId != eSpellId.SPB_NULL )
		{
			// Blank tiles get no click handler.
			item.evClick += OnSpellClick;
		}
		return item;
	}

	public void UpdateSpell(bool is_full, bool is_inventory_full)
	{
		foreach( UIBuildSpells_Item item in allItems )
		{
			item.UpdateSpell(is_full, is_inventory_full);
		}
	}

	public void OnSpellClick(UIButton sender)
	{
		// Kept for the purchaser callback; a later click replaces it.
		currentClickedItem = (UIBuildSpells_Item)sender;
		if( null == currentClickedItem || eSpellId.SPB_NULL == currentClickedItem.spellId )
		{
			return;
		}

		UIStatic.Instance.logger.LogError(currentClickedItem.requirementDescStr);
		if( currentClickedItem.isEnabled == false )
		{
			return;
		}

		SpellRequireProperties	rp	= GameData.Instance.data.SpellData.GetRequireProperties(currentClickedItem.spellId, currentClickedItem.spellLevel);
		if( rp == null )
		{
			return;
		}

		UIMain.Instance.purchaser.Check(rp.payType, rp.payAmt, OnSpellClick_OK);
	}

	public void OnSpellClick_OK(bool is_OK)
	{
		// The checks are repeated because the tile can change between the purchase prompt and its
		// answer.
		if( !is_OK || null == currentClickedItem || eSpellId.SPB_NULL == currentClickedItem.spellId )
		{
			return;
		}

		if( currentClickedItem.isEnabled == false )
		{
			return;
		}

		SpellForge spell_forge_ent = UIMain.Instance.buildSpells.spellForge;

		World			world		= World.Instance;
		long			targetTicks = world.Clock.Ticks;
		bool			rtn			= spell_forge_ent.BuildSpell(currentClickedItem.spellId, targetTicks);
		if(rtn)
		{
			SpellBuildCommandDto	req			= new SpellBuildCommandDto(spell_forge_ent.Dto.Id, currentClickedItem.spellId.ToString(), false);
			world.QueueCommand(req, targetTicks);
		}

		UIMain.Instance.Refresh();
	}
}
