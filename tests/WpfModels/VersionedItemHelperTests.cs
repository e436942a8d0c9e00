/*
 * Checks that VersionedItemHelper.GetAllVersions returns a starting item plus every version
 * reachable through NextVersions, each listed once. The test builds a small graph with a
 * predecessor, a branch, two paths into one node and a link back to the start, then compares the
 * result in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Helper;
using torneTec.Common.Versioning;
using Xunit;

namespace torneTec.Tests.WpfModels
{
    public class VersionedItemHelperTests
    {
        /// <summary>
        /// Only DisplayName and the Next links carry data in this test; the other members keep
        /// their defaults.
        /// </summary>
        private class Version : IVersionedItem
        {
            public Version(string name)
            {
                DisplayName = name;
            }

            public string DisplayName { get; private set; }

            public string VersionString { get; set; }

            public string Description { get; set; }

            public string CreatedByDisplayName { get; set; }

            public DateTime CreationTime { get; set; }

            public string ModifiedByDisplayName { get; set; }

            public DateTime ModificationTime { get; set; }

            public string ItemTypeName { get; set; }

            public bool IsLocked { get; set; }

            public string Status { get; set; }

            public string Comment { get; set; }

            /// <summary>
            /// Next is a mutable list for wiring links, exposed through the interface as
            /// NextVersions.
            /// </summary>
            public List<IVersionedItem> Next { get; } = new List<IVersionedItem>();

            public IEnumerable<IVersionedItem> NextVersions
            {
                get { return Next; }
            }
        }

        [Fact]
        public void GetAllVersionsListsTheItemAndEveryReachableVersionOnce()
        {
            Version older = new Version("older");
            Version start = new Version("start");
            Version main = new Version("main");
            Version branch = new Version("branch");
            Version shared = new Version("shared");
            // older links to start but cannot be reached from start, so it must be left out.
            older.Next.Add(start);
            start.Next.AddRange(new[] { main, branch });
            main.Next.Add(shared);
            // shared is reachable by two paths and branch loops back to start, yet each should
            // appear once.
            branch.Next.AddRange(new IVersionedItem[] { shared, start });

            IVersionedItem[] versions = VersionedItemHelper.GetAllVersions(start).ToArray();

            // Assert.Equal compares element by element in order, using reference equality here
            // since Version does not override Equals.
            Assert.Equal(new IVersionedItem[] { start, main, branch, shared }, versions);
        }
    }
}
