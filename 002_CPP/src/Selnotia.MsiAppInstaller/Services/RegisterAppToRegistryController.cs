/*
 * Writes installed-app metadata into a registry path under the configured hive, records the keys
 * it used in the app's InstallInfo file, and offers static helpers that set visibility flags.
 * RegisterApp runs the registry write first and the InstallInfo update second; an exception in the
 * first skips the second, and both are logged through the optional Session.
 * SetVisibleInFavoritesAndRibbonMenu walks every app subkey under PathToKeys and sets flags to
 * "true" for apps whose stored AppName is listed. The hive comes from SettingsModel, except in
 * GetAppRegistryKey, which always uses CurrentUser.
 */
using Selnotia.Dock.Api.Interfaces;
using Selnotia.Dock.Api.Model.Apps;
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Model.Install;
using Ac.Dock.AppRemover.Utils;
using Selnotia.MsiAppInstaller.Models;
using Selnotia.Utilities;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Selnotia.MsiAppInstaller.Services
{
    public class RegisterAppToRegistryController : IRegisterApp
    {
        /// <summary>
        /// Optional: every logging call is skipped when this is null, but the registry work still
        /// runs.
        /// </summary>
        public Session session { get; set; }

        public RegisterAppToRegistryController() { }

        public void RegisterApp(SmartRevitAppBase app)
        {
            try
            {
                this.CreateUpdateAppRegistryValues(app);

                this.UpdateAppInstallInfo(app);
            }
            catch (Exception ex)
            {
                session?.Log(string.Format("ERROR TOOlS4BIM DOCK : App install error message:\n{0}.\nStack trace:\n{1}", ex.Message, ex.StackTrace));
            }
        }

        private void UpdateAppInstallInfo(SmartRevitAppBase app)
        {
            string error = "";

            // A failed or missing load falls back to a fresh InstallInfo. The error text from Load
            // is passed on to Save.
            InstallInfo installInfo = InstallInfo.Load(app.AppConfigLocation, true, out error) ?? new InstallInfo();

            // Records each path segment that CreateUpdateAppRegistryValues builds, from Software
            // down to the Revit version, plus the app GUID as the key this install added.
            installInfo.UsedRootRegistryKeys.Add(RegistyConstants.Software);

            installInfo.UsedRootRegistryKeys.Add(RegistyConstants.Owner);
            installInfo.UsedRootRegistryKeys.Add(RegistyConstants.LauncherName);
            installInfo.UsedRootRegistryKeys.Add(RegistyConstants.Apps);
            installInfo.UsedRootRegistryKeys.Add(AppInstallConstants.CurrentRevitVersion);
            installInfo.AddedRegistryKeys.Add(app.AppGUID);
            installInfo.Save(error);
        }

        private void CreateUpdateAppRegistryValues(SmartRevitAppBase app)
        {
            string error = "";

            // The hive comes from SettingsModel, so this write may target a different hive than
            // SetAppVisibility, which uses CurrentUser.
            RegistryKey baseKey = RegistryUtils.GetBaseRegisterKey(SettingsModel.GetRegistryHive());
            try
            {
                // Wrapped in a try so that a failure while building this log line is ignored.
                session?.Log(string.Format("TOOlS4BIM DOCK : Registering app {0} in {1}", app.AppName, baseKey.Name));
            }
            catch { }


            // Each call opens or creates one writable level, building Software, then Owner,
            // LauncherName, Apps, the app's RevitVersion and its AppGUID, each under the one
            // before.
            RegistryKey softwareKey = RegistryUtils.RetrieveCreateRegisterKey(baseKey, RegistyConstants.Software, true, ref error);

            RegistryKey ownerKey = RegistryUtils.RetrieveCreateRegisterKey(softwareKey, RegistyConstants.Owner, true, ref error);
            RegistryKey currentAppKey = RegistryUtils.RetrieveCreateRegisterKey(ownerKey, RegistyConstants.LauncherName, true, ref error);
            RegistryKey appsKey = RegistryUtils.RetrieveCreateRegisterKey(currentAppKey, RegistyConstants.Apps, true, ref error);
            RegistryKey revitVersionKey = RegistryUtils.RetrieveCreateRegisterKey(appsKey, app.RevitVersion, true, ref error);
            RegistryKey appGuidKey = RegistryUtils.RetrieveCreateRegisterKey(revitVersionKey, app.AppGUID, true, ref error);

            RegistryUtils.CreateUpdateValueKey(appGuidKey, "AppName", app.AppName);
            RegistryUtils.CreateUpdateValueKey(appGuidKey, "Version", app.Version);
            RegistryUtils.CreateUpdateValueKey(appGuidKey, "Status", app.Status);
            // Enum and bool values are stored as ToString text; bool.ToString writes "True" or
            // "False".
            RegistryUtils.CreateUpdateValueKey(appGuidKey, "AppCommerceType", app.AppCommerceType.ToString());
            RegistryUtils.CreateUpdateValueKey(appGuidKey, "AppConfiguration", app.AppConfigLocation);
            RegistryUtils.CreateUpdateValueKey(appGuidKey, "AssemblyName", app.AssemblyName);

            // Groups, HelpUrl and Description are written only when present. A value left by an
            // earlier registration therefore stays in place when the new one is empty.
            if (app.Groups != null)
            {
                RegistryUtils.CreateUpdateValueKey(appGuidKey, "Groups", app.Groups);
            }

            RegistryUtils.CreateUpdateValueKey(appGuidKey, "IsVisibleInAppWindow", app.IsVisibleInAppWindow.ToString());

            RegistryUtils.CreateUpdateValueKey(appGuidKey, "RevitToolbarIsVisible", app.IsVisibleInRevitRibbon.ToString());

            if (!string.IsNullOrWhiteSpace(app.HelpUrl))
                RegistryUtils.CreateUpdateValueKey(appGuidKey, "EHelpUrl", app.HelpUrl);

            if (!string.IsNullOrWhiteSpace(app.Description))
                RegistryUtils.CreateUpdateValueKey(appGuidKey, "Description", app.Description);

            RegistryUtils.CreateUpdateValueKey(appGuidKey, "ToolGroup", app.ToolGroup.ToString());

            // Disposes from the leaf up to the base key; the null-conditional skips any level that
            // was not returned.
            foreach (RegistryKey key in new[] { appGuidKey, revitVersionKey, appsKey, currentAppKey, ownerKey, softwareKey, baseKey })
                key?.Dispose();
        }

        /// <summary>
        /// Writes only the IsVisibleInAppWindow value, under CurrentUser. Any exception is ignored.
        /// </summary>
        public static void SetAppVisibility(SmartRevitAppBase app)
        {
            try
            {
                RegistryUtils.CreateUpdateValueKey(GetAppRegistryKey(app), "IsVisibleInAppWindow", app.IsVisibleInAppWindow.ToString());
            }
            catch { }
        }

        private static RegistryKey GetAppRegistryKey(SmartRevitAppBase app)
        {
            return RegistryUtils.GetAppRegistryKey(RegistryHive.CurrentUser, app.RevitVersion, app.AppGUID, true);
        }

        /// <summary>
        /// Only ever writes "true"; an app missing from both lists keeps whatever flags it already
        /// has. Matching compares App.Name with the registry value AppName.
        /// </summary>
        public static void SetVisibleInFavoritesAndRibbonMenu(Session session, List<App> visibleToolsInFavorites, List<App> visibleToolsInRevitRibbonMenu)
        {
            try
            {
                // The container key is opened read-only; each app subkey is then opened writable
                // in the loop.
                RegistryKey pathToKeys = RegistryUtils.GetBaseRegisterKey(SettingsModel.GetRegistryHive()).OpenSubKey(RegistyConstants.PathToKeys);
                if (pathToKeys != null)
                {
                    string[] appSubKeys = pathToKeys.GetSubKeyNames();
                    if (appSubKeys != null && appSubKeys.Length > 0)
                    {
                        foreach (string appGuid in appSubKeys)
                        {
                            // A per-subkey try lets one unreadable key be logged and skipped
                            // without stopping the rest.
                            try
                            {
                                RegistryKey appOpenKey = pathToKeys.OpenSubKey(appGuid, true);
                                string appName = RegistryUtils.RetrieveRegisterValue(appOpenKey, "AppName");

                                if (!String.IsNullOrWhiteSpace(appName))
                                {
                                    // Logs only apps found in at least one list, and only when a
                                    // session exists.
                                    if (session != null && ((!CollectionUtils.IsNullOrEmptyIList(visibleToolsInFavorites) && visibleToolsInFavorites.Any(x => x.Name == appName)) ||
                                                     (!CollectionUtils.IsNullOrEmptyIList(visibleToolsInRevitRibbonMenu) && visibleToolsInRevitRibbonMenu.Any(x => x.Name == appName))))
                                    {
                                        session.Log(string.Format("TOOlS4BIM DOCK : Reading app {0}", appName));
                                    }

                                    if (!CollectionUtils.IsNullOrEmptyIList(visibleToolsInFavorites) && visibleToolsInFavorites.Any(x => x.Name == appName))
                                    {
                                        RegistryUtils.CreateUpdateValueKey(appOpenKey, "IsVisibleInAppWindow", "true");
                                    }
                                    if (!CollectionUtils.IsNullOrEmptyIList(visibleToolsInRevitRibbonMenu) && visibleToolsInRevitRibbonMenu.Any(x => x.Name == appName))
                                    {
                                        RegistryUtils.CreateUpdateValueKey(appOpenKey, "RevitToolbarIsVisible", "true");
                                    }
                                }
                                appOpenKey?.Dispose();
                            }
                            catch (Exception ex)
                            {
                                session?.Log(string.Format("ERROR : Set visible in favorites and ribbon menu error message:\n{0}.\nStack trace:\n{1}", ex.Message, ex.StackTrace));
                            }
                        }
                    }
                    pathToKeys.Dispose();
                }
            }
            catch (Exception ex)
            {
                session?.Log(string.Format("ERROR : Set visible in favorites and ribbon menu error message:\n{0}.\nStack trace:\n{1}", ex.Message, ex.StackTrace));
            }
        }

        /// <summary>
        /// Returns null for a blank path or when Assembly.LoadFrom throws.
        /// </summary>
        public static Assembly LoadAssembly(string AssemblyLocation)
        {
            Assembly assembly = null;
            if (!string.IsNullOrWhiteSpace(AssemblyLocation))
            {
                try
                {
                    assembly = Assembly.LoadFrom(AssemblyLocation);
                }

                catch { assembly = null; }
            }
            return assembly;
        }
    }
}
