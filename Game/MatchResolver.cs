/*
 * Works on sorted lists of Rank values grouped by Suit. Split and RanksOf build one list for lines[0],
 * one for the OtherSeat line and one for the acting seat, and the lists are sorted ascending so
 * index 0 is lowest and the last index is highest. TryConsume, DropFirst, DropLastAndFirst,
 * TryDropHigher and RemoveLastBelow trim those lists as each own value is matched against the
 * other two. CountMatches and ScoreCandidates count the values nothing higher can take; the Try
 * and Resolve methods return a chosen ColorPalette or null. All of them mutate the lists passed
 * in, including the callers' own lists.
 */
using System;
using System.Collections;
using D;
namespace Game
{
    public sealed class MatchResolver
    {
        public delegate int IndexSelector(int index);

        /// <summary>
        /// Total starts at skip, and skip entries are cut from the front of ranks first. Each
        /// remaining rank, taken from the highest, adds one when neither list holds a larger value.
        /// Each rank also takes one value from each list: the lowest from both when neither goes
        /// over it, else the one just above it from the list whose such value is smaller, and the
        /// lowest from the other.
        /// </summary>
        public static int CountMatches(ArrayList first, ArrayList second, ArrayList ranks, int skip, int sharedCount)
        {
            int total = skip;
            if (skip != 0)
            {
                ranks.RemoveRange(0, skip);
            }
            ranks.Reverse();
            RemoveShared(ref first, ref second, sharedCount);
            foreach (int item in ranks)
            {
                // FirstAbove returns 0 for no larger value, so a stored 0 cannot be told apart
                // from none.
                int firstAbove = FirstAbove(first, item);
                int secondAbove = FirstAbove(second, item);
                if (firstAbove == 0 && secondAbove == 0)
                {
                    DropFirst(ref first, ref second);
                    total++;
                }
                else if (firstAbove > secondAbove)
                {
                    second.Remove(secondAbove);
                    first.Remove(Lowest(first));
                }
                else
                {
                    first.Remove(firstAbove);
                    second.Remove(Lowest(second));
                }
            }
            return total;
        }

        /// <summary>
        /// Returns the first element larger than value in list order; for an ascending list that is
        /// the smallest one above it.
        /// </summary>
        private static int FirstAbove(ArrayList list, int value)
        {
            foreach (int item in list)
            {
                if (item > value)
                {
                    return item;
                }
            }
            return 0;
        }

        /// <summary>
        /// The first value, the lowest of an ascending list; 0 for an empty list, as FirstAbove
        /// gives for none.
        /// </summary>
        private static int Lowest(ArrayList list)
        {
            if (list.Count != 0)
            {
                return (int)list[0];
            }
            return 0;
        }

        /// <summary>
        /// An empty list counts as starting above any value.
        /// </summary>
        private static bool StartsAbove(ArrayList list, int value)
        {
            if (list.Count != 0)
            {
                return (int)list[0] > value;
            }
            return true;
        }

        /// <summary>
        /// Checks each rank against both trimmed lists. When both TryConsume calls pass, the rank
        /// is recorded in picks if collect is on and fewer than two are held; otherwise the method
        /// returns false.
        /// </summary>
        public static bool CanSatisfy(ArrayList first, ArrayList second, ArrayList ranks, int suit, int sharedCount, ref ArrayList picks, bool collect, ref Line line)
        {
            RemoveShared(ref first, ref second, sharedCount);
            foreach (int item in ranks)
            {
                if (TryConsume(ref first, item, ref second) && TryConsume(ref second, item, ref first))
                {
                    if (!collect || picks.Count >= 2)
                    {
                        return false;
                    }
                    // The stored value is the entry's index within line viewed as an ArrayList,
                    // not the rank itself.
                    picks.Add(((ArrayList)line).IndexOf(line.Find(suit, item)));
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true when list's lowest value is at or below value. If list starts higher, it
        /// drops the highest of list and of other and returns false. If list is empty, it returns
        /// true only when other is non-empty and starts at or below value.
        /// </summary>
        private static bool TryConsume(ref ArrayList list, int value, ref ArrayList other)
        {
            if (StartsAbove(list, value))
            {
                int position = list.Count;
                if (position-- != 0)
                {
                    list.RemoveAt(position);
                    position = other.Count;
                    if (position-- != 0)
                    {
                        other.RemoveAt(position);
                    }
                    return false;
                }
                return !StartsAbove(other, value);
            }
            return true;
        }

        /// <summary>
        /// Walks the first count entries of first from the back, and for each value also in second,
        /// removes it from the longer list (second on a tie). count must not exceed first.Count.
        /// </summary>
        private static void RemoveShared(ref ArrayList first, ref ArrayList second, int count)
        {
            int position = count;
            while (position-- != 0)
            {
                int value = (int)first[position];
                if (second.Contains(value))
                {
                    if (first.Count >= second.Count)
                    {
                        second.Remove(value);
                    }
                    else
                    {
                        first.Remove(value);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the indices among the first four counts that hold the largest nonzero value. For
        /// example, 2, 0, 3, 3 gives 2 and 3; all zeros give an empty list. counts needs at least
        /// four entries.
        /// </summary>
        public static ArrayList CollectMinimal(ArrayList counts)
        {
            ArrayList result = new ArrayList();
            for (int i = 0; i < 4; i++)
            {
                int count = (int)counts[i];
                if (count == 0)
                {
                    continue;
                }
                if (result.Count == 0)
                {
                    result.Add(i);
                    continue;
                }
                int best = (int)counts[(int)result[0]];
                if (best <= count)
                {
                    if (best < count)
                    {
                        result.Clear();
                    }
                    result.Add(i);
                }
            }
            return result;
        }

        /// <summary>
        /// Candidates are zero-based and returned one-based. From the front, ones below limit are
        /// removed when skipLower is set, and ones equal to it too when skipEqual is also set. The
        /// first survivor is kept unless a later one scores higher on line.Strength without a lower extra
        /// output. Returns -1 when none survive.
        /// </summary>
        public static int PickNext(ArrayList candidates, Line line, int limit, bool skipLower, bool skipEqual)
        {
            int result = -1;
            while (candidates.Count > 0)
            {
                int candidate = (int)candidates[0] + 1;
                if (skipLower && ((skipEqual && candidate == limit) || candidate < limit))
                {
                    candidates.RemoveAt(0);
                    continue;
                }
                result = candidate;
                // Later candidates are not checked against limit, so one below it can still win on
                // score.
                for (int i = 1; i < candidates.Count; i++)
                {
                    candidate = (int)candidates[i] + 1;
                    int candidateExtra = 0;
                    int resultExtra = 0;
                    int candidateScore = line.Strength(candidate, ref candidateExtra);
                    int resultScore = line.Strength(result, ref resultExtra);
                    if (candidateScore > resultScore && candidateExtra >= resultExtra)
                    {
                        result = candidate;
                    }
                }
                return result;
            }
            return result;
        }

        /// <summary>
        /// Seat 1 pairs with seat 2, and every other seat pairs with seat 1.
        /// </summary>
        public static ColorPalette ResolveCandidate(ref Line[] lines, int suit, int seat)
        {
            int other = OtherSeat(seat);
            return ResolveFor(lines[0], lines[other], lines[seat], suit);
        }

        /// <summary>
        /// Returns own.Highest for the first suit, outside excludedSuit, where some own value passes
        /// TryConsume against both other lists; returns null if no suit qualifies. The lists keep
        /// shrinking across the values of one suit.
        /// </summary>
        private static ColorPalette ResolveFor(Line lead, Line partner, Line own, int excludedSuit)
        {
            ArrayList suits = SuitsExcept(own, excludedSuit);
            foreach (int suit in suits)
            {
                ArrayList leadRanks = RanksOf(lead, suit);
                ArrayList partnerRanks = RanksOf(partner, suit);
                ArrayList ownRanks = RanksOf(own, suit);
                foreach (int rank in ownRanks)
                {
                    if (TryConsume(ref leadRanks, rank, ref partnerRanks) && TryConsume(ref partnerRanks, rank, ref leadRanks))
                    {
                        return own.Highest(suit);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Rank values of line's entries whose Suit equals suit, ascending.
        /// </summary>
        private static ArrayList RanksOf(Line line, int suit)
        {
            ArrayList ranks = new ArrayList();
            foreach (ColorPalette item in (ArrayList)line)
            {
                if (item.Suit == suit)
                {
                    ranks.Add(item.Rank);
                }
            }
            ranks.Sort();
            return ranks;
        }

        /// <summary>
        /// For each suit outside excludedSuit where first.CountOf is at least second.CountOf, pairs the sorted
        /// values lowest with lowest. The first pair in which first's value is smaller returns
        /// second.Highest for that suit.
        /// </summary>
        public static ColorPalette FindOpposingNode(Line first, Line second, int excludedSuit)
        {
            ArrayList suits = SuitsExcept(second, excludedSuit);
            foreach (int suit in suits)
            {
                if (first.CountOf(suit) >= second.CountOf(suit))
                {
                    ArrayList firstRanks = RanksOf(first, suit);
                    ArrayList secondRanks = RanksOf(second, suit);
                    while (secondRanks.Count != 0)
                    {
                        if ((int)firstRanks[0] < (int)secondRanks[0])
                        {
                            return second.Highest(suit);
                        }
                        firstRanks.RemoveAt(0);
                        secondRanks.RemoveAt(0);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Distinct Suit values in order of first appearance. Remove matches the boxed int by value
        /// and does nothing when excluded is absent.
        /// </summary>
        private static ArrayList SuitsExcept(Line line, int excluded)
        {
            ArrayList suits = new ArrayList();
            foreach (ColorPalette item in (ArrayList)line)
            {
                if (!suits.Contains(item.Suit))
                {
                    suits.Add(item.Suit);
                }
            }
            suits.Remove(excluded);
            return suits;
        }

        /// <summary>
        /// Walks suits from the back and drops those where lines[0].Lowest is null. It returns own's Lowest
        /// at once when Wins holds. Otherwise it drops suits where lines[0].CountOf is 1, or where own's
        /// CountOf is 1 and the other seat's CountOf is below 2. Each kept suit has its ownHigher flag inserted
        /// at the front, so flags[k] stays aligned with suits[k] after the removals.
        /// </summary>
        private static bool TryResolveDirect(ref Line[] lines, int seat, ref ColorPalette result, int other, ref ArrayList suits, out ArrayList flags)
        {
            flags = new ArrayList();
            int position = suits.Count;
            while (position != 0)
            {
                int suit = (int)suits[--position];
                ColorPalette lead = lines[0].Lowest(suit);
                if (lead == null)
                {
                    suits.RemoveAt(position);
                    continue;
                }
                ColorPalette own = lines[seat].Lowest(suit);
                if (Wins(lead, lines[other].Lowest(suit), own, out var ownHigher))
                {
                    result = own;
                    return true;
                }
                if (lines[0].CountOf(suit) == 1 || (lines[seat].CountOf(suit) == 1 && lines[other].CountOf(suit) < 2))
                {
                    suits.RemoveAt(position);
                }
                else
                {
                    flags.Insert(0, ownHigher);
                }
            }
            return false;
        }

        public static bool TryResolve(ref Line[] lines, int seat, ref ColorPalette result)
        {
            int other = OtherSeat(seat);
            ArrayList suits = SuitsExcept(lines[seat], 0);
            // The direct pass also removes suits from suits, so the loop below sees only the kept
            // ones, and their flags line up by index.
            if (TryResolveDirect(ref lines, seat, ref result, other, ref suits, out var flags))
            {
                return true;
            }
            foreach (int suit in suits)
            {
                Split(out var leadRanks, out var otherRanks, out var ownRanks, ref lines, suit, other, seat);
                bool ownHigher = (bool)flags[suits.IndexOf(suit)];
                // Removes from the first seat's list the largest value below the lowest of
                // whichever of the other two seats Wins ranked higher. For example, 2, 5, 8
                // against 7 becomes 2, 8.
                if (ownHigher)
                {
                    RemoveLastBelow(ref leadRanks, (int)ownRanks[0]);
                }
                else
                {
                    RemoveLastBelow(ref leadRanks, (int)otherRanks[0]);
                }
                ownRanks.RemoveAt(0);
                if (otherRanks.Count != 0)
                {
                    // When seat is higher than other and own ranked higher, the other seat loses
                    // its lowest value; otherwise it loses its highest. When seat is lower, it
                    // always loses its lowest.
                    if (seat > other)
                    {
                        if (ownHigher)
                        {
                            otherRanks.RemoveAt(0);
                        }
                        else
                        {
                            otherRanks.RemoveAt(otherRanks.Count - 1);
                        }
                    }
                    else
                    {
                        otherRanks.RemoveAt(0);
                    }
                }
                ColorPalette leadCard = lines[0].Find(suit, (int)leadRanks[0]);
                ColorPalette otherCard = ((otherRanks.Count == 0) ? null : lines[other].Find(suit, (int)otherRanks[0]));
                ColorPalette ownCard = ((ownRanks.Count == 0) ? null : lines[seat].Find(suit, (int)ownRanks[0]));
                // After the first round is removed, the remaining lowest values are compared
                // again. A win for lines[0] over either ordering returns own's Lowest for that suit.
                if ((ownCard != null && Wins(leadCard, otherCard, ownCard, out ownHigher)) || (otherCard != null && Wins(leadCard, ownCard, otherCard, out ownHigher)))
                {
                    result = lines[seat].Lowest(suit);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only when lead's Rank is strictly above own's and, if present, other's. Otherwise
        /// ownHigher says whether own's Rank is strictly above other's or other is null. For example,
        /// 9, 4 and 6 return true; 5, 4 and 6 return false with ownHigher true.
        /// </summary>
        private static bool Wins(ColorPalette lead, ColorPalette other, ColorPalette own, out bool ownHigher)
        {
            ownHigher = false;
            if (lead.Rank > own.Rank)
            {
                if (other == null || lead.Rank > other.Rank)
                {
                    return true;
                }
            }
            if (other == null || own.Rank > other.Rank)
            {
                ownHigher = true;
            }
            return false;
        }

        /// <summary>
        /// Removes only the single largest element below value in an ascending list. If none is
        /// below value, the list is left unchanged.
        /// </summary>
        private static void RemoveLastBelow(ref ArrayList list, int value)
        {
            int position = list.Count;
            while (position != 0)
            {
                if ((int)list[--position] < value)
                {
                    list.RemoveAt(position);
                    return;
                }
            }
        }

        /// <summary>
        /// Needs first a suit where seat has CountOf 0 and lines[0]'s Lowest beats the other seat's Lowest on Rank.
        /// Then it returns seat's Lowest in the first suit, held by all three, whose Rank is below other's
        /// Highest. It returns false if either step finds nothing.
        /// </summary>
        public static bool TryFindSingle(ref Line[] lines, int seat, ref ColorPalette result)
        {
            int other = OtherSeat(seat);
            bool found = false;
            for (int suit = 1; suit < 5; suit++)
            {
                if (lines[seat].CountOf(suit) == 0 && lines[0].CountOf(suit) != 0 && lines[other].CountOf(suit) != 0 && lines[0].Lowest(suit).Rank > lines[other].Lowest(suit).Rank)
                {
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                return found;
            }
            for (int suit = 1; suit < 5; suit++)
            {
                ColorPalette card = lines[seat].Lowest(suit);
                if (card != null && lines[0].CountOf(suit) != 0 && lines[other].CountOf(suit) != 0 && card.Rank < lines[other].Highest(suit).Rank)
                {
                    result = card;
                    return found;
                }
            }
            return !found;
        }

        private static int OtherSeat(int seat)
        {
            if (seat == 1)
            {
                return 2;
            }
            return 1;
        }

        /// <summary>
        /// For an ascending list this asks whether the highest value is below value; an empty list
        /// counts as below.
        /// </summary>
        private static bool EndsBelow(ArrayList list, int value)
        {
            if (list.Count != 0)
            {
                return (int)list[list.Count - 1] < value;
            }
            return true;
        }

        /// <summary>
        /// first must be non-empty, because its highest value is always removed; second loses its
        /// lowest value only if it has one.
        /// </summary>
        private static void DropLastAndFirst(ref ArrayList first, ref ArrayList second)
        {
            first.RemoveAt(first.Count - 1);
            if (second.Count != 0)
            {
                second.RemoveAt(0);
            }
        }

        /// <summary>
        /// First pass: for long suits it counts own values, taken from the highest, that top both
        /// other seats' highest remaining values. Second pass: each suit with a nonzero count adds
        /// such values from every other suit. bestSuit gets the largest total, with ties going to
        /// the longer CountOf and then the higher suit. Zero-count suits can add own entry indices to
        /// picks.
        /// </summary>
        public static void ScoreCandidates(ref Line[] lines, int seat, ref Line played, out int bestCount, out int bestSuit, ref ArrayList picks)
        {
            int other = OtherSeat(seat);
            // When played is null, CollectInto returns before reading it.
            bool hasPlayed = played != null;
            ArrayList leadRanks = null;
            ArrayList otherRanks = null;
            ArrayList counts = new ArrayList();
            for (int suit = 1; suit < 5; suit++)
            {
                int count = 0;
                int length = lines[seat].CountOf(suit);
                // Only suits where seat's CountOf exceeds 5, or exceeds 3 with Holds(suit, 8) or Holds(suit, 7)
                // true, are counted.
                if (length > 5 || (length > 3 && (lines[seat].Holds(suit, 8) || lines[seat].Holds(suit, 7))))
                {
                    Split(out leadRanks, out otherRanks, out var ownRanks, ref lines, suit, other, seat);
                    CollectInto(played, ref ownRanks, hasPlayed, suit);
                    int position = ownRanks.Count;
                    while (position != 0)
                    {
                        int rank = (int)ownRanks[--position];
                        bool leadBelow = EndsBelow(leadRanks, rank);
                        bool otherBelow = EndsBelow(otherRanks, rank);
                        // A value above both seats costs each of them its lowest value. Otherwise
                        // the seat holding a higher value gives up its highest, and the remaining
                        // seat its lowest.
                        if (leadBelow && otherBelow)
                        {
                            DropFirst(ref leadRanks, ref otherRanks);
                            count++;
                        }
                        else if (!leadBelow)
                        {
                            DropLastAndFirst(ref leadRanks, ref otherRanks);
                        }
                        else
                        {
                            DropLastAndFirst(ref otherRanks, ref leadRanks);
                        }
                    }
                }
                counts.Add(count);
            }
            for (int suit = 1; suit < 5; suit++)
            {
                int total = (int)counts[suit - 1];
                if (total == 0)
                {
                    continue;
                }
                for (int side = 1; side < 5; side++)
                {
                    if (suit == side)
                    {
                        continue;
                    }
                    Split(out leadRanks, out otherRanks, out var ownRanks, ref lines, side, other, seat);
                    CollectInto(played, ref ownRanks, hasPlayed, side);
                    int position = ownRanks.Count;
                    while (position != 0)
                    {
                        // Once both other lists are empty, every own value still unvisited counts,
                        // so position is added whole.
                        if (leadRanks.Count == 0 && otherRanks.Count == 0)
                        {
                            total += position;
                            break;
                        }
                        int rank = (int)ownRanks[--position];
                        // When an opponent can top this value, that opponent's highest and the
                        // other opponent's lowest go, and own's lowest is removed as well.
                        if (TryDropHigher(ref leadRanks, rank, ref otherRanks) || TryDropHigher(ref otherRanks, rank, ref leadRanks))
                        {
                            ownRanks.RemoveAt(0);
                            continue;
                        }
                        DropFirst(ref leadRanks, ref otherRanks);
                        total++;
                    }
                }
                // With played present, 8 or more becomes 7 and exactly 7 becomes 6; lower totals
                // stay.
                if (hasPlayed)
                {
                    if (total > 7)
                    {
                        total = 7;
                    }
                    else if (total > 6)
                    {
                        total--;
                    }
                }
                counts[suit - 1] = total;
            }
            bestSuit = 4;
            bestCount = (int)counts[3];
            // The scan runs from suit 3 down to suit 1, and only a strictly larger count or an
            // equal count with a longer CountOf replaces the current best. For example, counts 3, 5, 5,
            // 2 with CountOf 4 for suits 2 and 3 pick suit 3.
            for (int index = 2; index >= 0; index--)
            {
                int count = (int)counts[index];
                if (bestCount < count || (bestCount == count && lines[seat].CountOf(bestSuit) < lines[seat].CountOf(index + 1)))
                {
                    bestSuit = index + 1;
                    bestCount = count;
                }
            }
            // The limit of two is checked only before each suit, so one suit can add two entries
            // and leave three.
            for (int suit = 1; suit < 5 && picks.Count < 2; suit++)
            {
                if ((int)counts[suit - 1] != 0)
                {
                    continue;
                }
                int length = lines[seat].CountOf(suit);
                // Suits where Holds(suit, 7) and Holds(suit, 6) both hold are skipped. A Lowest whose Rank is 8 is
                // never picked, and a Lowest above 6 is skipped when the suit's CountOf is exactly 2.
                if (length > 0 && (!lines[seat].Holds(suit, 7) || !lines[seat].Holds(suit, 6)))
                {
                    ColorPalette card = lines[seat].Lowest(suit);
                    if ((card.Rank <= 6 || length != 2) && card.Rank != 8)
                    {
                        int position = ((ArrayList)lines[seat]).IndexOf(card);
                        picks.Add(position);
                        if (length > 1)
                        {
                            // The entry just before in line is added when its Rank is below 7, or is
                            // 7 in a suit of CountOf 2.
                            card = lines[seat][position - 1];
                            if ((card.Rank == 7 && length == 2) || card.Rank < 7)
                            {
                                picks.Add(position - 1);
                            }
                        }
                    }
                }
            }
        }

        private static void Split(out ArrayList leadRanks, out ArrayList otherRanks, out ArrayList ownRanks, ref Line[] lines, int suit, int other, int seat)
        {
            leadRanks = RanksOf(lines[0], suit);
            otherRanks = RanksOf(lines[other], suit);
            ownRanks = RanksOf(lines[seat], suit);
        }

        /// <summary>
        /// Appends source's Rank values for suit to ranks and re-sorts, so ScoreCandidates treats
        /// played entries as the seat's own.
        /// </summary>
        public static void CollectInto(Line source, ref ArrayList ranks, bool enabled, int suit)
        {
            if (!enabled)
            {
                return;
            }
            foreach (ColorPalette item in (ArrayList)source)
            {
                if (item.Suit == suit)
                {
                    ranks.Add(item.Rank);
                }
            }
            ranks.Sort();
        }

        private static void DropFirst(ref ArrayList first, ref ArrayList second)
        {
            if (first.Count != 0)
            {
                first.RemoveAt(0);
            }
            if (second.Count != 0)
            {
                second.RemoveAt(0);
            }
        }

        /// <summary>
        /// True, with list's highest and other's lowest removed, when list's highest value is above
        /// value; an empty list returns false.
        /// </summary>
        private static bool TryDropHigher(ref ArrayList list, int value, ref ArrayList other)
        {
            int position = list.Count;
            if (position-- != 0 && (int)list[position] > value)
            {
                DropLastAndFirst(ref list, ref other);
                return true;
            }
            return false;
        }
    }
}
