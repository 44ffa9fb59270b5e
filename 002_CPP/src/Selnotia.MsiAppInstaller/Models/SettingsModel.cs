/*
 * Process-wide static settings with defaults, read and written through plain properties.
 * DockConfig writes InstallAppsInProgramData here, and that flag also chooses the registry hive
 * that GetRegistryHive returns. The values last for the life of the process, so later readers see
 * whatever was set last.
 */
using Microsoft.Win32;

namespace Selnotia.MsiAppInstaller.Models
{
    /// <summary>
    /// A set of properties for settings that are
    /// set during installation
    /// </summary>
    public static class SettingsModel
    {
        #region Fields
        /// <summary>
        /// Defaults that apply until some other code assigns the properties below.
        /// </summary>
        private static bool runDockOnRevitStartup = true;
        private static bool useNetworkLicences = false;
        private static bool storeTabVisible = true;
        private static UpdateAction updatePermissionsSetting = UpdateAction.Allow;
        private static bool installAppsInProgramData = false;
        #endregion

        #region Properties
        public static bool UseNetworkLicences
        {
            get { return useNetworkLicences; }
            set { useNetworkLicences = value; }
        }

        public static bool RunDockOnRevitStartup
        {
            get { return runDockOnRevitStartup; }
            set { runDockOnRevitStartup = value; }
        }

        public static bool StoreTabVisible
        {
            get { return storeTabVisible; }
            set { storeTabVisible = value; }
        }

        public static UpdateAction UpdateActionSetting
        {
            get { return updatePermissionsSetting; }
            set { updatePermissionsSetting = value; }
        }

        public static bool InstallAppsInProgramData
        {
            get { return installAppsInProgramData; }
            set { installAppsInProgramData = value; }
        }

        /// <summary>
        /// Gets a current registry hive
        /// </summary>
        public static RegistryHive GetRegistryHive()
        {
            // A true flag gives the machine-wide LocalMachine hive and a false flag gives
            // CurrentUser, so both the flag's default and a failed write lead to CurrentUser.
            return InstallAppsInProgramData ? RegistryHive.LocalMachine : RegistryHive.CurrentUser;
        }

        /// <summary>
        /// Gets a current Revit bit version
        /// </summary>
        public static string RevitBitVersion
        {
            get
            {
                // A constant string that does not depend on the bitness of the running process or
                // OS.
                return "64-bit";
            }
        }
        #endregion
    }
}
