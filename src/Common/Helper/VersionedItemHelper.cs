using System.Collections.Generic;
using torneTec.Common.Versioning;

namespace torneTec.Common.Helper
{
    /// <summary>
    /// Helpers for versioned items.
    /// </summary>
    public static class VersionedItemHelper
    {
        /// <summary>
        /// Gets the item and every version reachable from it through NextVersions, each once, in
        /// breadth-first order with the item first.
        /// </summary>
        /// <param name="item">The version to start from.</param>
        /// <returns>The versions found.</returns>
        public static IEnumerable<IVersionedItem> GetAllVersions(IVersionedItem item)
        {
            List<IVersionedItem> versions = new List<IVersionedItem>();
            HashSet<IVersionedItem> seen = new HashSet<IVersionedItem> { item };
            Queue<IVersionedItem> pending = new Queue<IVersionedItem>();
            pending.Enqueue(item);
            while (pending.Count > 0)
            {
                IVersionedItem version = pending.Dequeue();
                versions.Add(version);
                foreach (IVersionedItem next in version.NextVersions)
                {
                    if (seen.Add(next))
                    {
                        pending.Enqueue(next);
                    }
                }
            }

            return versions;
        }
    }
}
