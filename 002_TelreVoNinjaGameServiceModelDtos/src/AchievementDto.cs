/*
 * Tracks an account's achievement state in two lists: claimed function ids, and progress records
 * keyed by type id whose Data is a string. IsClaim and Claim work as a check-then-add pair, so
 * Claim adds a given funId to ClaimList at most once. GetProgressNode is a get-or-create lookup:
 * an unknown typeId gets a new node with empty Data appended, so lookups make ProgressList grow.
 * The nested ProgressData_Counter and ProgressData_AssetList classes use the same get-or-create
 * pattern over their own Nodes lists, which are created on the first Get.
 */
using System;
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class AchievementDto
    {
        /// <summary>
        /// Null after construction; IsClaim creates it the first time it runs.
        /// </summary>
        public List<ClaimNode> ClaimList { get; set; }
        /// <summary>
        /// Stays null until GetProgressNode creates it.
        /// </summary>
        public List<ProgressNode> ProgressList { get; set; }

        /// <summary>
        /// Leaves both lists null, so code that reads ClaimList or ProgressList directly before any
        /// method call sees null.
        /// </summary>
        public AchievementDto()
        {
        }

        /// <summary>
        /// Creates only ClaimList; GetProgressNode creates ProgressList on its own.
        /// </summary>
        private void Init()
        {
            if (ClaimList == null)
            {
                ClaimList = new List<ClaimNode>();
            }
        }


        /// <summary>
        /// ИБtag
        /// </summary>
        public bool IsClaim(string funId)
        {
            if (ClaimList==null)
            {
                Init();
            }

            // Linear search by exact, case-sensitive string equality; a null funId matches a node
            // whose FunId is also null.
            ClaimNode node=ClaimList.Find(e=> e.FunId==funId);
            if (node==null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false and changes nothing when funId is already present, and true after adding
        /// it. IsClaim runs first and creates ClaimList, so the Add below never sees null.
        /// </summary>
        public bool Claim(string funId)
        {
            if (IsClaim(funId))
            {
                return false;
            }

            ClaimNode node = new ClaimNode();
            node.FunId = funId;
            ClaimList.Add(node);
            return true;
        }

        /// <summary>
        /// p  jsonString
        /// </summary>

        public string GetProgress(string typeId)
        {
            // GetProgressNode creates missing nodes, so reading progress for an unknown typeId
            // also appends an entry with empty Data.
            var node = GetProgressNode(typeId);
            if (node == null)
            {
                return string.Empty;
            }

            return node.Data;
        }

        /// <summary>
        /// p
        /// </summary>
        public ProgressNode GetProgressNode(string typeId)
        {
            if (ProgressList==null)
            {
                ProgressList = new List<ProgressNode>();
            }

            // Returns the first match, and AddProgress runs only on a miss, so calls to
            // GetProgressNode never store two nodes for one typeId.
            var node = ProgressList.Find(e => e.TypeId == typeId);
            if (node!=null)
            {
                return node;
            }
            return AddProgress(typeId);
        }

        /// <summary>
        /// Data starts as string.Empty rather than null, so GetProgress returns an empty string for
        /// a new type.
        /// </summary>
        private ProgressNode AddProgress(string typeId)
        {
            ProgressNode node = new ProgressNode();
            node.TypeId = typeId;
            node.Data = string.Empty;
            ProgressList.Add(node);
            return node;
        }




        public class ClaimNode
        {
            public string FunId { get; set; }
        }


        /// <summary>
        /// A counter keyed either by Id alone or by Id plus Type; both Get overloads search and
        /// fill the same Nodes list.
        /// </summary>
        public class ProgressData_Counter
        {
            public List<Node> Nodes { get; set; }

            public ProgressData_Counter()
            {
            }

            private void Init()
            {
                if (Nodes == null)
                {
                    Nodes = new List<Node>();
                }
            }

            public Node Get(string id,string type)
            {
                Init();
                // Matches on both Id and Type. A miss adds a node with that pair and Count 0, so
                // Get("a","x") after Get("a","y") creates a second node for id "a".
                var node = Nodes.Find(e => e.Id == id&&e.Type==type);
                if (node != null)
                {
                    return node;
                }
                return AddNode(id,type);
            }

            private Node AddNode(string id,string type)
            {
                Node node=new Node();
                node.Id = id;
                node.Type = type;
                node.Count = 0;
                Nodes.Add(node);
                return node;
            }

            /// <summary>
            /// Matches on Id alone and returns the first node with that Id, whatever its Type.
            /// After Get("a","x"), this returns that node instead of adding one; a miss adds a node
            /// with empty Type.
            /// </summary>
            public Node Get(string id)
            {
                Init();
                var node = Nodes.Find(e => e.Id == id);
                if (node != null)
                {
                    return node;
                }
                return AddNode(id);
            }

            private Node AddNode(string id)
            {
                Node node = new Node();
                node.Id = id;
                node.Type = string.Empty;
                node.Count = 0;
                Nodes.Add(node);
                return node;
            }



            public class Node
            {
                public string Id { get; set; }
                public string Type { get; set; }
                public int Count { get; set; }
            }
        }

        /// <summary>
        /// Follows the counter's pattern, keyed by Id and Level. The one-argument Get returns the
        /// first node with that Id at any level and creates a level-0 node only on a miss.
        /// </summary>
        public class ProgressData_AssetList
        {
            public List<Node> Nodes { get; set; }

            public ProgressData_AssetList()
            {
            }

            private void Init()
            {
                if (Nodes == null)
                {
                    Nodes = new List<Node>();
                }
            }
            public Node Get(string id)
            {
                Init();
                var node = Nodes.Find(e => e.Id == id);
                if (node != null)
                {
                    return node;
                }
                return AddNode(id, 0);
            }

            public Node Get(string id,int lv)
            {
                Init();
                // Get("b",2) after Get("b") adds a second node, because the existing node has
                // Level 0.
                var node = Nodes.Find(e => e.Id == id&&e.Level==lv);
                if (node != null)
                {
                    return node;
                }
                return AddNode(id, lv);
            }

            private Node AddNode(string id,int lv)
            {
                Node node = new Node();
                node.Id = id;
                node.Level = lv;
                node.Count = 0;
                Nodes.Add(node);
                return node;
            }

            public class Node
            {
                public string Id { get; set; }
                public int Level { get; set; }
                public int Count { get; set; }
            }
        }

        /// <summary>
        /// GetProgressNode keeps one entry per typeId, and GetProgress returns its Data string
        /// unchanged.
        /// </summary>
        public class ProgressNode
        {
            public string TypeId { get; set; }
            public string Data { get; set; }
        }
    }
}
