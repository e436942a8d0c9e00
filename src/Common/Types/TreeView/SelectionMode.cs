namespace torneTec.Common.Types.TreeView
{
    /// <summary>Defines which items a range selection of a <see cref="TreeView"/> takes in.</summary>
    public enum SelectionMode
    {
        /// <summary>Only the items shown between the two ends of the range.</summary>
        OnlyVisible,

        /// <summary>All items between the two ends of the range, those of collapsed parents included.</summary>
        All,

        /// <summary>Only the shown items between the two ends of the range that are on the indent level of its start.</summary>
        OnlySameIndentLevel
    }
}
