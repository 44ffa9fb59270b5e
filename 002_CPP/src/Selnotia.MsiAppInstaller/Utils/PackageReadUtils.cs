/*
 * Builds a SmartRevitAppBase record for an installed add-in from the XML package manifest near its
 * main DLL. ReadAppForDeployment checks that the DLL exists, and Load finds and deserializes the
 * manifest. ReadApp then selects the component whose id is stored in AppId.txt beside the DLL and
 * copies its parameters into the result. File and XML errors from the private helpers propagate up
 * to ReadAppForDeployment, which logs them and returns null.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Ac.Products;
using Selnotia.Dock.Api.Model.Apps;
using Microsoft.Deployment.WindowsInstaller;

namespace Selnotia.MsiAppInstaller.Utils
{
    public class PackageReadUtils
    {
        /// <summary>
        /// Returns null when the DLL is missing, no manifest is found, GetComponent returns null or
        /// any step throws; a null session just skips logging.
        /// </summary>
        public static SmartRevitAppBase ReadAppForDeployment(string fullPathToMainDll, Session session)
        {
            SmartRevitAppBase result = null;

            try
            {
                if (File.Exists(fullPathToMainDll))
                {
                    string packageLocation = "";
                    Package package = Load(fullPathToMainDll, out packageLocation);

                    if (package != null)
                    {
                        result = ReadApp(package, packageLocation, fullPathToMainDll);
                    }
                    else if (session != null)
                    {
                        session.Log("ERROR TOOlS4BIM DOCK : App data for registry not found");
                    }
                }
            }
            catch (Exception exception)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : App data for registry read error:\n{exception.Message}.\nStack trace:\n{exception.StackTrace}");
            }

            return result;
        }

        private static SmartRevitAppBase ReadApp(Package package, string packageLocation, string fullPathToAddinDll)
        {
            SmartRevitAppBase result = null;

            try
            {
                if (package != null)
                {
                    string folder = Path.GetDirectoryName(fullPathToAddinDll);
                    string componentId = File.ReadAllText(Path.Combine(folder, "AppId.txt"));
                    // Only Environment.NewLine sequences are removed, so a lone line feed or
                    // trailing spaces in AppId.txt stay in the id used for the lookup.
                    componentId = componentId.Replace(Environment.NewLine, "");
                    Component component = package.Components.GetComponent(componentId);
                    if (component != null)
                    {
                        result = new SmartRevitAppBase
                        {
                            AppGUID = GetParameterFromComponent(component, "AppGuid"),
                            AppConfigLocation = folder,
                            AppName = component.DisplayName,
                            Status = GetParameterFromComponent(component, "Status"),
                            RevitRibbon = GetParameterFromPackage(package, "RibbonTabName"),
                            Version = $"{component.Definition.VersionMajor}.{component.VersionMinor}.{component.VersionBuild}.0",
                            RevitVersion = "20" + component.Definition.VersionMajor,
                            AssemblyLocation = fullPathToAddinDll,
                            ClassName = GetParameterFromComponent(component, "DocableMenuClass"),
                            IconLocation = Path.Combine(folder, GetParameterFromComponent(component, "DocableIcon")),
                            AssemblyName = Path.GetFileName(fullPathToAddinDll)
                        };

                        // The package-level ribbon tab name takes precedence; the component's own
                        // value is used only when that one is empty or whitespace.
                        if (string.IsNullOrWhiteSpace(result.RevitRibbon))
                        {
                            result.RevitRibbon = GetParameterFromComponent(component, "RibbonTabName");
                        }

                        var commercialTypeString = GetParameterFromComponent(component, "AppCommercialType");

                        // Empty or unparseable text leaves AppCommerceType as SmartRevitAppBase
                        // initialises it; Enum.TryParse here is case-sensitive and also accepts
                        // numeric text.
                        if (!string.IsNullOrWhiteSpace(commercialTypeString))
                        {
                            AppCommercialType appType = AppCommercialType.Commercial;

                            if (Enum.TryParse(commercialTypeString, out appType))
                            {
                                result.AppCommerceType = appType;
                            }
                        }

                        var toolGroupString = GetParameterFromComponent(component, "ToolGroup");

                        // The same rule holds for ToolGroup: only a successful parse overwrites
                        // the result's value.
                        if (!string.IsNullOrWhiteSpace(toolGroupString))
                        {
                            ToolGroup toolGroup = ToolGroup.Unknown;

                            if (Enum.TryParse(toolGroupString, out toolGroup))
                            {
                                result.ToolGroup = toolGroup;
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Tries Package.FileName in the DLL's folder, then in that folder's parent; fileName is
        /// left holding whichever path was tried last, even when neither file exists.
        /// </summary>
        private static Package Load(string assemblyLocation, out string fileName)
        {
            string folder = Path.GetDirectoryName(assemblyLocation);
            fileName = Path.Combine(folder, Package.FileName);

            Package package = LoadFromFile(fileName);

            if (package == null)
            {
                string parentFolder = Path.GetDirectoryName(folder);
                fileName = Path.Combine(parentFolder, Package.FileName);

                package = LoadFromFile(fileName);
            }

            return package;
        }

        /// <summary>
        /// Returns null only when the file is absent. An existing file that is not valid Package
        /// XML makes Deserialize throw, which propagates, so Load does not fall back to the parent
        /// folder in that case.
        /// </summary>
        private static Package LoadFromFile(string filename)
        {
            Package result = null;

            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(Package));

                if (File.Exists(filename))
                {
                    FileStream reader = new FileStream(filename, FileMode.Open, FileAccess.Read);
                    try
                    {
                        result = (serializer.Deserialize(reader) as Package);

                        result.LoadedFromFile = filename;
                    }
                    catch (Exception exception)
                    {
                        throw;
                    }
                    finally
                    {
                        // Closing in finally keeps the manifest from staying open when
                        // deserialization throws.
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }

            return result;
        }

        /// <summary>
        /// Matches the key exactly and returns the entry's value. It returns an empty string when
        /// nothing matches or the lookup throws, as it would if the component or its Parameters
        /// were null.
        /// </summary>
        public static string GetParameterFromComponent(Component currentComponent, string parameterName)
        {
            try
            {
                var param = currentComponent.Parameters.Find(x => x.Key == parameterName);
                if (param != null)
                {
                    return param.Value;
                }
            }
            catch
            {

            }

            return "";
        }

        /// <summary>
        /// Same lookup as GetParameterFromComponent, over the package-level parameters.
        /// </summary>
        public static string GetParameterFromPackage(Package currentComponent, string parameterName)
        {
            try
            {
                var param = currentComponent.Parameters.Find(x => x.Key == parameterName);
                if (param != null)
                {
                    return param.Value;
                }
            }
            catch
            {
            }

            return "";
        }
    }
}
