using System.ComponentModel;

namespace torneTec.Common.Types.HistoryBrowser.VersionHistory
{
    /// <summary>
    /// The data context of a <see cref="Node"/>: its version and whether it is selected.
    /// </summary>
    public class NodeViewModel : INotifyPropertyChanged
    {
        private bool isSelected;

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeViewModel"/> class.
        /// </summary>
        /// <param name="model">The version shown.</param>
        public NodeViewModel(InfoModel model)
        {
            this.Model = model;
        }

        /// <summary>
        /// Occurs when IsSelected changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Gets the version shown.
        /// </summary>
        public InfoModel Model { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether the version is selected.
        /// </summary>
        public bool IsSelected
        {
            get { return this.isSelected; }
            set
            {
                if (this.isSelected != value)
                {
                    this.isSelected = value;
                    this.PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }
    }
}
