using System.Xml.Serialization;

namespace Selnotia.Dock.Api.Model.Apps
{
    /// <summary>
    /// An app as the app store describes it
    /// </summary>
    public class AppDescription
    {
        #region Properties

        public string AppGUID { get; set; }

        public string AppShortName { get; set; }

        public string AppName { get; set; }

        public bool OnlyCommercial { get; set; }

        public AppCommercialType AppCommerceType { get; set; }

        public string InstallerUrl { get; set; }

        /// <summary>
        /// Where the installer was downloaded to
        /// </summary>
        [XmlIgnore]
        public string InstallTempFilePath { get; set; }

        #endregion
    }
}
