using System.ComponentModel;

namespace torneTec.Common.Types.PropertiesReconciliation.Model
{
    /// <summary>
    /// One value of a property as one source gives it: a cell of the reconciliation grid.
    /// </summary>
    public class CellModel : INotifyPropertyChanged
    {
        private bool selected;
        private bool selectable;
        private bool preselected;

        /// <summary>
        /// Initializes a new instance of the <see cref="CellModel"/> class.
        /// </summary>
        /// <param name="value">The value the source gives.</param>
        /// <param name="selectable">Whether the value can be picked.</param>
        public CellModel(object value, bool selectable = true)
        {
            Value = value;
            this.selectable = selectable;
        }

        /// <summary>
        /// Occurs when Selected, Selectable or Preselected changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the value the source gives.
        /// </summary>
        public object Value { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this cell is the one picked in its row.
        /// </summary>
        public bool Selected
        {
            get { return selected; }
            internal set { SetFlag(ref selected, value, "Selected"); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this cell can be picked.
        /// </summary>
        public bool Selectable
        {
            get { return selectable; }
            set { SetFlag(ref selectable, value, "Selectable"); }
        }

        /// <summary>
        /// Gets a value indicating whether this cell is highlighted as the one a click would pick.
        /// </summary>
        public bool Preselected
        {
            get { return preselected; }
            internal set { SetFlag(ref preselected, value, "Preselected"); }
        }

        /// <summary>
        /// Returns the text of the value.
        /// </summary>
        public override string ToString()
        {
            return Value == null ? string.Empty : Value.ToString();
        }

        private void SetFlag(ref bool field, bool value, string propertyName)
        {
            if (field != value)
            {
                field = value;
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
