/*
 * Context action that offers to move the C# string literal under the caret into a resource file.
 * Availability is decided under a read lock. The literal must pass
 * StringLiteralUtil.IsValidStringLiteral, and a UseResourceInsteadOfString built from the same
 * solution and text control must report itself unavailable for the same cache. The literal found
 * there is kept in a field, so ExecuteInternal acts on whatever the last availability check
 * selected, running MoveStringToResourceWorkflow through a WorkflowProcessor under a write lock.
 */
using System;
using FENLAVIA.ReSharperPlugin.Refactoring;
using FENLAVIA.ReSharperPlugin.Utils;
using JetBrains.ReSharper.ActionManagement;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.ContextActions.CSharp;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Refactorings;
using JetBrains.ReSharper.Refactorings.Workflow;
using JetBrains.ReSharper.Shell;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.TextControl;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Util;

namespace FENLAVIA.ReSharperPlugin.ContextActions
{
    [ContextAction(Group = "C#", Name = "Move string literal to resource file",
                   Description = "Invoke 'Localization->Move String To Resource' for current string literal.")]
    public class MoveStringToResourceFile : OneItemContextActionBase
    {
        /// <summary>
        /// Set by IsAvailableInternal and consumed by ExecuteInternal; it may be null when the
        /// caret is not on a literal.
        /// </summary>
        private ILiteralExpression stringLiteral_;
        private ITextControl textControl;
        private ISolution solution;
        private IUserDataHolder cache_;

        public MoveStringToResourceFile(ISolution solution, ITextControl textControl)
            : base(solution, textControl)
        {
            this.textControl = textControl;
            this.solution = solution;
        }

        public override string Text
        {
            get
            {
                return "Move string literal to resource file";
            }
        }

        public override bool IsAvailable(IUserDataHolder cache)
        {
            // Stored before delegating to the base so that IsAvailableInternal can forward the
            // same cache to UseResourceInsteadOfString; otherwise it holds an earlier cache or
            // null.
            cache_ = cache;
            return base.IsAvailable(cache);
        }

        protected override bool IsAvailableInternal()
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceFile::IsAvailableInternal");
                using (ReadLockCookie.Create())
                {
                    stringLiteral_ = Provider.GetSelectedElement<ILiteralExpression>(true, true);
                    if (StringLiteralUtil.IsValidStringLiteral(stringLiteral_))
                    {
                        return !new UseResourceInsteadOfString(solution, textControl).IsAvailable(cache_);
                    }
                }
            }
            finally
            {
                Logger.EndEvent();
            }

            return false;
        }

        protected override void ExecuteInternal()
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceFile::ExecuteInternal");
                using (WriteLockCookie.Create())
                {
                    IRefactoringWorkflow workflow = new MoveStringToResourceWorkflow(stringLiteral_);
                    // The workflow is executed only if Initialize with null arguments succeeds;
                    // otherwise the action does nothing.
                    if (workflow.Initialize(null, null))
                        new WorkflowProcessor(workflow, solution).Execute();
                }
            }
            finally
            {
                Logger.EndEvent();
            }
        }
    }
}
