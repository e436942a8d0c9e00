namespace torneTec.Common.Types.TreeView
{
    /// <summary>Defines where a <see cref="TreeViewItem"/> has been hit.</summary>
    public enum TreeViewHitTestLocations
    {
        /// <summary>No item has been hit.</summary>
        None,

        /// <summary>The expander glyph of an item that has children.</summary>
        PlusMinus,

        /// <summary>The item itself.</summary>
        Item
    }
}
