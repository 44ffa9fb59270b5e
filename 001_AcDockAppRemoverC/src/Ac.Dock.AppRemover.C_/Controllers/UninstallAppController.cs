/*
 * Removes what an earlier install recorded in an InstallInfo, logging each step to CommonMemLog.
 * It deletes the copied files first, then any recorded root folders that are left empty, then
 * registry keys. A controller gets its InstallInfo in one of two ways: it is passed in directly,
 * or it is found by searching up from one folder and then down through another. With no info
 * found, UninstallApp does nothing. The folder and registry steps report failure through an
 * InstallResult and ErrorMessage, and they stop at their first failure unless errors are ignored.
 * The static GetOlderVersionFoldersAndRemove works apart from Info and prunes version folders
 * other than the current one.
 */
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Model.Install;
using Ac.Dock.AppRemover.Utils;
using Ac.Logging;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;

namespace Ac.Dock.AppRemover.Controllers

{
  public class UninstallAppController
  {
    /// <summary>
    /// Null when neither lookup in the path constructor found a readable info file, which makes
    /// UninstallApp do nothing.
    /// </summary>
    public InstallInfo Info;
    /// <summary>
    /// Set only on a failure and never reset on success, so it can still hold a message from an
    /// earlier call.
    /// </summary>
    public string ErrorMessage;

    /// <summary>
    /// consturctor
    /// </summary>
    public UninstallAppController()
    {
    }

    /// <summary>
    /// consturctor
    /// </summary>
    public UninstallAppController(string pathToUninstallInfo, string installedAppVersionFolder)
    {
      // Looks in pathToUninstallInfo and then in up to seven of its parent folders.
      Info = InstallInfo.Load(pathToUninstallInfo, true, out _);
      if (Info == null && !string.IsNullOrWhiteSpace(installedAppVersionFolder))
      {
        // As a fallback, searches the whole tree below installedAppVersionFolder and prefers the
        // info file with the shortest path.
        Info = InstallInfo.LookupForInfo(installedAppVersionFolder);
      }
    }

    /// <summary>
    /// consturctor
    /// </summary>
    public UninstallAppController(InstallInfo installInfo)
    {
      Info = installInfo;
    }

    /// <summary>
    /// delete all associated Rootfolder , registry keys and install info file
    /// </summary>
    public void UninstallApp(List<string> foldersToDelete, bool localMachineMode)
    {
      if (Info != null)
      {
        // Errors are never ignored here, so each step stops at its first failure. The step results
        // are not checked, so a failure shows only in ErrorMessage and the log, and the registry
        // step still runs.
        bool ignoreErrors = false;
        // Files go first so that the folders they were in can be empty by the time
        // DeleteUsedRootFolders checks them.
        DeleteCopiedFiles();
        DeleteUsedRootFolders(ignoreErrors);
        DeleteRegistryInformation(ignoreErrors, localMachineMode, Info.AddedRegistryKeys, Info.UsedRootRegistryKeys);
        CommonMemLog.WriteLine(".UnInstall() completing.");
      }
    }

    /// <summary>
    /// Delete files from CopiedFiles
    /// </summary>
    private void DeleteCopiedFiles()
    {
      // Each path is tried on its own. A missing file is skipped, and a failed delete is logged
      // but neither stops the loop nor sets ErrorMessage.
      foreach (string filePath in Info.CopiedFiles)
      {
        try
        {
          if (File.Exists(filePath))
          {
            File.Delete(filePath);
            CommonMemLog.WriteLine(".DeleteCopiedFiles() deleted file '" + filePath + "'.");
          }
        }
        catch (Exception ex)
        {
          CommonMemLog.WriteLine(".DeleteCopiedFiles() failed to delete file '" + filePath + "'.");
          CommonMemLog.WriteLine(".DeleteCopiedFiles() exception " + ex.ToString() + ".");
        }
      }
    }

    /// <summary>
    /// Returns the first result that is not Completed, which leaves any later roots untouched.
    /// </summary>
    private InstallResult DeleteUsedRootFolders(bool ignoreErrors)
    {
      CommonMemLog.WriteLine(".DeleteUsedRootFolders('" + ignoreErrors.ToString() + "').");

      foreach (string path in Info.UsedRootFolders)
      {
        InstallResult _result = DeleteEmptyFolders(path, ignoreErrors);
        if (_result != InstallResult.Completed)
        { return _result; }
      }

      return InstallResult.Completed;
    }


    /// <summary>
    /// Delete empty folders recursive downwards
    /// </summary>
    private InstallResult DeleteEmptyFolders(string path, bool ignoreErrors)
    {
      CommonMemLog.WriteLine(".DeleteEmptyFolders('" + path + "','" + ignoreErrors.ToString() + "').");

      // Delete all subfolders if there are any
      try
      {
        if (Directory.Exists(path))
        {
          // Works depth-first, so children are pruned before their parent is checked. Example:
          // with root\a\b empty and root\c holding one file, b and then a are deleted, while c and
          // root stay.
          foreach (string subDir in Directory.GetDirectories(path))
          {
            InstallResult _result = DeleteEmptyFolders(subDir, ignoreErrors);
            if (_result != InstallResult.Completed)
            { return _result; }
          }
        }
      }
      catch (Exception ex)
      {
        // This error is not logged. When ignoreErrors is set, the method falls through to the
        // emptiness check for this folder.
        if (!ignoreErrors)
        {
          ErrorMessage = string.Format("Error deleting file - {0} . Error message - {1}", path, ex.Message);
          return InstallResult.Failed;
        }
      }

      // The check comes after the recursion so that children just deleted no longer count. A
      // single remaining file of any origin keeps this folder and every folder above it.
      try
      {
        // Delete folder if it is empty
        if (Directory.Exists(path) && Directory.GetFiles(path).Length == 0 && Directory.GetDirectories(path).Length == 0)
        {
          // The delete is non-recursive, so a file that appears after the check makes it throw
          // rather than remove content.
          Directory.Delete(path, false);
          CommonMemLog.WriteLine(".DeleteEmptyFolders() deleted folder '" + path + "'.");
        }
      }
      catch (Exception ex)
      {
        CommonMemLog.WriteLine(".DeleteEmptyFolders() failed to delete folder '" + path + "'.");
        CommonMemLog.WriteLine(".DeleteEmptyFolders() exception " + ex.ToString() + ".");
        if (!ignoreErrors)
        {
          ErrorMessage = string.Format("Error deleting file - {0} . Error message - {1}", path, ex.Message);
          return InstallResult.Failed;
        }
      }

      return InstallResult.Completed;
    }

    /// <summary>
    /// Delete the registry keys added by the installer and the empty root keys left behind
    /// </summary>
    public InstallResult DeleteRegistryInformation(bool ignoreErrors, bool localMachineMode, List<string> deleteKeys, List<string> usedRootRegistryKeys)
    {
      // Works in the 64-bit view of HKLM or HKCU, as chosen by localMachineMode. Missing keys are
      // skipped. When ignoreErrors is set, a failed delete is passed over without logging;
      // otherwise it is logged and the method returns Failed.
      CommonMemLog.WriteLine(".DeleteRegistryInformation('" + ignoreErrors.ToString() + "').");

      // Retrieve the required user/machine root registry key
      RegistryKey _key = RegistryUtils.GetBaseRegisterKey(localMachineMode ? RegistryHive.LocalMachine : RegistryHive.CurrentUser);

      // Delete keys used by the addin added by the installer
      if (deleteKeys != null && deleteKeys.Count > 0)
      {
        foreach (string regSubKey in deleteKeys)
        {
          // Each entry is relative to RegistyConstants.PathToKeys. The key is opened only to test
          // that it exists, and then its whole subtree is deleted from the hive root.
          string regKey = RegistyConstants.PathToKeys + "\\" + regSubKey;
          try
          {
            using (RegistryKey _openedKey = _key.OpenSubKey(regKey))
            if (_openedKey != null)
            {
              _key.DeleteSubKeyTree(regKey);
              CommonMemLog.WriteLine(".DeleteRegistryInformation() deleted key '" + regKey + "'.");
            }
          }
          catch (Exception ex)
          {
            if (!ignoreErrors)
            {
              CommonMemLog.WriteLine(".DeleteRegistryInformation() failed to delete registry key '" + regKey + "'.");
              CommonMemLog.WriteLine(".DeleteRegistryInformation() exception " + ex.ToString() + ".");
              ErrorMessage = string.Format("Error deleting registry key - {0} . Error message - {1}", regKey, ex.Message);
              return InstallResult.Failed;
            }
          }
        }
      }

      // Check if there are empty rootkeys left behind
      if (usedRootRegistryKeys != null && usedRootRegistryKeys.Count > 0)
      {
        // Each pass builds the path one element at a time and deletes the first existing level
        // that has no subkeys; values do not count. If that key is then gone, rootSubKey is reset
        // to empty and the walk starts again from the top. Example with A, B, C where only C is
        // empty: passes delete A\B\C, then A\B, then A. The fourth pass finds nothing and ends
        // with rootSubKey = A\B\C.
        string rootSubKey = "";
        while (string.IsNullOrEmpty(rootSubKey))
        {
          foreach (string rootKey in usedRootRegistryKeys)
          {
            rootSubKey = Path.Combine(rootSubKey, rootKey);
            using (RegistryKey _openedRootKey = _key.OpenSubKey(rootSubKey, RegistryKeyPermissionCheck.ReadSubTree))
            if (_openedRootKey != null)
            {
              if (_openedRootKey.SubKeyCount == 0)
              {
                try
                {
                  _key.DeleteSubKeyTree(rootSubKey);
                  // Reopening confirms the delete. If the key still exists, rootSubKey stays
                  // non-empty, so after the break the while loop ends.
                  using (RegistryKey _deletedKey = _key.OpenSubKey(rootSubKey))
                  { rootSubKey = _deletedKey == null ? "" : rootSubKey; }
                  // Wthout RootKey break the loop
                  break;
                }
                catch (Exception ex)
                {
                  if (!ignoreErrors)
                  {
                    CommonMemLog.WriteLine(".DeleteRegistryInformation() failed to delete registry key '" + rootSubKey + "'.");
                    CommonMemLog.WriteLine(".DeleteRegistryInformation() exception " + ex.ToString() + ".");
                    ErrorMessage = string.Format("Error deleting registry key - {0} . Error message - {1}", rootSubKey, ex.Message);
                    return InstallResult.Failed;
                  }
                }
              }
            }
          }
        }
      }

      return InstallResult.Completed;
    }

    /// <summary>
    /// Keeps only the productVersion subfolder of rootFolder\toolsFolder\revitVersion\appName, and
    /// only when that folder has more than one subfolder. Example: subfolders 1.0, 1.1 and 2.0 with
    /// productVersion 2.0 lose 1.0 and 1.1 with all their contents, while a lone 1.0 is kept. Every
    /// exception is swallowed.
    /// </summary>
    public static void GetOlderVersionFoldersAndRemove(string rootFolder, string toolsFolder, string revitVersion, string appName, string productVersion, string toolFolderAlternative)
    {
      try
      {
        // Delete version folder if nor active(some clients not handle this job)
        string appVersionFolder = Path.Combine(rootFolder, toolsFolder, revitVersion, appName);
        if (Directory.Exists(appVersionFolder))
        {
          string[] _appFolders = Directory.GetDirectories(appVersionFolder);
          if (_appFolders != null && _appFolders.Length > 1)
          {
            foreach (string folder in _appFolders)
            {
              try
              {
                var _fu = new DirectoryInfo(folder);
                // Folder names are compared exactly, so a difference in case or format counts as
                // another version.
                if (_fu != null && _fu.Name != productVersion)
                {
                  if (Directory.Exists(folder))
                  {
                    Directory.Delete(folder, true);
                  }
                }
              }
              catch { }

            }
          }

          if (!string.IsNullOrWhiteSpace(toolFolderAlternative))
          {
            try
            {
              // Check if there are other subversion in place
              string _alterVersionroot = Path.Combine(rootFolder, toolFolderAlternative);
              if (Directory.Exists(_alterVersionroot))
              {
                string[] newAltVersionRoots = Directory.GetDirectories(_alterVersionroot);
                // The alternative tree is visited only when appVersionFolder exists. If the
                // alternative root has any subfolder, only revitVersion\appName under it is
                // removed. Otherwise the root itself is removed, which throws and is ignored if it
                // still holds files.
                if (newAltVersionRoots.Length > 0)
                {
                  string installfolder = Path.Combine(_alterVersionroot, revitVersion, appName);
                  if (Directory.Exists(installfolder))
                  {
                    Directory.Delete(installfolder, true);
                  }
                }
                else
                {
                  Directory.Delete(_alterVersionroot);
                }
              }
            }
            catch { }
          }
        }
      }
      catch { }
    }
  }
}
