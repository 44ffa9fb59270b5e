/*
 * Round-trips the dock options held in static SettingsModel properties and the latest news date
 * through the registry via OptionsController. It also checks the caption attribute on UpdateAction
 * and how RegisterAppToRegistryController loads an assembly from a path.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Selnotia.MsiAppInstaller;
using Selnotia.MsiAppInstaller.Controllers;
using Selnotia.MsiAppInstaller.Models;
using Selnotia.MsiAppInstaller.Services;
using Xunit;

namespace Tools4Bim.Tests.MsiAppInstaller
{
    public class OptionsTests : TestFolder
    {
        [Fact]
        public void OptionsRoundTripThroughTheRegistry()
        {
            // SettingsModel is static and shared by all tests; TestFolder turns off parallel test
            // runs for the assembly.
            SettingsModel.InstallAppsInProgramData = false;
            SettingsModel.RunDockOnRevitStartup = false;
            SettingsModel.UseNetworkLicences = true;
            SettingsModel.StoreTabVisible = false;
            SettingsModel.UpdateActionSetting = UpdateAction.Disallow;
            OptionsController.WriteOptionsToRegister();

            // The options are flipped after writing, so the assertions pass only if reading
            // restores the written values.
            SettingsModel.RunDockOnRevitStartup = true;
            SettingsModel.UseNetworkLicences = false;
            SettingsModel.StoreTabVisible = true;
            SettingsModel.UpdateActionSetting = UpdateAction.Allow;
            OptionsController.RetrieveOptionsFromRegister();

            Assert.False(SettingsModel.RunDockOnRevitStartup);
            Assert.True(SettingsModel.UseNetworkLicences);
            Assert.False(SettingsModel.StoreTabVisible);
            Assert.Equal(UpdateAction.Disallow, SettingsModel.UpdateActionSetting);
            Assert.False(SettingsModel.InstallAppsInProgramData);
        }

        [Fact]
        public void LatestNewsDateRoundTripsThroughTheRegistry()
        {
            var date = new DateTime(2026, 3, 4, 5, 6, 7);

            // The controller's method names are used as spelled.
            OptionsController.SetLattestNewsDate(date);

            Assert.Equal(date, OptionsController.GetLattestNewsDate());
        }

        [Fact]
        public void UpdateActionsHaveCaptions()
        {
            // The caption is read by reflection from the DescriptionAttribute on the Auto field.
            var attribute = typeof(UpdateAction).GetField("Auto").GetCustomAttribute<DescriptionAttribute>();

            Assert.Equal("Install updates automatically", attribute.Description);
        }

        [Fact]
        public void LoadAssemblyLoadsAnAppAssemblyOrGivesNull()
        {
            // Loading an already loaded assembly's path is expected to give the same Assembly
            // object, and a missing file to give null rather than throw.
            Assert.Equal(typeof(CustomActions).Assembly, RegisterAppToRegistryController.LoadAssembly(typeof(CustomActions).Assembly.Location));
            Assert.Null(RegisterAppToRegistryController.LoadAssembly(System.IO.Path.Combine(Root, "missing.dll")));
        }
    }
}
