// Stand-in of the ReSharper host: the daemon (highlighting severities, stages and their processes)
// and the context action framework.
using System;
using System.Collections.Generic;
using JetBrains.ReSharper.Editor;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.TextControl;
using JetBrains.ReSharper.Util;

namespace JetBrains.ReSharper.Daemon
{
  public enum Severity { DO_NOT_SHOW, WARNING, ERROR }

  public enum OverlapResolvePolicy { WARNING }

  public enum ErrorStripeRequest { STRIPE_AND_ERRORS }

  public interface IHighlighting
  {
    DocumentRange Range { get; }
    string ToolTip { get; }
  }

  public interface IConfigurableSeverityHighlighting : IHighlighting
  {
    Severity Severity { get; }
    string SeverityId { get; }
  }

  /// <summary>Severities by id; an id that nobody registered is not shown.</summary>
  public class HighlightingSettingsManager
  {
    public static readonly HighlightingSettingsManager Instance = new HighlightingSettingsManager();
    private readonly Dictionary<string, Severity> severities_ = new Dictionary<string, Severity>();

    public HighlightingSettingsManager() { Settings = new HighlightingSettings(severities_); }

    public HighlightingSettings Settings { get; }

    public void RegisterConfigurableSeverity(string id, string group, string title, string description, Severity defaultSeverity)
    {
      severities_[id] = defaultSeverity;
    }
  }

  public class HighlightingSettings
  {
    private readonly Dictionary<string, Severity> severities_;
    internal HighlightingSettings(Dictionary<string, Severity> severities) { severities_ = severities; }
    public Severity GetSeverity(string id) => severities_.TryGetValue(id, out Severity severity) ? severity : Severity.DO_NOT_SHOW;
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class DaemonStageAttribute : Attribute { }

  public interface IDaemonProcess
  {
    IProjectFile ProjectFile { get; }
  }

  public interface IDaemonStageProcess
  {
    /// <summary>Runs the process and gives the highlightings it found.</summary>
    IList<IHighlighting> Execute();
  }

  public interface IDaemonStage
  {
    IDaemonStageProcess CreateProcess(IDaemonProcess process);
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class ContextActionDataBuilderAttribute : Attribute { }

  public interface IContextActionDataBuilder
  {
    void Build(ISolution solution, ITextControl textControl, IUserDataHolder cache);
  }

  public interface IBulbItem
  {
    void Execute(ISolution solution, ITextControl textControl);
    string Text { get; }
  }
}

namespace JetBrains.ReSharper.Daemon.CSharp.Stages
{
  /// <summary>The stage that collects a file's structure; other stages name it to run after it.</summary>
  public class FileStructureCollectorStage { }

  public abstract class CSharpDaemonStageBase : IDaemonStage
  {
    public abstract IDaemonStageProcess CreateProcess(IDaemonProcess process);
    public abstract ErrorStripeRequest NeedsErrorStripe(IProjectFile projectFile);
    public virtual Type[] StagesBefore => EmptyArray<Type>.Instance;
    public virtual Type[] StagesAfter => EmptyArray<Type>.Instance;
    public virtual bool RunForInvisibleDocuments => true;

    protected bool IsSupported(IProjectFile projectFile) =>
      projectFile != null && projectFile.LanguageType == ProjectFileType.CSHARP;
  }

  public abstract class CSharpDaemonStageProcessBase : IDaemonStageProcess, IRecursiveElementProcessor
  {
    private readonly List<IHighlighting> highlightings_ = new List<IHighlighting>();

    protected CSharpDaemonStageProcessBase(IDaemonProcess process) { DaemonProcess = process; }

    public IDaemonProcess DaemonProcess { get; }
    public bool FullyRehighlighted { get; set; }

    public IList<IHighlighting> Execute()
    {
      var file = (ICSharpFile)PsiManager.GetInstance(DaemonProcess.ProjectFile.GetSolution()).GetPsiFile(DaemonProcess.ProjectFile);
      if (file != null)
        ProcessFile(file);
      return highlightings_;
    }

    public abstract void ProcessFile(ICSharpFile file);

    public void ProcessBeforeInterior(IElement element)
    {
      if (element is ILiteralExpression literal)
        VisitLiteralExpression(literal);
    }

    public virtual void VisitLiteralExpression(ILiteralExpression expression) { }

    protected void AddHighlighting(IHighlighting highlighting) => highlightings_.Add(highlighting);

    /// <summary>The host runs the process over whole files, so a rehighlighted range needs no bookkeeping.</summary>
    protected void AddRehighlightedRange(TextRange range) { }
  }
}

namespace JetBrains.ReSharper.ContextActions.CSharp
{
  using JetBrains.ReSharper.Daemon;

  [AttributeUsage(AttributeTargets.Class)]
  public class ContextActionAttribute : Attribute
  {
    public string Group { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
  }

  /// <summary>What a context action sees: the solution, the caret or selection, and an element factory.</summary>
  public class ContextActionDataProvider
  {
    private readonly ITextControl textControl_;

    public ContextActionDataProvider(ISolution solution, ITextControl textControl)
    {
      Solution = solution;
      textControl_ = textControl;
    }

    public ISolution Solution { get; }
    public CSharpElementFactory ElementFactory => CSharpElementFactory.GetInstance(Solution);

    /// <summary>The element of type T at the caret (or the selection's start), or at the character before it.</summary>
    public T GetSelectedElement<T>(bool allowCaretAfter, bool strict) where T : class, IElement
    {
      IFile file = PsiManager.GetInstance(Solution).GetPsiFile(textControl_.Document);
      int offset = textControl_.SelectionModel.Range.StartOffset;
      T element = file?.FindTokenAt(offset)?.GetContainingElement<T>(true);
      if (element == null && allowCaretAfter && offset > 0)
        element = file?.FindTokenAt(offset - 1)?.GetContainingElement<T>(true);
      return element;
    }
  }

  public abstract class ContextActionBase
  {
    protected ContextActionBase(ISolution solution, ITextControl textControl)
    {
      Provider = new ContextActionDataProvider(solution, textControl);
    }

    protected ContextActionDataProvider Provider { get; }

    public abstract IBulbItem[] Items { get; }

    public virtual bool IsAvailable(IUserDataHolder cache) => IsAvailableInternal();

    protected abstract bool IsAvailableInternal();

    protected abstract void ExecuteInternal(params object[] param);

    public void Execute(ISolution solution, ITextControl textControl, string text, params object[] param) => ExecuteInternal(param);
  }

  public abstract class OneItemContextActionBase : ContextActionBase, IBulbItem
  {
    protected OneItemContextActionBase(ISolution solution, ITextControl textControl) : base(solution, textControl) { }

    public abstract string Text { get; }

    public override IBulbItem[] Items => new IBulbItem[] { this };

    protected abstract void ExecuteInternal();

    protected override void ExecuteInternal(params object[] param) => ExecuteInternal();

    public void Execute(ISolution solution, ITextControl textControl) => Execute(solution, textControl, Text);
  }
}
