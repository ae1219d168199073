/*
 * Keeps a square grid of bit flags per cell for placing and testing rectangles on the world map.
 * Add ORs flags into a rectangle and Set overwrites them, both clipped to the map; Clear and Move
 * are built on Set. After Add, or after Set with recalculate, every cell holding the available or
 * safezone bit gets safezone exactly when one of its eight neighbours has the structure bit.
 * Inside this namespace, Math means the Clamp class below, not System.Math.
 */
namespace TelreVo.Ninja.Game.Shared
{
    public static class Math
    {
        public static int Clamp(int value, int min, int max)
        {
            return (value < min) ? min : (value > max) ? max : value;
        }
    }

    public class WorldCollisionMap
    {
        private const int NumNeighbourDirs = 8;

        //X,Z delta for 8-neighbor directions.
        private static readonly int[,] NeighbourLocs =  {
            {-1,0}, {-1,1}, {0,1}, {1,1}, {1,0}, {1,-1}, {0,-1}, {-1,-1} };

        /// <summary>
        /// Bit flags that combine within a cell; any is structure | obstacle, computed once at type
        /// initialization.
        /// </summary>
        public struct Mask
        {
            public static uint available = 0x00000001;
            public static uint structure = 0x00000002;
            public static uint obstacle = 0x00000004;
            public static uint safezone = 0x00000008;
            public static uint any = structure | obstacle;
        }


        public WorldCollisionMap(int mapSize)
        {
            Initialize(mapSize);
        }

        // width and height of grid X,Z
        public uint[,] Map { get; private set; }

        public int MapSize { get; private set; }

        /// <summary>
        /// ORs into the existing bits, so a cell keeps its available bit and still passes
        /// IsCollided, and every call rescans the whole map for safe zones. Coordinates are clamped
        /// to 0..MapSize, so a 3-wide rectangle at x 38 on a 40 map covers only columns 38 and 39.
        /// </summary>
        public void Add(int gridX, int gridZ, int sizeX, int sizeZ, uint mask)
        {
            int endX = Math.Clamp(gridX + sizeX, 0, MapSize);
            int endZ = Math.Clamp(gridZ + sizeZ, 0, MapSize);
            gridX = Math.Clamp(gridX, 0, MapSize);
            gridZ = Math.Clamp(gridZ, 0, MapSize);

            for (int i = gridX; i < endX; ++i)
            {
                for (int j = gridZ; j < endZ; ++j)
                    Map[i, j] |= mask;
            }

            RecalculateSafeZone();
        }

        public void Set(int gridX, int gridZ, int sizeX, int sizeZ, uint mask, bool recalculate)
        {
            int endX = Math.Clamp(gridX + sizeX, 0, MapSize);
            int endZ = Math.Clamp(gridZ + sizeZ, 0, MapSize);
            gridX = Math.Clamp(gridX, 0, MapSize);
            gridZ = Math.Clamp(gridZ, 0, MapSize);

            for (int i = gridX; i < endX; ++i)
            {
                for (int j = gridZ; j < endZ; ++j)
                    Map[i, j] = mask;
            }

            if (recalculate)
                RecalculateSafeZone();
        }

        public void Clear(int gridX, int gridZ, int sizeX, int sizeZ, bool refreshSafeZone)
        {
            // True resets cells to available and recalculates. False leaves them holding only
            // safezone, which IsCollided reports as blocked, and skips the recalculation.
            Set(gridX, gridZ, sizeX, sizeZ, refreshSafeZone ? Mask.available : Mask.safezone, refreshSafeZone);
        }

        public void Move(int currX, int currZ, int newX, int newZ, int sizeX, int sizeZ, uint mask)
        {
            // Clearing the old rectangle before writing the new one keeps overlapping cells set to
            // mask; the opposite order would wipe them back to available.
            Set(currX, currZ, sizeX, sizeZ, Mask.available, false);
            Set(newX, newZ, sizeX, sizeZ, mask, true); // safe zone recalculation happens here.
        }

        public bool IsCollided(int gridX, int gridZ, int sizeX, int sizeZ)
        {
            // Any part outside the map counts as a collision: on a 40 map, x 38 with width 3
            // reaches 41 and returns true. A zero or negative size checks no cells and returns
            // false when in bounds.
            if (gridX < 0 || (gridX + sizeX) > MapSize || gridZ < 0 || (gridZ + sizeZ) > MapSize)
                return true;

            int endX = Math.Clamp(gridX + sizeX, 0, MapSize);
            int endZ = Math.Clamp(gridZ + sizeZ, 0, MapSize);
            gridX = Math.Clamp(gridX, 0, MapSize);
            gridZ = Math.Clamp(gridZ, 0, MapSize);

            for (int i = gridX; i < endX; ++i)
            {
                for (int j = gridZ; j < endZ; ++j)
                {
                    if ((Map[i, j] & Mask.available) == 0)
                        return true;
                }
            }
            return false;
        }

        public bool IsCollidedWithSafeZone(int gridX, int gridZ, int sizeX, int sizeZ, int expandMapBorder = 0)
        {
            // expandMapBorder lets the rectangle stick out past each edge by that many cells, and
            // only the part inside the map is then checked. So x -2 with width 4 and border 2
            // checks columns 0 and 1.
            if (gridX < (0 - expandMapBorder) || (gridX + sizeX) > (MapSize + expandMapBorder) ||
                gridZ < (0 - expandMapBorder) || (gridZ + sizeZ) > (MapSize + expandMapBorder))
                return true;

            int endX = Math.Clamp(gridX + sizeX, 0, MapSize);
            int endZ = Math.Clamp(gridZ + sizeZ, 0, MapSize);
            gridX = Math.Clamp(gridX, 0, MapSize);
            gridZ = Math.Clamp(gridZ, 0, MapSize);

            for (int i = gridX; i < endX; ++i)
            {
                for (int j = gridZ; j < endZ; ++j)
                {
                    if ((Map[i, j] & (Mask.any | Mask.safezone)) != 0)
                        return true;
                }
            }
            return false;
        }

        private void Initialize(int mapSize)
        {
            MapSize = mapSize;
            Map = new uint[MapSize, MapSize];

            for (int i = 0; i < MapSize; ++i)
            {
                for (int j = 0; j < MapSize; ++j)
                {
                    Map[i, j] = Mask.available;
                }
            }
        }

        private void RecalculateSafeZone()
        {
            for (int i = 0; i < MapSize; ++i)
            {
                for (int j = 0; j < MapSize; ++j)
                {
                    // Each pass visits MapSize² cells with up to eight neighbour checks each, so
                    // up to 12,800 checks on a 40 map.
                    if ((Map[i, j] & (Mask.available | Mask.safezone)) > 0)
                        CheckSetSafeZone(i, j);
                }
            }
        }

        public bool IsInBound(int gridX, int gridZ)
        {
            return gridX >= 0 && gridX < MapSize
                && gridZ >= 0 && gridZ < MapSize;
        }

        private void CheckSetSafeZone(int gridX, int gridZ)
        {
            bool safeZone = false;

            for (int dir = 0; dir < NumNeighbourDirs; ++dir)
            {
                int newGridX = gridX + NeighbourLocs[dir, 0];
                int newGridZ = gridZ + NeighbourLocs[dir, 1];

                // Neighbours off the map are skipped, so edge cells look only at neighbours inside
                // it.
                if (!IsInBound(newGridX, newGridZ))
                    continue;

                if ((Map[newGridX, newGridZ] & Mask.structure) > 0)
                {
                    safeZone = true;
                    break;
                }
            }

            if (safeZone)
            {
                Map[gridX, gridZ] |= Mask.safezone;
            }
            else
            {
                Map[gridX, gridZ] &= ~Mask.safezone;
            }
        }

        /// <summary>
        /// There is no bounds check: callers must pass coordinates that pass IsInBound, or the
        /// array access throws IndexOutOfRangeException.
        /// </summary>
        public bool CheckGrid(uint mask, int gridX, int gridZ)
        {
            return (Map[gridX, gridZ] & mask) != 0;
        }
    }
}
