/*
 * Shell component whose Init registers two configurable severities in the "Localization" group:
 * the string-to-resource suggestion, which defaults to warning, and InvalidStringLiteral, which
 * defaults to error. Each is registered under the SEVERITY_ID constant of its highlighting class,
 * and those classes read their severity under the same constants.
 */
using JetBrains.ReSharper.Component;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Psi.CSharp.Impl;
using JetBrains.ReSharper.Psi.CSharp.Parsing;
using JetBrains.ReSharper.Shell;
using FENLAVIA.ReSharperPlugin.Stages;

namespace FENLAVIA.ReSharperPlugin
{
  [ShellComponentImplementation(ProgramConfigurations.ALL)]
  public class SuggestionsRegistrator : IShellComponent
  {
    private const string LOCALIZATION_GROUP = "Localization";

    public void Init()
    {
      HighlightingSettingsManager settings = HighlightingSettingsManager.Instance;
      // The title and description strings are what the settings list shows for this severity.
      settings.RegisterConfigurableSeverity(StringCouldBeMoveToResource.SEVERITY_ID, LOCALIZATION_GROUP,
                                   "String literal could moved to resource",
                                   "String literal could moved to resx file and accessing to them by resource class wrapper.",
                                   Severity.WARNING);

      settings.RegisterConfigurableSeverity(InvalidStringLiteral.SEVERITY_ID, LOCALIZATION_GROUP,
                                   "String literal is invalid",
                                   "String literal contains invalid escape sequance and etc.",
                                   Severity.ERROR);
    }

    /// <summary>
    /// Init keeps no resources, so there is nothing to release.
    /// </summary>
    public void Dispose() { }
  }
}
