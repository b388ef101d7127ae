using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using Microsoft.Win32;

namespace FENLAVIA.ReSharperPlugin
{
    /// <summary>
    /// External MSI installer for ReSharper plugin
    /// ReSharper menu will be reinitialized to grab plugin
    /// </summary>
    [RunInstaller(true)]
    public class PluginInstaller : Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            ReInitReSharperMenu();
        }

        public override void Uninstall(IDictionary savedState)
        {
            // Runs before base.Uninstall so the menu is reset even if base removal fails.
            ReInitReSharperMenu();
            base.Uninstall(savedState);
        }

        private static void ReInitReSharperMenu()
        {
            // Opened writable and closed when done; only the current user's hive is touched.
            // Only a present value is deleted, because DeleteValue throws when the name is absent;
            // a missing key or flag is left alone.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\VisualStudio\8.0", true))
                if (key != null && key.GetValue("ReSharper_OneTimeInitializationDoneForBuild", null) != null)
                    key.DeleteValue("ReSharper_OneTimeInitializationDoneForBuild");
        }
    }
}
