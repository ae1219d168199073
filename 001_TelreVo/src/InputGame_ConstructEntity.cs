/*
 * Places a newly spawned building: it shows OK/Cancel buttons on the building, lets the player
 * drag it across the grid, and commits it through a chain of callbacks. OnOK checks collision and
 * level-1 data, then asks the fairy checker. The fairy check is skipped for zero-build-time deco,
 * trap and fairy types. The fairy callback asks the purchaser for the build cost, and the
 * purchaser callback calls OnConstruct, which occupies the collision map, builds the entity and
 * queues a server command. A declined check or a failed OnConstruct calls OnCancel, which destroys
 * the building. selectedEntity is nulled after a build or a cancel, so later OK and Cancel calls
 * do nothing.
 */
using UnityEngine;
using TelreVo;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

public class InputGame_ConstructEntity : InputModeGameBase
{
    /// <summary>
    /// Building being placed; null after it is built or cancelled, which makes OnOK, OnCancel and
    /// OnConstruct return early.
    /// </summary>
    public BuildingEntity selectedEntity;
    private bool entityDragMode = false; // draging entity state.
    /// <summary>
    /// Screen-space gap between the touch point and the entity's projected position, removed during
    /// drag so the entity does not jump under the finger.
    /// </summary>
    private Vector2 clickDragOffset = new Vector2();    // Mouse Position on entity offset
    /// <summary>
    /// Last snapped world position sent to OnTryMove, used by OnDrag to skip repeat moves while the
    /// snapped position stays the same.
    /// </summary>
    private Vector3 objectOldPosition;

    public delegate void onBuild();
    public onBuild OnBuild;
    UIInGameButton optionActive = null;
    UIMoveArrows moveArrows;
    /// <summary>
    /// Direction for the next wall or trap placement, set by the arrow buttons; stays zero when OK
    /// is pressed directly.
    /// </summary>
    Vector2 nextSpot;
    public InputGame_ConstructEntity(Entity target)
    {
        this.selectedEntity = (BuildingEntity)target;
        objectOldPosition = -Vector3.one;
        EnableDrag = true;

        BuildingEntity buildingEntity = target as BuildingEntity;
        if (buildingEntity != null)
        {            
            buildingEntity.SetUIAttachment(UIStatic.eLabelType.OKCancel, true, 0L, 0L, OnOK, OnCancel, null);
        }

        target.OnTryMove(target.transform.position);
        target.OnSelected();

        //hack to support direction buildings (traps + walls)
        if ((buildingEntity.type == eEntityTypeId.BTY_DEF_BASE) ||
            (buildingEntity.type == eEntityTypeId.BTY_DEF_TRAP))
        {
            nextSpot = Vector2.zero;
            // Each arrow button stores a direction and then confirms through OnOK, so the next
            // copy is offered on that side.
            moveArrows = buildingEntity.InGameUIAttachment.GetComponentInChildren<UIMoveArrows>();
            moveArrows.bLeft.OnClick = MoveLeft;
            moveArrows.bRight.OnClick = MoveRight;
            moveArrows.bUp.OnClick = MoveUp;
            moveArrows.bDown.OnClick = MoveDown;
        }

        // Raises draw priority, shows the building boundary and captures input so touches are
        // routed to this mode until releaseCapture.
        selectedEntity.SetMaxPriority();
        World.Instance.mBuildingBoundary.Enable(true, false);
        World.Instance.mBuildingBoundary.UpdateBoundaryDisplay();
        setCapture();
    }

    //hack to support direction buildings (traps + walls)
    void MoveLeft()
    {
        // (-1, 0) on the grid plane.
        nextSpot = -Vector2.right;
        OnOK();
    }
    void MoveRight()
    {
        nextSpot = Vector2.right;
        OnOK();
    }
    void MoveUp()
    {
        nextSpot = Vector2.up;
        OnOK();
    }

    void MoveDown()
    {
        nextSpot = -Vector2.up;
        OnOK();
    }

    public override string name() { return "Game_ConstructEntity"; }

    public bool EnableDrag
    {
        get;
        set;
    }

    public void SetEntityPosition(float gridx, float gridz)
    {
        // Grid coordinates are turned into a world position; OnTryMove does the relocation.
        Vector3 targetPosition = Isometric.GridToWorld(gridx, gridz);
        selectedEntity.OnTryMove(targetPosition);
    }

    void OnOK()
    {
        if (this.selectedEntity == null)
            return;

        World world = World.Instance;

        // A colliding placement leaves the mode open without cancelling, so the player has to move
        // the building first.
        if (world.mCollisionMap.IsCollided(selectedEntity))
        {
            return;
        }

        //check fairy first, then purchaser
        BuildingData buildingData = GameData.Instance.data.BuildingData;
        eEntityAssetId building;
        // The DTO asset id is parsed into the enum; a failed parse aborts the OK quietly.
        bool isValidEnum = DrUtils.GetEnum<eEntityAssetId>(out building, selectedEntity.Dto.AssetId);
        if (false == isValidEnum)
        {
            return;
        }
        BuildingProperties properties = buildingData.GetProperties(building);
        if (null == properties)
        {
            return;
        }
        // Level 1 is looked up because the building is new.
        BuildingLevelProperties bldProp = properties.GetLevelData(1);

        if (bldProp == null)
        {
            return;
        }

        //dont call fairy for free buildings (fairy, deco destructible, spike)
        bool useFairy = true;
        // Example: a trap with TotalBuildTimeSecs 0 skips the fairy; a trap with a nonzero build
        // time, or a zero-time building of any other type, still goes through it.
        if (bldProp.TotalBuildTimeSecs == 0)
        {
            if ((properties.Type == eEntityTypeId.BTY_OBS_DECO) ||
                (properties.Type == eEntityTypeId.BTY_DEF_TRAP) ||
                (properties.Type == eEntityTypeId.BTY_RES_FAIRY))
                useFairy = false;
        }

        if (useFairy)
        {
            UIMain.Instance.fairyChecker.Check(OnOK_FairyCallback);
        }
        else
        {
            OnOK_FairyCallback(true);
        }
    }

    /// <summary>
    /// Second stage, reached from the fairy checker or directly from OnOK; the level-1 data is
    /// looked up again because OnOK keeps none of it.
    /// </summary>
    public void OnOK_FairyCallback(bool isSuccess)
    {
        if (false == isSuccess)
        {
            this.OnCancel();
            return;
        }

        BuildingData buildingData = GameData.Instance.data.BuildingData;
        eEntityAssetId building;
        bool isValidEnum = DrUtils.GetEnum<eEntityAssetId>(out building, selectedEntity.Dto.AssetId);
        if (false == isValidEnum)
        {
            return;
        }
        BuildingProperties properties = buildingData.GetProperties(building);
        if (null == properties)
        {
            return;
        }
		
        BuildingLevelProperties bldProp = properties.GetLevelData(1);
		
        if (bldProp == null)
        {
            return;
        }

		// Cost is taken from the current world state and charged in the pay type of the level-1
		// data.
		int cost = WorldDtoHelper.GetBuildCost(selectedEntity.data.world, building, GameData.Instance.data.BuildingData); 
        UIMain.Instance.purchaser.Check(bldProp.PayType, cost, OnOK_PurchaserCallback);
    }

    /// <summary>
    /// Final stage: a declined purchase or a failed construction destroys the building through
    /// OnCancel.
    /// </summary>
    public void OnOK_PurchaserCallback(bool isSuccess)
    {
        if (false == isSuccess)
        {
            this.OnCancel();
            return;
        }

        if (!OnConstruct())
        {
            this.OnCancel();
            return;
        }

        // Captured before selectedEntity is cleared, because the repeat placement below needs the
        // asset, type and centre cell.
        eEntityAssetId bldId = selectedEntity.assetId;
        eEntityTypeId type = selectedEntity.type;
        int x = selectedEntity.GridCentreX, z = selectedEntity.GridCentreZ;

        World.Instance.RefreshBarrierConnection(selectedEntity);

        // hide the ok-cancel
        selectedEntity.SetUIAttachment(UIStatic.eLabelType.OKCancel, false, 0L, 0L, null, null, null);
        selectedEntity.OnDeselected();
        // Kept locally so move mode can be started on it after selectedEntity is cleared.
        BuildingEntity builtEntity = selectedEntity;
        selectedEntity = null;

        World.Instance.mBuildingBoundary.UpdateBoundaryDisplay();
        World.Instance.mBuildingBoundary.Enable(false, false);
        if (null != OnBuild)
        {
            OnBuild();
        }
        // Release the player input hijack
        releaseCapture();

        //hack to support multiple traps/walls
        if ((type == eEntityTypeId.BTY_DEF_BASE) ||
            (type == eEntityTypeId.BTY_DEF_TRAP))
        {
            // Example: with 3 walls built and 5 available at the current tree level, another wall
            // purchase starts; at 5 of 5 the cap message is logged instead.
            int numBuildable = WorldDtoHelper.BuildingCount(World.Instance.Dto, bldId);
            int numAvailable = GameData.Instance.data.BuildingTreeData.GetNumAvailable(World.Instance.TreeOfLife.Level, bldId);
            if (numBuildable < numAvailable)
            {
                UIShop_ShopPanel currentShopPanel = UIMain.Instance.shop.GetCurrentShopPanel();
                if (currentShopPanel != null)
                {
                    //add to any free adjacent spot
                    if (!World.Instance.SearchFreeSpotInDirection(nextSpot, ref x, ref z))
                    {
                        World.Instance.SearchNeighbouring(type, ref x, ref z);
                    }

                    currentShopPanel.PurchaseBuilding(bldId, true, x, z);
                }
            }
            else
            {
                UIStatic.Instance.logger.LogError(
                    GameData.Instance.data.Localization.Get(eLocalizationId.MSG_GEN_BUILDING_CAP_REACHED));
            }

        }
        else if (null != builtEntity)
        {
            // Outside the tutorial the new building stays selected in move mode, and an active
            // move mode is switched to it.
            if (null == TutorialController.Instance)
            {
                // If in tutorial ignore the move
                //This should draw the adjacency selection status on entity built
                InputModeBase currMode = InputManager.Instance.modeGame.currMode;
                InputGame_MoveEntity newMoveMode = currMode as InputGame_MoveEntity;
                if (null == newMoveMode)
                {
                    builtEntity.OnSelected();
                    newMoveMode = new InputGame_MoveEntity(builtEntity);
                    newMoveMode.init();
                }
                else
                {
                    newMoveMode.SwitchTarget(builtEntity);
                }
            }
        }
    }

    /// <summary>
    /// Destroys the unbuilt building instead of leaving it in the world, then undoes the
    /// constructor's boundary display and input capture.
    /// </summary>
    public override void OnCancel()
    {
        if (this.selectedEntity == null)
            return;

        // hide the ok-cancel
        selectedEntity.SetUIAttachment(UIStatic.eLabelType.OKCancel, false, 0L, 0L, null, null, null);
        selectedEntity.OnDeselected();

        World.Instance.DestroyBuilding(selectedEntity, true);
        selectedEntity = null;

        World.Instance.mBuildingBoundary.UpdateBoundaryDisplay();
        World.Instance.mBuildingBoundary.Enable(false, false);
        // Release the player input hijack
        releaseCapture();
    }

    /// <summary>
    /// Buttons on the entity take precedence; otherwise a drag starts only when the touch hits the
    /// building being placed.
    /// </summary>
    public override bool OnTouchBegin(Vector2 pos)
    {
        InputManager input = InputManager.Instance;

        UIInGameButton entityUI = UIStatic.Instance.EntityRaycast(pos);
        if (null != entityUI)
        {
            entityUI.OnTouchBegin();
            this.entityDragMode = false;
            optionActive = entityUI;
            setCapture();
            return true;    // finish the event process!
        }
        setCapture();
        optionActive = null;
        if (!EnableDrag)
            return false;

        Entity entity = input.modeGame.EntityRaycast(pos);

        if (entity == null)
            return false;

        if (entity != this.selectedEntity)
            return false;

        // Example: a touch at (400, 300) with the entity projected at (380, 250) gives an offset
        // of (20, 50).
        Vector3 screenPos = InputManager.Instance.sceneCamera.WorldToScreenPoint(entity.transform.position);
        this.clickDragOffset.x = pos.x - screenPos.x;
        this.clickDragOffset.y = pos.y - screenPos.y;
        this.entityDragMode = true;

        selectedEntity.SetMaxPriority();
        return true;
    }

    public override bool OnTouchEnd(Vector2 pos)
    {
        if (null != optionActive)
        {
            var b = UIStatic.Instance.EntityRaycast(pos);
            // The button action completes only if the touch ends on the same button it began on.
            optionActive.OnTouchEnd(b == optionActive);
            optionActive = null;
            return true;    // finish the event process!
        }
        
        // If objects collided on placing, try to find nearby empty place.
        if( selectedEntity != null && World.Instance.mCollisionMap.IsCollided(selectedEntity))
        {
            int searchGridX = selectedEntity.GridX;
            int searchGridZ = selectedEntity.GridZ;
            World.Instance.SearchEmptyBlock(selectedEntity, ref searchGridX, ref searchGridZ);					
            Vector3 pos2 = Isometric.GridToWorld(searchGridX, searchGridZ);
            
            selectedEntity.OnTryMove(pos2);     // Move at center of grid
            objectOldPosition = pos2;
        }

        this.entityDragMode = false;
        return true;
    }

    public override bool OnDrag(Vector2 currentPosition, Vector2 delta)
    {
        // A drag that did not start on the entity is consumed without moving anything.
        if (this.entityDragMode == false)
            return true;
        if (!EnableDrag)
            return false;

        // Removing the offset makes the entity's anchor, not the finger, follow the ground plane.
        Ray ray = InputManager.Instance.GetScreenToWorldRay(currentPosition - clickDragOffset);
        float dis = 0;
        if (World.Instance.mCollisionMap.GroundPlane.Raycast(ray, out dis))
        {
            Vector3 pos = ray.GetPoint(dis);
            // Snapping makes many drag positions map to one cell, so OnTryMove runs only when the
            // cell changes.
            Isometric.SnapToGrid(ref pos);

            if (pos != objectOldPosition)
            {
                selectedEntity.OnTryMove(pos);
                objectOldPosition = pos;
            }
        }
        return true;
    }

    public override void releaseCapture()
    {
        base.releaseCapture();
    }

    /// <summary>
    /// Commits the placement. It rechecks collision, occupies the cells, copies the grid position
    /// to the DTO, builds the entity locally and queues the matching build command.
    /// </summary>
    private bool OnConstruct()
    {
        if (this.selectedEntity == null)
        {
            return false;
        }

        World world = World.Instance;
        if (world.mCollisionMap.IsCollided(selectedEntity))
        {
            return false;
        }

		// Marks the footprint as structure so later placements collide with it.
		world.mCollisionMap.Set(selectedEntity, WorldCollisionMap.Mask.structure, true);
	
        // The same tick stamps both the local build and the queued command, keeping them aligned.
        long serverCallTime = world.Clock.Ticks;
        selectedEntity.Dto.GridX = selectedEntity.GridX;
        selectedEntity.Dto.GridZ = selectedEntity.GridZ;

		bool success = selectedEntity.OnBuild(serverCallTime);
        if ( !success )
        {
            UniversalLogger.LogInfo("OnBuild Fail");
            return false;
        }

        //Flurry Event
        Connection.SendFlurryEvent("BuildingBuildCommandDto", "AssetId", selectedEntity.Dto.AssetId.ToString());

        BuildingBuildCommandDto cmd = new BuildingBuildCommandDto(
            selectedEntity.Dto.AssetId,
            selectedEntity.GridX,
            selectedEntity.GridZ);

        world.QueueCommand(cmd, serverCallTime);
        selectedEntity.OnEventChanged();
        selectedEntity.RefreshPriority();

        // Build-start missions are checked and the main UI is refreshed after the command is
        // queued.
        UIMain.Instance.mission.CheckAllType(PlayerMissionTypeId.PAT_BUILD_MAKE_STRUCTURE_START);
        UIMain.Instance.Refresh();
        return true;
    }
}
