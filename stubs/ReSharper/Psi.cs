// Stand-in of the ReSharper host: the PSI interfaces the plug-in names and the services around them.
// The tree itself is a thin layer over Roslyn's syntax (PsiImpl.cs).
using System;
using System.Collections.Generic;
using JetBrains.ReSharper.Editor;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Psi.CSharp.Impl;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Shell.Progress;
using JetBrains.ReSharper.Util;

namespace JetBrains.ReSharper.Psi
{
  public sealed class ConstantValue
  {
    private readonly string string_;
    public ConstantValue(string stringValue) { string_ = stringValue; }
    public bool IsString() => string_ != null;
    public string StringValue() => string_;
  }

  public interface IDeclaredElement { }

  public interface ITypeElement : IDeclaredElement { }

  public interface IParametersOwner
  {
    IList<IParameter> Parameters { get; }
  }

  public interface IParameter
  {
    IParametersOwner ContainingParametersOwner { get; }
  }

  public sealed class PsiLanguageType { }

  public sealed class DeclaredElementPresenterStyle { }

  public static class DeclaredElementPresenter
  {
    public static readonly DeclaredElementPresenterStyle KIND_QUALIFIED_NAME_PRESENTER = new DeclaredElementPresenterStyle();

    public static string Format(PsiLanguageType language, DeclaredElementPresenterStyle style, IDeclaredElement element) =>
      ((DeclaredElement)element).QualifiedName;
  }

  /// <summary>Gives the PSI file of a C# project file or document, one per document.</summary>
  public class PsiManager
  {
    private readonly ISolution solution_;
    private readonly Dictionary<IDocument, CSharpFile> files_ = new Dictionary<IDocument, CSharpFile>();

    public PsiManager(ISolution solution) { solution_ = solution; }

    public static PsiManager GetInstance(ISolution solution) => ((Solution)solution).Psi;

    public IFile GetPsiFile(IProjectFile projectFile)
    {
      if (projectFile == null || projectFile.LanguageType != ProjectFileType.CSHARP)
        return null;
      IDocument document = DocumentManager.GetInstance(solution_).GetDocument(projectFile);
      if (!files_.TryGetValue(document, out CSharpFile file))
        files_.Add(document, file = new CSharpFile(this, (Document)document));
      return file;
    }

    public IFile GetPsiFile(IDocument document) => GetPsiFile(((Document)document).ProjectFile);

    /// <summary>PSI files follow their documents on every read, so nothing is pending here.</summary>
    public void CommitAllDocuments() { }

    /// <summary>
    /// Does nothing here, like WaitForCaches below, because this stub keeps no caches to build or
    /// wait for.
    /// </summary>
    public void UpdateCaches() { }

    public void WaitForCaches() { }
  }
}

namespace JetBrains.ReSharper.Psi.Tree
{
  public interface IElement
  {
    ITreeNode ToTreeNode();
    T GetContainingElement<T>(bool returnThis) where T : IElement;
    IFile GetContainingFile();
    IProject GetProject();
    PsiManager GetManager();
    bool IsValid();
    string GetText();
    TextRange GetTreeTextRange();
    int GetTreeStartOffset();
    DocumentRange GetDocumentRange();
    CharArrayRange GetTextAsCharArrayRange();
  }

  public interface ITreeNode : IElement
  {
    ITreeNode Parent { get; }
    ITreeNode FirstChild { get; }
    ITreeNode NextSibling { get; }
  }

  public interface ITokenNode : ITreeNode
  {
    ITokenNode GetNextToken();
    ITokenNode GetPrevToken();
  }

  public interface IExpression : ITreeNode { }

  public interface IDeclaration : ITreeNode
  {
    string DeclaredName { get; }
  }

  public interface ITypeDeclaration : IDeclaration
  {
    ITypeElement DeclaredElement { get; }
  }

  public interface IRecursiveElementProcessor
  {
    void ProcessBeforeInterior(IElement element);
  }

  public interface IFile : ITreeNode
  {
    IProjectFile ProjectItem { get; }
    TextRange Translate(DocumentRange range);
    DocumentRange GetDocumentRange(TextRange range);
    IElement FindTokenAt(int offset);
    IElement FindTokenAt(DocumentRange range);
    IElement FindElementAt(TextRange range);
    void ProcessDescendants(IRecursiveElementProcessor processor);
  }
}

namespace JetBrains.ReSharper.Psi.CSharp.Tree
{
  public interface ICSharpElement : ITreeNode { }

  public interface ICSharpFile : IFile, ICSharpElement { }

  public interface ICSharpExpression : IExpression, ICSharpElement
  {
    ConstantValue CompileTimeConstantValue();
    void ReplaceBy(ICSharpExpression expression);
  }

  public interface ILiteralExpression : ICSharpExpression { }

  public interface IAssignmentExpression : ICSharpExpression
  {
    ICSharpExpression Dest { get; }
  }

  public interface IAttribute : ICSharpElement { }

  public interface ILocalVariableDeclaration : IDeclaration, ICSharpElement { }

  public interface IConstantDeclaration : IDeclaration, ICSharpElement { }

  public interface IPropertyDeclaration : IDeclaration, ICSharpElement
  {
    bool IsStatic { get; }
    IDeclaredElement DeclaredElement { get; }
  }
}

namespace JetBrains.ReSharper.Psi.CSharp
{
  public static class CSharpLanguageService
  {
    public static readonly PsiLanguageType CSHARP = new PsiLanguageType();
  }

  /// <summary>Makes detached expressions from text; "$0", "$1"... stand for the names of the given elements.</summary>
  public class CSharpElementFactory
  {
    public static CSharpElementFactory GetInstance(ISolution solution) => new CSharpElementFactory();

    public ICSharpExpression CreateExpression(string format, params object[] args)
    {
      for (int i = args.Length - 1; i >= 0; i--)
      {
        object arg = args[i];
        string text = arg is IPropertyDeclaration declaration ? ((DeclaredElement)declaration.DeclaredElement).QualifiedName
          : arg is IElement element ? element.GetText() : Convert.ToString(arg);
        format = format.Replace("$" + i, text);
      }
      return CSharpFile.ParseExpression(format);
    }
  }
}

namespace JetBrains.ReSharper.Psi.CSharp.Util
{
  public static class CSharpDeclaredElementUtil
  {
    public static bool IsProperty(IDeclaredElement element) => element is DeclaredElement declared && declared.IsProperty;
  }

  /// <summary>Leaves inserted names qualified as they are.</summary>
  public static class OptimizeUsings2
  {
    public static void Optimize(ICSharpFile file, DocumentRange range, bool b1, bool b2, IProgressIndicator progress) { }
  }
}

namespace JetBrains.ReSharper.Psi.Search
{
  public class FindResultText
  {
    public FindResultText(IFile file, DocumentRange range) { File = file; DocumentRange = range; }
    public IFile File { get; }
    public DocumentRange DocumentRange { get; }
  }

  public class StringSearcher
  {
    public StringSearcher(string pattern) { Pattern = pattern; }
    public string Pattern { get; }

    /// <summary>The index of the first occurrence of the pattern in array[start, end), or -1.</summary>
    public int Find(char[] array, int start, int end)
    {
      int index = new string(array, start, end - start).IndexOf(Pattern, StringComparison.Ordinal);
      return index < 0 ? -1 : start + index;
    }
  }

  public interface ISearchDomain
  {
    void Accept(RecursiveProjectVisitor visitor);
  }
}

namespace JetBrains.ReSharper.Psi.Impl.Search.SearchDomain
{
  using JetBrains.ReSharper.Psi.Search;

  public class SearchDomainFactory
  {
    public static readonly SearchDomainFactory Instance = new SearchDomainFactory();
    public ISearchDomain CreateSearchDomain(IProjectItem item) => new ProjectItemDomain(item);

    private class ProjectItemDomain : ISearchDomain
    {
      private readonly IProjectItem item_;
      public ProjectItemDomain(IProjectItem item) { item_ = item; }
      public void Accept(RecursiveProjectVisitor visitor) => item_.Accept(visitor);
    }
  }

  public class DomainMeasuringVisitor : RecursiveProjectVisitor
  {
    public int FileCount { get; private set; }
    public override void VisitProjectFile(IProjectFile projectFile) { FileCount++; }
  }
}
