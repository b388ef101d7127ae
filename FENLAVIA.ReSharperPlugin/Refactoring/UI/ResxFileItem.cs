/*
 * Wraps one .resx project file and exposes its string entries in a key-sorted dictionary that is
 * loaded lazily. Values parses the file's editor document text on first access, so unsaved edits
 * are included, and ResetValues drops the cache so that the next access parses the file again. I/O
 * and XML errors are swallowed and leave IsLoaded false, so each later Values access retries the
 * load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Xml;
using JetBrains.ReSharper.Editor;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Util;

namespace FENLAVIA.ReSharperPlugin.Refactoring.UI
{
  public class ResxFileItem
  {
    private readonly IProjectFile              file_;
    private bool                               isLoaded_;
    /// <summary>
    /// Null until the first load; holds only entries whose key and value are both strings.
    /// </summary>
    private SortedDictionary<string, string>   values_;

    public ResxFileItem(IProjectFile file)
    {
      if(file == null)
        throw new ArgumentNullException("file");
      file_     = file;
      isLoaded_ = false;
    }

    public IProjectFile File
    {
      get
      {
        return file_;
      }
    }

    public bool IsLoaded
    {
      get
      {
        return isLoaded_;
      }
    }

    public SortedDictionary<string, string> Values
    {
      get
      {
        if(!IsLoaded)
          LoadValues();
        return values_;
      }
    }

    public override string ToString()
    {
      // Shows the file's path relative to its project's folder.
      var path = File.Location.ConvertToRelativePath(File.GetProject().Location);
      return path.ToString();
    }

    public void LoadValues()
    {
      // Cleared first so that a failed parse reports the values as not loaded.
      isLoaded_ = false;
      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileItem::LoadValues");
        values_      = new SortedDictionary<string, string>();
        var dManager = DocumentManager.GetInstance(File.GetSolution());
        var doc      = dManager.GetDocument(File);
        using(var sr = new StringReader(doc.GetText()))
        using(var rr = new ResXResourceReader(sr))
        {
          // Lets relative file references inside the resx resolve against the file's own
          // directory.
          rr.BasePath = File.Location.Directory.FullPath;
          foreach(DictionaryEntry de in rr)
            if(de.Value is string && de.Key is string)
              values_.Add((string)de.Key, (string)de.Value);
        }
        isLoaded_ = true;
      }
      catch(Exception x)
      {
        // Only IOException and XmlException are swallowed; values_ then keeps any entries read
        // before the failure. Any other exception, such as one from Add on a duplicate key,
        // propagates.
        if(!(x is IOException || x is XmlException))
          throw;
      }
      finally
      {
        Logger.EndEvent();
      }
    }

    public void ResetValues()
    {
      // The next Values access parses the document again.
      values_ = null;
      isLoaded_ = false;
    }
  }
}
