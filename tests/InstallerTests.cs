/*
 * Checks that PluginInstaller's Install and Uninstall delete a flag value under the current user's
 * Visual Studio 8.0 registry key. It also checks that Install neither creates that key nor fails
 * when the key or the value is missing. The tests write to the real HKCU hive.
 */
using System.Collections;
using Microsoft.Win32;
using Xunit;

namespace FENLAVIA.ReSharperPlugin.Tests
{
  public class InstallerTests
  {
    private const string KEY = @"Software\Microsoft\VisualStudio\8.0";
    private const string VALUE = "ReSharper_OneTimeInitializationDoneForBuild";

    private static object Flag()
    {
      using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KEY))
        return key?.GetValue(VALUE);
    }

    private static void SetFlag()
    {
      using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KEY))
        key.SetValue(VALUE, 1);
    }

    [Fact]
    public void InstallAndUninstallDeleteTheInitializationFlag()
    {
      SetFlag();
      new PluginInstaller().Install(new Hashtable());
      Assert.Null(Flag());

      SetFlag();
      new PluginInstaller().Uninstall(new Hashtable());
      Assert.Null(Flag());
    }

    [Fact]
    public void InstallLeavesAMissingKeyOrValueAlone()
    {
      Registry.CurrentUser.DeleteSubKeyTree(KEY, false);
      new PluginInstaller().Install(new Hashtable());
      Assert.Null(Registry.CurrentUser.OpenSubKey(KEY));

      // Here the key exists but the value does not, and Install must still succeed and leave no
      // value.
      Registry.CurrentUser.CreateSubKey(KEY).Close();
      new PluginInstaller().Install(new Hashtable());
      Assert.Null(Flag());
    }
  }
}
