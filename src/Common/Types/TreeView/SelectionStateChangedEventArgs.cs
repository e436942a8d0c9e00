using System;

namespace torneTec.Common.Types.TreeView
{
  /// <summary>
  /// Event argument for SelectionStateChanged event
  /// </summary>
  public class SelectionStateChangedEventArgs : EventArgs
  {
    /// <summary>
    /// Ctor
    /// </summary>
    public SelectionStateChangedEventArgs(bool isSelected, bool focused)
    {
      // Both properties are settable, so handlers may change them after construction.
      this.IsSelected = isSelected;
      this.Focused = focused;
    }

    public bool Focused { get; set; }

    public bool IsSelected { get; set; }

  }
}
