/*
 * Shared folder names and version text for the installer, plus the choice of base folder that apps
 * are installed under.
 */
namespace Selnotia.MsiAppInstaller
{
    using System;

    public class AppInstallConstants
    {
        public static string FolderDockTools = "TOOLS 4 BIM";
        public static string FolderDockToolsAlternative = "Dock_Apps";
        public static string CurrentRevitVersion = "2018";

        public static string GetRootFolderForInstall(bool installAppsInProgramData, Environment.SpecialFolderOption options = Environment.SpecialFolderOption.None)
        {
            // The options argument only applies to the per-user roaming folder; the machine-wide
            // common application data folder is always requested without it.
            if (installAppsInProgramData)
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            }
            return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, options);
        }
    }
}
