/*
 * Pairs a found text occurrence with the literal expression it came from, so search results and
 * refactoring steps can reach the syntax node behind each textual change.
 */
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.Search;
using JetBrains.ReSharper.Refactorings.Workflow;

namespace FENLAVIA.ReSharperPlugin.Refactoring.UI
{
    public class StringLiteralChange : TextualRefactoringChange
    {
        private readonly ILiteralExpression expression_;

        public StringLiteralChange(FindResultText occurence, ILiteralExpression expression)
            : base(occurence)
        {
            expression_ = expression;
        }

        public ILiteralExpression Expression
        {
            get { return expression_; }
        }
    }
}
