/*
 * Tests the two literal-replacing context actions through the host's commands. "actions" lists the
 * titles offered at a line:column caret in Program.cs, and "run" applies one of them by its title.
 * Each test uses its own SampleProject, and a replacement must leave the file equal to its earlier
 * text with only that one literal swapped.
 */
using Xunit;

namespace FENLAVIA.ReSharperPlugin.Tests
{
  /// <summary>Jobs 4 and 5: "Use System.String.Empty" and "Use System.Environment.NewLine".</summary>
  public class ContextActionTests
  {
    [Fact]
    public void UseStringEmptyReplacesTheEmptyLiteral()
    {
      using (var sample = new SampleProject())
      {
        string before = sample.Read("Program.cs");
        // 17:42 is the opening quote of the empty literal, which the highlighting test reports as
        // 17:42-17:44.
        Assert.Contains("Use System.String.Empty", sample.Host("actions", sample.FullPath("Program.cs"), "17:42"));

        sample.Host("run", sample.FullPath("Program.cs"), "17:42", "Use System.String.Empty");

        Assert.Equal(before.Replace("greeting + \"\" +", "greeting + System.String.Empty +"), sample.Read("Program.cs"));
      }
    }

    [Fact]
    public void UseEnvironmentNewLineReplacesTheNewLineLiteral()
    {
      using (var sample = new SampleProject())
      {
        string before = sample.Read("Program.cs");
        // 17:48 is one column inside the "\n" literal at 17:47-17:51, so the caret only has to be
        // within the literal.
        Assert.Contains("Use System.Environment.NewLine", sample.Host("actions", sample.FullPath("Program.cs"), "17:48"));

        sample.Host("run", sample.FullPath("Program.cs"), "17:48", "Use System.Environment.NewLine");

        Assert.Equal(before.Replace("+ \"\\n\")", "+ System.Environment.NewLine)"), sample.Read("Program.cs"));
      }
    }

    /// <summary>
    /// Neither title may be offered on a non-empty string, on a number or on plain code.
    /// </summary>
    [Theory]
    [InlineData("16:25")] // "Welcome to the sample"
    [InlineData("21:32")] // 42
    [InlineData("17:10")] // no literal
    public void NeitherIsOfferedOffTheirLiterals(string position)
    {
      using (var sample = new SampleProject())
      {
        string actions = sample.Host("actions", sample.FullPath("Program.cs"), position);
        Assert.DoesNotContain("Use System.String.Empty", actions);
        Assert.DoesNotContain("Use System.Environment.NewLine", actions);
      }
    }

    [Fact]
    public void StringEmptyIsNotOfferedOnTheNewLineLiteralNorTheOtherWay()
    {
      using (var sample = new SampleProject())
      {
        Assert.DoesNotContain("Use System.String.Empty", sample.Host("actions", sample.FullPath("Program.cs"), "17:48"));
        Assert.DoesNotContain("Use System.Environment.NewLine", sample.Host("actions", sample.FullPath("Program.cs"), "17:42"));
        // When the named title is not offered at the caret, the host does not run it and answers
        // with "no item".
        Assert.Contains("no item", sample.Host("run", sample.FullPath("Program.cs"), "17:42", "Use System.Environment.NewLine"));
      }
    }
  }
}
