/*
 * A tree item that shows a single line of text. Setting Text measures the string with the system
 * default font on a screen device context and stores the rounded-up width as MinimumWidth. OnPaint
 * then draws the text vertically centred in Bounds, using highlight colours only when the item is
 * selected and its window has focus.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace torneTec.Common.Types.TreeView
{
  public class TextTreeViewItem : TreeViewItem
  {
    private string text;

    #region Constructor

    public TextTreeViewItem()
    {
    }

    public TextTreeViewItem(string text)
    {
      this.Text = text;
    }
    #endregion

    #region Properties
    public string Text
    {
      get { return text; }
      set
      {
        text = value;
        // A zero window handle makes GetDC return the device context of the whole screen, so the
        // text can be measured before the item is shown anywhere.
        IntPtr windowHandle = IntPtr.Zero;
        IntPtr deviceContext = GetDC(windowHandle);
        using (Graphics graphics = Graphics.FromHdc(deviceContext))
        {
          // Partial pixels are rounded up so the text is never clipped: a measured width of 57.2
          // gives 58.
          MinimumWidth = (int)Math.Ceiling(graphics.MeasureString(value, SystemFonts.DefaultFont).Width);
        }
        // The Graphics object wraps the handle, so it is disposed first and the device context is
        // released afterwards.
        ReleaseDC(windowHandle, deviceContext);
      }
    }
    #endregion

    public override string ToString()
    {
      return this.Text;
    }

    protected internal override void OnPaint(PaintEventArgs e)
    {
      // Trailing-Speces correctly Messen! http://support.microsoft.com/?scid=kb%3Ben%3B799137&x=15&y=16             
      StringFormat stringFormat = new StringFormat(StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap | StringFormatFlags.NoClip)
      {
        Trimming = StringTrimming.None,
        LineAlignment = StringAlignment.Center            
      };

      // A selected item in an unfocused window is drawn in the normal ControlText colour, the same
      // as an unselected item.
      if (IsSelected && WindowFocused)
      {
        e.Graphics.DrawString(this.Text, SystemFonts.DefaultFont, SystemBrushes.HighlightText, this.Bounds, stringFormat);
      }
      else
      {
        e.Graphics.DrawString(this.Text, SystemFonts.DefaultFont, SystemBrushes.ControlText, this.Bounds, stringFormat);
      }
      // The StringFormat holds an unmanaged resource and is created again on every paint.
      stringFormat.Dispose();
    }

    #region DllImport stuff
    [DllImport("user32.dll")]
    private static extern IntPtr GetDC(IntPtr windowHandle);

    [DllImport("user32.dll")]
    private static extern int ReleaseDC(IntPtr windowHandle, IntPtr deviceContext);

    #endregion DllImport stuff

  }
}
