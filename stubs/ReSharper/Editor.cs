// Stand-in of the ReSharper host: documents (the text of project files, with an edit log that range
// markers and PSI elements follow), the text control and document ranges.
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Util;

namespace JetBrains.ReSharper.Editor
{
  public struct DocumentCoords
  {
    public DocumentCoords(int line, int column) { Line = line; Column = column; }
    public int Line { get; }
    public int Column { get; }
  }

  public class DocumentOffset
  {
    public DocumentOffset(int value) { Value = value; }
    public int Value { get; }
  }

  public interface IDocument
  {
    string GetText();
    int GetTextLength();
    void ReplaceText(TextRange range, string text);
    int GetLineStartOffset(int line);
    DocumentCoords GetCoordsByOffset(int offset);
  }

  public interface IRangeMarker
  {
    bool IsValid { get; }
    TextRange Range { get; }
    IDocument Document { get; }
  }

  public class Document : IDocument
  {
    private readonly List<int[]> edits_ = new List<int[]>();
    private string text_;

    public Document(IProjectFile projectFile)
    {
      ProjectFile = projectFile;
      text_ = File.ReadAllText(projectFile.Location.FullPath);
    }

    public IProjectFile ProjectFile { get; }
    public bool IsModified { get; private set; }
    /// <summary>The number of edits so far.</summary>
    public int Version => edits_.Count;

    public string GetText() => text_;
    public int GetTextLength() => text_.Length;

    public void ReplaceText(TextRange range, string text)
    {
      text_ = text_.Substring(0, range.StartOffset) + text + text_.Substring(range.EndOffset);
      edits_.Add(new[] { range.StartOffset, range.Length, text.Length });
      IsModified = true;
    }

    public void Save()
    {
      File.WriteAllText(ProjectFile.Location.FullPath, text_);
      IsModified = false;
    }

    public void ReloadFromDisk()
    {
      string text = File.ReadAllText(ProjectFile.Location.FullPath);
      if (!IsModified && text != text_)
      {
        ReplaceText(new TextRange(0, text_.Length), text);
        IsModified = false;
      }
    }

    /// <summary>
    /// Follows a range made at the given version through the later edits: an edit before it moves it, an
    /// edit inside it resizes it when allowInner is set, and any other edit that touches it invalidates it.
    /// </summary>
    public TextRange Map(TextRange range, int version, bool allowInner)
    {
      for (int i = version; i < edits_.Count && range.IsValid; i++)
      {
        int start = edits_[i][0], end = start + edits_[i][1], delta = edits_[i][2] - edits_[i][1];
        if (end <= range.StartOffset)
          range = new TextRange(range.StartOffset + delta, range.EndOffset + delta);
        else if (start >= range.EndOffset)
          continue;
        else if (allowInner && start >= range.StartOffset && end <= range.EndOffset)
          range = new TextRange(range.StartOffset, range.EndOffset + delta);
        else
          range = TextRange.InvalidRange;
      }
      return range;
    }

    public IRangeMarker CreateRangeMarker(TextRange range) => new RangeMarker(this, range, Version);

    public int GetLineStartOffset(int line)
    {
      int offset = 0;
      for (int i = 0; i < line; i++)
        offset = text_.IndexOf('\n', offset) + 1;
      return offset;
    }

    public DocumentCoords GetCoordsByOffset(int offset)
    {
      int line = 0, lineStart = 0;
      for (int i = 0; i < offset && i < text_.Length; i++)
        if (text_[i] == '\n') { line++; lineStart = i + 1; }
      return new DocumentCoords(line, offset - lineStart);
    }

    private class RangeMarker : IRangeMarker
    {
      private readonly Document document_;
      private readonly TextRange range_;
      private readonly int version_;

      public RangeMarker(Document document, TextRange range, int version) { document_ = document; range_ = range; version_ = version; }
      public IDocument Document => document_;
      public TextRange Range => document_.Map(range_, version_, false);
      public bool IsValid => Range.IsValid;
      public override bool Equals(object obj) => obj is RangeMarker other && other.document_ == document_ && other.Range.Equals(Range);
      public override int GetHashCode() => Range.GetHashCode();
    }
  }

  /// <summary>Opens project files as documents, once each, and saves them.</summary>
  public class DocumentManager
  {
    private static DocumentManager current_;
    private readonly Dictionary<IProjectFile, Document> documents_ = new Dictionary<IProjectFile, Document>();

    public DocumentManager(ISolution solution) { current_ = this; }

    public static DocumentManager GetInstance(ISolution solution) => ((Solution)solution).Documents;

    public IDocument GetDocument(IProjectFile projectFile)
    {
      if (!documents_.TryGetValue(projectFile, out Document document))
        documents_.Add(projectFile, document = new Document(projectFile));
      return document;
    }

    public IProjectFile GetProjectFile(IDocument document) => ((Document)document).ProjectFile;

    public void SaveDocument(IDocument document) => ((Document)document).Save();

    /// <summary>Saves every changed document; returns their project files.</summary>
    public List<IProjectFile> SaveAll()
    {
      var saved = new List<IProjectFile>();
      foreach (Document document in documents_.Values)
        if (document.IsModified)
        {
          document.Save();
          saved.Add(document.ProjectFile);
        }
      return saved;
    }

    /// <summary>Brings changes on disk into the open solution's documents.</summary>
    public static void ReloadAllFromDisk()
    {
      foreach (Document document in current_.documents_.Values)
        document.ReloadFromDisk();
    }
  }
}

namespace JetBrains.ReSharper.TextControl
{
  using JetBrains.ReSharper.Editor;

  public interface ISelectionModel
  {
    TextRange Range { get; }
  }

  public interface ITextControl
  {
    IDocument Document { get; }
    ISelectionModel SelectionModel { get; }
  }

  /// <summary>A text control over a document: a caret offset and a selection (empty when none).</summary>
  public class TextControl : ITextControl, ISelectionModel
  {
    public TextControl(IDocument document, TextRange selection)
    {
      Document = document;
      Range = selection;
    }

    public IDocument Document { get; }
    public ISelectionModel SelectionModel => this;
    public TextRange Range { get; }
    public int CaretOffset => Range.StartOffset;
  }
}

namespace JetBrains.ReSharper.Psi
{
  using JetBrains.ReSharper.Editor;

  public struct DocumentRange
  {
    public DocumentRange(IDocument document, TextRange range) { Document = document; TextRange = range; }
    public DocumentRange(IDocument document, int offset) : this(document, new TextRange(offset)) { }
    public IDocument Document { get; }
    public TextRange TextRange { get; }
    public bool IsValid => Document != null && TextRange.IsValid;
  }
}
