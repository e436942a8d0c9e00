using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using torneTec.Common.Types.PropertiesReconciliation.Model;
using Image = System.Windows.Controls.Image;
using SystemColors = System.Windows.SystemColors;

namespace torneTec.Common.Types.PropertiesReconciliation
{
    // <summary>
    // Interaction logic for TreeGridControl.xaml
    // </summary>
    public partial class TreeGridControl : Window
    {
        private GridModel gridModel;

        // Overhead height of the window (border, title bar,...) that is needed to resize window dynamically
        private double overheadHeight;

        // Overhead width of the window (border, title bar,...) that is needed to resize window dynamically
        private double overheadWidth;

        // informs if grid should react on size changings
        private bool dataGridSizingEnabled;

        public TreeGridControl(string title, DialogMessages dialogMessages, GridModel model)
        {
            // Initialize the tree grid view
            InitializeComponent();

            gridModel = model;

            Title = title;

            InitializeMessage(dialogMessages);

            // Dynamically add one column per model column.
            // Each column in this grid should contain a checkbox and a text field.
            // To setup the uniform look and feel of checkboxes and text fields of
            // all columns we define a cell template that we apply to all columns.
            // To make the checkbox and each column respond to user selection we
            // define one cell style per column and attach an event handler to each
            // style that responds to changes in the underlying data model.
            Style baseStyle = Resources["DataCellStyle"] as Style;
            // The columns created here are appended after the two columns declared in XAML. Model
            // column i becomes grid column i + 2, and any Result column comes last.
            for (int i = 0; i < model.Columns.Count; i++)
            {
                // Create grid column
                DataGridTemplateColumn col = new DataGridTemplateColumn();

                // Set column header to text defined in data model
                col.Header = model.Columns[i];

                // Define column cell contents
                FrameworkElementFactory checkBoxImage = new FrameworkElementFactory(typeof(Image));
                checkBoxImage.SetValue(Image.HeightProperty, 14.0);
                checkBoxImage.SetValue(Image.WidthProperty, 14.0);

                // Define style for cell checkbox binding it to the
                // Selected property of the cell in the underlying model
                if (checkBoxImage != null)
                {
                    // The image has a Source only while the cell's Selected is true. Otherwise it
                    // stays empty but still takes its 14 x 14 space, so text in selected and
                    // unselected cells lines up.
                    Style cbStyle = new Style(typeof(Image));
                    // The path is relative to the row item. For i = 0 it reads "Cells[0].Selected"
                    // on the RowModel of that row.
                    Binding cbBinding = new Binding(String.Format("Cells[{0}].Selected", i));
                    BitmapImage checked_bmp = LoadBitmapFromResource("ReconciliationDialog/checked.png");
                    DataTrigger checkedTrigger = new DataTrigger() { Binding = cbBinding, Value = true };
                    checkedTrigger.Setters.Add(new Setter() { Property = Image.SourceProperty, Value = checked_bmp });
                    cbStyle.Triggers.Add(checkedTrigger);

                    checkBoxImage.SetValue(Image.StyleProperty, cbStyle);
                }

                FrameworkElementFactory displayName = new FrameworkElementFactory(typeof(TextBlock));
                // The text shows the cell object itself, converted to a string.
                Binding nameBinding = new Binding(String.Format("Cells[{0}]", i));
                displayName.SetBinding(TextBlock.TextProperty, nameBinding);

                // Create cell template
                FrameworkElementFactory cellPanel = new FrameworkElementFactory(typeof(DockPanel));
                checkBoxImage.SetValue(DockPanel.DockProperty, Dock.Left);
                displayName.SetValue(DockPanel.DockProperty, Dock.Right);
                cellPanel.AppendChild(checkBoxImage);
                cellPanel.AppendChild(displayName);

                DataTemplate dataTemplateBoth = new DataTemplate { VisualTree = cellPanel};

                col.CellTemplate = dataTemplateBoth;

                // Define column cell style
                Style cellStyle = new Style(typeof(DataGridCell), baseStyle);

                // TextAlignment is inherited by the TextBlock inside the cell, so this centres the
                // cell text.
                cellStyle.Setters.Add(new Setter()
                {
                    Property = Block.TextAlignmentProperty,
                    Value = TextAlignment.Center
                });

                // - boldenFont
                Binding boldenFontBinding = new Binding(String.Format("Cells[{0}].Selected", i));
                DataTrigger boldenFontTrigger = new DataTrigger() { Binding = boldenFontBinding, Value = true };
                boldenFontTrigger.Setters.Add(new Setter() { Property = Control.FontWeightProperty, Value = FontWeights.ExtraBold });

                cellStyle.Triggers.Add(boldenFontTrigger);

                // - disable cellStyle if cell is not selectable
                Binding disableBinding = new Binding(String.Format("Cells[{0}].Selectable", i));
                // Disabled cells do not receive mouse input, so hover and click handlers never run
                // for cells that are not selectable.
                DataTrigger disableTrigger = new DataTrigger() { Binding = disableBinding, Value = false };
                disableTrigger.Setters.Add(new Setter() { Property = Control.IsEnabledProperty, Value = false });
                cellStyle.Triggers.Add(disableTrigger);

                // - change Background to highlight all selectable cells
                Binding backgroundFillPreselectedBinding = new Binding(String.Format("Cells[{0}].Preselected", i));
                DataTrigger backgroundFillPreselectedTrigger = new DataTrigger() { Binding = backgroundFillPreselectedBinding, Value = true };
                // Preselected cells, on hover or focus, get the active caption gradient brush as
                // background.
                backgroundFillPreselectedTrigger.Setters.Add(new Setter() { Property = Control.BackgroundProperty, Value = SystemColors.GradientActiveCaptionBrush });
                cellStyle.Triggers.Add(backgroundFillPreselectedTrigger);

                col.CellStyle = cellStyle;
                // The header style supplies the click and hover handlers for selecting or
                // previewing a whole column.
                col.HeaderStyle = Resources["ColumnHeaderStyle"] as Style;

                // Add new grid column
                dataGrid.Columns.Add(col);
            }

            if (model.ShowResultColumn)
            {
                DataGridTextColumn dataGridTextColumn = new DataGridTextColumn();
                dataGridTextColumn.Header = "Result";
                // The Result column shows the row's SelectedValue.
                dataGridTextColumn.Binding = new Binding("SelectedValue");
                Style resultStyle = Resources["ResultCellStyle"] as Style;
                if (resultStyle != null)
                {
                    resultStyle.Setters.Add(new Setter()
                    {
                        Property = Block.TextAlignmentProperty,
                        Value = TextAlignment.Center
                    });
                    dataGridTextColumn.CellStyle = resultStyle;
                }

                dataGrid.Columns.Add(dataGridTextColumn);
            }

            // The DataContext is set last. The XAML ItemsSource binding to RootNode resolves from
            // it, so rows appear only after the columns exist.
            DataContext = model;
        }

        /// <summary>
        /// Accept the selection and close the window.
        /// </summary>
        /// <param name="sender">The originator of this event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnApplyButtonClick(object sender, RoutedEventArgs e)
        {
            // DialogResult can be set only on a window opened with ShowDialog. Otherwise it throws
            // InvalidOperationException.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Close the window.
        /// </summary>
        /// <param name="sender">The originator of this event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void OnColumnHeaderClick(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader colHeader = sender as DataGridColumnHeader;
            if (colHeader != null)
            {
                // Clearing the cell selection means a later Return or Space finds no cell from
                // before the header click.
                dataGrid.UnselectAllCells();
                // The grid has two fixed columns before the model columns: the 4-px column at
                // index 0 and the row-text column at index 1. Model column i therefore sits at
                // display index i + 2. Reordering and sorting are switched off, so the display
                // index always matches the column's position.
                int idxCol = colHeader.DisplayIndex - 2; // 2 stands for the header column (1) and the separator column (0)
                                                         // set default (only if idxCol is valid)
                if (idxCol >= 0)
                {
                    if (gridModel.ShowResultColumn)
                    {
                        // With a Result column, the last header maps to index Columns.Count and is
                        // skipped. Without one, every header at index 2 or above is a model
                        // column.
                        if (idxCol < gridModel.Columns.Count)
                        {
                            // RootNode holds the top-level rows. The call is made once for each of
                            // them.
                            foreach (var rowNode in gridModel.RootNode)
                            {
                                // Update each row node
                                rowNode.SelectCellInTree(idxCol);
                            }
                        }
                    }
                    else
                    {
                        foreach (var rowNode in gridModel.RootNode)
                        {
                            // Update each row node
                            rowNode.SelectCellInTree(idxCol);
                        }
                    }
                }
            }
        }

        private void OnKeyUpDataCell(object sender, RoutedEventArgs e)
        {
            // This handler is attached only to KeyUp in the cell style, so the cast always yields
            // KeyEventArgs.
            KeyEventArgs keyEventArgs = e as KeyEventArgs;
            if (keyEventArgs.Key == Key.Return || keyEventArgs.Key == Key.Space)
            {
                DoSelection();
            }
        }

        private void OnMouseLeftButtonUpDataCell(object sender, RoutedEventArgs e)
        {
            DoSelection();
        }

        private void DoSelection()
        {
            // With single selection in cell units, this holds at most one cell.
            foreach (DataGridCellInfo cell in dataGrid.SelectedCells)
            {
                DataGridColumn col = cell.Column;
                RowModel rowModel = cell.Item as RowModel;
                if (rowModel != null)
                {
                    int idxCol = col.DisplayIndex - 2; // 2 stands for the header column (1) and the separator column (0)
                    if (idxCol >= 0 && idxCol < dataGrid.Columns.Count - 1 && rowModel.Cells[idxCol].Selectable)
                    {
                        rowModel.SelectCellInTree(idxCol);
                    }
                }
            }
        }

        private void OnMouseEnterDataCell(object sender, RoutedEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            DoPreselection(cell, true);
        }

        private void OnMouseLeaveDataCell(object sender, RoutedEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            DoPreselection(cell, false);
        }

        private void OnGotKeyboardFocusDataCell(object sender, RoutedEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            DoPreselection(cell, true);
        }

        private void OnLostKeyboardFocusDataCell(object sender, RoutedEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            DoPreselection(cell, false);
        }

        private void DoPreselection(DataGridCell cell, bool enableSelection)
        {
            if (cell != null)
            {
                RowModel rowModel = cell.DataContext as RowModel;
                if (rowModel != null)
                {
                    int idxCol = cell.Column.DisplayIndex - 2; // 2 stands for the header column (1) and the separator column (0)
                    if (idxCol >= 0 && idxCol < dataGrid.Columns.Count - 1 && rowModel.Cells[idxCol].Selectable)
                    {
                        rowModel.PreselectCellInTree(idxCol, enableSelection);
                    }
                }
            }
        }

        /// <summary>
        /// Hovering a header highlights the whole column. OnMouseLeaveColumnHeader clears the
        /// highlight.
        /// </summary>
        private void OnMouseEnterColumnHeader(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader colHeader = sender as DataGridColumnHeader;
            if (colHeader != null)
            {
                int idxCol = colHeader.DisplayIndex - 2; // 2 stands for the header column (1) and the separator column (0)
                if (idxCol >= 0)
                {
                    if (gridModel.ShowResultColumn)
                    {
                        if (idxCol < gridModel.Columns.Count)
                        {
                            foreach (var rowNode in gridModel.RootNode)
                            {
                                rowNode.PreselectCellInTree(idxCol, true);
                            }
                        }
                    }
                    else
                    {
                        foreach (var rowNode in gridModel.RootNode)
                        {
                            rowNode.PreselectCellInTree(idxCol, true);
                        }
                    }
                }
            }
        }

        private void OnMouseLeaveColumnHeader(object sender, RoutedEventArgs e)
        {
            DataGridColumnHeader colHeader = sender as DataGridColumnHeader;
            if (colHeader != null)
            {
                int idxCol = colHeader.DisplayIndex - 2; // 2 stands for the header column (1) and the separator column (0)
                if (idxCol >= 0)
                {
                    if (gridModel.ShowResultColumn)
                    {
                        if (idxCol < gridModel.Columns.Count)
                        {
                            foreach (var rowNode in gridModel.RootNode)
                            {
                                rowNode.PreselectCellInTree(idxCol, false);
                            }
                        }
                    }
                    else
                    {
                        foreach (var rowNode in gridModel.RootNode)
                        {
                            rowNode.PreselectCellInTree(idxCol, false);
                        }
                    }
                }
            }
        }

        // refit columns and messages when the CheckBox is clicked
        private void OnCheckBoxClick(object sender, RoutedEventArgs e)
        {
            // This sums the columns and border the same way FitDataGridWidthToWindow does.
            double modelWidth = dataGrid.BorderThickness.Left + dataGrid.BorderThickness.Right;
            foreach (var column in dataGrid.Columns)
            {
                modelWidth += column.ActualWidth;
            }

            if (((DockPanel)Content).ActualWidth - modelWidth != 0)
            {
                // The loop starts at 1 so the fixed 4-px column keeps its width. Every other
                // column, including the Result column, sizes to its cells.
                for (int i = 1; i < dataGrid.Columns.Count; i++)
                {
                    dataGrid.Columns[i].Width = new DataGridLength(1, DataGridLengthUnitType.SizeToCells);
                }
            }
            FitDataGridWidthToWindow();
            FitMessagesToDataGrid();
        }

        private void OnPreviewKeyDownDataCell(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Marking Return as handled here keeps the grid from handling the key press
                // itself. KeyUp still fires, so Return selects the cell in OnKeyUpDataCell.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Reduce width of columns and fit window size if tree grid control is ContentRendered.
        /// </summary>
        /// <param name="sender">The originator of this event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnWindowContentRendered(object sender, EventArgs e)
        {
            // initital column width
            if (gridModel != null)
            {
                SetEqualColumnWidth(gridModel.ShowResultColumn);
            }
            else
            {
                SetEqualColumnWidth();
            }

            // adjust min-/maximum height
            if (double.IsNaN(dataGrid.Height))
            {
                dataGrid.Height = dataGrid.ActualHeight;
            }

            // FitMessagesToDataGrid computes from dataGrid.Width, so Width must hold a number
            // before it runs.
            if (double.IsNaN(dataGrid.Width))
            {
                dataGrid.Width = dataGrid.ActualWidth;
            }

            // The overheads are measured only after the first render. Sizing is enabled only after
            // that, so size changes during the initial layout are ignored by OnWindowSizeChanged.
            overheadHeight = ActualHeight - ((DockPanel)Content).ActualHeight;
            overheadWidth = ActualWidth - ((DockPanel)Content).ActualWidth;
            dataGridSizingEnabled = true;

            // resize message control (height included)
            ScrollViewer svmessageText = FindVisualChild<ScrollViewer>(MessageText);
            if (svmessageText != null && svmessageText.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                // The window is switched to manual sizing so that the explicit Width changes below
                // are not overridden by content sizing.
                SizeToContent = SizeToContent.Manual;
                // The window widens in 50-px steps until the message no longer needs its scrollbar
                // or MaxWidth is reached. After each step the grid and the message follow the new
                // width, and layout runs so that the scrollbar's visibility is measured again.
                while (Width < MaxWidth && svmessageText.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    Width += 50;
                    UpdateLayout();
                    FitDataGridWidthToWindow();
                    FitMessagesToDataGrid();
                    UpdateLayout();
                }
            }

            ScrollViewer svOptMessageText = FindVisualChild<ScrollViewer>(OptMessageText);
            if (svOptMessageText != null && svOptMessageText.ComputedVerticalScrollBarVisibility == Visibility.Visible)
            {
                SizeToContent = SizeToContent.Manual;
                while (Width < MaxWidth && svOptMessageText.ComputedVerticalScrollBarVisibility == Visibility.Visible)
                {
                    Width += 50;
                    UpdateLayout();
                    FitDataGridWidthToWindow();
                    FitMessagesToDataGrid();
                    UpdateLayout();
                }
            }

            // set min. width of messages to actual width of inner grid control
            FitDataGridWidthToWindow();
            FitMessagesToDataGrid();
        }

        /// <summary>
        /// Fit grid size to new window size. Using of if cases because else width of window is not aligned asynchron.
        /// </summary>
        /// <param name="sender">The originator of this event.</param>
        /// <param name="e">The <see cref="SizeChangedEventArgs"/> instance containing the event data.</param>
        private void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (gridModel != null && dataGridSizingEnabled)
            {
                // The first size change arrives with a zero previous size. It only records the
                // width overhead and does not refit the columns.
                if (e.PreviousSize.Width > 0)
                {
                    double diffWidth = e.NewSize.Width - e.PreviousSize.Width;

                    // make it a integer to avoid rounding errors when diffWidth is very small.
                    if (0 != Math.Round(diffWidth))
                    {
                        FitDataGridWidthToWindow();
                        FitMessagesToDataGrid();
                        UpdateLayout();
                    }
                }
                else
                {
                    overheadWidth = ActualWidth - ((DockPanel)Content).ActualWidth;
                }

                if (e.PreviousSize.Height > 0)
                {
                    // This is the vertical space left after the buttons, grid, window overhead,
                    // both message panels and their margins. The grid absorbs it all. If the
                    // window grows by 30 px, diffHeight is 30 and the grid becomes 30 px taller.
                    double diffHeight = ActualHeight - (dockPanelButtons.ActualHeight
                                                       + dataGrid.ActualHeight
                                                       + overheadHeight
                                                       + StackPanelMessage.ActualHeight
                                                       + StackPanelMessage.Margin.Bottom
                                                       + StackPanelOptMessage.ActualHeight
                                                       + StackPanelOptMessage.Margin.Top);

                    if (diffHeight != 0)
                    {
                        dataGrid.Height += diffHeight;
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search that returns the first match in pre-order. Returns null when depObj
        /// is null or nothing matches.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        return (T)child;
                    }

                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The default start index of 2 leaves the fixed column and the row-text column untouched.
        /// The Result column, if present, is included.
        /// </summary>
        private void AdaptColumnWidth(double entireResizeWidth, int startColumnIndex = 2)
        {
            int columnCountToResize = dataGrid.Columns.Count() - startColumnIndex;
            // The change is split evenly across the columns. For -90 px over three columns, each
            // column shrinks by 30 px.
            double avgResizeValue = entireResizeWidth / columnCountToResize;
            if (Math.Abs(avgResizeValue) > 0)
            {
                double resizing = 0;
                for (int i = startColumnIndex; i < dataGrid.Columns.Count(); i++)
                {
                    resizing = dataGrid.Columns[i].ActualWidth + avgResizeValue;
                    // Each column is kept at least 20 px wide. A 40-px column asked to shrink by
                    // 30 ends at 20, so the total shrink can be smaller than requested.
                    if (resizing < 20)
                    {
                        resizing = 20;
                    }

                    dataGrid.Columns[i].Width = new DataGridLength(resizing);
                }
            }
        }

        // adapt width of model column (width always = actual width, no autosizing)
        private void FitDataGridWidthToWindow()
        {
            double modelWidth = dataGrid.BorderThickness.Left + dataGrid.BorderThickness.Right;

            foreach (var column in dataGrid.Columns)
            {
                modelWidth += column.ActualWidth;
            }

            double diffDataGridWidthToWindow = ((DockPanel)Content).ActualWidth - modelWidth;
            if (0 != Math.Round(diffDataGridWidthToWindow))
            {
                // One pixel of the difference is left unassigned. Content 600 px and columns plus
                // border 520 px give a difference of 80, and 79 is spread over the columns.
                AdaptColumnWidth(diffDataGridWidthToWindow - 1);
                // The grid width is pinned to the content width, not left to auto-size.
                dataGrid.Width = ((DockPanel)Content).ActualWidth;
            }
        }

        // fit MessageTextBlock to be executed if DataGrid is loaded, MessageOutput width is changed or window is maximized.
        private void FitMessagesToDataGrid()
        {
            // Width and MaxWidth are set together so the text wraps at the grid's width. Without
            // this, the text would widen the content-sized window. A 600-px grid, a 32-px icon and
            // a 5-px margin give 563 px.
            MessageText.MaxWidth = MessageText.Width = dataGrid.Width - (MessageImage.ActualWidth + MessageText.Margin.Left);
            OptMessageText.MaxWidth = OptMessageText.Width = dataGrid.Width - (OptMessageImage.ActualWidth + OptMessageText.Margin.Left);
        }

        // Set all columns to the same width. Look for maximum actual width of column and set width to this value.
        private void SetEqualColumnWidth(bool withResultColumn = false)
        {
            double maxColumnActualWidth = 0;

            // Result column must not be considered as regular column.
            int resultOffset = 0;
            if (withResultColumn)
            {
                resultOffset = 1;
            }

            // The widest column is searched only among the model columns, leaving out the Result
            // column. The width found is then applied to every column from index 2, the Result
            // column included. Widths 80, 120 and 95 all become 120.
            for (int i = 2; i < dataGrid.Columns.Count() - resultOffset; i++)
            {
                if (maxColumnActualWidth < dataGrid.Columns[i].ActualWidth)
                {
                    maxColumnActualWidth = dataGrid.Columns[i].ActualWidth;
                }
            }

            // column size fit to text length in column
            for (int i = 2; i < dataGrid.Columns.Count(); i++)
            {
                dataGrid.Columns[i].Width = new DataGridLength(maxColumnActualWidth);
            }

            double modelWidth = dataGrid.BorderThickness.Left + dataGrid.BorderThickness.Right;

            foreach (var column in dataGrid.Columns)
            {
                modelWidth += column.ActualWidth;
            }

            // resize window if overlapping
            double modelComponentsToWindow = Width - (modelWidth + overheadWidth);

            // make it a integer to avoid rounding errors when `modelComponentsToWindow` is very small.
            if (0 > Math.Round(modelComponentsToWindow))
            {
                SizeToContent = SizeToContent.Manual;
                Width += Math.Abs(modelComponentsToWindow);
            }
        }

        private void InitializeMessage(DialogMessages dialogMessages)
        {
            if (!string.IsNullOrEmpty(dialogMessages.MainMessageText))
            {
                // Infos from DialogMessages are transformed to MessageBox image
                MessageText.Text = dialogMessages.MainMessageText;
                if (dialogMessages.MainMessageImage != MessageBoxImage.None)
                {
                    Icon icon = null;
                    switch (dialogMessages.MainMessageImage)
                    {
                        // The MessageBoxImage values Error and Stop equal Hand, Warning equals
                        // Exclamation, and Information equals Asterisk. These four cases therefore
                        // cover all non-None values.
                        case MessageBoxImage.Hand:
                            icon = SystemIcons.Error;

                            break;

                        case MessageBoxImage.Question:
                            icon = SystemIcons.Question;

                            break;

                        case MessageBoxImage.Exclamation:
                            icon = SystemIcons.Warning;

                            break;

                        case MessageBoxImage.Asterisk:
                            icon = SystemIcons.Information;

                            break;
                    }

                    if (icon != null)
                    {
                        // Int32Rect.Empty takes the whole icon.
                        BitmapSource iconSource = Imaging.CreateBitmapSourceFromHIcon(
                            icon.Handle,
                            Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());

                        MessageImage.Source = iconSource;
                        MessageImage.Width = icon.Width;
                        MessageImage.Height = icon.Height;
                    }
                }

                // include image to message text control, define maximal and minimal size.
                // if no image is defined, images height are ignored.
                if (MessageImage.Source != null)
                {
                    MessageText.Margin = new Thickness(5, 0, 0, 0);
                    // The main message is at least one icon tall and at most two. Beyond that the
                    // TextBox scrolls.
                    MessageText.MinHeight = MessageImage.Height;
                    MessageText.MaxHeight = MessageImage.Height * 2;
                    // The initial width fits MinWidth minus the icon, the text margin and both
                    // outer margins. With a 32-px icon: 450 - (32 + 5 + 10 + 10) = 393.
                    MessageText.MaxWidth = MessageText.Width = MinWidth - (MessageImage.Width + MessageText.Margin.Left + MainDockPanel.Margin.Left + MainDockPanel.Margin.Right);
                }
                else
                {
                    MessageText.MaxHeight = 64;
                    MessageText.MaxWidth = MessageText.Width = MinWidth - (MessageText.Margin.Left + MainDockPanel.Margin.Left + MainDockPanel.Margin.Right);
                }

                // The message uses the window's font size.
                MessageText.FontSize = FontSize;

                // The gap below the main message exists only when there is a main message.
                // OnWindowSizeChanged adds this bottom margin to its height sum.
                StackPanelMessage.Margin = new Thickness(0, 0, 0, 5);
            }

            if (!string.IsNullOrEmpty(dialogMessages.OptionalMessageText))
            {
                OptMessageText.Text = dialogMessages.OptionalMessageText;
                if (dialogMessages.OptionalMessageImage != MessageBoxImage.None)
                {
                    Icon icon = null;
                    switch (dialogMessages.OptionalMessageImage)
                    {
                        case MessageBoxImage.Hand:
                            icon = SystemIcons.Error;

                            break;

                        case MessageBoxImage.Question:
                            icon = SystemIcons.Question;

                            break;

                        case MessageBoxImage.Exclamation:
                            icon = SystemIcons.Warning;

                            break;

                        case MessageBoxImage.Asterisk:
                            icon = SystemIcons.Information;

                            break;
                    }

                    if (icon != null)
                    {
                        BitmapSource iconSource = Imaging.CreateBitmapSourceFromHIcon(
                            icon.Handle,
                            Int32Rect.Empty,
                            BitmapSizeOptions.FromEmptyOptions());

                        OptMessageImage.Source = iconSource;
                        OptMessageImage.Width = icon.Width;
                        OptMessageImage.Height = icon.Height;
                    }
                }

                // include image to message text control, define maximal and minimal size.
                // if no image is defined, images height are ignored.
                if (OptMessageImage.Source != null)
                {
                    OptMessageText.Margin = new Thickness(5, 0, 0, 0);
                    // The optional message is exactly one icon tall. Longer text scrolls.
                    OptMessageText.MinHeight = OptMessageText.MaxHeight = OptMessageImage.Height;
                    OptMessageText.MaxWidth = OptMessageText.Width = MinWidth - (OptMessageImage.Width + OptMessageText.Margin.Left + MainDockPanel.Margin.Left + MainDockPanel.Margin.Right);
                }
                else
                {
                    OptMessageText.MaxHeight = 64;
                    OptMessageText.MaxWidth = OptMessageText.Width = MinWidth - (OptMessageText.Margin.Left + MainDockPanel.Margin.Left + MainDockPanel.Margin.Right);
                }

                OptMessageText.FontSize = FontSize;

                // The separator and its spacing are shown only when there is an optional message.
                SeparatorOptMessage.Visibility = Visibility.Visible;
                SeparatorOptMessage.Margin = new Thickness(0, 5, 0, 5);
                StackPanelOptMessage.Margin = new Thickness(0, 5, 0, 0);
            }
        }

        private static BitmapImage LoadBitmapFromResource(string pathInApplication, Assembly assembly = null)
        {
            // With no assembly given, the assembly of the calling method is used.
            if (assembly == null)
            {
                assembly = Assembly.GetCallingAssembly();
            }

            // The URI below already adds a slash after "component/", so a leading slash is
            // removed. pathInApplication must be non-empty, or indexing [0] throws.
            if (pathInApplication[0] == '/')
            {
                pathInApplication = pathInApplication.Substring(1);
            }

            return new BitmapImage(new Uri(@"pack://application:,,,/" + assembly.GetName().Name + ";component/" + pathInApplication, UriKind.Absolute));
        }
    }
}
