/*
 * Exercises WizardDialog with panes that log what the wizard tells them, checking page order,
 * button states, step labels, layout, sibling lookup and help. LoggingPane answers the wizard's
 * questions from public fields and raises its change events through SetComplete and SetOn, so
 * tests can change a pane's state while the dialog is open. Some tests show the dialog modelessly
 * and drive it directly. Others go through the modal ShowWizard, where RunModal schedules the test
 * script on a timer inside the modal loop. All panes in a test share one log, so its order records
 * the sequence of entered, left, finished and canceled calls across panes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.HelpAccess;
using torneTec.Common.ServiceProvider;
using torneTec.Common.Types.Wizard;
using torneTec.Common.Wizard;
using Xunit;

namespace Tests.Wizard
{
    public class WizardDialogTests
    {
        /// <summary>
        /// A pane implementing every pane interface; it writes what the wizard tells it into a shared log.
        /// </summary>
        private class LoggingPane : UserControl, IWizardPane, IWizardPaneFlowControl, IWizardEnabledControl,
            IWizardParentReceiver, IWizardCaptionStringProvider, IWizardInhibitNextPage
        {
            /// <summary>
            /// Shared with the other panes of the test, so the log interleaves their calls in the
            /// order the wizard made them.
            /// </summary>
            private readonly List<string> log;
            /// <summary>
            /// Complete, Allowed and On are read each time the wizard asks, so changing them takes
            /// effect at the next check; SetComplete and SetOn also tell the wizard at once.
            /// </summary>
            public bool Complete = true;
            public bool Allowed = true;
            public bool On = true;
            public IWizard Owner;

            public LoggingPane(string caption, List<string> log)
            {
                CaptionString = caption;
                this.log = log;
            }

            public event EventHandler PaneConfigurationChanged;
            public event EventHandler PaneEnabledChanged;

            public string CaptionString { get; private set; }
            public bool PaneConfigurationComplete { get { return Complete; } }
            public bool PaneEnabled { get { return On; } }
            public bool IsSwitchToNextPageAllowed { get { return Allowed; } }
            /// <summary>
            /// True while the wizard is subscribed to PaneConfigurationChanged; used to check that
            /// removing panes unsubscribes.
            /// </summary>
            public bool HasConfigurationHandler { get { return PaneConfigurationChanged != null; } }

            public void SetComplete(bool complete)
            {
                Complete = complete;
                PaneConfigurationChanged(this, EventArgs.Empty);
            }

            public void SetOn(bool on)
            {
                On = on;
                PaneEnabledChanged(this, EventArgs.Empty);
            }

            public void SetOwner(IWizard owner) { Owner = owner; }
            public void PaneEntered() { log.Add(CaptionString + " entered"); }
            public void PaneLeft() { log.Add(CaptionString + " left"); }
            public void WizardFinished() { log.Add(CaptionString + " finished"); }
            public void WizardCanceled() { log.Add(CaptionString + " canceled"); }
        }

        private class HelpPane : LoggingPane, IHelpIDSupporter
        {
            public HelpPane(string caption, List<string> log) : base(caption, log) { }
            /// <summary>
            /// The fixed id the help tests expect to see in the help manager call.
            /// </summary>
            public int HelpID { get { return 42; } }
        }

        private class RecordingHelpManager : IHelpManager
        {
            public readonly List<string> Calls = new List<string>();

            public void DisplayHelp(string helpFile, int helpId, HelpCommands command, int data)
            {
                // Records each request as "'file' id command data", so the help arguments can be
                // compared as text.
                Calls.Add("'" + helpFile + "' " + helpId + " " + command + " " + data);
            }
        }

        private class F1Wizard : WizardDialog
        {
            /// <summary>
            /// Raises the dialog's help handling as pressing F1 would; the return value tells
            /// whether the wizard handled the request itself.
            /// </summary>
            public bool PressF1()
            {
                HelpEventArgs args = new HelpEventArgs(Point.Empty);
                OnHelpRequested(args);
                return args.Handled;
            }
        }

        private readonly List<string> log = new List<string>();

        /// <summary>
        /// Looks only among the dialog's direct child controls.
        /// </summary>
        private static Control Get(Form dialog, string name)
        {
            return dialog.Controls[name];
        }

        private static Label StepLabel(Form dialog, string text)
        {
            // Step labels are matched by caption; Single fails if the text appears on no label or
            // on more than one.
            return dialog.Controls.OfType<Label>().Single(label => label.Text == text);
        }

        private static void Click(Form dialog, string name)
        {
            ((Button)Get(dialog, name)).PerformClick();
            // Lets the dialog process what the click set off before the test checks it.
            Application.DoEvents();
        }

        private static WizardDialog ShowModeless(params Control[] panes)
        {
            WizardDialog dialog = new WizardDialog();
            foreach (Control pane in panes)
            {
                dialog.AddWizardPane(pane);
            }
            dialog.Show();
            // Lets the dialog finish showing and entering its first pane.
            Application.DoEvents();
            return dialog;
        }

        /// <summary>
        /// Runs ShowWizard and, once its modal loop runs, the script; closes the dialog if the script left it open.
        /// </summary>
        private static DialogResult RunModal(WizardDialog dialog, Action script)
        {
            Exception failure = null;
            // A single tick after 100 milliseconds, by which time ShowWizard's modal loop is
            // running and can process the script's clicks.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                // Stopped first, so the script runs only once even though it pumps messages.
                timer.Stop();
                try
                {
                    script();
                }
                catch (Exception exception)
                {
                    // Stored instead of thrown inside the tick, so the modal loop still ends and
                    // the failure surfaces from the test.
                    failure = exception;
                }
                if (dialog.DialogResult == DialogResult.None)
                {
                    // Abort closes the modal dialog when the script neither finished nor canceled
                    // it, so ShowWizard returns.
                    dialog.DialogResult = DialogResult.Abort;
                }
            };
            timer.Start();
            DialogResult result = dialog.ShowWizard();
            timer.Dispose();
            dialog.Dispose();
            if (failure != null)
            {
                // The script's assertion failure is rethrown as the inner exception.
                throw new Exception("Script failed", failure);
            }
            return result;
        }

        [Fact]
        public void ShowWizard_NextSkipsDisabledPaneAndFinishNotifiesEveryPane()
        {
            LoggingPane a = new LoggingPane("A", log);
            // B is disabled, so the wizard should pass over it.
            LoggingPane b = new LoggingPane("B", log) { On = false };
            LoggingPane c = new LoggingPane("C", log);
            WizardDialog dialog = new WizardDialog();
            dialog.AddWizardPane(a);
            dialog.AddWizardPane(b);
            dialog.AddWizardPane(c);

            DialogResult result = RunModal(dialog, () =>
            {
                Assert.Equal("A", dialog.Text);
                // The current step's label is bold, and the labels of disabled panes are disabled.
                Assert.True(StepLabel(dialog, "A").Font.Bold);
                Assert.False(StepLabel(dialog, "B").Enabled);
                // With several panes the Back button is shown even on the first page.
                Assert.True(Get(dialog, "buttonBack").Visible);
                Assert.True(a.Visible);
                // The active pane is placed on the groupboxPane area and sits on top of it for
                // hit-testing.
                Assert.Equal(Get(dialog, "groupboxPane").Bounds, a.Bounds);
                Assert.Same(a, dialog.GetChildAtPoint(new Point(a.Left + 10, a.Top + 10)));

                // Next skips the disabled B and goes to C.
                Click(dialog, "buttonNext");
                Assert.Equal("C", dialog.Text);
                Assert.False(a.Visible);
                Assert.True(c.Visible);
                Assert.False(StepLabel(dialog, "A").Font.Bold);
                Assert.True(StepLabel(dialog, "C").Font.Bold);
                // C is the last enabled pane, so Next is disabled.
                Assert.False(Get(dialog, "buttonNext").Enabled);

                Click(dialog, "buttonFinish");
            });

            Assert.Equal(DialogResult.OK, result);
            // Finish notifies every pane, enabled or not, in the order they were added, after the
            // usual enter and leave calls.
            Assert.Equal(new[] { "A entered", "A left", "C entered", "A finished", "B finished", "C finished" }, log);
        }

        [Fact]
        public void BackAndNext_SkipDisabledPanesAndFollowEnabledChanges()
        {
            LoggingPane a = new LoggingPane("A", log) { On = false };
            LoggingPane b = new LoggingPane("B", log);
            LoggingPane c = new LoggingPane("C", log) { On = false };
            // A control that is not a pane: it still gets a step and a page, but receives none of
            // the pane calls.
            Label plain = new Label { Text = "plain" };
            LoggingPane d = new LoggingPane("D", log) { On = false };
            WizardDialog dialog = ShowModeless(a, b, c, plain, d);

            // The wizard opens on the first enabled pane, B; Back is off because A before it is
            // disabled, and Help is off because B has no help id.
            Assert.Equal("B", dialog.Text);
            Assert.False(Get(dialog, "buttonBack").Enabled);
            Assert.False(Get(dialog, "buttonHelp").Enabled);

            Click(dialog, "buttonNext");
            // Without a caption string, the page title is the control's ToString.
            Assert.Equal(plain.ToString(), dialog.Text);
            Assert.True(Get(dialog, "buttonBack").Enabled);
            // Next is off here because the only pane after the label, D, is disabled.
            Assert.False(Get(dialog, "buttonNext").Enabled);
            Assert.False(StepLabel(dialog, "D").Enabled);

            // Enabling D updates its step label and Next at once, through PaneEnabledChanged.
            d.SetOn(true);
            Assert.True(StepLabel(dialog, "D").Enabled);
            Assert.True(Get(dialog, "buttonNext").Enabled);

            Click(dialog, "buttonBack");
            Assert.Equal("B", dialog.Text);

            // Enabling A makes Back usable again from B.
            a.SetOn(true);
            Assert.True(Get(dialog, "buttonBack").Enabled);
            Click(dialog, "buttonBack");
            Assert.Equal("A", dialog.Text);

            dialog.Close();
            // Closing the dialog cancels all four logging panes in the order they were added; the
            // label gets nothing.
            Assert.Equal(new[] { "B entered", "B left", "B entered", "B left", "A entered",
                "A canceled", "B canceled", "C canceled", "D canceled" }, log);
        }

        [Fact]
        public void NextAndFinish_HeldByIncompleteOrInhibitingPanes()
        {
            LoggingPane a = new LoggingPane("A", log) { Complete = false };
            LoggingPane b = new LoggingPane("B", log) { Complete = false };
            WizardDialog dialog = ShowModeless(a, b);

            // Next waits on the current pane being complete; Finish waits on all panes being
            // complete.
            Assert.False(Get(dialog, "buttonNext").Enabled);
            Assert.False(Get(dialog, "buttonFinish").Enabled);

            a.SetComplete(true);
            Assert.True(Get(dialog, "buttonNext").Enabled);
            Assert.False(Get(dialog, "buttonFinish").Enabled);

            b.SetComplete(true);
            Assert.True(Get(dialog, "buttonFinish").Enabled);

            // A pane that inhibits the next page blocks both Next and Finish: the page stays on A
            // and no dialog result is set.
            a.Allowed = false;
            Click(dialog, "buttonNext");
            Click(dialog, "buttonFinish");
            Assert.Equal("A", dialog.Text);
            Assert.Equal(DialogResult.None, dialog.DialogResult);

            a.Allowed = true;
            Click(dialog, "buttonNext");
            Assert.Equal("B", dialog.Text);
            dialog.Close();
        }

        [Fact]
        public void ShowWizard_SinglePaneTakesOverTheStepColumn()
        {
            LoggingPane a = new LoggingPane("A", log);
            WizardDialog dialog = new WizardDialog();
            dialog.AddWizardPane(a);
            // The width and offsets are measured before ShowWizard, to compare them with the
            // single-pane layout.
            int fullWidth = dialog.Width;
            int separatorLeft = Get(dialog, "groupboxVerticalSeparator").Left;
            int paneBoxLeft = Get(dialog, "groupboxPane").Left;

            RunModal(dialog, () =>
            {
                // With one pane the step column is dropped: the dialog narrows by the separator's
                // left offset, and the pane moves left by the same amount.
                Assert.Equal(fullWidth - separatorLeft, dialog.Width);
                Assert.Equal(paneBoxLeft - separatorLeft, a.Left);
                Assert.True(a.Right < dialog.ClientSize.Width);
                Assert.Equal(Get(dialog, "groupboxPane").Bounds, a.Bounds);
                Assert.False(Get(dialog, "buttonBack").Visible);
                Assert.False(Get(dialog, "buttonNext").Visible);
                Assert.False(Get(dialog, "labelPerformSteps").Visible);
                Assert.False(Get(dialog, "groupboxVerticalSeparator").Visible);
                // The Finish button reads OK, since there are no steps to go through.
                Assert.Equal("OK", Get(dialog, "buttonFinish").Text);

                // After widening the dialog, the pane still follows the groupboxPane bounds.
                dialog.Width += 100;
                Application.DoEvents();
                Assert.Equal(Get(dialog, "groupboxPane").Bounds, a.Bounds);
                Assert.True(a.Right < dialog.ClientSize.Width);
                Click(dialog, "buttonCancel");
            });

            // Cancel tells the single pane it was canceled, after it was entered.
            Assert.Equal(new[] { "A entered", "A canceled" }, log);
        }

        [Fact]
        public void GetSibling_FindsOtherPanesUntilAllAreRemoved()
        {
            LoggingPane a = new LoggingPane("A", log);
            HelpPane b = new HelpPane("B", log);
            LoggingPane c = new LoggingPane("C", log);
            WizardDialog dialog = ShowModeless(a, b, c);

            Assert.Same(dialog, a.Owner);
            // GetSibling returns another pane of the given type, never the asking pane: asked from
            // a it finds b, asked from b it finds a.
            Assert.Same(b, a.Owner.GetSibling(typeof(LoggingPane), a));
            Assert.Same(a, a.Owner.GetSibling(typeof(LoggingPane), b));
            Assert.Same(b, a.Owner.GetSibling(typeof(IHelpIDSupporter), c));
            // b is the only IHelpIDSupporter, so asking from b finds none.
            Assert.Null(a.Owner.GetSibling(typeof(IHelpIDSupporter), b));
            Assert.Null(a.Owner.GetSibling(typeof(TextBox), a));

            Label label = StepLabel(dialog, "A");
            // RemoveAllPanes takes the panes out of the dialog without disposing them, disposes
            // their step labels and unhooks the wizard from their events; sibling lookup then
            // finds nothing.
            dialog.RemoveAllPanes();
            Assert.Null(a.Owner.GetSibling(typeof(LoggingPane), c));
            Assert.False(dialog.Controls.Contains(a));
            Assert.True(label.IsDisposed);
            Assert.False(a.IsDisposed);
            Assert.False(a.HasConfigurationHandler);
            dialog.Close();
        }

        [Fact]
        public void Help_ReachesTheRegisteredHelpManagerWithThePanesId()
        {
            RecordingHelpManager helpManager = new RecordingHelpManager();
            // The wizard finds the help manager through the service provider, keyed by the
            // interface's GUID.
            ServiceProvider.RegisterService(typeof(IHelpManager).GUID, helpManager);
            try
            {
                HelpPane a = new HelpPane("A", log);
                LoggingPane b = new LoggingPane("B", log);
                F1Wizard dialog = new F1Wizard();
                dialog.AddWizardPane(a);
                dialog.AddWizardPane(b);
                bool windowsHelp = false;
                dialog.HelpRequested += (sender, e) => windowsHelp = true;
                dialog.Show();
                Application.DoEvents();

                Assert.True(Get(dialog, "buttonHelp").Enabled);
                Click(dialog, "buttonHelp");
                // Both the Help button and F1 on pane A call the help manager with A's id of 42,
                // and F1 is reported as handled, so the form's HelpRequested event never fires.
                Assert.True(dialog.PressF1());
                Assert.False(windowsHelp);
                Assert.Equal(new[] { "'' 42 HH_DISPLAY_TOPIC 0", "'' 42 HH_DISPLAY_TOPIC 0" }, helpManager.Calls);

                // Pane B has no help id: Help is disabled, and F1 is left unhandled, falling
                // through to HelpRequested with no new manager call.
                Click(dialog, "buttonNext");
                Assert.False(Get(dialog, "buttonHelp").Enabled);
                Assert.False(dialog.PressF1());
                Assert.True(windowsHelp);
                Assert.Equal(2, helpManager.Calls.Count);
                dialog.Close();
            }
            finally
            {
                // Registering null removes the recorder, so other tests do not reach it.
                ServiceProvider.RegisterService(typeof(IHelpManager).GUID, null);
            }
        }
    }
}
