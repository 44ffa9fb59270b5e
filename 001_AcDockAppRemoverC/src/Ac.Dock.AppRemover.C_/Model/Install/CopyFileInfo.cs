/*
 * Holds the source and target root folders, subfolders and file name that describe one file copy.
 */
namespace Ac.Dock.AppRemover.Model.Install
{
  public class CopyFileInfo
  {
    public string SourceRootFolder;
    public string SourceFolder;
    public string TargetRootFolder;
    public string TargetFolder;
    public string FileName;

    /// <summary>
    /// The constructor stores each argument unchanged, with no path joining or checks, so nulls
    /// pass through.
    /// </summary>
    public CopyFileInfo(string sourceRootFolder, string sourceFolder, string targetRoofFolder, string targetFolder, string fileName)
    {
      SourceRootFolder = sourceRootFolder;
      SourceFolder = sourceFolder;
      TargetRootFolder = targetRoofFolder;
      TargetFolder = targetFolder;
      FileName = fileName;
    }
  }
}
