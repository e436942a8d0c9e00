/*
 * Draws a vertical pair of spin buttons with a thin strip between them, and turns mouse input into
 * value steps that derived classes carry out. Setting Rect fixes the up, centre and down
 * rectangles. Mouse moves and clicks feed InitButtonStates, which sets each half's look and
 * repaints only the halves whose look changed. Holding a button repeats steps through a
 * thread-pool timer whose ticks are marshalled to the parent's UI thread, and the steps become big
 * after a set number of repeats. Pressing the centre strip starts a drag, in which a UI timer
 * passes the vertical screen offset from the starting point to WriteDeltaValue.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Timers;
using torneTec.Visualization.Common;

namespace torneTec.Visualization
{
    public abstract class SpinButtonItem : IDrawingItem, IMouseInputReceiver
    {
        private Rectangle m_Position;
        private IParentWindow m_ParentWindow;
        private Rectangle m_RectangleButtonDown;
        private Rectangle m_RectangleButtonUp;
        /// <summary>
        /// A 3-pixel strip across the middle that overlaps both halves. OnLButtonDown tests it
        /// before the halves, so a press there starts a drag rather than a step.
        /// </summary>
        private Rectangle m_RectangleCenter;
        private PushButtonState m_ButtonDownState = PushButtonState.Normal;
        private PushButtonState m_ButtonUpState = PushButtonState.Normal;
        /// <summary>
        /// Repeat timer for a held button. Its Elapsed handler runs off the UI thread, so every
        /// step it triggers goes through Invoke. The first repeat after a press waits 500 ms and
        /// later repeats wait 150 ms.
        /// </summary>
        private System.Timers.Timer m_SpinTimer = new System.Timers.Timer();
        /// <summary>
        /// Number of timer repeats that stay small. With 10, ticks 1 to 10 step small and tick 11
        /// onward step big. The step made by the press itself is not counted.
        /// </summary>
        private int m_BigIncrementThreshold = 10;
        /// <summary>
        /// Set by a press on that half and cleared on mouse up, on mouse leave and at the start of
        /// every press. The timer reads these flags to pick the direction, and InitButtonStates
        /// reads them to show the pressed look.
        /// </summary>
        private bool m_UpButtonDown;
        private bool m_DownButtonDown;
        /// <summary>
        /// Created for each drag and dropped again on mouse up.
        /// </summary>
        private System.Windows.Forms.Timer m_SlideTimer;
        /// <summary>
        /// Timer-driven steps since the last ResetTimer.
        /// </summary>
        private int m_NumberOfValueChanges = 0;
        private bool m_CurrentlyDragging;
        /// <summary>
        /// Screen Y where the current drag began, or -1 outside a drag.
        /// </summary>
        private short m_DragStartPoint = -1;
        private bool m_IsInvisible;
        /// <summary>
        /// Latest drag offset from the start point, waiting for the next slide tick. It is positive
        /// when the pointer has moved up.
        /// </summary>
        private short delta;
        private FlatStyle m_FlatStyle = FlatStyle.Standard;

        [DllImport("user32")]
        private static extern short GetAsyncKeyState(int vKey);

        [DllImport("user32")]
        private static extern bool GetSystemMetrics(int nIndex);

        /// <summary>
        /// Derived classes supply the value changes. This base only decides when to call them and
        /// in which direction.
        /// </summary>
        protected abstract void IncrementBig();
        protected abstract void IncrementSmall();
        protected abstract void DecrementBig();
        protected abstract void DecrementSmall();
        /// <summary>
        /// Read on every state update, press and move. When it is true, both halves draw disabled,
        /// presses and moves are ignored, and the cursor stays default.
        /// </summary>
        protected abstract bool Disabled { get; }
        /// <summary>
        /// Receives the total offset from the drag start point, not the change since the previous
        /// call.
        /// </summary>
        protected abstract void WriteDeltaValue(int delta);
        /// <summary>
        /// DraggingStarts comes before the first WriteDeltaValue of a drag. DraggingFinished is
        /// called by ResetDragging on every visible mouse up and mouse leave, even when no drag
        /// took place.
        /// </summary>
        protected abstract void DraggingStarts();
        protected abstract void DraggingFinished();

        public SpinButtonItem(Rectangle position, IParentWindow parentWindow)
        {
            // Rect is set first, so the part rectangles exist before InitButtonStates tests points
            // against them.
            this.Rect = position;
            this.m_ParentWindow = parentWindow;
            this.m_SpinTimer.Interval = 150;
            // A far-off point, so neither half starts out hot or pressed. A disabled item starts
            // with both halves disabled.
            InitButtonStates(new Point(int.MaxValue, int.MaxValue));
        }

        public FlatStyle FlatStyle
        {
            get { return this.m_FlatStyle; }
            set { this.m_FlatStyle = value; }
        }

        [Browsable(false)]
        public virtual IParentWindow ParentWindow
        {
            get => this.m_ParentWindow;
            set
            {
                this.m_ParentWindow = value;
                // Re-evaluates the states against a far-off point, which drops any hot look. Any
                // resulting invalidation goes to the new window.
                InitButtonStates(new Point(int.MaxValue, int.MaxValue));
            }
        }

        [Browsable(false)]
        public int BigIncrementThreshold
        {
            get => this.m_BigIncrementThreshold;
            set => this.m_BigIncrementThreshold = value;
        }

        public void Draw(PaintEventArgs e) // IDrawingItem
        {
            if (!this.m_IsInvisible)
            {
                Region oldClip = e.Graphics.Clip;
                // Clipping to Rect keeps every renderer below from painting outside the item. The
                // Control-coloured fill covers whatever the chosen style leaves unpainted.
                e.Graphics.IntersectClip(Rect);
                e.Graphics.FillRectangle(SystemBrushes.Control, Rect);

                switch (this.FlatStyle)
                {
                    case FlatStyle.Flat:
                        // The flat style ignores the button states: each half is a window-coloured
                        // fill with a solid triangle.
                        DrawFlatUp(e.Graphics, this.m_RectangleButtonUp);
                        DrawFlatDown(e.Graphics, this.m_RectangleButtonDown);
                        break;
                    default:
                        if (Application.RenderWithVisualStyles)
                        {
                            VisualStyleRenderer rendererUp = this.GetStyleRenderer(m_ButtonUpState, true);
                            VisualStyleRenderer rendererDown = this.GetStyleRenderer(m_ButtonDownState, false);
                            // Both renderers must exist or neither half is drawn, which leaves
                            // only the Control fill.
                            if (rendererUp != null && rendererDown != null)
                            {
                                rendererUp.DrawBackground(e.Graphics, m_RectangleButtonUp);
                                rendererDown.DrawBackground(e.Graphics, m_RectangleButtonDown);
                            }
                        }
                        else
                        {
                            // The classic buttons are grown toward the middle by half the centre
                            // height minus one. With the 3-pixel centre, 3 / 2 - 1 = 0, so they
                            // keep the sizes of their rectangles.
                            ControlPaint.DrawScrollButton(
                                e.Graphics,
                                m_RectangleButtonUp.X,
                                m_RectangleButtonUp.Y,
                                m_RectangleButtonUp.Width,
                                m_RectangleButtonUp.Height + m_RectangleCenter.Height / 2 - 1,
                                ScrollButton.Up,
                                this.ButtonStateFromPushButtonState(m_ButtonUpState));
                            ControlPaint.DrawScrollButton(
                                e.Graphics,
                                m_RectangleButtonDown.X,
                                m_RectangleButtonDown.Y - m_RectangleCenter.Height / 2 + 1,
                                m_RectangleButtonDown.Width,
                                m_RectangleButtonDown.Height + m_RectangleCenter.Height / 2 - 1,
                                ScrollButton.Down,
                                this.ButtonStateFromPushButtonState(m_ButtonDownState));
                        }
                        break;
                }

                // Restores the caller's clip so later items are not limited to this control. The
                // Graphics keeps its own copy, so the region is released.
                e.Graphics.Clip = oldClip;
                oldClip.Dispose();
            }
        }

        /// <summary>
        /// The classic ButtonState enum has no hot value, so Hot draws as Normal. A value not
        /// listed here also falls back to Normal.
        /// </summary>
        private ButtonState ButtonStateFromPushButtonState(PushButtonState pushstate)
        {
            ButtonState state = ButtonState.Normal;

            switch (pushstate)
            {
                case PushButtonState.Normal:
                case PushButtonState.Default:
                    state = ButtonState.Normal;
                    break;
                case PushButtonState.Disabled:
                    state = ButtonState.Inactive;
                    break;
                case PushButtonState.Hot:
                    state = ButtonState.Normal;
                    break;
                case PushButtonState.Pressed:
                    state = ButtonState.Pushed;
                    break;
            }

            return state;
        }

        [Browsable(false)]
        public Rectangle Rect // IDrawingItem
        {
            get
            {
                return this.m_Position;
            }
            set
            {
                this.m_Position = value;
                // Recalculates the parts but does not invalidate the item, so a repaint is left to
                // the caller.
                RecalcRectParts();
            }
        }

        [Browsable(false)]
        public bool IsInvisible // IDrawingItem
        {
            get
            {
                return this.m_IsInvisible;
            }
            set
            {
                this.m_IsInvisible = value;
            }
        }

        /// <summary>
        /// A half shows pressed only while its flag is set and the point is still over it. Sliding
        /// off a held button therefore shows it normal, and sliding back shows it pressed again.
        /// Otherwise a half under the point shows hot.
        /// </summary>
        protected void InitButtonStates(Point point)
        {
            PushButtonState newUpState = PushButtonState.Normal;
            PushButtonState newDownState = PushButtonState.Normal;

            if (this.Disabled)
            {
                newUpState = PushButtonState.Disabled;
                newDownState = PushButtonState.Disabled;
            }
            else
            {
                if (this.m_DownButtonDown && this.m_RectangleButtonDown.Contains(point))
                {
                    newDownState = PushButtonState.Pressed;
                }

                if (this.m_UpButtonDown && this.m_RectangleButtonUp.Contains(point))
                {
                    newUpState = PushButtonState.Pressed;
                }
            }

            // The down half is tested first, so only one half can be hot. With visual styles and
            // height 20, the up half covers rows 0 to 11 and the down half rows 10 to 19, so rows
            // 10 and 11 make the down half hot.
            if (newDownState == PushButtonState.Normal && this.m_RectangleButtonDown.Contains(point))
            {
                newDownState = PushButtonState.Hot;
            }
            else if (newUpState == PushButtonState.Normal && this.m_RectangleButtonUp.Contains(point))
            {
                newUpState = PushButtonState.Hot;
            }

            // Only a half whose look actually changed is invalidated, which keeps mouse moves from
            // repainting constantly.
            if (newDownState != this.m_ButtonDownState)
            {
                this.m_ButtonDownState = newDownState;
                if (this.ParentWindow != null)
                {
                    this.ParentWindow.Invalidate(this.m_RectangleButtonDown);
                }
            }

            if (newUpState != this.m_ButtonUpState)
            {
                this.m_ButtonUpState = newUpState;
                if (this.ParentWindow != null)
                {
                    this.ParentWindow.Invalidate(this.m_RectangleButtonUp);
                }
            }
        }

        /// <summary>
        /// A new renderer is built for every paint from the spin element that matches the half and
        /// its state. It stays null for a state not listed.
        /// </summary>
        private VisualStyleRenderer GetStyleRenderer(PushButtonState state, bool up)
        {
            VisualStyleRenderer renderer = null;

            switch (state)
            {
                case PushButtonState.Normal:
                case PushButtonState.Default:
                    renderer = new VisualStyleRenderer(up ? VisualStyleElement.Spin.Up.Normal :
                        VisualStyleElement.Spin.Down.Normal);
                    break;
                case PushButtonState.Hot:
                    renderer = new VisualStyleRenderer(up ? VisualStyleElement.Spin.Up.Hot : VisualStyleElement.Spin.Down.Hot);
                    break;
                case PushButtonState.Pressed:
                    renderer = new VisualStyleRenderer(up ? VisualStyleElement.Spin.Up.Pressed : VisualStyleElement.Spin.Down.Pressed);
                    break;
                case PushButtonState.Disabled:
                    renderer = new VisualStyleRenderer(up ? VisualStyleElement.Spin.Up.Disabled : VisualStyleElement.Spin.Down.Disabled);
                    break;
            }
            return renderer;
        }

        /// <summary>
        /// The handler unhooks and stops itself before stepping, then asks StartTimer on the UI
        /// thread to rearm. Repeating therefore goes on only while StartTimer finds the button
        /// still held. Each Invoke blocks this thread until the UI thread has run the step. This
        /// needs ParentWindow.Parent to be non-null.
        /// </summary>
        private void SpinTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.StopTimer();
            // Every repeat after the first uses the shorter 150 ms interval.
            this.m_SpinTimer.Interval = 150;

            if (this.m_DownButtonDown)
            {
                this.m_NumberOfValueChanges++;
                if (this.m_NumberOfValueChanges > this.BigIncrementThreshold)
                {
                    this.ParentWindow.Parent.Invoke(new MethodInvoker(this.DecrementBig));
                }
                else
                {
                    this.ParentWindow.Parent.Invoke(new MethodInvoker(this.DecrementSmall));
                }
            }
            else if (this.m_UpButtonDown)
            {
                this.m_NumberOfValueChanges++;
                if (this.m_NumberOfValueChanges > this.BigIncrementThreshold)
                {
                    this.ParentWindow.Parent.Invoke(new MethodInvoker(this.IncrementBig));
                }
                else
                {
                    this.ParentWindow.Parent.Invoke(new MethodInvoker(this.IncrementSmall));
                }
            }

            this.ParentWindow.Parent.Invoke(new MethodInvoker(this.StartTimer));
        }

        /// <summary>
        /// Height 20 at Top 0 with visual styles gives: up at 0 with height 12, centre at 8 with
        /// height 3, down at 10 with height 10. The classic layout differs only in the up height,
        /// which is 10, so the halves meet at row 10.
        /// </summary>
        private void RecalcRectParts()
        {
            if (Application.RenderWithVisualStyles)
            {
                m_RectangleButtonUp = new Rectangle(Rect.X, Rect.Top, Rect.Width, (Rect.Height / 2) + 2);
                m_RectangleCenter = new Rectangle(Rect.X, Rect.Top + (Rect.Height / 2) - 2, Rect.Width, 3);
                m_RectangleButtonDown = new Rectangle(Rect.X, Rect.Top + (Rect.Height / 2), Rect.Width, Rect.Height / 2);
            }
            else
            {
                m_RectangleButtonUp = new Rectangle(Rect.X, Rect.Top, Rect.Width, Rect.Height / 2);
                m_RectangleCenter = new Rectangle(Rect.X, Rect.Top + (Rect.Height / 2) - 2, Rect.Width, 3);
                m_RectangleButtonDown = new Rectangle(Rect.X, Rect.Top + (Rect.Height / 2), Rect.Width, Rect.Height / 2);
            }
        }

        public void OnLButtonDown(MouseEventArgs e) // IMouseInputReceiver
        {
            // Both flags are cleared first, so a press outside both halves, or on a disabled or
            // invisible item, leaves no button held.
            this.m_UpButtonDown = false;
            this.m_DownButtonDown = false;

            if (!this.Disabled)
            {
                if (!this.IsInvisible)
                {
                    if (m_RectangleCenter.Contains(e.Location))
                    {
                        // drag cursor to change value
                        this.m_SlideTimer = new System.Windows.Forms.Timer();
                        this.m_SlideTimer.Interval = 30;
                        this.m_SlideTimer.Tick += new EventHandler(this.SlideTimer_Tick);
                        this.m_SlideTimer.Start();
                        // Capture keeps mouse moves arriving while the pointer leaves the item
                        // during the drag.
                        this.ParentWindow.Capture = true;
                        this.m_CurrentlyDragging = true;
                        Point point = this.ParentWindow.Parent.PointToScreen(e.Location);
                        this.m_DragStartPoint = (short)point.Y;
                        this.DraggingStarts();
                        // The start point has only just been set to the same Y, so the first value
                        // written is always 0.
                        this.WriteDeltaValue(this.m_DragStartPoint - (short)point.Y);
                    }
                    else if (this.m_RectangleButtonUp.Contains(e.Location))
                    {
                        // The press steps once at once. The timer then waits 500 ms before the
                        // first repeat.
                        this.m_UpButtonDown = true;
                        this.IncrementSmall();
                        this.m_SpinTimer.Interval = 500;
                        this.StartTimer();
                    }
                    else if (this.m_RectangleButtonDown.Contains(e.Location))
                    {
                        this.m_DownButtonDown = true;
                        this.DecrementSmall();
                        this.m_SpinTimer.Interval = 500;
                        this.StartTimer();
                    }
                }
            }

            // The cursor and the states are refreshed even when the press was ignored.
            SetCursor(e.Location);
            InitButtonStates(e.Location);
        }

        /// <summary>
        /// Writes the pending offset once and clears it, so nothing is written between moves. A
        /// pending offset of exactly 0 is not written.
        /// </summary>
        private void SlideTimer_Tick(object sender, EventArgs e)
        {
            if (delta != 0)
            {
                this.WriteDeltaValue(this.delta);
                this.delta = 0;
            }
        }

        /// <summary>
        /// Double clicks and right presses have no effect on this item.
        /// </summary>
        public void OnMouseDoubleClick(MouseEventArgs e) // IMouseInputReceiver
        {
        }

        public void OnMouseEnter(EventArgs e) // IMouseInputReceiver
        {
            if (!IsInvisible)
            {
                // (-1, -1) lies outside both halves when the item sits at non-negative
                // coordinates, so entering shows neither half hot until the first move.
                InitButtonStates(new Point(-1, -1));
            }
        }

        public void OnMouseLeave(EventArgs e) // IMouseInputReceiver
        {
            m_UpButtonDown = false;
            m_DownButtonDown = false;
            // Leaving the control cancels any hold or drag, so no value keeps changing while the
            // pointer is away. A visible control has its states reset by InitButtonStates, which
            // then repaints the halves that were hot or pressed.
            if (!IsInvisible)
            {
                ResetDragging();
                ResetTimer();
                InitButtonStates(new Point(-1, -1));
            }
            else
            {
                // An invisible item is not repainted, so its states are set directly without
                // invalidating.
                m_ButtonDownState = PushButtonState.Normal;
                m_ButtonUpState = PushButtonState.Normal;
            }
        }

        private void ResetDragging()
        {
            this.m_CurrentlyDragging = false;
            this.m_DragStartPoint = -1;
            this.DraggingFinished();
        }

        /// <summary>
        /// During a drag, a press at screen Y 400 followed by a move to Y 380 leaves delta 20,
        /// which the next slide tick writes.
        /// </summary>
        public void OnMouseMove(MouseEventArgs e) // IMouseInputReceiver
        {
            if (!this.IsInvisible && !this.Disabled)
            {
                this.InitButtonStates(e.Location);
                this.SetCursor(e.Location);
                if (this.m_CurrentlyDragging)
                {
                    Point point = this.ParentWindow.Parent.PointToScreen(e.Location);
                    this.delta = (short)(this.m_DragStartPoint - point.Y);
                }
            }
        }

        /// <summary>
        /// The split cursor marks the centre strip. It is kept for the whole drag, even when the
        /// pointer moves off the strip.
        /// </summary>
        private void SetCursor(Point point)
        {
            if ((m_CurrentlyDragging || m_RectangleCenter.Contains(point)) && !Disabled)
            {
                ParentWindow.Cursor = Cursors.HSplit;
            }
            else
            {
                ParentWindow.Cursor = Cursors.Default;
            }
        }

        public void OnMouseUp(MouseEventArgs e) // IMouseInputReceiver
        {
            // An invisible item ignores the release, so flags, capture and timers stay as they
            // were.
            if (!this.IsInvisible)
            {
                this.m_UpButtonDown = false;
                this.m_DownButtonDown = false;
                this.ParentWindow.Capture = false;
                if (this.m_SlideTimer != null)
                {
                    this.m_SlideTimer.Stop();
                    this.m_SlideTimer.Tick -= new EventHandler(this.SlideTimer_Tick);
                    this.m_SlideTimer = null;
                }

                this.ResetDragging();
                this.ResetTimer();
                this.InitButtonStates(e.Location);
            }
        }

        /// <summary>
        /// Clearing the count makes the next hold start again with small steps.
        /// </summary>
        private void ResetTimer()
        {
            this.StopTimer();
            this.m_NumberOfValueChanges = 0;
        }

        /// <summary>
        /// Called on the UI thread, both on a press and after each tick. It picks key code 1 or 2
        /// from the result of the system metric query and then polls that key.
        /// </summary>
        private void StartTimer()
        {
            int flag;
            if (!GetSystemMetrics(23))
            {
                flag = 0x1;
            }
            else
            {
                flag = 0x2;
            }

            int state = GetAsyncKeyState(flag);
            // Rearms only when the polled key state says the button is held. Elapsed is hooked
            // again on each start because StopTimer unhooks it; it is unhooked first, so a press
            // while a tick waits to rearm still leaves exactly one handler attached.
            if (((state > 0) ? (state >> 16) : (state >> 16 & 1)) == 1)
            {
                this.m_SpinTimer.Start();
                this.m_SpinTimer.Elapsed -= new ElapsedEventHandler(this.SpinTimer_Elapsed);
                this.m_SpinTimer.Elapsed += new ElapsedEventHandler(this.SpinTimer_Elapsed);
            }
        }

        private void StopTimer()
        {
            // The handler is unhooked before the timer stops. A tick that is already running can
            // still finish its own Invoke calls.
            this.m_SpinTimer.Elapsed -= new ElapsedEventHandler(this.SpinTimer_Elapsed);
            this.m_SpinTimer.Stop();
        }

        public void OnRButtonDown(MouseEventArgs e) // IMouseInputReceiver
        {
        }

        /// <summary>
        /// Mouse points are used as given, in the same space as Rect.
        /// </summary>
        public Point TransformMouseCoordinates(Point p) // IMouseInputReceiver
        {
            return p;
        }

        /// <summary>
        /// Let outside code apply the same steps that the buttons make, without any timer or state
        /// change.
        /// </summary>
        public void PerformIncrementBig()
        {
            this.IncrementBig();
        }

        public void PerformIncrementSmall()
        {
            this.IncrementSmall();
        }

        public void PerformDecrementBig()
        {
            this.DecrementBig();
        }

        public void PerformDecrementSmall()
        {
            this.DecrementSmall();
        }

        /// <summary>
        /// The glyph area is an 18-pixel-wide strip starting 16 pixels left of the right edge and 4
        /// pixels below the top. Its width is even, so the centre X gets no extra pixel. The three
        /// points form a downward triangle about 7 pixels wide and 4 pixels tall.
        /// </summary>
        private static void DrawFlatDown(Graphics g, Rectangle bounds)
        {
            g.FillRectangle(SystemBrushes.Window, bounds);
            bounds = new Rectangle(bounds.X + bounds.Width - 16, bounds.Y + 4, 18, bounds.Height - 4);
            Brush solidBrush = SystemBrushes.ControlText;
            Point point = new Point(bounds.Left + (bounds.Width / 2), bounds.Top + (bounds.Height / 2));
            point.X += bounds.Width % 2;
            g.FillPolygon(solidBrush, new Point[] { new Point(point.X - 4, point.Y - 3), new Point(point.X + 3, point.Y - 3), new Point(point.X - 1, point.Y + 1) });
        }

        private static void DrawFlatUp(Graphics g, Rectangle bounds)
        {
            g.FillRectangle(SystemBrushes.Window, bounds);
            bounds = new Rectangle(bounds.X + bounds.Width - 16, bounds.Y + 4, 18, bounds.Height - 4);
            Brush solidBrush = SystemBrushes.ControlText;
            Point point = new Point(bounds.Left + (bounds.Width / 2), bounds.Top + (bounds.Height / 2));
            point.X += bounds.Width % 2;
            // The mirror of the down glyph: an upward triangle 8 pixels wide with its tip 5 pixels
            // above the centre.
            g.FillPolygon(solidBrush, new Point[] { new Point(point.X - 1, point.Y - 5), new Point(point.X + 3, point.Y), new Point(point.X - 5, point.Y) });
        }
    }
}
