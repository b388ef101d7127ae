/*
 * Lets the user choose a ResX file and a key for the string literal held by a
 * MoveStringToResourceWorkflow, and optionally apply the move to identical strings in the same
 * project. Initialize fills the file list from the literal's project, ConfirmBeforeShow preselects
 * a file, and each file selection reloads the grid of existing entries and the key suggestions.
 * Key or file changes raise ContinueEnabledChanged so the host can re-query ContinueEnabled, which
 * asks the form validator built for this control. Commit copies the choices into the shared
 * workflow and, when identical strings should move too, returns a follow-up page listing them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JetBrains.ReSharper.CodeInsight.Services.Util;
using JetBrains.ReSharper.CommonControls.Validation;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Refactorings.Workflow;
using JetBrains.ReSharper.Shell;
using JetBrains.ReSharper.Shell.Progress;
using JetBrains.ReSharper.Util;
using FENLAVIA.ReSharperPlugin.Utils;
using FENLAVIA.ReSharperPlugin.Validators;
using FENLAVIA.ReSharperPlugin.Visitors;

namespace FENLAVIA.ReSharperPlugin.Refactoring.UI
{
  #region Class MoveStringToResourceInitialPage - Implementation

  public class MoveStringToResourceInitialPage : UserControl, ICustomPage, IValidatorProvider
  {
    #region Constants

    /// <summary>
    /// Global settings key that remembers the "apply for all same strings" checkbox between runs;
    /// read in the constructor and written back in Commit.
    /// </summary>
    private const string SEARCH_SAME_STRINGS_SETTING = "DT.ReSharperPlugin.CSharp.MoveStringToResource.MoveSameStrings";

    #endregion
    #region Private Fields

    private readonly MoveStringToResourceWorkflow workflow_;
    private CheckBox chkMoveSameStrings;
    private GroupBox groupBox1;
    private DataGridView dgvResourceStrings;
    private DataGridViewTextBoxColumn Key;
    private DataGridViewTextBoxColumn Value;

    [TextIsValidNameAttribute(
      "Use valid name for resource key",
      ValidatorSeverity.NONBLOCKING),
    UsePresentResourceKey(
      "Use '{0}' resource key for this string",
      ValidatorSeverity.NONBLOCKING),
    TextNotEmptyAttribute(
      "Key should not be empty",
      ValidatorSeverity.IMPOSSIBLE),
    IsResourceKeyNotUsed(
      "This key used for an other string",
      ValidatorSeverity.IMPOSSIBLE)]
    private ComboBox cmbResourceKey;

    [ValidResxFile(
      "File is not valid ResX file",
      ValidatorSeverity.IMPOSSIBLE)]
    private ComboBox cmbResourceFile;

    private string description_;

    #endregion
    #region Destructor

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #endregion
    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.Windows.Forms.Label lblResourceFile;
      System.Windows.Forms.Label lblResourceKey;
      this.cmbResourceFile = new System.Windows.Forms.ComboBox();
      this.chkMoveSameStrings = new System.Windows.Forms.CheckBox();
      this.groupBox1 = new System.Windows.Forms.GroupBox();
      this.dgvResourceStrings = new System.Windows.Forms.DataGridView();
      this.Key = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.Value = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.cmbResourceKey = new System.Windows.Forms.ComboBox();
      lblResourceFile = new System.Windows.Forms.Label();
      lblResourceKey = new System.Windows.Forms.Label();
      this.groupBox1.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.dgvResourceStrings)).BeginInit();
      this.SuspendLayout();
      // 
      // lblResourceFile
      // 
      lblResourceFile.Location = new System.Drawing.Point(0, 3);
      lblResourceFile.Name = "lblResourceFile";
      lblResourceFile.Size = new System.Drawing.Size(80, 16);
      lblResourceFile.TabIndex = 3;
      lblResourceFile.Text = "Resource File:";
      // 
      // lblResourceKey
      // 
      lblResourceKey.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      lblResourceKey.Location = new System.Drawing.Point(0, 270);
      lblResourceKey.Name = "lblResourceKey";
      lblResourceKey.Size = new System.Drawing.Size(80, 16);
      lblResourceKey.TabIndex = 0;
      lblResourceKey.Text = "Resource Key:";
      // 
      // cmbResourceFile
      // 
      this.cmbResourceFile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      this.cmbResourceFile.FormattingEnabled = true;
      this.cmbResourceFile.Location = new System.Drawing.Point(86, 0);
      this.cmbResourceFile.Name = "cmbResourceFile";
      this.cmbResourceFile.Size = new System.Drawing.Size(286, 21);
      this.cmbResourceFile.TabIndex = 4;
      this.cmbResourceFile.SelectedIndexChanged += new System.EventHandler(this.OnCmbResourceFileSelectedIndexChanged);
      // 
      // chkMoveSameStrings
      // 
      this.chkMoveSameStrings.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.chkMoveSameStrings.AutoSize = true;
      this.chkMoveSameStrings.Checked = true;
      this.chkMoveSameStrings.CheckState = System.Windows.Forms.CheckState.Checked;
      this.chkMoveSameStrings.Location = new System.Drawing.Point(0, 310);
      this.chkMoveSameStrings.Name = "chkMoveSameStrings";
      this.chkMoveSameStrings.Size = new System.Drawing.Size(204, 17);
      this.chkMoveSameStrings.TabIndex = 2;
      this.chkMoveSameStrings.Text = "Apply for all same strings in project {0}";
      // 
      // groupBox1
      // 
      this.groupBox1.Anchor = ((AnchorStyles) ((((AnchorStyles.Top | AnchorStyles.Bottom) 
            | AnchorStyles.Left) 
            | AnchorStyles.Right)));
      this.groupBox1.Controls.Add(this.dgvResourceStrings);
      this.groupBox1.Location = new System.Drawing.Point(3, 29);
      this.groupBox1.Name = "groupBox1";
      this.groupBox1.Size = new System.Drawing.Size(542, 227);
      this.groupBox1.TabIndex = 5;
      this.groupBox1.TabStop = false;
      this.groupBox1.Text = "Resource File Strings:";
      // 
      // dgvResourceStrings
      // 
      this.dgvResourceStrings.AllowUserToAddRows = false;
      this.dgvResourceStrings.AllowUserToDeleteRows = false;
      this.dgvResourceStrings.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.dgvResourceStrings.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Key,
            this.Value});
      this.dgvResourceStrings.Dock = System.Windows.Forms.DockStyle.Fill;
      this.dgvResourceStrings.Location = new System.Drawing.Point(3, 16);
      this.dgvResourceStrings.Name = "dgvResourceStrings";
      this.dgvResourceStrings.ReadOnly = true;
      this.dgvResourceStrings.Size = new System.Drawing.Size(536, 208);
      this.dgvResourceStrings.TabIndex = 0;
      // 
      // Key
      // 
      this.Key.FillWeight = 20F;
      this.Key.HeaderText = "Key";
      this.Key.MinimumWidth = 100;
      this.Key.Name = "Key";
      this.Key.ReadOnly = true;
      this.Key.Width = 200;
      // 
      // Value
      // 
      this.Value.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.Value.FillWeight = 80F;
      this.Value.HeaderText = "Value";
      this.Value.MinimumWidth = 200;
      this.Value.Name = "Value";
      this.Value.ReadOnly = true;
      // 
      // cmbResourceKey
      // 
      this.cmbResourceKey.Anchor = ((AnchorStyles) ((AnchorStyles.Bottom | AnchorStyles.Left)));
      this.cmbResourceKey.FormattingEnabled = true;
      this.cmbResourceKey.Location = new System.Drawing.Point(86, 267);
      this.cmbResourceKey.Name = "cmbResourceKey";
      this.cmbResourceKey.Size = new System.Drawing.Size(286, 21);
      this.cmbResourceKey.TabIndex = 1;
      this.cmbResourceKey.SelectedIndexChanged += new System.EventHandler(this.OnTxtResourceKeyTextChanged);
      this.cmbResourceKey.TextUpdate += new System.EventHandler(this.OnTxtResourceKeyTextChanged);
      // 
      // MoveStringToResourceInitialPage
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.cmbResourceKey);
      this.Controls.Add(this.groupBox1);
      this.Controls.Add(this.chkMoveSameStrings);
      this.Controls.Add(lblResourceKey);
      this.Controls.Add(lblResourceFile);
      this.Controls.Add(this.cmbResourceFile);
      this.Name = "MoveStringToResourceInitialPage";
      this.Size = new System.Drawing.Size(548, 330);
      this.groupBox1.ResumeLayout(false);
      ((System.ComponentModel.ISupportInitialize)(this.dgvResourceStrings)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private System.ComponentModel.IContainer components = null;

    #endregion
    #region Constructor

    public MoveStringToResourceInitialPage()
    {
      InitializeComponent();
    }

    /// <summary>
    /// The designer text of chkMoveSameStrings carries a {0} placeholder, filled here with the
    /// project name of the literal; the parameterless constructor leaves workflow_ null and skips
    /// this.
    /// </summary>
    public MoveStringToResourceInitialPage(MoveStringToResourceWorkflow workflow)
      : this()
    {
      if (workflow == null)
        throw new ArgumentNullException("workflow");
      workflow_ = workflow;
      chkMoveSameStrings.Checked = GlobalSettingsTable.Instance.GetBoolean(SEARCH_SAME_STRINGS_SETTING, true);
      description_ = String.Format("Specify resource file and key for string {0}.", Workflow.StringLiteral.GetText());
      chkMoveSameStrings.Text = String.Format(
        chkMoveSameStrings.Text,
        Workflow.StringLiteral.GetProject().Name);
    }

    #endregion
    #region Implementation of ICustomPage

    public MoveStringToResourceWorkflow Workflow
    {
      get
      {
        return workflow_;
      }
    }

    public string Title
    {
      get
      {
        return "Choose resource file and key";
      }
    }

    public string Description
    {
      get
      {
        return description_;
      }
    }

    public Control UI
    {
      get
      {
        return this;
      }
    }

    public bool ContinueEnabled
    {
      get
      {
        FormValidator formValidator = FormValidatorFactory.GetFormValidator(this);
        return ((formValidator != null) && formValidator.IsValid(false));
      }
    }

    public IValidator[] Validators
    {
      get
      {
        return AutomaticValidatorAssigner.BuildValidators(this);
      }
    }

    public ResxFileItem SelectedResxFile
    {
      get { return (ResxFileItem)cmbResourceFile.SelectedItem; }
    }

    public event EventHandler ContinueEnabledChanged;

    /// <summary>
    /// Adds one ResxFileItem per ResX file found in the literal's project; returns false when the
    /// project has none, and the progress indicator is stopped even if the search throws.
    /// </summary>
    public bool Initialize(IProgressIndicator progressIndicator)
    {
      try
      {
        Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceInitialPage::Initialize");
        progressIndicator.Start(1);
        List<IProjectFile> resxFiles = ResxFileUtil.FindAllResxFiles(Workflow.StringLiteral.GetProject());
        foreach (IProjectFile resxFile in resxFiles)
          cmbResourceFile.Items.Add(new ResxFileItem(resxFile));
        return (resxFiles.Count > 0);
      }
      finally
      {
        progressIndicator.Stop();
        Logger.EndEvent();
      }
    }

    /// <summary>
    /// Preselects the first file that already has a key for the literal's value, else the first
    /// file in the list. Setting the selection raises SelectedIndexChanged, which loads that file's
    /// strings and key suggestions. Returns false when the literal has no value or the list is
    /// empty.
    /// </summary>
    public bool ConfirmBeforeShow()
    {
      try
      {
        Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceInitialPage::ConfirmBeforeShow");
        string literalValue = workflow_.StringLiteral.GetValueSafety();
        if (literalValue != null)
        {
          foreach (ResxFileItem resxFileItem in cmbResourceFile.Items)
          {
            ICollection<string> stringKeys = resxFileItem.File.FindStringKeys(literalValue);
            if (stringKeys != null && stringKeys.Count > 0)
            {
              cmbResourceFile.SelectedItem = resxFileItem;
              return true;
            }
          }
          if (cmbResourceFile.Items.Count > 0)
          {
            cmbResourceFile.SelectedIndex = 0;
            return true;
          }
        }
      }
      finally
      {
        Logger.EndEvent();
      }
      return false;
    }

    public bool RefreshContents(IProgressIndicator progressIndicator)
    {
      return true;
    }

    /// <summary>
    /// Stores key, file and the checkbox state in the workflow and persists the checkbox for next
    /// time. The workflow's change set is cleared first so a repeated Commit does not keep stale
    /// entries.
    /// </summary>
    public ICustomPage Commit(
      IProgressIndicator progressIndicator,
      CustomPageCommitFlags flags)
    {
      try
      {
        Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceInitialPage::Commit");
        progressIndicator.Start(1);
        string key = cmbResourceKey.Text;
        ResxFileItem resxFileItem = (ResxFileItem)cmbResourceFile.SelectedItem;
        bool moveAll = chkMoveSameStrings.Checked;
        GlobalSettingsTable.Instance.SetBoolean(SEARCH_SAME_STRINGS_SETTING, moveAll);
        // Starts with an empty change set; the searched occurrences are added to Workflow.Changes
        // just below.
        workflow_.SetParameters(key, resxFileItem.File, moveAll, new HashSet<StringLiteralChange>());

        SubProgressIndicator replaceProgress = new SubProgressIndicator(progressIndicator, 1);
        try
        {
          Workflow.Changes.Clear();
          if (moveAll)
          {
            var stringLiteral = Workflow.StringLiteral;
            var project = stringLiteral.GetProject();
            // Collects the other literals in the project that FindAllExclude returns; only when it
            // returns at least one is a TextualChangesPage shown for them.
            var stringLiteralChanges = StringLiteralSearcher.FindAllExclude(stringLiteral, project, replaceProgress);
            Workflow.Changes.AddAll(stringLiteralChanges);
            if (Workflow.Changes.Count > 0)
              return new TextualChangesPage(Workflow.Changes.ToArray(), project.GetSolution());
          }
        }
        finally
        {
          if (replaceProgress != null)
            replaceProgress.Dispose();
        }
      }
      finally
      {
        progressIndicator.Stop();
        Logger.EndEvent();
      }
      // Reached when moving identical strings is unchecked or no other occurrence was found, so no
      // further page follows.
      return null;
    }

    #endregion
    #region Helper Methods

    /// <summary>
    /// Copies the delegate before the null check is not done here, so handlers are invoked directly
    /// from the field.
    /// </summary>
    protected void OnContinueEnabledChanged(EventArgs args)
    {
      if (ContinueEnabledChanged != null)
        ContinueEnabledChanged(this, args);
    }

    #endregion
    #region Event Handlers

    /// <summary>
    /// Resets the cached values of every file item, not only the selected one, under a read lock,
    /// then rebuilds the grid and key list for the new selection.
    /// </summary>
    private void OnCmbResourceFileSelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceInitialPage::OnCmbResourceFileSelectedIndexChanged");
        using (ReadLockCookie.Create())
        {
          foreach (ResxFileItem resxFileItem in cmbResourceFile.Items)
          {
            resxFileItem.ResetValues();
          }
          LoadResourceStrings();
          OnContinueEnabledChanged(EventArgs.Empty);
        }
      }
      finally
      {
        Logger.EndEvent();
      }
    }

    /// <summary>
    /// Wired to both SelectedIndexChanged and TextUpdate, so picking a suggested key and typing a
    /// key both make the host re-evaluate ContinueEnabled.
    /// </summary>
    private void OnTxtResourceKeyTextChanged(object sender, EventArgs e)
    {
      try
      {
        Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceInitialPage::OnTxtResourceKeyTextChanged");
        OnContinueEnabledChanged(EventArgs.Empty);
      }
      finally
      {
        Logger.EndEvent();
      }
    }

    /// <summary>
    /// Fills the grid with the selected file's entries, values escaped as literals. Key suggestions
    /// come in a fixed order: keys the file offers for the literal's value first, then property
    /// name suggestions for the literal. The first item is selected; with no suggestions a
    /// generated StringN key is used instead.
    /// </summary>
    private void LoadResourceStrings()
    {
      try
      {
        Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceInitialPage::LoadResourceStrings");
        cmbResourceKey.Items.Clear();
        dgvResourceStrings.Rows.Clear();
        ResxFileItem resxFileItem = (ResxFileItem)cmbResourceFile.SelectedItem;
        foreach (KeyValuePair<string, string> pair in resxFileItem.Values)
        {
          dgvResourceStrings.Rows.Add(pair.Key, StringLiteralConverter.Escape(pair.Value));
        }
        string literalValue = Workflow.StringLiteral.GetValueSafety();
        if (literalValue != null)
          cmbResourceKey.Items.AddRange(resxFileItem.File.GetResourceKeySuggestions(literalValue));
        cmbResourceKey.Items.AddRange(Workflow.StringLiteral.GetPropertyNameSuggestions());
        if (cmbResourceKey.Items.Count > 0)
          cmbResourceKey.SelectedIndex = 0;
        else
        {
          string uniqueResourceKey = GetUniqueResourceKey(resxFileItem);
          if (uniqueResourceKey != null)
          {
            cmbResourceKey.Items.Add(uniqueResourceKey);
            cmbResourceKey.SelectedIndex = 0;
          }
        }
      }
      finally
      {
        Logger.EndEvent();
      }
    }

    /// <summary>
    /// Tries String1, String2, and so on, returning the first name absent from the file's values;
    /// for a file holding String1 and String2 it returns String3. Returns null once String1 through
    /// String99999 are all taken.
    /// </summary>
    private static string GetUniqueResourceKey(ResxFileItem resxFileItem)
    {
      for (int i = 1; i < 100000; i++)
      {
        string key = "String" + i;
        if (!resxFileItem.Values.ContainsKey(key))
          return key;
      }
      return null;
    }

    #endregion
  }

  #endregion
}
