using System.Collections.Generic;

namespace TelreVo.AStar
{
	/// <summary>
	/// Step-by-step A* search over map nodes. Call SetStartAndGoalStates, then call SearchStep
	/// until it returns Succeeded, Failed or OutOfMemory. After success, read the path with
	/// GetSolutionStart and then GetSolutionNext.
	/// </summary>
	public class AStarSearchMapNode
	{
		// The class to represent the nodes of the graph
		private class Node
		{
			public Node parent;
			public Node child;
			public float g;
			public float h;
			public float f;
			public PathFinding.MapNode m_UserState;
			
			private int hash;

			/// <summary>
			/// The hash comes from the map state, so nodes for the same cell match in closedNodes.
			/// CalculateHashCode must run before a node is added to or looked up in that set.
			/// </summary>
			public override int GetHashCode() 
			{
				return hash;
			}

			public void CalculateHashCode()
			{
				hash = 391 + m_UserState.GetHashCode();
			}

			public override bool Equals(object obj) 
			{
				Node rhs = obj as Node;
				return rhs != null && rhs.m_UserState.IsSameState(m_UserState);
			}
		};

		private int steps;
		private bool cancelRequest;

		private Node startNode;
		private Node goalNode;
		private Node currentNode;
		private HashSet<Node> closedNodes = new HashSet<Node>();
		private PriorityQueue<float, Node> openPaths = new PriorityQueue<float, Node>();
		private List<Node> successors = new List<Node>();

		public AStarSearchMapNode()
		{

		}

		public SearchState State { get; private set; }

		public bool IgnoreObstacles { get; set; }

		// set the start and goal states of the search for node-finding
		public void SetStartAndGoalStates(PathFinding.MapNode start, PathFinding.MapNode goal)
		{
			cancelRequest = false;

			State = SearchState.Searching;
			closedNodes.Clear();
			openPaths.Clear();

			startNode = new Node();
			startNode.m_UserState = start;
			goalNode = new Node();
			goalNode.m_UserState = goal;

			startNode.g = 0;
			// The start has g of 0, so its f is the heuristic alone.
			startNode.h = startNode.m_UserState.GoalDistanceEstimate(goalNode.m_UserState);
			startNode.f = startNode.g + startNode.h;
			startNode.parent = null;
			
			startNode.CalculateHashCode();
			goalNode.CalculateHashCode();

			openPaths.Enqueue(startNode.f, startNode);
		}

		public void Reset()
		{
			State = SearchState.NotInitialized;
			steps = 0;
			cancelRequest = false;
			FreeAllNodes();
		}

		// perform one iteration of search
		public SearchState SearchStep()
		{
			if (State == SearchState.Succeeded || State == SearchState.Failed)
			{
				return State;
			}
	
			// An empty open queue means every reachable node was expanded without reaching the
			// goal.
			if (openPaths.IsEmpty || cancelRequest)
			{
				FreeAllNodes();
				State = SearchState.Failed;
				return State;
			}

			steps++;

			// Pop the best node (the one with the lowest f) 
			currentNode = openPaths.Dequeue();

			// Check for the goal, once we pop that we're done
			if (currentNode.m_UserState.IsGoal(goalNode.m_UserState))
			{
				// The goal is tested when a node is popped, not when it is generated, so the path
				// taken is the lowest-f one reached so far.
				FinalizeSolution();
				
				State = SearchState.Succeeded;
				FreeUnusedNodes();
				return State;
			}

			// If the node is already on the closed list, we don't 
			// need to expand it. This occurs when the heuristic isn't a perfect
			// estimator (This is allowed, the search succeeds anyway, it just takes 
			// longer that you would like and may not return the optimal path).
			if (closedNodes.Contains(currentNode))
			{
				// A duplicate pop returns Searching without expanding, but it still counts in
				// steps.
				return State;
			}

			// The node is closed before its successors are generated, so a successor for the same
			// cell is skipped when it is popped later.
			closedNodes.Add(currentNode);

			// Generate the successors of this node
			bool bRet = currentNode.m_UserState.GetSuccessors(this, currentNode.parent != null ? currentNode.parent.m_UserState : null);

			// GetSuccessors returning false ends the search as OutOfMemory and discards every
			// node.
			if (!bRet)
			{
				FreeAllNodes();
				State = SearchState.OutOfMemory;
				return State;
			}

			// Now handle each successor to the current node ...
			foreach (Node successor in successors)
			{
				// The g value for this successor ...
				float newg = currentNode.g + currentNode.m_UserState.GetCost(successor.m_UserState, IgnoreObstacles);

				// The parent link is what FinalizeSolution walks back from the goal.
				successor.parent = currentNode;
				successor.g = newg;
				successor.h = successor.m_UserState.GoalDistanceEstimate(goalNode.m_UserState);
				successor.f = successor.g + successor.h;
				// The hash is recomputed now that the state is set; a new node's hash field is
				// still 0.
				successor.CalculateHashCode();
			
				// Push it back on the queue
				openPaths.Enqueue(successor.f, successor);
			}

			// free the nodes that we will not use anymore
			successors.Clear();
			return State;
		}

		// This is called by the user supplied code when generating the successors to a state
		public bool AddSuccessor(PathFinding.MapNode userState)
		{
			Node node = new Node();
			node.m_UserState = userState;
			// Successors are buffered here and consumed by the SearchStep that asked for them.
			successors.Add(node);
			return true;
		}
		
		// Get start node, useful for retrieving the final solution
		public PathFinding.MapNode GetSolutionStart()
		{
			// Resets the read cursor, so the solution can be walked more than once.
			currentNode = startNode;
			
			if (startNode != null)
				return startNode.m_UserState;
			
			return null;
		}

		// Get next node, useful for retrieving the final solution
		public PathFinding.MapNode GetSolutionNext()
		{
			if (currentNode == null)
				return null;
	
			// The goal has no child, so null marks the end of the path.
			if (currentNode.child == null)
				return null;
			
			Node ret = currentNode.child;
			currentNode = currentNode.child;
			
			return ret.m_UserState;
		}

		private void FinalizeSolution()
		{
			// goalNode is a separate node from the popped one. Giving it the popped node's parent
			// makes it the last link of the chain.
			goalNode.parent = currentNode.parent;
			
			// When the start is itself the goal there are no links to set. The loop below would
			// otherwise follow a null parent.
			if (!currentNode.m_UserState.IsSameState(startNode.m_UserState))
			{
				// set the child pointers in each node (except Goal which has no child)
				Node child = goalNode;
				Node parentNode = goalNode.parent;
			
				// Turns the parent chain into child links from start to goal, stopping when the
				// start node itself is reached.
				do
				{
					parentNode.child = child;
					child = parentNode;
					parentNode = parentNode.parent;
				}
				while (!ReferenceEquals(child, startNode));
			
				// delete nodes that aren't needed for the solution
				FreeUnusedNodes();
			}
		}

		/// <summary>
		/// Drops startNode too, so GetSolutionStart returns null after a failure or Reset.
		/// </summary>
		private void FreeAllNodes()
		{
			openPaths.Clear();
			closedNodes.Clear();
			successors.Clear();

			currentNode = null;
			goalNode = null;
			startNode = null;
		}

		/// <summary>
		/// Keeps startNode, so the child-linked solution stays reachable for GetSolutionStart.
		/// </summary>
		private void FreeUnusedNodes()
		{
			openPaths.Clear();
			closedNodes.Clear();
			successors.Clear();
			goalNode = null;
		}
	}
}
