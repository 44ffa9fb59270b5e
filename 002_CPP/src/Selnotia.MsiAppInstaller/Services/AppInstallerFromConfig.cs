/*
 * Installs add-in apps packaged as MSI files from inside a Windows Installer custom action
 * session, reporting status and progress through the session's dialog. Three entry points feed the
 * same pipeline: a list of local MSI paths, an XML options file found in a folder, or keys in the
 * installer's own file name that select apps to download from the app store into a temporary
 * folder. Every MSI path ends up in InstallApps. It reads each package's name and version, runs an
 * external extractor once for all packages, then finds the .addin manifests in the extracted
 * folders and registers each referenced assembly. Downloads block on an asynchronous WebClient
 * through a monitor, and the static _session, _progress and _downloadedApp fields carry the
 * session and download progress between the download methods and their event handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Xml;
using Selnotia.Dock.Api.Model.Apps;
using Selnotia.MsiAppInstaller.Models;
using Selnotia.MsiAppInstaller.Utils;
using Selnotia.Utilities;
using Microsoft.Deployment.WindowsInstaller;

namespace Selnotia.MsiAppInstaller.Services
{
    public static class AppInstallerFromConfig
    {
        /// <summary>
        /// Session used by the download, status and install steps that take no session argument.
        /// Only InstallAppsFromMsiFileName assigns it, so those steps rely on it having been set
        /// first, since StatusMessage calls Message on whatever session it gets.
        /// </summary>
        static Session _session;
        /// <summary>
        /// Label such as "Downloading Tool" that is shown before the percentage in progress
        /// messages; DownloadAppSync sets it for each download.
        /// </summary>
        private static string _downloadedApp = "";
        /// <summary>
        /// Last download percentage already added to the progress bar, so HandleDownloadProgress
        /// adds only the difference; DownloadAppSync resets it to 0 for each download.
        /// </summary>
        private static int _progress = 0;

        /// <summary>
        /// Turns each local MSI path into an App whose name comes from the package's ProductName,
        /// shown in the favorite tools tab but not the ribbon, and passes the collected list to
        /// InstallApps. A package whose properties cannot be read is logged and left out, but the
        /// progress bar still advances by one so it reaches the msiFiles.Length total.
        /// </summary>
        public static void InstallAppsFromFolder(Session session, string[] msiFiles)
        {
            try
            {
                List<App> appsMsiFiles = new List<App>();

                ResetProgressBar(session, msiFiles.Length);
                int msiFilesCounter = 1;

                foreach (string file in msiFiles)
                {
                    try
                    {
                        string appName = GetAppName(file);
                        string appVersion = GetProductVersion(file);


                        StatusMessage(session, $"Reading {appName}... {msiFilesCounter}//{msiFiles.Length}");

                        App app = new App();
                        app.Name = appName;
                        // FinalLocation keeps the full path, from which InstallApps reads the MSI
                        // properties and builds the extractor arguments; File holds only the file
                        // name, for log messages.
                        app.FinalLocation = file;
                        app.File = Path.GetFileName(file);
                        app.IncludeInFavoriteToolsTab = true;
                        app.IncludeInRibbonMenu = false;

                        appsMsiFiles.Add(app);
                    }
                    catch (Exception ex)
                    {
                        session.Log("ERROR : App read error message:\n{0}.\nStack trace:\n{1}\n{2}", ex.Message, ex.StackTrace, ex);
                    }

                    IncrementProgressBar(session, 1);
                    msiFilesCounter++;
                }

                StatusMessage(session, "");

                // The extractor is not run at all when no package could be read.
                if (!CollectionUtils.IsNullOrEmptyIList(appsMsiFiles))
                {
                    InstallApps(SettingsModel.InstallAppsInProgramData, appsMsiFiles, new RegisterAppToRegistryController(), session);
                }
            }
            catch (Exception ex)
            {
                session.Log("ERROR : Installing additional apps error message:\n{0}.\nStack trace:\n{1}\n{2}", ex.Message, ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Installs apps using install config files, which should be placed in the folder. 
        /// Extension of files should be *.xml
        /// </summary>
        /// <param name="session">Session of install process</param>
        /// <param name="folder">Folder where to search install files</param>
        public static void InstallAppsFromMsiFilesInFolder(Session session, string folder)
        {
            try
            {
                // A null, blank or missing folder is logged as an error; an existing folder with
                // no XML files does nothing.
                if (!string.IsNullOrWhiteSpace(folder) && Directory.Exists(folder))
                {
                    string[] files = Directory.GetFiles(folder, "*.xml");
                    if (files != null && files.Length > 0)
                    {
                        foreach (string file in files)
                        {
                            session?.Log($"TOOlS4BIM DOCK : Trying to read installation configuration file:{file}");
                            try
                            {
                                // Each XML file is tried as InstallOptions; a file that fails to
                                // parse or yields null is logged and the next file is tried.
                                InstallOptions options = XmlSerializerUtils.DeserializeXmlFromPath(typeof(InstallOptions), file) as InstallOptions;
                                if (options != null)
                                {
                                    options.ProceedOptions(session, file);
                                    // Only the first file that deserializes is applied and later
                                    // XML files are ignored, so which one wins depends on the
                                    // order Directory.GetFiles returns.
                                    break;
                                }
                                else
                                {
                                    session?.Log($"ERROR : Could not open installation configuration file {file}");
                                }
                            }
                            catch (Exception ex)
                            {
                                session?.Log($"ERROR : Could not open installation configuration file {file}. Error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                            }
                        }
                    }
                }
                else
                {
                    session?.Log($"ERROR : Installation call directory '{folder}' could not be found");
                }
            }
            catch (Exception ex)
            {
                session?.Log("ERROR : Installing additional apps error message:\n{0}.\nStack trace:\n{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Installs the given MSI packages in two passes. First it works out a target folder for
        /// each and runs the extractor once with all source and target pairs; then it scans each
        /// target folder for .addin manifests and registers the apps they point to.
        /// installAppsInProgramData selects the root folder, and the Log calls tolerate a null
        /// session.
        /// </summary>
        public static void InstallApps(bool installAppsInProgramData, List<App> appsMsiFiles, RegisterAppToRegistryController appRegisterController, Session session = null)
        {
            try
            {
                List<Tuple<App, string>> apps = new List<Tuple<App, string>>();
                // Space-separated list of quoted pairs, source MSI then target folder, used as the
                // extractor's command line.
                string param = "";
                foreach (App app in appsMsiFiles)
                {
                    try
                    {
                        //The install folder will be created per APP NAME + PRODUCT VERSION in ProgramData or ProgramFiles
                        string appName = GetAppName(app.FinalLocation);
                        // Drops a trailing " " + CurrentRevitVersion from the product name, since
                        // the version already forms its own folder level. Replace removes every
                        // occurrence of that text; if the version were "2024", "Tool 2024" would
                        // become "Tool".
                        if (appName.EndsWith(" " + AppInstallConstants.CurrentRevitVersion))
                        {
                            appName = appName.Replace(" " + AppInstallConstants.CurrentRevitVersion, "");
                        }
                        string appVersion = GetProductVersion(app.FinalLocation);

                        // The target is
                        // root\FolderDockTools\CurrentRevitVersion\name\ProductVersion, so each
                        // version of an app gets its own folder; name "Tool" and version "1.2.0"
                        // end in ...\Tool\1.2.0.
                        string installFolder = Path.Combine(AppInstallConstants.GetRootFolderForInstall(installAppsInProgramData, Environment.SpecialFolderOption.None), AppInstallConstants.FolderDockTools, AppInstallConstants.CurrentRevitVersion, appName, appVersion);

                        session?.Log($"TOOlS4BIM DOCK : Adding app install path {installFolder}");
                        if (string.IsNullOrWhiteSpace(param))
                        {
                            // Each path is wrapped in quotes so spaces in it do not split
                            // arguments; with two apps the result is "a.msi" "dirA" "b.msi"
                            // "dirB".
                            param = "\"" + app.FinalLocation + "\" \"" + installFolder + "\"";
                        }
                        else
                        {
                            param = param + " \"" + app.FinalLocation + "\" \"" + installFolder + "\"";
                        }

                        apps.Add(new Tuple<App, string>(app, installFolder));
                    }
                    catch (Exception ex)
                    {
                        // A package whose name or version cannot be read is logged and left out of
                        // both the arguments and the registration pass.
                        session?.Log($"ERROR TOOlS4BIM DOCK : App read error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                    }
                }
                
                if (!CollectionUtils.IsNullOrEmptyIList(apps))
                {
                    // The extractor is started from the installer's own folder with a hidden
                    // window and the runas verb. WaitForExit blocks until it finishes, so the
                    // extracted folders are in place before the scan below.
                    Process install = new Process();
                    install.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    install.StartInfo.FileName = ConstantsModel.InstallFolder.LocalPath + "Selnotia.MsiExtractor.exe";
                    session?.Log($"TOOlS4BIM DOCK : Starting extraction process with arguments\n {param}");
                    session?.Log($"TOOlS4BIM DOCK : Starting extraction process {install.StartInfo.FileName}");
                    install.StartInfo.Arguments = param;
                    install.StartInfo.Verb = "runas";
                    install.Start();
                    install.WaitForExit();
                    install.Dispose();
                    session?.Log("TOOlS4BIM DOCK : Extraction process completed");

                    if (!CollectionUtils.IsNullOrEmptyIList(apps))
                    {
                        //extract statuses for UI
                        ResetProgressBar(session, apps.Count);
                        int appCounter = 1;

                        foreach (Tuple<App, string> app in apps)
                        {
                            StatusMessage(session, $"Installing {app.Item1.Name}... {appCounter}//{apps.Count}");
                            try
                            {
                                session?.Log($"TOOlS4BIM DOCK : Analyzing app directory : {app.Item2}");
                                // A missing folder means the extractor produced nothing for this
                                // package; this is logged and the progress bar still advances.
                                if (Directory.Exists(app.Item2))
                                {
                                    session?.Log($"TOOlS4BIM DOCK : App directory exist: {app.Item2}");
                                    // Manifests are searched in all subfolders and every one found
                                    // is registered, so one package can yield several apps.
                                    string[] addins = Directory.GetFiles(app.Item2, "*.addin", SearchOption.AllDirectories);
                                    if (addins.Any())
                                    {
                                        // This try wraps the whole manifest loop, so an error on
                                        // one manifest skips the remaining manifests of the same
                                        // package while other packages continue.
                                        try
                                        {
                                            foreach (var addin in addins)
                                            {
                                                session?.Log($"TOOlS4BIM DOCK : App Addin file found: {addin}");
                                                // Reads the manifest's Assembly element, a path
                                                // relative to the manifest's folder such as
                                                // "./Tool.dll".
                                                string appFilePath = XmlSerializerUtils.RetrieveXmlElementValue(XmlReader.Create(addin), "Assembly");

                                                string dir = Path.GetDirectoryName(addin);
                                                // Checks that the assembly exists under the
                                                // manifest's folder before reading it, using the
                                                // relative value as the search pattern.
                                                string[] files = Directory.GetFiles(dir, appFilePath, SearchOption.AllDirectories);
                                                if (files != null && files.Length > 0)
                                                {
                                                    // Strips a leading "./" or ".\" so Path.Combine
                                                    // yields a plain path; "./Tool.dll" next to a
                                                    // manifest in C:\X becomes C:\X\Tool.dll.
                                                    if (appFilePath.StartsWith("./") || appFilePath.StartsWith(".\\"))
                                                        appFilePath = appFilePath.Substring(2, appFilePath.Length - 2);
                                                    string addinFullPath = Path.Combine(dir, appFilePath);

                                                    session?.Log($"TOOlS4BIM DOCK : Reading app data: {addinFullPath}");
                                                    SmartRevitAppBase parsedApp = PackageReadUtils.ReadAppForDeployment(addinFullPath, session);
                                                    if (parsedApp != null)
                                                    {
                                                        // Visibility comes from the App built by the caller,
                                                        // not from the package itself.
                                                        parsedApp.IsVisibleInAppWindow = app.Item1.IncludeInFavoriteToolsTab;
                                                        parsedApp.IsVisibleInRevitRibbon = app.Item1.IncludeInRibbonMenu;

                                                        session?.Log($"TOOlS4BIM DOCK : Registering app {parsedApp.AppName}");
                                                        // The controller gets the session before each
                                                        // registration so it can write to the same installer
                                                        // log.
                                                        appRegisterController.session = session;
                                                        appRegisterController.RegisterApp(parsedApp);
                                                    }
                                                    else
                                                    {
                                                        session?.Log($"TOOlS4BIM DOCK : App could not be read {app.Item1.FinalLocation}");
                                                    }
                                                }
                                                else
                                                {
                                                    session?.Log($"TOOlS4BIM DOCK : Application's \"{app.Item1.File}\" install error.\nAssembly file \"{appFilePath}\" was not found.");
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            session?.Log($"ERROR : Installing additional apps error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                                        }
                                    }
                                    else
                                    {
                                        session?.Log($"ERROR : Extracted app:\n{app.Item1.File},\n'addin' file was not found in:\n{app.Item2}");
                                    }

                                }
                                else
                                {
                                    session?.Log($"ERROR : Extracted app:\n{app.Item1.File},\nfiles were not found in:\n{app.Item2}");
                                }
                            }
                            catch (Exception ex)
                            {
                                session?.Log($"ERROR : Installing additional apps error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                            }

                            IncrementProgressBar(session, 1);
                            appCounter++;
                        }

                        StatusMessage(session, "");
                    }
                }
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR : Installing additional apps error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Both property readers return "." when the package has no such property and throw
        /// InvalidOperationException when it cannot be opened.
        /// </summary>
        public static string GetAppName(string fullPathtoMSi)
        {
            return GetPropertyFromMSI(fullPathtoMSi, "ProductName");
        }

        public static string GetProductVersion(string fullPathtoMSi)
        {
            return GetPropertyFromMSI(fullPathtoMSi, "ProductVersion");
        }

        /// <summary>
        /// Sample for ProductName
        /// </summary>
        public static string GetPropertyFromMSI(string fullPathtoMSi, string propertyName)
        {
            // Returned when the Property table has no row for the name, so callers get "." rather
            // than null.
            string output = ".";
            try
            {
                using (Database db = new Database(fullPathtoMSi, DatabaseOpenMode.ReadOnly))
                {
                    // The single ? is bound to propertyName by the Record passed to Execute.
                    string sql = "SELECT Value FROM Property WHERE Property=?";
                    var view = db.OpenView(sql);
                    view.Execute(new Record(propertyName));
                    // Only the first row is read; Property is the key column of that table, so at
                    // most one row matches.
                    var rec = view.Fetch();
                    if (rec != null)
                    {
                        output = rec.GetString(1);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing or non-MSI file, is rethrown with the property
                // and path in the message and the original error as the inner exception.
                throw new InvalidOperationException($"{propertyName} of {fullPathtoMSi} could not be read: {ex.Message}", ex);
            }

            return output;
        }

        /// <summary>
        /// Searches for configurations for download of MSI and
        /// Installs apps using install config, which are searched by file name set.
        /// </summary>
        public static void InstallAppsFromMsiFileName(Session session, string msiName)
        {
            try
            {

                if (!string.IsNullOrWhiteSpace(msiName))
                {
                    // The file name without its extension is split on underscores and must have at
                    // least four parts. Each part, including the first, is tried as an app store
                    // key, so "Setup_A_B_C.msi" queries Setup, A, B and C.
                    var partAllSplit = Path.GetFileNameWithoutExtension(msiName).Split('_');
                    if (partAllSplit.Length >= 4)
                    {
                        // Stores the session for the download and install steps, which read
                        // _session rather than taking it as a parameter.
                        _session = session;
                        string thisRevit = AppInstallConstants.CurrentRevitVersion;
                        AvailableApps shownApps = new AvailableApps() { RevitVersion = thisRevit };
                        foreach (var selectorName in partAllSplit)
                        {
                            AvailableApps apps = AppStoreSource.GetAvailableAppsMerged(thisRevit, selectorName, session);
                            if (apps != null && !CollectionUtils.IsNullOrEmptyIList(apps.Apps))
                            {
                                // A key's apps are taken only if every one of them has an
                                // installer URL; a single missing URL drops the whole set for that
                                // key.
                                if (apps.Apps.All(x => !string.IsNullOrWhiteSpace(x.InstallerUrl)))
                                {
                                    session.Log(string.Format("TOOlS4BIM DOCK : Install key :{0} found", selectorName));
                                    foreach (AppDescription appDescription in apps.Apps)
                                    {
                                        // Keeps the first app seen for a GUID or short name, so
                                        // several keys listing the same app do not download it
                                        // twice.
                                        if (!shownApps.Apps.Any(x => x.AppGUID == appDescription.AppGUID || x.AppShortName == appDescription.AppShortName))
                                        {
                                            shownApps.Apps.Add(appDescription);
                                        }
                                    }
                                }
                            }
                        }

                        if (!CollectionUtils.IsNullOrEmptyIList(shownApps.Apps) && shownApps.Apps.All(x => !string.IsNullOrWhiteSpace(x.InstallerUrl)))
                        {
                            session.Log("TOOlS4BIM DOCK : Apps download start");
                            DownloadAndInstallApps(shownApps.Apps, session);
                        }
                        else
                        {
                            session.Log("TOOlS4BIM DOCK : No apps were found");
                        }
                    }
                    else
                    {
                        session.Log("TOOlS4BIM DOCK : No key found in installer name");
                    }
                }
            }
            catch (Exception ex)
            {
                session?.Log("ERROR : Installing additional apps error message:\n{0}.\nStack trace:\n{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Downloads the apps, turns each one whose file is present into an App shown in the
        /// favorite tools tab but not the ribbon, and installs them with InstallApps. Status
        /// messages and the install use _session, while logging uses the session argument.
        /// </summary>
        public static void DownloadAndInstallApps(List<AppDescription> apps, Session session)
        {
            List<AppDescription> downloadedJsonApps = DownloadApps(session, apps);

            List<App> appsMsiFiles = new List<App>();

            foreach (var app in downloadedJsonApps)
            {
                // Apps whose download left no file are dropped here.
                if (File.Exists(app.InstallTempFilePath))
                {
                    App newApp = new App();
                    newApp.FinalLocation = app.InstallTempFilePath;
                    newApp.File = Path.GetFileName(app.InstallTempFilePath);
                    newApp.IncludeInFavoriteToolsTab = true;
                    newApp.IncludeInRibbonMenu = false;
                    newApp.Name = app.AppName;
                    newApp.Url = app.InstallerUrl;
                    appsMsiFiles.Add(newApp);
                }
            }


            if (!CollectionUtils.IsNullOrEmptyIList(appsMsiFiles))
            {
                session.Log("TOOlS4BIM DOCK : Apps installation begins");
                StatusMessage(_session, "Installing...", InstallMessage.ActionStart);
                InstallApps(SettingsModel.InstallAppsInProgramData, appsMsiFiles, new RegisterAppToRegistryController(), _session);
            }
        }

        /// <summary>
        /// Removes null entries and those without an installer URL from the caller's list, then
        /// downloads the rest one by one into a new temporary folder. Returns only apps whose file
        /// exists afterwards; every failure path returns an empty list, never null.
        /// </summary>
        public static List<AppDescription> DownloadApps(Session session, List<AppDescription> apps)
        {
            if (!CollectionUtils.IsNullOrEmptyIList(apps))
            {
                apps.RemoveAll(x => x == null || string.IsNullOrWhiteSpace(x.InstallerUrl));

                if (!CollectionUtils.IsNullOrEmptyIList(apps))
                {
                    string tempFolder = InputOutputUtils.GetTemporaryPath();
                    try
                    {
                        Directory.CreateDirectory(tempFolder);

                        if (Directory.Exists(tempFolder))
                        {
                            List<AppDescription> downloadedApps = new List<AppDescription>();
                            foreach (var app in apps)
                            {
                                // A failed download is logged and skipped so the remaining apps
                                // are still tried.
                                try
                                {
                                    session.Log($"TOOlS4BIM DOCK : Downloading app {app.AppName}");
                                    AppDescription downloadedApp = DownloadAppSync(app, tempFolder);
                                    // DownloadAppSync sets InstallTempFilePath before the transfer
                                    // ends, so the file's existence is what shows the download
                                    // worked.
                                    if (!string.IsNullOrWhiteSpace(downloadedApp.InstallTempFilePath) && InputOutputUtils.FileExists(downloadedApp.InstallTempFilePath))
                                    {
                                        StatusMessage(_session, $"{app.AppName} downloaded successfully");
                                        session.Log($"TOOlS4BIM DOCK : App downloaded successfully {app.AppName}");
                                        downloadedApps.Add(downloadedApp);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    session?.Log($"ERROR TOOlS4BIM DOCK : App {app.AppName} download error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                                }
                            }

                            if (!CollectionUtils.IsNullOrEmptyIList(downloadedApps))
                            {
                                return downloadedApps;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        session?.Log($"ERROR TOOlS4BIM DOCK : Apps download error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
                    }
                }
            }
            return new List<AppDescription>();
        }


        public static AppDescription DownloadAppSync(AppDescription app, string tempFolder)
        {
            ResetProgressBar(_session, 100);
            _progress = 0;
            _downloadedApp = "";
            string url = app.InstallerUrl;
            string fileName = Path.GetFileName(url);
            string filePath = Path.Combine(tempFolder, fileName);

            // An existing file of the same name is deleted so an old copy is not taken for the new
            // download; the else branch is reached only if the deletion leaves the file in place.
            if (InputOutputUtils.FileExists(filePath))
            {
                InputOutputUtils.DeleteFile(filePath);
            }

            if (!InputOutputUtils.FileExists(filePath))
            {
                using (var wc = new WebClient())
                {
                    try
                    {
                        // GetProxy returns the URL itself when no proxy applies, so a different
                        // result means the system proxy is used, with the current user's
                        // credentials. Any error here is ignored and the client keeps its default
                        // proxy.
                        if (AppStoreSource.UseDefaultProxy && !Uri.Equals(WebRequest.DefaultWebProxy.GetProxy(new Uri(url)), new Uri(url)))
                        {
                            WebProxy wp = new WebProxy(WebRequest.DefaultWebProxy.GetProxy(new Uri(url)), false);
                            wp.Credentials = CredentialCache.DefaultNetworkCredentials;
                            wc.Proxy = wp;
                        }
                    }
                    catch
                    {
                    }

                    _downloadedApp = $"Downloading {app.AppName}";
                    StatusMessage(_session, _downloadedApp);
                    wc.DownloadProgressChanged += HandleDownloadProgress;
                    wc.DownloadFileCompleted += HandleDownloadComplete;

                    // The lock is taken before the download starts, and Monitor.Wait releases it
                    // while blocking, so HandleDownloadComplete cannot pulse before this thread is
                    // waiting. The object goes along as the download's user state, which is how
                    // the handler finds it.
                    var syncObject = new Object();
                    // Set before the transfer, so it is filled in even if the download fails;
                    // callers check that the file exists.
                    app.InstallTempFilePath = filePath;
                    lock (syncObject)
                    {
                        wc.DownloadFileAsync(new Uri(url), filePath, syncObject);
                        Monitor.Wait(syncObject);
                    }
                }
            }
            else
            {
                app.InstallTempFilePath = filePath;
            }

            return app;
        }

        /// <summary>
        /// Wakes the thread waiting in DownloadAppSync on the user state object. WebClient raises
        /// the completed event on failure and cancellation too, so the wait ends whether or not the
        /// file arrived.
        /// </summary>
        public static void HandleDownloadComplete(Object sender, AsyncCompletedEventArgs args)
        {
            lock (args.UserState)
            {
                Monitor.Pulse(args.UserState);
            }
        }

        /// <summary>
        /// Adds only the growth since the last report to the progress bar, so the 100-tick bar
        /// follows the percentage: going from 30% to 45% adds 15 ticks and shows "Downloading
        /// Tool... 45%". Reports no higher than the last one are ignored, and any exception is
        /// swallowed so the download goes on.
        /// </summary>
        public static void HandleDownloadProgress(object sender, DownloadProgressChangedEventArgs args)
        {
            try
            {
                if (_progress - args.ProgressPercentage < 0)
                {
                    int step = args.ProgressPercentage - _progress;
                    _progress = args.ProgressPercentage;
                    StatusMessage(_session, $"{_downloadedApp}... {args.ProgressPercentage}%");
                    IncrementProgressBar(_session, step);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Blocking variant of DownloadAppSync that uses DownloadFile, without the progress bar
        /// reset or the shared progress state. It sets InstallTempFilePath only when a file exists
        /// at filePath afterwards.
        /// </summary>
        public static AppDescription DownloadAppSync1(AppDescription app, string tempFolder)
        {
            using (var wc = new WebClient())
            {
                string url = app.InstallerUrl;
                string fileName = Path.GetFileName(url);
                string filePath = Path.Combine(tempFolder, fileName);

                if (InputOutputUtils.FileExists(filePath))
                {
                    InputOutputUtils.DeleteFile(filePath);
                }
                if (!InputOutputUtils.FileExists(filePath))
                {
                    try
                    {
                        if (AppStoreSource.UseDefaultProxy && !Uri.Equals(WebRequest.DefaultWebProxy.GetProxy(new Uri(url)), new Uri(url)))
                        {
                            WebProxy wp = new WebProxy(WebRequest.DefaultWebProxy.GetProxy(new Uri(url)), false);
                            wp.Credentials = CredentialCache.DefaultNetworkCredentials;
                            wc.Proxy = wp;
                        }
                    }
                    catch
                    {
                    }

                    StatusMessage(_session, $"Downloading {app.AppName}");
                    wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChangedTask);
                    wc.DownloadFile(new Uri(url), tempFolder + fileName);

                    if (InputOutputUtils.FileExists(filePath))
                    {
                        app.InstallTempFilePath = filePath;
                    }
                }
                else
                {
                    app.InstallTempFilePath = filePath;
                }
            }

            return app;
        }


        /// <summary>
        /// Attached as the progress handler by DownloadAppSync1; its body is empty, so that variant
        /// reports no download progress.
        /// </summary>
        public static void wc_DownloadProgressChangedTask(object sender, DownloadProgressChangedEventArgs e)
        {
        }

        /// <summary>
        /// Shows status as the current action in the installer's progress dialog: field 1 is the
        /// action name, field 2 its description and field 3 the template. The session must not be
        /// null, since Message is called on it directly.
        /// </summary>
        public static void StatusMessage(Session session, string status, InstallMessage installMessageEnum = InstallMessage.ActionStart)
        {
            //display the current action in the progress dialog
            Record record = new Record(3);
            record[1] = "App download status";
            record[2] = status;
            record[3] = "Incrementing";
            session.Message(installMessageEnum, record);
        }

        /// <summary>
        /// A Progress message with 0 in field 1 resets the bar to totalStatements ticks; callers
        /// then add ticks with IncrementProgressBar until that total is reached.
        /// </summary>
        public static void ResetProgressBar(Session session, int totalStatements)
        {
            // reset the Progress bar
            Record record = new Record(3);
            record[1] = 0;                      // reset
            record[2] = totalStatements;        // total number of steps     
            record[3] = 0;                      // regular progress bar (no fancy ETC calculations)
            session.Message(InstallMessage.Progress, record);
        }

        /// <summary>
        /// Increments the progress bar on the custom action dialog UI
        /// </summary>
        public static void IncrementProgressBar(Session session, int progressPercentage)
        {
            //increment the progress bar on the UI dialog
            Record record = new Record(3);
            // A value of 2 in field 1 moves the bar forward by progressPercentage ticks. Callers
            // pass 1 per package or the download's percent growth, to match the totals they set in
            // ResetProgressBar.
            record[1] = 2;                  // increment
            record[2] = progressPercentage;
            record[3] = 0;                  // regular progress bar (no fancy ETC calculations)
            session.Message(InstallMessage.Progress, record);
        }
    }
}
