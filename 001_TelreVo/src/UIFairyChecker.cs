/*
 * Decides whether an action needing a free fairy slot can go ahead. Check calls the callback with
 * true at once when the used count is below the maximum. It calls it with false when no building
 * finishes earliest. Otherwise it opens this modal, which offers to finish that building now for
 * crystals. The callback is kept in evFairy and delivered through SendEvent.
 */
using UnityEngine;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game.Shared;
using Store.Model;

public class UIFairyChecker : UIEntity
{
	public UIResourceButton		useCrystalButton;				// button to spend erly
	public UIButton				closeButton;					// close this ui

	private int					crystalCost = 0;				// how much this use will cost
	private WorldEntityDto		entity;							// entity to be earlier

	public	int					kDescWrapCount = 25;			// label wrap count

	public delegate		void		FairyEventHandler(bool isSuccess);
	public event FairyEventHandler	evFairy;
	
	public override void Start()
	{
		base.Start();

		useCrystalButton.evClick	+= new UIResourceButton.ResourceButtonEventHandler	(OnUseCrystalClick	);
		closeButton.evClick			+= new UIButton.ButtonEventHandler					(OnCloseClick		);
	}
	/// <summary>
	/// Clears the handler before invoking it, so each callback gets at most one result even though
	/// several paths call Close.
	/// </summary>
	private void SendEvent(bool b)
	{
		if (evFairy == null)
		{
			return;
		}
		FairyEventHandler f = evFairy;
		evFairy = null;
		f(b);
	}

	public void		OnCloseClick(UIButton sender)
	{
		Close();
	}
	public void Close()
	{
		InputManager.Instance.SetUIModalLock(false);
		SendEvent(false);
		SetActive(false);
	}
	public void OnUseCrystalClick(UIResourceButton sender)
	{
		// Close runs right after the purchase check starts. Whichever of Close and
		// OnUseCrystalClick_Finish reaches SendEvent first decides the result the caller receives.
		UIMain.Instance.purchaser.Check(eItemTypeId.ITY_CRYSTAL, crystalCost, new UIPurchaser.PurchaserEventHandler(OnUseCrystalClick_Finish));
		Close();
	}
	public void OnUseCrystalClick_Finish(bool isSuccess)
	{
		if (!isSuccess)
		{
			Close();
			return;
		}

		// Looks up the live building by the id of the DTO chosen in Check. If that building is
		// gone, nothing is finished and no event is sent from here.
		BuildingEntity e = World.Instance.FindEntity(entity.Id);						// get e from local copy
		if (e == null)																		
		{
			return;
		}

		e.FinishUpgradeNow(World.Instance.Clock.Ticks, crystalCost);						// finish it
		e.OnEventChanged();
		UIMain.Instance.Refresh();
		SendEvent(true);
		Close();
	}

	public void Check(FairyEventHandler func)
	{

		WorldDto wd = World.Instance.Dto;
		int			usedFairyCount	= -1;
		int			maxFairyCount	= -1;

		WorldDtoHelper.GetFairysNestInfo(wd, out usedFairyCount, out maxFairyCount);
		if (usedFairyCount < maxFairyCount)
		{
			func(true);
			return;
		}

		EventDto t = null;
		entity = null;
		WorldDtoHelper.GetEarliestFinishBuilding(wd, out entity, out t);
		if (entity == null || t == null)
		{
			func(false);
			return;
		}
		
		SetActive(true);
		InputManager.Instance.SetUIModalLock(true);
		evFairy = func;
		
		// The base cost comes from the time left until the trigger, then is scaled by the
		// building's percent. For example, a base of 40 with speedupCostPercent 50 gives (int)(40
		// × 0.5) = 20. Missing data or a percent of 0 keeps the full cost.
		crystalCost = CrystalHelper.CalculateSpeedupCost(World.Instance.Clock.Ticks, t.TicksTrigger);
		BuildingFunctionData.Data d = GameData.Instance.data.BuildingFunctionData.Get(entity.AssetId, entity.Level);
		if (d != null && d.speedupCostPercent>0)
		{
			crystalCost = (int)(crystalCost * (d.speedupCostPercent / 100.0f));
		}
		
		useCrystalButton.Set_ByCheckInv(eItemTypeId.ITY_CRYSTAL, crystalCost);
	}

}
