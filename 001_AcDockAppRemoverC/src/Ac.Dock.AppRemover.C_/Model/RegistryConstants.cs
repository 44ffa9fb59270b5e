/*
 * Builds a backslash-separated registry subkey path from fixed name parts.
 */
namespace Ac.Dock.AppRemover.Model
{
  public static class RegistyConstants
  {
    public static string CurrentRevitVersion = "2018";
    public static string Software = "SOFTWARE";
    public static string Owner = "Ixvira";
    public static string LauncherName = "SmartRevit";
    public static string Apps = "Apps";

    /// <summary>
    /// Static initializers run in textual order, so the parts above are set first; the path is
    /// fixed then and doesn't follow later changes to those public fields.
    /// </summary>
    public static string PathToKeys = Software + "\\" + Owner + "\\" + LauncherName + "\\" + Apps + "\\" + CurrentRevitVersion;
  }
}
