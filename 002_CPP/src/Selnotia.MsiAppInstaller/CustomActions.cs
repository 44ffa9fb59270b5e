using System.IO;
using System.Linq;

using Selnotia.MsiAppInstaller.Controllers;
using Selnotia.MsiAppInstaller.Models;
using Selnotia.MsiAppInstaller.Services;

using Microsoft.Deployment.WindowsInstaller;

namespace Selnotia.MsiAppInstaller
{
    /// <summary>
    /// Custom actions that Windows Installer calls during setup
    /// </summary>
    public static class CustomActions
    {
        #region Dock settings

        /// <summary>
        /// Applies the Dock settings from the session properties
        /// </summary>
        [CustomAction]
        public static ActionResult SetDockSettings(Session session)
        {
            ApplyDockSettings(DockConfig.CreateFromWixSession(session), session);
            return ActionResult.Success;
        }

        /// <summary>
        /// Applies the Dock settings from the custom action data of a deferred action
        /// </summary>
        [CustomAction]
        public static ActionResult SetDockSettingsDeferred(Session session)
        {
            ApplyDockSettings(DockConfig.CreateFromWixCustomActionData(session.CustomActionData, session), session);
            return ActionResult.Success;
        }

        private static void ApplyDockSettings(DockConfig dockConfig, Session session)
        {
            dockConfig.SetDockAppearanceAndBehaviourSettings(session);
            dockConfig.SetNetworkLicensePathAndRegister(session);
        }

        #endregion

        #region Apps

        /// <summary>
        /// Installs the apps that the install configuration file beside the installer lists
        /// </summary>
        [CustomAction]
        public static ActionResult InstallAppsFromConfig(Session session)
        {
            OptionsController.RetrieveOptionsFromRegister(session);
            AppInstallerFromConfig.InstallAppsFromMsiFilesInFolder(session, session["SourceDir"]);
            return ActionResult.Success;
        }

        /// <summary>
        /// Installs the apps of the MSI files beside the installer
        /// </summary>
        [CustomAction]
        public static ActionResult InstallAppsFromFolder(Session session)
        {
            OptionsController.RetrieveOptionsFromRegister(session);
            string[] msiFiles = Directory.GetFiles(session["SourceDir"], "*.msi")
                .Where(file => Path.GetFileName(file) != Path.GetFileName(session["OriginalDatabase"])).ToArray();
            AppInstallerFromConfig.InstallAppsFromFolder(session, msiFiles);
            return ActionResult.Success;
        }

        /// <summary>
        /// Installs the apps that the keys in the installer's file name select in the app store
        /// </summary>
        [CustomAction]
        public static ActionResult InstallAppsFromMsiName(Session session)
        {
            OptionsController.RetrieveOptionsFromRegister(session);
            AppInstallerFromConfig.InstallAppsFromMsiFileName(session, session["OriginalDatabase"]);
            return ActionResult.Success;
        }

        #endregion
    }
}
