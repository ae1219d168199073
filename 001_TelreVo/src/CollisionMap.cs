/*
 * Keeps three grids in step for the map: a WorldCollisionMap of placement masks, a
 * WorldPathCollisionMap of path costs, and a Buildings array naming the building that covers each
 * cell. Set and Clear write all three for one building footprint, while GetBuilding, IsCollided
 * and SearchSpaceForBuilding read them. Awake allocates every grid at Isometric.MapSizeInGrid per
 * side, so it must run before any of the other calls.
 */
using UnityEngine;
using System.Collections.Generic;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;

public class CollisionMap : MonoBehaviour
{
    private Plane mGroundPlane;
    public Plane GroundPlane
    {
        get { return mGroundPlane; }
    }
    public BuildingEntity[,] Buildings { get; set; }

    public TelreVo.WorldPathCollisionMap PathCollision { get; private set; }
    
    public TelreVo.CharacterPath DebugPath { get; set; }
	
	public TelreVo.Ninja.Game.Shared.WorldCollisionMap collision;

	private void Awake()
	{
        // Horizontal plane through this object's position.
        mGroundPlane = new Plane(Vector3.up, this.transform.position);
        collision = new WorldCollisionMap(Isometric.MapSizeInGrid);
        PathCollision = new TelreVo.WorldPathCollisionMap(Isometric.MapSizeInGrid);
        Buildings = new BuildingEntity[Isometric.MapSizeInGrid,Isometric.MapSizeInGrid];
	}

    public void Clear(BuildingEntity entity)
    {
        Clear(entity.GridX, entity.GridZ, entity.mGroundSizeX, entity.mGroundSizeZ, entity.mCollisionSizeX, entity.mCollisionSizeZ);
    }

    public void Clear(int gridX, int gridZ, int sizeX, int sizeZ, int colSizeX, int colSizeZ)
    {
        // clearAnchor is passed as true only in normalonline mode.
        bool clearAnchor = World.Instance.mode == World.eMode.normalonline;
        collision.Clear(gridX, gridZ, sizeX, sizeZ, clearAnchor);
        PathCollision.Clear(gridX, gridZ, sizeX, sizeZ, colSizeX, colSizeZ);
		SetBuilding(gridX, gridZ, sizeX,sizeZ,null);
    }
	
	public void Set(BuildingEntity entity, uint mask, bool recalculate = true)
    {
        Set(entity.GridX, entity.GridZ, entity.mGroundSizeX, entity.mGroundSizeZ, entity.mCollisionSizeX, entity.mCollisionSizeZ, entity, mask, recalculate);
	}

    void Set(int gridX, int gridZ, int sizeX, int sizeZ, int colSizeX, int colSizeZ, BuildingEntity entity, uint mask, bool recalculate)
    {       
        collision.Set(gridX, gridZ, sizeX, sizeZ, mask, recalculate);
        
        int pathValue = TelreVo.WorldPathCollisionMap.ObstacleValue;
        // BTY_DEF_BASE buildings go into the path map with BarrierValue; every other building uses
        // ObstacleValue.
        if (entity.type == eEntityTypeId.BTY_DEF_BASE)
        {
            pathValue = TelreVo.WorldPathCollisionMap.BarrierValue;
        }
        PathCollision.Set(gridX, gridZ, sizeX, sizeZ, colSizeX, colSizeZ, pathValue);
        // The Buildings footprint uses the ground size, not the collision size.
        SetBuilding(gridX, gridZ,sizeX,sizeZ,entity);
    }

	public bool IsCollided(Entity entity)
	{
		return collision.IsCollided(entity.GridX,entity.GridZ,entity.mGroundSizeX,entity.mGroundSizeZ);
	}

	public BuildingEntity GetBuilding(int gridX, int gridZ)
	{
		// Cells outside the map return null instead of throwing, so callers can probe neighbours
		// past the edge.
		if(gridX < 0 || gridX >= Isometric.MapSizeInGrid ||
		   gridZ < 0 || gridZ >= Isometric.MapSizeInGrid)
			return null;
		return Buildings[gridX,gridZ];
	}

	private void SetBuilding(int gridX, int gridZ, int colSizeX, int colSizeZ, BuildingEntity entity)
	{	
		// Both ends of the range are clamped to [0, MapSizeInGrid]; on a 40-cell map a building at
		// X 38 with size 4 fills columns 38 and 39 only, and one at X -2 with size 3 fills column
		// 0.
		int width = Utils.Clamp(gridX+colSizeX, 0, Isometric.MapSizeInGrid);
		int height= Utils.Clamp(gridZ+colSizeZ, 0, Isometric.MapSizeInGrid);

		gridX = Utils.Clamp(gridX,0,Isometric.MapSizeInGrid);
		gridZ = Utils.Clamp(gridZ,0,Isometric.MapSizeInGrid);
		
		for(int i = gridX; i < width; ++i)
		{
			for(int j = gridZ; j < height; ++j)
			{
				Buildings[i,j] = entity;
			}
		}
    }

    // this function will find an empty grid that can fit a building of (entity)'s dimension
    // will try to stay as close to (centerGridX, centerGridZ) as possible
    // this is primarily used when upgrading a building with a larger building
    // start_half_range (ie: minimal half length of search radius), positions closer than this to the center are skipped
    // end_half_range is the maximal half length of the search
    public bool SearchSpaceForBuilding(BuildingEntity entity, int centerGridX, int centerGridZ,
        int start_half_range, int end_half_range, 
        out int foundGridX, out int foundGridZ,
        List<BuildingEntity> exclude_list = null)
    {
        // If nothing fits, the out values are left at the centre and false is returned.
        foundGridX = centerGridX;
        foundGridZ = centerGridZ;

        // Each pass tries the column at X distance currentHalfRange to the left, then to the
        // right, and within it rows at Z distance 0 to end_half_range, below before above; the
        // first free spot wins. Example: centre (10,10), start 2, end 3: columns 10, 9 and 11 are
        // skipped, and the first candidate tried is (8,8).
        for (int currentHalfRange = 0; currentHalfRange <= end_half_range; ++currentHalfRange)
        {
            int index = 0;
            for(int u = 0; u <= 1; ++u)
            {
                index = 2 * u - 1;
                
                int gridX = centerGridX + currentHalfRange * index;
                // The skip is strict on both sides, so cells exactly start_half_range away are
                // still tried; a start of 0 turns skipping off.
                if (start_half_range != 0 && gridX > (centerGridX - start_half_range) && gridX < (centerGridX + start_half_range))
                {
                    continue;
                }
                for (int i = 0; i <= end_half_range; ++i)
                {
                    int gridZ = centerGridZ;

                    for (int j = 0; j <= 1; ++j)
                    {
                        index = 2 * j - 1;
                        gridZ = centerGridZ + i * index;
                        if (start_half_range != 0 && gridZ > (centerGridZ - start_half_range) && gridZ < (centerGridZ + start_half_range))
                        {
                            continue;
                        }


                        // IsCollided tests the whole mGroundSizeX by mGroundSizeZ footprint
                        // anchored at this cell.
                        if (!collision.IsCollided(gridX, gridZ, entity.mGroundSizeX, entity.mGroundSizeZ))
                        {
                            bool okay = true;
                            if (exclude_list != null)
                            {
                                // exclude ones that already occupy the entities' space, anticipating growing larger
                                // but dont spawn on top of that entity
                                foreach (BuildingEntity exclude_entity in exclude_list)
                                {
                                    // Only a spot equal to an excluded building's anchor is
                                    // rejected.
                                    if (gridX == exclude_entity.GridX && gridZ == exclude_entity.GridZ)
                                    {
                                        okay = false;
                                        break;
                                    }
                                }
                            }

                            if (okay)
                            {
                                foundGridX = gridX;
                                foundGridZ = gridZ;
                                return true;
                            }
                            
                        }
                    }
                }          
            }
        }

        return false;
    }

    public int GetAverageCost(int gridX, int gridZ)
    {
        // Delegates to the path map's average for this cell.
        return PathCollision.AverageValue(gridX, gridZ);
    }
}
