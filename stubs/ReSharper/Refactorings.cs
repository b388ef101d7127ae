// Stand-in of the ReSharper host: the refactoring workflow, its wizard dialog (Windows Forms) and the
// page that previews textual changes.
using System;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.ReSharper.ActionManagement;
using JetBrains.ReSharper.CommonControls.Validation;
using JetBrains.ReSharper.Editor;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Psi.CSharp.Impl;
using JetBrains.ReSharper.Psi.Search;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Refactorings.Util;
using JetBrains.ReSharper.Shell.Progress;

namespace JetBrains.ReSharper.Refactorings.Conflicts
{
  public interface IConflictSearcher { }
}

namespace JetBrains.ReSharper.Refactorings.Workflow
{
  public interface IInitializationContext { }

  [Flags]
  public enum CustomPageCommitFlags { NONE = 0 }

  public interface ICustomPage
  {
    string Title { get; }
    string Description { get; }
    Control UI { get; }
    bool ContinueEnabled { get; }
    event EventHandler ContinueEnabledChanged;
    bool Initialize(IProgressIndicator progressIndicator);
    bool ConfirmBeforeShow();
    ICustomPage Commit(IProgressIndicator progressIndicator, CustomPageCommitFlags flags);
  }

  public interface IRefactoringWorkflow
  {
    string Title { get; }
    ICustomPage FirstPendingCustomPage { get; }
    bool Initialize(IDataContext context, IInitializationContext initializationContext);
    bool PreExecute();
    void Execute(IProgressIndicator progressIndicator);
    void PostExecute();
  }

  /// <summary>A found text that may be changed; the user can leave it out (Included).</summary>
  public class TextualRefactoringChange
  {
    public TextualRefactoringChange(FindResultText occurence)
    {
      File = occurence.File;
      RangeMarker = ((CSharpFile)occurence.File).Document.CreateRangeMarker(occurence.DocumentRange.TextRange);
      Included = true;
    }

    public IFile File { get; }
    public IRangeMarker RangeMarker { get; }
    public bool Included { get; set; }
  }

  /// <summary>Lists the changes with check boxes; unchecking one leaves it out.</summary>
  public class TextualChangesPage : ICustomPage
  {
    private readonly CheckedListBox list_ = new CheckedListBox { Name = "lstChanges", Dock = DockStyle.Fill, CheckOnClick = true };

    public TextualChangesPage(TextualRefactoringChange[] changes, ISolution solution)
    {
      foreach (TextualRefactoringChange change in changes)
        list_.Items.Add(new TextualChangePresenter(change), change.Included);
      list_.ItemCheck += (sender, e) =>
        ((TextualChangePresenter)list_.Items[e.Index]).Change.Included = e.NewValue == CheckState.Checked;
    }

    public string Title => "Preview";
    public string Description => "Choose the occurrences to replace.";
    public Control UI => list_;
    public bool ContinueEnabled => true;
    public event EventHandler ContinueEnabledChanged { add { } remove { } }
    public bool Initialize(IProgressIndicator progressIndicator) => true;
    public bool ConfirmBeforeShow() => true;
    public ICustomPage Commit(IProgressIndicator progressIndicator, CustomPageCommitFlags flags) => null;
  }

  /// <summary>Shows the workflow's pages in a modal wizard, then runs it.</summary>
  public class WorkflowProcessor
  {
    private readonly IRefactoringWorkflow workflow_;

    public WorkflowProcessor(IRefactoringWorkflow workflow, ISolution solution) { workflow_ = workflow; }

    /// <summary>False when the user cancelled or a page refused to show.</summary>
    public bool Execute()
    {
      IProgressIndicator progress = NullProgressIndicator.INSTANCE;
      for (ICustomPage page = workflow_.FirstPendingCustomPage; page != null; page = page.Commit(progress, CustomPageCommitFlags.NONE))
      {
        if (!page.Initialize(progress) || !page.ConfirmBeforeShow())
          return false;
        using (var form = new WizardForm(workflow_.Title, page))
          if (form.ShowDialog() != DialogResult.OK)
            return false;
      }
      if (!workflow_.PreExecute())
        return false;
      workflow_.Execute(progress);
      workflow_.PostExecute();
      return true;
    }
  }
}

namespace JetBrains.ReSharper.Refactorings
{
  using JetBrains.ReSharper.Refactorings.Workflow;

  /// <summary>One wizard page: title, description, the page's UI, the failing validators' messages, Next and Cancel.</summary>
  public class WizardForm : Form
  {
    private readonly ICustomPage page_;
    private readonly Button next_ = new Button { Name = "btnNext", DialogResult = DialogResult.None };
    private readonly Label messages_ = new Label { Name = "lblMessages", Dock = DockStyle.Bottom, Height = 40, ForeColor = Color.DarkRed };

    public WizardForm(string title, ICustomPage page)
    {
      page_ = page;
      Text = title;
      next_.Text = page is TextualChangesPage ? "Finish" : "Next >";
      Size = new Size(600, 520);
      var header = new Label { Dock = DockStyle.Top, Height = 40, Text = page.Title + Environment.NewLine + page.Description };
      var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
      var cancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel };
      buttons.Controls.Add(cancel);
      buttons.Controls.Add(next_);
      page.UI.Dock = DockStyle.Fill;
      Controls.Add(page.UI);
      Controls.Add(header);
      Controls.Add(messages_);
      Controls.Add(buttons);
      AcceptButton = next_;
      CancelButton = cancel;
      next_.Click += (sender, e) => { if (Refresh(page)) DialogResult = DialogResult.OK; };
      page.ContinueEnabledChanged += (sender, e) => Refresh(page);
      Load += (sender, e) => Refresh(page);
    }

    /// <summary>Re-reads ContinueEnabled and shows the messages of the failing validators.</summary>
    private bool Refresh(ICustomPage page)
    {
      bool enabled = page.ContinueEnabled;
      next_.Enabled = enabled;
      messages_.Text = string.Empty;
      if (page is IValidatorProvider provider)
        foreach (IValidator validator in FormValidatorFactory.GetFormValidator(provider).FailedValidators())
          messages_.Text += validator.Message + Environment.NewLine;
      return enabled;
    }

    protected override void Dispose(bool disposing)
    {
      Controls.Remove(page_.UI);
      base.Dispose(disposing);
    }
  }
}

namespace JetBrains.ReSharper.Refactorings.Util
{
  using JetBrains.ReSharper.Refactorings.Workflow;

  /// <summary>Shows a change as "file(line): text of the line".</summary>
  public class TextualChangePresenter
  {
    public TextualChangePresenter(TextualRefactoringChange change) { Change = change; }

    public TextualRefactoringChange Change { get; }

    public override string ToString()
    {
      IDocument document = Change.RangeMarker.Document;
      int line = document.GetCoordsByOffset(Change.RangeMarker.Range.StartOffset).Line;
      int start = document.GetLineStartOffset(line);
      string text = document.GetText();
      int end = text.IndexOf('\n', start);
      return Change.File.ProjectItem.Name + "(" + (line + 1) + "): " + text.Substring(start, (end < 0 ? text.Length : end) - start).Trim();
    }
  }
}
