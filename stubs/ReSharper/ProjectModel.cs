// Stand-in of the ReSharper host: the project model, read from an old-style .csproj, and Visual Studio's
// hierarchy, project item and custom tool over it.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Resources.Tools;
using System.Xml;
using EnvDTE;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Shell.Progress;
using JetBrains.ReSharper.Util;
using Microsoft.CSharp;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using VSLangProj;

namespace JetBrains.ReSharper.ProjectModel
{
  /// <summary>A path that compares by value.</summary>
  public sealed class FileSystemPath
  {
    public FileSystemPath(string path) { FullPath = System.IO.Path.GetFullPath(path).TrimEnd('/', '\\'); }
    public string FullPath { get; }
    public FileSystemPath Directory => new FileSystemPath(System.IO.Path.GetDirectoryName(FullPath));
    public FileSystemPath ConvertToRelativePath(FileSystemPath basePath)
    {
      string prefix = basePath.FullPath + System.IO.Path.DirectorySeparatorChar;
      return new FileSystemPath(FullPath.StartsWith(prefix) ? FullPath.Substring(prefix.Length) : FullPath, true);
    }
    private FileSystemPath(string relative, bool raw) { FullPath = relative; }
    public override bool Equals(object obj) => obj is FileSystemPath other && other.FullPath == FullPath;
    public override int GetHashCode() => FullPath.GetHashCode();
    public override string ToString() => FullPath;
  }

  public sealed class ProjectFileType
  {
    public static readonly ProjectFileType CSHARP = new ProjectFileType("CSHARP");
    public static readonly ProjectFileType RESX = new ProjectFileType("RESX");
    public static readonly ProjectFileType UNKNOWN = new ProjectFileType("UNKNOWN");
    private ProjectFileType(string name) { Name = name; }
    public string Name { get; }
  }

  public enum ProjectItemKind { FILE }

  public enum BuildAction { NONE, COMPILE, EMBEDDED_RESOURCE }

  public enum EnsureWritableResult { SUCCESS, FAILURE }

  public sealed class ModificationCookie : IDisposable
  {
    public ModificationCookie(EnsureWritableResult result) { EnsureWritableResult = result; }
    public EnsureWritableResult EnsureWritableResult { get; }
    public void Dispose() { }
  }

  public interface ISolution : IUserDataHolder
  {
    ModificationCookie EnsureFilesWritable(IProjectFile[] files, SimpleTaskExecutor executor);
  }

  public interface IProjectItem
  {
    string Name { get; }
    FileSystemPath Location { get; }
    IProject GetProject();
    ISolution GetSolution();
    void Accept(RecursiveProjectVisitor visitor);
  }

  public interface IProject : IProjectItem
  {
    ProjectFileType LanguageType { get; }
  }

  public interface IProjectFile : IProjectItem
  {
    ProjectFileType LanguageType { get; }
    ProjectItemKind Kind { get; }
    bool IsValid { get; }
    bool IsMissing { get; }
  }

  public class RecursiveProjectVisitor
  {
    public virtual void VisitProject(IProject project)
    {
      foreach (ProjectFile file in ((Project)project).Files)
        file.Accept(this);
    }

    public virtual void VisitProjectFile(IProjectFile projectFile) { }
  }

  public static class BuildActionProperty
  {
    public static BuildAction GetByProjectItem(IProjectFile file) => ((ProjectFile)file).BuildAction;
  }

  public static class DependentRelationship
  {
    public static IProjectFile[] GetDependentFiles(IProjectFile file)
    {
      var result = new List<IProjectFile>();
      foreach (ProjectFile other in ((Project)file.GetProject()).Files)
        if (file.Equals(other.DependentUpon))
          result.Add(other);
      return result.ToArray();
    }
  }

  /// <summary>True for a file that its parent's custom tool writes (LastGenOutput) or that says AutoGen.</summary>
  public static class GeneratedByToolProperty
  {
    public static bool GetByProjectFile(IProjectFile file)
    {
      var projectFile = (ProjectFile)file;
      ProjectFile parent = projectFile.DependentUpon;
      return projectFile.Metadata("AutoGen").Equals("true", StringComparison.OrdinalIgnoreCase)
             || (parent != null && parent.Metadata("LastGenOutput").Equals(projectFile.Name, StringComparison.OrdinalIgnoreCase));
    }
  }

  public class Solution : UserDataHolder, ISolution
  {
    public Solution(string projectPath)
    {
      Documents = new JetBrains.ReSharper.Editor.DocumentManager(this);
      Psi = new PsiManager(this);
      Project = new Project(this, projectPath);
    }

    public Project Project { get; }
    public JetBrains.ReSharper.Editor.DocumentManager Documents { get; }
    public PsiManager Psi { get; }

    public ModificationCookie EnsureFilesWritable(IProjectFile[] files, SimpleTaskExecutor executor)
    {
      foreach (IProjectFile file in files)
        if ((File.GetAttributes(file.Location.FullPath) & FileAttributes.ReadOnly) != 0)
          return new ModificationCookie(EnsureWritableResult.FAILURE);
      return new ModificationCookie(EnsureWritableResult.SUCCESS);
    }
  }

  public class Project : IProject
  {
    private readonly Solution solution_;

    public Project(Solution solution, string path)
    {
      solution_ = solution;
      var xml = new XmlDocument();
      xml.Load(path);
      Location = new FileSystemPath(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
      Name = System.IO.Path.GetFileNameWithoutExtension(path);
      RootNamespace = Name;
      // The last RootNamespace element in the file wins even where its condition would be false,
      // unlike MSBuild, which skips a property assignment whose condition fails.
      foreach (XmlElement element in xml.GetElementsByTagName("RootNamespace"))
        RootNamespace = element.InnerText.Trim();
      // Items are read straight from the XML. Conditions, imports, wildcards and $(...) properties
      // are not evaluated as MSBuild does, and only Compile, EmbeddedResource, None and Content
      // items become project files.
      foreach (string itemType in new[] { "Compile", "EmbeddedResource", "None", "Content" })
        foreach (XmlElement element in xml.GetElementsByTagName(itemType))
          if (element.HasAttribute("Include"))
            Files.Add(new ProjectFile(this, element));
    }

    public List<ProjectFile> Files { get; } = new List<ProjectFile>();
    public string RootNamespace { get; }
    public string Name { get; }
    public FileSystemPath Location { get; }
    public ProjectFileType LanguageType => ProjectFileType.CSHARP;
    public IProject GetProject() => this;
    public ISolution GetSolution() => solution_;
    public void Accept(RecursiveProjectVisitor visitor) => visitor.VisitProject(this);

    public ProjectFile FindFile(string path)
    {
      var location = new FileSystemPath(path);
      return Files.Find(file => file.Location.Equals(location));
    }
  }

  public class ProjectFile : IProjectFile
  {
    private readonly Project project_;
    private readonly XmlElement item_;

    public ProjectFile(Project project, XmlElement item)
    {
      project_ = project;
      item_ = item;
      string include = item.GetAttribute("Include").Replace('\\', '/');
      Location = new FileSystemPath(System.IO.Path.Combine(project.Location.FullPath, include));
      BuildAction = item.LocalName == "Compile" ? BuildAction.COMPILE
        : item.LocalName == "EmbeddedResource" ? BuildAction.EMBEDDED_RESOURCE : BuildAction.NONE;
    }

    public string Metadata(string name)
    {
      foreach (XmlNode child in item_.ChildNodes)
        if (child.LocalName == name)
          return child.InnerText.Trim();
      return string.Empty;
    }

    public ProjectFile DependentUpon
    {
      get
      {
        string parent = Metadata("DependentUpon").Replace('\\', '/');
        return parent.Length == 0 ? null : project_.FindFile(System.IO.Path.Combine(Location.Directory.FullPath, parent));
      }
    }

    public BuildAction BuildAction { get; }
    public string Name => System.IO.Path.GetFileName(Location.FullPath);
    public FileSystemPath Location { get; }
    public ProjectItemKind Kind => ProjectItemKind.FILE;
    public bool IsValid => true;
    public bool IsMissing => !File.Exists(Location.FullPath);

    public ProjectFileType LanguageType
    {
      get
      {
        string extension = System.IO.Path.GetExtension(Name).ToLowerInvariant();
        return extension == ".cs" ? ProjectFileType.CSHARP : extension == ".resx" ? ProjectFileType.RESX : ProjectFileType.UNKNOWN;
      }
    }

    public IProject GetProject() => project_;
    public ISolution GetSolution() => project_.GetSolution();
    public void Accept(RecursiveProjectVisitor visitor) => visitor.VisitProjectFile(this);
    public override string ToString() => Location.FullPath;
  }
}

namespace JetBrains.VSAddin.ProjectModel
{
  using JetBrains.ReSharper.ProjectModel;

  public class ProjectModelSynchronizer
  {
    private readonly Project project_;
    private ProjectModelSynchronizer(Project project) { project_ = project; }

    public static ProjectModelSynchronizer GetInstance(ISolution solution) => new ProjectModelSynchronizer(((Solution)solution).Project);

    public void GetHierarchyAndItemIDByProjectItem(IProjectFile file, out IVsHierarchy hierarchy, out uint itemId)
    {
      int index = project_.Files.IndexOf((ProjectFile)file);
      hierarchy = index < 0 ? null : new VsHierarchy(project_);
      itemId = (uint)Math.Max(index, 0);
    }
  }

  /// <summary>Visual Studio's hierarchy over the project; item ids are the indexes of the project's files.</summary>
  internal class VsHierarchy : IVsHierarchy
  {
    private readonly Project project_;
    public VsHierarchy(Project project) { project_ = project; }

    public int GetProperty(uint itemid, int propid, out object pvar)
    {
      // Only VSHPROPID_ExtObject for an item id within the file list yields a value, a
      // DteProjectItem. Any other property or id gives null with a failure code, though Visual
      // Studio's hierarchies answer many more properties.
      pvar = propid == (int)__VSHPROPID.VSHPROPID_ExtObject && itemid < project_.Files.Count ? new DteProjectItem(project_.Files[(int)itemid]) : null;
      return pvar == null ? -2147467259 : 0;
    }

    /// <summary>
    /// These members throw NotImplementedException here, unlike a Visual Studio hierarchy, which
    /// implements them.
    /// </summary>
    public int AdviseHierarchyEvents(IVsHierarchyEvents pEventSink, out uint pdwCookie) => throw new NotImplementedException();
    public int Close() => throw new NotImplementedException();
    public int GetCanonicalName(uint itemid, out string pbstrName) => throw new NotImplementedException();
    public int GetGuidProperty(uint itemid, int propid, out Guid pguid) => throw new NotImplementedException();
    public int GetNestedHierarchy(uint itemid, ref Guid iidHierarchyNested, out IntPtr ppHierarchyNested, out uint pitemidNested) => throw new NotImplementedException();
    public int GetSite(out Microsoft.VisualStudio.OLE.Interop.IServiceProvider ppSP) => throw new NotImplementedException();
    public int ParseCanonicalName(string pszName, out uint pitemid) => throw new NotImplementedException();
    public int QueryClose(out int pfCanClose) => throw new NotImplementedException();
    public int SetGuidProperty(uint itemid, int propid, ref Guid rguid) => throw new NotImplementedException();
    public int SetProperty(uint itemid, int propid, object var) => throw new NotImplementedException();
    public int SetSite(Microsoft.VisualStudio.OLE.Interop.IServiceProvider psp) => throw new NotImplementedException();
    public int UnadviseHierarchyEvents(uint dwCookie) => throw new NotImplementedException();
    public int Unused0() => throw new NotImplementedException();
    public int Unused1() => throw new NotImplementedException();
    public int Unused2() => throw new NotImplementedException();
    public int Unused3() => throw new NotImplementedException();
    public int Unused4() => throw new NotImplementedException();
  }

  /// <summary>The automation object of a project file: its properties and its VSProjectItem.</summary>
  internal class DteProjectItem : ProjectItem, Properties, VSProjectItem
  {
    private readonly ProjectFile file_;
    public DteProjectItem(ProjectFile file) { file_ = file; }

    public Properties Properties => this;
    public object Object => this;

    public EnvDTE.Property Item(object index)
    {
      string name = (string)index;
      // CustomTool, read from the item's Generator metadata, is the only property here, and any
      // other name throws ArgumentException. Visual Studio's project item properties also include
      // others, such as FullPath.
      if (name == "CustomTool") return new DteProperty(name, file_.Metadata("Generator"));
      throw new ArgumentException("No property " + name);
    }

    /// <summary>Runs ResXFileCodeGenerator: writes the strongly typed class to the LastGenOutput file.</summary>
    public void RunCustomTool()
    {
      // Only ResXFileCodeGenerator runs here, and any other generator does nothing, whereas Visual
      // Studio runs whichever custom tool is set. The output is written to disk without being
      // added to the project or recorded in LastGenOutput.
      if (!file_.Metadata("Generator").Equals("ResXFileCodeGenerator", StringComparison.OrdinalIgnoreCase))
        return;
      string output = file_.Metadata("LastGenOutput");
      if (output.Length == 0)
        output = System.IO.Path.GetFileNameWithoutExtension(file_.Name) + ".Designer.cs";
      var project = (Project)file_.GetProject();
      string folder = file_.Location.Directory.ConvertToRelativePath(project.Location).FullPath;
      // The namespace is the root namespace plus the folder path with separators turned into dots:
      // root Sample and folder Properties give Sample.Properties. A CustomToolNamespace on the
      // item is not read, though Visual Studio uses it.
      string ns = project.RootNamespace;
      if (folder != project.Location.FullPath)
        ns += "." + folder.Replace('/', '.').Replace('\\', '.');
      using (var provider = new CSharpCodeProvider())
      {
        string[] unmatchable;
        var unit = StronglyTypedResourceBuilder.Create(file_.Location.FullPath,
          System.IO.Path.GetFileNameWithoutExtension(file_.Name), ns, provider, true, out unmatchable);
        using (var writer = new StreamWriter(System.IO.Path.Combine(file_.Location.Directory.FullPath, output)))
          provider.GenerateCodeFromCompileUnit(unit, writer, new CodeGeneratorOptions());
      }
    }

    /// <summary>
    /// The remaining members throw NotImplementedException, unlike Visual Studio's project items.
    /// </summary>
    public void Delete() => throw new NotImplementedException();
    public void ExpandView() => throw new NotImplementedException();
    public Window Open(string ViewKind = "{00000000-0000-0000-0000-000000000000}") => throw new NotImplementedException();
    public void Remove() => throw new NotImplementedException();
    public void Save(string FileName = "") => throw new NotImplementedException();
    public bool SaveAs(string NewFileName) => throw new NotImplementedException();
    public ProjectItems Collection => throw new NotImplementedException();
    public ConfigurationManager ConfigurationManager => throw new NotImplementedException();
    public EnvDTE.Project ContainingProject => throw new NotImplementedException();
    public EnvDTE.Document Document => throw new NotImplementedException();
    public DTE DTE => throw new NotImplementedException();
    public object get_Extender(string ExtenderName) => throw new NotImplementedException();
    public string ExtenderCATID => throw new NotImplementedException();
    public object ExtenderNames => throw new NotImplementedException();
    public FileCodeModel FileCodeModel => throw new NotImplementedException();
    public short FileCount => throw new NotImplementedException();
    public string get_FileNames(short index) => throw new NotImplementedException();
    public bool IsDirty { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public bool get_IsOpen(string ViewKind = "{FFFFFFFF-FFFF-FFFF-FFFF-FFFFFFFFFFFF}") => throw new NotImplementedException();
    public string Kind => throw new NotImplementedException();
    public string Name { get => file_.Name; set => throw new NotImplementedException(); }
    public ProjectItems ProjectItems => throw new NotImplementedException();
    public bool Saved { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public EnvDTE.Project SubProject => throw new NotImplementedException();
    public System.Collections.IEnumerator GetEnumerator() => throw new NotImplementedException();
    public object Application => throw new NotImplementedException();
    public int Count => throw new NotImplementedException();
    public object Parent => throw new NotImplementedException();
    public ProjectItem ProjectItem => this;
  }

  internal class DteProperty : EnvDTE.Property
  {
    public DteProperty(string name, object value) { Name = name; Value = value; }
    public string Name { get; }
    public object Value { get; set; }
    public object get_IndexedValue(object Index1, object Index2 = null, object Index3 = null, object Index4 = null) => throw new NotImplementedException();
    public void set_IndexedValue(object Index1, object Index2 = null, object Index3 = null, object Index4 = null, object Val = null) => throw new NotImplementedException();
    public void let_Value(object lppvReturn) => throw new NotImplementedException();
    public object Application => throw new NotImplementedException();
    public Properties Collection => throw new NotImplementedException();
    public DTE DTE => throw new NotImplementedException();
    public short NumIndices => throw new NotImplementedException();
    public object Object { get => throw new NotImplementedException(); set => throw new NotImplementedException(); }
    public Properties Parent => throw new NotImplementedException();
  }
}
