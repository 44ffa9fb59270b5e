using Selnotia.Dock.Api.Model.Apps;

namespace Selnotia.Dock.Api.Interfaces
{
    /// <summary>
    /// Registers an installed app for the Dock
    /// </summary>
    public interface IRegisterApp
    {
        /// <summary>
        /// Takes one app per call.
        /// </summary>
        void RegisterApp(SmartRevitAppBase app);
    }
}
