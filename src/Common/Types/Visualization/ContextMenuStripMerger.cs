/*
 * Builds combined context menus by moving items out of existing menus into a new ContextMenuStrip
 * or into a menu item's drop-down. A ToolStripItem has only one owner, so each Insert takes the
 * item out of its source menu and leaves that menu empty. A null source menu is treated as empty,
 * and in Merge and MergeReversed it also turns off the separator.
 */
using System.Windows.Forms;

namespace torneTec.Common.Types.Visualization
{
    public class ContextMenuStripMerger
    {
        /// <summary>
        /// Produces menu1's items, an optional separator, then menu2's items, each group in its
        /// original order. For example, menu1 [A,B] and menu2 [X,Y] give [A,B,sep,X,Y]. Walking
        /// each source from the end while inserting at index 0 keeps the order. Removing index i
        /// from the source leaves the lower indexes unchanged.
        /// </summary>
        public static ContextMenuStrip Merge(ContextMenuStrip menu1, ContextMenuStrip menu2, bool addSeparator)
        {
            var res = new ContextMenuStrip();
            if (menu1 == null)
            {
                menu1 = new ContextMenuStrip();
                addSeparator = false;
            }
            if (menu2 == null)
            {
                menu2 = new ContextMenuStrip();
                addSeparator = false;
            }
            for (var i = menu2.Items.Count - 1; i >= 0; i--)
            {
                res.Items.Insert(0, menu2.Items[i]);
            }
            // At this point res holds only what menu2 gave, so the separator is added only when
            // menu2 had items.
            if (addSeparator && res.Items.Count > 0)
            {
                // Add separator
                res.Items.Insert(0, new ToolStripSeparator());
            }
            for (var i = menu1.Items.Count - 1; i >= 0; i--)
            {
                res.Items.Insert(0, menu1.Items[i]);
            }

            return res;
        }

        /// <summary>
        /// Works like Merge, except that menu2's items come out reversed. For example, menu1 [A,B]
        /// and menu2 [X,Y,Z] give [A,B,sep,Z,Y,X].
        /// </summary>
        public static ContextMenuStrip MergeReversed(ContextMenuStrip menu1, ContextMenuStrip menu2, bool addSeparator)
        {
            var res = new ContextMenuStrip();
            if (menu1 == null)
            {
                menu1 = new ContextMenuStrip();
                addSeparator = false;
            }
            if (menu2 == null)
            {
                menu2 = new ContextMenuStrip();
                addSeparator = false;
            }
            // This loop ends because each Insert takes the front item out of menu2. Putting that
            // item at index 0 of res places it ahead of the ones moved before it.
            while (menu2.Items.Count > 0)
            {
                res.Items.Insert(0, menu2.Items[0]);
            }

            if (addSeparator && res.Items.Count > 0)
            {
                // Add separator
                res.Items.Insert(0, new ToolStripSeparator());
            }
            for (var i = menu1.Items.Count - 1; i >= 0; i--)
            {
                res.Items.Insert(0, menu1.Items[i]);
            }

            return res;
        }

        /// <summary>
        /// Appends menuToMerge's items after menuItem's existing drop-down items, then adds a
        /// trailing separator if any items were moved. Does nothing if either argument is null.
        /// </summary>
        public static void MergeDropDownItems(ToolStripMenuItem menuItem, ContextMenuStrip menuToMerge, bool addSeparator)
        {
            if (menuItem != null && menuToMerge != null)
            {
                if (menuToMerge.Items.Count == 0)
                {
                    addSeparator = false;
                }
                // Always reads index 0, because Insert moves the item out of menuToMerge.
                while (menuToMerge.Items.Count > 0)
                {
                    menuItem.DropDownItems.Insert(menuItem.DropDownItems.Count, menuToMerge.Items[0]);
                }
                if (addSeparator)
                {
                    menuItem.DropDownItems.Add(new ToolStripSeparator());
                }
            }
        }
    }
}
