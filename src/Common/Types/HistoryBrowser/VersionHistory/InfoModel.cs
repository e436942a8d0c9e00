using System;
using torneTec.Common.Versioning;

namespace torneTec.Common.Types.HistoryBrowser.VersionHistory
{
    /// <summary>
    /// The data of one version shown in the version history, and its links to the versions around it.
    /// </summary>
    public class InfoModel
    {
        /// <summary>
        /// Gets or sets the name of the item.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the text of the version.
        /// </summary>
        public string VersionText { get; set; }

        /// <summary>
        /// Gets or sets the description of the item.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the name of the user who created the version.
        /// </summary>
        public string CreatedBy { get; set; }

        /// <summary>
        /// Gets or sets the time the version was created.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// Gets or sets the name of the user who last changed the version.
        /// </summary>
        public string ChangedBy { get; set; }

        /// <summary>
        /// Gets or sets the time the version was last changed.
        /// </summary>
        public DateTime ChangedDate { get; set; }

        /// <summary>
        /// Gets or sets the name of the item's type.
        /// </summary>
        public string ItemTypeName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this is the version the history was opened for.
        /// </summary>
        public bool IsInitialSelected { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the version is locked.
        /// </summary>
        public bool IsLocked { get; set; }

        /// <summary>
        /// Gets or sets the status of the version.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the version this data was read from.
        /// </summary>
        public IVersionedItem Origin { get; set; }

        /// <summary>
        /// Gets or sets the comment of the version.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Gets or sets the next version on the same line.
        /// </summary>
        public InfoModel Successor { get; set; }

        /// <summary>
        /// Gets or sets the previous version on the same line.
        /// </summary>
        public InfoModel Antecessor { get; set; }

        /// <summary>
        /// Gets or sets the version a branch was made from; set on the first version of the branch.
        /// </summary>
        public InfoModel Ancestor { get; set; }

        /// <summary>
        /// Gets or sets the first version of the branch this version lies on, or null on the main line.
        /// </summary>
        public InfoModel Branch { get; set; }
    }
}
