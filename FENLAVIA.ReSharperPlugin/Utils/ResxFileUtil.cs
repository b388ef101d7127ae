/*
 * Static helpers that read and edit resx resources. Most read methods take a read lock, get the
 * resx file's document text from DocumentManager, and parse it with ResXResourceReader, with
 * BasePath set to the file's folder so that relative file references in entries resolve; overloads
 * that take a TextReader do the parsing alone. AddStringToResxFile loads the same text as XML
 * instead, appends a data element, rewrites the document and saves it. GetResourceProperty
 * combines them: it finds a key holding a literal's value, then the generated code file and its
 * static property that uses that key. Each method wraps its work in a logger begin/end event pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Xml;
using FENLAVIA.ReSharperPlugin.Refactoring.UI;
using FENLAVIA.ReSharperPlugin.Visitors;
using JetBrains.ReSharper.Editor;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.CSharp.Util;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Refactorings.Util;
using JetBrains.ReSharper.Shell;
using JetBrains.ReSharper.Shell.Progress;
using JetBrains.ReSharper.TextControl;
using JetBrains.ReSharper.Util;

namespace FENLAVIA.ReSharperPlugin.Utils
{
  public static class ResxFileUtil
  {
    /// <summary>
    /// The null check sits outside the try and still throws; any failure inside is logged and
    /// swallowed, and the method then returns null, which tells a failed read apart from an empty
    /// result.
    /// </summary>
    public static IList<string> FindStringKeys(this IProjectFile resxFile, string stringValue)
    {
      if (resxFile == null) throw new ArgumentNullException("resxFile");

      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::FindStringKeys");

        using (ReadLockCookie.Create())
        {
          DocumentManager documentManager = DocumentManager.GetInstance(resxFile.GetSolution());
          IDocument document = documentManager.GetDocument(resxFile);
          using (TextReader reader = new StringReader(document.GetText()))
          {
            return FindStringKeys(reader, stringValue, resxFile.Location.Directory.FullPath);
          }
        }
      }
      catch (Exception e)
      {
        Logger.LogException("ReSharperPlugin::ResxFileUtil::FindStringKeys", e);
      }
      finally
      {
        Logger.EndEvent();
      }

      return null;
    }

    /// <summary>
    /// Returns every key whose value equals stringValue; a value that is not a string becomes null
    /// through the as cast and is compared as null. Unlike the overload above, parse errors
    /// propagate.
    /// </summary>
    public static IList<string> FindStringKeys(TextReader resxFile, string stringValue, string folderPath)
    {
      if (resxFile == null) throw new ArgumentNullException("resxFile");

      var results = new List<string>();

      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::FindStringKeys");
        
        using (var reader = new ResXResourceReader(resxFile))
        {
          // BasePath resolves relative paths of file-linked entries against the resx file's
          // folder.
          reader.BasePath = folderPath;

          foreach (DictionaryEntry entry in reader)
          {
            var value = entry.Value as string;
            var key = entry.Key.ToString();

            if (StringUtil.Equal(value, stringValue))
              results.Add(key);
          }
        }
      }
      finally
      {
        Logger.EndEvent();
      }

      return results;
    }

    /// <summary>
    /// Only adds logging around ResxFilesSearcher.FindAll; a null project throws before the event
    /// begins.
    /// </summary>
    public static List<IProjectFile> FindAllResxFiles(IProject project)
    {
      if (project == null) throw new ArgumentNullException("project");

      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::FindAllResxFiles");

        return ResxFilesSearcher.FindAll(project);
      }
      finally
      {
        Logger.EndEvent();
      }
    }

    /// <summary>
    /// The key is matched ignoring case and the value exactly, and the key is returned with the
    /// casing stored in the file. Example: with Title="Hello" in the file, the key "title" and
    /// value "Hello" give "Title", and the value "Hi" gives null. Read errors propagate.
    /// </summary>
    public static string FindResourceStringWithKey(IProjectFile file, string stringValue, string stringKey)
    {
      if (file == null) throw new ArgumentNullException("file");

      if (stringValue == null) throw new ArgumentNullException("stringValue");

      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::FindResourceStringWithKey");

        using (ReadLockCookie.Create())
        {
          DocumentManager documentManager = DocumentManager.GetInstance(file.GetSolution());
          IDocument document = documentManager.GetDocument(file);
          using (TextReader reader = new StringReader(document.GetText()))
          {
            using (var resourceReader = new ResXResourceReader(reader))
            {
              resourceReader.BasePath = file.Location.Directory.FullPath;

              foreach (DictionaryEntry entry in resourceReader)
              {
                var value = entry.Value as string;
                var key = entry.Key.ToString();

                if (StringUtil.EqualIgnoreCase(stringKey, key))
                {
                  if (StringUtil.Equal(value, stringValue))
                    return key;
                }
              }
            }
          }
        }
      }
      finally
      {
        Logger.EndEvent();
      }

      return null;
    }

    /// <summary>
    /// Same search as FindStringKeys, but it returns an array and lets read errors propagate.
    /// </summary>
    public static string[] GetResourceKeySuggestions(this IProjectFile file, string stringValue)
    {
      if (file == null) throw new ArgumentNullException("file");

      if (stringValue == null) throw new ArgumentNullException("stringValue");

      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::GetResourceKeySuggestions");

        using (ReadLockCookie.Create())
        {
          DocumentManager documentManager = DocumentManager.GetInstance(file.GetSolution());
          IDocument document = documentManager.GetDocument(file);
          using (TextReader reader = new StringReader(document.GetText()))
          {
            return  GetResourceKeySuggestions(reader, stringValue, file.Location.Directory.FullPath);
          }
        }
      }
      finally
      {
        Logger.EndEvent();
      }
    }

    /// <summary>
    /// Returns keys whose value equals stringValue.
    /// </summary>
    public static string[] GetResourceKeySuggestions(TextReader reader, string stringValue, string folderPath)
    {
      // The result is an empty array when no entry matches.
      var keysStringMatch = new List<string>();
      
      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::GetResourceKeySuggestions");

        using (var resourceReader = new ResXResourceReader(reader))
        {
          resourceReader.BasePath = folderPath;

          foreach (DictionaryEntry entry in resourceReader)
          {
            var value = entry.Value as string;
            var key = entry.Key.ToString();

            if (StringUtil.Equal(value, stringValue))
              keysStringMatch.Add(key);
          }
        }
      }
      finally
      {
        Logger.EndEvent();
      }

      return keysStringMatch.ToArray();
    }

    /// <summary>
    /// Appends &lt;data name="key"&gt;&lt;value&gt;value&lt;/value&gt;&lt;/data&gt; under the root
    /// element without looking for an existing entry with that key; CanAddStringWithKey and
    /// UsedByOtherString answer that question separately.
    /// </summary>
    public static void AddStringToResxFile(IProjectFile resourceFile, string key, string value)
    {
      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::AddStringToResxFile");

        var xmlDocument = new XmlDocument();
        // With no resolver, XmlDocument.Load fetches no external DTDs or entities.
        xmlDocument.XmlResolver = null;
        DocumentManager documentManager = DocumentManager.GetInstance(resourceFile.GetSolution());
        IDocument doc = documentManager.GetDocument(resourceFile);

        using (ReadLockCookie.Create())
        {
          using (var stringReader = new StringReader(doc.GetText()))
            xmlDocument.Load(stringReader);

          XmlNode xmlData = xmlDocument.SelectSingleNode("root");
          // Without a root element nothing is added, but the document is still rewritten and saved
          // below.
          if (xmlData != null)
          {
            XmlElement xmlNewElement = xmlDocument.CreateElement("data");

            XmlAttribute xmlNewAttribute = xmlDocument.CreateAttribute("name");
            xmlNewAttribute.InnerText = key;
            xmlNewElement.Attributes.Append(xmlNewAttribute);

            // xml:space="preserve" is added only for a non-empty value;
            // GetNamespaceOfPrefix("xml") supplies the reserved XML namespace, so the attribute is
            // the standard xml:space. An empty value gets just an empty value element.
            if (!string.IsNullOrEmpty(value))
            {
              XmlAttribute xmlSpaceAttribute = xmlDocument.CreateAttribute("xml:space",
                xmlDocument.GetNamespaceOfPrefix("xml"));
              xmlSpaceAttribute.InnerText = "preserve";
              xmlNewElement.Attributes.Append(xmlSpaceAttribute);
            }

            XmlElement valueElement = xmlDocument.CreateElement("value");
            valueElement.InnerText = value;
            xmlNewElement.AppendChild(valueElement);
            xmlData.AppendChild(xmlNewElement);
          }
        }

        using (var stringWriter = new StringWriter())
        {
          using (var xmlTextWriter = new XmlResxWriter(stringWriter))
          {
            // Indented output reformats the whole file, not only the new entry.
            xmlTextWriter.Formatting = System.Xml.Formatting.Indented;
            xmlDocument.WriteTo(xmlTextWriter);
          }

          // Replaces the full document text, from offset 0 to its current length, with the
          // serialized XML.
          doc.ReplaceText(new TextRange(0, doc.GetTextLength()), stringWriter.ToString());
        }

        documentManager.SaveDocument(doc);
      }
      finally
      {
        Logger.EndEvent();
      }
    }

    /// <summary>
    /// Returns false only when an entry already has exactly this key and this value; the key match
    /// is case sensitive. Example: with Title="Hello" in the file, ("Hello", "Title") gives false,
    /// while ("Hi", "Title") and ("Hello", "Other") give true.
    /// </summary>
    public static bool CanAddStringWithKey(IProjectFile resourceFile, string value, string resourceKey)
    {
      if (resourceFile == null) throw new ArgumentNullException("resourceFile");
      
      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::CanAddStringWithKey");

        using (ReadLockCookie.Create())
        {
          DocumentManager documentManager = DocumentManager.GetInstance(resourceFile.GetSolution());
          IDocument document = documentManager.GetDocument(resourceFile);
          using (TextReader reader = new StringReader(document.GetText()))
          {
            using (var resourceReader = new ResXResourceReader(reader))
            {
              resourceReader.BasePath = resourceFile.Location.Directory.FullPath;

              foreach (DictionaryEntry entry in resourceReader)
              {
                var entryValue = entry.Value as string;
                var entryKey = entry.Key.ToString();

                if (StringUtil.Equal(entryKey, resourceKey))
                {
                  if (StringUtil.Equal(entryValue, value))
                    return false;
                }
              }
            }
          }
        }
      }
      finally
      {
        Logger.EndEvent();
      }
      return true;
    }

    /// <summary>
    /// Stops at the first entry whose key matches and returns true if that entry's value differs,
    /// false if it is the same; false also when the key is absent. Example: with Title="Hello",
    /// ("Hi", "Title") gives true, while ("Hello", "Title") and ("Hi", "Other") give false.
    /// </summary>
    public static bool UsedByOtherString(IProjectFile resourceFile, string stringValue, string resourceKey)
    {
      if (resourceFile == null) throw new ArgumentNullException("resourceFile");

      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::UsedByOtherString");

        using (ReadLockCookie.Create())
        {
          DocumentManager documentManager = DocumentManager.GetInstance(resourceFile.GetSolution());
          IDocument document = documentManager.GetDocument(resourceFile);
          using (TextReader reader = new StringReader(document.GetText()))
          {
            using (var resourceReader = new ResXResourceReader(reader))
            {
              resourceReader.BasePath = resourceFile.Location.Directory.FullPath;

              foreach (DictionaryEntry entry in resourceReader)
              {
                var entryValue = entry.Value as string;
                var entryKey = entry.Key.ToString();

                if (StringUtil.Equal(entryKey, resourceKey))
                  return !StringUtil.Equal(entryValue, stringValue);
              }
            }
          }
        }
      }
      finally
      {
        Logger.EndEvent();
      }

      return false;
    }

    public static IPropertyDeclaration GetResourceProperty(ILiteralExpression stringLiteral)
    {
      // Searches the resx files of the literal's project.
      return GetResourceProperty(stringLiteral, FindAllResxFiles(stringLiteral.GetProject()));
    }

    public static IPropertyDeclaration GetResourceProperty(ILiteralExpression stringLiteral, List<IProjectFile> files)
    {
      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::GetResourceProperty");

        // Literals that StringLiteralUtil rejects produce null without searching any file.
        if (StringLiteralUtil.IsValidStringLiteral(stringLiteral))
        {
          IProject project = stringLiteral.GetContainingFile().GetProject();
          string stringValue = StringLiteralUtil.GetValueSafety(stringLiteral);

          foreach (IProjectFile resourceFile in files)
          {
            IList<string> propertyNames = FindStringKeys(resourceFile, stringValue);
            // The first file with any matching key ends the search, even if its property lookup
            // returns null, and only the first key found there is used; a null from a failed read
            // simply moves on to the next file.
            if (propertyNames != null && propertyNames.Count > 0)
              return GetResourcePropertyAccessExpression(project.GetSolution(), resourceFile, propertyNames[0]);
          }
        }
      }
      finally {
        Logger.EndEvent();
      }

      return null;
    }

    /// <summary>
    /// Returns null when the resx file has no generated code file or when the property is not found
    /// there.
    /// </summary>
    public static IPropertyDeclaration GetResourcePropertyAccessExpression(ISolution solution, IProjectFile resourceFile, string resourceKey) {
      if (solution == null) throw new ArgumentNullException("solution");
      
      if (resourceFile == null) throw new ArgumentNullException("resourceFile");
      
      if (resourceKey == null) throw new ArgumentNullException("resourceKey");
      
      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::GetResourcePropertyAccessExpression");

        IProjectFile codeFile = ResxFileUtil.FindGeneratedCodeFile(resourceFile);
        if (codeFile != null)
          return GetPropertyAccessExpression(solution, codeFile, resourceKey);
      }
      finally
      {
        Logger.EndEvent();
      }
      return null;
    }

    public static IPropertyDeclaration GetPropertyAccessExpression(ISolution solution, IProjectFile codeFile, string resourceKey)
    {
      if (solution == null) throw new ArgumentNullException("solution");
      
      if (codeFile == null) throw new ArgumentNullException("codeFile");

      if (resourceKey == null) throw new ArgumentNullException("resourceKey");


      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::GetPropertyAccessExpression");

        PsiManager psiManager = PsiManager.GetInstance(solution);
        IFile psiFile = psiManager.GetPsiFile(codeFile);

        if (psiFile != null) {
          // The key is wrapped in double quotes to form the search pattern, e.g. key Title gives
          // "Title" with its quotes.
          string pattern = string.Format("\"{0}\"", resourceKey);
          HashSet<StringLiteralChange> literals = StringLiteralSearcher.FindAllExclude(pattern, null, codeFile,
                                                                                       NullProgressIndicator.INSTANCE);
          // Zero or several matching literals both give null, so the property must be identified
          // by exactly one occurrence of the key.
          if (literals.Count == 1) {
            StringLiteralChange change = literals.ToArray()[0];
            ILiteralExpression node = change.Expression;
            if (node != null) {
              IPropertyDeclaration containingElement = node.GetContainingElement<IPropertyDeclaration>(false);
              // Only a static property declaration that contains the literal counts; a literal in
              // a method or an instance member gives null.
              if (containingElement != null && containingElement.IsStatic && CSharpDeclaredElementUtil.IsProperty(containingElement.DeclaredElement))
                return containingElement;
            }
          }
        }
      }
      finally
      {
        Logger.EndEvent();
      }
      return null;
    }

    /// <summary>
    /// Returns the first dependent file that is marked as generated by a tool, is a plain valid
    /// file, and is in the project's language. Example: Resources.resx in a C# project with a
    /// generated Resources.Designer.cs dependent yields that file. Returns null when no dependent
    /// qualifies.
    /// </summary>
    public static IProjectFile FindGeneratedCodeFile(IProjectFile projectFile)
    {
      try
      {
        Logger.BeginEvent("ReSharperPlugin::ResxFileUtil::FindGeneratedCodeFile");

        IProjectFile[] projectFiles = DependentRelationship.GetDependentFiles(projectFile);
        for (int i = 0; i < projectFiles.Length; ++i)
        {
          IProjectFile dependentFile = projectFiles[i];
          bool generatedByToolProperty = GeneratedByToolProperty.GetByProjectFile(dependentFile);
          if (generatedByToolProperty && dependentFile.Kind == ProjectItemKind.FILE && dependentFile.IsValid)
          {
            // A generated dependent in another language than the project is skipped.
            if (dependentFile.LanguageType == dependentFile.GetProject().LanguageType)
              return dependentFile;
          }
        }
      }
      finally
      {
        Logger.EndEvent();
      }

      return null;
    }
  }
}
