/*
 * Drives a refactoring that moves a C# string literal into a resx resource and replaces it with a
 * reference to the generated resource property. Initialize lets the workflow go ahead only when
 * the literal's project has at least one resx file. The initial page then supplies the key, the
 * target file, the same-strings flag and the candidate changes through SetParameters. PreExecute
 * writes the string under the key into the resx file and runs the file's custom tool. Execute then
 * resolves the property for that key and replaces the original literal and, when requested, the
 * included duplicates. The fields carry these choices, and the resolved property, from one step to
 * the next.
 */
using System;
using System.Collections.Generic;
using FENLAVIA.ReSharperPlugin.ContextActions;
using FENLAVIA.ReSharperPlugin.Refactoring.UI;
using FENLAVIA.ReSharperPlugin.Utils;
using JetBrains.ReSharper;
using JetBrains.ReSharper.ActionManagement;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Refactorings.Conflicts;
using JetBrains.ReSharper.Refactorings.Workflow;
using JetBrains.ReSharper.Shell;
using JetBrains.ReSharper.Shell.Progress;
using JetBrains.ReSharper.TextControl;
using JetBrains.ReSharper.Util;

using System.Windows.Forms;
using FENLAVIA.ReSharperPlugin.Common;

namespace FENLAVIA.ReSharperPlugin.Refactoring
{
    
    public class MoveStringToResourceWorkflow : IRefactoringWorkflow
    {
        MoveStringToResourceInitialPage initialPage_;
        ILiteralExpression stringLiteral_;
        string resourceKey_;
        IProjectFile resourceFile_;
        bool searchSameStrings_;
        /// <summary>
        /// Holds candidate literals elsewhere with the same text. It starts empty so that Execute
        /// can size its progress even before SetParameters supplies a set.
        /// </summary>
        HashSet<StringLiteralChange> changes_;
        /// <summary>
        /// Resolved in Execute from the resource file and key, then read by ApplyForSameStrings,
        /// which does nothing while it is null.
        /// </summary>
        IElement resourceProperty_;
        string title_;

        public MoveStringToResourceWorkflow(ILiteralExpression stringLiteral)
        {
            if (stringLiteral == null)
            {
                throw new ArgumentNullException("stringLiteral");   
            }

            stringLiteral_ = stringLiteral;
            title_ = "Move string to resource file.";
            initialPage_ = new MoveStringToResourceInitialPage(this);
            changes_ = new HashSet<StringLiteralChange>();
        }

        public ILiteralExpression StringLiteral
        {
            get
            {
                return stringLiteral_;
            }
        }

        public string Title
        {
            get
            {
                return title_; 
            }
        }

        /// <summary>
        /// Returns null, so no conflict searcher is supplied for this refactoring.
        /// </summary>
        public IConflictSearcher ConflictSearcher
        {
            get
            {
                return null; 
            }
        }

        public ICustomPage FirstPendingCustomPage
        {
            get
            {
                return initialPage_; 
            }
        }

        /// <summary>
        /// Besides editing the resx file, Execute may replace the original literal and any number
        /// of included duplicate literals.
        /// </summary>
        public bool MightModifyManyDocuments
        {
            get
            {
                return true; 
            }
        }

        public string ResourceKey
        {
            get
            {
                return resourceKey_; 
            }

            set
            {
                resourceKey_ = value; 
            }
        }

        public IProjectFile ResourceFile
        {
            get
            {
                return resourceFile_; 
            }

            set
            { 
                resourceFile_ = value;
            }
        }

        public bool SearchSameStrings
        {
            get
            {
                return searchSameStrings_; 
            }

            set
            {
                searchSameStrings_ = value; 
            }
        }

        public HashSet<StringLiteralChange> Changes
        {
            get
            {
                return changes_; 
            }

            set
            {
                changes_ = value; 
            }
        }

        /// <summary>
        /// Succeeds only when the literal's project contains at least one resx file. With none, it
        /// shows the user the project name and returns false; a null literal also yields false.
        /// </summary>
        public bool Initialize(IDataContext context, IInitializationContext initializationContext)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceWorkflow::Initialize");

                if (StringLiteral != null)
                {
                    IProject project = StringLiteral.GetProject();
                    List<IProjectFile> resxFiles = ResxFileUtil.FindAllResxFiles(project);

                    if (resxFiles.Count == 0)
                    {
                        WindowUtil.ShowMessageBox(string.Format("Resx files not found in the project {0}.", project.Name), "Move string to resource", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }

                    return resxFiles.Count > 0;  
                }

                return false;
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        public bool PreExecute()
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceWorkflow::PreExecute");

                // GetValueSafety returns null when the literal holds an unrecognized escape
                // sequence, which skips the write entirely.
                string stringValue = StringLiteralUtil.GetValueSafety(StringLiteral);

                if (stringValue != null && ResxFileUtil.CanAddStringWithKey(ResourceFile, stringValue, ResourceKey))
                {
                    // The resx file must be made writable before it is edited. When the solution
                    // reports anything other than SUCCESS, the user is told the file is read only
                    // and nothing is added.
                    using (ModificationCookie modificationCookie = ResourceFile.GetSolution().EnsureFilesWritable(new[] { ResourceFile }, new SimpleTaskExecutor()))
                    {
                        if (modificationCookie.EnsureWritableResult == EnsureWritableResult.SUCCESS)
                        {
                            ResxFileUtil.AddStringToResxFile(ResourceFile, ResourceKey, stringValue);
                            // The custom tool is run right after the new entry is written, before
                            // Execute resolves a property for the key.
                            CustomToolProperty.RunCustomTool(ResourceFile);
                        }
                        else
                        {
                            WindowUtil.ShowMessageBox(string.Format("File '{0}' is read only.", ResourceFile.Location), Title, MessageBoxButtons.OK);
                        }   
                    }
                }

                // Returns true on every path, including when the value was unreadable or the key
                // could not be added; Execute re-checks the resource file before changing any
                // code.
                return true;
            }
            finally
            {
                Logger.EndEvent();    
            }
        }

        public void RollbackPreExecute()
        {
        }

        /// <summary>
        /// Mirrors the availability of the UseResourceInsteadOfString context action. It returns
        /// false when the context lacks a text control or a solution, and throws on a null context.
        /// </summary>
        public bool IsAvailable(IDataContext context)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceWorkflow::IsAvailable");
                
                if (context == null)
                {
                    throw new ArgumentNullException("context");   
                }

                ITextControl textControl = context.GetData(DataConstants.TEXT_CONTROL);
                ISolution solution = context.GetData(DataConstants.SOLUTION);

                if (textControl != null && solution != null)
                {
                    // All documents are committed first so the PSI tree matches the editor text
                    // that the action inspects.
                    PsiManager.GetInstance(solution).CommitAllDocuments();

                    UseResourceInsteadOfString action = new UseResourceInsteadOfString(solution, textControl);

                    return action.IsAvailable(solution);  
                }
            }
            finally
            {
                Logger.EndEvent();
            }

            return false;
        }

        public void Execute(IProgressIndicator progressIndicator)
        {
            if (progressIndicator == null)
            {
                throw new ArgumentNullException("progressIndicator");   
            }
            
            // The outer indicator has one unit. The sub indicator below takes all of it (weight
            // 1.0) and splits it into one step for the original literal plus one per change, so
            // three changes give four steps.
            progressIndicator.Start(1);

            try
            {
                Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceWorkflow::Execute");

                if (!IsCanceledByUser(progressIndicator))
                {
                    using (SubProgressIndicator subProgressIndicator = new SubProgressIndicator(progressIndicator, 1.0))
                    {
                        subProgressIndicator.Start(1 + Changes.Count);
                        string stringValue = StringLiteralUtil.GetValueSafety(StringLiteral);

                        // Proceeds only when looking up the literal's value with the chosen key in
                        // the resource file returns the chosen key; otherwise Execute ends without
                        // changing any code.
                        if (stringValue != null && ResxFileUtil.FindResourceStringWithKey(ResourceFile, stringValue, ResourceKey) == ResourceKey)
                        {
                            this.resourceProperty_ = ResxFileUtil.GetResourcePropertyAccessExpression(ResourceFile.GetSolution(), ResourceFile, ResourceKey);

                            if (resourceProperty_ != null && !IsCanceledByUser(subProgressIndicator))
                            {
                                CSharpElementFactory factory = CSharpElementFactory.GetInstance(StringLiteral.GetProject().GetSolution());

                                // The $0 placeholder is filled with the resolved property element,
                                // giving an expression that refers to it. That same expression
                                // object is then passed for the original literal and for every
                                // included duplicate.
                                ICSharpExpression resourceExpression = factory.CreateExpression("$0", resourceProperty_);
                                StringLiteralUtil.ReplaceStringLiteral(StringLiteral, resourceExpression);

                                subProgressIndicator.Advance(1);

                                ApplyForSameStrings(subProgressIndicator, resourceExpression);
                            }
                        }
                    }
                }
            }
            finally
            {
                progressIndicator.Stop();
                Logger.EndEvent();
            }
        }

        /// <summary>
        /// Returns false when not canceled and throws ProcessCancelledException when canceled.
        /// Callers therefore use it as a guard that aborts Execute, with the finally block still
        /// stopping the indicator and closing the log event.
        /// </summary>
        private static bool IsCanceledByUser(IProgressIndicator progressIndicator)
        {
            if (progressIndicator.IsCanceled)
            {
                throw new ProcessCancelledException();
            }

            return false;
        }

        /// <summary>
        /// Runs only when a property was resolved and the user asked to search same strings. It
        /// advances the indicator once per change, including excluded changes and those whose range
        /// marker is no longer valid, but replaces only included changes whose marker is still
        /// valid.
        /// </summary>
        private void ApplyForSameStrings(IProgressIndicator progressIndicator, ICSharpExpression expression)
        {
            if (resourceProperty_ != null && SearchSameStrings)
            {
                foreach(StringLiteralChange change in Changes)
                {
                    if (!IsCanceledByUser(progressIndicator))
                    {
                        if (change.Included && change.RangeMarker.IsValid)
                        {
                            StringLiteralUtil.ReplaceStringLiteral(change.Expression, expression);
                        }

                        progressIndicator.Advance(1.0);    
                    }
                }
            }
        }

        public void PostExecute()
        {
        }

        /// <summary>
        /// Performs no recovery work: it only starts and stops the indicator and returns true.
        /// CheckInternalState below behaves the same way.
        /// </summary>
        public bool RecoverAfterExternalChanges(IProgressIndicator progressIndicator)
        {
            progressIndicator.Start(1);
            progressIndicator.Stop();
            return true;
        }

        public bool CheckInternalState(IProgressIndicator progressIndicator)
        {
            progressIndicator.Start(1);
            progressIndicator.Stop();
            return true;
        }

        /// <summary>
        /// Stores the user's choices for PreExecute and Execute. The passed set replaces the empty
        /// one created by the constructor and is what Execute counts and iterates.
        /// </summary>
        public void SetParameters(string resourceKey, IProjectFile resourceFile, bool searchSameStrings, HashSet<StringLiteralChange> changes)
        {
            ResourceKey = resourceKey;
            ResourceFile = resourceFile;
            SearchSameStrings = searchSameStrings;
            Changes = changes;
        }
    }
}
