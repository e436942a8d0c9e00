/*
 * Exercises IntegerSpinButton through a small host control that paints it and forwards mouse input
 * to it, and records every value the button reports through ValueChanged. Each test gets a fresh
 * form with a 20 by 40 host and a spin button covering the same rectangle, so points given in host
 * coordinates hit the button directly. Most tests drive the button by calling its mouse handlers.
 * The repeat test instead moves the real pointer with the xdotool command, so the button's own
 * timing runs. Pump keeps the message loop turning, so timers and painting can happen between
 * steps.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.Visualization.Common;
using torneTec.Visualization.SpinButton;
using Xunit;

namespace torneTec.Tests.Visualization
{
    public class IntegerSpinButtonTests : IDisposable
    {
        /// <summary>
        /// A caller's window that paints the spin button and forwards its mouse input.
        /// </summary>
        private class Host : Control, IParentWindow
        {
            /// <summary>
            /// Assigned by the test constructor after the spin button is created, because the
            /// button itself takes the host as its parent window.
            /// </summary>
            public IntegerSpinButton Spin;

            protected override void OnPaint(PaintEventArgs e) => Spin.Draw(e);

            protected override void OnMouseDown(MouseEventArgs e) => Spin.OnLButtonDown(e);

            protected override void OnMouseMove(MouseEventArgs e) => Spin.OnMouseMove(e);

            protected override void OnMouseUp(MouseEventArgs e) => Spin.OnMouseUp(e);
        }

        /// <summary>
        /// Up, Down and Centre lie in the top part, the bottom part and the middle strip of the
        /// 40-pixel-high button; Centre is where drags start.
        /// </summary>
        private static readonly Point Up = new Point(10, 5);
        private static readonly Point Down = new Point(10, 35);
        private static readonly Point Centre = new Point(10, 19);

        private readonly Form form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(100, 100) };
        private readonly Host host = new Host { Bounds = new Rectangle(0, 0, 20, 40) };
        private readonly IntegerSpinButton spin;
        private readonly List<int> values = new List<int>();

        public IntegerSpinButtonTests()
        {
            spin = new IntegerSpinButton(new Rectangle(0, 0, 20, 40), host);
            host.Spin = spin;
            // Values are recorded in order, so tests compare the whole sequence of reported
            // values, not just the final one.
            spin.ValueChanged += (s, v) => values.Add(v);
            form.Controls.Add(host);
            form.Show();
            // Gives the newly shown form time to handle its first messages before a test starts.
            Pump(50);
        }

        public void Dispose() => form.Dispose();

        /// <summary>
        /// Busy-waits while calling Application.DoEvents, so timer ticks and paint messages are
        /// handled on this test thread.
        /// </summary>
        private static void Pump(int milliseconds)
        {
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
            }
        }

        private static MouseEventArgs At(Point p) => new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0);

        /// <summary>
        /// Down is followed at once by up, leaving no time for a repeat timer to fire, so each
        /// click should yield exactly one step.
        /// </summary>
        private void Click(Point p)
        {
            spin.OnLButtonDown(At(p));
            spin.OnMouseUp(At(p));
        }

        /// <summary>
        /// Presses at the first point and moves through the rest without releasing; tests that need
        /// a release call OnMouseUp themselves.
        /// </summary>
        private void Drag(params Point[] path)
        {
            spin.OnLButtonDown(At(path[0]));
            foreach (var p in path.Skip(1))
            {
                spin.OnMouseMove(At(p));
                // The pause lets each move be processed before the next one.
                Pump(80);
            }
        }

        [Fact]
        public void ClicksStepByOne()
        {
            Click(Up);
            Click(Up);
            Click(Down);

            Assert.Equal(new[] { 1, 2, 1 }, values);
        }

        [Fact]
        public void HeldButtonRepeatsAndTurnsToBigSteps()
        {
            // With this threshold the sequence expected below is three single steps, then steps of
            // ten.
            spin.BigIncrementThreshold = 2;
            var screen = host.PointToScreen(Up);
            // Presses the real pointer over the Up area, in screen coordinates, so the held-button
            // path runs from genuine window messages rather than direct calls.
            Process.Start("xdotool", $"mousemove {screen.X} {screen.Y} mousedown 1").WaitForExit();
            try
            {
                var until = DateTime.Now.AddSeconds(5);
                // Stops once five values are in or after five seconds, so a button that never
                // repeats fails the assertion instead of hanging.
                while (values.Count < 5 && DateTime.Now < until)
                {
                    Application.DoEvents();
                }
            }
            finally
            {
                // Released in finally so a failed wait never leaves the pointer button held down.
                Process.Start("xdotool", "mouseup 1 mousemove 0 0").WaitForExit();
                Pump(300);
            }

            Assert.Equal(new[] { 1, 2, 3, 13, 23 }, values.Take(5));
            var count = values.Count;
            // No further values may appear after the release; an unchanged count shows the repeat
            // stopped.
            Pump(400);
            Assert.Equal(count, values.Count);
        }

        [Fact]
        public void DraggingTheCentreStripMovesTheValueFromItsStart()
        {
            spin.Value = 40;
            values.Clear();

            // Moving from y 19 to 16 and then to 14 gives distances of 3 and 5 from the start, so
            // the value 40 becomes 43 and then 45; each move is measured from where the drag
            // began, not from the previous point.
            Drag(Centre, new Point(10, 16), new Point(10, 14));

            Assert.Equal(Cursors.HSplit, host.Cursor);
            // The host holds mouse capture during the drag, so moves outside it still reach the
            // button.
            Assert.True(host.Capture);
            spin.OnMouseUp(At(new Point(10, 14)));

            Assert.Equal(new[] { 43, 45 }, values);
            Assert.False(host.Capture);
        }

        [Fact]
        public void ProcessingIncrementDecrementOverridesTheBaseValueAndAZeroDragRestoresIt()
        {
            // The handler supplies 40 as the base value for every step, in place of the current
            // value.
            spin.ProcessingIncrementDecrement += s => 40;

            Click(Up);
            // Base 40 plus one step gives 41, even though the value started at 0.
            Assert.Equal(41, spin.Value);

            // A press on the centre strip with no movement is a drag of zero, which sets the value
            // back to the base of 40.
            Drag(Centre);
            Assert.Equal(40, spin.Value);
        }

        [Fact]
        public void DisabledIgnoresInput()
        {
            // While disabled, neither clicks nor drags may change the value or the cursor.
            spin.SetDisabled(true);

            Click(Up);
            Drag(Centre, new Point(10, 10));

            Assert.Empty(values);
            Assert.Equal(Cursors.Default, host.Cursor);
        }
    }
}
