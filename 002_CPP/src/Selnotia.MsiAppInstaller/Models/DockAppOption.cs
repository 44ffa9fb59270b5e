/*
 * Reads three optional app lists from a configuration and acts on them during an installer
 * Session. ProceedDockAppOptions first installs the apps in InstallTools, then passes the two
 * visibility lists to RegisterAppToRegistryController. Each install entry's File is taken as given
 * or combined with the configuration directory. Entries whose file is found get FinalLocation set
 * and are sent together in one batch to AppInstallerFromConfig.InstallApps. That install reads the
 * static SettingsModel.InstallAppsInProgramData, so DockConfig's settings step has to run first,
 * as InstallOptions.ProceedOptions arranges. Failures are caught and logged here instead of being
 * thrown to the installer.
 */
using System;
using System.Collections.Generic;

using Selnotia.MsiAppInstaller.Controllers;
using Selnotia.MsiAppInstaller.Services;
using Selnotia.Utilities;

using Microsoft.Deployment.WindowsInstaller;

namespace Selnotia.MsiAppInstaller.Models
{
    /// <summary>
    /// Optional configurations for docking files
    /// </summary>
    public class DockAppOpt
    {
        #region Properties

        /// <summary>
        /// Entries to install. Entries that are null or have an empty File are skipped, and each
        /// entry that is kept has its FinalLocation overwritten with the path that was resolved.
        /// </summary>
        public List<App> InstallTools { get; set; }

        /// <summary>
        /// Passed unchanged to RegisterAppToRegistryController together with the ribbon list. It
        /// may be null or empty.
        /// </summary>
        public List<App> VisibleToolsInFavorites { get; set; }

        /// <summary>
        /// Passed unchanged to RegisterAppToRegistryController together with the favorites list. It
        /// may be null or empty.
        /// </summary>
        public List<App> VisibleToolsInRevitRibbonMenu { get; set; }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public DockAppOpt()
        {

        }

        #region Methods

        /// <summary>
        /// Configs docking files
        /// </summary>
        /// <param name="session"></param>
        /// <param name="directory"></param>
        internal void ProceedDockAppOptions(Session session, string directory)
        {
            // The install step is skipped when InstallTools is null or empty. The visibility step
            // below runs either way, and always after any installs.
            if (!CollectionUtils.IsNullOrEmptyIList(InstallTools))
            {
                session?.Log($"TOOlS4BIM DOCK : Reading tools for additional installation");

                InstallToolsFromList(session, directory);
            }

            // Runs even when nothing was installed. It does nothing when both visibility lists are
            // null or empty.
            SetVisibleInFavoritesAndRibbonMenu(session, directory);
        }

        /// <summary>
        /// Defines a location of visible tools
        /// </summary>
        /// <param name="session"></param>
        /// <param name="directory"></param>
        private void SetVisibleInFavoritesAndRibbonMenu(Session session, string directory)
        {
            // Nothing is done unless at least one list has entries. The branches below choose a
            // log message naming whichever lists are non-empty.
            if (!CollectionUtils.IsNullOrEmptyIList(VisibleToolsInFavorites) ||
                !CollectionUtils.IsNullOrEmptyIList(VisibleToolsInRevitRibbonMenu))
            {
                // The null check guards only the progress messages. The controller call below
                // still receives the session as it is.
                if (session != null)
                {
                    if (!CollectionUtils.IsNullOrEmptyIList(VisibleToolsInFavorites) &&
                        !CollectionUtils.IsNullOrEmptyIList(VisibleToolsInRevitRibbonMenu))
                    {
                        session.Log($"TOOlS4BIM DOCK : Setting apps visible in 'Favorite Tools' and 'Revit ribbon menu'");
                    }
                    else if (!CollectionUtils.IsNullOrEmptyIList(VisibleToolsInFavorites))
                    {
                        session.Log($"TOOlS4BIM DOCK : Setting apps visible in 'Favorite Tools'");
                    }
                    else if (!CollectionUtils.IsNullOrEmptyIList(VisibleToolsInRevitRibbonMenu))
                    {
                        session.Log($"TOOlS4BIM DOCK : Setting apps visible in 'Revit ribbon menu'");
                    }
                }

                try
                {
                    // Both lists are passed even when one of them is null or empty, so the
                    // controller handles that case.
                    RegisterAppToRegistryController.SetVisibleInFavoritesAndRibbonMenu
                                                  (session, VisibleToolsInFavorites, VisibleToolsInRevitRibbonMenu);

                }
                catch (Exception e)
                {
                    // Repeats the same three-way choice so that the error message names the lists
                    // that were being set when the call failed.
                    if (!CollectionUtils.IsNullOrEmptyIList(VisibleToolsInFavorites) &&
                        !CollectionUtils.IsNullOrEmptyIList(VisibleToolsInRevitRibbonMenu))
                    {
                        session.Log($"TOOlS4BIM DOCK : Setting apps visibility in 'Favorite Tools' and 'Revit ribbon menu' error message:" +
                            $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                    }
                    else if (!CollectionUtils.IsNullOrEmptyIList(VisibleToolsInFavorites))
                    {
                        session.Log($"TOOlS4BIM DOCK : Setting apps visibility in 'Favorite Tools' error message:" +
                            $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                    }
                    else if (!CollectionUtils.IsNullOrEmptyIList(VisibleToolsInRevitRibbonMenu))
                    {
                        session.Log($"TOOlS4BIM DOCK : Setting apps visibility in 'FRevit ribbon menu' error message:" +
                            $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                    }
                }
            }
        }

        /// <summary>
        /// Installs apps defined in condfig file apps section
        /// </summary>
        /// <param name="session"></param>
        /// <param name="configDirectory"></param>
        private void InstallToolsFromList(Session session, string configDirectory)
        {
            // Repeats the guard from ProceedDockAppOptions, so calling this method with no tools
            // does nothing.
            if (!CollectionUtils.IsNullOrEmptyIList(InstallTools))
            {
                try
                {
                    // Collects only the entries whose files were found. A missing file drops that
                    // one entry and does not stop the others.
                    var appsList = new List<App>();
                    foreach (var app in InstallTools)
                    {
                        if (app != null && !string.IsNullOrEmpty(app.File))
                        {
                            string combinedFile = "";
                            // A try per entry, so an exception on one file is logged and the loop
                            // carries on with the next entry.
                            try
                            {
                                session.Log($"TOOlS4BIM DOCK : Reading File - {app.File}");

                                // Resolution order is File as given first, then File relative to
                                // configDirectory. For example, File "tools\a.msi" with
                                // configDirectory "C:\cfg" is tried as "C:\cfg\tools\a.msi". If
                                // File is rooted, Path.Combine returns File unchanged. If neither
                                // path exists, the entry is dropped with only the "Reading File"
                                // line in the log.
                                if (!System.IO.File.Exists(app.File) && 
                                    !string.IsNullOrWhiteSpace(configDirectory))
                                {
                                    combinedFile = System.IO.Path.Combine(configDirectory, app.File);
                                    if (System.IO.File.Exists(combinedFile))
                                    {
                                        session.Log($"TOOlS4BIM DOCK : Adding File - {combinedFile} for install");

                                        app.FinalLocation = combinedFile;
                                        appsList.Add(app);
                                    }
                                }
                                else if (System.IO.File.Exists(app.File))
                                {
                                    session.Log($"TOOlS4BIM DOCK : Adding File - {app.File} for install");

                                    app.FinalLocation = app.File;
                                    appsList.Add(app);
                                }
                            }
                            catch (Exception e)
                            {
                                session.Log($"ERROR TOOlS4BIM DOCK : Additional app read error message:" +
                                    $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                            }
                        }
                    }

                    // The installer is called only when at least one file was resolved.
                    if (!CollectionUtils.IsNullOrEmptyIList(appsList))
                    {
                        // The target location comes from the static flag that DockConfig set
                        // earlier. A new controller instance is created for each batch.
                        AppInstallerFromConfig.InstallApps(SettingsModel.InstallAppsInProgramData,
                                                           appsList, new RegisterAppToRegistryController(), session);
                    }
                }
                catch (Exception e)
                {
                    session.Log($"ERROR TOOlS4BIM DOCK : Installing additional apps error message:" +
                        $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                }
            }
        }
        #endregion
    }
}
