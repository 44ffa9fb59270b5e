/*
 * Holds fixed program and manufacturer names and a dock GUID, plus paths computed once in the
 * static constructor. The assembly path and install folder come from HelperClass. The default
 * config is resolved relative to the install folder, and the per-user config lies under roaming
 * AppData, keyed by manufacturer, program name and the current Revit version.
 */
using Selnotia.Utilities;

using System;

namespace Selnotia.MsiAppInstaller.Models
{
    public static class ConstantsModel
    {
        private static string icProgramName = "SmartRevit";
        private static string icManufacturerName = "Ixvira";
        private static Guid icSmartRevitDockGuid = new Guid("{3688F901-5DF7-4251-827B-47976FF5EF5A}");
        private static Uri icAssemblyPath, icInstallFolder, icDefaultUserConfig, icUserConfig;

        static ConstantsModel()
        {
            icAssemblyPath = HelperClass.GetAssemblyPath();
            icInstallFolder = HelperClass.GetInstallLocation();
            icDefaultUserConfig = new Uri(icInstallFolder, @"Config\DefaultUserConfig.xml");
            icUserConfig = new Uri(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\" + ManufacturerName + @"\" + icProgramName + @"\" + AppInstallConstants.CurrentRevitVersion + @"\UserConfig.xml");
        }

        public static string ProgramName { get { return icProgramName; } }
        public static string ManufacturerName { get { return icManufacturerName; } }

        public static Uri AssemblyPath
        {
            get { return icAssemblyPath; }
            set { icAssemblyPath = value; }
        }

        /// <summary>
        /// Setting InstallFolder later does not recompute DefaultUserConfig, which keeps the value
        /// built in the static constructor.
        /// </summary>
        public static Uri InstallFolder
        {
            get { return icInstallFolder; }
            set { icInstallFolder = value; }
        }

        public static Uri DefaultUserConfig { get { return icDefaultUserConfig; } }
        public static Uri UserConfig { get { return icUserConfig; } }

        public static Guid SmartRevitDockGuid { get { return icSmartRevitDockGuid; } }


    }
}
