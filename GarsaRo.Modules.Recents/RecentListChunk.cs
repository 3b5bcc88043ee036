/*
 * Splits a sequence lazily into lists of up to size items, in source order, using one shared
 * enumerator. For example, seven items with size 3 give [1,2,3], [4,5,6], [7].
 */
using System;
using System.Collections.Generic;

namespace GarsaRo.Modules.Recents
{
    static class RecentListChunk
    {
        public static IEnumerable<IEnumerable<T>> Chunk<T>(this IEnumerable<T> source, int size)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            if (size < 1)
            {
                throw new ArgumentOutOfRangeException("size");
            }

            using (var iter = source.GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var chunk = new List<T> { iter.Current };

                    // Starts at 1 because the outer MoveNext already supplied the chunk's first
                    // item. A failed MoveNext ends the last, shorter chunk.
                    for (int a = 1; a < size && iter.MoveNext(); a++)
                    {
                        chunk.Add(iter.Current);
                    }

                    yield return chunk;
                }
            }
        }
    }
}
