/*
 * Holds the Dock settings read from installer properties and writes them out through
 * OptionsController and DistributorRepository. Two factories build an instance: one from deferred
 * custom action data and one from session properties. Both parse key by key, and a key that is
 * blank or cannot be parsed leaves its field at the default. SetDockAppearanceAndBehaviourSettings
 * writes each setting in a separate try and also copies InstallAppsInProgramData into the static
 * SettingsModel for later install steps. SetNetworkLicensePathAndRegister turns on network
 * licensing only after the path has been validated and saved.
 */
using System;

using Selnotia.MsiAppInstaller.Controllers;
using Selnotia.MsiAppInstaller.Services;
using Selnotia.Utilities;

using Microsoft.Deployment.WindowsInstaller;

namespace Selnotia.MsiAppInstaller.Models
{
    /// <summary>
    /// Basic Docking settings 
    /// </summary>
    public class DockConfig
    {
        #region Properties
        /// <summary>
        /// Default false, so apps are installed per user unless INSTALLAPPSFORLOCALMACHINE parses
        /// to true. The value is copied into SettingsModel, which is reset to false when the
        /// registry write returns false.
        /// </summary>
        public bool InstallAppsInProgramData = false;

        /// <summary>
        /// Default true. Only a value that bool.TryParse reads as false turns it off; for example
        /// "False" or " false " do, while "0" leaves it true.
        /// </summary>
        public bool StartDockOnRevitStartup = true;

        /// <summary>
        /// Default true, changed only by a STORETABVISIBILITY value that parses as a bool.
        /// </summary>
        public bool StoreTabVisibility = true;

        /// <summary>
        /// Not initialized, so it holds UpdateAction's zero value unless UPDATESTATE parses
        /// (case-insensitively) to a member name.
        /// </summary>
        public UpdateAction UpdateSettings;

        /// <summary>
        /// Null unless NETWORKLICENSEPATH is non-blank. It is stored without trimming.
        /// </summary>
        public string NetworkLicensePath { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public DockConfig()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sets Dock appearance and behavior on the machine
        /// </summary>
        /// <param name="session"></param>
        public void SetDockAppearanceAndBehaviourSettings(Session session)
        {
            try
            {
                session?.Log($"TOOlS4BIM DOCK : Install for Local machine will be set to : {InstallAppsInProgramData}");

                // The static flag is set before the registry write and put back to false below if
                // the write returns false. Later code that picks the hive or install folder from
                // SettingsModel then matches what was stored. If the write throws instead, the
                // flag keeps the value set here.
                SettingsModel.InstallAppsInProgramData = InstallAppsInProgramData;
                if (!OptionsController.SetInstallAppsInProgramData(InstallAppsInProgramData, session))
                {
                    session?.Log($"TOOlS4BIM DOCK : Instal in local machine was not set");

                    SettingsModel.InstallAppsInProgramData = false;
                }
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings registry key set error:" +
                  $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
            }

            // Each remaining setting is written in its own try, so a failure in one still lets the
            // others be attempted.
            try
            {
                // Passed as the enum member's name; for example, UpdateAction.Allow becomes
                // "Allow".
                OptionsController.SetUpdatePermissions(UpdateSettings.ToString());
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings registry key set error:" +
                  $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
            }

            try
            {
                OptionsController.SetStoreTabVisible(StoreTabVisibility);
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings registry key set error:" +
                  $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
            }

            try
            {
                OptionsController.SetDockDefaultVisible(StartDockOnRevitStartup);
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings registry key set error:" +
                  $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
            }
        }

        /// <summary>
        /// Sets a path to a network license manager
        /// </summary>
        /// <param name="session"></param>
        public void SetNetworkLicensePathAndRegister(Session session)
        {
            try
            {
                // Network use is switched on only when the path was non-blank, valid and saved. A
                // null or blank path makes SetNetworkLicensePath return false, so nothing is
                // written.
                if (SetNetworkLicensePath(session))
                {
                    SetUseNetworkLicese(session);
                }
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : License server network path set error:" +
                 $"\n{e.Message}.\nStack trace:\n{e.StackTrace}\n{e.ToString()}");
            }
        }

        /// <summary>
        /// Sets a network liscensing
        /// </summary>
        /// <param name="session"></param>
        public static void SetUseNetworkLicese(Session session)
        {
            try
            {
                OptionsController.SetUseNetwork(true);
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Use License server network error:" +
                     $"\n{e.ToString()}");
            }
        }

        /// <summary>
        /// Sets a path to the kicense manager on network
        /// </summary>
        /// <param name="session"></param>
        public bool SetNetworkLicensePath(Session session)
        {
            // Returns true on one route only: the path is non-blank, passes
            // UriUtils.IsValidDistributorUrl, and SaveWithoutCheck returns true. Every other route
            // falls through to false, including an exception.
            try
            {
                if (!string.IsNullOrWhiteSpace(NetworkLicensePath))
                {
                    session?.Log($"TOOlS4BIM DOCK : Trying to set license server network path {NetworkLicensePath}");

                    if (UriUtils.IsValidDistributorUrl(NetworkLicensePath))
                    {
                        session?.Log($"TOOlS4BIM DOCK : License server network path {NetworkLicensePath} is valid");

                        // The result of the save decides the return value, so a failed save keeps
                        // network use off.
                        if (DistributorRepository.SaveWithoutCheck(NetworkLicensePath, session))
                        {
                            return true;
                        }
                        else
                        {
                            session?.Log($"TOOlS4BIM DOCK : License server network path {NetworkLicensePath} was not set");
                        }
                    }
                    else
                    {
                        session?.Log($"ERROR TOOlS4BIM DOCK : License server network path {NetworkLicensePath} is invalid");
                    }
                }
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : License server network path set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}\n{e.ToString()}");
            }

            return false;
        }

        /// <summary>
        /// Creates non empty dock settings from custom action data
        /// </summary>
        /// <param name="data"></param>
        /// <param name="session"></param>
        /// <returns></returns>
        public static DockConfig CreateFromWixCustomActionData(CustomActionData data, Session session)
        {
            var dockConfig = new DockConfig();
            try
            {
                session.Log($"TOOlS4BIM DOCK : Parsing installer key : STARTDOCKONREVITSTARTUP");
                try
                {
                    // A blank value skips parsing. A value that is not a bool, such as "yes",
                    // fails TryParse and leaves the field at true.
                    var strStartOnRevitStartupVal = data["STARTDOCKONREVITSTARTUP"];
                    if (!string.IsNullOrWhiteSpace(strStartOnRevitStartupVal))
                    {
                        // The initial value is overwritten by TryParse. The field is assigned only
                        // when parsing succeeds.
                        bool start_value = true;
                        if (bool.TryParse(strStartOnRevitStartupVal, out start_value))
                        {
                            dockConfig.StartDockOnRevitStartup = start_value;

                            session.Log($"TOOlS4BIM DOCK : STARTDOCKONREVITSTARTUP key set to : {start_value}");
                        }
                    }
                }
                catch (Exception e)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : STORETABVISIBILITY");
                try
                {
                    var strStoreTabVis = data["STORETABVISIBILITY"];
                    if (!string.IsNullOrWhiteSpace(strStoreTabVis))
                    {
                        bool start_value = true;
                        if (bool.TryParse(strStoreTabVis, out start_value))
                        {
                            dockConfig.StoreTabVisibility = start_value;

                            session.Log($"TOOlS4BIM DOCK : STORETABVISIBILITY key set to : {start_value}");
                        }
                    }
                }
                catch (Exception e)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : INSTALLAPPSFORLOCALMACHINE");
                try
                {
                    var strInstllLocalMachineVal = data["INSTALLAPPSFORLOCALMACHINE"];
                    if (!string.IsNullOrWhiteSpace(strInstllLocalMachineVal))
                    {
                        // This key is the only bool whose default is false, which matches the
                        // field initializer.
                        bool start_value = false;
                        if (bool.TryParse(strInstllLocalMachineVal, out start_value))
                        {
                            dockConfig.InstallAppsInProgramData = start_value;

                            session.Log($"TOOlS4BIM DOCK : INSTALLAPPSFORLOCALMACHINE key set to : {start_value}");
                        }
                    }
                }
                catch (Exception e)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : UPDATESTATE");
                try
                {
                    var strUpdateState = data["UPDATESTATE"];
                    if (!string.IsNullOrWhiteSpace(strUpdateState))
                    {
                        // Enum.TryParse ignores case here, so "allow" matches UpdateAction.Allow.
                        // When parsing fails, UpdateSettings keeps its zero value.
                        var updateStateEnum = UpdateAction.Allow;
                        if (Enum.TryParse(strUpdateState, true, out updateStateEnum))
                        {
                            dockConfig.UpdateSettings = updateStateEnum;

                            session.Log($"TOOlS4BIM DOCK : UPDATESTATE key set to : {updateStateEnum}");
                        }
                    }
                }
                catch (Exception e)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : NETWORKLICENSEPATH");
                try
                {
                    var strLicensePath = data["NETWORKLICENSEPATH"];
                    // Only non-blank values are taken. The untrimmed string is stored, so " \\srv
                    // " keeps its surrounding spaces.
                    if (!string.IsNullOrWhiteSpace(strLicensePath) && 
                        !string.IsNullOrWhiteSpace(strLicensePath.Trim()))
                    {
                        dockConfig.NetworkLicensePath = strLicensePath;

                        session.Log($"TOOlS4BIM DOCK : NETWORKLICENSEPATH key set to : {strLicensePath}");
                    }
                }
                catch (Exception e)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                }
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
            }

            return dockConfig;
        }

        /// <summary>
        /// Creates non empty dock settings from session properties
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static DockConfig CreateFromWixSession(Session session)
        {
            var dockConfig = new DockConfig();
            try
            {
                session.Log($"TOOlS4BIM DOCK : Parsing installer key : STARTDOCKONREVITSTARTUP");
                try
                {
                    var strStartOnRevitStartupVal = session["STARTDOCKONREVITSTARTUP"];
                    if (!string.IsNullOrWhiteSpace(strStartOnRevitStartupVal))
                    {
                        bool start_value = true;
                        if (bool.TryParse(strStartOnRevitStartupVal, out start_value))
                        {
                            dockConfig.StartDockOnRevitStartup = start_value;

                            session.Log($"TOOlS4BIM DOCK : STARTDOCKONREVITSTARTUP key set to : {start_value}");
                        }
                    }
                }
                catch (Exception e)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : STORETABVISIBILITY");
                try
                {
                    var strStoreTabVis = session["STORETABVISIBILITY"];
                    if (!string.IsNullOrWhiteSpace(strStoreTabVis))
                    {
                        bool start_value = true;
                        if (bool.TryParse(strStoreTabVis, out start_value))
                        {
                            dockConfig.StoreTabVisibility = start_value;

                            session.Log($"TOOlS4BIM DOCK : STORETABVISIBILITY key set to : {start_value}");
                        }
                    }
                }
                catch (Exception e)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : INSTALLAPPSFORLOCALMACHINE");
                try
                {
                    var strInstllLocalMachineVal = session["INSTALLAPPSFORLOCALMACHINE"];
                    if (!string.IsNullOrWhiteSpace(strInstllLocalMachineVal))
                    {
                        bool start_value = false;
                        if (bool.TryParse(strInstllLocalMachineVal, out start_value))
                        {
                            dockConfig.InstallAppsInProgramData = start_value;

                            session.Log($"TOOlS4BIM DOCK : INSTALLAPPSFORLOCALMACHINE key set to : {start_value}");
                        }
                    }
                }
                catch (Exception e)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : UPDATESTATE");
                try
                {
                    var strUpdateState = session["UPDATESTATE"];
                    if (!string.IsNullOrWhiteSpace(strUpdateState))
                    {
                        var updateStateEnum = UpdateAction.Allow;
                        if (Enum.TryParse(strUpdateState, true, out updateStateEnum))
                        {
                            dockConfig.UpdateSettings = updateStateEnum;

                            session.Log($"TOOlS4BIM DOCK : UPDATESTATE key set to : {updateStateEnum}");
                        }
                    }
                }
                catch (Exception e)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                }

                session.Log($"TOOlS4BIM DOCK : Parsing installer key : NETWORKLICENSEPATH");
                try
                {
                    var strLicensePath = session["NETWORKLICENSEPATH"];
                    if (!string.IsNullOrWhiteSpace(strLicensePath) &&
                        !string.IsNullOrWhiteSpace(strLicensePath.Trim()))
                    {
                        dockConfig.NetworkLicensePath = strLicensePath;

                        session.Log($"TOOlS4BIM DOCK : NETWORKLICENSEPATH key set to : {strLicensePath}");
                    }
                }
                catch (Exception e)
                {
                    session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
                }
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings set error:" +
                     $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
            }

            return dockConfig;
        }

        /// <summary>
        /// Returns false when the property is blank, is not a bool, or cannot be read. Unlike the
        /// factories, there is no true default; for example, a value of "yes" gives false.
        /// </summary>
        public static bool GetBoolValueFromSession(Session session, string propertyId)
        {
            // TryParse also sets this to false when it fails, so the result is false whenever
            // parsing does not succeed.
            bool boolResult = false;

            session.Log($"TOOlS4BIM DOCK : Parsing installer key : {propertyId}");
            try
            {
                var strValue = session[propertyId];
                if (!string.IsNullOrWhiteSpace(strValue))
                {
                    if (bool.TryParse(strValue, out boolResult))
                    {
                        session.Log($"TOOlS4BIM DOCK : {propertyId} key set to : {boolResult}");
                    }
                }
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key {propertyId} get error:" +
                 $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
            }

            return boolResult;
        }

        /// <summary>
        /// Works like GetBoolValueFromSession but reads session.CustomActionData, so it applies
        /// where properties arrive through custom action data.
        /// </summary>
        public static bool GetBoolValueFromCustomActionDataByPropertyId(Session session, string propertyId)
        {
            bool boolResult = false;

            session.Log($"TOOlS4BIM DOCK : Parsing installer key : {propertyId}");
            try
            {
                var strValue = session.CustomActionData[propertyId];
                if (!string.IsNullOrWhiteSpace(strValue))
                {
                    if (bool.TryParse(strValue, out boolResult))
                    {
                        session.Log($"TOOlS4BIM DOCK : {propertyId} key set to : {boolResult}");
                    }
                }
            }
            catch (Exception e)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key {propertyId} get error:" +
                 $"\n{e.Message}.\nStack trace:\n{e.StackTrace}");
            }

            return boolResult;
        }

        #endregion
    }
}
