/*
 * Tracks claimed missions by base id with a check-then-add pair, the same pattern as the
 * achievement claims. IsClaim creates the list when it is null, so Claim can always add to it
 * afterwards.
 */
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
    public class MissionDto
    {
        /// <summary>
        /// ЕЋLevel0
        /// </summary>
        public List<ClaimNode> ClaimList { get; set; }

        public MissionDto()
        {
        }

        private void Init()
        {
            if (ClaimList == null)
            {
                ClaimList=new List<ClaimNode>();
            }
        }


        /// <summary>
        /// When the list is null, this creates it and returns false at once, because an empty list
        /// cannot hold the id.
        /// </summary>
        public bool IsClaim(string baseId)
        {
            if (ClaimList==null)
            {
                ClaimList=new List<ClaimNode>();
                return false;
            }

            // Exact, case-sensitive match on BaseId.
            ClaimNode node = ClaimList.Find(e => e.BaseId == baseId);
            if (node == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true only when baseId was not yet present; a second Claim with the same id
        /// returns false and adds nothing.
        /// </summary>
        public bool Claim(string baseId)
        {
            if (IsClaim(baseId))
            {
                return false;
            }

            ClaimNode node=new ClaimNode();
            node.BaseId = baseId;
            ClaimList.Add(node);
            return true;
        }

        public class ClaimNode
        {
            public string BaseId { get; set; }
        }
    }
}
