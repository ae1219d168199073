/*
 * Turns a previous leaderboard plus a stream of player summaries into the next leaderboard. The
 * constructor pairs the previous board with a fresh one that takes its id, type, subtype, dates
 * and countdown flag. Add collects one entry per player id and tracks the lowest rating seen, and
 * IsDoneAdding tells the caller when to stop. Process sorts, trims to MaxEntries and carries over
 * entry date, base rank and base rating from matching previous entries. Reset instead re-ranks the
 * previous board and makes it the new one.
 */
using TelreVo.Extensions;
using TelreVo.Ninja.Game.ServiceModel.Dtos;
using System;
using System.Collections.Generic;

namespace Leaderboard.Tool
{
    public abstract class Leaderboard
    {
        // fixed date to keep track for entry update. 
        public static string UpdateDate = DateTime.UtcNow.ToIso8601String();
        /// <summary>
        /// PrevLeaderboard is the caller's object itself, so its NextResetDate and UpdateDate are
        /// overwritten here.
        /// </summary>
        public Leaderboard(LeaderboardDto prevLeaderboard, string nextResetDate, int maxEntries)
        {
            Id = prevLeaderboard.Id;
            PrevLeaderboard = prevLeaderboard;
            PrevLeaderboard.NextResetDate = nextResetDate;
            PrevLeaderboard.UpdateDate = UpdateDate;
            MaxEntries = maxEntries;
            IsSorted = false;
            List<LeaderboardDto.Entry> prevEntries = prevLeaderboard.Entries;
            // Takes the last previous entry as the lowest, which holds when previous entries are
            // stored high to low. For ratings 900, 700, 500 it starts at 500, and an empty board
            // starts at Int32.MaxValue so the first Add lowers it.
            LowestRating = prevEntries.Count == 0 ? Int32.MaxValue : prevEntries[prevEntries.Count - 1].Rating;
            Sorter = new SortDefaultDescending();

            NewLeaderboard = new LeaderboardDto();
            NewLeaderboard.Entries = new List<LeaderboardDto.Entry>();
            NewLeaderboard.Id = prevLeaderboard.Id;
            NewLeaderboard.NextResetDate = nextResetDate;
            NewLeaderboard.Type = prevLeaderboard.Type;
            NewLeaderboard.SubType = prevLeaderboard.SubType;
            NewLeaderboard.UpdateDate = UpdateDate; // same as PrevLeaderboard.UpdateDate
            NewLeaderboard.ShowCountdown = prevLeaderboard.ShowCountdown;
        }

        public string Id { get; set; }
        public int MaxEntries { get; set; }
        public LeaderboardDto PrevLeaderboard { get; set; }
        public LeaderboardDto NewLeaderboard { get; set; }
        public int LowestRating { get; set; }
        public bool IsSorted { get; set; }
        public IComparer<LeaderboardDto.Entry> Sorter { get; set; }

        /// <summary>
        /// LowestRating is lowered before the duplicate check, so a repeat summary still counts
        /// toward it. A player already on the new board gets the existing entry back unchanged. The
        /// lookup is a linear Find, so adding n players costs O(n²).
        /// </summary>
        public virtual LeaderboardDto.Entry Add(PlayerSummaryDto summary)
        {
            if (summary.Rating < LowestRating)
                LowestRating = summary.Rating;

            string summaryPlayerId = summary.PlayerId;
            LeaderboardDto.Entry entry = NewLeaderboard.Entries.Find(e => e.PlayerId == summaryPlayerId);
            // true if already added to New Leaderboard.
            if (entry != null)
                return entry;

            entry = CreateEntry(summary);
            NewLeaderboard.Entries.Add(entry);
            return entry;
        }

        /// <summary>
        /// True only when the board is full and nextRating is strictly below LowestRating. With
        /// MaxEntries 2, two entries and LowestRating 500, a next rating of 500 returns false and
        /// 499 returns true, so ties keep being added.
        /// </summary>
        public virtual bool IsDoneAdding(int nextRating)
        {
            // we are the next rating don't need to find anymore.
            return NewLeaderboard.Entries.Count >= MaxEntries && LowestRating > nextRating;
        }

        public bool Process()
        {
            return OnProcess();
        }

        public bool Reset()
        {
            return OnReset();
        }

        /// <summary>
        /// Returns at once while IsSorted is true, and Add does not clear that flag, so entries
        /// added after a Sort stay unsorted until IsSorted is set to false again.
        /// </summary>
        public void Sort()
        {
            if (IsSorted)
                return;

            NewLeaderboard.Entries.Sort(Sorter);
            IsSorted = true;
        }

        /// <summary>
        /// Sorts, drops everything past MaxEntries, then matches each kept entry to the previous
        /// board by PlayerId. A returning player keeps the previous EntryDate, BaseRank and
        /// BaseRating; a new player gets UpdateDate and its zero-based position as BaseRank. For
        /// sorted A, B, C with MaxEntries 2, C is removed, and if only A was on the old board, B
        /// gets BaseRank 1.
        /// </summary>
        public virtual bool OnProcess()
        {
            Sort();
            // resize
            List<LeaderboardDto.Entry> newEntries = NewLeaderboard.Entries;
            // MaxEntries 0 empties the list; a negative MaxEntries passes this test and makes
            // RemoveRange throw ArgumentOutOfRangeException.
            if (MaxEntries < newEntries.Count)
                newEntries.RemoveRange(MaxEntries, newEntries.Count - MaxEntries);

            List<LeaderboardDto.Entry> prevEntries = PrevLeaderboard.Entries;
            for (int i = 0; i < newEntries.Count; ++i)
            {
                LeaderboardDto.Entry newEntry = newEntries[i];

                LeaderboardDto.Entry oldEntry = prevEntries.Find(e => e.PlayerId == newEntry.PlayerId);
                if (oldEntry == null)
                {
                    newEntry.EntryDate = UpdateDate;
                    newEntry.BaseRank = i;
                }
                else
                {
                    newEntry.EntryDate = oldEntry.EntryDate;
                    newEntry.BaseRank = oldEntry.BaseRank;
                    newEntry.BaseRating = oldEntry.BaseRating;
                }
            }
            return true;
        }

        /// <summary>
        /// Works on the previous board only: it zeroes the four counters, sorts, and numbers
        /// BaseRank from 0. Zeroing comes before the sort, so with SortDefaultDescending equal
        /// ratings fall through to Level. Entries collected by Add are discarded.
        /// </summary>
        public virtual bool OnReset()
        {
            List<LeaderboardDto.Entry> oldEntries = PrevLeaderboard.Entries;
            oldEntries.ForEach(e =>
            {
                e.AttacksWon = 0;
                e.DefendsWon = 0;
                e.TroopsDonated = 0;
                e.TroopsReceived = 0;
            });
            oldEntries.Sort(Sorter);
            for (int i = 0, size = oldEntries.Count; i < size; ++i)
            {
                oldEntries[i].BaseRank = i;
            }
            // From here NewLeaderboard and PrevLeaderboard are the same object, so a change made
            // through either one shows in both.
            NewLeaderboard = PrevLeaderboard;
            return true;
        }

        /// <summary>
        /// BaseRating stays at the rating the entry was created with. UpdateEntry runs last, so an
        /// override there can overwrite EntryDate or any copied field.
        /// </summary>
        public LeaderboardDto.Entry CreateEntry(PlayerSummaryDto summary)
        {
            LeaderboardDto.Entry newEntry = new LeaderboardDto.Entry();
            newEntry.EntryDate = UpdateDate;
            newEntry.BaseRating = summary.Rating;

            UpdateEntry(newEntry, summary);

            return newEntry;
        }

        public virtual void UpdateEntry(LeaderboardDto.Entry e, PlayerSummaryDto summary)
        {
            e.PlayerId = summary.PlayerId;
            e.BaseRank = e.BaseRank;
            e.Rating = summary.Rating;
            e.IconRating = summary.Rating;
            e.AttacksWon = summary.AttacksWon;
            e.DefendsWon = summary.DefendsWon;
            e.TroopsDonated = summary.TroopsDonated;
            e.TroopsReceived = summary.TroopsReceived;
            e.Level = summary.Level;
        }

        /// <summary>
        /// Drops every entry whose PlayerId matches no summary. It scans from the end so that
        /// RemoveAt never shifts an index still to be visited, and each check is a linear Find.
        /// </summary>
        public static void RemoveDeletedUsers(LeaderboardDto lb, List<PlayerSummaryDto> activePlayerSummaries)
        {
            List<LeaderboardDto.Entry> entries = lb.Entries;
            for (int i = entries.Count - 1; i >= 0; --i)
            {
                string entryPlayerId = entries[i].PlayerId;
                PlayerSummaryDto foundSummary = activePlayerSummaries.Find(s => s.PlayerId == entryPlayerId);
                if (foundSummary == null)
                    entries.RemoveAt(i);
            }
        }

        /// <summary>
        /// Orders by Rating, then AttacksWon plus DefendsWon, then Level, all high to low. A
        /// positive result puts a after b, so ratings 800 and 900 give 100 and the 900 entry comes
        /// first.
        /// </summary>
        public class SortDefaultDescending : IComparer<LeaderboardDto.Entry>
        {
            public int Compare(LeaderboardDto.Entry a, LeaderboardDto.Entry b)
            {
                // High to low
                int diff = b.Rating - a.Rating;
                if (diff != 0)
                    return diff;
                int attack = (b.AttacksWon + b.DefendsWon) - (a.AttacksWon + a.DefendsWon);
                if (attack != 0)
                    return attack;
                int level = b.Level - a.Level;
                return level;
            }
        }

        /// <summary>
        /// Orders by Rating, then TroopsDonated, then Level, all high to low.
        /// </summary>
        public class SortGuildMembersDescending : IComparer<LeaderboardDto.Entry>
        {
            public int Compare(LeaderboardDto.Entry a, LeaderboardDto.Entry b)
            {
                // High to low
                int diff = b.Rating - a.Rating;
                if (diff != 0)
                    return diff;
                int donate = b.TroopsDonated - a.TroopsDonated;
                if (donate != 0)
                    return donate;
                int level = b.Level - a.Level;
                return level;
            }
        }

        /// <summary>
        /// Orders by Rating, then AttacksWon plus DefendsWon, then TroopsDonated, high to low;
        /// entries equal on all three compare as 0.
        /// </summary>
        public class SortTopGuildsDescending : IComparer<LeaderboardDto.Entry>
        {
            public int Compare(LeaderboardDto.Entry a, LeaderboardDto.Entry b)
            {
                // High to low
                int diff = b.Rating - a.Rating;
                if (diff != 0)
                    return diff;
                int attack = (b.AttacksWon + b.DefendsWon) - (a.AttacksWon + a.DefendsWon);
                if (attack != 0)
                    return attack;
                int donate = b.TroopsDonated - a.TroopsDonated;
                if (donate != 0)
                    return donate;
                return 0;
            }
        }

        /// <summary>
        /// Orders by Rating, then AttacksWon plus DefendsWon, then BaseRating, high to low; entries
        /// equal on all three compare as 0.
        /// </summary>
        public class SortLeagueDescending : IComparer<LeaderboardDto.Entry>
        {
            public int Compare(LeaderboardDto.Entry a, LeaderboardDto.Entry b)
            {
                int ratingDiff = b.Rating - a.Rating;
                if (ratingDiff != 0)
                    return ratingDiff;

                int attacks = (b.AttacksWon + b.DefendsWon) - (a.AttacksWon + a.DefendsWon);
                if (attacks != 0)
                    return attacks;

                int diff = b.BaseRating - a.BaseRating;
                if (diff != 0)
                    return diff;

                return 0;
            }
        }
    }


}
