/*
 * Holds one Revit version's app list as XML-serializable data, with linear lookups that return the
 * first matching app or null.
 */
using Selnotia.Dock.Api.Model.Apps;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Selnotia.MsiAppInstaller.Models
{
    public class AvailableApps
    {
        public AvailableApps() { }

        public List<AppDescription> Apps { get; set; } = new List<AppDescription>();

        [XmlAttribute]
        public string RevitVersion { get; set; }

        /// <summary>
        /// Uses case-sensitive string equality, so the same GUID written with different letter case
        /// or with braces does not match.
        /// </summary>
        public AppDescription FindApp(string appGuid)
        {
            foreach (AppDescription app in this.Apps)
            {
                if (app.AppGUID == appGuid)
                {
                    return app;
                }
            }
            return null;
        }

        /// <summary>
        /// Matches featureName against AppShortName, not against AppName.
        /// </summary>
        public AppDescription FindAppByFeatureName(string featureName)
        {
            foreach (AppDescription app in this.Apps)
            {
                if (app.AppShortName == featureName)
                {
                    return app;
                }
            }
            return null;
        }
    }
}
