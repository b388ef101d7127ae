/*
 * Offers a context action on an empty string literal that swaps it for System.String.Empty.
 * IsAvailableInternal finds the selected literal under a read lock and caches it in a field.
 * ExecuteInternal then rewrites that cached literal under a write lock, so it relies on the
 * availability check having run first.
 */
using JetBrains.ReSharper.ContextActions.CSharp;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Shell;
using JetBrains.ReSharper.TextControl;
using JetBrains.ReSharper.Util;
using FENLAVIA.ReSharperPlugin.Utils;

namespace FENLAVIA.ReSharperPlugin.ContextActions
{
    [ContextAction(Group = "C#", Name = "Use System.String.Empty", Description = "Use System.String.Empty instead of \"\" literal.")]
    public class UseStringEmpty : OneItemContextActionBase
    {
        /// <summary>
        /// Set by each availability check and read later by ExecuteInternal. It stays null when no
        /// literal is selected, and the action is then reported unavailable.
        /// </summary>
        private ILiteralExpression stringLiteral_;

        public UseStringEmpty(ISolution solution, ITextControl textControl) : base(solution, textControl)
        {
        }

        public override string Text
        {
            get { return "Use System.String.Empty"; }
        }

        protected override bool IsAvailableInternal()
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::UseStringEmpty::IsAvailableInternal");

                using (ReadLockCookie.Create())
                {
                    stringLiteral_ = Provider.GetSelectedElement<ILiteralExpression>(true, true);

                    if (stringLiteral_ != null)
                    {
                        return StringLiteralUtil.IsEmptyLiteral(stringLiteral_);
                    }

                    return false;
                }
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        protected override void ExecuteInternal()
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::UseStringEmpty::ExecuteInternal");

                using (WriteLockCookie.Create())
                {
                    // The fully qualified name keeps the new expression valid whether or not the
                    // file has a using System directive.
                    StringLiteralUtil.ReplaceStringLiteral(stringLiteral_,
                        Provider.ElementFactory.CreateExpression("System.String.Empty"));
                }
            }
            finally
            {
                Logger.EndEvent();
            }
        }
    }
}
