/*
 * Error highlighting that underlines just the bad part of a string literal rather than the whole
 * literal. The constructor turns a position inside the literal's value into a document range and
 * reads the configured severity once. The properties then only return those stored values or
 * constants.
 */
using System;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Util;
using FENLAVIA.ReSharperPlugin.Utils;

namespace FENLAVIA.ReSharperPlugin.Stages
{
    internal class InvalidStringLiteral : IConfigurableSeverityHighlighting
    {
        #region Constants

        internal const string SEVERITY_ID = "InvalidStringLiteral";

        #endregion

        #region Fields

        private readonly string message_;
        private Severity severity_;
        private DocumentRange documentRange_;

        #endregion

        #region Constructors

        public InvalidStringLiteral(ILiteralExpression expression, string message,
                                         int position, int length)
        {
            if (expression == null)
                throw new ArgumentNullException("expression");
            message_ = message;
            // The absolute start is the literal's tree start offset, plus the offset where the
            // string content begins inside the literal, plus the position in the value. For
            // example, a literal at offset 100 whose content starts 1 character in, with position
            // 3 and length 2, gives the range 104 to 106.
            int startOffset = expression.GetTreeStartOffset();

            startOffset += StringLiteralUtil.GetStringStartOffset(expression);

            startOffset += position;
            var range = new TextRange(startOffset, startOffset + length);
            documentRange_ = expression.GetContainingFile().GetDocumentRange(range);

            // Read once here, so a severity change in settings does not reach highlightings that
            // already exist.
            severity_ = HighlightingSettingsManager.Instance.Settings.GetSeverity(SeverityId);
        }

        #endregion

        #region IConfigurableSeverityHighlighting Members

        public DocumentRange Range
        {
            get { return documentRange_; }
        }

        public string AttributeId
        {
            get { return "ReSharper Underlined Error Highlighting"; }
        }

        public System.Drawing.Color ColorOnStripe
        {
            get { return System.Drawing.Color.Empty; }
        }

        public int NavigationOffsetPatch
        {
            get { return 0; }
        }

        public OverlapResolvePolicy OverlapResolvePolicy
        {
            get { return OverlapResolvePolicy.WARNING; }
        }

        public Severity Severity
        {
            get { return severity_; }
        }

        public string ToolTip
        {
            get { return message_; }
        }

        public string SeverityId
        {
            get { return SEVERITY_ID; }
        }

        #endregion
    }
}
