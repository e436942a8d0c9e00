/*
 * Tests ToolBarTextBox hosted on a ToolStrip on a shown form, counting TextChanged events. The
 * watermark test separates what the inner TextBox displays from the Text the item reports. The
 * clear test drives the built-in clear button and the Escape key through their protected handlers.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using torneTec.Visualization;
using Xunit;

namespace torneTec.Tests.Visualization
{
    public class ToolBarTextBoxTests : IDisposable
    {
        private readonly Form form = new Form();
        private readonly ToolBarTextBox box = new ToolBarTextBox();
        private int textChanges;

        public ToolBarTextBoxTests()
        {
            var strip = new ToolStrip();
            strip.Items.Add(box);
            form.Controls.Add(strip);
            form.Show();
            box.TextChanged += (s, e) => textChanges++;
        }

        public void Dispose() => form.Dispose();

        /// <summary>
        /// Finds by reflection the protected Control method that takes exactly the given argument
        /// type and calls it, simulating a click or key press without real input.
        /// </summary>
        private static void Raise(Control control, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { e.GetType() }, null)
                .Invoke(control, new object[] { e });

        [Fact]
        public void WatermarkShowsInTheEmptyBoxWithoutBeingText()
        {
            box.Watermark = "Search";

            // The watermark is drawn as gray text inside the inner TextBox, while Text stays empty
            // and no TextChanged fires.
            Assert.True(box.IsWatermarkVisible);
            Assert.Equal("Search", box.TextBox.Text);
            Assert.Equal(Color.Gray, box.TextBox.ForeColor);
            Assert.Equal(string.Empty, box.Text);
            Assert.Equal(0, textChanges);

            // A disabled box shows no watermark.
            box.Enabled = false;

            Assert.False(box.IsWatermarkVisible);
            Assert.Equal(string.Empty, box.TextBox.Text);

            box.Enabled = true;
            Assert.True(box.IsWatermarkVisible);
            // Real text replaces the watermark and is drawn in black.
            box.Text = "abc";
            Assert.Equal("abc", box.TextBox.Text);
            Assert.Equal(Color.Black, box.TextBox.ForeColor);
        }

        [Fact]
        public void ClearButtonAndEscapeEmptyTheText()
        {
            // The clear button is the inner TextBox's first child control; it is visible only
            // while there is text.
            var xButton = box.TextBox.Controls[0];
            box.Text = "abc";
            Assert.True(xButton.Visible);

            Raise(xButton, "OnClick", EventArgs.Empty);

            Assert.Equal(string.Empty, box.Text);
            Assert.False(xButton.Visible);

            box.Text = "abc";
            Keys? seen = null;
            box.KeyDown += (s, e) => seen = e.KeyCode;
            // Escape clears the text, and the key still reaches KeyDown subscribers.
            Raise(box.TextBox, "OnKeyDown", new KeyEventArgs(Keys.Escape));

            Assert.Equal(string.Empty, box.Text);
            Assert.Equal(Keys.Escape, seen);
            // Four changes: text set, cleared by the button, set again, cleared by Escape.
            Assert.Equal(4, textChanges);
        }
    }
}
