namespace Selnotia.MsiAppInstaller.Models
{
    /// <summary>
    /// An app to install, as an install configuration file lists it
    /// </summary>
    public class App
    {
        #region Properties

        /// <summary>
        /// FinalLocation below stays null unless DockAppOpt finds the file, either as given or
        /// relative to the configuration directory.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The MSI file, absolute or relative to the configuration file
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// The MSI file found
        /// </summary>
        public string FinalLocation { get; set; }

        public string Url { get; set; }

        public bool IncludeInFavoriteToolsTab { get; set; }

        public bool IncludeInRibbonMenu { get; set; }

        #endregion
    }
}
