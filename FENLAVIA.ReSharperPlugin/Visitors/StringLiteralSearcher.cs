/*
 * Searches every file under a project item for string literals whose source text matches a given
 * text, leaving out one literal. FindAllExclude counts the files in scope to size the progress
 * indicator, then walks the project. VisitProjectFile gets each file's syntax tree, and
 * FindStringLiterals descends it, skipping any subtree whose text lacks the search text. Each
 * exact match becomes a StringLiteralChange in a set, except the one whose location and range
 * equal the excluded literal's marker.
 */
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.Search;
using JetBrains.ReSharper.Psi.Impl.Search.SearchDomain;
using JetBrains.ReSharper.Psi.Tree;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Refactorings.Workflow;
using JetBrains.ReSharper.Shell.Progress;
using JetBrains.ReSharper.Util;
using System;
using JetBrains.ReSharper.Shell;
using FENLAVIA.ReSharperPlugin.Refactoring.UI;
using FENLAVIA.ReSharperPlugin.Utils;

namespace FENLAVIA.ReSharperPlugin.Visitors
{
    public class StringLiteralSearcher : RecursiveProjectVisitor
    {
        private readonly IProgressIndicator progressIndicator_;
        /// <summary>
        /// Collects the matches and is returned directly to the caller of FindAllExclude.
        /// </summary>
        private readonly HashSet<StringLiteralChange> textOccurences_;
        private readonly StringSearcher searcher_;
        /// <summary>
        /// Marker for the literal left out of the results. It is null when no literal is excluded,
        /// and then no match is left out.
        /// </summary>
        private readonly TextualRefactoringChange excludeLiteralTextMarker_;

        


        private StringLiteralSearcher(string text, ILiteralExpression excludeLiteral,
                                      IProgressIndicator progressIndicator)
        {
            if (string.IsNullOrEmpty(text))
                throw new ArgumentNullException("text");

            if (progressIndicator == null)
                throw new ArgumentNullException("progressIndicator");

            progressIndicator_ = progressIndicator;

            searcher_ = new StringSearcher(text);

            textOccurences_ = new HashSet<StringLiteralChange>();

            // The excluded literal's marker is built the same way as each match's marker, so the
            // two can later be compared by location and range.
            if (excludeLiteral != null)
                excludeLiteralTextMarker_ = CreateTextOccurenceMarker(excludeLiteral,
                    excludeLiteral.GetContainingFile());
        }


        /// <summary>
        ///   Recursive search method
        /// </summary>
        /// <param name = "literal">String literal.</param>
        /// <param name="scope">Root project items</param>
        /// <param name="progressIndicator">Indicating search process</param>
        public static HashSet<StringLiteralChange> FindAllExclude(
            ILiteralExpression literal,
            IProjectItem scope,
            IProgressIndicator progressIndicator)
        {
            if (literal == null)
                throw new ArgumentNullException("literal");

            try
            {
                Logger.BeginEvent("ReSharperPlugin::StringLiteralSearcher::FindAllExclude");
                // Passes the literal's own source text, quotes included, so only literals written
                // the same way match. For example, "abc" and @"abc" have different text and do not
                // match each other.
                return FindAllExclude(literal.GetText(), literal, scope, progressIndicator);
            }
            finally
            {
                Logger.EndEvent();
            }
        }


        /// <summary>
        ///   Recursive search method
        /// </summary>
        /// <param name = "text">Text of string literal.</param>
        /// <param name="scope">Root project items</param>
        /// <param name="progressIndicator">Indicating search process</param>
        public static HashSet<StringLiteralChange> FindAllExclude(
            string text,
            ILiteralExpression excludeLiteral,
            IProjectItem scope,
            IProgressIndicator progressIndicator)
        {
            if (scope == null)
                throw new ArgumentNullException("scope");

            if (progressIndicator == null)
                throw new ArgumentNullException("progressIndicator");

            Logger.BeginEvent("ReSharperPlugin::StringLiteralSearcher::FindAllExclude");

            // Counting the files first gives the progress indicator its total, and each visited
            // file later advances it by one.
            var counter = new DomainMeasuringVisitor();
            ISearchDomain searchDomain = SearchDomainFactory.Instance.CreateSearchDomain(scope);
            searchDomain.Accept(counter);

            try
            {
                progressIndicator.Start(counter.FileCount);

                var literalSearcher = new StringLiteralSearcher(text,
                    excludeLiteral, progressIndicator);

                scope.Accept(literalSearcher);

                return literalSearcher.textOccurences_;
            }
            finally
            {
                // Runs even when the walk is cancelled or throws, closing the indicator started
                // above.
                progressIndicator.Stop();

                Logger.EndEvent();
            }
        }


        #region Implementation

        public override void VisitProjectFile(IProjectFile projectFile)
        {
            Logger.BeginEvent("ReSharperPlugin::StringLiteralSearcher::VisitProjectFile");

            // Cancellation is checked before the try, so a cancelled file throws without advancing
            // progress, and the exception ends the whole search.
            if (progressIndicator_.IsCanceled)
                throw new ProcessCancelledException();

            try
            {
                progressIndicator_.CurrentItemText
                    = string.Format("Scanning file \"{0}\"", projectFile.Name);

                // ignore
                if (IsResxWrapperFile(projectFile))
                    return;

                IFile file =
                    PsiManager.GetInstance(projectFile.GetSolution()).GetPsiFile(projectFile);

                if (file != null)
                    FindStringLiterals(file, file.ToTreeNode());
            }
            finally
            {
                // Advances for every file that gets past the cancellation check, so files that are
                // skipped or have no syntax tree still count toward progress.
                progressIndicator_.Advance(1);

                Logger.EndEvent();
            }
        }

        private static bool IsResxWrapperFile(IProjectFile projectFile)
        {
            // Only a null project file is treated as one to skip.
            return projectFile == null;
        }

        /// <summary>
        /// Walks the children of rootNode one sibling at a time and recurses only into nodes whose
        /// text contains the search text, so unrelated subtrees are skipped. A containing node that
        /// is a valid string literal is a candidate and is not descended into. Any other containing
        /// node, including an invalid literal, is searched below.
        /// </summary>
        private void FindStringLiterals(IFile file, ITreeNode rootNode)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::StringLiteralSearcher::FindStringLiterals");

                ITreeNode node = rootNode.FirstChild;

                while (node != null)
                {
                    if (ContainsText(node))
                    {
                        var expression = node as ILiteralExpression;

                        if (expression != null && StringLiteralUtil.IsValidStringLiteral(expression))
                        {
                            StringLiteralChange occurence = CreateTextOccurenceMarker(
                                expression,
                                file);

                            // Do not hightlight literal, what has been refactor.
                            if (occurence != null && !Equals(occurence, excludeLiteralTextMarker_))
                            {
                                // Containment also passes for longer literals whose text includes
                                // the pattern, so only an exact whole-text match is kept.
                                if (expression.GetText() == searcher_.Pattern)
                                    textOccurences_.Add(occurence);
                            }
                        }
                        else
                            FindStringLiterals(file, node);
                    }

                    node = node.NextSibling;
                }
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        /// <summary>
        /// Two markers are equal when both are null, or when both lie at the same project item
        /// location with equal range markers. A null marker never equals a non-null one.
        /// </summary>
        private static bool Equals(TextualRefactoringChange first, TextualRefactoringChange second)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::StringLiteralSearcher::Equals");

                if (first == null && second == null)
                    return true;

                if (first == null || second == null)
                    return false;

                bool locationEquals = first.File.ProjectItem.Location.Equals(
                    second.File.ProjectItem.Location);
                bool positionEquals = first.RangeMarker.Equals(second.RangeMarker);

                return locationEquals && positionEquals;
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        /// <summary>
        /// Builds a change for the literal's range in the file's document. It returns null when
        /// either argument is null or when the tree range does not map to a valid document range.
        /// </summary>
        private static StringLiteralChange CreateTextOccurenceMarker(
            ILiteralExpression expression, IFile file)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::StringLiteralSearcher::CreateTextOccurenceMarker");

                if (expression != null && file != null)
                {
                    TextRange range = expression.GetTreeTextRange();
                    DocumentRange documentRange = file.GetDocumentRange(range);

                    if (documentRange.IsValid)
                    {
                        var result = new FindResultText(file, documentRange);
                        return new StringLiteralChange(result, expression);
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
        /// Runs the searcher over the node's text as a character range. A non-negative result from
        /// Find counts as a hit, and a null node counts as no hit.
        /// </summary>
        private bool ContainsText(IElement node)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::StringLiteralSearcher::ContainsText");

                if (node != null)
                {
                    CharArrayRange chars = node.GetTextAsCharArrayRange();

                    if (searcher_.Find(chars.Array, chars.StartOffset, chars.EndOffset) >= 0)
                        return true;
                }
            }
            finally
            {
                Logger.EndEvent();
            }

            return false;
        }
        #endregion
    }
}
