/*
 * Offers a move-to-resource action when the caret or selection is on a C# literal, and runs the
 * refactoring workflow on that literal. Update finds the literal and stores it in stringLiteral_.
 * Execute passes that stored literal to MoveStringToResourceWorkflow and drives it with
 * WorkflowProcessor. Execute therefore depends on an earlier Update having found the literal.
 */
using System;
using JetBrains.ReSharper;
using JetBrains.ReSharper.ActionManagement;
using JetBrains.ReSharper.Editor;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Refactorings.Workflow;
using JetBrains.ReSharper.TextControl;
using JetBrains.ReSharper.Util;

using FENLAVIA.ReSharperPlugin.Refactoring;

namespace FENLAVIA.ReSharperPlugin.Actions
{
    [ActionHandler("FENLAVIA.ReSharperPlugin.Localization.MoveStringToResource")]
    public class MoveStringToResource: IActionHandler
    {
        /// <summary>
        /// Written by Update and read by Execute; null or left from an earlier call when nothing
        /// was found.
        /// </summary>
        private ILiteralExpression stringLiteral_;

        public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
        {
            // The try/finally ends the logger event on every exit, including the early returns
            // inside.
            try
            {
                Logger.BeginEvent("ReSharperPlugin::MoveStringToResource::Update");
                var solution = context.GetData<ISolution>(DataConstants.SOLUTION);
                var textControl    = context.GetData<ITextControl>(DataConstants.TEXT_CONTROL);
                var document = context.GetData<IDocument>(DataConstants.DOCUMENT);
                var documentOffset = context.GetData<DocumentOffset>(DataConstants.DOCUMENT_OFFSET);
                if(textControl != null && solution != null)
                {
                    // Commits pending edits so the PSI tree matches the current text before it is
                    // searched.
                    PsiManager.GetInstance(solution).CommitAllDocuments();

                    // A valid, non-empty selection is resolved only through the selected
                    // expression; if that is not a literal, the method returns false without
                    // trying the caret. An empty or invalid selection goes to the caret lookup
                    // instead.
                    if(!textControl.SelectionModel.Range.IsEmpty && textControl.SelectionModel.Range.IsValid)
                    {
                        stringLiteral_ = Utils.PsiUtil.GetSelectedExpression(solution, textControl) as ILiteralExpression;
                        // This path accepts any literal expression; only the caret path checks
                        // IsValidStringLiteral.
                        if(stringLiteral_ != null)
                            return true;
                    }

                    else if(document != null && documentOffset != null)
                    {
                        var projectFile = DocumentManager.GetInstance(solution).GetProjectFile(document);
                        if(projectFile != null)
                        {
                            var psiFile = PsiManager.GetInstance(solution).GetPsiFile(projectFile);
                            if(psiFile != null)
                            {
                                var range   = new DocumentRange(document, documentOffset.Value);
                                // Finds the token under the caret offset in the file's PSI tree.
                                var element = psiFile.FindTokenAt(range);
                                if(element != null)
                                {
                                    // Walks from the token to its enclosing literal expression; a
                                    // null result is passed to IsValidStringLiteral as it is.
                                    stringLiteral_ = element.GetContainingElement<ILiteralExpression>(true);
                                    return Utils.StringLiteralUtil.IsValidStringLiteral(stringLiteral_);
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

            // Reached when the solution, text control, document, offset, project file or PSI file
            // is missing, or when the selection holds no literal.
            return false;
        }

        public void Execute(IDataContext context, DelegateExecute nextExecute)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::MoveStringToResource::Execute");
                IRefactoringWorkflow workflow = new MoveStringToResourceWorkflow(stringLiteral_);
                // The processor runs only when Initialize accepts the context; otherwise Execute
                // does nothing.
                if(workflow.Initialize(context, null))
                {
                    var solution = context.GetData<ISolution>(DataConstants.SOLUTION);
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
