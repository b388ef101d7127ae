/*
 * Daemon highlighting for a string literal that could move to a resource. It keeps the literal's
 * document range and a fixed tooltip, and it reads its severity from the highlighting settings
 * under SEVERITY_ID, the ID SuggestionsRegistrator registers. Every other property is a constant:
 * the warning attribute, no stripe colour, no navigation offset and the warning overlap policy.
 */
using System;
using System.Drawing;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Psi;
using JetBrains.ReSharper.Psi.CSharp.Tree;
using JetBrains.ReSharper.Psi.Tree;

namespace FENLAVIA.ReSharperPlugin.Stages
{
  internal class StringCouldBeMoveToResource : IConfigurableSeverityHighlighting
  {
    /// <summary>
    /// The ID that SuggestionsRegistrator.Init registers the severity under.
    /// </summary>
    internal const string SEVERITY_ID = "StringCouldBeMoveToResource";

    private readonly string message_;

    private DocumentRange documentRange_;

    public StringCouldBeMoveToResource(ILiteralExpression expression)
    {
      if (expression == null) throw new ArgumentNullException("expression");
      message_ = "String literal could be moved to resource";
      // The range is taken once, so the highlighting keeps the position the literal had when it
      // was built.
      documentRange_ = expression.GetDocumentRange();
      // Severity is looked up once at construction, so a later settings change does not reach an
      // existing instance; SeverityId only returns the constant, so calling it before the fields
      // are set is harmless.
      severity_ = HighlightingSettingsManager.Instance.Settings.GetSeverity(SeverityId);
    }

    public DocumentRange Range
    {
      get { return documentRange_; }
    }

    public string AttributeId
    {
      get { return "ReSharper Warning"; }
    }

    public Color ColorOnStripe
    {
      get { return Color.Empty; }
    }

    public int NavigationOffsetPatch
    {
      get { return 0; }
    }

    public OverlapResolvePolicy OverlapResolvePolicy
    {
      get { return OverlapResolvePolicy.WARNING; }
    }

    /// <summary>
    /// Declared after the constructor but assigned in it.
    /// </summary>
    private Severity severity_;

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
  }
}
