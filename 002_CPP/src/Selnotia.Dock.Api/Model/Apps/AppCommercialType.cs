/*
 * Marks an app as commercial or free in the app models.
 */
namespace Selnotia.Dock.Api.Model.Apps
{
    public enum AppCommercialType
    {
        Commercial,
        Free
    }
}
