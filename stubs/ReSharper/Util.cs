// Stand-in of the ReSharper host: utilities, shell, progress and settings types that the plug-in names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using JetBrains.ReSharper.Shell.Progress;

namespace JetBrains.ReSharper.Util
{
  /// <summary>The host's event log: events are not recorded, exceptions go to stderr.</summary>
  public static class Logger
  {
    public static void BeginEvent(string name) { }
    public static void EndEvent() { }
    public static void LogException(string name, Exception e) { Console.Error.WriteLine(name + ": " + e); }
  }

  public struct TextRange
  {
    public static readonly TextRange InvalidRange = new TextRange(-1, -1);
    public TextRange(int start, int end) { StartOffset = start; EndOffset = end; }
    public TextRange(int offset) : this(offset, offset) { }
    public int StartOffset { get; }
    public int EndOffset { get; }
    public int Length => EndOffset - StartOffset;
    public bool IsValid => StartOffset >= 0 && EndOffset >= StartOffset;
    public bool IsEmpty => Length == 0;
    public TextRange Join(TextRange other) => new TextRange(Math.Min(StartOffset, other.StartOffset), Math.Max(EndOffset, other.EndOffset));
  }

  public struct CharArrayRange
  {
    public CharArrayRange(char[] array, int start, int end) { Array = array; StartOffset = start; EndOffset = end; }
    public char[] Array { get; }
    public int StartOffset { get; }
    public int EndOffset { get; }
  }

  public sealed class Key<T>
  {
    public Key(string name) { Name = name; }
    public string Name { get; }
  }

  public interface IUserDataHolder
  {
    T GetData<T>(Key<T> key) where T : class;
    void PutData<T>(Key<T> key, T value) where T : class;
  }

  public class UserDataHolder : IUserDataHolder
  {
    private readonly Dictionary<object, object> data_ = new Dictionary<object, object>();
    public T GetData<T>(Key<T> key) where T : class => data_.TryGetValue(key, out var value) ? (T)value : null;
    public void PutData<T>(Key<T> key, T value) where T : class { data_[key] = value; }
  }

  public static class EmptyArray<T>
  {
    public static readonly T[] Instance = new T[0];
  }

  /// <summary>The host's set: keeps the order in which items were first added.</summary>
  public class HashSet<T> : ICollection<T>
  {
    private readonly List<T> items_;
    private readonly Dictionary<T, bool> index_;
    public HashSet() : this(0) { }
    public HashSet(int capacity) { items_ = new List<T>(capacity); index_ = new Dictionary<T, bool>(capacity); }
    public int Count => items_.Count;
    public bool IsReadOnly => false;
    public bool Add(T item)
    {
      if (index_.ContainsKey(item)) return false;
      index_.Add(item, true);
      items_.Add(item);
      return true;
    }
    void ICollection<T>.Add(T item) => Add(item);
    public void AddAll(IEnumerable<T> items) { foreach (T item in items) Add(item); }
    public bool Contains(T item) => index_.ContainsKey(item);
    public bool Remove(T item) => index_.Remove(item) && items_.Remove(item);
    public void Clear() { items_.Clear(); index_.Clear(); }
    public T[] ToArray() => items_.ToArray();
    public void CopyTo(T[] array, int index) => items_.CopyTo(array, index);
    public IEnumerator<T> GetEnumerator() => items_.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public static class StringUtil
  {
    /// <summary>"a.b.Title" gives "A", "B", "Title": each part capitalized.</summary>
    public static string[] SplitFQName(string name)
    {
      string[] parts = name.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
      for (int i = 0; i < parts.Length; i++)
        parts[i] = Capitalize(parts[i].Trim());
      return parts;
    }

    public static string Capitalize(string text) =>
      string.IsNullOrEmpty(text) ? text : char.ToUpperInvariant(text[0]) + text.Substring(1);
  }

  public static class WindowUtil
  {
    public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons) =>
      ShowMessageBox(text, caption, buttons, MessageBoxIcon.None);

    public static DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
      Console.WriteLine(text);
      return MessageBox.Show(text, caption, buttons, icon);
    }
  }
}

namespace JetBrains.ReSharper.Component
{
  [Flags]
  public enum ProgramConfigurations { VS_ADDIN = 1, STANDALONE = 2, ALL = VS_ADDIN | STANDALONE }

  [AttributeUsage(AttributeTargets.Class)]
  public class ShellComponentImplementationAttribute : Attribute
  {
    public ShellComponentImplementationAttribute(ProgramConfigurations configurations) { Configurations = configurations; }
    public ProgramConfigurations Configurations { get; }
  }
}

namespace JetBrains.ReSharper.Shell
{
  public interface IShellComponent : IDisposable
  {
    void Init();
  }

  /// <summary>The host runs everything on one thread, so the locks only mark the sections.</summary>
  public sealed class ReadLockCookie : IDisposable
  {
    public static ReadLockCookie Create() => new ReadLockCookie();
    public void Dispose() { }
  }

  public sealed class WriteLockCookie : IDisposable
  {
    public static WriteLockCookie Create() => new WriteLockCookie();
    public void Dispose() { }
  }

  /// <summary>Brings files changed on disk into the documents that have no unsaved edits.</summary>
  public class FileSystemTracker
  {
    public static readonly FileSystemTracker Instance = new FileSystemTracker();
    public void CommitChanges(SimpleTaskExecutor executor) { JetBrains.ReSharper.Editor.DocumentManager.ReloadAllFromDisk(); }
  }
}

namespace JetBrains.ReSharper.Shell.Progress
{
  public class ProcessCancelledException : Exception { }

  public class SimpleTaskExecutor { }

  public interface IProgressIndicator
  {
    void Start(int units);
    void Advance(double units);
    void Stop();
    bool IsCanceled { get; }
    string CurrentItemText { get; set; }
  }

  public class NullProgressIndicator : IProgressIndicator
  {
    public static readonly NullProgressIndicator INSTANCE = new NullProgressIndicator();
    public void Start(int units) { }
    public void Advance(double units) { }
    public void Stop() { }
    public bool IsCanceled => false;
    public string CurrentItemText { get; set; }
  }

  /// <summary>Takes the given share of its parent's units; cancellation comes from the parent.</summary>
  public class SubProgressIndicator : IProgressIndicator, IDisposable
  {
    private readonly IProgressIndicator parent_;
    private readonly double share_;
    private double total_, done_;
    public SubProgressIndicator(IProgressIndicator parent, double share) { parent_ = parent; share_ = share; }
    public void Start(int units) { total_ = units; done_ = 0; }
    public void Advance(double units)
    {
      if (total_ <= 0) return;
      double step = Math.Min(units, total_ - done_);
      done_ += step;
      parent_.Advance(share_ * step / total_);
    }
    public void Stop() { Advance(total_ - done_); }
    public bool IsCanceled => parent_.IsCanceled;
    public string CurrentItemText { get => parent_.CurrentItemText; set => parent_.CurrentItemText = value; }
    public void Dispose() { Stop(); }
  }
}

namespace JetBrains.ReSharper.CodeInsight.Services.Util
{
  /// <summary>Global settings kept between runs in a small file (key=value lines), by default in the
  /// user's application data; RESHARPER_SETTINGS names another file.</summary>
  public class GlobalSettingsTable
  {
    public static readonly GlobalSettingsTable Instance = new GlobalSettingsTable();

    private static string SettingsPath => Environment.GetEnvironmentVariable("RESHARPER_SETTINGS") ??
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ReSharperStandIn", "settings.txt");

    public bool GetBoolean(string key, bool defaultValue)
    {
      if (File.Exists(SettingsPath))
        foreach (string line in File.ReadAllLines(SettingsPath))
          if (line.StartsWith(key + "=", StringComparison.Ordinal))
            return bool.Parse(line.Substring(key.Length + 1));
      return defaultValue;
    }

    public void SetBoolean(string key, bool value)
    {
      var lines = new List<string>();
      if (File.Exists(SettingsPath))
        foreach (string line in File.ReadAllLines(SettingsPath))
          if (!line.StartsWith(key + "=", StringComparison.Ordinal))
            lines.Add(line);
      lines.Add(key + "=" + value);
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(SettingsPath)));
      File.WriteAllLines(SettingsPath, lines);
    }
  }
}
