// Stand-in of the ReSharper host: the host example. It loads the plug-in, finds its components by
// their attributes, starts the shell components, runs one command and saves the changed documents.
using System;
using System.Collections.Generic;
using System.Reflection;
using JetBrains.ReSharper.ActionManagement;
using JetBrains.ReSharper.Component;
using JetBrains.ReSharper.ContextActions.CSharp;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Editor;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Shell;
using JetBrains.ReSharper.TextControl;
using JetBrains.ReSharper.Util;

namespace JetBrains.ReSharper
{
  public static class Program
  {
    private const string USAGE = @"usage: ReSharper.exe <plugin.dll> <project.csproj> highlight <file.cs>
       ReSharper.exe <plugin.dll> <project.csproj> actions <file.cs> <pos>
       ReSharper.exe <plugin.dll> <project.csproj> run <file.cs> <pos> ""<item text>""
       ReSharper.exe <plugin.dll> <project.csproj> action <action id> <file.cs> <pos>
<pos> is line:col or line:col-line:col, 1-based.";

    public static int Main(string[] args)
    {
      if (args.Length < 4)
      {
        Console.Error.WriteLine(USAGE);
        return 2;
      }
      Assembly plugin = Assembly.LoadFrom(args[0]);
      var solution = new Solution(args[1]);
      var components = new List<IShellComponent>();
      try
      {
        foreach (Type type in TypesWith<ShellComponentImplementationAttribute>(plugin))
        {
          var component = (IShellComponent)Activator.CreateInstance(type, true);
          components.Add(component);
          component.Init();
        }
        int result;
        switch (args[2])
        {
          case "highlight": result = Highlight(plugin, solution, args[3]); break;
          case "actions": result = ContextActions(plugin, solution, args[3], Arg(args, 4), null); break;
          case "run": result = ContextActions(plugin, solution, args[3], Arg(args, 4), Arg(args, 5)); break;
          case "action": result = Action(plugin, solution, args[3], Arg(args, 4), Arg(args, 5)); break;
          default: Console.Error.WriteLine(USAGE); return 2;
        }
        foreach (IProjectFile saved in solution.Documents.SaveAll())
          Console.WriteLine("saved " + saved.Location);
        return result;
      }
      finally
      {
        foreach (IShellComponent component in components)
          component.Dispose();
      }
    }

    private static string Arg(string[] args, int index)
    {
      if (index >= args.Length)
        throw new ArgumentException(USAGE);
      return args[index];
    }

    private static IEnumerable<Type> TypesWith<TAttribute>(Assembly plugin) where TAttribute : Attribute
    {
      foreach (Type type in plugin.GetTypes())
        if (!type.IsAbstract && type.GetCustomAttributes(typeof(TAttribute), false).Length > 0)
          yield return type;
    }

    private static ProjectFile FindFile(Solution solution, string path)
    {
      ProjectFile file = solution.Project.FindFile(path);
      if (file == null)
        throw new ArgumentException(path + " is not a file of the project " + solution.Project.Name);
      return file;
    }

    private static int Highlight(Assembly plugin, Solution solution, string path)
    {
      ProjectFile file = FindFile(solution, path);
      var document = (Document)solution.Documents.GetDocument(file);
      foreach (Type type in TypesWith<DaemonStageAttribute>(plugin))
      {
        IDaemonStageProcess process = ((IDaemonStage)Activator.CreateInstance(type, true)).CreateProcess(new DaemonProcess(file));
        if (process == null)
          continue;
        foreach (IHighlighting highlighting in process.Execute())
        {
          Severity severity = highlighting is IConfigurableSeverityHighlighting configurable ? configurable.Severity : Severity.WARNING;
          if (severity == Severity.DO_NOT_SHOW)
            continue;
          TextRange range = highlighting.Range.TextRange;
          Console.WriteLine("{0}:{1}-{2} {3} {4}", path, Position(document, range.StartOffset), Position(document, range.EndOffset),
            severity, highlighting.ToolTip);
        }
      }
      return 0;
    }

    private static int ContextActions(Assembly plugin, Solution solution, string path, string position, string itemText)
    {
      ProjectFile file = FindFile(solution, path);
      var textControl = new TextControl.TextControl(solution.Documents.GetDocument(file), Parse(solution.Documents.GetDocument(file), position));
      var cache = new UserDataHolder();
      foreach (Type type in TypesWith<ContextActionDataBuilderAttribute>(plugin))
        ((IContextActionDataBuilder)Activator.CreateInstance(type, true)).Build(solution, textControl, cache);
      foreach (Type type in TypesWith<ContextActionAttribute>(plugin))
      {
        var action = (ContextActionBase)Activator.CreateInstance(type, solution, textControl);
        if (!action.IsAvailable(cache))
          continue;
        foreach (IBulbItem item in action.Items)
          if (itemText == null)
            Console.WriteLine(item.Text);
          else if (item.Text == itemText)
          {
            item.Execute(solution, textControl);
            return 0;
          }
      }
      if (itemText == null)
        return 0;
      Console.WriteLine("no item '" + itemText + "' here");
      return 1;
    }

    private static int Action(Assembly plugin, Solution solution, string actionId, string path, string position)
    {
      ProjectFile file = FindFile(solution, path);
      IDocument document = solution.Documents.GetDocument(file);
      var textControl = new TextControl.TextControl(document, Parse(document, position));
      IDataContext context = new DataContext()
        .Put(DataConstants.SOLUTION, (ISolution)solution)
        .Put(DataConstants.TEXT_CONTROL, (ITextControl)textControl)
        .Put(DataConstants.DOCUMENT, document)
        .Put(DataConstants.DOCUMENT_OFFSET, new DocumentOffset(textControl.CaretOffset));
      foreach (Type type in TypesWith<ActionHandlerAttribute>(plugin))
        if (((ActionHandlerAttribute)type.GetCustomAttributes(typeof(ActionHandlerAttribute), false)[0]).ActionId == actionId)
        {
          var handler = (IActionHandler)Activator.CreateInstance(type, true);
          if (handler.Update(context, new ActionPresentation(), () => false))
            handler.Execute(context, () => { });
          else
            Console.WriteLine("not available");
          return 0;
        }
      Console.WriteLine("no action " + actionId);
      return 1;
    }

    /// <summary>"line:col" or "line:col-line:col" (1-based) as a range of offsets.</summary>
    private static TextRange Parse(IDocument document, string position)
    {
      string[] ends = position.Split('-');
      int start = Offset(document, ends[0]);
      return new TextRange(start, ends.Length > 1 ? Offset(document, ends[1]) : start);
    }

    private static int Offset(IDocument document, string lineColumn)
    {
      string[] parts = lineColumn.Split(':');
      return document.GetLineStartOffset(int.Parse(parts[0]) - 1) + int.Parse(parts[1]) - 1;
    }

    private static string Position(IDocument document, int offset)
    {
      DocumentCoords coords = document.GetCoordsByOffset(offset);
      return (coords.Line + 1) + ":" + (coords.Column + 1);
    }

    private class DaemonProcess : IDaemonProcess
    {
      public DaemonProcess(IProjectFile file) { ProjectFile = file; }
      public IProjectFile ProjectFile { get; }
    }
  }
}
