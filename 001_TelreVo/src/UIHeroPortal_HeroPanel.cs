/*
 * Lists every hero from eEntityAssetIdEnums.Heroes as a clickable item. When the player clicks an
 * enabled hero whose relic collection is complete, it closes the hero portal and starts placing
 * that hero's building. LoadData rebuilds the list through AddHeroItem, which wires each item's
 * button to OnHeroItemClick. The click handler checks the required relics against the player's
 * inventory and creates the reward building at the origin. It then moves the building to a free
 * block found near the camera's grid position, scrolls the camera toward it and hands it to a
 * construction input state.
 */
using UnityEngine;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using TelreVo.Ninja.Game;
using TelreVo.Ninja.GameData;

public class UIHeroPortal_HeroPanel : UIVBox
{
	public override string debugName() { return "UIHeroPortal_HeroPanel"; }

	public override void Awake()
	{
		base.Awake();
	}

	public void LoadData()
	{
		// Clear runs first, so repeated calls replace the list instead of appending to it.
		Clear();
		foreach( var entSpec in eEntityAssetIdEnums.Heroes )
			AddHeroItem(entSpec);
	}

    public void AddHeroItem(eEntityAssetId entId)
    {
        GameObject newboxItem = NewAppendItem();
        newboxItem.SetActive(true);
        newboxItem.transform.parent = this.transform;

        UIHeroPortal_HeroItem newHeroItem = newboxItem.GetComponent<UIHeroPortal_HeroItem>();
        newHeroItem.SetHero(entId);
        this.ForceAddPanel(newboxItem);

        newHeroItem.Refresh();

        // Each new item gets its own subscription, and the handler finds the item again through
        // the button's parent transform.
        newHeroItem.heroBtn.evClick += new UIButton.ButtonEventHandler(OnHeroItemClick);
    }

    public void OnHeroItemClick(UIButton sender)
	{
        // The button sits one level below the object holding UIHeroPortal_HeroItem, so the parent
        // is searched; if that object lacks the component, the click is ignored.
        UIHeroPortal_HeroItem script = sender.gameObject.transform.parent.gameObject.GetComponent<UIHeroPortal_HeroItem>();
        if(script == null) return;

        UIStatic.Instance.logger.LogError(script.requirementDescStr);

        if(!script.isEnabled) return;

        // Check Relic Collection Complete
        InventoryDto inventory = Player.Instance.UserState.Dto.Inventory;
        // The portal is closed only on this branch; if the relic check fails, the method returns
        // before any building is created.
        if(HeroHelper.IsRelicCollectionComplete(inventory, script.relicCollectionData))
        {
            // Close HeroPortal, and set building pick mode
            
            GetParentPanel().Close();
            UIMain.Instance.SelectBuilding(null);
        }
        else
        {
            Localization loc = GameData.Instance.data.Localization;
            UIStatic.Instance.logger.LogError(loc.Get(eLocalizationId.MSG_GEN_REQUIRED_RELIC_MISSING));
            return;
        }

        // Create Building
        eEntityAssetId entityId = script.relicCollectionData.rewardEntityAssetId;
        // The building is created at the origin for the current user and is moved only after a
        // free block is found.
        BuildingEntity entity = World.Instance.CreateBuildingEntity(entityId, new Vector3(0.0f, 0.0f, 0.0f), Player.Instance.UserState.Dto.Id);
        if(null == entity)
        {
            UniversalLogger.LogWarning("Cannot CreateEntity " + entityId);
            return;
        }

        // Decide Initial Grid Position
        Point2 init_grid_point = World.Instance.GetCameraGridPosition();
        int grid_x = init_grid_point.x;
        int grid_z = init_grid_point.y;

        // Move Camera And GUI
        Vector3 init_mat_pos = Isometric.GridToWorld(init_grid_point.x, init_grid_point.y);
        // SearchEmptyBlock updates grid_x and grid_z in place, starting from the camera's grid
        // cell, so the placement may differ from the camera point computed above.
        World.Instance.SearchEmptyBlock(entity, ref grid_x, ref grid_z, -1, false);
        Vector3 world_pos = Isometric.GridToWorld(grid_x, grid_z);
        entity.transform.position= world_pos;

        // The camera offset runs from the camera's cell to the building's cell, plus half the
        // ground footprint on each axis, so the camera aims at the middle of the footprint rather
        // than its corner.
        Vector3 criterion = world_pos - init_mat_pos;
        criterion.x = criterion.x + (entity.mGroundSizeX / 2 * Isometric.GridX);
        criterion.z = criterion.z + (entity.mGroundSizeZ / 2 * Isometric.GridZ);
        World.Instance.MainCamera.Move(criterion);

        // Enter Construction State
        InputGame_ConstructEntity constructState = new InputGame_ConstructEntity(entity);
        constructState.init();
    }

    public UIHeroPortal GetParentPanel()
    {
        // The portal is expected on this panel's grandparent; callers get null when it is missing.
        UIHeroPortal parent = transform.parent.parent.GetComponent<UIHeroPortal>();
        if (parent == null)
        {
            UniversalLogger.LogWarning("UIHeroPortal not found");
            return null;
        }
        return parent;
    }
}
