/*
 * Keeps one TileMask per seat in a ring whose order starts at start and wraps after count seats.
 * Callers address seats by position; Order converts a slot index to a position, and SlotOf
 * converts back. The static helpers map a level index to its tile and a tile to its numeric level.
 */
using System;
using System.Collections;
using D;
namespace Game
{
    /// <summary>
    /// Seat positions are 0 to count - 1; slots are the same seats reordered to begin at start.
    /// </summary>
    public class Ring
    {
        /// <summary>
        /// First position in the order, which owns slot 0.
        /// </summary>
        private int start;
        private int count;

        /// <summary>
        /// Maps the five level indices to tiles. Any other index gives None, so callers outside 0
        /// to 4 receive None.
        /// </summary>
        public static TileMask TileForIndex(int index)
        {
            TileMask result = TileMask.None;
            switch (index)
            {
            case 0:
                result = TileMask.Two;
                break;
            case 1:
                result = TileMask.Four;
                break;
            case 2:
                result = TileMask.Eight;
                break;
            case 3:
                result = TileMask.ThirtyTwo;
                break;
            case 4:
                result = TileMask.OneTwentyEight;
                break;
            }
            return result;
        }

        /// <summary>
        /// Filled with one None per seat by the constructor, so BlankCount equals count until tiles
        /// are set.
        /// </summary>
        private ArrayList slots = new ArrayList();

        public Ring(int start, int count)
        {
            int remaining = count;
            while (remaining-- != 0)
            {
                slots.Add(TileMask.None);
            }
            this.start = start;
            this.count = count;
        }

        /// <summary>
        /// Returns the position of the highest tile by enum value. On a tie the earliest slot wins,
        /// because the comparison is strict and IndexOf finds the first match.
        /// </summary>
        public int PeakPosition
        {
            get
            {
                TileMask peak = (TileMask)slots[0];
                foreach (TileMask item in slots)
                {
                    if (peak < item)
                    {
                        peak = item;
                    }
                }
                return PositionAt(slots.IndexOf(peak));
            }
        }

        private int PositionAt(int slot)
        {
            ArrayList order = Order();
            return (int)order[slot];
        }

        /// <summary>
        /// Lists positions from start and wraps to 0 on reaching count. For example, start 2 and
        /// count 4 give 2, 3, 0, 1.
        /// </summary>
        private ArrayList Order()
        {
            ArrayList order = new ArrayList();
            int position = start;
            int step = 0;
            while (step < count)
            {
                // The wrap is checked before adding, so count itself is never listed.
                if (position == count)
                {
                    position = 0;
                }
                order.Add(position);
                step++;
                position++;
            }
            return order;
        }

        /// <summary>
        /// Inverse of PositionAt. With start 2 and count 4, position 0 maps to slot 2.
        /// </summary>
        private int SlotOf(int position)
        {
            ArrayList order = Order();
            return order.IndexOf(position);
        }

        public void SetSlot(int position, TileMask tile)
        {
            slots[SlotOf(position)] = tile;
        }

        public int BlankCount => CountOf(TileMask.None);

        public TileMask GetSlot(int position)
        {
            return (TileMask)slots[SlotOf(position)];
        }

        /// <summary>
        /// False only when exactly count - 1 seats hold One. Any other mix, including all seats
        /// holding One, reads as true.
        /// </summary>
        public bool IsMixed => !(CountOf(TileMask.One) == count - 1);

        private int CountOf(TileMask tile)
        {
            int total = 0;
            foreach (TileMask item in slots)
            {
                if (item == tile)
                {
                    total++;
                }
            }
            return total;
        }

        /// <summary>
        /// Gives TileForIndex's tiles levels 6 to 10, so Weight(TileForIndex(i)) is i + 6 for i
        /// from 0 to 4. Any other tile gives 0.
        /// </summary>
        public static int Weight(TileMask tile)
        {
            int result = 0;
            switch (tile)
            {
            case TileMask.Two:
                result = 6;
                break;
            case TileMask.Four:
                result = 7;
                break;
            case TileMask.Eight:
                result = 8;
                break;
            case TileMask.ThirtyTwo:
                result = 9;
                break;
            case TileMask.OneTwentyEight:
                result = 10;
                break;
            }
            return result;
        }
    }
}
