/*
 * A modal wizard form that hosts caller-supplied pane controls and moves through them in the order
 * they were added. Each pane is wrapped in a WizardPaneItem that owns its step label. Panes must
 * be added before the form loads, because OnLoad builds the step list, initialises the items,
 * hands the dialog to IWizardParentReceiver panes and shows the first enabled pane. Back and Next
 * skip disabled panes, and button states are recalculated whenever a pane reports an enabled or
 * configuration change. OnClosed tells every IWizardPane whether the wizard finished or was
 * cancelled.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.HelpAccess;
using torneTec.Common.ServiceProvider;
using torneTec.Common.ServiceProviderInterfaces;
using torneTec.Common.Wizard;

namespace torneTec.Common.Types.Wizard
{
  /// <summary>
  /// A dialog which can be used to implement a wizard.
  /// </summary>
  public class WizardDialog : Form, IWizard
  {
    /// <summary>
    /// Index into panes of the pane on display. OnLoad sets it to -1 until a pane is shown, which
    /// is why every reader checks it against the list's range first.
    /// </summary>
    private int currentWizardPane;
    /// <summary>
    /// The order of this list defines both the step list and the Back/Next sequence.
    /// </summary>
    private List<WizardPaneItem> panes = new List<WizardPaneItem>();

    #region Constructors & Destructors
    public WizardDialog()
      : base()
    {
      InitializeComponent();
    }

    #endregion

    #region Public methods
    /// <summary>
    /// The compact single-pane layout is applied only here, so all panes must already be added when
    /// this is called.
    /// </summary>
    public DialogResult ShowWizard()
    {
      if (panes.Count == 1)
      {
        ModifyWizardForSinglePaneUse();
      }
      return ShowDialog();
    }

    public DialogResult ShowWizard(IWin32Window owner)
    {
      if (panes.Count == 1)
      {
        ModifyWizardForSinglePaneUse();
      }
      return ShowDialog(owner);
    }


    /// <summary>
    /// Detaches the dialog's handlers, removes each pane control from the form and disposes its
    /// item. The item disposes only its label and font, so the pane controls stay alive for the
    /// caller.
    /// </summary>
    public void RemoveAllPanes()
    {
      foreach (WizardPaneItem wizardPaneItem in panes)
      {
        IWizardPaneFlowControl flowControl = wizardPaneItem.Control as IWizardPaneFlowControl;
        if (flowControl != null)
        {
          flowControl.PaneConfigurationChanged -= flowControl_PaneConfigurationChanged;
        }

        IWizardEnabledControl enabledControl = wizardPaneItem.Control as IWizardEnabledControl;
        if (enabledControl != null)
        {
          enabledControl.PaneEnabledChanged -= enabledControl_PaneEnabledChanged;
        }

        Controls.Remove(wizardPaneItem.Control);
        wizardPaneItem.Dispose();
      }
      panes.Clear();
    }

    /// <summary>
    /// The pane is added hidden and brought to front so that, once shown, it lies over
    /// groupboxPane, whose bounds it takes.
    /// </summary>
    public void AddWizardPane(Control pane)
    {
      this.Controls.Add(pane);
      pane.BringToFront();
      panes.Add(new WizardPaneItem(pane));
      pane.Visible = false;

      IWizardPaneFlowControl flowControl = pane as IWizardPaneFlowControl;
      if (flowControl != null)
      {
        flowControl.PaneConfigurationChanged += flowControl_PaneConfigurationChanged;
      }

      IWizardEnabledControl enabledControl = pane as IWizardEnabledControl;
      if (enabledControl != null)
      {
        enabledControl.PaneEnabledChanged += enabledControl_PaneEnabledChanged;
      }
    }

    /// <summary>
    /// Gets the sibling of type 'requiredType' of the pane passed as 'sender'.
    /// </summary>
    /// <param name="requiredType">Specifies the required type</param>
    /// <param name="sender">Specifies the pane sender</param>
    /// <returns>The sibling of 'sender' of type 'requiredType'. Returns null if no sibling of type 'requiredType' exists.</returns>
    public object GetSibling(Type requiredType, Control sender)
    {
      // Returns the first match in order of addition, skipping sender itself. With two panes of
      // the required type, the second one asking gets the first, and the first one asking gets the
      // second.
      object sibling = null;
      foreach (WizardPaneItem wizardPaneItem in panes)
      {
        if (requiredType.IsInstanceOfType(wizardPaneItem.Control) && (wizardPaneItem.Control != sender))
        {
          sibling = wizardPaneItem.Control;
          break;
        }
      }
      return sibling;
    }

    #endregion

    #region Event handler
    /// <summary>
    /// Each pane's enabled state can change which steps Back and Next reach, so every label and all
    /// buttons are refreshed, not only the sender's.
    /// </summary>
    private void enabledControl_PaneEnabledChanged(object sender, EventArgs e)
    {
      foreach (WizardPaneItem wizardPaneItem in panes)
      {
        wizardPaneItem.UpdateEnabledStatus();
      }
      UpdateButtonStates();
    }

    private void flowControl_PaneConfigurationChanged(object sender, EventArgs e)
    {
      UpdateButtonStates();
    }

    private void buttonClose_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
    }

    private void buttonHelp_Click(object sender, EventArgs e)
    {
      DisplaydSPACEHelp();
    }

    /// <summary>
    /// Handles Help for torneTec.
    /// </summary>
    /// <returns>true if called pane supports Help, false otherwise</returns>
    private bool DisplaydSPACEHelp()
    {
      // Returns true whenever the current pane implements IHelpIDSupporter, even when no help
      // manager is found and only a message box appears. That return value decides whether F1
      // falls through to base handling.
      bool retVal = false;
      if ((this.currentWizardPane >= 0) && (this.currentWizardPane < this.panes.Count) && (this.panes[this.currentWizardPane].Control is IHelpIDSupporter))
      {
        retVal = true; // Pane seems to support Help -> handled
        int newHelpId = ((IHelpIDSupporter)(this.panes[this.currentWizardPane].Control)).HelpID;
        // A new service provider is created for each help request and asked for the help manager
        // by the interface's GUID.
        ISpServiceProvider serviceProvider = new ServiceProvider.ServiceProvider();
        HelpAccess.IHelpManager helpManager = serviceProvider.GetService(typeof(HelpAccess.IHelpManager).GUID) as HelpAccess.IHelpManager;
        if (helpManager != null)
        {
          helpManager.DisplayHelp("", newHelpId, HelpAccess.HelpCommands.HH_DISPLAY_TOPIC, 0);
        }
        else
        {
          MessageBox.Show("HelpManager not available in ServiceProvider:\nDisplay Help for ID " + newHelpId.ToString());
        }
      }
      return retVal;
    }

    /// <summary>
    /// Called by F1
    /// </summary>
    protected override void OnHelpRequested(HelpEventArgs hevent)
    {
      if (DisplaydSPACEHelp())
      {
        hevent.Handled = true; // Handled by Fn, do not send to "Windows" Help
      }
      else
      {
        base.OnHelpRequested(hevent);
      }
    }

    private void buttonFinish_Click(object sender, EventArgs e)
    {
      // Setting DialogResult on a modal form closes it, so Finish ends the wizard only when the
      // current pane allows leaving.
      if (LeavePanePossible)
      {
        DialogResult = DialogResult.OK;
      }
    }

    private void buttonNext_Click(object sender, EventArgs e)
    {
      if (LeavePanePossible)
      {
        // Scans forward for the first enabled pane after the current one. For example, with the
        // current pane at 0, pane 1 disabled and pane 2 enabled, the wizard shows pane 2. If no
        // enabled pane follows, nothing happens.
        for (int index = currentWizardPane; index < panes.Count - 1; index++)
        {
          if (panes[index + 1].Enabled)
          {
            DisplayWizardPane(index + 1);
            break;
          }
        }
      }
    }

    private void buttonBack_Click(object sender, EventArgs e)
    {
      // Back does not consult LeavePanePossible. It shows the nearest enabled pane before the
      // current one, and nothing if there is none.
      for (int index = currentWizardPane; index > 0; index--)
      {
        if (panes[index - 1].Enabled)
        {
          DisplayWizardPane(index - 1);
          break;
        }
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // With -1, the first DisplayWizardPane call finds no previous pane to leave, because
      // WizardPaneLeft ignores out-of-range indices.
      currentWizardPane = -1;
      InitSteps();

      foreach (WizardPaneItem item in panes)
      {
        item.Init();
        if (item.Control is IWizardParentReceiver)
        {
          ((IWizardParentReceiver)(item.Control)).SetOwner(this);
        }
      }

      // If every pane is disabled, none is displayed and the buttons keep their designer states.
      int firstEnabledPageIndex = -1;
      for (int pageIndex = 0; pageIndex < panes.Count; pageIndex++)
      {
        if (this.panes[pageIndex].Enabled)
        {
          firstEnabledPageIndex = pageIndex;
          break;
        }
      }

      if (firstEnabledPageIndex >= 0)
      {
        DisplayWizardPane(firstEnabledPageIndex);
      }
    }

    protected override void OnSizeChanged(EventArgs e)
    {
      base.OnSizeChanged(e);
      
      // Keeps the visible pane matched to groupboxPane's bounds after a resize.
      if( (currentWizardPane >= 0) && (currentWizardPane < panes.Count) )
      {
        PlaceWizardPane(panes[currentWizardPane].Control);
      }
    }

    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);

      // A modal form closed with its window's close box also gets DialogResult.Cancel, so any
      // close other than Finish reports WizardCanceled.
      foreach (WizardPaneItem item in panes)
      {
        if (item.Control is IWizardPane)
        {
          if (DialogResult == DialogResult.OK)
          {
            ((IWizardPane)(item.Control)).WizardFinished();
          }
          else
          {
            ((IWizardPane)(item.Control)).WizardCanceled();
          }
        }
      }
    }

    #endregion Event handler
    
    #region Private methods

    /// <summary>
    /// Changes the layout of the dialogbox depending on the 
    /// number of pages/panes in the list.
    /// Called from ShowWizard() after the pages/panes have been inserted
    /// using AddWizardPane().
    /// </summary>
    /// <purpose>Shows more elegant visual appearance.
    /// In the case of one pane e.g. empty 
    /// "Your steps..."-textbox is hidden and resized then.</purpose>
    private void ModifyWizardForSinglePaneUse()
    {
      // Narrows the form by the vertical separator's X position. The pane area moves left and
      // widens by the separator's left edge, taking over the space the step list used.
      this.Size = new Size(this.Size.Width - this.groupboxVerticalSeparator.Location.X, this.Size.Height);
      this.groupboxPane.Width = this.groupboxPane.Width + this.groupboxVerticalSeparator.Left;
      this.groupboxPane.Location = new Point(this.groupboxPane.Left - this.groupboxVerticalSeparator.Left, this.groupboxPane.Top);
      this.buttonBack.Visible = false;
      this.buttonNext.Visible = false;
      this.buttonFinish.Text = Resource.OK_Button_Text;
      this.groupboxVerticalSeparator.Visible = false;
      this.groupboxHorizontalSeparator.Visible = false;
      this.labelPerformSteps.Visible = false;
    }

    private void UpdateButtonStates()
    {
      if ((this.currentWizardPane >= 0) && (this.currentWizardPane < this.panes.Count))
      {
        // Back is enabled when any enabled pane exists before the current one.
        bool hasPrevious = false;
        int index = this.currentWizardPane;
        while (index > 0)
        {
          index--;
          if (this.panes[index].Enabled)
          {
            hasPrevious = true;
            break;
          }
        }
        this.buttonBack.Enabled = hasPrevious;

        // Finish checks every pane, not only the current one. Panes that are not
        // IWizardPaneFlowControl count as complete.
        bool configurationComplete = true;
        foreach (WizardPaneItem pane in this.panes)
        {
          if ((pane.Control is IWizardPaneFlowControl) && (!((IWizardPaneFlowControl)(pane.Control)).PaneConfigurationComplete))
          {
            configurationComplete = false;
            break;
          }
        }
        this.buttonFinish.Enabled = configurationComplete;

        // Next starts enabled unless this is the last pane. A flow-control pane then overrides
        // that with its completeness, and finally an enabled pane must exist after the current
        // one. For example, with panes 0 to 2, current pane 1 complete and pane 2 disabled, Next
        // ends up disabled.
        bool hasNext = false;
        index = this.currentWizardPane;
        if (index < this.panes.Count - 1)
        {
          hasNext = true;
        }
        if (this.panes[index].Control is IWizardPaneFlowControl)
        {
          hasNext = ((IWizardPaneFlowControl)(this.panes[index].Control)).PaneConfigurationComplete;
        }
        if (hasNext)
        {
          hasNext = false;
          while (index < this.panes.Count - 1)
          {
            index++;
            if (this.panes[index].Enabled)
            {
              hasNext = true;
              break;
            }
          }
        }
        this.buttonNext.Enabled = hasNext;

        // For Help
        this.buttonHelp.Enabled = this.panes[this.currentWizardPane].Control is IHelpIDSupporter;
      }
    }

    private void InitSteps()
    {
      // Step labels are stacked 20 pixels apart below labelPerformSteps, so the first lands at its
      // Y plus 20 and the second at its Y plus 40. Each label is as wide as the space up to the
      // vertical separator.
      int top = this.labelPerformSteps.Location.Y;

      foreach (WizardPaneItem pane in panes)
      {
        top += 20;
        this.Controls.Add(pane.Label);
        pane.Label.Location = new Point(this.labelPerformSteps.Location.X, top);
        pane.Label.Size = new Size(this.groupboxVerticalSeparator.Left - this.labelPerformSteps.Left, this.labelPerformSteps.Size.Height);
      }
    }

    /// <summary>
    /// Order matters: the old pane is hidden and told PaneLeft, the new one is shown in bold, then
    /// the index, bounds, caption and buttons are updated. PaneEntered comes last, so the pane sees
    /// the dialog already switched. Indices out of range are ignored.
    /// </summary>
    private void DisplayWizardPane(int index)
    {
      if ((index >= 0) && (index < this.panes.Count))
      {
        WizardPaneLeft(this.currentWizardPane);
        this.panes[index].PaneSelected();
        this.currentWizardPane = index;
        PlaceWizardPane(this.panes[index].Control);
        if (this.panes[index].Control is IWizardCaptionStringProvider)
        {
          this.Text = ((IWizardCaptionStringProvider)(this.panes[index].Control)).CaptionString;
        }
        else
        {
          // Without a caption provider, the title is whatever the control's ToString returns.
          this.Text = this.panes[index].Control.ToString();
        }
        UpdateButtonStates();

        IWizardPane wizardPane = this.panes[index].Control as IWizardPane;
        if (wizardPane != null)
        {
          wizardPane.PaneEntered();
        }
      }
    }

    private void WizardPaneLeft(int index)
    {
      if ((index >= 0) && (index < this.panes.Count))
      {
        this.panes[index].PaneDeselected();
        IWizardPane wizardPane = this.panes[index].Control as IWizardPane;
        if (wizardPane != null)
        {
          wizardPane.PaneLeft();
        }
      }
    }

    private void PlaceWizardPane(Control control)
    {
      if (control != null)
      {
        // Bounds are copied at call time, which is why OnSizeChanged calls this again.
        control.Location = this.groupboxPane.Location;
        control.Size = this.groupboxPane.Size;
      }
    }

    #endregion

    #region Properties
    /// <summary>
    /// True unless the current pane implements IWizardInhibitNextPage and refuses. Both Next and
    /// Finish check it.
    /// </summary>
    private bool LeavePanePossible
    {
      get
      {
        // default is true if control is of no interest in this case
        bool leavePossible = true;
        if ((this.currentWizardPane >= 0) && (this.currentWizardPane < this.panes.Count))
        {
          if (this.panes[this.currentWizardPane].Control is IWizardInhibitNextPage)
          {
            leavePossible = ((IWizardInhibitNextPage)(this.panes[this.currentWizardPane].Control)).IsSwitchToNextPageAllowed;
          }
        }
        return leavePossible;
      }
    }
    #endregion

    #region Dispose and Initialize Form & Designer generated COde
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Designer Support
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.Button buttonCancel;
    private System.Windows.Forms.Label labelPerformSteps;
    private System.Windows.Forms.Button buttonHelp;
    private System.Windows.Forms.Button buttonBack;
    private System.Windows.Forms.Button buttonNext;
    private System.Windows.Forms.Button buttonFinish;
    /// <summary>
    /// Placeholder whose location and size each displayed pane takes.
    /// </summary>
    private System.Windows.Forms.GroupBox groupboxPane;
    private System.Windows.Forms.GroupBox groupboxHorizontalSeparator;
    /// <summary>
    /// Its left edge limits the step labels' width and sets how far the single-pane layout shrinks
    /// the form.
    /// </summary>
    private System.Windows.Forms.GroupBox groupboxVerticalSeparator;
    #endregion

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardDialog));
      this.buttonCancel = new System.Windows.Forms.Button();
      this.labelPerformSteps = new System.Windows.Forms.Label();
      this.buttonHelp = new System.Windows.Forms.Button();
      this.buttonBack = new System.Windows.Forms.Button();
      this.buttonNext = new System.Windows.Forms.Button();
      this.buttonFinish = new System.Windows.Forms.Button();
      this.groupboxPane = new System.Windows.Forms.GroupBox();
      this.groupboxHorizontalSeparator = new System.Windows.Forms.GroupBox();
      this.groupboxVerticalSeparator = new System.Windows.Forms.GroupBox();
      this.SuspendLayout();
      // 
      // buttonCancel
      // 
      resources.ApplyResources(this.buttonCancel, "buttonCancel");
      this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.buttonCancel.Name = "buttonCancel";
      this.buttonCancel.UseVisualStyleBackColor = true;
      this.buttonCancel.Click += new System.EventHandler(this.buttonClose_Click);
      // 
      // labelPerformSteps
      // 
      resources.ApplyResources(this.labelPerformSteps, "labelPerformSteps");
      this.labelPerformSteps.Name = "labelPerformSteps";
      // 
      // buttonHelp
      // 
      resources.ApplyResources(this.buttonHelp, "buttonHelp");
      this.buttonHelp.Name = "buttonHelp";
      this.buttonHelp.UseVisualStyleBackColor = true;
      this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
      // 
      // buttonBack
      // 
      resources.ApplyResources(this.buttonBack, "buttonBack");
      this.buttonBack.Name = "buttonBack";
      this.buttonBack.UseVisualStyleBackColor = true;
      this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
      // 
      // buttonNext
      // 
      resources.ApplyResources(this.buttonNext, "buttonNext");
      this.buttonNext.Name = "buttonNext";
      this.buttonNext.UseVisualStyleBackColor = true;
      this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
      // 
      // buttonFinish
      // 
      resources.ApplyResources(this.buttonFinish, "buttonFinish");
      this.buttonFinish.Name = "buttonFinish";
      this.buttonFinish.UseVisualStyleBackColor = true;
      this.buttonFinish.Click += new System.EventHandler(this.buttonFinish_Click);
      // 
      // groupboxPane
      // 
      resources.ApplyResources(this.groupboxPane, "groupboxPane");
      this.groupboxPane.Name = "groupboxPane";
      this.groupboxPane.TabStop = false;
      // 
      // groupboxHorizontalSeparator
      // 
      resources.ApplyResources(this.groupboxHorizontalSeparator, "groupboxHorizontalSeparator");
      this.groupboxHorizontalSeparator.Name = "groupboxHorizontalSeparator";
      this.groupboxHorizontalSeparator.TabStop = false;
      // 
      // groupboxVerticalSeparator
      // 
      resources.ApplyResources(this.groupboxVerticalSeparator, "groupboxVerticalSeparator");
      this.groupboxVerticalSeparator.Name = "groupboxVerticalSeparator";
      this.groupboxVerticalSeparator.TabStop = false;
      // 
      // WizardDialog
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.buttonCancel;
      this.Controls.Add(this.groupboxVerticalSeparator);
      this.Controls.Add(this.groupboxHorizontalSeparator);
      this.Controls.Add(this.groupboxPane);
      this.Controls.Add(this.buttonFinish);
      this.Controls.Add(this.buttonNext);
      this.Controls.Add(this.buttonBack);
      this.Controls.Add(this.buttonHelp);
      this.Controls.Add(this.labelPerformSteps);
      this.Controls.Add(this.buttonCancel);
      this.Name = "WizardDialog";
      this.ResumeLayout(false);
      this.PerformLayout();

    }
    #endregion
  }

  #region WizardPaneItem

  /// <summary>
  /// Pairs one pane control with its step label. The label turns bold while the pane is displayed
  /// and greys out while the pane is disabled.
  /// </summary>
  internal class WizardPaneItem : IDisposable
  {
    #region Members

    private Label label;
    private Control control;
    // The font this item last gave its label, released when the next one replaces it.
    private Font stepFont;

    #endregion

    #region Constructors & Destructors
    /// <summary>
    /// The label text is fixed here, so later caption changes are not reflected in the step list. A
    /// null control leaves the label empty.
    /// </summary>
    public WizardPaneItem(Control control)
    {
      Control = control;

      label = new Label();

      if (Control != null)
      {
        if (Control is IWizardCaptionStringProvider)
        {
          label.Text = ((IWizardCaptionStringProvider)Control).CaptionString;
        }
        else
        {
          label.Text = Control.ToString();
        }
      }
    }
    #endregion

    #region Properties
    public Label Label
    {
      get { return label; }
      set { label = value; }
    }

    public Control Control
    {
      get
      { return control; }
      private set
      { control = value; }
    }

    /// <summary>
    /// A pane that does not implement IWizardEnabledControl is always enabled.
    /// </summary>
    public bool Enabled
    {
      get
      {
        bool enabled = true;

        IWizardEnabledControl enabledControl = Control as IWizardEnabledControl;
        if (enabledControl != null)
        {
          enabled = enabledControl.PaneEnabled;
        }

        return enabled;
      }
    }
    #endregion

    #region Methods
    public void PaneSelected()
    {
      Control.Visible = true;
      Control.Focus();
      Font replacedFont = this.stepFont;
      // A new font is derived from the label's current font each time. The previous one is
      // disposed only after the label has switched to the new one, so the label never holds a
      // disposed font.
      this.Label.Font = this.stepFont = new Font(Label.Font, FontStyle.Bold);
      replacedFont?.Dispose();
    }

    public void PaneDeselected()
    {
      Control.Visible = false;
      Font replacedFont = this.stepFont;
      this.Label.Font = this.stepFont = new Font(Label.Font, FontStyle.Regular);
      replacedFont?.Dispose();
    }

    /// <summary>
    /// Disposes only the label and its font. The pane control belongs to the caller.
    /// </summary>
    public void Dispose()
    {
      // The pane control is not disposed here.
      this.label.Dispose();
      this.stepFont?.Dispose();
    }

    internal void UpdateEnabledStatus()
    {
      // A disabled pane's step label is drawn greyed out.
      this.Label.Enabled = this.Enabled;
    }

    /// <summary>
    /// Called from the dialog's OnLoad so labels match the panes' enabled state before the first
    /// pane is shown.
    /// </summary>
    internal void Init()
    {
      UpdateEnabledStatus();
    }
    #endregion
  }

  #endregion

}
