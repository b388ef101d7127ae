// Stand-in of the ReSharper host: the PSI tree, a thin layer over Roslyn's C# syntax. Elements keep
// working across edits of their document: they follow the edit log to find their node in the new tree.
using System.Linq;
using JetBrains.ReSharper.Editor;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Psi.CSharp.Parsing;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.Impl;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Util;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace JetBrains.ReSharper.Psi.CSharp.Parsing
{
  internal static class CSharpParser
  {
    public static SyntaxNode ParseFile(string text) => CSharpSyntaxTree.ParseText(text).GetRoot();
    public static SyntaxNode ParseExpression(string text) => SyntaxFactory.ParseExpression(text);
  }
}

namespace JetBrains.ReSharper.Psi.Impl
{
  using JetBrains.ReSharper.Psi.CSharp.Impl;

  /// <summary>An element over a Roslyn node or token; a detached one (no file) is not in any document.</summary>
  public class TreeElement : ICSharpElement
  {
    protected CSharpFile file_;
    private SyntaxNodeOrToken? node_;
    private int version_;

    internal TreeElement(CSharpFile file, SyntaxNodeOrToken node)
    {
      file_ = file;
      node_ = node;
      version_ = file == null ? 0 : file.Version;
    }

    /// <summary>The node in the current tree, or null when an edit removed it.</summary>
    internal virtual SyntaxNodeOrToken? Node
    {
      get
      {
        if (file_ != null && node_ != null && version_ != file_.Version)
        {
          int version = version_;
          version_ = file_.Version;
          node_ = file_.Resolve(node_.Value, version);
        }
        return node_;
      }
    }

    protected TextSpan Span => Node.Value.Span;

    public ITreeNode ToTreeNode() => this;

    public T GetContainingElement<T>(bool returnThis) where T : IElement
    {
      for (ITreeNode node = returnThis ? this : Parent; node != null; node = node.Parent)
        if (node is T found)
          return found;
      return default(T);
    }

    public IFile GetContainingFile() => file_;
    public IProject GetProject() => file_?.ProjectItem.GetProject();
    public PsiManager GetManager() => file_?.Manager;
    public bool IsValid() => Node != null;
    public string GetText() => Node.Value.ToString();
    public TextRange GetTreeTextRange() => new TextRange(Span.Start, Span.End);
    public int GetTreeStartOffset() => Span.Start;

    public DocumentRange GetDocumentRange() =>
      file_ == null ? new DocumentRange(null, TextRange.InvalidRange) : new DocumentRange(file_.Document, GetTreeTextRange());

    public CharArrayRange GetTextAsCharArrayRange()
    {
      char[] text = GetText().ToCharArray();
      return new CharArrayRange(text, 0, text.Length);
    }

    public ITreeNode Parent => Wrap(Node.Value.Parent);

    public ITreeNode FirstChild
    {
      get
      {
        ChildSyntaxList children = Node.Value.ChildNodesAndTokens();
        return children.Count == 0 ? null : Wrap(children[0]);
      }
    }

    public ITreeNode NextSibling => Wrap(Node.Value.GetNextSibling());

    protected ITreeNode Wrap(SyntaxNodeOrToken node) => node.RawKind == 0 ? null : CSharpFile.Wrap(file_, node);
  }
}

namespace JetBrains.ReSharper.Psi.CSharp.Impl
{
  public class CSharpFile : TreeElement, ICSharpFile
  {
    private SyntaxNode root_;
    private int parsedVersion_ = -1;

    public CSharpFile(PsiManager manager, Document document) : base(null, default(SyntaxNodeOrToken))
    {
      file_ = this;
      Manager = manager;
      Document = document;
    }

    public PsiManager Manager { get; }
    public Document Document { get; }
    public int Version => Document.Version;
    public IProjectFile ProjectItem => Document.ProjectFile;

    public SyntaxNode Root
    {
      get
      {
        if (parsedVersion_ != Document.Version)
        {
          root_ = CSharpParser.ParseFile(Document.GetText());
          parsedVersion_ = Document.Version;
        }
        return root_;
      }
    }

    internal override SyntaxNodeOrToken? Node => Root;

    /// <summary>Finds, in the current tree, the node of the same kind over the range the old one maps to.</summary>
    internal SyntaxNodeOrToken? Resolve(SyntaxNodeOrToken old, int version)
    {
      TextRange range = Document.Map(new TextRange(old.Span.Start, old.Span.End), version, true);
      if (!range.IsValid)
        return null;
      SyntaxNodeOrToken node = Root.FindToken(range.StartOffset);
      for (; node.RawKind != 0 && node.Span.Length <= range.Length; node = node.Parent)
        if (node.Span.Start == range.StartOffset && node.Span.Length == range.Length && node.RawKind == old.RawKind)
          return node;
      return null;
    }

    public TextRange Translate(DocumentRange range) => range.Document == Document ? range.TextRange : TextRange.InvalidRange;
    public DocumentRange GetDocumentRange(TextRange range) => new DocumentRange(Document, range);

    public IElement FindTokenAt(int offset) =>
      offset < 0 || offset > Root.FullSpan.End ? null : Wrap(this, Root.FindToken(offset));

    public IElement FindTokenAt(DocumentRange range) => range.Document == Document ? FindTokenAt(range.TextRange.StartOffset) : null;

    public IElement FindElementAt(TextRange range)
    {
      SyntaxNodeOrToken node = Root.FindToken(range.StartOffset);
      while (node.Parent != null && !(node.Span.Start <= range.StartOffset && node.Span.End >= range.EndOffset))
        node = node.Parent;
      return Wrap(this, node);
    }

    public void ProcessDescendants(IRecursiveElementProcessor processor)
    {
      foreach (SyntaxNode node in Root.DescendantNodes())
        processor.ProcessBeforeInterior(Wrap(this, node));
    }

    public static ICSharpExpression ParseExpression(string text) => (ICSharpExpression)Wrap(null, CSharpParser.ParseExpression(text));

    /// <summary>Makes the element of the kind that the plug-in asks for over a node of the file.</summary>
    internal static ITreeNode Wrap(CSharpFile file, SyntaxNodeOrToken node)
    {
      if (node.IsToken)
        return new TokenElement(file, node);
      switch (node.AsNode())
      {
        case CompilationUnitSyntax _ when file != null: return file;
        case LiteralExpressionSyntax _: return new LiteralExpression(file, node);
        case AssignmentExpressionSyntax _: return new AssignmentExpression(file, node);
        case ExpressionSyntax _: return new ExpressionElement(file, node);
        case PropertyDeclarationSyntax _: return new PropertyDeclaration(file, node);
        case BaseTypeDeclarationSyntax _: return new TypeDeclaration(file, node);
        case AttributeSyntax _: return new AttributeElement(file, node);
        case VariableDeclaratorSyntax declarator:
          SyntaxNode statement = declarator.Parent?.Parent;
          if (statement is LocalDeclarationStatementSyntax local ? local.IsConst
              : statement is FieldDeclarationSyntax field && field.Modifiers.Any(SyntaxKind.ConstKeyword))
            return new ConstantDeclaration(file, node);
          return statement is LocalDeclarationStatementSyntax ? new LocalVariableDeclaration(file, node) : new Declaration(file, node);
        case MethodDeclarationSyntax _:
        case BaseNamespaceDeclarationSyntax _:
          return new Declaration(file, node);
        default: return new TreeElement(file, node);
      }
    }
  }

  internal class TokenElement : TreeElement, ITokenNode
  {
    public TokenElement(CSharpFile file, SyntaxNodeOrToken node) : base(file, node) { }
    public ITokenNode GetNextToken() => (ITokenNode)Wrap(Node.Value.AsToken().GetNextToken());
    public ITokenNode GetPrevToken() => (ITokenNode)Wrap(Node.Value.AsToken().GetPreviousToken());
  }

  internal class ExpressionElement : TreeElement, ICSharpExpression
  {
    public ExpressionElement(CSharpFile file, SyntaxNodeOrToken node) : base(file, node) { }
    public virtual ConstantValue CompileTimeConstantValue() => new ConstantValue(null);
    public void ReplaceBy(ICSharpExpression expression) => file_.Document.ReplaceText(GetTreeTextRange(), expression.GetText());
  }

  /// <summary>A string literal's constant value is its source text between the delimiters, escapes kept.</summary>
  internal class LiteralExpression : ExpressionElement, ILiteralExpression
  {
    public LiteralExpression(CSharpFile file, SyntaxNodeOrToken node) : base(file, node) { }

    public override ConstantValue CompileTimeConstantValue()
    {
      if (!Node.Value.IsKind(SyntaxKind.StringLiteralExpression))
        return base.CompileTimeConstantValue();
      string text = GetText();
      int start = text.StartsWith("@") ? 2 : 1;
      return new ConstantValue(text.Length > start ? text.Substring(start, text.Length - start - 1) : string.Empty);
    }
  }

  internal class AssignmentExpression : ExpressionElement, IAssignmentExpression
  {
    public AssignmentExpression(CSharpFile file, SyntaxNodeOrToken node) : base(file, node) { }
    public ICSharpExpression Dest => (ICSharpExpression)Wrap(((AssignmentExpressionSyntax)Node.Value.AsNode()).Left);
  }

  internal class AttributeElement : TreeElement, IAttribute
  {
    public AttributeElement(CSharpFile file, SyntaxNodeOrToken node) : base(file, node) { }
  }

  internal class Declaration : TreeElement, IDeclaration
  {
    public Declaration(CSharpFile file, SyntaxNodeOrToken node) : base(file, node) { }
    public string DeclaredName => DeclaredElement.NameOf(Node.Value.AsNode());
  }

  internal class LocalVariableDeclaration : Declaration, ILocalVariableDeclaration
  {
    public LocalVariableDeclaration(CSharpFile file, SyntaxNodeOrToken node) : base(file, node) { }
  }

  internal class ConstantDeclaration : Declaration, IConstantDeclaration
  {
    public ConstantDeclaration(CSharpFile file, SyntaxNodeOrToken node) : base(file, node) { }
  }

  internal class TypeDeclaration : Declaration, ITypeDeclaration
  {
    public TypeDeclaration(CSharpFile file, SyntaxNodeOrToken node) : base(file, node) { }
    public ITypeElement DeclaredElement => new DeclaredElement(Node.Value.AsNode());
  }

  internal class PropertyDeclaration : Declaration, IPropertyDeclaration
  {
    public PropertyDeclaration(CSharpFile file, SyntaxNodeOrToken node) : base(file, node) { }
    public bool IsStatic => ((PropertyDeclarationSyntax)Node.Value.AsNode()).Modifiers.Any(SyntaxKind.StaticKeyword);
    public IDeclaredElement DeclaredElement => new DeclaredElement(Node.Value.AsNode());
  }

  /// <summary>A declared type or member, named by its namespaces and containing types.</summary>
  public class DeclaredElement : ITypeElement
  {
    public DeclaredElement(SyntaxNode declaration)
    {
      IsProperty = declaration is PropertyDeclarationSyntax;
      QualifiedName = string.Join(".", declaration.AncestorsAndSelf().Reverse().Select(NameOf).Where(name => name != null));
    }

    public string QualifiedName { get; }
    public bool IsProperty { get; }

    internal static string NameOf(SyntaxNode node)
    {
      switch (node)
      {
        case BaseNamespaceDeclarationSyntax ns: return ns.Name.ToString();
        case BaseTypeDeclarationSyntax type: return type.Identifier.Text;
        case MethodDeclarationSyntax method: return method.Identifier.Text;
        case PropertyDeclarationSyntax property: return property.Identifier.Text;
        case VariableDeclaratorSyntax variable: return variable.Identifier.Text;
        default: return null;
      }
    }
  }
}
