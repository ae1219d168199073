using UnityEngine;

namespace TelreVo.Math
{
    /// <summary>
    /// The grid is 51.5 units per tile on every axis, which is 2 × 25.75.
    /// </summary>
    public static class Isometric
    {
        public static Vector3 IsoObjOrientationEuler = new Vector3(40, -45, 0);
        public static Quaternion IsoObjOrientation = Quaternion.Euler(IsoObjOrientationEuler);
        /// <summary>
        /// Rotating -forward by the object orientation gives the direction toward the camera side.
        /// Moving along it changes depth, not the grid position.
        /// </summary>
        public static Vector3 CamFacingVector = IsoObjOrientation * -Vector3.forward;
        public static Plane FloorPlane = new Plane(Vector3.up, Vector3.zero);
        public static Plane ShadowPlane = new Plane(-CamFacingVector, CamFacingVector * -1200f);
        public static Plane EntityBasePlane = new Plane(-CamFacingVector, CamFacingVector * -1300f);

        private static Ray SharedRay = new Ray(Vector3.zero, Vector3.forward);

        public static float Max3DMetreToUnityScale = 25.75f;
        public static float Max3DTileToUnityTile = Max3DMetreToUnityScale * 2;
        public static float Max3DTileToUnityTileHalf = Max3DMetreToUnityScale;

        public static float GridX = Max3DTileToUnityTile;
        public static float GridZ = Max3DTileToUnityTile;
        public static float GridY = Max3DTileToUnityTile;

        public static float OneOverGridX = 1f / GridX;
        public static float OneOverGridZ = 1f / GridZ;

        public static int MapSizeInGrid = TelreVo.Ninja.Game.Shared.WorldSettings.MapSize;

        public static float MaxPositionZ = GridZ * MapSizeInGrid;
        public static float MaxPositionX = GridX * MapSizeInGrid;

        public static Vector3 WorldCentre = new Vector3(GridX * MapSizeInGrid * 0.5f, 0, GridZ * MapSizeInGrid * 0.5f);

        public static float HalfGridX = GridX / 2f;
        public static float HalfGridZ = GridZ / 2f;

        private static Vector3 InPlaceVector;

        public static void ApplyOrientation(Transform outTransform)
        {
            outTransform.rotation = IsoObjOrientation;
        }

        public static Vector3 GridToWorld(float x, float z)
        {
            InPlaceVector.x = x * GridX;
            InPlaceVector.y = 0;
            InPlaceVector.z = z * GridZ;

            return InPlaceVector;
        }

        /// <summary>
        /// The floor rounds toward negative infinity: with GridX = 51.5, world x 60 gives 1, and
        /// -10 gives -1, not 0.
        /// </summary>
        public static void WorldToGrid(float worldX, float worldZ, out int gridX, out int gridZ)
        {
            gridX = Mathf.FloorToInt(worldX * OneOverGridX);
            gridZ = Mathf.FloorToInt(worldZ * OneOverGridZ);
        }

        public static int WorldToGridX(float val)
        {
            return Mathf.FloorToInt(val * OneOverGridX);
        }

        public static int WorldToGridZ(float val)
        {
            return Mathf.FloorToInt(val * OneOverGridZ);
        }

        /// <summary>
        /// Snaps to the tile's minimum corner: x 60 becomes 51.5, not the tile centre.
        /// </summary>
        public static void SnapToGrid(ref Vector3 world)
        {
            world.x = WorldToGridX(world.x) * GridX;
            world.z = WorldToGridZ(world.z) * GridZ;
        }

        private static float MaxHeuristic = MaxPositionX + GridY; // make sure an object on either edge are different
        private static float MaxDepth = 2000f;
        public static float MaxPriority = 1f * MaxDepth + MaxDepth; 

        /// <summary>
        /// Objects with larger x, smaller z or greater height score higher. A heuristic ratio of 0
        /// maps to MaxDepth (2000), and a ratio of 1 maps to MaxPriority (4000).
        /// </summary>
        public static float CalculatePriority(Vector3 position, float sizeX, float sizeZ)
        {
            float widthOffscale = sizeX * 0.5f * GridX;
            float depthOffscale = sizeZ == 1f? -GridZ : sizeZ * 0.5f * GridZ;

            float relative2DHeuristic = position.x + widthOffscale - (position.z + depthOffscale) + position.y;

            return (relative2DHeuristic / MaxHeuristic) * MaxDepth + MaxDepth;
        }

        public static void WorldToPriorityPosition(ref Vector3 position)
        {
            // Get it relative to the camera plane
            float priority = CalculatePriority(position, 1, 1);

            // The point is pushed toward the camera side by the priority value, so higher-priority
            // objects sort in front.
            position = position + (priority * CamFacingVector);
        }

        public static void SetLowestPriority(ref Vector3 position)
        {
            // Project inward on the floor to get the leading edge
            SharedRay.origin = position;
            // We need to move up since we are on the bottom floor, push it "forward"
            SharedRay.direction = -CamFacingVector;

            float intersectionDist;

            // The return value is ignored. When the plane lies behind the origin, Raycast gives a
            // negative distance and GetPoint still lands on the plane. A parallel ray gives 0 and
            // leaves the point unchanged.
            FloorPlane.Raycast(SharedRay, out intersectionDist);

            // Project back toward the camera plane
            position = SharedRay.GetPoint(intersectionDist);
        }

        public static void SetShadowPriority(Transform shadowTransform)
        {
            // Project inward on the shadow plane to get the leading edge
            SharedRay.origin = shadowTransform.position;
            // We need to move up since we are on the bottom floor, push it "forward"
            SharedRay.direction = -CamFacingVector;

            float intersectionDist;

            ShadowPlane.Raycast(SharedRay, out intersectionDist);

            // Project back toward the camera plane
            shadowTransform.position = SharedRay.GetPoint(intersectionDist);
        }

        public static void SetEntityBasePriority(Transform tileTransform)
        {
            // Project inward on the entity base plane to get the leading edge
            SharedRay.origin = tileTransform.position;
            // We need to move up since we are on the bottom floor, push it "forward"
            SharedRay.direction = -CamFacingVector;

            float intersectionDist;

            EntityBasePlane.Raycast(SharedRay, out intersectionDist);

            // Project back toward the camera plane
            tileTransform.position = SharedRay.GetPoint(intersectionDist);
        }
    }
}
