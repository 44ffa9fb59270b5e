/*
 * Holds an installed app's description as settable properties with no logic: its identity and
 * versions, status, commercial type, where its config, assembly, class and icon are, and whether
 * it shows in the app window and RevitRibbon.
 */
namespace Selnotia.Dock.Api.Model.Apps
{
    /// <summary>
    /// An installed app, as the Dock registers it
    /// </summary>
    public class SmartRevitAppBase
    {
        #region Properties

        public string AppGUID { get; set; }

        public string AppName { get; set; }

        public string Version { get; set; }

        public string RevitVersion { get; set; }

        public string Status { get; set; }

        /// <summary>
        /// When unset, this defaults to Commercial, the enum's first value.
        /// </summary>
        public AppCommercialType AppCommerceType { get; set; }

        public ToolGroup ToolGroup { get; set; }

        public string Groups { get; set; }

        public string AppConfigLocation { get; set; }

        public string AssemblyLocation { get; set; }

        public string AssemblyName { get; set; }

        public string ClassName { get; set; }

        public string IconLocation { get; set; }

        public string RevitRibbon { get; set; }

        public string HelpUrl { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Both visibility flags start false unless they are set.
        /// </summary>
        public bool IsVisibleInAppWindow { get; set; }

        public bool IsVisibleInRevitRibbon { get; set; }

        #endregion
    }
}
