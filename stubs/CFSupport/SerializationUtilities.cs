// Stand-in for SerializationUtilities of the maker's CFSupport library (Compact Framework
// support, where collections come as plain enumerables): helpers for writing settings.
using System.Collections;

namespace Garvelix.CFSupport
{
    public static class SerializationUtilities
    {
        /// <summary>
        /// The number of items an enumerable yields.
        /// </summary>
        public static int GetEnumCount(IEnumerable items)
        {
            int count = 0;
            foreach (object item in items)
                count++;
            return count;
        }
    }
}
