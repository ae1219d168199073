/*
 * Holds a character's route as world-space waypoints built from a finished A* search. A successful
 * search fills the list with cell centres, and a failed or missing one clears it.
 * AdjustWaypointsToBarrier then cuts the route at the first live barrier on it, so the character
 * stops at that barrier.
 */
using System.Collections.Generic;

using UnityEngine;

using TelreVo.AStar;
using TelreVo.PathFinding;
using TelreVo.Math;
using TelreVo.Ninja.Game.Shared;

namespace TelreVo
{
    public class CharacterPath
    {
        /// <summary>
        /// Sentinel start position, set in the constructor, to mark that no start has been
        /// recorded.
        /// </summary>
        public static Vector3 InvalidStartPos = new Vector3(-999.0f, -999.0f, -999.0f);

        public CharacterPath()
        {
            StartPosition = InvalidStartPos;
        }

        public List<Vector3> Waypoints { get; set; }
        public int SearchId { get; set; }

        /// <summary>
        /// A path counts as set up whenever a waypoint list exists, even if it is empty.
        /// </summary>
        public bool IsInitialized
        {
            get { return Waypoints != null; }
        }

        public bool ReachedDestination { get; set; }
        public Vector3 StartPosition { get; set; }

        public void Reset(bool reachedDestination = false)
        {
            SearchId = 0;
            Waypoints = null;
            ReachedDestination = reachedDestination;
        }

        public void SetWaypoints(PathFoundArgs args)
        {
            ReachedDestination = false;

            // Any result other than a succeeded search clears the waypoints and search id, so
            // IsInitialized becomes false.
            if (args == null || args.Search.State != SearchState.Succeeded)
            {
                Waypoints = null;
                SearchId = 0;
            }
            else
            {
                AStarSearchMapNode search = args.Search;

                Waypoints = new List<Vector3>(64);

                for (PathFinding.MapNode node = search.GetSolutionStart(); node != null; node = search.GetSolutionNext())
                {
                    // Each solution node becomes the world position of its grid cell's centre,
                    // hence the half-cell offset.
                    Waypoints.Add(Isometric.GridToWorld(node.x + 0.5f, node.y + 0.5f));
                }
            }
        }

        /// <summary>
        /// Returns the first active, not destroyed barrier building on the route, or null when
        /// there is none or the route is empty.
        /// </summary>
        public BuildingEntity AdjustWaypointsToBarrier()
        {
            if (Waypoints == null || Waypoints.Count == 0)
            {
                return null;
            }

            BuildingEntity barrier = null;

            // iterate through waypoints to find a barrier
            //
            int i = 0;
            for (; i < Waypoints.Count; ++i)
            {
                Vector3 v = Waypoints[i];

                int gridX = Isometric.WorldToGridX(v.x);
                int gridZ = Isometric.WorldToGridZ(v.z);
                BuildingEntity collidedBuilding = World.Instance.mCollisionMap.GetBuilding(gridX, gridZ);

                if (collidedBuilding != null &&
                    collidedBuilding.assetId == eEntityAssetId.BBS_BARRIERS &&
                    collidedBuilding.gameObject.activeSelf &&
                    !collidedBuilding.IsDestroyed)
                {
                    barrier = collidedBuilding;
                    break;
                }
            }

            // found it
            //
            if (barrier != null)
            {
                // Waypoints after the barrier are dropped so the barrier cell ends the route; with
                // 10 waypoints and the barrier at index 3, count is 6 and 4 waypoints remain.
                int count = Waypoints.Count - i - 1;
                if (count > 0)
                {
                    Waypoints.RemoveRange(i + 1, count);
                }
            }

            return barrier;
        }
    }
}
