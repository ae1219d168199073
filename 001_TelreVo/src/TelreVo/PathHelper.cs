using UnityEngine;
using TelreVo.Math;
using TelreVo.Ninja.Animation;
using System.Collections.Generic;
using TelreVo.PathFinding;
using TelreVo.Ninja.Game.Shared;
using TelreVo.Ninja.Game.ServiceModel.Dtos;

namespace TelreVo
{	
	// Entities use this helper class to do different types of Pathfinding
	// Could maybe be better to put in the Entity classes?
	public static class PathHelper
	{
		public static bool StartSearchToTarget(CharacterEntity character, bool useWithWalkToPathStart = false)
		{
			if (null == character.Target)
			{
				return false;
			}
		
			return StartSearch(character, character.Target, useWithWalkToPathStart);
		}
		
		/*
		 * Searches for a position, if there is a building then StartSearch will be called instead
		 */
		public static bool StartSearchToPosition(CharacterEntity character, Vector3 P, bool useWithWalkToPathStart = false)
		{
			int x = Isometric.WorldToGridX(P.x);
			int z = Isometric.WorldToGridZ(P.z);

			BuildingEntity building = World.Instance.mCollisionMap.GetBuilding(x, z);
			if (null != building)
			{
				return StartSearch(character, building, useWithWalkToPathStart);
			}
			else
			{
				return StartSearchToGridPosition(character, x, z, useWithWalkToPathStart);
			}
		}
		
		public static bool StartSearch(CharacterEntity character, Entity target, bool useWithWalkToPathStart = false)
		{
			if (null == target)
				return false;

			Vector3 pos = character.WorldCentre;
			// Already on the edge: a one-point path is built, and SearchId -1 keeps WaitForSearch
			// from treating it as an unstarted search.
			if (IsOnBuildingEdge(pos, target))
			{
				character.Path.Reset(false);
				character.Path.Waypoints = new List<Vector3>(64);
				character.Path.Waypoints.Add(character.GroundPosition);
				character.Path.SearchId = -1;
				return true;
			}
			 
			
			Point2 goal = new Point2();
			if (false == FindGoalOnBuildingEdge(ref goal, character, target))
			{
				return false;
			}
			
			int goalX = goal.x;
			int goalZ = goal.y;
			
			return StartSearchToGridPosition(character, goalX, goalZ, useWithWalkToPathStart);
		}

		static bool StartSearchToGridPosition(CharacterEntity character, int goalX, int goalZ, bool useWithWalkToPathStart = false)
		{	
			
			if (false == useWithWalkToPathStart)
			{
				character.SetVisible(true);
			}
			
			if (WorldPathCollisionMap.IsOutsideBorder(goalX, goalZ))
			{
				return false;
			}
		
		
			// A goal cell that is an obstacle is rejected before any search.
			if (WorldPathCollisionMap.ObstacleValue == MapNode.MapCollision.GetAverageCost(goalX, goalZ))
			{
				return false;
			}
			
			
			// Calculate start position based on entity's position
			Vector3 pos = character.GroundPosition;
			int startX = Isometric.WorldToGridX(pos.x);
			int startZ = Isometric.WorldToGridZ(pos.z);
			
			// StartPosition is cleared on every call and is set again only when the start is moved
			// forward.
			character.Path.StartPosition = CharacterPath.InvalidStartPos;
			if (startX == goalX && startZ == goalZ)
			{
				return false;
			}
					
			// Moves the start up to two cells toward the goal, stopping at the first cell that is
			// not clear. From (0, 0) toward (10, 0) it tests (1, 0), then (2, 0).
			if (useWithWalkToPathStart && SearchPriority.High == character.PathSearchPriority )
			{
				Vector2 start = new Vector2(startX, startZ);
				Vector2 goal = new Vector2(goalX, goalZ);
				
				Vector2 dir = (goal - start).normalized;
				
				for (int i = 1; i <= 2; ++i)
				{
					Vector2 step = start + i * dir;
					 
					int gridX = (int)step.x;
					int gridZ = (int)step.y;
					
					bool clearCell = WorldPathCollisionMap.ClearValue == World.Instance.mCollisionMap.GetAverageCost(gridX, gridZ);
					
					if (false == clearCell)
					{
						break;
					}
					
					startX = gridX;
					startZ = gridZ;
					character.Path.StartPosition = Isometric.GridToWorld(startX + 0.5f, startZ + 0.5f);
				}
				
			}
			
			
			
			// For ranged units the goal is moved to about 80% of attack range from the target.
			if (useWithWalkToPathStart && eEntityTypeId.CTY_CHAR_RANGE == character.type)
			{
				RandomizeGoalPos(character, startX, startZ, ref goalX, ref goalZ);
			}
			
			
			MapNode startNode = new MapNode(startX, startZ);
			MapNode goalNode = new MapNode(goalX, goalZ);
			int pathSearchId = World.Instance.PathFinder.FindPath(startNode, goalNode, character.PathSearchPriority ,
				new PathFoundCallback(character.Path.SetWaypoints), character.IsAir());
			
			character.Path.SearchId = pathSearchId;
			// An id of 0 means no search was started, and WaitForSearch then fails.
			return (0 != pathSearchId);
		}
		
		// Requires that StartSearch is called before this method
		public static RunStatus WaitForSearch(CharacterEntity character)
		{
			if (0 == character.Path.SearchId)
			{
				character.Path.Reset(false);
				return RunStatus.Failure;
			}
			return character.Path.IsInitialized ? RunStatus.Success : RunStatus.Running;
		}
		
		public static bool IsOnBuildingEdge(Vector3 pos, Entity target)
		{
			
			if (null == target)
			{
				return false;
			}
			
			if (eItemTypeId.ITY_BUILD != target.itemType)
			{
				return false;
			}
			
			// Example: ground 3x3 and collision 2x2 give a border of 0. On the doubled grid the
			// edge is then relX 0 or 5 with relZ from 0 to 5, or the same with the axes swapped.
			// The cell must also be clear.
			int xBorder = target.mGroundSizeX - target.mCollisionSizeX;
			int zBorder = target.mGroundSizeZ - target.mCollisionSizeZ;
	
			
			// The target entity's position is .5 + .5 outside entity's collision map and the above conditions are 
			// true over all the entity's collision cells
			xBorder--;
			zBorder--;
			// Assume that the target entity is in the world
			int targetGridX = 2 * target.GridX;
			int targetGridZ = 2 * target.GridZ;

			int gridX = WorldPathCollisionMap.WorldToGridX(pos.x);
			int gridZ = WorldPathCollisionMap.WorldToGridZ(pos.z);
			int relX = gridX - targetGridX;
			int relZ = gridZ - targetGridZ;
			return ((((relX == xBorder) || (relX == 2 * target.mGroundSizeX - 1 - xBorder))
				&&	(relZ >= zBorder) && (relZ <= 2 * target.mGroundSizeZ - 1 - zBorder))
				||	(((relZ == zBorder) || (relZ == 2 * target.mGroundSizeZ - 1 - zBorder))
				&& (relX >= xBorder) && (relX <= 2 * target.mGroundSizeX - 1 - xBorder)))
				&& (WorldPathCollisionMap.ClearValue == MapNode.MapCollision.PathCollision.Value(gridX, gridZ));
		}
		
		public static bool FindGoalOnBuildingEdge(ref Point2 goal, Entity entity, Entity target)
		{
			int xBorder = target.mGroundSizeX - target.mCollisionSizeX;
			int zBorder = target.mGroundSizeZ - target.mCollisionSizeZ;
			// Assume that the target entity is in the world
			int targetGridX = 2 * target.GridX + xBorder - 1;
			int targetGridZ = 2 * target.GridZ + zBorder - 1;
			int sizeX = 2 * target.mCollisionSizeX + 1;
			int sizeZ = 2 * target.mCollisionSizeZ + 1;
			
			int quadrant = GetQuadrant(entity, target, sizeX, sizeZ);
			// Ranged units try only their own quadrant. Others try three in a row, wrapping with &
			// 3, so quadrant 3 tries 3, 0 and 1.
			int edgeEndIdx = (eEntityTypeId.CTY_CHAR_RANGE == entity.type) ? quadrant + 1 : quadrant + 3;
			int minCost = WorldPathCollisionMap.ObstacleValue;
			for (int i = quadrant; i < edgeEndIdx; i++)
			{
				int start = i & (4 - 1);
				int edgeStart = GetClosestEdge(start, sizeX, sizeZ);
				Point2 goalPoint = new Point2();
				int goalCost = GetCostForRandomPoint(edgeStart, targetGridX, targetGridZ, sizeX, sizeZ, ref goalPoint);
				if (goalCost < minCost)
				{
					minCost = goalCost;
					goal.x = goalPoint.x;
					goal.y = goalPoint.y;
					if (WorldPathCollisionMap.ClearValue == minCost)
					{
						// The first clear goal ends the search; otherwise the cheapest goal found
						// is kept.
						return true;
					}
				}
			}
			return (minCost < WorldPathCollisionMap.ObstacleValue);
		}
		
		private static int GetCostForRandomPoint(int start, int gridX, int gridZ, int sizeX, int sizeZ, ref Point2 goal)
		{
			// Position offset along edge, because if start = (0,0) and you start to cover one direction first,
			// it won't work to start slightly off from the edge, since the middle point will be an obstacle and there's no backtracking!
			Point2f randomEdgeOffset = new Point2f();
			Point2 randomGoal = new Point2();
			int minCost = WorldPathCollisionMap.ObstacleValue;
			
			WorldPathCollisionMap collisionMap = MapNode.MapCollision.PathCollision;
			// Determine how many cells to check by how many cells there are in the edges
			for (int i = 0; i < sizeX * sizeZ; i++)
			{
				RandomPointOnEdge(ref randomGoal, start, sizeX, sizeZ, ref randomEdgeOffset);
				randomGoal.x = (randomGoal.x + gridX) / 2; // interpolate in between
				randomGoal.y = (randomGoal.y + gridZ) / 2; // interpolate in between
				int goalCost = collisionMap.CalculateAverage(randomGoal.x + randomEdgeOffset.x, randomGoal.y + randomEdgeOffset.y); // offset to avoid random point landing on an edge
				if (goalCost < minCost)
				{
					minCost = goalCost;
					goal.x = randomGoal.x;
					goal.y = randomGoal.y;
					if (WorldPathCollisionMap.ClearValue == minCost)
					{
						return minCost; // Search no more
					}
				}
			}
			return minCost;
		}
		
		/// <summary>
		/// Gets the closest edge index based on character's position relative to buildings.
		/// </summary>
		private static int GetClosestEdge(Entity entity, Entity target, int sizeX, int sizeZ)
		{
			int deltaX = entity.GridCentreX - target.GridCentreX;
			int deltaZ = entity.GridCentreZ - target.GridCentreZ;
			int start = 0;
			if (deltaX > 0) // character is to the right of building
			{
				if (deltaZ > 0)
				{
					start = sizeX;
				}
				else
				{
					start = 0;
				}
			}
			else
			{
				if (deltaZ < 0)
				{
					start = sizeX + sizeZ + sizeX;
				}
				else
				{
					start = sizeX + sizeZ;
				}
			}
			return start;
		}
		
		private static int GetClosestEdge(int quadrant, int sizeX, int sizeZ)
		{
			switch (quadrant)
			{
			case 0: // character is to the right of building
				return sizeX;
			case 1:
				return 0;
			case 2:
				return sizeX + sizeZ + sizeX;
			case 3:
				return sizeX + sizeZ;
			}
			return 0;
		}
		
		/// <summary>
		/// A delta of 0 on x counts as the left side. Quadrants are 0 for +x +z, 1 for +x with z
		/// &lt;= 0, 2 for x &lt;= 0 with -z, and 3 for the rest.
		/// </summary>
		private static int GetQuadrant(Entity entity, Entity target, int sizeX, int sizeZ)
		{
			int deltaX = entity.GridCentreX - target.GridCentreX;
			int deltaZ = entity.GridCentreZ - target.GridCentreZ;
			if (deltaX > 0) // character is to the right of building
			{
				if (deltaZ > 0)
				{
					return 0;
				}
				else
				{
					return 1;
				}
			}
			else
			{
				if (deltaZ < 0)
				{
					return 2;
				}
				else
				{
					return 3;
				}
			}
		}
		
		
		private static void RandomPointOnEdge(ref Point2 p, int start, int a, int b, ref Point2f offset)
		{
			
			// The perimeter is indexed top, right, bottom, left, and half of it is drawn starting
			// at start. With a = 5 and b = 3 the perimeter is 16, and start 13 yields 13, 14, 15,
			// then 0 to 4.
			int randomStart = World.Instance.SimulationRand.Rand.Next(start, start + a + b) % (2 * a + 2 * b);
			if (randomStart < a)
			{
				// cell is in upper edge
				p.x = randomStart;
				p.y = 0;
				offset.x = 0.0f;
				// The offset moves the sample half a cell outward from the edge.
				offset.y = -0.5f;
				return;
			}
			else
			{
				randomStart -= a;
			}
			// cell is in right edge
			if (randomStart < b)
			{
				p.x = a;
				p.y = randomStart;
				offset.x = 0.5f;
				offset.y = 0.0f;
				return;
			}
			else
			{
				randomStart -= b;
			}
			// cell is in bottom edge
			if (randomStart < a)
			{
				p.x = randomStart;
				p.y = b;
				offset.x = 0.0f;
				offset.y = 0.5f;
				return;
			}
			// cell is in left edge
			p.x = 0;
			p.y = randomStart - a;
			offset.x = -0.5f;
			offset.y = 0.0f;
		}
		
		private static void RandomizeGoalPos0(Entity entity, int startX, int startZ,  ref int goalX, ref int goalZ)
		{
			Vector2 start = new Vector2(startX, startZ);
			Vector2 goal = new Vector2(goalX, goalZ);
			
			Vector2 dir = start - goal;
			Vector2 normalizedDir = dir.normalized;

			float length = dir.magnitude;
			float maxRange = Mathf.Min(entity.MaxGridRange() * 0.8f, length);
			Vector2 normal = new Vector2(-normalizedDir.y, normalizedDir.x);

			Vector2 ortho_p = goal + normalizedDir * maxRange;
			
			
			System.Random rand = World.Instance.SimulationRand.Rand;
			
			CollisionMap collision = World.Instance.mCollisionMap;
			
			for (int i = 0; i < 4; ++i)
			{
				float lambda = (float)rand.NextDouble() * 4 - 2;
				
				int candidateGridX = (int)(ortho_p.x + normal.x * lambda);
				int candidateGridZ = (int)(ortho_p.y + normal.y * lambda );
				
				if (WorldPathCollisionMap.ClearValue == collision.GetAverageCost(candidateGridX, candidateGridZ))
				{
					goalX = candidateGridX;
					goalZ = candidateGridZ;
					break;
				}
			}
			
		}
		
		
		private static void RandomizeGoalPos(Entity entity, int startX, int startZ,  ref int goalX, ref int goalZ)
		{
			Vector2 start = new Vector2(startX, startZ);
			Vector2 goal = new Vector2(goalX, goalZ);
			
			Vector2 dir = start - goal;
			Vector2 normalizedDir = dir.normalized;

			float length = dir.magnitude;
			float maxRange = Mathf.Min(entity.MaxGridRange() * 0.8f, length);
			Vector2 normal = new Vector2(-normalizedDir.y, normalizedDir.x);
			/* 
			draws a line from unit's start position, through the object it is attacking.  
			calculates the end of that line at 80% of the unit's max attack range.  
			it then calculates an orthogonal to that point.  Where it tries to position the character
			 */ 

			Vector2 ortho_p = goal + normalizedDir * maxRange;
			
			int candidateGridX = (int)ortho_p.x;
			int candidateGridZ = (int)ortho_p.y;
			
			// If none of the eight tries finds a clear line, this unchecked point is kept as the
			// goal.
			goalX = candidateGridX;
			goalZ = candidateGridZ;
			
			System.Random rand = World.Instance.SimulationRand.Rand;
			
			//sweeps across the orthogonal from left to right.  
			//Whereever it finds a position which it can fit a square shaped avatar it accepts it
			for (int i = 0; i < 8; ++i)
			{
				float lambda = (float)rand.NextDouble() * 4 - 2;
				
				int gridX = (int)(ortho_p.x + normal.x * lambda);
				int gridZ = (int)(ortho_p.y + normal.y * lambda);
				
				if (IsClearLine(candidateGridX, candidateGridZ, gridX, gridZ, ref gridX, ref gridZ))
				{
					goalX = gridX;
					goalZ = gridZ;
					break;
				}
			}
			
		}
		
		private static bool IsClearLine(int fromX, int fromZ, int toX, int toZ, ref int clearX, ref int clearZ)
		{
			
			
			Vector2 start = new Vector2(fromX, fromZ);
			Vector2 end = new Vector2(toX, toZ);
			Vector2 dir = end - start;
			float length = dir.magnitude;
			dir.Normalize();
			float xstep = dir.x * Isometric.GridX;
			float ystep = dir.y * Isometric.GridZ;

			float xPos = start.x;
			float yPos = start.y;
			
			float step = 0;
			
			// On failure, clearX and clearZ hold the last clear cell sampled before the obstacle.
			clearX = fromX;
			clearZ = fromZ;
			
			CollisionMap collision = World.Instance.mCollisionMap;
			while (step <= length)
			{
				bool isLineClear = collision.GetAverageCost((int)xPos, (int)yPos) < WorldPathCollisionMap.ObstacleValue;
				if (!isLineClear)
				{
					return false;
				}
				clearX = (int)xPos;
				clearZ = (int)yPos;
				
				xPos += xstep;
				yPos += ystep;
				++step;
			}
			
			return true;
		}
		
	}
}
