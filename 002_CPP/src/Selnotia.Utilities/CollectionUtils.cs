using System.Collections;

namespace Selnotia.Utilities
{
    public static class CollectionUtils
    {
        /// <summary>
        /// Checks whether a list is null or holds no item
        /// </summary>
        public static bool IsNullOrEmptyIList(IList list)
        {
            return list == null || list.Count == 0;
        }
    }
}
