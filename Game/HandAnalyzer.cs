/*
 * Estimates, for one seat, how many tricks its hand plus the extra tiles can take against the two
 * other hands, and turns the best result into a bid. The constructor groups each hand's values
 * into four ascending suit lists and may try TryLowPlan first. Otherwise it runs Evaluate once
 * with no trump to decide whether any option is worth scoring. For each option it sets two tiles
 * aside into a kept group, re-runs Evaluate on what remains and adjusts the count into Scores.
 * Pool, SpareTile, Result and the Best fields are written by these calls and read afterwards;
 * IsLeadingSeat is a separate static comparison.
 */
using System;
using System.Collections;

namespace Game {
    /// <summary>
    /// Single-bit values plus None and All; TryLowPlan assigns Sixteen, and the bid path takes its
    /// value from Ring.TileForIndex.
    /// </summary>
    public enum TileMask : byte {
        None = 0,
        One = 1,
        Two = 2,
        Four = 4,
        Eight = 8,
        Sixteen = 16,
        ThirtyTwo = 32,
        SixtyFour = 64,
        OneTwentyEight = 128,
        All = 255,
    }
    internal class HandAnalyzer {
        /// <summary>
        /// Stays None unless TryLowPlan succeeds or the best score exceeds 5.
        /// </summary>
        public TileMask Result;
        /// <summary>
        /// Set only inside TryLowPlan when withSpare is true, as one extra set-aside tile; Reset
        /// clears it.
        /// </summary>
        public D.ColorPalette SpareTile;
        /// <summary>
        /// BestScore and BestSeat are assigned only when the best score exceeds 5; otherwise both
        /// stay 0.
        /// </summary>
        public int BestScore;
        /// <summary>
        /// Holds 0 for the no-trump option, else the 1-based number of the chosen trump suit.
        /// </summary>
        public int BestSeat;
        /// <summary>
        /// Returns four lists of tile Rank values, bucket Suit - 1, each sorted ascending; later code
        /// relies on index 0 being the lowest value and the last the highest.
        /// </summary>
        private static System.Collections.ArrayList GroupBySuit(D.Line first, D.Line second) {
            System.Collections.ArrayList suits = new System.Collections.ArrayList(4);
            for (int i = 0; i < 4; i++) {
                suits.Add(new System.Collections.ArrayList());
            }
            AddToSuits(first, ref suits);
            AddToSuits(second, ref suits);
            for (int j = 0; j < 4; j++) {
                ((System.Collections.ArrayList)suits[j]).Sort();
            }
            return suits;
        }
        /// <summary>
        /// Picks the suit whose highest value is largest; the strict comparison keeps the lower
        /// suit on ties, and an empty suit counts as top 1.
        /// </summary>
        private static D.ColorPalette HighestTile(System.Collections.ArrayList suits) {
            D.ColorPalette best = null;
            for (int i = 1; i <= 4; i++) {
                System.Collections.ArrayList suit = (System.Collections.ArrayList)suits[i - 1];
                int top = 1;
                foreach (int value in suit) {
                    if (top < value) {
                        top = value;
                    }
                }
                if (best == null || best.Rank < top) {
                    best = new D.ColorPalette(i, top);
                }
            }
            return best;
        }
        private static void AddToSuits(D.Line line, ref System.Collections.ArrayList suits) {
            foreach (D.ColorPalette tile in (System.Collections.ArrayList)line) {
                ((System.Collections.ArrayList)suits[tile.Suit - 1]).Add(tile.Rank);
            }
        }
        /// <summary>
        /// Compares line.Highest(i) for each i where line.CountOf(i) is non-zero, keeps the first largest Rank,
        /// removes it from the line and returns it; null when no i qualifies.
        /// </summary>
        private static D.ColorPalette TakeHighest(ref D.Line line) {
            D.ColorPalette best = null;
            for (int i = 1; i <= 4; i++) {
                if (line.CountOf(i) != 0) {
                    D.ColorPalette candidate = line.Highest(i);
                    if (best == null || candidate.Rank > best.Rank) {
                        best = candidate;
                    }
                }
            }
            ((System.Collections.ArrayList)line).Remove(best);
            return best;
        }
        /// <summary>
        /// Returns false so a failed TryLowPlan can clear its set-aside state and produce its
        /// result in one step.
        /// </summary>
        private bool Reset() {
            SpareTile = null;
            ((System.Collections.ArrayList)Pool).Clear();
            return false;
        }
        /// <summary>
        /// With duplicate values, only the first match is removed.
        /// </summary>
        private static void RemoveFromSuits(ref System.Collections.ArrayList suits, D.ColorPalette tile) {
            ((System.Collections.ArrayList)suits[tile.Suit - 1]).Remove(tile.Rank);
        }
        /// <summary>
        /// Walks each own suit from the lowest value up, measuring it against the longer opponent
        /// holding. A card that cannot stay low goes to Pool (at most two), to held or to
        /// SpareTile; a card with no place fails the plan. On success it sets Result, removes
        /// set-aside tiles from own and tops Pool up to exactly two; on failure Reset empties Pool
        /// and SpareTile.
        /// </summary>
        private bool TryLowPlan(System.Collections.ArrayList own, System.Collections.ArrayList left, System.Collections.ArrayList right, bool withSpare) {
            bool ok = true;
            D.Line held = new D.Line();
            for (int j = 0; j < 4; j++) {
                System.Collections.ArrayList suit = (System.Collections.ArrayList)own[j];
                System.Collections.ArrayList leftSuit = (System.Collections.ArrayList)left[j];
                System.Collections.ArrayList rightSuit = (System.Collections.ArrayList)right[j];
                int leftCount = leftSuit.Count;
                int rightCount = rightSuit.Count;
                // Each card matched against an opponent card uses one cover; once covers reaches 0
                // the opponents count as out of the suit.
                int covers = Math.Max(leftCount, rightCount);
                // A value passes while it is at most limit, and each pass raises limit to value +
                // 2: 1, 3, 5 all pass, but after 1 a 4 does not.
                int limit = 1;
                foreach (int value in suit) {
                    // Read per card, so tiles pooled earlier in this suit count against later
                    // cards.
                    int pooled = ((System.Collections.ArrayList)this.Pool).Count;
                    int suitCount = suit.Count;
                    D.ColorPalette tile = new D.ColorPalette(j + 1, value);
                    if (covers > 0) {
                        if (value <= limit) {
                            limit = value + 2;
                            covers--;
                            continue;
                        }
                        // A too-high card that is not the suit's lowest is pooled while fewer than
                        // two are pooled; a third fails the plan.
                        if (suit.IndexOf(value) != 0) {
                            if (pooled < 2) {
                                ((System.Collections.ArrayList)this.Pool).Add(tile);
                                continue;
                            }
                            ok = false;
                            break;
                        }
                        // With equal opponent lengths, true when either opponent's lowest value is
                        // above this card.
                        bool led = rightCount == leftCount && ((int)rightSuit[0] > value || (int)leftSuit[0] > value);
                        if (leftCount > 0 && rightCount > 0) {
                            // Otherwise the shorter opponent's lowest must beat this card: left's
                            // when right is shorter, right's when right is longer.
                            if (led || ((int)leftSuit[0] > value && rightCount < leftCount || (int)rightSuit[0] > value && rightCount > leftCount)) {
                                if (suitCount + pooled < 4) {
                                    ((System.Collections.ArrayList)held).Add(tile);
                                    if (suitCount > 1) {
                                        // When led and the second card is 3, a value-3 tile of
                                        // this suit also goes to held and the rest of the suit is
                                        // skipped.
                                        if (led && (int)suit[1] == 3) {
                                            ((System.Collections.ArrayList)held).Add(new D.ColorPalette(tile.Suit, 3));
                                            break;
                                        }
                                    }
                                    covers--;
                                    continue;
                                }
                                // If either opponent holds a single card, the spare slot can take
                                // this tile once.
                                if (rightCount == 1 || leftCount == 1) {
                                    if (withSpare && this.SpareTile == null) {
                                        this.SpareTile = tile;
                                        covers--;
                                        continue;
                                    }
                                }
                                ok = false;
                                break;
                            }
                        }
                        // Fallback for an uncovered lowest card: pool it while suit length plus
                        // pooled stays under 3.
                        if (suitCount + pooled < 3) {
                            ((System.Collections.ArrayList)this.Pool).Add(tile);
                            continue;
                        }
                        ok = false;
                        break;
                    }
                    // Opponents are exhausted; the rest of the suit is accepted unless the last
                    // pooled tile came from this suit.
                    if (pooled <= 0 || this.Pool[pooled - 1].Suit != j + 1) {
                        break;
                    }
                    // That case allows only a two-card suit to pool this card too, while fewer
                    // than two are pooled.
                    if (pooled < 2 && suitCount == 2) {
                        ((System.Collections.ArrayList)this.Pool).Add(tile);
                        break;
                    }
                    ok = false;
                    break;
                }
                if (!ok) {
                    break;
                }
            }
            if (ok) {
                // Held tiles, spare and pool must fit 3 with withSpare, else 2; one pooled plus
                // one held with no spare makes 2, within either budget.
                if (((System.Collections.ArrayList)held).Count + (this.SpareTile == null ? 0 : 1) + ((System.Collections.ArrayList)this.Pool).Count <= (withSpare ? 3 : 2)) {
                    this.Result = TileMask.Sixteen;
                    foreach (D.ColorPalette pooledTile in (System.Collections.ArrayList)this.Pool) {
                        RemoveFromSuits(ref own, pooledTile);
                    }
                    if (withSpare && this.SpareTile == null && ((System.Collections.ArrayList)held).Count > 0) {
                        this.SpareTile = TakeHighest(ref held);
                        RemoveFromSuits(ref own, this.SpareTile);
                    }
                    // Pool is filled to two from the highest held tiles, then from the highest own
                    // value; each choice leaves own first.
                    while (((System.Collections.ArrayList)this.Pool).Count < 2) {
                        D.ColorPalette next = ((System.Collections.ArrayList)held).Count > 0 ? TakeHighest(ref held) : HighestTile(own);
                        RemoveFromSuits(ref own, next);
                        ((System.Collections.ArrayList)this.Pool).Add(next);
                    }
                    return ok;
                }
            }
            ok = this.Reset();
            return ok;
        }
        /// <summary>
        /// Counts, per suit, own cards that outrank the highest remaining merged opponent value or
        /// outlast that list, stores the sum in losers[4], and marks in flags suits of four or more
        /// cards whose length differs from the longer opponent holding and whose count exceeds 1. A
        /// trump below 4 enables the side-suit reduction; 4 means no trump.
        /// </summary>
        private bool Evaluate(System.Collections.ArrayList own, System.Collections.ArrayList left, System.Collections.ArrayList right, ref bool[] flags, ref int[] losers, int trump) {
            for (int i = 0; i < 4; i++) {
                losers[i] = 0;
                System.Collections.ArrayList suit = (System.Collections.ArrayList)own[i];
                int covers;
                System.Collections.ArrayList opposing = MergeOpponents(out covers, (System.Collections.ArrayList)left[i], (System.Collections.ArrayList)right[i]);
                int count = suit.Count;
                int coverCount = covers;
                flags[i] = count >= 4 ? count != covers : false;
                // Highest card first. Own 5, 7, 8 against merged 6, 3: 8 beats 6 and drops 3, 7
                // beats 6 and drops 6, and 5 outlasts the covers, giving 3.
                for (int idx = count; idx-- > 0;) {
                    if (covers-- > 0) {
                        int top = Highest(opposing);
                        if ((int)suit[idx] > top) {
                            ++losers[i];
                            opposing.Remove(Lowest(opposing));
                        } else {
                            opposing.Remove(top);
                        }
                    } else {
                        ++losers[i];
                    }
                }
                // With trump named, a side suit of four or more whose count equals its excess over
                // the opponents' length loses one.
                if (trump < 4 && i != trump && coverCount < count && count - coverCount == losers[i] && count >= 4) {
                    --losers[i];
                }
                flags[i] = flags[i] ? losers[i] > 1 : false;
            }
            // Zeroed first because the foreach below also reads index 4.
            losers[4] = 0;
            int total = 0;
            foreach (int value in losers) {
                total += value;
            }
            losers[4] = total;
            flags[4] = total > 5;
            // flags[4] is itself in the array, so this returns true whenever the total exceeds 5.
            foreach (bool flag in flags) {
                if (flag && flags[4]) {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// An empty list gives 9.
        /// </summary>
        private static int Lowest(System.Collections.ArrayList values) {
            int low = 9;
            foreach (int value in values) {
                if (value < low) {
                    low = value;
                }
            }
            return low;
        }
        /// <summary>
        /// An empty list gives 0.
        /// </summary>
        private static int Highest(System.Collections.ArrayList values) {
            int high = 0;
            foreach (int value in values) {
                if (value > high) {
                    high = value;
                }
            }
            return high;
        }
        /// <summary>
        /// Drops index 0, the lowest value of a sorted suit list; empty or one-item lists give an
        /// empty list.
        /// </summary>
        private static System.Collections.ArrayList Tail(System.Collections.ArrayList values) {
            System.Collections.ArrayList rest = new System.Collections.ArrayList();
            for (int i = 1; i < values.Count; i++) {
                rest.Add(values[i]);
            }
            return rest;
        }
        /// <summary>
        /// Runs one round per card of the longer opponent holding, keeping one value per round and
        /// discarding one from the other side, then returns the kept values descending. Left 1, 6
        /// and right 3: 6 is the top and 1 is under 3, so 3 is kept and 1 dropped; then only left
        /// remains and 6 is kept, giving 6, 3.
        /// </summary>
        private static System.Collections.ArrayList MergeOpponents(out int count, System.Collections.ArrayList left, System.Collections.ArrayList right) {
            count = Math.Max(left.Count, right.Count);
            System.Collections.ArrayList leftCopy = (System.Collections.ArrayList)left.Clone();
            System.Collections.ArrayList rightCopy = (System.Collections.ArrayList)right.Clone();
            System.Collections.ArrayList merged = new System.Collections.ArrayList();
            for (int k = count; k > 0; k--) {
                if (leftCopy.Count == 0) {
                    int rightOnly = Highest(rightCopy);
                    merged.Add(rightOnly);
                    rightCopy.Remove(rightOnly);
                } else if (rightCopy.Count == 0) {
                    int leftOnly = Highest(leftCopy);
                    merged.Add(leftOnly);
                    leftCopy.Remove(leftOnly);
                } else {
                    int leftTop = Highest(leftCopy);
                    int rightTop = Highest(rightCopy);
                    int top = Math.Max(leftTop, rightTop);
                    int leftLow = Lowest(leftCopy);
                    int rightLow = Lowest(rightCopy);
                    // Right's top is kept when left holds the top but can play under right's top,
                    // or when right holds the top and its lowest is above left's top.
                    if ((top == leftTop && leftLow < rightTop) || (top == rightTop && rightLow > leftTop)) {
                        merged.Add(rightTop);
                        rightCopy.Remove(rightTop);
                        leftCopy.Remove(leftLow);
                    } else {
                        merged.Add(leftTop);
                        leftCopy.Remove(leftTop);
                        rightCopy.Remove(rightLow);
                    }
                }
            }
            // Sorted ascending, then ends are swapped inward over count / 2 pairs, reversing it
            // into descending order.
            merged.Sort();
            int back = count - 1;
            int half = count >> 1;
            for (int front = 0; front < half; front++) {
                int swap = (int)merged[back];
                merged[back] = merged[front];
                merged[front] = swap;
                back--;
            }
            return merged;
        }
        /// <summary>
        /// After TryLowPlan succeeds, holds exactly two tiles.
        /// </summary>
        public D.Line Pool = new D.Line();
        /// <summary>
        /// Indexes 0 to 3 are suit options and 4 is no trump; a rejected option scores 0.
        /// </summary>
        public int[] Scores = new int[5];
        /// <summary>
        /// One entry per option in index order, the kept tiles or null, filled only when the first
        /// Evaluate passes.
        /// </summary>
        public System.Collections.ArrayList Groups = new System.Collections.ArrayList(5);
        /// <summary>
        /// With seat 0, first is built from the same hand as own. If the no-trump Evaluate fails,
        /// Scores stay 0, Groups empty and Result None.
        /// </summary>
        public HandAnalyzer(D.Line[] hands, D.Line extra, int seat, bool withSpare, bool tryLow) {
            System.Collections.ArrayList own = GroupBySuit(hands[seat], extra);
            System.Collections.ArrayList first = GroupBySuit(hands[0], new D.Line());
            System.Collections.ArrayList other = GroupBySuit(hands[seat == 1 ? 2 : 1], new D.Line());
            if (tryLow && this.TryLowPlan(own, first, other, withSpare)) {
                return;
            }
            int[] losers = new int[5];
            bool[] flags = new bool[5];
            if (!this.Evaluate(own, first, other, ref flags, ref losers, 4)) {
                return;
            }
            int[] trumpLosers = new int[5];
            for (int trump = 0; trump < 5; trump++) {
                // flags[4] is true here because Evaluate returned true, so no trump is always
                // tried.
                if (!flags[trump]) {
                    this.Scores[trump] = 0;
                    this.Groups.Add(null);
                    trumpLosers[trump] = 0;
                    continue;
                }
                D.Line kept = new D.Line();
                // Rebuilt per option because Tail and Insert below alter the lists.
                own = GroupBySuit(hands[seat], extra);
                for (int suitIndex = 0; suitIndex < 4;) {
                    System.Collections.ArrayList suit = (System.Collections.ArrayList)own[suitIndex];
                    // Every card of a suit with count 0 moves to kept, lowest first; suitIndex
                    // advances only once the suit is empty.
                    if (losers[suitIndex] == 0 && suit.Count > 0) {
                        ((System.Collections.ArrayList)kept).Add(new D.ColorPalette(suitIndex + 1, (int)suit[0]));
                        own[suitIndex] = Tail(suit);
                        continue;
                    }
                    suitIndex++;
                }
                // Above two kept tiles, the highest candidate found through kept.Highest returns to the
                // front of its suit; >= lets a later index win ties.
                while (((System.Collections.ArrayList)kept).Count > 2) {
                    D.ColorPalette highest = new D.ColorPalette(1, 1);
                    int idx = 0;
                    while (idx++ < 4) {
                        D.ColorPalette candidate = kept.Highest(idx);
                        if (candidate != null && candidate.Rank >= highest.Rank) {
                            highest = candidate;
                        }
                    }
                    ((System.Collections.ArrayList)kept).Remove(highest);
                    ((System.Collections.ArrayList)own[highest.Suit - 1]).Insert(0, highest.Rank);
                }
                int u = 0;
                while (u < 4 && ((System.Collections.ArrayList)kept).Count < 2) {
                    System.Collections.ArrayList v = (System.Collections.ArrayList)own[u];
                    // Sets aside lowest cards of non-trump suits with count 1 and at least two
                    // cards, or count 2 and at least three; with exactly 2 or 3 cards the two
                    // lowest must not be consecutive, so 4, 5 is skipped but 4, 6 gives up 4.
                    if (u != trump && ((losers[u] == 1 && ((v.Count == 2 && (int)v[0] + 1 != (int)v[1]) || v.Count > 2)) || (losers[u] == 2 && ((v.Count == 3 && (int)v[0] + 1 != (int)v[1]) || v.Count > 3)))) {
                        ((System.Collections.ArrayList)kept).Add(new D.ColorPalette(u + 1, (int)v[0]));
                        own[u] = Tail(v);
                        continue;
                    }
                    u++;
                }
                while (((System.Collections.ArrayList)kept).Count < 2) {
                    // Remaining slots come from the longest non-trump suit, earliest on ties; the
                    // start index avoids suit 0 when it is trump.
                    int longest = trump == 0 ? 1 : 0;
                    for (int x = 0; x < 4; x++) {
                        if (x != trump && ((System.Collections.ArrayList)own[longest]).Count < ((System.Collections.ArrayList)own[x]).Count) {
                            longest = x;
                        }
                    }
                    System.Collections.ArrayList longSuit = (System.Collections.ArrayList)own[longest];
                    ((System.Collections.ArrayList)kept).Add(new D.ColorPalette(longest + 1, (int)longSuit[0]));
                    own[longest] = Tail(longSuit);
                }
                bool[] nextFlags = new bool[5];
                int[] nextLosers = new int[5];
                // Rejected if re-evaluation fails or, with no trump, the total is 7 or less.
                if (!this.Evaluate(own, first, other, ref nextFlags, ref nextLosers, trump) || (trump >= 4 && nextLosers[4] <= 7)) {
                    this.Scores[trump] = 0;
                    this.Groups.Add(null);
                    trumpLosers[trump] = 0;
                    continue;
                }
                this.Groups.Add(kept);
                if (trump == 4) {
                    nextLosers[4] -= withSpare ? 2 : 3;
                    trumpLosers[trump] = 0;
                } else {
                    trumpLosers[trump] = nextLosers[trump];
                    // Takes one off once when own holds a side suit in which exactly one opponent
                    // is void and that opponent holds trump.
                    for (int ag = 0; ag < 4; ag++) {
                        if (ag != trump) {
                            System.Collections.ArrayList firstSuit = (System.Collections.ArrayList)first[ag];
                            System.Collections.ArrayList otherSuit = (System.Collections.ArrayList)other[ag];
                            if (((System.Collections.ArrayList)own[ag]).Count != 0) {
                                if ((firstSuit.Count != 0 && otherSuit.Count == 0 && ((System.Collections.ArrayList)other[trump]).Count != 0) || (firstSuit.Count == 0 && otherSuit.Count != 0 && ((System.Collections.ArrayList)first[trump]).Count != 0)) {
                                    --nextLosers[4];
                                    break;
                                }
                            }
                        }
                    }
                    int trumpCount = ((System.Collections.ArrayList)own[trump]).Count;
                    // own[trump] is ascending, so the last value is the highest trump; below 8
                    // counts as low.
                    bool lowTrump = (int)((System.Collections.ArrayList)own[trump])[trumpCount - 1] < 8;
                    // One more reduction for totals above 8 with under six trumps or low trumps,
                    // or above 6 with under five or low trumps.
                    if ((nextLosers[4] > 8 && (trumpCount < 6 || lowTrump)) || (nextLosers[4] > 6 && (trumpCount < 5 || lowTrump))) {
                        nextLosers[4]--;
                    }
                }
                this.Scores[trump] = nextLosers[4];
            }
            // A suit replaces the current best on a higher score, or an equal score with a larger
            // trump-suit count. Scores 0, 7, 0, 7, 6 with counts 5 for suit 1 and 4 for suit 3
            // pick suit 1: BestScore 7, BestSeat 2.
            int best = 4;
            for (int am = 3; am >= 0; am--) {
                if ((this.Scores[am] > this.Scores[best]) || (this.Scores[am] == this.Scores[best] && trumpLosers[am] > trumpLosers[best])) {
                    best = am;
                }
            }
            if (this.Scores[best] > 5) {
                BestScore = this.Scores[best];
                this.Result = Ring.TileForIndex(BestScore - 6);
                BestSeat = best == 4 ? 0 : best + 1;
            }
        }
        /// <summary>
        /// Sums hand.Strength per hand into totals, with carry reset to 0 for each hand, so hands holds at
        /// most three entries. With first, seat is compared to hands[0] only, else to the larger of
        /// hands[0] and the other seat; equal totals return false.
        /// </summary>
        public static bool IsLeadingSeat(D.Line[] hands, int seat, bool first) {
            int[] totals = new int[3];
            int rival = seat == 1 ? 2 : 1;
            int index = 0;
            foreach (D.Line hand in hands) {
                totals[index] = 0;
                int carry = 0;
                int suit = 0;
                // The post-increment test calls W with 1, 2, 3 and 4.
                while (suit++ < 4) {
                    totals[index] += hand.Strength(suit, ref carry);
                }
                index++;
            }
            rival = first ? totals[0] : Math.Max(totals[0], totals[rival]);
            return totals[seat] > rival;
        }
    }
}
