namespace torneTec.Common.Types.TreeView
{
    public class TreeViewHitTestInfo
    {
        /// <summary>Returns an empty <see cref="TreeViewHitTestInfo"/> object.</summary>
        public static TreeViewHitTestInfo None = new TreeViewHitTestInfo(null, TreeViewHitTestLocations.None);

        /// <summary>Constructor.</summary>
        internal TreeViewHitTestInfo()
        {
        }

        /// <summary>Constructor.</summary>
        internal TreeViewHitTestInfo(TreeViewItem item, TreeViewHitTestLocations location)
        {
            this.HitItem = item;
            this.Location = location;
        }

        /// <summary>Gets the item that has been hit.</summary>
        public TreeViewItem HitItem { get; private set; }

        /// <summary>Gets the location type that has been hit.</summary>
        public TreeViewHitTestLocations Location { get; private set; }
    }
}
