using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace torneTec.Common.Types.HistoryBrowser.VersionHistory
{
    /// <summary>
    /// One version in the version history graph: a box with the name and version text, and the
    /// details when the details container is shown.
    /// </summary>
    public class Node : ContentControl
    {
        private const double BoxWidth = 160;
        private const double BoxHeight = 44;
        private const double DetailsHeight = 128;

        private readonly InfoModel model;
        private readonly Border box;

        /// <summary>
        /// Initializes a new instance of the <see cref="Node"/> class.
        /// </summary>
        /// <param name="model">The version shown.</param>
        /// <param name="showDetailsContainer">Whether the details are shown.</param>
        public Node(InfoModel model, bool showDetailsContainer)
        {
            this.model = model;
            var viewModel = new NodeViewModel(model);
            this.DataContext = viewModel;
            this.Width = BoxWidth;
            this.Height = showDetailsContainer ? DetailsHeight : BoxHeight;

            var text = new StackPanel { Margin = new Thickness(4) };
            AddLine(text, model.Name).FontWeight = FontWeights.Bold;
            AddLine(text, model.VersionText);
            if (showDetailsContainer)
            {
                AddLine(text, model.ItemTypeName + (model.IsLocked ? " (locked)" : string.Empty));
                AddLine(text, "Status: " + model.Status);
                AddLine(text, "Created: " + model.CreatedBy + ", " + model.CreatedDate.ToString(CultureInfo.CurrentCulture));
                AddLine(text, "Changed: " + model.ChangedBy + ", " + model.ChangedDate.ToString(CultureInfo.CurrentCulture));
                AddLine(text, model.Comment);
            }

            this.box = new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), ClipToBounds = true, Child = text };
            this.Content = this.box;
            viewModel.PropertyChanged += (sender, e) => this.box.BorderThickness = new Thickness(viewModel.IsSelected ? 3 : 1);
        }

        /// <summary>
        /// Gets or sets the row of the graph, counted from the top once the rows are flipped.
        /// </summary>
        public int Row { get; set; }

        /// <summary>
        /// Gets or sets the column of the graph; column 0 is the main line.
        /// </summary>
        public int Col { get; set; }

        /// <summary>
        /// Gets the next version on the same line.
        /// </summary>
        public InfoModel Successor
        {
            get { return this.model.Successor; }
        }

        /// <summary>
        /// Gets the previous version on the same line.
        /// </summary>
        public InfoModel Antecessor
        {
            get { return this.model.Antecessor; }
        }

        /// <summary>
        /// Gets the version the branch was made from.
        /// </summary>
        public InfoModel Ancestor
        {
            get { return this.model.Ancestor; }
        }

        /// <summary>
        /// Gets a value indicating whether there is a next version on the same line.
        /// </summary>
        public bool HasSuccessor
        {
            get { return this.Successor != null; }
        }

        /// <summary>
        /// Gets a value indicating whether there is a previous version on the same line.
        /// </summary>
        public bool HasAntecessor
        {
            get { return this.Antecessor != null; }
        }

        /// <summary>
        /// Gets a value indicating whether the node starts a branch.
        /// </summary>
        public bool HasAncestor
        {
            get { return this.Ancestor != null; }
        }

        /// <summary>
        /// Gets the middles of the box's top and bottom edges at its place on the canvas.
        /// </summary>
        public ConnectorPoint ConnectorPoint
        {
            get
            {
                double x = Canvas.GetLeft(this) + (this.Width / 2);
                double y = Canvas.GetTop(this);
                return new ConnectorPoint { Top = new Point(x, y), Bottom = new Point(x, y + this.Height) };
            }
        }

        /// <summary>
        /// Sets the background of the box.
        /// </summary>
        /// <param name="brush">The background.</param>
        public void SetBackgroundBrush(Brush brush)
        {
            this.box.Background = brush;
        }

        private static TextBlock AddLine(Panel panel, string text)
        {
            var line = new TextBlock { Text = text, TextTrimming = TextTrimming.CharacterEllipsis };
            panel.Children.Add(line);
            return line;
        }
    }
}
