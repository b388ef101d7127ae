using System;
using System.Drawing;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp;
using JetBrains.ReSharper.Psi.CSharp.Tree;

namespace FENLAVIA.ReSharperPlugin.Stages
{
    internal class UseResourceInsteadOfString : IConfigurableSeverityHighlighting
    {
        /// <summary>
        /// Key under which this highlighting's severity is configured and looked up.
        /// </summary>
        internal const string SEVERITY_ID = "UseResourceInsteadOfString";

        private readonly string message_;
        private Severity severity_;
        private readonly DocumentRange documentRange_;

        public UseResourceInsteadOfString(ICSharpElement expression)
        {
            // A null element is rejected because its document range is read immediately below.
            if (expression == null)
                throw new ArgumentNullException("expression");

            message_ = "Use resource instead of string";
            documentRange_ = expression.GetDocumentRange();

            severity_ = HighlightingSettingsManager.Instance.Settings.GetSeverity(SeverityId);
        }

        public DocumentRange Range
        {
            get
            {
                return documentRange_;
            }
        }

        public string AttributeId
        {
            get
            {
                return "ReSharper Warning";
            }
        }

        /// <summary>
        /// The stripe color, navigation offset and overlap policy are constants: Color.Empty, 0 and
        /// OverlapResolvePolicy.WARNING.
        /// </summary>
        public Color ColorOnStripe
        {
            get
            {
                return Color.Empty;
            }
        }

        public int NavigationOffsetPatch
        {
            get
            {
                return 0;
            }
        }

        public OverlapResolvePolicy OverlapResolvePolicy
        {
            get
            {
                return OverlapResolvePolicy.WARNING;
            }
        }

        public Severity Severity
        {
            get
            {
                return severity_;
            }
        }

        public string ToolTip
        {
            get
            {
                return message_;
            }
        }

        public string SeverityId
        {
            get
            {
                return SEVERITY_ID;
            }
        }
    }
}
