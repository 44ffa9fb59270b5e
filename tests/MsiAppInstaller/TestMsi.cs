/*
 * Writes an app's source files and a WiX source into a scratch folder, then compiles them with
 * wixl into the name without spaces plus .msi in the given folder. A nonzero exit fails the
 * calling test; otherwise the scratch folder is deleted. The package file carries what the
 * installer registers: GUID, version parts 18, 2 and 3, status, commerce type, tool group and
 * ribbon tab name. The tests use it for app MSIs and for a dock setup MSI.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Tools4Bim.Tests.MsiAppInstaller
{
    /// <summary>
    /// Builds an app's MSI with wixl: an add-in file, its DLL, AppId.txt and the package file,
    /// in the folder App, or with the package file one folder above the others
    /// </summary>
    public static class TestMsi
    {
        public static string Build(string folder, string appName, string appGuid, bool packageAbove = false)
        {
            // For example "First App" gives "FirstApp", used for the scratch folder, file names,
            // component id and the MSI name.
            string id = appName.Replace(" ", "");
            string source = Directory.CreateDirectory(Path.Combine(folder, id + "-src")).FullName;
            File.WriteAllText(Path.Combine(source, id + ".addin"), $"<RevitAddIns><AddIn Type=\"Application\"><Assembly>./{id}.dll</Assembly></AddIn></RevitAddIns>");
            // The DLL holds only the id as text, so it is not a loadable assembly.
            File.WriteAllText(Path.Combine(source, id + ".dll"), id);
            File.WriteAllText(Path.Combine(source, "AppId.txt"), id);
            File.WriteAllText(Path.Combine(source, "Ac.Products.Package.xml"), $@"<Package>
  <Parameters><Parameter Key=""RibbonTabName"" Value=""TOOLS 4 BIM"" /></Parameters>
  <Components><Component Id=""{id}""><DisplayName>{appName}</DisplayName><Definition><VersionMajor>18</VersionMajor></Definition>
    <VersionMinor>2</VersionMinor><VersionBuild>3</VersionBuild>
    <Parameters><Parameter Key=""AppGuid"" Value=""{appGuid}"" /><Parameter Key=""Status"" Value=""Released"" />
      <Parameter Key=""AppCommercialType"" Value=""Free"" /><Parameter Key=""ToolGroup"" Value=""Unknown"" /></Parameters>
  </Component></Components>
</Package>");
            // appGuid serves as both the UpgradeCode and the Files component GUID, while the
            // Package component gets a new GUID on each build.
            File.WriteAllText(Path.Combine(source, "app.wxs"), $@"<Wix xmlns=""http://schemas.microsoft.com/wix/2006/wi"">
  <Product Id=""*"" Name=""{appName} 2018"" Version=""1.2.3"" Manufacturer=""Test"" UpgradeCode=""{appGuid}"" Language=""1033"">
    <Package InstallerVersion=""200"" Compressed=""yes"" />
    <Media Id=""1"" Cabinet=""app.cab"" EmbedCab=""yes"" />
    <Directory Id=""TARGETDIR"" Name=""SourceDir""><Directory Id=""INSTALLDIR"" Name=""App"">
      <Component Id=""Package"" Guid=""{Guid.NewGuid()}""><File Id=""package"" Source=""Ac.Products.Package.xml"" /></Component>
      {(packageAbove ? "<Directory Id=\"BIN\" Name=\"bin\">" : "")}<Component Id=""Files"" Guid=""{appGuid}"">
        <File Id=""addin"" Source=""{id}.addin"" /><File Id=""dll"" Source=""{id}.dll"" /><File Id=""appid"" Source=""AppId.txt"" />
      </Component>{(packageAbove ? "</Directory>" : "")}
    </Directory></Directory>
    <Feature Id=""Main"" Level=""1""><ComponentRef Id=""Files"" /><ComponentRef Id=""Package"" /></Feature>
  </Product>
</Wix>");
            string msi = Path.Combine(folder, id + ".msi");
            // Running in the scratch folder lets app.wxs and its relative Source attributes
            // resolve there.
            using (Process wixl = Process.Start(new ProcessStartInfo("wixl", $"-o \"{msi}\" app.wxs") { WorkingDirectory = source, UseShellExecute = false }))
            {
                wixl.WaitForExit();
                Assert.Equal(0, wixl.ExitCode);
            }
            // Deleting the scratch folder after a successful build leaves only the MSI from this
            // call in the target folder.
            Directory.Delete(source, true);
            return msi;
        }
    }
}
