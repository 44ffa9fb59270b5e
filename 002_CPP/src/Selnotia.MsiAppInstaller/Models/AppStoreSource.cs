/*
 * Fetches app catalogs as XML from two remote sources, deserializes them into AppStoreSource
 * objects and merges per-app fields between two lists for one Revit version.
 * GetAvailableAppsMerged uses the keyed server list as the base and copies GUID and commerce
 * fields from the static catalog, matched by AppShortName. The one-argument GetAvailableApps does
 * the reverse: the static catalog is the base, and non-blank InstallerUrl values are copied in
 * from the server list. Fetch failures are caught and become null results, so callers must check
 * for null. The shared UseDefaultProxy flag is passed by ref to the XML reader helper and is also
 * read by the GET helper.
 */
using Selnotia.Dock.Api.Model.Apps;
using Selnotia.Utilities;
using Microsoft.Deployment.WindowsInstaller;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using System.Xml.Serialization;

namespace Selnotia.MsiAppInstaller.Models
{
    public class AppStoreSource
    {
        /// <summary>
        /// Shared by every fetch in this class. It is passed by ref to CreateXmlReader, so that
        /// helper is able to change it for all later requests.
        /// </summary>
        public static bool UseDefaultProxy = true;

        /// <summary>
        /// Returns null only when the keyed server lookup yields nothing. If the static catalog
        /// fails to load or lacks this version, the server list is still returned, unmerged, and a
        /// log line is written. The static catalog is fetched only after a server hit.
        /// </summary>
        public static AvailableApps GetAvailableAppsMerged(string revitVersion, string key, Session session)
        {
            AvailableApps serverApps = GetAvailableApps(revitVersion, key, session);
            if (serverApps != null)
            {
                AppStoreSource appStoreSourceFromFtp = AppStoreSource.GetAppSourceFromFtp();
                string nullOrNotNull = appStoreSourceFromFtp == null ? "is null" : "is not null";
                session?.Log(string.Format("TOOlS4BIM DOCK : apps source from ftp is {0}", nullOrNotNull));

                AvailableApps ftpApps = appStoreSourceFromFtp == null ?
                     null : appStoreSourceFromFtp.AppsForRevit.Find((AvailableApps x) => x.RevitVersion == revitVersion);
                if (ftpApps != null)
                {
                    AppStoreSource.UpdateFromServerByFtp(serverApps, ftpApps);
                }
                else
                {
                    session?.Log("TOOlS4BIM DOCK : ftp apps not founds");
                }
            }
            return serverApps;
        }

        /// <summary>
        /// Mutates serverApps in place, matching on AppShortName; with duplicate short names in
        /// ftpApps, the first one wins. Server apps with no match keep their own values. An
        /// exception, such as a null Apps list, ends the loop silently, and apps handled before it
        /// stay updated.
        /// </summary>
        public static void UpdateFromServerByFtp(AvailableApps serverApps, AvailableApps ftpApps)
        {
            try
            {
                foreach (var app in serverApps.Apps)
                {
                    AppDescription appFromFtp = ftpApps.Apps.FirstOrDefault(x => x.AppShortName == app.AppShortName);
                    if (appFromFtp != null)
                    {
                        app.AppGUID = appFromFtp.AppGUID;
                        app.OnlyCommercial = appFromFtp.OnlyCommercial;
                        app.AppCommerceType = appFromFtp.AppCommerceType;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Builds the request address from revitVersion and key, loads the response into an
        /// XmlDocument, then deserializes its OuterXml text. Any error is logged with its stack
        /// trace, and null is returned.
        /// </summary>
        public static AvailableApps GetAvailableApps(string revitVersion, string key, Session session)
        {
            AppStoreSource source = null;
            string url = string.Format("https://api.appstore.example/v1/products/dock/autoinstall/{0}/{1}", revitVersion, key);
            try
            {
                session?.Log(string.Format("TOOlS4BIM DOCK : app search url {0}", url));

                XmlDocument result = new XmlDocument();
                using (XmlReader reader = XmlSerializerUtils.CreateXmlReader(url, ref UseDefaultProxy))
                {
                    result.Load(reader);
                }

                source = XmlSerializerUtils.DeserializeXml(result.OuterXml, typeof(AppStoreSource)) as AppStoreSource;
            }
            catch (Exception ex)
            {
                session?.Log($"ERROR TOOlS4BIM DOCK : App search error message:\n{ex.Message}.\nStack trace:\n{ex.StackTrace}");
            }

            // Yields null when the download or deserialization failed, when the cast did not
            // match, or when no entry carries this version.
            return source?.AppsForRevit.Find((AvailableApps x) => x.RevitVersion == revitVersion);
        }

        /// <summary>
        /// Both sources must load, and both must list revitVersion; a miss at any step returns
        /// null. The returned object is the static catalog's list after UpdateFromServer has
        /// mutated it.
        /// </summary>
        public static AvailableApps GetAvailableApps(string revitVersion)
        {
            AppStoreSource appSourceFtp = GetAppSourceFromFtp();

            if (appSourceFtp != null)
            {
                AppStoreSource appSourceServer = GetAppSourceFromServer();
                if (appSourceServer != null)
                {
                    AvailableApps appsForRevitVersion = appSourceFtp.AppsForRevit.Find((AvailableApps x) => x.RevitVersion == revitVersion);

                    if (appsForRevitVersion != null)
                    {
                        AvailableApps appsForrevitVersionServer = appSourceServer.AppsForRevit.Find((AvailableApps x) => x.RevitVersion == revitVersion);
                        if (appsForrevitVersionServer != null)
                        {
                            UpdateFromServer(appsForRevitVersion, appsForrevitVersionServer);

                            return appsForRevitVersion;
                        }
                    }

                }
            }
            return null;
        }

        /// <summary>
        /// These lists start empty, so the Find calls above do not hit null when the XML omits
        /// these elements.
        /// </summary>
        public List<Dock> Docks { get; set; } = new List<Dock>();

        public List<AvailableApps> AppsForRevit { get; set; } = new List<AvailableApps>();

        /// <summary>
        /// Same load-then-deserialize path as the keyed fetch, but without logging: any failure
        /// returns null.
        /// </summary>
        public static AppStoreSource GetAppSourceFromFtp()
        {
            AppStoreSource source = null;
            string storeUrlRp = "https://appstore.example/2014/t4rAppSourceNewDock.xml";
            try
            {
                XmlDocument result = new XmlDocument();
                using (XmlReader reader = XmlSerializerUtils.CreateXmlReader(storeUrlRp, ref UseDefaultProxy))
                {
                    result.Load(reader);
                }
                source = XmlSerializerUtils.DeserializeXml(result.OuterXml, typeof(AppStoreSource)) as AppStoreSource;
            }
            catch { }
            return source;
        }


        /// <summary>
        /// Reads the whole response body as text. A blank body leaves source null. GetResponse
        /// throws WebException for error statuses, and the empty catch turns that into null.
        /// </summary>
        public static AppStoreSource GetAppSourceFromServer()
        {
            AppStoreSource source = null;
            string storeUrl = "https://api.appstore.example/v1/products/dock/list";
            try
            {
                HttpWebResponse response = PostRequestAndGetResponse(storeUrl);
                string resultData = string.Empty;

                if (response != null)
                    using (response)
                    {
                        Stream dataStream = response.GetResponseStream();
                        StreamReader reader = new StreamReader(dataStream);
                        resultData = reader.ReadToEnd();
                        reader.Close();
                        dataStream.Close();
                    }

                if (!string.IsNullOrWhiteSpace(resultData))
                {
                    source = XmlSerializerUtils.DeserializeXml(resultData, typeof(AppStoreSource)) as AppStoreSource;
                }
            }

            catch { }
            return source;
        }

        /// <summary>
        /// Copies only InstallerUrl, and only when the server value is non-blank, so a blank server
        /// URL never erases the static one. Apps without a server match are left unchanged.
        /// </summary>
        public static void UpdateFromServer(AvailableApps appsForRevitVersion, AvailableApps appsForrevitVersionServer)
        {
            try
            {
                foreach (var app in appsForRevitVersion.Apps)
                {
                    AppDescription appFromServer = appsForrevitVersionServer.Apps.FirstOrDefault(x => x.AppShortName == app.AppShortName);
                    if (appFromServer != null && !string.IsNullOrWhiteSpace(appFromServer.InstallerUrl))
                    {
                        app.InstallerUrl = appFromServer.InstallerUrl;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Sends a GET with keep-alive off, HTTP/1.0 and a limit of one connection per service
        /// point.
        /// </summary>
        private static HttpWebResponse PostRequestAndGetResponse(string storeUrl)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(storeUrl);
            try
            {
                // GetProxy returns the destination URI itself when the request bypasses the proxy.
                // An explicit proxy with the default network credentials is set only when the two
                // differ. Errors during proxy detection are ignored, and the request goes out with
                // its default proxy settings.
                if (UseDefaultProxy && !object.Equals(WebRequest.DefaultWebProxy.GetProxy(new Uri(storeUrl)), new Uri(storeUrl)))
                {
                    WebProxy proxy = new WebProxy(WebRequest.DefaultWebProxy.GetProxy(new Uri(storeUrl)), false);
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    request.Proxy = proxy;
                }
            }
            catch { }

            request.KeepAlive = false;
            request.ProtocolVersion = HttpVersion.Version10;
            request.ServicePoint.ConnectionLimit = 1;
            request.Method = "GET";
            // Error statuses surface here as WebException and propagate to
            // GetAppSourceFromServer's catch.
            return (HttpWebResponse)request.GetResponse();
        }
    }

    /// <summary>
    /// XML-mapped record: RevitVersion and AppGUID are read from attributes, the rest from child
    /// elements. XmlSerializer needs the public parameterless constructor.
    /// </summary>
    public class Dock
    {
        public Dock() { }

        [XmlAttribute]
        public string RevitVersion { get; set; }

        [XmlAttribute]
        public string AppGUID { get; set; }

        public string Version { get; set; }
        public string Status { get; set; }
        public string InstallerUrl { get; set; }
        public string Description { get; set; }

    }

}
