/*
 * Before context actions run, pairs each resx file that ResxFileUtil.FindAllResxFiles reports for
 * the open document's project with its generated code file, and stores the map in the supplied
 * cache under RESX_FILES. Build hands off to FindResxFiles, which brackets the work in a logger
 * event that is closed even when a lookup throws.
 */
using System.Collections.Generic;
using FENLAVIA.ReSharperPlugin.Utils;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Editor;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.TextControl;
using JetBrains.ReSharper.Util;

namespace FENLAVIA.ReSharperPlugin.ContextActions
{
  [ContextActionDataBuilder]
  internal class ContextActionsDataBuilder : IContextActionDataBuilder
  {
    /// <summary>
    /// Maps each resx file to its generated code file; a value is null when FindGeneratedCodeFile
    /// finds none.
    /// </summary>
    public static readonly Key<Dictionary<IProjectFile, IProjectFile>> RESX_FILES = new Key<Dictionary<IProjectFile, IProjectFile>>("RESX_FILES");

    public void Build(ISolution solution, ITextControl textControl, IUserDataHolder cache)
    {
      FindResxFiles(solution, textControl, cache);
    }

    private static void FindResxFiles(ISolution solution, ITextControl textControl, IUserDataHolder cache)
    {
      try
      {
        Logger.BeginEvent("ReSharperPlugin::ContextActionsDataBuilder::Build");

        DocumentManager documentManager = DocumentManager.GetInstance(solution);
        IProjectFile projectFile = documentManager.GetProjectFile(textControl.Document);
        var resxFiles = new Dictionary<IProjectFile, IProjectFile>();
        // Only the project owning the open document is searched, not the whole solution; a document
        // of no project has no project file, so nothing is searched.
        List<IProjectFile> searchedResxFiles = projectFile != null ? ResxFileUtil.FindAllResxFiles(projectFile.GetProject()) : new List<IProjectFile>();

        foreach (IProjectFile resxFile in searchedResxFiles)
        {
          IProjectFile codeFile = ResxFileUtil.FindGeneratedCodeFile(resxFile);
          // Dictionary.Add throws ArgumentException if the same resx file is reported twice, and
          // that aborts the build before anything is cached.
          resxFiles.Add(resxFile, codeFile);
        }

        // Stored even when empty, so a document outside any project still gets an empty map in the
        // cache.
        cache.PutData(RESX_FILES, resxFiles);
      }
      finally
      {
        Logger.EndEvent();
      }
    }
  }
}
