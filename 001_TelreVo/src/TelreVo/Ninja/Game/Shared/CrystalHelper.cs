/*
 * Turns remaining time and resource amounts into crystal prices, and leaderboard positions into
 * crystal rewards, using static tables of (x, y) points built from GameDefinitions constants.
 * Prices go through GetInterpolatedValue, which clamps inputs below the first point to that
 * point's y and otherwise evaluates the straight line through the two points that bracket the
 * input, extrapolating past the last point. Rank rewards use a step lookup instead, returning the
 * reward of the highest threshold a 1-based rank reaches. GetAwardIdForLeaderboard maps a
 * leaderboard id to the AwardId that selects a reward table. The tables are only read after static
 * initialization, and the Test methods print True or False for chosen cases in DEBUG builds.
 */
using System;

using TelreVo.Ninja.Game.ServiceModel;


namespace TelreVo.Ninja.Game.Shared {
	public static class CrystalHelper {
		/// <summary>
		/// Price points keyed by seconds remaining: 60, 3600, 86400 and 604800. Points must stay in
		/// ascending x order, because GetInterpolatedValue stops at the first point whose x is at
		/// or above the input.
		/// </summary>
		static GraphPoint[] speedupGraph = new GraphPoint[] {
			new GraphPoint {
				x = (decimal)TimeSpan.FromMinutes(1).TotalSeconds, // 1m
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_SPEED_UP_CRYSTAL_COST_1_MIN
			},
			new GraphPoint {
				x = (decimal)TimeSpan.FromHours(1).TotalSeconds, // 1h
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_SPEED_UP_CRYSTAL_COST_1_HOUR
			},
			new GraphPoint {
				x = (decimal)TimeSpan.FromDays(1).TotalSeconds, // 1d
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_SPEED_UP_CRYSTAL_COST_24_HOURS
			},
			new GraphPoint {
				x = (decimal)TimeSpan.FromDays(7).TotalSeconds, // 7d
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_SPEED_UP_CRYSTAL_COST_1_WEEK
			}
		};

		/// <summary>
		/// Price points keyed by resource amount, one per power of ten from 100 to 10,000,000.
		/// Amounts below 100 cost the same as 100, and amounts above 10,000,000 are extrapolated
		/// along the 1,000,000 to 10,000,000 segment.
		/// </summary>
		static GraphPoint[] resourceGraph = new GraphPoint[] {
			new GraphPoint {
				x = new decimal(100), // 100
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_100
			},
			new GraphPoint {
				x = new decimal(1000), // 1K
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_1000
			},
			new GraphPoint {
				x = new decimal(10000), // 10K
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_10000
			},
			new GraphPoint {
				x = new decimal(100000), // 100K
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_100000
			},
			new GraphPoint {
				x = new decimal(1000000), // 1M
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_1000000
			},
			new GraphPoint {
				x = new decimal(10000000), // 10M
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_10000000
			},
		};

		/// <summary>
		/// Rainbow essence price points from 1 to 100,000 units, a power of ten apart, with the
		/// same ascending order rule as the other price tables.
		/// </summary>
		static GraphPoint[] premiumResourceGraph = new GraphPoint[] {
			new GraphPoint {
				x = new decimal(1), // 1
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_1
			},
			new GraphPoint {
				x = new decimal(10), // 10
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_10
			},
			new GraphPoint {
				x = new decimal(100), // 100
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_100
			},
			new GraphPoint {
				x = new decimal(1000), // 1000
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_1000
			},
			new GraphPoint {
				x = new decimal(10000), // 10000
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_10000
			},
			new GraphPoint {
				x = new decimal(100000), // 100000
				y = (decimal)GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_100000
			}
		};

		/// <summary>
		/// Each value's number is its index into rankRewardGraph, so the order here must match the
		/// order of the arrays there. None is index 4, the last array, which holds a single default
		/// point, so its reward is 0 for any non-negative entry index.
		/// </summary>
		public enum AwardId {
			CurrentGlobal = 0,
			CurrentLocal,
			LeagueDaily,
			LeagueWeekly,
			// End of list
			None,
			Count
		}

		/// <summary>
		/// One step table per AwardId, where x is the lowest 1-based rank that earns the paired
		/// crystal count. Thresholds must ascend within each table, because GetRankReward scans
		/// backward and stops at the first threshold the rank reaches.
		/// </summary>
		static GraphPoint[][] rankRewardGraph = new GraphPoint[][] {
			new GraphPoint[] {
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_01_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_01_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_02_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_02_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_03_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_03_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_04_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_04_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_05_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_05_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_06_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_06_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_07_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_07_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_08_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_08_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_09_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_09_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_10_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_10_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_11_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_11_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_12_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_12_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_13_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_13_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_14_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_14_CRYSTAL_COUNT
				}
			},
			new GraphPoint[] {
				new GraphPoint {
					// The local table reuses the global battle rank thresholds and differs only in
					// its crystal counts.
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_01_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_01_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_02_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_02_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_03_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_03_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_04_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_04_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_05_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_05_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_06_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_06_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_07_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_07_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_08_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_08_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_09_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_09_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_10_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_10_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_11_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_11_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_12_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_12_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_13_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_13_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_14_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_LOCAL_RANKING_PRIZE_14_CRYSTAL_COUNT
				}
			},
			new GraphPoint[] {
				new GraphPoint {
					// After the three prize tiers, a point at the reward size limit repeats the
					// third prize. The point one past the limit has no y and so defaults to 0,
					// which makes ranks beyond the limit earn nothing instead of the last tier.
					x = (decimal)GameDefinitions.DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_01_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_01_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_02_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_02_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_03_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_03_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_DAILY_LEAGUE_REWARD_SIZE_MAX,
					y = (decimal)GameDefinitions.DEF_PLAYER_DAILY_LEAGUE_RANKING_PRIZE_03_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)(GameDefinitions.DEF_PLAYER_DAILY_LEAGUE_REWARD_SIZE_MAX + 1f)
				}
			},
			new GraphPoint[] {
				new GraphPoint {
					// Same layout as the daily league table, but with ten tiers. The tenth prize
					// is repeated at the size limit, and the point just past it yields 0.
					x = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_01_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_01_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_02_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_02_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_03_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_03_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_04_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_04_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_05_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_05_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_06_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_06_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_07_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_07_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_08_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_08_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_09_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_09_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_10_MIN_RANK,
					y = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_10_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_REWARD_SIZE_MAX,
					y = (decimal)GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_RANKING_PRIZE_10_CRYSTAL_COUNT
				},
				new GraphPoint {
					x = (decimal)(GameDefinitions.DEF_PLAYER_WEEKLY_LEAGUE_REWARD_SIZE_MAX + 1f)
				}
			},
			new GraphPoint[] {
				new GraphPoint {}
			}
		};

		/// <summary>
		/// A default GraphPoint is (0, 0), which the cut-off points at the ends of the league
		/// tables and the single None table depend on.
		/// </summary>
		struct GraphPoint {
			public decimal x;
			public decimal y;
		}

		/// <summary>
		/// Prices the time left until finishTicks against the speedup table. A finish at or before
		/// ticksNow gives a zero or negative input, which is clamped to the one-minute price. The
		/// int cast truncates the fraction. For example, between points (60, 1) and (3600, 20), an
		/// input of 1800 seconds gives about 10.34, and the method returns 10.
		/// </summary>
		public static int CalculateSpeedupCost(long ticksNow, long finishTicks) {
			// TimeSpan ticks are 100-nanosecond units, and TotalSeconds is a double, which is
			// converted to decimal for the lookup.
			decimal secondsLeft = (decimal)TimeSpan.FromTicks(finishTicks - ticksNow).TotalSeconds;
			
			return (int)GetInterpolatedValue(speedupGraph, secondsLeft);
		}

		/// <summary>
		/// Same pricing as CalculateSpeedupCost, except the remaining time is first scaled by
		/// DEF_GUILD_REQUEST_TIMER_MULTIPLIER. With a multiplier of 2, a 30-minute wait would be
		/// priced as 60 minutes.
		/// </summary>
		public static int CalculateRequestNowCost(long ticksNow, long finishTicks) {
			long originalTicks = finishTicks - ticksNow;
			// The multiplication happens in double, before the conversion to decimal.
			decimal multipliedSecondsLeft = (decimal)(TimeSpan.FromTicks(originalTicks).TotalSeconds * GameDefinitions.DEF_GUILD_REQUEST_TIMER_MULTIPLIER);
			
			return (int)GetInterpolatedValue(speedupGraph, multipliedSecondsLeft);
		}
		
		/// <summary>
		/// amount is widened to decimal implicitly for the lookup. Any pay type other than the
		/// three listed logs an error and returns 0, so a zero result alone does not show whether
		/// the price was zero or the type was unsupported.
		/// </summary>
		public static int CalculateResourceCost(eItemTypeId payType, int amount) {
			switch (payType) {
			// Gold dust and essence share one price table.
			case eItemTypeId.ITY_GOLD_DUST:
			case eItemTypeId.ITY_ESSENCE:
				return (int)GetInterpolatedValue(resourceGraph, amount);
			case eItemTypeId.ITY_RAINBOWESSENCE:
				return (int)GetInterpolatedValue(premiumResourceGraph, amount);
			default:
				UniversalLogger.LogError("Unsupportyed pay type " + payType.ToString());
				return 0;
			}
		}

		/// <summary>
		/// entryIndex is 0-based and is turned into a 1-based rank. The loop runs from the highest
		/// threshold down and returns the reward of the first threshold the rank reaches, which
		/// gives a step function rather than interpolation. For example, with thresholds 1, 5 and
		/// 20, rank 12 stops at 5 and gets that tier's reward.
		/// </summary>
		public static int GetRankReward(AwardId id, int entryIndex) {
			// id is cast straight to an array index with no range check, so it must be a value
			// that has a matching table.
			GraphPoint[] graph = rankRewardGraph[(int)id];
			
			decimal rank = (decimal)(entryIndex + 1);
			for (int i = graph.Length - 1; i >= 0; --i) {
				if (rank >= graph[i].x) {
					return (int)graph[i].y;
				}
			}
			// Reached only when the rank is below the first threshold, for example when entryIndex
			// is negative; the rank then gets the first tier's reward.
			return (int)graph[0].y;
		}

		/// <summary>
		/// The exact global id is tested first because it also matches the prefix and suffix
		/// pattern. Any other id shaped like lb_default_..._current counts as a local board. Every
		/// other id returns None, including league boards. A null lbId passes the equality test and
		/// then throws at StartsWith.
		/// </summary>
		public static AwardId GetAwardIdForLeaderboard(string lbId) {
			AwardId id = AwardId.None;

			if ("lb_default_global_current" == lbId) {
				id = AwardId.CurrentGlobal;
			} else if (lbId.StartsWith("lb_default_") && lbId.EndsWith("_current")) {
				id = AwardId.CurrentLocal;
			}
			return id;
		}

		/// <summary>
		/// Requires at least two points in ascending x order, with no two x values equal. The
		/// search loop never tests the last point, so any x above the second-to-last point uses the
		/// final segment, and values beyond the last point continue along it. For example, on the
		/// speedup table, 14 days follows the 1-day to 7-day slope.
		/// </summary>
		static decimal GetInterpolatedValue(GraphPoint[] graph, decimal x) {
			// An input at or below the first x returns the first y unchanged, so small, zero or
			// negative inputs are clamped rather than extrapolated downward.
			if (x <= graph[0].x) {
				return graph[0].y;
			}
			int right = 1;
			// An input exactly on a point makes that point the right end, and the line through it
			// then returns that point's own y.
			for (; right < graph.Length - 1; ++right) {
				if (x <= graph[right].x) {
					break;
				}
			}
			int left = right - 1;
			
			decimal x1 = graph[left].x;
			decimal y1 = graph[left].y;
			decimal x2 = graph[right].x;
			decimal y2 = graph[right].y;

			// Slope and intercept of the line through the two points. Equal x values would make
			// decimal division throw DivideByZeroException.
			decimal d = (y2 - y1) / (x2 - x1);
			decimal b = y2 - d * x2;
			
			// The result keeps its decimal fraction, and every caller in this class truncates it
			// with an int cast.
			return x * d + b;
		}

		[System.Diagnostics.Conditional("DEBUG")]
		public static void Test() {
		}

		/// <summary>
		/// Conditional("DEBUG") drops calls to this method from builds where DEBUG is not defined.
		/// Each line prints True or False rather than asserting. The expected values are fixed
		/// literals, so they print False whenever the GameDefinitions prices no longer produce
		/// them.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void TestCalculateSpeedupCost() {
			// Zero seconds is below the first point, so the result is the one-minute price.
			Console.WriteLine(CalculateSpeedupCost(0, TimeSpan.FromSeconds(0).Ticks) == 1);
			Console.WriteLine(CalculateSpeedupCost(0, TimeSpan.FromSeconds(60).Ticks) == 1);
			Console.WriteLine(CalculateSpeedupCost(0, TimeSpan.FromSeconds(200).Ticks) == 1);
			Console.WriteLine(CalculateSpeedupCost(0, TimeSpan.FromSeconds(500).Ticks) == 3);
			Console.WriteLine(CalculateSpeedupCost(0, TimeSpan.FromMinutes(20).Ticks) == 7);
			Console.WriteLine(CalculateSpeedupCost(0, TimeSpan.FromMinutes(60).Ticks) == 20);
			Console.WriteLine(CalculateSpeedupCost(0, TimeSpan.FromMinutes(70).Ticks) == 21);
			Console.WriteLine(CalculateSpeedupCost(0, TimeSpan.FromMinutes(120).Ticks) == 30);
			Console.WriteLine(CalculateSpeedupCost(0, TimeSpan.FromHours(24).Ticks) == 260);
			Console.WriteLine(CalculateSpeedupCost(0, TimeSpan.FromHours(48).Ticks) == 383);
			// Fourteen days is past the last point and checks the extrapolation along the final
			// segment.
			Console.WriteLine(CalculateSpeedupCost(0, TimeSpan.FromDays(14).Ticks) == 1863);
		}

		/// <summary>
		/// This test compares against the table constants themselves, so it keeps passing when
		/// prices change. The amount 0 case checks the clamp below the first point, and the other
		/// lines check that an input exactly on a point returns that point's own y.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void TestCalculateResourceCost() {
			// Resource
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_ESSENCE, 0) == GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_100);
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_ESSENCE, 100) == GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_100);
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_ESSENCE, 1000) == GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_1000);
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_ESSENCE, 10000) == GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_10000);
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_ESSENCE, 100000) == GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_100000);
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_ESSENCE, 1000000) == GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_1000000);
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_ESSENCE, 10000000) == GameDefinitions.DEF_ITEM_RESOURCES_RESOURCE_CRYSTAL_COST_10000000);

			// Premium Resource
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_RAINBOWESSENCE, 1) == GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_1);
			// Rainbow essence goes through the separate premium table, checked here at each of its
			// points.
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_RAINBOWESSENCE, 10) == GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_10);
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_RAINBOWESSENCE, 100) == GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_100);
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_RAINBOWESSENCE, 1000) == GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_1000);
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_RAINBOWESSENCE, 10000) == GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_10000);
			Console.WriteLine(CalculateResourceCost(eItemTypeId.ITY_RAINBOWESSENCE, 100000) == GameDefinitions.DEF_ITEM_RESOURCES_RAINBOW_ESSENCE_CRYSTAL_COST_100000);
		}

		/// <summary>
		/// Subtracting 1 from each MIN_RANK turns a threshold into a 0-based index, so the first
		/// six lines check that a rank exactly on a threshold gets that threshold's tier.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public static void TestRankReward() {
			Console.WriteLine(GetRankReward(AwardId.CurrentGlobal, (int)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_01_MIN_RANK - 1) == GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_01_CRYSTAL_COUNT);
			Console.WriteLine(GetRankReward(AwardId.CurrentGlobal, (int)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_02_MIN_RANK - 1) == GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_02_CRYSTAL_COUNT);
			Console.WriteLine(GetRankReward(AwardId.CurrentGlobal, (int)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_03_MIN_RANK - 1) == GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_03_CRYSTAL_COUNT);
			Console.WriteLine(GetRankReward(AwardId.CurrentGlobal, (int)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_04_MIN_RANK - 1) == GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_04_CRYSTAL_COUNT);
			Console.WriteLine(GetRankReward(AwardId.CurrentGlobal, (int)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_05_MIN_RANK - 1) == GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_05_CRYSTAL_COUNT);
			Console.WriteLine(GetRankReward(AwardId.CurrentGlobal, (int)GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_06_MIN_RANK - 1) == GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_06_CRYSTAL_COUNT);
			// These indices are fixed numbers, so the expected tiers hold only while the current
			// thresholds fall around them.
			Console.WriteLine(GetRankReward(AwardId.CurrentGlobal, 9) == GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_04_CRYSTAL_COUNT);
			Console.WriteLine(GetRankReward(AwardId.CurrentGlobal, 10) == GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_05_CRYSTAL_COUNT);
			Console.WriteLine(GetRankReward(AwardId.CurrentGlobal, 50) == GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_06_CRYSTAL_COUNT);
			Console.WriteLine(GetRankReward(AwardId.CurrentGlobal, 70) == GameDefinitions.DEF_PLAYER_BATTLE_RANKING_PRIZE_06_CRYSTAL_COUNT);
		}
	}
}
