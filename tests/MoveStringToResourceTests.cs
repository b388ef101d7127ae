/*
 * Drives the move-string-to-resource refactoring through the host in two ways: as a context action
 * ("run" with its title at a caret) and as a menu action ("action" with its id at a caret or a
 * line:col-line:col selection). A Dialogs object answers each wizard page or message box with the
 * next queued step, and it closes a window that has no step left. The tests then read back
 * Properties/Resources.resx, Resources.Designer.cs and the edited sources. Several tests edit the
 * sample project first, and the last test reads a ResxFileItem directly.
 */
using System.IO;
using System.Windows.Forms;
using FENLAVIA.ReSharperPlugin.Refactoring.UI;
using JetBrains.ReSharper.ProjectModel;
using Xunit;

namespace FENLAVIA.ReSharperPlugin.Tests
{
  /// <summary>Jobs 7, 8 and 9: moving a literal to the resx file through the wizard.</summary>
  public class MoveStringToResourceTests
  {
    private const string ACTION = "FENLAVIA.ReSharperPlugin.Localization.MoveStringToResource";
    private static readonly string Resx = Path.Combine("Properties", "Resources.resx");
    private static readonly string Designer = Path.Combine("Properties", "Resources.Designer.cs");

    [Fact]
    public void ContextActionMovesTheLiteralWithASuggestedKey()
    {
      using (var sample = new SampleProject())
      {
        string[] suggestions = null;
        // The single step copies the offered key suggestions, clears the same-strings box so that
        // no preview page follows, and accepts the page.
        using (var dialogs = new Dialogs(form =>
          {
            var keys = Dialogs.Find<ComboBox>(form, "cmbResourceKey");
            suggestions = new string[keys.Items.Count];
            keys.Items.CopyTo(suggestions, 0);
            Dialogs.SameStrings(form, false);
            Dialogs.Next(form);
          }))
        {
          sample.Host("run", sample.FullPath("Program.cs"), "16:25", "Move string literal to resource file");
          // A count of 0 proves that the wizard page opened and that the step ran on it, rather
          // than the run ending without a page.
          Assert.Equal(0, dialogs.StepsLeft);
        }

        // The first suggestion matches the name the literal is assigned to ("Title"). The rest are
        // word suffixes of the capitalized text, built from the last word backwards: Sample,
        // TheSample, ToTheSample, WelcomeToTheSample.
        Assert.Equal(new[] { "Title", "Sample", "TheSample", "ToTheSample", "WelcomeToTheSample" }, suggestions);
        // The match includes a line feed and four spaces, so it depends on how the resx file is
        // written out.
        Assert.Contains("<data name=\"Title\" xml:space=\"preserve\">\n    <value>Welcome to the sample</value>", sample.Read(Resx));
        Assert.Contains("internal static string Title", sample.Read(Designer));
        Assert.Contains("Title = Sample.Properties.Resources.Title;", sample.Read("Program.cs"));
      }
    }

    [Theory]
    [InlineData("16:21-16:44")]
    [InlineData("16:25")]
    public void MenuActionMovesTheLiteralAtTheSelectionOrCaret(string position)
    {
      using (var sample = new SampleProject())
      {
        using (new Dialogs(form => { Dialogs.SameStrings(form, false); Dialogs.Key(form, "WelcomeText"); Dialogs.Next(form); }))
          sample.Host("action", ACTION, sample.FullPath("Program.cs"), position);

        Assert.Contains("<value>Welcome to the sample</value>", sample.Read(Resx));
        Assert.Contains("Title = Sample.Properties.Resources.WelcomeText;", sample.Read("Program.cs"));
      }
    }

    [Fact]
    public void MenuActionIsNotAvailableOnANumber()
    {
      using (var sample = new SampleProject())
        Assert.Equal("not available", sample.Host("action", ACTION, sample.FullPath("Program.cs"), "21:32").Trim());
    }

    [Fact]
    public void ProjectWithoutResxFilesGetsAMessageAndNoChange()
    {
      using (var sample = new SampleProject())
      {
        // With the resx item demoted from EmbeddedResource to None, the project has no resx file.
        // The message reaches the output because the stub's ShowMessageBox writes it to the
        // console before showing the box, which the step closes.
        sample.Write("Sample.csproj", sample.Read("Sample.csproj").Replace("EmbeddedResource", "None"));
        string program = sample.Read("Program.cs");
        string output;
        using (new Dialogs(form => form.Close()))
          output = sample.Host("action", ACTION, sample.FullPath("Program.cs"), "16:25");

        Assert.Contains("Resx files not found in the project Sample.", output);
        Assert.Equal(program, sample.Read("Program.cs"));
      }
    }

    [Fact]
    public void ReadOnlyResxGetsAMessageAndNoChange()
    {
      using (var sample = new SampleProject())
      {
        string resx = sample.Read(Resx), program = sample.Read("Program.cs");
        File.SetAttributes(sample.FullPath(Resx), FileAttributes.ReadOnly);
        string output;
        // The first step accepts the wizard page, and the second closes the message box that
        // reports the read-only file.
        using (new Dialogs(form => { Dialogs.SameStrings(form, false); Dialogs.Next(form); }, form => form.Close()))
          output = sample.Host("action", ACTION, sample.FullPath("Program.cs"), "16:25");
        // The attribute is restored right after the run, before any assertion can fail.
        File.SetAttributes(sample.FullPath(Resx), FileAttributes.Normal);

        // The message names the resx by a path relative to the project folder, so prefixing
        // sample.Dir and a separator rebuilds the full path used in the comparison.
        Assert.Contains("File '" + sample.FullPath(Resx) + "' is read only.", output.Replace("File '", "File '" + sample.Dir + Path.DirectorySeparatorChar));
        Assert.Equal(resx, sample.Read(Resx));
        Assert.Equal(program, sample.Read("Program.cs"));
      }
    }

    [Fact]
    public void ApplyForAllReplacesTheIncludedSameStringsAndIsRemembered()
    {
      using (var sample = new SampleProject())
      {
        // This setup adds two more copies of the text: one in Program.cs, replacing the 42, and
        // one in a new Other.cs that is added to the project.
        sample.Write("Program.cs", sample.Read("Program.cs").Replace("Console.WriteLine(42);", "Console.WriteLine(\"Welcome to the sample\");"));
        sample.Write("Other.cs", "class Other { string text = \"Welcome to the sample\"; }\n");
        sample.Write("Sample.csproj", sample.Read("Sample.csproj").Replace("<Compile Include=\"Program.cs\" />", "<Compile Include=\"Program.cs\" /><Compile Include=\"Other.cs\" />"));
        string[] preview = null;
        using (new Dialogs(
          form => { Dialogs.SameStrings(form, true); Dialogs.Next(form); },
          form =>
          {
            var changes = Dialogs.Find<CheckedListBox>(form, "lstChanges");
            preview = new[] { changes.Items[0].ToString(), changes.Items[1].ToString() };
            // Unticking the first preview item keeps the Program.cs copy, while the Other.cs copy
            // is still replaced.
            changes.SetItemChecked(0, false);
            Dialogs.Next(form);
          }))
          sample.Host("run", sample.FullPath("Program.cs"), "16:25", "Move string literal to resource file");

        Assert.Equal(new[] { "Program.cs(21): Console.WriteLine(\"Welcome to the sample\");", "Other.cs(1): class Other { string text = \"Welcome to the sample\"; }" }, preview);
        Assert.Contains("Console.WriteLine(\"Welcome to the sample\");", sample.Read("Program.cs"));
        Assert.Contains("Title = Sample.Properties.Resources.Title;", sample.Read("Program.cs"));
        Assert.Contains("string text = Sample.Properties.Resources.Title;", sample.Read("Other.cs"));

        // The second run clears the box. The third run only reads the box as the page opens, and
        // the next tick then closes the page because no step is left.
        using (new Dialogs(form => { Dialogs.SameStrings(form, false); Dialogs.Next(form); }))
          sample.Host("run", sample.FullPath("Program.cs"), "17:48", "Move string literal to resource file");
        bool remembered = true;
        using (new Dialogs(form => remembered = Dialogs.Find<CheckBox>(form, "chkMoveSameStrings").Checked))
          sample.Host("run", sample.FullPath("Program.cs"), "17:42", "Move string literal to resource file");
        Assert.False(remembered);
      }
    }

    [Fact]
    public void ValidatorsBlockOrWarn()
    {
      using (var sample = new SampleProject())
      {
        bool emptyBlocks = true, otherValueBlocks = true, newKeyBlocks = true, invalidNameBlocks = true;
        string warning = null;
        // No step presses Next, so each tick works on the same page. An empty key and "Greeting",
        // which already holds "Hello", disable Next. An invalid name only shows a warning.
        using (new Dialogs(
          form => { Dialogs.Key(form, ""); emptyBlocks = !Dialogs.Find<Button>(form, "btnNext").Enabled; },
          form =>
          {
            Dialogs.Key(form, "1st key");
            invalidNameBlocks = !Dialogs.Find<Button>(form, "btnNext").Enabled;
            warning = Dialogs.Find<Label>(form, "lblMessages").Text;
          },
          form => { Dialogs.Key(form, "Greeting"); otherValueBlocks = !Dialogs.Find<Button>(form, "btnNext").Enabled; },
          form => form.Close()))
          sample.Host("action", ACTION, sample.FullPath("Program.cs"), "16:25");
        Assert.True(emptyBlocks);
        Assert.True(otherValueBlocks);
        Assert.False(invalidNameBlocks);
        Assert.Contains("Use valid name for resource key", warning);

        using (new Dialogs(form =>
          {
            Dialogs.SameStrings(form, false);
            Dialogs.Key(form, "Hi");
            newKeyBlocks = !Dialogs.Find<Button>(form, "btnNext").Enabled;
            warning = Dialogs.Find<Label>(form, "lblMessages").Text;
            Dialogs.Key(form, "Greeting");
            Dialogs.Next(form);
          }))
          sample.Host("action", ACTION, sample.FullPath("Program.cs"), "15:32");
        Assert.False(newKeyBlocks);
        Assert.Contains("Use 'Greeting' resource key for this string", warning);
        // Splitting on the value gives one more part than it has occurrences, so 2 parts means it
        // is stored once.
        Assert.Equal(1, sample.Read(Resx).Split(new[] { "<value>Hello</value>" }, System.StringSplitOptions.None).Length - 1);
        Assert.Contains("string greeting = Sample.Properties.Resources.Greeting;", sample.Read("Program.cs"));
      }
    }

    [Fact]
    public void LineBreaksAreStoredAsCharacterEntitiesAndTheLiteralIsReplaced()
    {
      using (var sample = new SampleProject())
      {
        // The source now holds the escapes \r\n, which the resx must store as the entities for CR
        // and LF.
        sample.Write("Program.cs", sample.Read("Program.cs").Replace("\"Welcome to the sample\"", "\"Two\\r\\nlines\""));
        string key = null;
        using (new Dialogs(form => { Dialogs.SameStrings(form, false); key = Dialogs.Find<ComboBox>(form, "cmbResourceKey").Text; Dialogs.Next(form); }))
          sample.Host("run", sample.FullPath("Program.cs"), "16:25", "Move string literal to resource file");

        Assert.Contains("<value>Two&#xD;&#xA;lines</value>", sample.Read(Resx));
        Assert.Contains("Title = Sample.Properties.Resources." + key + ";", sample.Read("Program.cs"));
      }
    }

    [Fact]
    public void WithoutSuggestionsTheKeyIsTheFirstFreeStringN()
    {
      using (var sample = new SampleProject())
      {
        // "?" gives no words to suggest, and String1 is already taken, so the key must be String2;
        // the page is then closed without a change.
        sample.Write(Resx, sample.Read(Resx).Replace("</root>", "<data name=\"String1\"><value>x</value></data></root>"));
        sample.Write("Program.cs", sample.Read("Program.cs").Replace("\"Bad \\q escape\"", "\"?\""));
        string key = null;
        using (new Dialogs(form => key = Dialogs.Find<ComboBox>(form, "cmbResourceKey").Text))
          sample.Host("run", sample.FullPath("Program.cs"), "18:32", "Move string literal to resource file");
        Assert.Equal("String2", key);
      }
    }

    [Fact]
    public void ResxFileItemLoadsSortedStringsOnFirstRead()
    {
      using (var sample = new SampleProject())
      {
        sample.Write(Resx, sample.Read(Resx).Replace("</root>", "<data name=\"Apple\"><value>A</value></data></root>"));
        var solution = new Solution(sample.FullPath("Sample.csproj"));
        var item = new ResxFileItem(solution.Project.FindFile(sample.FullPath(Resx)));

        // Apple is added after Greeting but comes first, so the keys are sorted. Reading Values
        // loads the file, and ResetValues unloads it.
        Assert.Equal(new[] { "Apple", "Greeting" }, new System.Collections.Generic.List<string>(item.Values.Keys).ToArray());
        Assert.True(item.IsLoaded);
        // ToString gives the project-relative path, and Replace makes the separators match on any
        // platform.
        Assert.Equal("Properties/Resources.resx", item.ToString().Replace('\\', '/'));

        item.ResetValues();
        Assert.False(item.IsLoaded);
      }
    }
  }
}
