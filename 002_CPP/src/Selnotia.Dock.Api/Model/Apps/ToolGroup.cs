/*
 * Tool group of an installed app; its only value, Unknown, is also the default.
 */
namespace Selnotia.Dock.Api.Model.Apps
{
    public enum ToolGroup
    {
        Unknown
    }
}
