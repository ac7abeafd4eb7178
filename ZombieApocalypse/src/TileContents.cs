/*
 * Holds the objects on one tile along with an index field, and provides a comparer that orders
 * tile objects by ascending Id for sorting.
 */
using System.Collections.Generic;

namespace ZombieApocalypse
{
    public class TileContents
    {
        public List<TileObject> Objects = new List<TileObject>();
        public int NextFreeIndex = -1;
    }

    class TileObjectsSorter : IComparer<TileObject>
    {
        public static TileObjectsSorter Instance = new TileObjectsSorter();

        int IComparer<TileObject>.Compare(TileObject a, TileObject b)
        {
            if (a.Id > b.Id)
            {
                return 1;
            }
            else if (a.Id < b.Id)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Sorts by Id, then compacts in place: an element is kept unless it is the same reference
        /// as the one kept just before it, and the leftover tail is removed. For example, [A, A, B]
        /// keeps A and B and removes one slot.
        /// </summary>
        public static void RemoveDuplicates(List<TileObject> list)
        {
            list.Sort(Instance);
            TileObject last = null;
            int i = 0;
            for (int j = 0; j < list.Count; j++)
            {
                TileObject o = list[j];
                if ((object)o != (object)last)
                {
                    last = o;
                    list[i] = o;
                    i++;
                }
            }
            list.RemoveRange(i, list.Count - i);
        }
    }
}
