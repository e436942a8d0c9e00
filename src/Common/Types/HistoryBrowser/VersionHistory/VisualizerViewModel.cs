/*
 * Builds a version tree around a starting versioned item and shows it as positioned Node controls
 * joined by Path lines, with selection of up to two versions for comparison. CreateItemsList turns
 * every version into an InfoModel linked by Successor/Antecessor (the continuing line) and
 * Ancestor (the item a branch starts from). RenderNodes then builds the nodes, and EndAddingNodes
 * lays them out on a row/column grid and draws the connecting paths. Selection lives in
 * selectedNodes, whose first two entries feed CurrentNodeInfo and CompareNodeInfo. Toggling the
 * details container saves the selected origins and sets isToggle, so the next SelectNode call
 * restores that selection instead of selecting its argument.
 */
using torneTec.Common.Helper;
using torneTec.Common.Menus;
using torneTec.Common.Versioning;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace torneTec.Common.Types.HistoryBrowser.VersionHistory
{
    /// <summary>
    /// Provides access to Viewmodel for Visualize
    /// </summary>
    internal class VisualizerViewModel : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// The item whose versions are collected; the version equal to it is flagged
        /// IsInitialSelected and gets the highlighted brush.
        /// </summary>
        private IVersionedItem startModel;
        private ObservableCollection<IMenuItem> menuItems = new ObservableCollection<IMenuItem>();
        /// <summary>
        /// ZoomScaleChanged compares against SCALEVALUE_DEFAULT to choose how the paths render.
        /// </summary>
        private double zoomScaleValue = SCALEVALUE_DEFAULT;
        private const double SCALEVALUE_DEFAULT = 1;
        private bool showDetialsContainer = true;
        private List<Node> nodes = new List<Node>();
        /// <summary>
        /// Order matters: index 0 becomes CurrentNodeInfo and index 1 CompareNodeInfo in
        /// DoSelectNode, and SortSelectedItems reorders it.
        /// </summary>
        private List<Node> selectedNodes = new List<Node>();
        /// <summary>
        /// Holds origins rather than Node instances because RenderNodes replaces the nodes; they
        /// are looked up again by origin when the selection is restored.
        /// </summary>
        private List<IVersionedItem> selectedNodesReminder = new List<IVersionedItem>();
        private List<Path> paths = new List<Path>();
        /// <summary>
        /// Reset in SetPositions; col stays 0, so the main line is placed in column 0 and branches
        /// start at column 1.
        /// </summary>
        private int row;
        private int col;
        /// <summary>
        /// Set by ExecuteToggleDetailsContainer and cleared by the first SelectNode call after it.
        /// </summary>
        private bool isToggle;
        private InfoModel currentnodeinfo;
        private InfoModel comparenodeinfo;
        #endregion Fields

        #region Events

        /// <summary>
        /// Initialized with empty delegates so the events can be raised without null checks.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        public event Action DetailsContainerToggle = delegate { };

        public event Action<IVersionedItem> OnItemDoubleClicked = delegate { };

        #endregion Events

        #region Constructor

        public VisualizerViewModel(IVersionedItem item)
        {
            this.startModel = item;
        }
        #endregion Constructor
        #region Properties

        /// <summary>
        /// Gets a value indicating whether the context menu can be opened.
        /// </summary>
        public bool CanOpenContextMenue
        {
            // True only for exactly two selected nodes, the pair that CurrentNodeInfo and
            // CompareNodeInfo show.
            get { return this.selectedNodes.Count == 2; }
        }

        /// <summary>
        /// Gets or sets the collection that holds your IMenuItems.
        /// </summary>
        public ObservableCollection<IMenuItem> MenuItems
        {
            get { return this.menuItems; }
            set
            {
                this.menuItems = value;
                this.NotifyOfPropertyChange(() => this.MenuItems);
            }
        }

        /// <summary>
        /// Takes the property name from the lambda body; the UnaryExpression branch covers a body
        /// wrapped in a conversion, such as a value type converted to object. A body that is not a
        /// member access throws InvalidCastException.
        /// </summary>
        protected void NotifyOfPropertyChange<TProperty>(Expression<Func<TProperty>> property)
        {
            MemberExpression memberExpression;

            if (property.Body is UnaryExpression)
            {
                var unaryExpression = (UnaryExpression)property.Body;
                memberExpression = (MemberExpression)unaryExpression.Operand;
            }
            else
            {
                memberExpression = (MemberExpression)property.Body;
            }

            this.PropertyChanged(this, new PropertyChangedEventArgs(memberExpression.Member.Name));
        }

        /// <summary>
        /// Gets or sets the zoom value.
        /// </summary>
        public double ZoomScaleValue
        {
            get { return this.zoomScaleValue; }
            set
            {
                this.zoomScaleValue = value;
                this.NotifyOfPropertyChange(() => this.ZoomScaleValue);
                // Runs after the notification so the existing paths switch edge mode for the new
                // scale.
                this.ZoomScaleChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the details container is shown.
        /// </summary>
        public bool ShowDetailsContainer
        {
            get { return this.showDetialsContainer; }
            set
            {
                this.showDetialsContainer = value;
                this.NotifyOfPropertyChange(() => this.ShowDetailsContainer);
                // Raises the toggle on every assignment, even when the value does not change.
                this.ExecuteToggleDetailsContainer();
            }
        }

        /// <summary>
        /// Gets the list of Nodes
        /// </summary>
        public List<Node> Nodes
        {
            get { return this.nodes; }
        }

        /// <summary>
        /// Gets the list of Paths
        /// </summary>
        public List<Path> Paths
        {
            get { return this.paths; }
        }

        public InfoModel CurrentNodeInfo
        {
            get { return this.currentnodeinfo; }
            set
            {
                this.currentnodeinfo = value;
                this.NotifyOfPropertyChange(() => this.CurrentNodeInfo);
            }
        }

        public InfoModel CompareNodeInfo
        {
            get { return this.comparenodeinfo; }
            set
            {
                this.comparenodeinfo = value;
                this.NotifyOfPropertyChange(() => this.CompareNodeInfo);
            }
        }

        /// <summary>
        /// Null until CreateItemsList has run.
        /// </summary>
        public List<InfoModel> Itemlist { get; set; }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Example: if A has next versions B then C, A.Successor is B and B.Antecessor is A, while
        /// C.Ancestor is A, so C starts a branch off A. Only the first next version continues the
        /// line.
        /// </summary>
        public void CreateItemsList()
        {
            var items = new List<IVersionedItem>();
            items.AddRange(VersionedItemHelper.GetAllVersions(this.startModel));

            var infos = items.Select(vm => new InfoModel
            {
                Name = vm.DisplayName,
                VersionText = vm.VersionString,
                Description = vm.Description,
                CreatedBy = vm.CreatedByDisplayName,
                CreatedDate = vm.CreationTime,
                ChangedBy = vm.ModifiedByDisplayName,
                ChangedDate = vm.ModificationTime,
                ItemTypeName = vm.ItemTypeName,
                IsInitialSelected = vm.Equals(this.startModel),
                IsLocked = vm.IsLocked,
                Status = vm.Status,
                Origin = vm,
                Comment = vm.Comment
            }).ToList();

            // set versions
            foreach (var versionItem in items)
            {
                if (versionItem.NextVersions.Any())
                {
                    // Assumes every next version is among the collected versions; otherwise itemVm
                    // is null and the assignments below throw.
                    var baseVm = infos.FirstOrDefault(i => i.Origin == versionItem);
                    bool first = true;

                    foreach (var nextVersion in versionItem.NextVersions)
                    {
                        var itemVm = infos.FirstOrDefault(i => i.Origin == nextVersion);

                        if (first)
                        {
                            baseVm.Successor = itemVm;
                            itemVm.Antecessor = baseVm;
                            first = false;
                        }
                        else
                        {
                            itemVm.Ancestor = baseVm;
                        }
                    }
                }
            }

            // set branch
            // Start with the youngest model ergo the one without an antecessor but an ancestor
            foreach (var item in infos)
            {
                // A branch head has no antecessor but has an ancestor; it becomes its own Branch,
                // which SetBranch then copies down its successor chain. Items on the main line
                // keep a null Branch.
                if (item.Branch == null && item.Antecessor == null && item.Ancestor != null)
                {
                    item.Branch = item;
                    this.SetBranch(infos, item);
                }
            }

            this.Itemlist = infos;
        }

        // Iterates through list of models and sets the branch to all models in a branch
        private void SetBranch(List<InfoModel> list, InfoModel item)
        {
            // Walks the Successor chain until it ends or reaches a model not contained in the
            // list.
            var next = item.Successor;
            while (next != null)
            {
                var current = list.FirstOrDefault(n => n.Equals(next));
                if (current != null)
                {
                    current.Branch = item.Branch;
                    next = current.Successor;
                }
                else
                {
                    next = null;
                }
            }
        }

        /// <summary>
        /// Handlers are attached here, so every node added through this method reacts to selection
        /// clicks and double clicks.
        /// </summary>
        public void AddSingleNode(Node node)
        {
            node.MouseLeftButtonUp += this.NodeMouseLeftButtonUp;
            node.MouseDoubleClick += this.OnMouseDoubleClick;
            this.nodes.Add(node);
        }

        /// <summary>
        /// Call before adding nodes so that earlier nodes and paths do not stay in the layout.
        /// </summary>
        public void BeginAddingNodes()
        {
            this.nodes.Clear();
            this.paths.Clear();
        }

        /// <summary>
        /// Positions can only be computed once all nodes exist, because placement looks up
        /// successors and ancestors among them.
        /// </summary>
        public void EndAddingNodes()
        {
            this.SetPositions();
        }

        /// <summary>
        /// Returns null when no node has that origin; every node's DataContext must be a
        /// NodeViewModel.
        /// </summary>
        public Node GetNodeByOrigin(IVersionedItem item)
        {
            return this.Nodes.FirstOrDefault(n => ((NodeViewModel)n.DataContext).Model.Origin.Equals(item));
        }

        public IVersionedItem[] GetSelectedItems()
        {
            return this.selectedNodes.Select(n => ((NodeViewModel)n.DataContext).Model.Origin).ToArray();
        }

        /// <summary>
        /// Moves the node of firstitem to index 0, keeping the others in their order; First throws
        /// InvalidOperationException if firstitem is not selected. CurrentNodeInfo is not
        /// recomputed here.
        /// </summary>
        public void SortSelectedItems(IVersionedItem firstitem)
        {
            var first = this.selectedNodes.First(n => ((NodeViewModel)n.DataContext).Model.Origin.Equals(firstitem));
            var rest = this.selectedNodes.Where(n => ((NodeViewModel)n.DataContext).Model.Origin != firstitem).ToList();
            this.selectedNodes.Clear();
            this.selectedNodes.Add(first);
            this.selectedNodes.AddRange(rest);
        }

        public void RenderNodes(List<InfoModel> list, bool showDetailsContainer)
        {
            // The resource dictionary is loaded again on each call; the two brushes tell the
            // initially selected version apart from the others.
            var uri = new Uri("/CmnDSTypes;component/HistoryBrowser/HistoryBrowserResources.xaml", UriKind.Relative);
            var resources = new ResourceDictionary { Source = uri };
            var regular = (LinearGradientBrush)resources["VersionHistoryItemBackgroundBrushRegular"];
            var selected = (LinearGradientBrush)resources["VersionHistoryItemBackgroundBrushInitialSelected"];

            this.BeginAddingNodes();
            foreach (var info in list)
            {
                var node = new Node(info, showDetailsContainer);
                node.SetBackgroundBrush(info.IsInitialSelected ? selected : regular);
                this.AddSingleNode(node);
            }
            this.EndAddingNodes();
        }

        public void Unselect()
        {
            foreach (var node in this.selectedNodes)
            {
                ((NodeViewModel)node.DataContext).IsSelected = false;
            }

            this.selectedNodes.Clear();
        }

        public void SelectNode(IVersionedItem item)
        {
            // In toggle mode the argument is ignored and the saved selection is restored with
            // multiselect set, so every saved node that still exists ends up selected.
            if (this.isToggle)
            {
                this.Unselect();

                foreach (var model in this.selectedNodesReminder)
                {
                    var n = this.GetNodeByOrigin(model);

                    if (n != null)
                    {
                        this.DoSelectNode(n, true);
                    }
                }

                this.isToggle = false;
            }
            else
            {
                var n = this.GetNodeByOrigin(item);
                if (n != null)
                {
                    this.DoSelectNode(n, false);
                }
            }
        }

        internal void NodeMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender != null)
            {
                // Holding Ctrl adds or removes the clicked node; a plain click replaces the
                // selection.
                this.DoSelectNode((Node)sender, Keyboard.Modifiers == ModifierKeys.Control);
            }
        }

        private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is Node)
            {
                var node = (Node)sender;
                var item = ((NodeViewModel)node.DataContext).Model.Origin;
                this.OnItemDoubleClicked(item);
            }
        }

        private void DoSelectNode(Node node, bool multiselect)
        {
            if (node == null)
            {
                return;
            }

            var nvm = (NodeViewModel)node.DataContext;

            // Without multiselect the selection is cleared first, so a plain click on a selected
            // node selects it again rather than deselecting it.
            if (!multiselect)
            {
                this.Unselect();
            }

            // Matches by origin reference: an already selected node is toggled off, any other node
            // is added.
            if (!this.selectedNodes.Any(n => ((NodeViewModel)n.DataContext).Model.Origin == nvm.Model.Origin))
            {
                this.selectedNodes.Add(node);
                nvm.IsSelected = true;
            }
            else
            {
                this.selectedNodes.Remove(node);
                nvm.IsSelected = false;
            }

            // Both infos are cleared first, so with zero or more than two selected nodes neither
            // is shown.
            this.CurrentNodeInfo = null;
            this.CompareNodeInfo = null;

            var count = this.selectedNodes.Count();
            if (count == 1)
            {
                this.CurrentNodeInfo = ((NodeViewModel)this.selectedNodes[0].DataContext).Model;
            }

            if (count == 2)
            {
                this.CurrentNodeInfo = ((NodeViewModel)this.selectedNodes[0].DataContext).Model;
                this.CompareNodeInfo = ((NodeViewModel)this.selectedNodes[1].DataContext).Model;
            }
        }

        private void SetPositions()
        {
            this.row = 0;
            this.col = 0;

            // Roots are the nodes whose branch does not start from an ancestor, that is the main
            // line.
            var roots = this.Nodes.Where(this.IsRootElement).ToList();
            var xnode = roots.FirstOrDefault(n => n.Antecessor == null);
            // Walks the main line from the node without an antecessor, giving it rows 0, 1, 2 and
            // so on in column 0.
            while (xnode != null)
            {
                xnode.Col = this.col;
                xnode.Row = this.row;
                this.row++;
                xnode = xnode.Successor == null ? null : roots.FirstOrDefault(n => ((NodeViewModel)n.DataContext).Model == xnode.Successor);
            }

            // Visiting the newest main-line node first gives its branches the lowest columns.
            roots = roots.OrderByDescending(n => n.Row).ToList();

            var column = 1;
            foreach (var root in roots)
            {
                this.SetChildPositions(root, ref column);
            }

            // Flipping, horizontal arrangement and line drawing need the rows and columns set
            // above.
            NodeArranger.FlipVerticalPositions(this.Nodes);
            NodeArranger.ArrangeHorizontalPostions(this.Nodes);
            this.DrawLines();
        }

        private void SetChildPositions(Node node, ref int column)
        {
            // Branches off this node are placed one row below it, each in the next free column, in
            // creation date order; two branches off one node get columns column and column+1.
            foreach (var n in this.Nodes.Where(n => n.Ancestor != null && n.Ancestor.Equals(((NodeViewModel)node.DataContext).Model)).OrderBy(n => ((NodeViewModel)n.DataContext).Model.CreatedDate).ToArray())
            {
                n.Row = node.Row + 1;
                n.Col = column;

                // Incremented before placing the successors and recursing, so nested branches go
                // to columns right of this branch.
                column++;

                // Successors stay in the branch's column before branches off them take further
                // columns.
                if (n.HasSuccessor)
                {
                    this.SetSuccessorPositions(n, ref column);
                }

                this.SetChildPositions(n, ref column);
            }
        }

        private void SetSuccessorPositions(Node node, ref int column)
        {
            // A successor sits directly below its predecessor in the same column, and the
            // recursion follows the chain to its end.
            var successor = this.GetNodeByOrigin(node.Successor.Origin);
            successor.Col = node.Col;
            successor.Row = node.Row + 1;

            if (successor.HasSuccessor)
            {
                this.SetSuccessorPositions(successor, ref column);
            }

            // Branches off the successor take the next free columns from the shared counter.
            this.SetChildPositions(successor, ref column);
        }

        private void DrawLines()
        {
            // Each link gives one path: from a node's top to its successor's bottom, and from an
            // ancestor's top to the bottom of the branch head.
            foreach (var node in this.Nodes)
            {
                if (node.HasSuccessor)
                {
                    var successor = this.GetNodeByOrigin(node.Successor.Origin);

                    this.paths.Add(PathBuilder.BuildPath(node.ConnectorPoint.Top, successor.ConnectorPoint.Bottom, this.ZoomScaleValue));
                }

                if (node.HasAncestor)
                {
                    var ancestor = this.GetNodeByOrigin(node.Ancestor.Origin);

                    this.paths.Add(PathBuilder.BuildPath(ancestor.ConnectorPoint.Top, node.ConnectorPoint.Bottom, this.ZoomScaleValue));
                }
            }
        }

        /// <summary>
        /// A node counts as a root when the first node of its branch has no ancestor.
        /// </summary>
        private bool IsRootElement(Node node)
        {
            return !this.GetFirstNodeOfBranch(node).HasAncestor;
        }

        private Node GetFirstNodeOfBranch(Node node)
        {
            var rootNode = node;
            // Follows antecessors back to the start of the branch; this assumes each antecessor
            // has a node.
            while (rootNode.HasAntecessor)
            {
                rootNode = this.GetNodeByOrigin(rootNode.Antecessor.Origin);
            }

            return rootNode;
        }

        private void ExecuteToggleDetailsContainer()
        {
            this.isToggle = true;
            // The origins are captured before the event is raised, so the selection survives if
            // handlers rebuild the nodes.
            var models = this.selectedNodes.Select(s => ((NodeViewModel)s.DataContext).Model.Origin).ToList();
            this.selectedNodesReminder.Clear();
            this.selectedNodesReminder.AddRange(models);
            this.DetailsContainerToggle();
        }

        public void ToggleDetails()
        {
            this.ExecuteToggleDetailsContainer();
        }

        private void ZoomScaleChanged()
        {
            // Only an exact scale of 1 snaps and aliases the paths for crisp lines; any other
            // scale lets them render with unspecified edge mode.
            if (this.ZoomScaleValue.Equals(SCALEVALUE_DEFAULT))
            {
                foreach (var path in this.Paths)
                {
                    path.SnapsToDevicePixels = true;
                    path.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
                }
            }
            else
            {
                foreach (var path in this.Paths)
                {
                    path.SnapsToDevicePixels = false;
                    path.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Unspecified);
                }
            }
        }
        #endregion Methods
    }
}
