/*
 * Matchmaker statistics: per-group counts, rating buckets each with a minimum, maximum and count,
 * the overall rating range, paging limits and per-group search deltas.
 */
using System.Collections.Generic;

namespace TelreVo.Ninja.Game.ServiceModel.Dtos
{
	public class MatchmakerStatsDto : DtoBase
	{
		public int[] RatingGroupCount { get; set; }

		public class RatingBucket
		{
			public int Min { get; set; }
			public int Max { get; set; }
			public int Count { get; set; }
		}

		public List<RatingBucket> Buckets { get; set; }
		public int MinRating { get; set; }
		public int MaxRating { get; set; }
		public int PlayersPerPage { get; set; }
		public int MaxPages { get; set; }

		public int[] RatingGroupSearchDeltas { get; set; }
	}
}
