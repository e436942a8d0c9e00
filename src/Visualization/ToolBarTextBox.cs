/*
 * Puts a real TextBox onto a tool strip, together with a grey hint text and a clear label inside
 * the box. The box is attached to the strip window at the Win32 level and follows the item's
 * bounds, visibility and enabled state. SetWatermark and RemoveWatermark swap the hint in and out,
 * driven by focus, enabled changes and text edits. suppressTextChanged keeps those swaps from
 * reaching TextChanged subscribers. The Text property reports an empty string while the hint
 * shows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization
{
    public sealed class ToolBarTextBox : ToolStripItem
    {
        /// <summary>
        /// Raised after Escape has cleared the box, with the TextBox as sender. KeyUp, by contrast,
        /// passes this item as sender.
        /// </summary>
        public event KeyEventHandler KeyDown;

        public event KeyEventHandler KeyUp;

        public event EventHandler TextChanged;

        /// <summary>
        /// Subscriptions go straight to the label's Click. XButton_Click is attached in the
        /// constructor before any outside subscriber, so it clears the text first.
        /// </summary>
        public event EventHandler XButtonClicked
        {
            add => xButton.Click += value;
            remove => xButton.Click -= value;
        }
        private readonly Label xButton;
        /// <summary>
        /// True only while a hint swap rewrites the box's text.
        /// </summary>
        private bool suppressTextChanged;
        /// <summary>
        /// Null when no hint is wanted. Blank values are stored as null.
        /// </summary>
        private string watermark;

        public TextBox TextBox { get; } = new TextBox();

        public ToolBarTextBox()
        {
            // The strip's layout sets the bounds, and SetBounds passes them on to the box.
            AutoSize = false;
            TextBox.AutoSize = false;

            // The Image style keeps the strip from painting the item's Text, which here is the
            // box's own text.
            DisplayStyle = ToolStripItemDisplayStyle.Image;

            TextBox.Name = "textbox search";
            TextBox.Resize += (o, e) => OnHostedControlResize();
            TextBox.GotFocus += this.TextBox_GotFocus;
            TextBox.LostFocus += this.TextBox_LostFocus;
            TextBox.TextChanged += this.TextBox_TextChanged;
            TextBox.KeyDown += TextBox_KeyDown;
            TextBox.KeyUp += TextBox_KeyUp;
            TextBox.EnabledChanged += TextBox_EnabledChanged;

            xButton = new Label
            {
                // size in OnHostedControlResize
                Cursor = Cursors.Default,
                Visible = false,
                Font = new Font("Arial", 10f, FontStyle.Bold),
                TextAlign = ContentAlignment.MiddleRight,
                ForeColor = Color.Blue,
                BackColor = Color.Transparent,
                Padding = new Padding(0),
                Margin = new Padding(0)
            };
            xButton.MouseEnter += (o, e) => OnButtonMouseEnter();
            xButton.MouseLeave += (o, e) => OnButtonMouseLeave();
            xButton.SizeChanged += (o, e) => OnHostedControlResize();
            xButton.Click += XButton_Click;

            TextBox.Controls.Add(xButton);
            // Sends message 0xD3 with 2 and the label width shifted into the high word.
            // OnHostedControlResize repeats this whenever sizes change.
            SendMessage(TextBox.Handle, 0xD3, (IntPtr)2, (IntPtr)(xButton.Width << 16));
        }

        public override Color BackColor
        {
            get => TextBox.BackColor;
            set => TextBox.BackColor = value;
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                TextBox.Enabled = value;
            }
        }

        /// <summary>
        /// All three conditions must hold. If the hint is "Search" and the user types "Search", the
        /// text is not grey, so it counts as real text.
        /// </summary>
        public bool IsWatermarkVisible => !string.IsNullOrEmpty(this.Watermark) && this.TextBox.Text == this.Watermark && this.TextBox.ForeColor == Color.Gray;

        public bool ReadOnly
        {
            get => TextBox.ReadOnly;
            set => TextBox.ReadOnly = value;
        }

        public override string Text
        {
            // While the hint shows, callers read an empty string rather than the hint.
            get => this.IsWatermarkVisible ? string.Empty : TextBox.Text;
            set
            {
                // Comparing against the watermark-aware getter means assigning empty while the
                // watermark shows causes no change, so the hint stays. Other text takes the
                // hint's colour away with it.
                if (Text != value)
                {
                    this.RemoveWatermark();
                    TextBox.Text = value;
                }
            }
        }

        public string Watermark
        {
            get => watermark;
            set
            {
                // The old hint is removed first, so it cannot remain in the box as real text under
                // the new hint.
                this.RemoveWatermark();
                watermark = string.IsNullOrWhiteSpace(value) ? null : value;
                SetWatermark();
            }
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wp, IntPtr lp);

        protected override void OnParentChanged(ToolStrip oldParent, ToolStrip newParent)
        {
            base.OnParentChanged(oldParent, newParent);

            // put our TextBox over the item
            if (newParent != null)
            {
                // The TextBox has no Control parent of its own. It is attached at the Win32 level
                // to the strip window so it draws over the item. Removed from its strip, it is
                // hidden there until a new strip takes it.
                _ = SetParent(TextBox.Handle, newParent.Handle);
                TextBox.Visible = true;
            }
            else
            {
                TextBox.Visible = false;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The TextBox takes the clear label with it; the label's bold font is released after.
            if (disposing)
            {
                Font xButtonFont = xButton.Font;
                TextBox.Dispose();
                xButtonFont.Dispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            // Keeps the box's visibility in step with the item's.
            TextBox.Visible = Visible;
            base.OnVisibleChanged(e);
        }

        protected override void SetBounds(Rectangle bounds)
        {
            // Insets the box by one pixel on each side. Bounds (10, 2, 100, 22) place it at (11,
            // 3) with size 98 × 20.
            TextBox.SetBounds(bounds.X + 1, bounds.Y + 1, bounds.Width - 2, bounds.Height - 2);
            base.SetBounds(bounds);
        }

        /// <summary>
        /// The label shows a hover look while the pointer is over it.
        /// </summary>
        private void OnButtonMouseEnter()
        {
            xButton.ForeColor = Color.Black;
            xButton.BackColor = Color.Khaki;
        }

        private void OnButtonMouseLeave()
        {
            xButton.ForeColor = Color.Blue;
            xButton.BackColor = Color.Transparent;
        }

        /// <summary>
        /// The label is placed flush right and is 3 pixels narrower than the client height. A
        /// client area of 120 × 18 gives a 15 × 18 label at X 105. Setting Size raises SizeChanged
        /// and calls this method again, but that pass sets the same size, so it stops there.
        /// </summary>
        private void OnHostedControlResize()
        {
            xButton.Size = new Size(TextBox.ClientSize.Height - 3, TextBox.ClientSize.Height);
            xButton.Location = new Point(TextBox.ClientSize.Width - xButton.Width, 0);
            _ = SendMessage(TextBox.Handle, 0xD3, (IntPtr)2, (IntPtr)(xButton.Width << 16));
        }

        /// <summary>
        /// Restores black text before clearing the box. TextChanged still runs for this clear, but
        /// it only hides the label and tells no subscriber.
        /// </summary>
        private void RemoveWatermark()
        {
            if (this.IsWatermarkVisible)
            {
                this.suppressTextChanged = true;
                this.TextBox.ForeColor = Color.Black;
                this.TextBox.Text = string.Empty;
                this.suppressTextChanged = false;
            }
        }

        private void SetWatermark()
        {
            // The hint appears only in an empty, unfocused box that has a hint set.
            if (this.TextBox.Text == string.Empty && !string.IsNullOrEmpty(this.Watermark) && !this.TextBox.Focused)
            {
                this.suppressTextChanged = true;
                this.TextBox.ForeColor = Color.Gray;
                this.TextBox.Text = this.Watermark;
                this.suppressTextChanged = false;
            }
        }

        private void TextBox_EnabledChanged(object sender, EventArgs eventArgs)
        {
            // A disabled box shows no hint. Enabling it again brings the hint back if the box is
            // empty.
            if (TextBox.Enabled)
            {
                this.SetWatermark();
            }
            else
            {
                this.RemoveWatermark();
            }
        }

        /// <summary>
        /// Focus removes the hint so the user types into an empty box. Losing focus puts the hint
        /// back if the box is still empty.
        /// </summary>
        private void TextBox_GotFocus(object sender, EventArgs eventArgs) => this.RemoveWatermark();

        private void TextBox_KeyDown(object sender, KeyEventArgs eventArgs)
        {
            if (eventArgs.KeyCode == Keys.Escape)
            {
                // Clearing raises TextChanged. The box has focus at that point, so no hint
                // appears.
                TextBox.Clear();
            }

            KeyDown?.Invoke(sender, eventArgs);
        }

        private void TextBox_KeyUp(object sender, KeyEventArgs eventArgs) => KeyUp?.Invoke(this, eventArgs);

        private void TextBox_LostFocus(object sender, EventArgs eventArgs) => this.SetWatermark();

        private void TextBox_TextChanged(object sender, EventArgs eventArgs)
        {
            // The label visibility is updated before the suppression check. This way the hint
            // never shows the clear label, and real text always does.
            if (!string.IsNullOrEmpty(TextBox.Text) && !this.IsWatermarkVisible)
            {
                xButton.Visible = true;
                xButton.Text = Convert.ToChar(0xD7).ToString();
            }
            else
            {
                xButton.Visible = false;
                xButton.Text = string.Empty;
            }

            if (this.suppressTextChanged)
            {
                return;
            }

            // Clearing the text while the box is unfocused brings the hint back here before
            // subscribers are told.
            this.SetWatermark();
            TextChanged?.Invoke(this, eventArgs);
        }

        private void XButton_Click(object sender, EventArgs eventArgs)
        {
            // Clearing raises TextChanged for subscribers. A focused box stays empty for typing.
            TextBox.Text = string.Empty;

            if (!TextBox.Focused)
            {
                this.SetWatermark();
            }
        }
    }
}
