/*
 * Loads and saves the Dock settings kept as string values under the registry path Software, owner,
 * launcher name, current Revit version, Dock, in either the current user or the local machine
 * hive. GetDockSettingsKey walks that path, creating any missing level, and hands back the Dock
 * key that every read and write uses. Reads copy values into the static SettingsModel properties
 * and keep the property's current value when a value is absent or unreadable. Writes store bools
 * and the update enum through ToString, so "True", "False" and enum names are what the reads
 * expect back.
 */
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Utils;
using Selnotia.MsiAppInstaller.Models;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System;


namespace Selnotia.MsiAppInstaller.Controllers
{
    /// <summary>
    /// Static helpers only; all state lives in SettingsModel and the registry.
    /// </summary>
    public class OptionsController
    {
        #region Extract the stored options from the register
        /// <summary>
        /// Fills SettingsModel from the registry; each property's current value is passed in as the
        /// fallback, so missing values leave defaults untouched.
        /// </summary>
        public static void RetrieveOptionsFromRegister(Session session = null)
        {
            // Extract the overall setting 
           SettingsModel.InstallAppsInProgramData = RetrieveBoolValue(GetDockSettingsKey(false, RegistryHive.LocalMachine), "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData);
            session?.Log($"TOOlS4BIM DOCK : Extracted from local machine registry settings for Local Machine : { SettingsModel.InstallAppsInProgramData }");

            // The hive for the per-user options comes from SettingsModel.GetRegistryHive(), while
            // the first read above always targets LocalMachine.
            RegistryKey baseKey = GetDockSettingsKey(false, SettingsModel.GetRegistryHive());

            // Extract the setting that determines whether the Dock will be shown or hidden on Revit startup. And in setup screen
            SettingsModel.RunDockOnRevitStartup = RetrieveBoolValue(baseKey, "DockDefaultVisible", SettingsModel.RunDockOnRevitStartup);
            // Extract network storage settings status
            SettingsModel.UseNetworkLicences = RetrieveBoolValue(baseKey, "UseNetworkLicences", SettingsModel.UseNetworkLicences);

            session?.Log($"TOOlS4BIM DOCK : Before extracting from user settings for Local Machine : { SettingsModel.InstallAppsInProgramData }");


            // Extract the load from ProgramData Status
            var LocalMachineStoreCheckboxValue = RetrieveBoolValue(baseKey, "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData, session);
            session?.Log($"TOOlS4BIM DOCK : Extracted from user registry settings for Local Machine : {LocalMachineStoreCheckboxValue}");
            if (LocalMachineStoreCheckboxValue)
            {
                
                SettingsModel.InstallAppsInProgramData = LocalMachineStoreCheckboxValue;
            }

            // Extract the store tab status
            SettingsModel.StoreTabVisible = RetrieveBoolValue(baseKey, "StoreTabVisible", SettingsModel.StoreTabVisible);
            
            // Extract the toolbox update settings
            SettingsModel.UpdateActionSetting = RetrieveEnumValue(baseKey, "UpdateSettings", SettingsModel.UpdateActionSetting);



        }

        /// <summary>
        /// Reads only InstallAppsInProgramData from the LocalMachine Dock key and swallows any
        /// error, leaving the setting as it was.
        /// </summary>
        private static void RetrieveOptionsFromRegisterForLocalMachine()
        {
            try
            {
                var baseKey = GetDockSettingsKey(false, RegistryHive.LocalMachine);
                if (baseKey != null)
                {
                    // Extract the load from ProgramData Status
                    SettingsModel.InstallAppsInProgramData = RetrieveBoolValue(baseKey, "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData);

                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Turns a registry string into a bool, returning settingsModelKey when the key is null,
        /// the value is missing, or reading throws.
        /// </summary>
        private static bool RetrieveBoolValue(RegistryKey baseKey, string keyName, bool settingsModelKey, Session session = null)
        {
            try
            {
                if (baseKey != null)
                {
                    session?.Log($"TOOlS4BIM DOCK : Extracting value from {baseKey.Name} for key {keyName}");
                    // "NotFound" is the marker for an absent value; a value stored with a
                    // non-string registry type makes the cast throw, and the catch then returns
                    // the fallback.
                    var value = (string)baseKey.GetValue(keyName, "NotFound");
                    session?.Log($"TOOlS4BIM DOCK : Extracted value for {keyName} : {value}");
                    if (value != "NotFound")
                    {
                        // Only the exact text "True", as written by bool.ToString(), yields true;
                        // "true", "1" or any other present value yields false rather than the
                        // fallback.
                        if (value == "True")
                            return true;
                        else
                            return false;
                    }
                    else
                        return settingsModelKey;
                }
                else
                    session?.Log("TOOlS4BIM DOCK :basekey is null");
            }
            catch
            {
                                return settingsModelKey;

            }
            return settingsModelKey;
        }

        /// <summary>
        /// Same lookup pattern as RetrieveBoolValue, but for UpdateAction; the fallback covers a
        /// null key, an absent value, a failed parse and any exception.
        /// </summary>
        private static UpdateAction RetrieveEnumValue(RegistryKey BaseKey, string KeyName, UpdateAction SettingsModelKey)
        {
            try
            {
                if (BaseKey != null)
                {
                    string storedValue = (string)BaseKey.GetValue(KeyName, "NotFound");
                    if (storedValue != "NotFound")
                    {
                        var result = UpdateAction.Allow;
                        // Enum.TryParse is case-sensitive here, so "Auto" parses to Auto but
                        // "auto" fails and falls through to the final return; numeric text such as
                        // "2" also parses.
                        if (Enum.TryParse(storedValue, out result))
                            return result;
                    }
                    else
                        return SettingsModelKey;
                }

            }
            catch
            {
            }
            return SettingsModelKey;
        }

        #endregion


        #region Store Options Values To Register

            // Write all the Settings view value to User Register
        public static void WriteOptionsToRegister()
        {
            try
            {
                // If this key cannot be obtained, the first SetValue throws and the catch skips
                // every remaining write, including the local machine one.
                var baseKey = GetDockSettingsKey(true, SettingsModel.GetRegistryHive());

                CreateUpdateValueKey(baseKey, "DockDefaultVisible", SettingsModel.RunDockOnRevitStartup.ToString());
                CreateUpdateValueKey(baseKey, "UseNetworkLicences", SettingsModel.UseNetworkLicences.ToString());                
                CreateUpdateValueKey(baseKey, "StoreTabVisible", SettingsModel.StoreTabVisible.ToString());
                CreateUpdateValueKey(baseKey, "UpdateSettings", SettingsModel.UpdateActionSetting.ToString());

                // InstallAppsInProgramData always goes to LocalMachine, matching where
                // RetrieveOptionsFromRegister reads it first; the null check lets the user-hive
                // writes stand when that hive cannot be opened for writing.
                baseKey = GetDockSettingsKey(true, RegistryHive.LocalMachine);
                if (baseKey != null)
                {
                    CreateUpdateValueKey(baseKey, "InstallAppsInProgramData", SettingsModel.InstallAppsInProgramData.ToString());
                }

            }
            catch
            {
            }

        }

        /// <summary>
        /// Returns true only when the LocalMachine Dock key opened writable and the value was set;
        /// any failure leaves the result false.
        /// </summary>
        public static bool SetInstallAppsInProgramData(bool value, Session session)
        {
            var CanWrite = false;
            try
            {
                session.Log($"TOOlS4BIM DOCK : Settings for local machine is set to : {SettingsModel.InstallAppsInProgramData}");

                // Set the setting in local machine scope
                try
                {
                    session.Log("TOOlS4BIM DOCK : Setting for local machine");
                    var key = GetDockSettingsKey(true, RegistryHive.LocalMachine, session);
                    if (key != null)
                    {
                        CreateUpdateValueKey(key, "InstallAppsInProgramData", value.ToString());
                        CanWrite = true;
                    }
                    else
                        session?.Log("TOOlS4BIM DOCK : SetInstallAppsInProgramData : Could not access LocalMachine registry. In order to change this settings - Administrator rights are required and installation must be \"Run As Administrator\".");
                }
                catch
                {
                }
            }
            catch
            {
            }
            return CanWrite;
        }



        /// <summary>
        /// Each intermediate key is disposed by its using block, but the final Dock key is returned
        /// open and belongs to the caller. Missing levels are created even when writable is false,
        /// so a read can add keys; any failure returns null.
        /// </summary>
        public static RegistryKey GetDockSettingsKey(bool writable, RegistryHive registryHive = RegistryHive.CurrentUser, Session session = null)
        {
            try
            {
                using (var baseRegisterKey = GetBaseRegisterKey(registryHive))
                if (baseRegisterKey != null)
                {
                    using (var softwareKey = RetrieveCreateRegisterKey(baseRegisterKey, RegistyConstants.Software, writable, session))
                    if (softwareKey != null)
                    {
                        using (var vendorKey = RetrieveCreateRegisterKey(softwareKey, RegistyConstants.Owner, writable, session))
                        if (vendorKey != null)
                        {
                            using (var launcherKey = RetrieveCreateRegisterKey(vendorKey, RegistyConstants.LauncherName,writable, session))
                            if (launcherKey != null)
                            {
                                // The version level uses AppInstallConstants.CurrentRevitVersion,
                                // so each Revit version keeps its own Dock settings.
                                using (var versionKey = RetrieveCreateRegisterKey(launcherKey, AppInstallConstants.CurrentRevitVersion, writable, session))
                                if (versionKey != null)
                                    return RetrieveCreateRegisterKey(versionKey, "Dock", writable, session);
                                else
                                    session?.Log($"TOOlS4BIM DOCK: Dock {AppInstallConstants.CurrentRevitVersion} registry key not found");
                            }
                            else
                                session?.Log($"TOOlS4BIM DOCK: Dock registry key not found");
                        }
                        else
                            session?.Log("TOOlS4BIM DOCK: Vendor registry key not found");
                    }
                    else
                        session?.Log("TOOlS4BIM DOCK: Software registry key not found");
                }
                else
                    session?.Log("TOOlS4BIM DOCK: Base registry key not found");

            }
            catch
            {
            }
            return null;
        }

        #region EH Message
        public static void SetLattestNewsDate(DateTime date)
        {
            try
            {
                // The date is written with the current culture's default format, and
                // GetLattestNewsDate parses it back with the same culture.
                var baseKey = GetDockSettingsKey(true);
                CreateUpdateValueKey(baseKey, "LastNewsDate", date.ToString());
            }
            catch
            {
            }
        }

        /// <summary>
        /// Falls back to the current time when the value is absent or fails to parse, so a missing
        /// date reads as "now".
        /// </summary>
        public static DateTime GetLattestNewsDate()
        {
            try
            {
                var baseKey = GetDockSettingsKey(true);
                var date = DateTime.Now;
                if (DateTime.TryParse(RegistryUtils.RetrieveRegisterValue(baseKey, "LastNewsDate"), out date))
                {
                    return date;
                }
            }
            catch
            {
            }
            return DateTime.Now;
        }
        #endregion EH Message
        /// <summary>
        /// Store the Network Usage status in register
        /// </summary>
        /// <param name="useNetwork">the status associated to the user checkbox</param>
        public static void SetUseNetwork(bool useNetwork)
        {
            try
            {
                var baseKey = GetDockSettingsKey(true, SettingsModel.GetRegistryHive());
                CreateUpdateValueKey(baseKey, "UseNetworkLicences", useNetwork.ToString());
            }
            catch
            {
            }
        }
        /// <summary>
        /// Store the Store tab status in register
        /// </summary>
        /// <param name="value">the status associated to the user checkbox</param>
        public static void SetStoreTabVisible(bool value)
        {

            var baseKey = GetDockSettingsKey(true, SettingsModel.GetRegistryHive());
            CreateUpdateValueKey(baseKey, "StoreTabVisible", value.ToString());

        }
        /// <summary>
        /// Store the Toolbox tab Update status in register
        /// </summary>
        /// <param name="value">the status associated to the user update settigns</param>
        public static void SetUpdatePermissions(string value)
        {

            var baseKey = GetDockSettingsKey(true, SettingsModel.GetRegistryHive());
            CreateUpdateValueKey(baseKey, "UpdateSettings", value);

        }
        /// <summary>
        /// Store the Run Dock on Revit Start Up value
        /// </summary>
        /// <param name="value">the status associated to the user checkbox</param>
        public static void SetDockDefaultVisible(bool value)
        {
            var baseKey = GetDockSettingsKey(true, SettingsModel.GetRegistryHive());
            CreateUpdateValueKey(baseKey, "DockDefaultVisible", value.ToString());
        }



        /// <summary>
        /// Opens the subkey with the requested access and creates it when absent; CreateSubKey
        /// returns a writable key regardless of writable. Errors are logged with message and stack
        /// trace, and null is returned.
        /// </summary>
        private static RegistryKey RetrieveCreateRegisterKey(RegistryKey BaseKey, string KeyName, bool writable, Session session = null)
        {
            try
            {
                var key = BaseKey.OpenSubKey(KeyName, writable);
                session?.Log($"TOOlS4BIM DOCK : Registry key {KeyName} was found : {key != null}");

                if (key != null)
                    return key;
                else
                {
                    key = BaseKey.CreateSubKey(KeyName);

                    return key;
                }
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : Tools4Bim Dock settings key {KeyName} access error:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }

            return null;
        }





        /// <summary>
        /// A "64-bit" Revit selects the 64-bit registry view, so the same keys are reached whatever
        /// the bitness of the running process; any other value uses the default view for that
        /// process.
        /// </summary>
        private static RegistryKey GetBaseRegisterKey(RegistryHive registryHive = RegistryHive.CurrentUser)
        {
            try
            {
                if (SettingsModel.RevitBitVersion == "64-bit")
                    return RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
                else
                    return RegistryKey.OpenBaseKey(registryHive, RegistryView.Default);
            }
            catch
            {
                return null;
            }
        }


         


        /// <summary>
        /// Stores every setting as a string value, which is the form the retrieval methods cast to
        /// and compare against.
        /// </summary>
        public static void CreateUpdateValueKey(RegistryKey BaseKey, string KeyName, string value)
        {
            
            BaseKey.SetValue(KeyName, value);


        }
        #endregion





    }
}
