/*
 * Update policy choices, each tagged with a localization key and default caption; the names are
 * what the registry "UpdateSettings" value stores.
 */
using Ac.Dock.AppRemover.Model;

namespace Selnotia.MsiAppInstaller
{
    public enum UpdateAction
    {
        [Localized("globalCaptionAllowUpdate", "Check for updates but let me choose whether to download and install them")]
        Allow = 0,
        [Localized("globalCaptionDisallowUpdate", "Never check for updates")]
        Disallow = 1,      
        [Localized("globalCaptionAutoUpdate", "Install updates automatically")]
        Auto = 2
    }
}
