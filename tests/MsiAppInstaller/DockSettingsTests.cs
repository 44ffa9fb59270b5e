/*
 * Runs the installer's dock settings custom actions on sessions built from NAME=VALUE properties.
 * It then reads the results back from the 2018 dock key in the current user and local machine
 * hives. The tests cover the immediate and deferred entry points, the local machine switch and a
 * license path without a scheme.
 */
using Microsoft.Win32;
using Selnotia.MsiAppInstaller;
using Xunit;

namespace Tools4Bim.Tests.MsiAppInstaller
{
    public class DockSettingsTests : TestFolder
    {
        [Fact]
        public void SetDockSettingsWritesTheInstallerPropertiesToTheDockKey()
        {
            // Each property maps to a differently named value, for example
            // STARTDOCKONREVITSTARTUP=false becomes DockDefaultVisible "False", with booleans
            // stored capitalised.
            var result = CustomActions.SetDockSettings(NewSession("STARTDOCKONREVITSTARTUP=false", "STORETABVISIBILITY=false",
                                                                  "UPDATESTATE=Auto", "NETWORKLICENSEPATH=http://localhost:8080/"));

            Assert.Equal(Microsoft.Deployment.WindowsInstaller.ActionResult.Success, result);
            Assert.Equal("False", DockValue(RegistryHive.CurrentUser, "DockDefaultVisible"));
            Assert.Equal("False", DockValue(RegistryHive.CurrentUser, "StoreTabVisible"));
            Assert.Equal("Auto", DockValue(RegistryHive.CurrentUser, "UpdateSettings"));
            Assert.Equal("True", DockValue(RegistryHive.CurrentUser, "UseNetworkLicences"));
            // InstallAppsInProgramData is written to local machine as "False" even though no
            // property asked for it.
            Assert.Equal("False", DockValue(RegistryHive.LocalMachine, "InstallAppsInProgramData"));
            // The license path is expected both to set UseNetworkLicences and to reach the agent
            // configuration's DistributorBaseUri unchanged.
            Assert.Equal("http://localhost:8080/", Sp.Agent.SpAgent.Configuration.DistributorBaseUri.ToString());
        }

        [Fact]
        public void InstallForLocalMachineMovesTheSettingsToLocalMachine()
        {
            CustomActions.SetDockSettings(NewSession("INSTALLAPPSFORLOCALMACHINE=true", "STORETABVISIBILITY=false"));

            Assert.Equal("True", DockValue(RegistryHive.LocalMachine, "InstallAppsInProgramData"));
            Assert.Equal("False", DockValue(RegistryHive.LocalMachine, "StoreTabVisible"));
            // With the local machine switch the store tab value is expected only under
            // LocalMachine, not copied to the current user.
            Assert.Null(DockValue(RegistryHive.CurrentUser, "StoreTabVisible"));
        }

        [Fact]
        public void AnInvalidNetworkLicensePathIsLoggedAndNotUsed()
        {
            // Without a scheme the path is logged as invalid and UseNetworkLicences is not written
            // at all.
            CustomActions.SetDockSettings(NewSession("NETWORKLICENSEPATH=localhost:8080"));

            Assert.Contains("License server network path localhost:8080 is invalid", Log.ToString());
            Assert.Null(DockValue(RegistryHive.CurrentUser, "UseNetworkLicences"));
        }

        [Fact]
        public void SetDockSettingsDeferredReadsTheCustomActionData()
        {
            // The deferred action gets its values as one semicolon-separated CustomActionData
            // property; STORETABVISIBILITY is absent, so StoreTabVisible is expected as "True",
            // and lowercase "disallow" is stored as "Disallow".
            CustomActions.SetDockSettingsDeferred(NewSession("CustomActionData=STARTDOCKONREVITSTARTUP=false;UPDATESTATE=disallow;NETWORKLICENSEPATH=https://licences.local/"));

            Assert.Equal("False", DockValue(RegistryHive.CurrentUser, "DockDefaultVisible"));
            Assert.Equal("True", DockValue(RegistryHive.CurrentUser, "StoreTabVisible"));
            Assert.Equal("Disallow", DockValue(RegistryHive.CurrentUser, "UpdateSettings"));
            Assert.Equal("True", DockValue(RegistryHive.CurrentUser, "UseNetworkLicences"));
        }
    }
}
