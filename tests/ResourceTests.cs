/*
 * Checks the "Replace by" resource action offered on a string literal in the sample project, and
 * the resx lookup helpers it depends on. Most tests run the host's "actions" command at position
 * 15:32 of Program.cs and look for "Replace by" or "Move string literal to resource file" in the
 * printed list. Some tests first edit Resources.resx, its designer file or Sample.csproj. The last
 * two tests build a Solution directly and call the lookup helpers without the host. Each test
 * works on its own disposable copy of the sample.
 */
using System.IO;
using FENLAVIA.ReSharperPlugin.Utils;
using FENLAVIA.ReSharperPlugin.Visitors;
using JetBrains.ReSharper.ProjectModel;
using Xunit;

namespace FENLAVIA.ReSharperPlugin.Tests
{
  /// <summary>Job 6: "Use resource instead of string literal", and the resource file rules it rests on.</summary>
  public class ResourceTests
  {
    /// <summary>
    /// Paths are relative to the sample copy's folder and are passed to SampleProject.Read, Write
    /// and FullPath.
    /// </summary>
    private static readonly string Resx = Path.Combine("Properties", "Resources.resx");
    private static readonly string Designer = Path.Combine("Properties", "Resources.Designer.cs");

    [Fact]
    public void ReplacesTheLiteralByTheResourceProperty()
    {
      // Each test gets a fresh copy, so the edits below never leak into other tests; Dispose
      // deletes the folder.
      using (var sample = new SampleProject())
      {
        // A key already holds this literal's value, so only the replace item is expected and the
        // move-to-resource item must be absent.
        string actions = sample.Host("actions", sample.FullPath("Program.cs"), "15:32");
        Assert.Contains("Replace by Sample.Properties.Resources.Greeting", actions);
        Assert.DoesNotContain("Move string literal to resource file", actions);

        // The "run" command takes the exact item text from the actions list and applies it; the
        // edited Program.cs is then read back from disk.
        sample.Host("run", sample.FullPath("Program.cs"), "15:32", "Replace by Sample.Properties.Resources.Greeting");

        Assert.Contains("string greeting = Sample.Properties.Resources.Greeting;", sample.Read("Program.cs"));
      }
    }

    [Fact]
    public void OffersOneItemPerKeyHoldingTheValue()
    {
      using (var sample = new SampleProject())
      {
        // Adds a second key, Salute, with the same value as Greeting just before the closing root
        // tag, so two keys now match the literal.
        sample.Write(Resx, sample.Read(Resx).Replace("</root>", "  <data name=\"Salute\"><value>Hello</value></data>\n</root>"));
        // Adds a Salute property to the designer file so that both matching keys have a generated
        // member, and one item per key is expected.
        sample.Write(Designer, sample.Read(Designer).Replace("internal static string Greeting",
          "internal static string Salute { get { return ResourceManager.GetString(\"Salute\", resourceCulture); } }\n        internal static string Greeting"));

        string actions = sample.Host("actions", sample.FullPath("Program.cs"), "15:32");

        Assert.Contains("Replace by Sample.Properties.Resources.Greeting", actions);
        Assert.Contains("Replace by Sample.Properties.Resources.Salute", actions);
      }
    }

    [Fact]
    public void AResxThatCannotBeReadIsTreatedAsNoMatch()
    {
      using (var sample = new SampleProject())
      {
        // The XML is cut off before its closing tags, so this file cannot be parsed.
        sample.Write(Path.Combine("Properties", "Broken.resx"), "<root><data name=\"X\"><value>oops</value></data");
        string item = "<EmbeddedResource Include=\"Properties\\Resources.resx\">";
        // Registers the unreadable file ahead of the working Resources.resx, with a generator, so
        // the lookup meets it first and must carry on to the next file.
        sample.Write("Sample.csproj", sample.Read("Sample.csproj").Replace(item,
          "<EmbeddedResource Include=\"Properties\\Broken.resx\"><Generator>ResXFileCodeGenerator</Generator></EmbeddedResource>\n    " + item));

        Assert.Contains("Replace by Sample.Properties.Resources.Greeting", sample.Host("actions", sample.FullPath("Program.cs"), "15:32"));
        // A second literal elsewhere in Program.cs must still get its normal action after the
        // unreadable file.
        Assert.Contains("Use System.String.Empty", sample.Host("actions", sample.FullPath("Program.cs"), "17:42"));
      }
    }

    [Theory]
    [InlineData("<Generator>ResXFileCodeGenerator</Generator>", "")]
    [InlineData("EmbeddedResource", "None")]
    [InlineData("<LastGenOutput>Resources.Designer.cs</LastGenOutput>", "")]
    public void IgnoresResxFilesThatAreNotGeneratedEmbeddedResources(string item, string replacement)
    {
      using (var sample = new SampleProject())
      {
        // Each row strips one part of the project item: the generator, the EmbeddedResource build
        // action (turned into None), or the LastGenOutput link to the designer file.
        string project = sample.Read("Sample.csproj").Replace(item, replacement);
        // AutoGen is removed in every case as well, so the only change between rows is the one
        // part above.
        sample.Write("Sample.csproj", project.Replace("<AutoGen>True</AutoGen>", ""));

        string actions = sample.Host("actions", sample.FullPath("Program.cs"), "15:32");

        Assert.DoesNotContain("Replace by", actions);
        Assert.Contains("Move string literal to resource file", actions);
      }
    }

    [Fact]
    public void ResxKeyLookups()
    {
      using (var sample = new SampleProject())
      {
        sample.Write(Resx, sample.Read(Resx).Replace("</root>", "  <data name=\"Salute\"><value>Hello</value></data>\n</root>"));
        var solution = new Solution(sample.FullPath("Sample.csproj"));
        IProjectFile resx = solution.Project.FindFile(sample.FullPath(Resx));

        Assert.Equal(new[] { resx }, ResxFilesSearcher.FindAll(solution.Project).ToArray());
        // Value matching is case-sensitive, so "hello" finds no key.
        Assert.Equal(new[] { "Greeting", "Salute" }, resx.FindStringKeys("Hello"));
        Assert.Empty(resx.FindStringKeys("hello"));
        Assert.Equal(new[] { "Greeting", "Salute" }, resx.GetResourceKeySuggestions("Hello"));
        // The key argument matches regardless of case ("GREETING" finds Greeting), and the key as
        // stored is returned, but the value still has to match exactly.
        Assert.Equal("Greeting", ResxFileUtil.FindResourceStringWithKey(resx, "Hello", "GREETING"));
        Assert.Null(ResxFileUtil.FindResourceStringWithKey(resx, "hello", "Greeting"));
        Assert.False(ResxFileUtil.CanAddStringWithKey(resx, "Hello", "Greeting"));
        Assert.True(ResxFileUtil.CanAddStringWithKey(resx, "Hi", "Greeting"));
        // True only when the key exists and holds a different value; the same value or a missing
        // key both give false.
        Assert.True(ResxFileUtil.UsedByOtherString(resx, "Hi", "Greeting"));
        Assert.False(ResxFileUtil.UsedByOtherString(resx, "Hello", "Greeting"));
        Assert.False(ResxFileUtil.UsedByOtherString(resx, "Hi", "Unknown"));
      }
    }

    [Fact]
    public void FindsTheStaticPropertyOfAKeyInTheGeneratedFile()
    {
      using (var sample = new SampleProject())
      {
        var solution = new Solution(sample.FullPath("Sample.csproj"));
        IProjectFile designer = solution.Project.FindFile(sample.FullPath(Designer));

        // The result names the designer's static property for the key; an unknown key gives null.
        Assert.Equal("Greeting", ResxFileUtil.GetPropertyAccessExpression(solution, designer, "Greeting").DeclaredName);
        Assert.Null(ResxFileUtil.GetPropertyAccessExpression(solution, designer, "Unknown"));
        // The resx file maps to the very IProjectFile instance found for its designer file.
        Assert.Same(designer, ResxFileUtil.FindGeneratedCodeFile(solution.Project.FindFile(sample.FullPath(Resx))));
      }
    }
  }
}
