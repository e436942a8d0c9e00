using System;
using System.Collections.Generic;

namespace torneTec.Common.Versioning
{
    /// <summary>
    /// An item that exists in versions: one version of it, with its data and the versions made from it.
    /// </summary>
    public interface IVersionedItem
    {
        /// <summary>
        /// Gets the name shown for the item.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the text of this version, e.g. "1.2".
        /// </summary>
        string VersionString { get; }

        /// <summary>
        /// Gets the description of the item.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the name shown for the user who created this version.
        /// </summary>
        string CreatedByDisplayName { get; }

        /// <summary>
        /// Gets the time this version was created.
        /// </summary>
        DateTime CreationTime { get; }

        /// <summary>
        /// Gets the name shown for the user who last changed this version.
        /// </summary>
        string ModifiedByDisplayName { get; }

        /// <summary>
        /// Gets the time this version was last changed.
        /// </summary>
        DateTime ModificationTime { get; }

        /// <summary>
        /// Gets the name of the item's type.
        /// </summary>
        string ItemTypeName { get; }

        /// <summary>
        /// Gets a value indicating whether this version is locked.
        /// </summary>
        bool IsLocked { get; }

        /// <summary>
        /// Gets the status of this version.
        /// </summary>
        string Status { get; }

        /// <summary>
        /// Gets the comment given to this version.
        /// </summary>
        string Comment { get; }

        /// <summary>
        /// Gets the versions made from this one: the first continues its line, any further ones start branches.
        /// </summary>
        IEnumerable<IVersionedItem> NextVersions { get; }
    }
}
