/*
 * Locates C# expressions in the PSI tree from an editor caret or selection, and answers small
 * structural questions about tree nodes. GetSelectedExpression and GetExpression commit all
 * documents and fetch the PSI file for the editor's document. An empty range then selects the
 * outermost expression around the caret that stays on the caret's line, while a non-empty range
 * must match an expression's tree range exactly. GetIndex and IsUnderTypeDeclaration work on
 * declarations independently of the editor.
 */
using System;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.Psi.Impl;
using JetBrains.ReSharper.TextControl;
using JetBrains.ReSharper.Util;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Editor;

namespace FENLAVIA.ReSharperPlugin.Utils
{
    public static class PsiUtil
    {
        public static IExpression GetExpression(ISolution solution, ITextControl textControl, TextRange range)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::PsiUtil::GetExpression");

                IDocument document = textControl.Document;
                IFile file = GetPsiFileFromDocument(solution, document);

                if (file == null)
                {
                    return null;
                }

                // An empty range is a bare caret, handled by climbing from the token at the caret;
                // a selection goes to the exact-range search instead.
                if (range.Length == 0)
                {
                    // The caret offset is translated from document coordinates into tree
                    // coordinates; an invalid result means it has no place in the tree, and the
                    // method returns null.
                    range = file.Translate(new DocumentRange(document, range.StartOffset));

                    if (!range.IsValid)
                    {
                        return null;
                    }

                    // The start of the caret's line bounds the climb in FindLargestExpression, so
                    // an expression beginning on an earlier line is never chosen.
                    int lineStart = document.GetLineStartOffset(document.GetCoordsByOffset(range.StartOffset).Line);
                    return FindLargestExpression(file, range.StartOffset, lineStart);
                }
                else
                {
                    DocumentRange rangeInDocument = new DocumentRange(document, range);
                    return GetExpressionInRange(file, rangeInDocument);
                }
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        public static IExpression GetExpressionInRange(IFile file, DocumentRange range)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::PsiUtil::GetExpressionInRange");
                TextRange treeRange = file.Translate(range);

                if (treeRange.IsValid)
                {
                    ITokenNode startToken = (ITokenNode)file.FindTokenAt(treeRange.StartOffset);
                    // EndOffset is exclusive, so the last selected character is at EndOffset - 1.
                    ITokenNode endToken = (ITokenNode)file.FindTokenAt(treeRange.EndOffset - 1);

                    while (startToken != null && IsTokenSkipped())
                    {
                        startToken = startToken.GetNextToken();
                    }

                    while (endToken != null && IsTokenSkipped())
                    {
                        endToken = endToken.GetPrevToken();
                    }

                    if (startToken == null || endToken == null)
                    {
                        return null;
                    }

                    // The joined range spans from the first to the last selected token. The climb
                    // below accepts only a node whose tree range equals it exactly and stops at
                    // the first node whose range differs. A selection covering only part of a call
                    // therefore yields null rather than the call.
                    TextRange tokensRange = startToken.GetTreeTextRange().Join(endToken.GetTreeTextRange());
                    ITreeNode treeNode = file.FindElementAt(tokensRange).ToTreeNode();

                    while (treeNode != null)
                    {
                        if (!treeNode.GetTreeTextRange().Equals(tokensRange))
                        {
                            break;
                        }

                        if (treeNode is IExpression)
                        {
                            return treeNode as IExpression;
                        }

                        treeNode = treeNode.Parent;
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
        /// Returns the zero-based position of the parameter in its owner's parameter list, found by
        /// reference comparison, or -1 when it is not in that list.
        /// </summary>
        public static int GetIndex(IParameter parameter)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::PsiUtil::GetIndex");
                int index = 0;

                foreach (IParameter parameterInList in parameter.ContainingParametersOwner.Parameters)
                {
                    if (parameter == parameterInList)
                    {
                        return index;
                    }

                    index++;
                }
            }
            finally
            {
                Logger.EndEvent();
            }
            
            return -1;
        }

        public static IExpression GetSelectedExpression(ISolution solution, ITextControl textControl)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::PsiUtil::GetSelectedExpression");

                return GetExpression(solution, textControl, textControl.SelectionModel.Range);
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        /// <summary>
        /// Walks outward through the type declarations enclosing the element, so nesting is
        /// covered: an element inside a nested class counts as under both that class and its outer
        /// class. Returns false for a null element or when no enclosing declaration declares
        /// containingType.
        /// </summary>
        public static bool IsUnderTypeDeclaration(IElement element, ITypeElement containingType)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::PsiUtil::IsUnderTypeDeclaration");

                if (element == null)
                {
                    return false;
                }

                while (true)
                {
                    ITypeDeclaration typeDeclaration = element.GetContainingElement<ITypeDeclaration>(false);

                    if (typeDeclaration == null)
                    {
                        return false;
                    }

                    if (typeDeclaration.DeclaredElement == containingType)
                    {
                        return true;
                    }

                    element = typeDeclaration;
                }
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        /// <summary>
        /// Climbs from the node toward the root, remembering the last expression seen, and returns
        /// before examining a parent that starts before lineStart. For a caret inside "abc" in a
        /// line Foo("abc"), the literal is recorded first, then the call if it starts on that line.
        /// The result is the outermost such expression, or null if none was met.
        /// </summary>
        private static IExpression FindLargestExpression(ITreeNode treeNode, int lineStart)
        {
            IExpression largestExpression = null;

            while(treeNode != null)
            {
                IExpression expression = treeNode as IExpression;

                if (expression != null)
                {
                    largestExpression = expression;    
                }

                treeNode = treeNode.Parent;

                if (treeNode != null && treeNode.GetTreeTextRange().StartOffset < lineStart)
                {
                    return largestExpression;
                }
            }

            return largestExpression;
        }

        private static IExpression FindLargestExpression(IFile file, int offset, int lineStart)
        {
            IElement element = file.FindTokenAt(offset);

            if (element == null)
            {
                return null;
            }

            return FindLargestExpression(element.ToTreeNode(), lineStart);
        }

        private static IFile GetPsiFileFromDocument(ISolution solution, IDocument document)
        {
            PsiManager psiManager = PsiManager.GetInstance(solution);
            // Committing first brings the PSI in line with pending document edits before the file
            // is fetched.
            psiManager.CommitAllDocuments();
            return psiManager.GetPsiFile(document);
        }

        private static bool IsTokenSkipped()
        {
            return false;
        }
  
    }
}
