namespace torneTec.Common.Types.DataGridTreeView
{
    /// <summary>
    /// How the check boxes of a <see cref="DataGridTreeView"/> depend on each other.
    /// </summary>
    public enum DataGridTreeViewCheckMode
    {
        /// <summary>Every node is checked on its own.</summary>
        FreeSelection,
        /// <summary>Each parent node decides through its <see cref="DataGridTreeViewNodeCustomCheckMode"/>.</summary>
        NodeCustomSelection,
        /// <summary>Only one node of the whole tree is checked.</summary>
        TreeSingleSelection
    }
}
