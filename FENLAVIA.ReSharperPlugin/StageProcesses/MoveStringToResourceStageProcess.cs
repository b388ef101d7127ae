/*
 * Daemon pass that walks every node of a C# file and highlights its string literals. A literal
 * that passes validation gets a suggestion to move it to resources. One that fails is parsed again
 * so the escape-sequence error can be shown at its exact spot. Each highlighting's range is
 * registered as rehighlighted, and the file is marked fully rehighlighted once the walk ends.
 */
using System;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Daemon.CSharp.Stages;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Util;
using FENLAVIA.ReSharperPlugin.Stages;
using FENLAVIA.ReSharperPlugin.Utils;

namespace FENLAVIA.ReSharperPlugin.StageProcesses
{
    /// <summary>
    ///   Highlights string literals that could be moved to resources.
    /// </summary>
    /// <remarks>
    ///   Literals with unrecognized escape sequences are highlighted as invalid.
    /// </remarks>
    public class MoveStringToResourceStageProcess : CSharpDaemonStageProcessBase
    {
        #region Constructors

        public MoveStringToResourceStageProcess(IDaemonProcess process) : base(process)
        {
        }

        #endregion

        #region Interface IRecursiveElementProcessor

        public override void ProcessFile(ICSharpFile file)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceStageProcess::ProcessFile");
                file.ProcessDescendants(this);
                // Set only after ProcessDescendants returns, so a walk that throws leaves the file
                // not marked as fully rehighlighted.
                FullyRehighlighted = true;
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        #endregion

        #region Overrides of CSharpElementVisitor

        public override void VisitLiteralExpression(ILiteralExpression expression)
        {
            try
            {
                Logger.BeginEvent("ReSharperPlugin::MoveStringToResourceStageProcess::VisitLiteralExpression");

                IHighlighting highlighting = null;

                if (StringLiteralUtil.IsStringLiteral(expression))
                {
                    if (StringLiteralUtil.IsValidStringLiteral(expression))
                    {
                            highlighting = new StringCouldBeMoveToResource(expression);                        
                    }
                    else
                    {
                        // GetValue is called only for its exception, which carries the message,
                        // position and length of the bad escape. If it returns normally, no
                        // highlighting is added for this literal.
                        try
                        {
                            StringLiteralUtil.GetValue(expression);
                        }
                        catch (UnrecognizedEscapeSequence e)
                        {
                            highlighting = new InvalidStringLiteral(expression, e.Message,
                                                                    e.Position, e.Length);    
                        }                        
                    }
                }

                if (highlighting != null)
                {
                    AddHighlighting(highlighting);
                    AddRehighlightedRange(highlighting.Range.TextRange);
                }

                // Lets the base visitor go on with its own handling of the literal after this
                // check.
                base.VisitLiteralExpression(expression);
            }
            finally
            {
                Logger.EndEvent();
            }
        }

        #endregion
    }
}
