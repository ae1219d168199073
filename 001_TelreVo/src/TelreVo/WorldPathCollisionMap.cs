using UnityEngine;

using TelreVo.Math;

namespace TelreVo
{
    /// <summary>
    /// Data structure to encapsulate a WorldPathCollisionMap
    /// 
    /// Map is a 2d array located at the center of the collision map, with safety
    /// border on top of it for preventional access, it stores positive values for
    /// cost when walking through a tile. This allows each grid to have a different
    /// cost assigned due to custom obstacles
    /// </summary>
    public class WorldPathCollisionMap
    {
        /// <summary>
        /// Arbitrary value representing a strong static obstacle, sure pathing fail flag
        /// </summary>
        public static readonly int ObstacleValue = 11;
        /// <summary>
        /// Costs are ordered Clear &lt; Barrier &lt; Obstacle; the "&gt;= BarrierValue" and "&gt;
        /// ClearValue" checks rely on this order.
        /// </summary>
        public static readonly int BarrierValue = 5; //dynamic obstacles
        public static readonly int ClearValue = 1;

        public static readonly int WorldGridSafeBorder = 1;
        /// <summary>
        /// Size in world grids including one border ring on each side, e.g. N grids give N + 2.
        /// </summary>
        public static readonly int WorldMapSize = Isometric.MapSizeInGrid + 2 * WorldGridSafeBorder;
        /// <summary>
        /// The world-grid border expressed in sub-cells: each world grid is 2x2 sub-cells of Map.
        /// </summary>
        public static readonly int SafeBorder = 2 * WorldGridSafeBorder;
        
        /// <summary>
        /// World Collision map with has Obstacle values set into it.
        /// 
        /// Obstacle values are set in sub-grid level of CollisionMapGridSubdivision
        /// Obstacle size is determined in BuildingInstances into their respective worldGridSize
        /// with integer values
        /// </summary>
        public int[,] Map { get; private set; }

        public int MapSize
        {
            get;
            private set;
        }

        /// <summary>
        /// World Tile data encapsulates average cost of grids in the map
        /// size is Table + SafeBorder to prevent misalignment between grid and position
        /// All final AI pathing costs are generated from this map directly
        /// </summary>
        public int[,] AverageWorldTileCost { get; set; }
    
        /// <summary>
        /// Static and set by every constructor, so the most recently built map decides the scale
        /// used by all the static conversions.
        /// </summary>
        public static float GridX
        {
            get;
            set;
        }

        public static float GridZ
        {
            get;
            set;
        }

        /// <summary>
        /// Shared scratch value; Vector3 is a struct, so callers receive a copy, but the next call
        /// overwrites this field.
        /// </summary>
        private static Vector3 InPlaceVector;

        /// <summary>
        /// Buildings & obstacles are written into the collision map upon placement
        /// </summary>
        public WorldPathCollisionMap(int worldMapSize)
        {
            // Two sub-cells per world grid plus the border on both sides, e.g. 40 grids give 2 *
            // (40 + 2) = 84 sub-cells.
            Initialize(2 * (worldMapSize + 2 * WorldGridSafeBorder));
            // Half a world grid, matching the 2x subdivision of Map.
            GridX = 0.5f * Isometric.GridX;
            GridZ = 0.5f * Isometric.GridZ;
        }

        public static Vector3 GridToWorld(float x, float z)
        {
            InPlaceVector.x = x * GridX;
            InPlaceVector.y = 0;
            InPlaceVector.z = z * GridZ;
            return InPlaceVector;
        }

        public static Vector3 GridToWorldCenter(float x, float z)
        {
            InPlaceVector.x = (x + 0.5f) * GridX;
            InPlaceVector.y = 0;
            InPlaceVector.z = (z + 0.5f) * GridZ;
            return InPlaceVector;
        }

        public static int WorldToGridX(float val)
        {
            // Floors rather than truncates, so a small negative position maps to -1 instead of 0.
            return Mathf.FloorToInt(val / GridX);
        }

        public static int WorldToGridZ(float val)
        {
            return Mathf.FloorToInt(val / GridZ);
        }

        /// <summary>
        /// Defaults to ObstacleValue (strong obstacle)
        /// </summary>
        /// <param name="worldGridX"></param>
        /// <param name="worldGridZ"></param>
        /// <param name="worldGridSizeX"></param>
        /// <param name="worldGridSizeZ"></param>
        /// <param name="collisionSizeX"></param>
        /// <param name="collisionSizeZ"></param>
        public void Set(int worldGridX, int worldGridZ, int worldGridSizeX,
            int worldGridSizeZ, int collisionSizeX, int collisionSizeZ)
        {
            Set(worldGridX, worldGridZ, worldGridSizeX, worldGridSizeZ, collisionSizeX,
                collisionSizeZ, ObstacleValue);
        }

        //update world collision map and the average tile cost around it
        public void Set(int worldGridX, int worldGridZ, int worldGridSizeX,
            int worldGridSizeZ, int collisionSizeX, int collisionSizeZ, int val)
        {
            //calculation redirect as the max wg->cg conversation is *2 
            int scaleDown = worldGridSizeX - collisionSizeX;
            // A collision footprint smaller than the building is inset by the size difference.
            // Example: building at grid 3, size 3, collision 2: scaleDown 1, sub-cells 9..12
            // inside the building's 8..13, one sub-cell margin each side.
            int scaleDownZ = worldGridSizeZ - collisionSizeZ;
            
            //from world position to internal coordinates
            int minX = 2 * (worldGridX + WorldGridSafeBorder) + scaleDown;
            int minZ = 2 * (worldGridZ + WorldGridSafeBorder) + scaleDownZ;
            // Max is computed from the unclamped min, so a footprint hanging off the map is
            // trimmed rather than shifted, and the outer SafeBorder sub-cells are never written.
            int maxX = Clamp(minX + 2 * collisionSizeX, SafeBorder, MapSize - SafeBorder);
            int maxZ = Clamp(minZ + 2 * collisionSizeZ, SafeBorder, MapSize - SafeBorder);
            minX = Clamp(minX, SafeBorder, MapSize - SafeBorder);
            minZ = Clamp(minZ, SafeBorder, MapSize - SafeBorder);
            for (int i = minX; i < maxX; ++i)
            {
                for (int j = minZ; j < maxZ; ++j)
                {
                    Map[i, j] = val;
                }
            }
            // Averages are refreshed over the whole building size, not just the collision
            // footprint, so the inset margin cells are recalculated too.
            UpdateAveragePathTileCost(
                worldGridX, 
                worldGridZ, 
                worldGridSizeX, 
                worldGridSizeZ);
        }

        //shouldn't be necessary to clear a world tile as borders series around it
        public void Clear(int worldGridX, int worldGridZ, int worldGridSizeX, 
            int worldGridSizeZ, int collisionSizeX, int collisionSizeZ)
        {
            // Writes ClearValue over the whole footprint, including sub-cells another overlapping
            // placement may also have set.
            Set(worldGridX, worldGridZ, worldGridSizeX, worldGridSizeZ, collisionSizeX,
                collisionSizeZ, ClearValue);
        }

        /// <summary>
        /// Coordinates are sub-cells without the border offset; anything beyond the stored area
        /// reads as an obstacle.
        /// </summary>
        public int Value(int gridX, int gridZ)
        {
            if (gridX < -SafeBorder || gridX >= MapSize - SafeBorder ||
                gridZ < -SafeBorder || gridZ >= MapSize - SafeBorder)
            {
                return ObstacleValue;
            }
            return Map[gridX + SafeBorder, gridZ + SafeBorder];
        }

        /// <summary>
        /// World grid are in world coordinate
        /// no physical collision interval subdivision
        /// </summary>
        public int AverageValue(int worldGridX, int worldGridZ)
        {
            //if this grid is outside border, return as occupied
            if (IsOutsideBorder(worldGridX, worldGridZ))   
            {
                return ObstacleValue;
            }
            
            // Reads the stored average, which PostWorldLoadInitialize may have lowered, not a
            // fresh average of Map.
            return AverageWorldTileCost[worldGridX + WorldGridSafeBorder, 
                                            worldGridZ + WorldGridSafeBorder];
        }

        //if this grid is outside border, return as occupied
        public static bool IsOutsideBorder(int worldGridX, int worldGridZ)
        {
            return (worldGridX < -WorldGridSafeBorder || 
                worldGridX >= WorldMapSize - WorldGridSafeBorder || 
                worldGridZ < -WorldGridSafeBorder || 
                worldGridZ >= WorldMapSize - WorldGridSafeBorder);
        }

        public int CalculateAverage(float worldGridX, float worldGridZ)   
        {   
            //outside of the map safe border is not pathable
            if (worldGridX < -WorldGridSafeBorder || 
                worldGridX >= WorldMapSize - WorldGridSafeBorder || 
                worldGridZ < -WorldGridSafeBorder || 
                worldGridZ >= WorldMapSize - WorldGridSafeBorder)   
            {       
                return ObstacleValue;
            }
    
            // Offsetting by the border first keeps the value non-negative, so the int cast floors
            // here.
            int gridIndexX = (int)(2 * (worldGridX + WorldGridSafeBorder));
            int gridIndexZ = (int)(2 * (worldGridZ + WorldGridSafeBorder));
            int accumulator = 0;
            int accumulatorCounter = 0;
            
            // Reads at most the 2x2 sub-cell block for this world grid, clipped at the map edge.
            int maxX = DrUtils.Clamp(gridIndexX + 2, 0, MapSize);
            int maxZ = DrUtils.Clamp(gridIndexZ + 2, 0, MapSize);
            for (int i = gridIndexX; i < maxX; ++i)
            {
                for (int j = gridIndexZ; j < maxZ; ++j)
                {
                    accumulator += Map[i, j];
                    accumulatorCounter += 1;
                }
            }

            // An empty block after clipping counts as blocked instead of dividing by zero.
            if (accumulatorCounter == 0)
            {
                return ObstacleValue;
            }
            
            // Integer division rounds down, e.g. 11 + 1 + 1 + 1 gives 14 / 4 = 3.
            return accumulator / accumulatorCounter;
        }

        private void Initialize(int mapSize)
        {
            MapSize = mapSize;
            Map = new int[MapSize, MapSize];
            
            for (int i = 0; i < MapSize; ++i)
            {
                for (int j = 0; j < MapSize; ++j)
                {
                    Map[i, j] = ClearValue;
                }
            }

            // Sized from the static WorldMapSize, independent of the constructor argument.
            AverageWorldTileCost = new int[WorldMapSize, WorldMapSize];
            for (int i = 0; i < WorldMapSize; ++i)
            {
                for (int j = 0; j < WorldMapSize; ++j)
                {
                    AverageWorldTileCost[i, j] = ClearValue;
                }
            }
        }

        /// <summary>
        /// Smooths partly covered tiles between buildings so paths can pass through gaps.
        /// </summary>
        public void PostWorldLoadInitialize()
        {
            // Results go into a copy while every test reads the old array through AverageValue, so
            // changes in one pass never cascade into neighbours.
            int[,] updatedWorldTileCost = new int[WorldMapSize, WorldMapSize];
            
            //copy world data into update array
            for (int i = 0; i < WorldMapSize; ++i)
            {
                for (int j = 0; j < WorldMapSize; ++j)
                {
                    updatedWorldTileCost[i, j] = AverageWorldTileCost[i, j];
                }
            }

            int minWorldTile = 0; //inclusive
            int maxWorldTile = WorldMapSize; //exclusive, safe border always present
            for (int i = minWorldTile; i < maxWorldTile; ++i)
            {
                for (int j = minWorldTile; j < maxWorldTile; ++j)
                {
                    // Only mixed tiles get past this check: an all-clear, all-barrier or
                    // all-obstacle 2x2 block averages to exactly 1, 5 or 11. Neighbours outside
                    // the map read as ObstacleValue, and centers at the far edge are skipped the
                    // same way.
                    int centerVal = AverageValue(i, j);
                    if (centerVal == ClearValue ||
                        centerVal == BarrierValue
                        || centerVal == ObstacleValue)
                    {
                        continue;
                    }

                    //1. T-junction, separate because pathing crossjunction 
                    //first when aimed for T-tip access
                    if (AverageValue(i, j) > ClearValue) // if center is passable
                    {
                        if (AverageValue(i + 1, j) != ClearValue &&
                            AverageValue(i - 1, j) != ClearValue) // centered vertically
                        {
                            //T-Junction structure
                            if (AverageValue(i, j + 1) == ClearValue && AverageValue(i, j - 1) != ClearValue ||
                                AverageValue(i, j - 1) == ClearValue && AverageValue(i, j + 1) != ClearValue ||
                                j + 1 >= maxWorldTile && AverageValue(i, j - 1) != ClearValue ||
                                j - 1 <= minWorldTile && AverageValue(i, j + 1) != ClearValue)
                            {
                                // Lowers the cost by 2 without going negative, e.g. 3 becomes 1
                                // and 2 becomes 0.
                                updatedWorldTileCost[i + WorldGridSafeBorder, 
                                                    j + WorldGridSafeBorder] = System.Math.Max(centerVal - 2, 0);
                            }
                        }
                        if (AverageValue(i, j + 1) != ClearValue && 
                            AverageValue(i, j - 1) != ClearValue) // centered vertically
                        {
                            //T-Junction structure
                            if (AverageValue(i + 1, j) == ClearValue && AverageValue(i - 1, j) != ClearValue ||
                                AverageValue(i - 1, j) == ClearValue && AverageValue(i + 1, j) != ClearValue ||
                                i + 1 >= maxWorldTile && AverageValue(i - 1, j) != ClearValue ||
                                i - 1 <= minWorldTile && AverageValue(i + 1, j) != ClearValue)
                            {
                                updatedWorldTileCost[i + WorldGridSafeBorder, 
                                                    j + WorldGridSafeBorder] = System.Math.Max(centerVal - 2, 0);
                            }
                        }
                    }
    
                    //2. cross junction, only clear up none-obstacles, because center would
                    //already be marked obstacle
                    if (AverageValue(i - 1, j) >= BarrierValue &&
                        AverageValue(i + 1, j) >= BarrierValue||
                        AverageValue(i, j - 1) >= BarrierValue &&
                        AverageValue(i, j + 1) >= BarrierValue)
                    {
                        // Written after step 1, so it overrides a step 1 result on the same tile;
                        // keep this order when changing the steps.
                        updatedWorldTileCost[i + WorldGridSafeBorder, 
                                                j + WorldGridSafeBorder] = ClearValue;
                    }

                    //3. T-tip, only clear up none-obstacles, because center would
                    //already be marked obstacle
                    if (AverageValue(i - 1, j) > ClearValue &&
                        AverageValue(i + 1, j) > ClearValue &&
                        AverageValue(i, j - 1) > ClearValue &&
                        AverageValue(i, j + 1) > ClearValue)
                    {         
                        // All four neighbours blocked or partly blocked; the tile is made fully
                        // clear.
                        updatedWorldTileCost[i + WorldGridSafeBorder, 
                                                j + WorldGridSafeBorder] = ClearValue;
                    }
                }
            }

            // Replaces the array, so a reference taken earlier through the public getter keeps the
            // old values.
            AverageWorldTileCost = updatedWorldTileCost;
        }

        /// <summary>
        /// Update the average path tile cost for this world map location
        /// </summary>
        private void UpdateAveragePathTileCost(
            int gridX, int gridZ, int sizeX, int sizeZ)
        {
            // Sizes are in world grids here; the clamp keeps the border ring at its initial
            // ClearValue.
            int minX = gridX + WorldGridSafeBorder;
            int minZ = gridZ + WorldGridSafeBorder;
            int maxX = Clamp(minX + sizeX, WorldGridSafeBorder, 
                WorldMapSize - WorldGridSafeBorder);
            int maxZ = Clamp(minZ + sizeZ, WorldGridSafeBorder, 
                WorldMapSize - WorldGridSafeBorder);
            minX = Clamp(minX, WorldGridSafeBorder, 
                WorldMapSize - WorldGridSafeBorder);
            minZ = Clamp(minZ, WorldGridSafeBorder, 
                WorldMapSize - WorldGridSafeBorder);
            
            for (int i = minX; i < maxX; ++i)
            {
                for (int j = minZ; j < maxZ; ++j)
                {
                    AverageWorldTileCost[i, j] = InternalGetAverage(i, j);
                }
            }
        }

        /// <summary>
        /// Helper function 
        /// </summary>
        /// <param name="gridX"></param>
        /// <param name="gridZ"></param>
        /// <returns></returns>
        private int InternalGetAverage(int gridX, int gridZ)
        {   
            // gridX already includes the border offset, so 2 * gridX is the first sub-cell of this
            // tile.
            int gridIndexX = 2 * gridX;
            int gridIndexZ = 2 * gridZ;
            int accumulator = 0;
            int maxX = gridIndexX + 2;
            int maxZ = gridIndexZ + 2;
            for (int i = gridIndexX; i < maxX; ++i)
            {
                for (int j = gridIndexZ; j < maxZ; ++j)
                {
                    accumulator += Map[i, j];
                }
            }
            // Rounds down: one obstacle sub-cell with three clear ones gives 14 / 4 = 3, one
            // barrier gives 8 / 4 = 2, a full obstacle 11.
            return accumulator / 4; //  4 map tiles = 1 grid
        }
        
        private static int Clamp(int value, int min, int max)
        {
            return value < min ? min : value > max ? max : value;
        }
    }
}
