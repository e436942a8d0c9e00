/*
 * Exposes a custom tree control and its items to UI Automation clients through raw element
 * providers. TreeViewUIAProvider is the fragment root tied to the control's window handle. It
 * answers hit tests, focus and selection queries, and leads to the first and last top-level items.
 * Each TreeViewItemUIAProvider wraps one item, navigates to its parent, children and siblings
 * through their UIAProvider properties, and reports selection and screen bounds. Calls that touch
 * the control from another thread are passed through Invoke to the control's thread before they do
 * their work.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Provider;

namespace torneTec.Common.Types.Visualization.TreeView
{
    /// <summary>
    /// Holds the integer ids that GetPatternProvider and GetPropertyValue compare against their
    /// arguments, plus the control type ids they return, named after the pattern, property or
    /// control type each one matches.
    /// </summary>
    internal static class UIAutomationIds
    {
        public const int SelectionPatternId = 10001;
        public const int SelectionItemPatternId = 10010;

        public const int ControlTypePropertyId = 30003;
        public const int LocalizedControlTypePropertyId = 30004;
        public const int NamePropertyId = 30005;
        public const int IsKeyboardFocusablePropertyId = 30009;
        public const int IsEnabledPropertyId = 30010;
        public const int IsControlElementPropertyId = 30016;
        public const int IsContentElementPropertyId = 30017;

        public const int TreeControlTypeId = 50023;
        public const int TreeItemControlTypeId = 50024;
    }

    /// <summary>
    /// Provider for a single tree item, reached from the tree's root provider by navigation. It
    /// acts as a selection item for itself and as a selection container for its descendants.
    /// </summary>
    internal class TreeViewItemUIAProvider : IRawElementProviderFragment, IRawElementProviderSimple, ISelectionProvider, ISelectionItemProvider
    {
        /// <summary>
        /// Shared by all item providers: each new provider takes the current value and then
        /// increments it. That value becomes the second term of its runtime id.
        /// </summary>
        private static int itemCount = 0;
        private readonly int id;
        private readonly torneTec.Common.Types.TreeView.TreeViewItem treeViewItem;

        public TreeViewItemUIAProvider(torneTec.Common.Types.TreeView.TreeViewItem treeViewItem)
        {
            this.treeViewItem = treeViewItem;
            id = itemCount++;
        }

        public Rect BoundingRectangle
        {
            get { return this.GetBoundingRectangle(); }
        }

        public IRawElementProviderFragmentRoot FragmentRoot
        {
            get
            {
                // Can be null
                return this.treeViewItem.OwningTree?.UIAProvider;
            }
        }

        public IRawElementProviderSimple[] GetEmbeddedFragmentRoots()
        {
            return null;
        }

        /// <summary>
        /// Returns this object for both selection patterns, so the same instance answers item
        /// selection calls and queries about its children's selection.
        /// </summary>
        public object GetPatternProvider(int patternId)
        {
            if (patternId == UIAutomationIds.SelectionPatternId
                || patternId == UIAutomationIds.SelectionItemPatternId)
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns null for any property not listed, so UI Automation does not get that property
        /// from this provider. Name is read from the item each time it is queried, so renames show
        /// up at once.
        /// </summary>
        public object GetPropertyValue(int propertyId)
        {
            switch (propertyId)
            {
                case UIAutomationIds.ControlTypePropertyId:
                    return UIAutomationIds.TreeItemControlTypeId;
                case UIAutomationIds.LocalizedControlTypePropertyId:
                    return "TreeItem";
                case UIAutomationIds.NamePropertyId:
                    return this.treeViewItem.Name;
                case UIAutomationIds.IsKeyboardFocusablePropertyId:
                case UIAutomationIds.IsEnabledPropertyId:
                    return true;
                case UIAutomationIds.IsControlElementPropertyId:
                case UIAutomationIds.IsContentElementPropertyId:
                    return true;
                default:
                    return null;
            }
        }

        public int[] GetRuntimeId()
        {
            // Uniquenes ensured by a combination of terms
            return new int[] { 3, id };
        }

        public IRawElementProviderSimple HostRawElementProvider
        {
            get { return null; }
        }

        /// <summary>
        /// For a top-level item Parent is null, so Parent navigation falls back to the tree's root
        /// provider. Directions not listed return null.
        /// </summary>
        public IRawElementProviderFragment Navigate(NavigateDirection direction)
        {
            switch (direction)
            {
                case NavigateDirection.Parent:
                    // Can be null
                    return (IRawElementProviderFragment)this.treeViewItem.Parent?.UIAProvider ?? this.treeViewItem.OwningTree?.UIAProvider;
                case NavigateDirection.FirstChild:
                    // Can be null
                    return this.treeViewItem.Items.FirstOrDefault()?.UIAProvider;
                case NavigateDirection.LastChild:
                    // Can be null
                    return this.treeViewItem.Items.LastOrDefault()?.UIAProvider;
                case NavigateDirection.NextSibling:
                    // Can be null
                    return this.treeViewItem.NextSibling?.UIAProvider;
                case NavigateDirection.PreviousSibling:
                    // Can be null
                    return this.treeViewItem.PrevSibling?.UIAProvider;
            }
            return null;
        }

        public ProviderOptions ProviderOptions
        {
            get { return ProviderOptions.ServerSideProvider; }
        }

        public void SetFocus()
        {
            this.treeViewItem.Focused = true;
        }

        /// <summary>
        /// Returns the selected direct children first, then each child's own selection found the
        /// same way, recursively. For example, children A (selected, with selected child A1) and B
        /// (selected) give [A, B, A1].
        /// </summary>
        public IRawElementProviderSimple[] GetSelection()
        {
            var selection = this.treeViewItem.Items.Where(item => item.IsSelected).Select(item => (IRawElementProviderSimple)item.UIAProvider);
            var childsSelection = this.treeViewItem.Items.SelectMany(item => item.UIAProvider.GetSelection());

            return Enumerable.Concat(selection, childsSelection).ToArray();
        }

        public bool CanSelectMultiple
        {
            get
            {
                return true;
            }
        }

        public bool IsSelectionRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// When called off the control's thread, the method re-runs itself through Invoke, which
        /// waits for it to finish, and then returns. With no owning tree it runs on the caller's
        /// thread. AddToSelection and RemoveFromSelection follow the same pattern.
        /// </summary>
        public void Select()
        {
            if (this.treeViewItem.OwningTree?.InvokeRequired == true)
            {
                this.treeViewItem.OwningTree.Invoke(new Action(Select));
                return;
            }

            this.treeViewItem.Select();
        }

        public void AddToSelection()
        {
            if (this.treeViewItem.OwningTree?.InvokeRequired == true)
            {
                this.treeViewItem.OwningTree.Invoke(new Action(AddToSelection));
                return;
            }

            this.treeViewItem.AddToSelection();
        }

        public void RemoveFromSelection()
        {
            if (this.treeViewItem.OwningTree?.InvokeRequired == true)
            {
                this.treeViewItem.OwningTree.Invoke(new Action(RemoveFromSelection));
                return;
            }

            this.treeViewItem.Deselect();
        }

        public bool IsSelected
        {
            get
            {
                return this.treeViewItem.IsSelected;
            }
        }

        /// <summary>
        /// A top-level item reports the tree's root provider as its container, matching Parent
        /// navigation.
        /// </summary>
        public IRawElementProviderSimple SelectionContainer
        {
            get
            {
                // Can be null
                IRawElementProviderSimple parentProvider = this.treeViewItem.Parent?.UIAProvider;
                return parentProvider ?? this.treeViewItem.OwningTree?.UIAProvider;
            }
        }

        /// <summary>
        /// Converts the item's Bounds, which are in the tree's client coordinates, to screen
        /// coordinates. For example, Bounds (10,20,100,16) in a tree whose client origin is at
        /// screen (300,400) give Rect(310,420,100,16). Off the control's thread, it re-runs through
        /// Invoke and unboxes the result.
        /// </summary>
        private Rect GetBoundingRectangle()
        {
            if (this.treeViewItem.OwningTree?.InvokeRequired == true)
            {
                return (Rect)this.treeViewItem.OwningTree.Invoke(new Func<Rect>(this.GetBoundingRectangle));
            }
            else
            {
                var locationAndSize = this.treeViewItem.Bounds;
                // With no owning tree the location becomes (0,0), so only the width and height
                // reflect the item.
                var pointToScreen = this.treeViewItem.OwningTree?.PointToScreen(locationAndSize.Location) ?? System.Drawing.Point.Empty;

                return new Rect(pointToScreen.X, pointToScreen.Y, locationAndSize.Width, locationAndSize.Height);
            }
        }
    }

    /// <summary>
    /// Root provider for the whole tree. It is tied to the control's window, answers hit tests and
    /// focus queries, and reports the selection of the entire tree.
    /// </summary>
    internal class TreeViewUIAProvider : IRawElementProviderFragmentRoot, IRawElementProviderFragment, IRawElementProviderSimple, ISelectionProvider
    {
        private readonly torneTec.Common.Types.TreeView.TreeView treeView;

        public TreeViewUIAProvider(torneTec.Common.Types.TreeView.TreeView treeView)
        {
            this.treeView = treeView;
        }

        public Rect BoundingRectangle
        {
            get
            {
                // Returns an empty rectangle instead of measuring; the window itself is reported
                // through HostRawElementProvider.
                return Rect.Empty;
            }
        }

        /// <summary>
        /// Takes screen coordinates as doubles and truncates them to ints. The result is the hit
        /// item's provider, or this root if the point lies inside the control's client area but on
        /// no item, or otherwise null.
        /// </summary>
        public IRawElementProviderFragment ElementProviderFromPoint(double x, double y)
        {
            IRawElementProviderFragment elementProviderFromPoint;
            if (this.treeView?.InvokeRequired == true)
            {
                // Invoke hands x and y to the re-run call on the control's thread. That call's
                // result, fallback included, comes back as an object and is cast with as.
                elementProviderFromPoint = this.treeView.Invoke(new Func<double, double, IRawElementProviderFragment>(this.ElementProviderFromPoint), x, y) as IRawElementProviderFragment;
            }
            else
            {
                var point = this.treeView.PointToClient(new System.Drawing.Point((int)x, (int)y));
                // Any null step in the hit test, whether no hit result or no item, leaves the
                // result null so the area check below runs.
                elementProviderFromPoint = this.treeView.HitTest(point.X, point.Y)?.HitItem?.UIAProvider;
            }

            if (elementProviderFromPoint != null)
            {
                return elementProviderFromPoint;
            }
            else
            {
                // The client rectangle is converted to screen coordinates before the containment
                // test. For example, a 200x100 client area at screen (300,400) contains (350,450)
                // but not (550,450).
                if (this.treeView.RectangleToScreen(this.treeView.ClientRectangle).Contains((int)x, (int)y))
                {
                    return this;
                }
            }

            return null;
        }

        public IRawElementProviderFragmentRoot FragmentRoot
        {
            get
            {
                return this;
            }
        }

        public IRawElementProviderSimple[] GetEmbeddedFragmentRoots()
        {
            return null;
        }

        /// <summary>
        /// Returns null while the control itself lacks focus, even if it has a focused item.
        /// </summary>
        public IRawElementProviderFragment GetFocus()
        {
            if (!this.treeView.Focused)
            {
                return null;
            }

            IRawElementProviderFragment focusedItemProvider = this.treeView.FocusedItem?.UIAProvider;
            // When the tree has focus but no item is focused, the tree's own provider is returned.
            return focusedItemProvider ?? this.treeView.UIAProvider;
        }

        /// <summary>
        /// Wraps the control's window handle in a host provider from AutomationInteropProvider.
        /// Returns null while the handle is zero.
        /// </summary>
        private IRawElementProviderSimple GetHostRawElementProviderFromHWnd()
        {
            var windowHandle = GetWindowHandle();
            if (windowHandle != IntPtr.Zero)
            {
                return System.Windows.Automation.Provider.AutomationInteropProvider.HostProviderFromHandle(windowHandle);
            }
            return null;
        }

        public object GetPatternProvider(int patternId)
        {
            if (patternId == UIAutomationIds.SelectionPatternId)
            {
                return this;
            }
            else
            {
                return null;
            }
        }

        public object GetPropertyValue(int propertyId)
        {
            switch (propertyId)
            {
                case UIAutomationIds.ControlTypePropertyId:
                    return UIAutomationIds.TreeControlTypeId;
                case UIAutomationIds.LocalizedControlTypePropertyId:
                    return "Tree";
                case UIAutomationIds.NamePropertyId:
                    return this.treeView.Name;
                case UIAutomationIds.IsKeyboardFocusablePropertyId:
                case UIAutomationIds.IsEnabledPropertyId:
                    return true;
                case UIAutomationIds.IsControlElementPropertyId:
                case UIAutomationIds.IsContentElementPropertyId:
                    return true;
                default:
                    return null;
            }
        }

        public int[] GetRuntimeId()
        {
            // Null because we are the rood provider
            return null;
        }

        public IRawElementProviderSimple HostRawElementProvider
        {
            get
            {
                return GetHostRawElementProviderFromHWnd();
            }
        }

        /// <summary>
        /// Only first-child and last-child navigation are answered, using the top-level items.
        /// Parent and sibling directions return null.
        /// </summary>
        public IRawElementProviderFragment Navigate(NavigateDirection direction)
        {
            switch (direction)
            {
                case NavigateDirection.FirstChild:
                    return this.treeView.Items.FirstOrDefault()?.UIAProvider;
                case NavigateDirection.LastChild:
                    return this.treeView.Items.LastOrDefault()?.UIAProvider;
            }
            return null;
        }

        public ProviderOptions ProviderOptions
        {
            get { return ProviderOptions.ServerSideProvider; }
        }

        public void SetFocus()
        {
            this.treeView.Focus();
        }

        /// <summary>
        /// The selection is taken from the control as a whole rather than walked item by item, and
        /// it passes a null Selection through as null.
        /// </summary>
        public IRawElementProviderSimple[] GetSelection()
        {
            var selection = this.treeView.Selection;
            if (selection == null)
            {
                return null;
            }

            return selection.Select(item => (IRawElementProviderSimple)item.UIAProvider).ToArray();
        }

        public bool CanSelectMultiple
        {
            get
            {
                return true;
            }
        }

        public bool IsSelectionRequired
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Reads Handle on the control's thread, going through Invoke when called from elsewhere.
        /// In WinForms, reading Handle creates the window handle if it does not exist yet.
        /// </summary>
        private IntPtr GetWindowHandle()
        {
            var windowHandle = IntPtr.Zero;

            if (this.treeView.InvokeRequired)
            {
                windowHandle = (IntPtr)this.treeView.Invoke(new Func<IntPtr>(() => this.treeView.Handle));
            }
            else
            {
                windowHandle = this.treeView.Handle;
            }

            return windowHandle;
        }
    }
}
