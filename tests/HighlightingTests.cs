/*
 * Checks highlighting end to end, then the literal helpers it rests on. The host's "highlight"
 * command prints one "file:line:col-line:col SEVERITY message" line per highlight, and a resx file
 * gives none. The last test builds the sample Solution and finds literals in Program.cs's PSI tree
 * by their source text.
 */
using System.IO;
using FENLAVIA.ReSharperPlugin.Utils;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.Tree;
using Xunit;

namespace FENLAVIA.ReSharperPlugin.Tests
{
  /// <summary>Jobs 2 and 3: shell start registers the severities, the daemon stage highlights literals.</summary>
  public class HighlightingTests
  {
    [Fact]
    public void HighlightsValidLiteralsAsWarningsAndBadEscapesAsErrors()
    {
      using (var sample = new SampleProject())
      {
        // Trim drops the closing line break, so Split yields only highlight lines, which are
        // compared in order.
        string[] lines = sample.Host("highlight", sample.FullPath("Program.cs")).Trim().Split('\n');

        // Warning ranges span the literal with its quotes; for example "Hello" gives 15:31-15:38,
        // which is seven characters. A literal with a bad escape gets only an ERROR, never the
        // move warning.
        Assert.Equal(new[]
        {
          "Program.cs:15:31-15:38 WARNING String literal could be moved to resource",
          "Program.cs:16:21-16:44 WARNING String literal could be moved to resource",
          "Program.cs:17:42-17:44 WARNING String literal could be moved to resource",
          "Program.cs:17:47-17:51 WARNING String literal could be moved to resource",
          @"Program.cs:18:36-18:38 ERROR Unrecognized escape sequence: \q.",
          @"Program.cs:19:38-19:40 ERROR Unrecognized escape sequence: \u.",
          "Program.cs:20:31-20:41 WARNING String literal could be moved to resource",
        }, lines);
      }
    }

    [Fact]
    public void NonCSharpFileGetsNoProcess()
    {
      using (var sample = new SampleProject())
        Assert.Equal("", sample.Host("highlight", sample.FullPath(Path.Combine("Properties", "Resources.resx"))));
    }

    [Fact]
    public void LiteralRulesTheDaemonRestsOn()
    {
      using (var sample = new SampleProject())
      {
        var solution = new Solution(sample.FullPath("Sample.csproj"));
        IFile file = PsiManager.GetInstance(solution).GetPsiFile(solution.Project.FindFile(sample.FullPath("Program.cs")));
        string text = sample.Read("Program.cs");
        // The helper takes the token at the first occurrence of the given text and climbs to its
        // literal expression, so the text must first occur at the wanted literal.
        ILiteralExpression Literal(string source) =>
          file.FindTokenAt(text.IndexOf(source)).GetContainingElement<ILiteralExpression>(true);

        Assert.False(StringLiteralUtil.IsValidStringLiteral(Literal("\"Sample program\"")));
        Assert.False(StringLiteralUtil.IsValidStringLiteral(Literal("\"1.0\"")));
        Assert.True(StringLiteralUtil.IsValidStringLiteral(Literal("\"Hello\"")));
        // An unrecognized escape gives a null value, and such a literal is not valid.
        Assert.Null(Literal("\"Bad \\q escape\"").GetValueSafety());
        Assert.False(StringLiteralUtil.IsValidStringLiteral(Literal("\"Bad \\q escape\"")));
        // A verbatim literal keeps its backslash, and its content starts at offset 2 (after @ and
        // the quote), while a regular literal's content starts at 1.
        Assert.Equal(@"C:\temp", Literal("@\"C:\\temp\"").GetValueSafety());
        Assert.Equal(2, StringLiteralUtil.GetStringStartOffset(Literal("@\"C:\\temp\"")));
        Assert.Equal(1, StringLiteralUtil.GetStringStartOffset(Literal("\"Hello\"")));
      }
    }
  }
}
