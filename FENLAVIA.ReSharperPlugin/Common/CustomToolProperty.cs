using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Shell;
using JetBrains.ReSharper.Shell.Progress;
using VSLangProj;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.VSAddin.ProjectModel;
using JetBrains.ReSharper.Util;
using Microsoft.VisualStudio.Shell.Interop;
using EnvDTE;
using System;

namespace FENLAVIA.ReSharperPlugin.Common
{
    [Obsolete("Removed after JetBrains added implementation.")]
    public class CustomToolProperty
    {
        /// <summary>
        /// Name of the automation property read from ProjectItem.Properties.
        /// </summary>
        private const string NAME = "CustomTool";

        public static string GetByProjectFile(IProjectFile projectFile)
        {
            if (projectFile == null)
                throw new ArgumentNullException("projectFile");

            try
            {
                Logger.BeginEvent("ReSharperPlugin::CustomToolProperty::GetByProjectFile");

                ISolution solution = projectFile.GetSolution();
                IVsHierarchy hierarchy;
                uint itemId;
                ProjectModelSynchronizer synchronizer = ProjectModelSynchronizer.GetInstance(solution);

                synchronizer.GetHierarchyAndItemIDByProjectItem(projectFile, out hierarchy, out itemId);
                if (hierarchy != null)
                {
                    object objectOut;

                    // VSHPROPID_ExtObject yields the EnvDTE automation object for the node;
                    // anything that is not a ProjectItem falls through to the empty result.
                    hierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_ExtObject, out objectOut);
                    var projectItem = objectOut as ProjectItem;
                    if (projectItem != null)
                    {
                        try
                        {
                            // Any exception while reading the property, such as an item without a
                            // CustomTool property, becomes an empty string; a property whose value
                            // is null is returned as null, not empty.
                            return (string)projectItem.Properties.Item(NAME).Value;
                        }
                        catch (Exception)
                        {
                            return string.Empty;
                        }
                    }
                }

                return string.Empty;
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        public static void RunCustomTool(IProjectFile projectFile)
        {
            if (projectFile == null)
                throw new ArgumentNullException("projectFile");

            try
            {
                Logger.BeginEvent("ReSharperPlugin::CustomToolProperty::RunCustomTool");

                ISolution solution = projectFile.GetSolution();
                IVsHierarchy hierarchy;
                uint itemId;
                ProjectModelSynchronizer synchronizer = ProjectModelSynchronizer.GetInstance(solution);

                synchronizer.GetHierarchyAndItemIDByProjectItem(projectFile, out hierarchy, out itemId);
                // Without a hierarchy node nothing is run and the caches are not refreshed.
                if (hierarchy == null)
                    return;

                object objectOut;
                hierarchy.GetProperty(itemId, (int)__VSHPROPID.VSHPROPID_ExtObject, out objectOut);

                var projectItem = objectOut as ProjectItem;

                if (projectItem != null)
                {
                    // Direct cast: an automation object that is not a VSProjectItem throws
                    // InvalidCastException here.
                    var vsProjectItem = (VSProjectItem)projectItem.Object;
                    vsProjectItem.RunCustomTool();
                }

                // This runs even when no ProjectItem was found; the commit, cache update, wait and
                // document commit happen in this order so the PSI sees the files the tool may have
                // written.
                FileSystemTracker.Instance.CommitChanges(new SimpleTaskExecutor());
                PsiManager psiManager = PsiManager.GetInstance(projectFile.GetSolution());
                psiManager.UpdateCaches();
                psiManager.WaitForCaches();
                psiManager.CommitAllDocuments();
            }
            finally
            {
                Logger.EndEvent();
            }
        }
    }
}
