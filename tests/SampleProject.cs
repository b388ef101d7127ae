/*
 * Gives each test its own copy of the example Sample project in a uniquely named temp folder. It
 * offers file helpers and runs the host's Main in-process, capturing what it prints. Dispose
 * deletes the folder. Test parallelization is off because Host swaps the process-wide Console.Out
 * and the constructor sets a process environment variable.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FENLAVIA.ReSharperPlugin.Tests
{
  /// <summary>A copy of example/Sample in a temporary folder, and the host example run on it.</summary>
  public sealed class SampleProject : IDisposable
  {
    /// <summary>
    /// Climbs four folders up from the test output directory, so it depends on the build output
    /// layout.
    /// </summary>
    private static readonly string Example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../example/Sample"));

    public SampleProject()
    {
      Dir = Path.Combine(Path.GetTempPath(), "sample-" + Guid.NewGuid().ToString("N"));
      foreach (string file in Directory.GetFiles(Example, "*", SearchOption.AllDirectories))
      {
        // Drops the example root and its separator to keep the relative path below the new folder.
        string target = Path.Combine(Dir, file.Substring(Example.Length + 1));
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        System.IO.File.Copy(file, target);
      }
      Environment.SetEnvironmentVariable("RESHARPER_SETTINGS", Path.Combine(Dir, "settings.txt"));
    }

    public string Dir { get; }

    public string FullPath(string relative) => Path.Combine(Dir, relative);

    public string Read(string relative) => System.IO.File.ReadAllText(FullPath(relative));

    public void Write(string relative, string text) => System.IO.File.WriteAllText(FullPath(relative), text);

    /// <summary>Runs ReSharper.exe's Main with the plug-in and Sample.csproj; gives what it printed.</summary>
    public string Host(params string[] command)
    {
      // Builds the argument list as the plug-in assembly path, then the project path, then the
      // command words.
      var args = new string[command.Length + 2];
      args[0] = typeof(PluginInstaller).Assembly.Location;
      args[1] = FullPath("Sample.csproj");
      command.CopyTo(args, 2);
      TextWriter console = Console.Out;
      var output = new StringWriter();
      Console.SetOut(output);
      try
      {
        JetBrains.ReSharper.Program.Main(args);
      }
      finally
      {
        // Restoring in finally keeps the console from staying redirected when Main throws.
        Console.SetOut(console);
      }
      // Strips the temp folder prefix, so assertions can compare against relative paths.
      return output.ToString().Replace(Dir + Path.DirectorySeparatorChar, "");
    }

    public void Dispose() => Directory.Delete(Dir, true);
  }
}
