/*
 * Starts an external store server under mono on a free loopback port and serves it a catalogue
 * folder. The folder holds two built MSIs and two XML sources written to a temp directory. All web
 * requests then go through that server as the default proxy, and its certificate is accepted when
 * it matches appstore.crt. Through IClassFixture, one server serves all tests in AppStoreTests.
 * Those tests call installer custom actions and the store source API, then check the registry, the
 * captured log and the merged catalogue.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using Ac.Dock.AppRemover.Utils;
using Microsoft.Win32;
using Selnotia.Dock.Api.Model.Apps;
using Selnotia.MsiAppInstaller;
using Selnotia.MsiAppInstaller.Models;
using Xunit;

namespace Tools4Bim.Tests.MsiAppInstaller
{
    /// <summary>
    /// The app store stand-in, started on a free port with a catalogue of two apps for Revit 2018 (key KEY1)
    /// and one for Revit 2019, and set as the default proxy; its certificate is trusted
    /// </summary>
    public sealed class AppStoreServer : IDisposable
    {
        /// <summary>
        /// These GUIDs appear as AppGUID in the source XML and as the upgrade code and component
        /// GUID of the built MSIs, so tests can find each app by them.
        /// </summary>
        public const string FirstGuid = "11111111-1111-1111-1111-111111111111";
        public const string SecondGuid = "22222222-2222-2222-2222-222222222222";
        /// <summary>
        /// The field initializer runs before the constructor body, so the folder already exists
        /// when the catalogue files are written into it; a new GUID per fixture keeps runs apart.
        /// </summary>
        public readonly string Catalogue = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "t4b-store-" + Guid.NewGuid())).FullName;
        private readonly Process server;

        public AppStoreServer()
        {
            // The first call creates the apps folder and the second reuses it; TestMsi names each
            // file after the app name without spaces, giving FirstApp.msi and SecondApp.msi, the
            // names used in the InstallerUrl entries.
            TestMsi.Build(Directory.CreateDirectory(Path.Combine(Catalogue, "apps")).FullName, "First App", FirstGuid);
            TestMsi.Build(Path.Combine(Catalogue, "apps"), "Second App", SecondGuid);
            // Keys are space-separated per app and version: KEY1 selects both 2018 apps, KEY2 only
            // Second, and KEY3 exists only under 2019, so a 2018 installer with KEY3 finds no
            // apps.
            File.WriteAllText(Path.Combine(Catalogue, "store.xml"), @"<AppStoreSource><AppsForRevit>
  <AvailableApps RevitVersion=""2018""><Apps>
    <AppDescription Keys=""KEY1""><AppShortName>First</AppShortName><AppName>First App</AppName><InstallerUrl>https://appstore.example/apps/FirstApp.msi</InstallerUrl></AppDescription>
    <AppDescription Keys=""KEY1 KEY2""><AppShortName>Second</AppShortName><AppName>Second App</AppName><InstallerUrl>https://appstore.example/apps/SecondApp.msi</InstallerUrl></AppDescription>
  </Apps></AvailableApps>
  <AvailableApps RevitVersion=""2019""><Apps>
    <AppDescription Keys=""KEY3""><AppShortName>Third</AppShortName><InstallerUrl>https://appstore.example/apps/ThirdApp.msi</InstallerUrl></AppDescription>
  </Apps></AvailableApps>
</AppsForRevit></AppStoreSource>");
            // This source carries GUIDs and commerce data but no installer URLs, and it has no
            // 2019 section; the tests expect the merged result to take InstallerUrl from store.xml
            // and the rest from here.
            File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(Catalogue, "2014")).FullName, "t4rAppSourceNewDock.xml"), $@"<AppStoreSource><AppsForRevit>
  <AvailableApps RevitVersion=""2018""><Apps>
    <AppDescription><AppShortName>First</AppShortName><AppName>First App</AppName><AppGUID>{FirstGuid}</AppGUID><AppCommerceType>Free</AppCommerceType></AppDescription>
    <AppDescription><AppShortName>Second</AppShortName><AppName>Second App</AppName><AppGUID>{SecondGuid}</AppGUID><OnlyCommercial>true</OnlyCommercial></AppDescription>
  </Apps></AvailableApps>
</AppsForRevit></AppStoreSource>");

            // Binding to port 0 lets the system pick a free port; the listener is stopped right
            // away so the server process can bind that same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string exe = Path.Combine(Path.GetDirectoryName(typeof(AppStoreServer).Assembly.Location), "AppStore.exe");
            // UseShellExecute must be false for the standard output redirect that the next line
            // reads.
            server = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" {port} \"{Catalogue}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            // Reading one line blocks until the server writes output, so the proxy is set and
            // tests begin only after that.
            server.StandardOutput.ReadLine();
            // Every WebRequest without its own proxy, including the https installer URLs, now goes
            // to the local server.
            WebRequest.DefaultWebProxy = new WebProxy($"http://127.0.0.1:{port}");
            var storeCertificate = new X509Certificate2(Path.Combine(Path.GetDirectoryName(exe), "appstore.crt"));
            // Certificates without errors pass as usual; otherwise a certificate passes only when
            // the sole error is a chain error and its hash equals that of appstore.crt beside
            // AppStore.exe, so a name mismatch still fails.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => errors == SslPolicyErrors.None ||
                errors == SslPolicyErrors.RemoteCertificateChainErrors && certificate.GetCertHashString() == storeCertificate.GetCertHashString();
        }

        public void Dispose()
        {
            // The callback is process-wide static state, so it is cleared before the server is
            // killed and its catalogue deleted.
            ServicePointManager.ServerCertificateValidationCallback = null;
            server.Kill();
            Directory.Delete(Catalogue, true);
        }
    }

    public class AppStoreTests : TestFolder, IClassFixture<AppStoreServer>
    {
        [Fact]
        public void InstallAppsFromMsiNameInstallsTheAppsThatTheKeySelects()
        {
            // Only the installer path is given and the file is never created; the test expects
            // version 2018 and key KEY1 to come from its name, so both 2018 apps get installed.
            CustomActions.InstallAppsFromMsiName(NewSession($"OriginalDatabase={Root}/Tools4Bim_Dock_2018_KEY1.msi"));

            foreach (string appGuid in new[] { AppStoreServer.FirstGuid, AppStoreServer.SecondGuid })
            {
                RegistryKey app = RegistryUtils.GetAppRegistryKey(RegistryHive.CurrentUser, "2018", appGuid, false);
                // The null-conditional turns a missing app key into a failed assertion instead of
                // an exception.
                Assert.Equal("True", app?.GetValue("IsVisibleInAppWindow"));
            }
            Assert.Contains("Install key :KEY1 found", Log.ToString());
        }

        [Theory]
        [InlineData("Tools4Bim_Dock_2018.msi", "No key found in installer name")]
        [InlineData("Tools4Bim_Dock_2018_KEY3.msi", "No apps were found")]
        public void InstallAppsFromMsiNameWithoutAppsInstallsNothing(string installerName, string message)
        {
            CustomActions.InstallAppsFromMsiName(NewSession($"OriginalDatabase={Root}/{installerName}"));

            Assert.Contains(message, Log.ToString());
            // Not even the app tree may be created when nothing is installed.
            Assert.Null(RegistryUtils.GetBaseRegisterKey().OpenSubKey("SOFTWARE\\Ixvira\\SmartRevit\\Apps"));
        }

        [Fact]
        public void GetAvailableAppsGivesTheSourceAppsWithTheStoreInstallers()
        {
            AvailableApps apps = AppStoreSource.GetAvailableApps("2018");

            Assert.Equal("https://appstore.example/apps/SecondApp.msi", apps.FindApp(AppStoreServer.SecondGuid).InstallerUrl);
            Assert.Equal(AppStoreServer.FirstGuid, apps.FindAppByFeatureName("First").AppGUID);
            // The 2014 source has no 2019 section, so no apps list is expected for that version.
            Assert.Null(AppStoreSource.GetAvailableApps("2019"));
        }

        [Fact]
        public void GetAvailableAppsMergedTakesTheSourceData()
        {
            // KEY2 selects only Second; Single fails if the merge gives zero or several apps, and
            // the asserts check that OnlyCommercial came from the source and InstallerUrl from the
            // store.
            AvailableApps apps = AppStoreSource.GetAvailableAppsMerged("2018", "KEY2", null);

            AppDescription second = apps.Apps.Single();
            Assert.Equal(AppStoreServer.SecondGuid, second.AppGUID);
            Assert.True(second.OnlyCommercial);
            Assert.Equal("https://appstore.example/apps/SecondApp.msi", second.InstallerUrl);
        }
    }
}
