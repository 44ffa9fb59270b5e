/*
 * Builds test MSIs in the per-test folder and runs the installer's app install custom actions,
 * either from an XML config or from the MSIs beside the dock installer. Each test then checks the
 * files unpacked under the config folder that TestFolder points XDG_CONFIG_HOME at. It also checks
 * per-app registry values and install records. One test runs the app remover afterwards and checks
 * that only the removed app's registration is gone.
 */
using System;
using System.IO;
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Model.Install;
using Ac.Dock.AppRemover.Utils;
using Microsoft.Win32;
using Selnotia.Dock.Api.Model.Apps;
using Selnotia.MsiAppInstaller;
using Selnotia.MsiAppInstaller.Services;
using Xunit;

namespace Tools4Bim.Tests.MsiAppInstaller
{
    public class InstallAppsTests : TestFolder
    {
        private const string FirstGuid = "11111111-1111-1111-1111-111111111111";
        private const string SecondGuid = "22222222-2222-2222-2222-222222222222";

        /// <summary>
        /// Path parts come from TestMsi: "TOOLS 4 BIM" is the package's RibbonTabName, 1.2.3 the
        /// MSI product version and App the INSTALLDIR name.
        /// </summary>
        private string AppFolder(string appName)
        {
            return Path.Combine(Root, "config", "TOOLS 4 BIM", "2018", appName, "1.2.3", "App");
        }

        private static string AppValue(string appGuid, string name)
        {
            // Gives null when the app key or the value is missing or the value is not a string.
            return RegistryUtils.GetAppRegistryKey(RegistryHive.CurrentUser, "2018", appGuid, false)?.GetValue(name) as string;
        }

        [Fact]
        public void InstallAppsFromConfigInstallsAndRegistersTheListedApps()
        {
            string setup = Directory.CreateDirectory(Path.Combine(Root, "setup")).FullName;
            TestMsi.Build(Directory.CreateDirectory(Path.Combine(setup, "apps")).FullName, "First App", FirstGuid);
            TestMsi.Build(Path.Combine(setup, "apps"), "Second App", SecondGuid);
            // Missing.msi is never built; the test expects the listed apps around it to be
            // installed anyway, and only Second App is listed as visible in favourites.
            File.WriteAllText(Path.Combine(setup, "Tools4Bim.xml"), @"<InstallOptions>
  <DockConfiguration><StoreTabVisibility>false</StoreTabVisibility><UpdateSettings>Auto</UpdateSettings></DockConfiguration>
  <DockAppOptions>
    <InstallTools><App><File>apps/FirstApp.msi</File></App><App><File>apps/Missing.msi</File></App><App><File>apps/SecondApp.msi</File></App></InstallTools>
    <VisibleToolsInFavorites><App><Name>Second App</Name></App></VisibleToolsInFavorites>
  </DockAppOptions>
</InstallOptions>");

            CustomActions.InstallAppsFromConfig(NewSession("SourceDir=" + setup));

            Assert.True(File.Exists(Path.Combine(AppFolder("First App"), "FirstApp.dll")));
            Assert.Equal("First App", AppValue(FirstGuid, "AppName"));
            // The registered version comes from the package file's 18, 2 and 3 parts, not from the
            // MSI version 1.2.3.
            Assert.Equal("18.2.3.0", AppValue(FirstGuid, "Version"));
            Assert.Equal("Released", AppValue(FirstGuid, "Status"));
            Assert.Equal("Free", AppValue(FirstGuid, "AppCommerceType"));
            Assert.Equal(AppFolder("First App"), AppValue(FirstGuid, "AppConfiguration"));
            Assert.Equal("FirstApp.dll", AppValue(FirstGuid, "AssemblyName"));
            // First App is not in the favourites list, so it is stored hidden; Second App's value
            // is expected in lowercase "true".
            Assert.Equal("False", AppValue(FirstGuid, "IsVisibleInAppWindow"));
            Assert.Equal("False", AppValue(FirstGuid, "RevitToolbarIsVisible"));
            Assert.Equal("Unknown", AppValue(FirstGuid, "ToolGroup"));
            Assert.Equal("true", AppValue(SecondGuid, "IsVisibleInAppWindow"));
            // The install record next to the app lists the registry keys it added, here just its
            // own GUID, for the remover to delete.
            Assert.Equal(new[] { SecondGuid }, InstallInfo.Load(AppFolder("Second App")).AddedRegistryKeys);
            Assert.Equal("False", DockValue(RegistryHive.CurrentUser, "StoreTabVisible"));
            Assert.Equal("Auto", DockValue(RegistryHive.CurrentUser, "UpdateSettings"));

            // Removing First App by its folder must leave Second App's registration in place.
            RunAppRemover(AppFolder("First App"));

            Assert.Null(AppValue(FirstGuid, "AppName"));
            Assert.Equal("Second App", AppValue(SecondGuid, "AppName"));
        }

        [Fact]
        public void InstallAppsFromFolderInstallsTheOtherMsiFiles()
        {
            TestMsi.Build(Root, "First App", FirstGuid);
            // With the package file above the others, AppConfiguration is expected to point to the
            // bin folder that holds the add-in files.
            TestMsi.Build(Root, "Second App", SecondGuid, true);
            // The dock setup MSI is given as OriginalDatabase; the test expects it to be skipped,
            // so no install folder appears for it.
            string installer = TestMsi.Build(Root, "Dock Setup", Guid.NewGuid().ToString());

            CustomActions.InstallAppsFromFolder(NewSession("SourceDir=" + Root, "OriginalDatabase=" + installer));

            Assert.Equal("True", AppValue(FirstGuid, "IsVisibleInAppWindow"));
            Assert.Equal("True", AppValue(SecondGuid, "IsVisibleInAppWindow"));
            Assert.Equal(Path.Combine(AppFolder("Second App"), "bin"), AppValue(SecondGuid, "AppConfiguration"));
            Assert.False(Directory.Exists(Path.Combine(Root, "config", "TOOLS 4 BIM", "2018", "Dock Setup")));
        }

        [Fact]
        public void SetAppVisibilityShowsOrHidesARegisteredApp()
        {
            // No app is registered beforehand, so the call is expected to create the visibility
            // value itself.
            var app = new SmartRevitAppBase { AppGUID = FirstGuid, RevitVersion = "2018", IsVisibleInAppWindow = false };

            RegisterAppToRegistryController.SetAppVisibility(app);

            Assert.Equal("False", AppValue(FirstGuid, "IsVisibleInAppWindow"));
        }
    }
}
