namespace torneTec.Common.Types.DataGridTreeView
{
    /// <summary>
    /// How the check boxes of a node's child nodes depend on each other.
    /// </summary>
    public enum DataGridTreeViewNodeCustomCheckMode
    {
        /// <summary>Every child node is checked on its own.</summary>
        FreeSelection,
        /// <summary>Only one child node is checked.</summary>
        NodeSingleSelection
    }
}
