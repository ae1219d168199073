/*
 * Time-sliced A* path finding on the collision grid. MapNode supplies the per-cell callbacks the
 * AStarSearchMapNode uses: eight-neighbour successors, a Chebyshev distance estimate and a cost
 * read from a static CollisionMap. PathFinder queues Request objects by priority and, on each
 * Update, spends a fixed budget of search steps on one request at a time. If a search ends inside
 * the budget it moves on to the next queued request. A callback receives PathFoundArgs wrapping
 * the shared search on completion, or null if its request is cancelled while still queued.
 */
using System;
using System.Collections.Generic;
using TelreVo.AStar;

namespace TelreVo.PathFinding
{
    public class MapNode
    {
        /// <summary>
        /// Four straight offsets followed by four diagonal ones.
        /// </summary>
        private static Point2[] dirs = new Point2[]{new Point2(-1, 0), new Point2(1, 0), new Point2(0, -1), new Point2(0 , 1), new Point2(-1 , 1), new Point2(1 , 1), new Point2(1 , -1), new Point2(-1 , -1)};

        public int x; public int y;
        /// <summary>
        /// Shared by every node; it must be set before successors or costs are computed with
        /// obstacles considered.
        /// </summary>
        public static CollisionMap MapCollision {get;set;}

        private int hash;
        public MapNode(int px, int py)
        {
            x = px;
            y = py;
            CalculateHashCode();
        }

        public bool IsSameState(MapNode rhs)
        {
            return (x == rhs.x) && (y == rhs.y);
        }

        public void PrintNodeInfo()
        {
        }

        /// <summary>
        /// Chebyshev distance, matching eight-way moves: from (0,0) to (3,5) the estimate is 5.
        /// </summary>
        public float GoalDistanceEstimate(MapNode nodeGoal)
        {
            float dx = System.Math.Abs(x - nodeGoal.x);
            float dy = System.Math.Abs(y - nodeGoal.y);

            return System.Math.Max(dx, dy);
        }

        public bool IsGoal(MapNode nodeGoal)
        {
            return (x == nodeGoal.x) && (y == nodeGoal.y);
        }

        /// <summary>
        /// Adds each neighbour that is neither an obstacle nor the parent cell. With
        /// IgnoreObstacles no cell is treated as an obstacle. The return value is always true.
        /// </summary>
        public bool GetSuccessors(AStarSearchMapNode astarsearch, MapNode parent_node)
        {

            int parent_x = -1; 
            int parent_y = -1; 

            if( parent_node != null )
            {
                parent_x = parent_node.x;
                parent_y = parent_node.y;
            }

            int length = dirs.Length;
            for( int i = 0 ; i < length; ++i )
            {
                Point2 p = dirs[i];

                // push each possible move except allowing the search to go backwards
                bool bObstacleFound;
                if (astarsearch.IgnoreObstacles)
                {
                    bObstacleFound = false;
                }
                else
                {
                    // A cell counts as blocked when its average cost reaches ObstacleValue.
                    bObstacleFound = MapCollision.GetAverageCost(x + p.x, y + p.y) >= WorldPathCollisionMap.ObstacleValue;
                }

                if( bObstacleFound )
                {
                    // No need to add a node, because this is an obstacle
                }
                else if( (parent_x != x + p.x) || 
                         (parent_y != y + p.y))
                {
                    MapNode newNode = new MapNode(x + p.x, y + p.y);
                    astarsearch.AddSuccessor( newNode);
                }
            }

            return true;
        }

        /// <summary>
        /// The cost is the average cost of this node's own cell; successor is not read.
        /// </summary>
        public float GetCost(MapNode successor, bool ignoreObstacles)
        {
            // Increased aversion for obstacles.
            if (ignoreObstacles)
            {
                return WorldPathCollisionMap.ClearValue;
            }
            return MapCollision.GetAverageCost(x, y); 
        }

        public override int GetHashCode()
        {
            return hash;
        }

        /// <summary>
        /// Computed once at construction; for (2,3) the steps give 17*23+2 = 393, then 393*23+3 =
        /// 9042.
        /// </summary>
        private void CalculateHashCode()
        {
            hash = 17;
            hash = hash * 23 + x.GetHashCode();
            hash = hash * 23 + y.GetHashCode();
        }
    }

    public class PathFinder
    {
        private Request currentRequest;
        private PriorityQueue<int, Request> requests = new PriorityQueue<int, Request>();
        private AStarSearchMapNode search = new AStarSearchMapNode();
        /// <summary>
        /// Incremented before use, so the first id returned is 2.
        /// </summary>
        private int nextId = 1; // 0 represents an invalid search

        /// <summary>
        /// Maximum number of SearchStep calls per Update, 80 by default.
        /// </summary>
        public int StepsPerUpdate {get; set; } 

        public PathFinder()
        {
            this.StepsPerUpdate = 80;
        }

        public int FindPath(MapNode start, MapNode goal, PathFoundCallback pathFoundCallback, bool ignoreObstacles)
        {
            return FindPath(start, goal, SearchPriority.Normal, pathFoundCallback, ignoreObstacles);
        }

        public int FindPath(MapNode start, MapNode goal, SearchPriority priority, PathFoundCallback pathFoundCallback, bool ignoreObstacles)
        {
            this.nextId++;
            this.requests.Enqueue((int)priority, new Request(this.nextId, start, goal, pathFoundCallback, ignoreObstacles));
            return this.nextId;
        }

        /// <summary>
        /// A request already being searched is dropped by resetting the search, without invoking
        /// its callback. A queued one is marked cancelled and its callback gets null at once.
        /// Unknown ids are ignored.
        /// </summary>
        public void CancelSearch(int id)
        {
            if (this.currentRequest != null && this.currentRequest.Id == id)
            {
                this.search.Reset();
                this.currentRequest = null;
                return;
            }

            var request = this.requests.Find(e => { return e.Id == id; });
            if (request == null)
            {
                return;
            }

            request.Cancel();
            request.PathFoundCallback(null); // Cancelled search means no path
        }

        // Invoked once per frame 
        public void Update()
        {
            int steps = this.StepsPerUpdate;
            // Search returns the unused steps, so one Update can finish one request and start the
            // next; an empty queue returns 0 and ends the loop.
            do
            {
                steps = this.Search(steps);
            }
            while (steps > 0);
        }

        // Queue work if none queued.
        // Return number of remaining steps.
        private int Search(int numSteps)
        {
            Request request = this.GetRequest();
            if (request == null)
            {
                return 0;
            }

            // Set up if not already searching the currently active request.
            if (this.search.State != SearchState.Searching)
            {
                // A new request is loaded only when the shared search is not mid-search; otherwise
                // the current request resumes where the previous frame stopped.
                this.search.SetStartAndGoalStates(request.Start, request.Goal);
                this.search.IgnoreObstacles = request.IgnoreObstacles;
            }

            // Step until we're done, or we've exhausted this lot of numSteps.
            SearchState result = SearchState.NotInitialized;
            // A break skips the decrement, so a search that finishes on its 30th of 80 steps
            // returns 51, which the next Search call spends on the next request.
            for(; numSteps > 0; --numSteps)
            {
                result = this.search.SearchStep();
                if (result != SearchState.Searching)
                {
                    break;
                }
            }

            // If we're done, execute the callback and cleanup.
            if (result != SearchState.Searching)
            {
                // The callback runs before Reset, so it reads the finished search through
                // PathFoundArgs.
                request.PathFoundCallback(new PathFoundArgs(this.search));
                this.search.Reset();
                this.currentRequest = null;
            }

            // Report how far through these steps we got.
            return numSteps;
        }

        // Keep returning current request if valid.
        // Otherwise get us a new request off the front of the queue.
        // Return null if queue if empty.
        private Request GetRequest()
        {
            // A request stays current across frames until its search ends or CancelSearch clears
            // it.
            if (this.currentRequest != null)
            {
                return this.currentRequest;
            }

            // Keep trying to find a uncancelled request, as long as one remains.
            while (true)
            {
                if (this.requests.IsEmpty)
                {
                    this.currentRequest = null;
                    break;
                }

                // Cancelled requests are dequeued and dropped here; a null entry ends the lookup
                // for this call.
                this.currentRequest = this.requests.Dequeue();
                if (this.currentRequest == null)
                {
                    break;
                }

                if (!this.currentRequest.IsCancelled)
                {
                    break;
                }
            }

            return this.currentRequest;
        }
    }

    public class PathFoundArgs
    {
        public AStarSearchMapNode Search { get; private set; }

        public PathFoundArgs(AStarSearchMapNode search)
        {
            this.Search = search;
        }
    }

    /// <summary>
    /// Holds the id, endpoints, callback and obstacle flag for one queued search.
    /// </summary>
    public class Request
    {
        public int                Id { get; private set; }
        public MapNode            Start { get; set; }
        public MapNode            Goal { get; set; }
        public PathFoundCallback  PathFoundCallback { get; private set; }
        public bool               IgnoreObstacles { get; private set; }

        public Request(int id, MapNode start, MapNode goal, PathFoundCallback pathFoundCallback, bool ignoreObstacles)
        {
            this.Id               = id;
            this.Start            = start;
            this.Goal             = goal;
            this.PathFoundCallback = pathFoundCallback;
            this.IgnoreObstacles  = ignoreObstacles;
        }

        // Mark this request as cancelled.
        public void Cancel()
        {
            // Cancellation is stored as x = -99 on the start node, the value IsCancelled tests.
            this.Start.x = -99;
        }

        // Ensure we don't attempt to find a path for this character if it's no
        // longer able to report back.
        public bool IsCancelled
        {
            get
            {
                return -99 == this.Start.x;
            }
        }
    }
}
