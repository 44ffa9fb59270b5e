/*
 * Groups a DockConfig and a DockAppOpt, either of which may be null, and applies them for one
 * configuration file. The order is settings, then the license path, then app installs and
 * visibility, with the file's directory used to resolve relative app paths. Settings go first
 * because DockConfig sets SettingsModel.InstallAppsInProgramData, which the app install reads. All
 * failures are logged.
 */
using System;

using Microsoft.Deployment.WindowsInstaller;

namespace Selnotia.MsiAppInstaller.Models
{
    /// <summary>
    /// A plack for additional settings for docking
    /// </summary>
    public class InstallOptions
    {
        #region Properties

        public DockConfig DockConfiguration { get; set; }

        public DockAppOpt DockAppOptions { get; set; }

        #endregion

        #region Construtor
        /// <summary>
        /// Constructor
        /// </summary>
        public InstallOptions()
        {
        }
        #endregion

        #region Methods

        /// <summary>
        /// Sets up additional options for Dock
        /// </summary>
        /// <param name="session"></param>
        /// <param name="configPathReadFrom"></param>
        public void ProceedOptions(Session session, string configPathReadFrom)
        {
            try
            {
                // "C:\cfg\dock.json" gives "C:\cfg". A bare file name gives an empty string and a
                // null path gives null; in both cases every step is skipped without a log message.
                var dir = System.IO.Path.GetDirectoryName(configPathReadFrom);
                if (!string.IsNullOrWhiteSpace(dir))
                {
                    session?.Log($"TOOlS4BIM DOCK : Configuration file directory : {dir}");

                    DockConfiguration?.SetDockAppearanceAndBehaviourSettings(session);
                    DockConfiguration?.SetNetworkLicensePathAndRegister(session);

                    DockAppOptions?.ProceedDockAppOptions(session, dir);

                    // Checked after the calls, so it only logs. The null-conditional calls above
                    // have already done nothing in that case.
                    if (DockAppOptions == null && DockConfiguration == null)
                    {
                        session?.Log($"ERROR TOOlS4BIM DOCK : Configuration file seems to be empty");
                    }
                }
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Installing additional apps error message:" +
                    $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
            }
        }

        #endregion
    }
}
