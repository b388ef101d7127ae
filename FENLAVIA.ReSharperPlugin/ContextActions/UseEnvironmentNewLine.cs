/*
 * Context action that replaces a C# string literal holding a line break with the expression
 * System.Environment.NewLine. IsAvailableInternal finds the literal under the caret inside a read
 * lock and remembers it in a field. ExecuteInternal later swaps that stored literal for the new
 * expression inside a write lock.
 */
using System;
using FENLAVIA.ReSharperPlugin.Utils;
using JetBrains.ReSharper.ActionManagement;
using JetBrains.ReSharper.ContextActions.CSharp;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Shell;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.TextControl;
using JetBrains.ReSharper.ProjectModel;
using JetBrains.ReSharper.Util;

namespace FENLAVIA.ReSharperPlugin.ContextActions
{
    [ContextAction(Group = "C#", Name = "Use System.Environment.NewLine",
        Description = "Use System.Environment.NewLine instead of \"\\n\", \"\\r\" or \"\\r\\n\" literal.")]
    public class UseEnvironmentNewLine : OneItemContextActionBase
    {
        private ILiteralExpression stringLiteral_;

        public UseEnvironmentNewLine(ISolution solution, ITextControl textControl) : base(solution, textControl)
        {
        }

        public override string Text
        {
            get
            {
                return "Use System.Environment.NewLine";
            }
        }

        protected override bool IsAvailableInternal()
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::UseEnvironmentNewLine::IsAvailableInternal");
                using (ReadLockCookie.Create())
                {
                    stringLiteral_ = Provider.GetSelectedElement<ILiteralExpression>(true, true);
                    // The empty-literal check is needed because string.Contains returns true for
                    // an empty argument, which would otherwise offer the action on "".
                    if (StringLiteralUtil.IsValidStringLiteral(stringLiteral_) &&
                        !StringLiteralUtil.IsEmptyLiteral(stringLiteral_))
                    {
                        string literalValue = StringLiteralUtil.GetValueSafety(stringLiteral_);
                        // A null value from GetValueSafety leaves the action unavailable.
                        if (literalValue != null)
                        {
                            // This is a substring test against the running platform's newline:
                            // where it is "\r\n", the values "\r", "\n" and "\r\n" all qualify.
                            return Environment.NewLine.Contains(literalValue);
                        }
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
                Logger.BeginEvent("ReSharperPlugin::UseEnvironmentNewLine::ExecuteInternal");
                using (WriteLockCookie.Create())
                {
                    // The fully qualified name lets the replacement compile without a using
                    // directive for System.
                    StringLiteralUtil.ReplaceStringLiteral(stringLiteral_,
                        Provider.ElementFactory.CreateExpression("System.Environment.NewLine"));
                }
            }
            finally
            {
                Logger.EndEvent();
            }
        }
    }
}
