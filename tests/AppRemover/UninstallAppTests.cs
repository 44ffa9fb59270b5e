/*
 * Runs the app remover on a folder prepared with an install info file, files and registry keys,
 * then checks what it deletes and what it keeps. WriteInfoAndRegistry builds the shared setup. It
 * makes three app keys, of which the info names two, and three files, of which it names two. It
 * also makes an empty root folder, a root folder that holds a user file, and the chain of root
 * registry keys. Most tests call RunAppRemover on a folder and inspect the file system and the
 * registry. The last test checks on its own how older version folders are removed.
 */
using System.IO;
using System.Linq;
using Ac.Dock.AppRemover.Controllers;
using Ac.Dock.AppRemover.Model;
using Ac.Dock.AppRemover.Model.Install;
using Ac.Dock.AppRemover.Utils;
using Microsoft.Win32;
using Xunit;

namespace Tools4Bim.Tests.AppRemover
{
  public class UninstallAppTests : TestFolder
  {
    private string WriteInfoAndRegistry(string appFolder)
    {
      // This root holds only an empty sub folder, and the remover is expected to delete it whole,
      // while the used root keeps its user file.
      string _emptyRoot = Directory.CreateDirectory(Path.Combine(Root, "empty", "sub")).Parent.FullName;
      string _usedRoot = Directory.CreateDirectory(Path.Combine(Root, "used")).FullName;
      File.WriteAllText(Path.Combine(_usedRoot, "user.txt"), "kept");
      Directory.CreateDirectory(appFolder);
      foreach (string _name in new[] { "App.dll", "App.addin", "Other.txt" })
      { File.WriteAllText(Path.Combine(appFolder, _name), _name); }
      RegistryKey _apps = RegistryUtils.GetBaseRegisterKey().CreateSubKey(RegistyConstants.PathToKeys);
      foreach (string _guid in new[] { "guid-1", "guid-2", "guid-3" })
      { _apps.CreateSubKey(_guid).SetValue("AppName", _guid); }

      var _info = new InstallInfo();
      _info.CopiedFiles.Add(Path.Combine(appFolder, "App.dll"));
      _info.CopiedFiles.Add(Path.Combine(appFolder, "App.addin"));
      _info.UsedRootFolders.Add(_emptyRoot);
      _info.UsedRootFolders.Add(_usedRoot);
      _info.AddedRegistryKeys.Add("guid-1");
      _info.AddedRegistryKeys.Add("guid-2");
      // The root key path, one part per entry, which the remover is expected to delete where
      // removing the app keys leaves it empty.
      _info.UsedRootRegistryKeys.AddRange(new[] { "SOFTWARE", "Ixvira", "SmartRevit", "Apps", "2018" });
      _info.Save(appFolder);
      return _emptyRoot;
    }

    [Fact]
    public void UninstallsWhatTheInfoFileNamesAndKeepsTheRest()
    {
      string _appFolder = Path.Combine(Root, "app");
      string _emptyRoot = WriteInfoAndRegistry(_appFolder);
      // Saving into a folder that does not exist is expected to report false.
      Assert.False(new InstallInfo().Save(Path.Combine(Root, "missing")));

      RunAppRemover(_appFolder);

      Assert.False(File.Exists(Path.Combine(_appFolder, "App.dll")));
      Assert.False(File.Exists(Path.Combine(_appFolder, "App.addin")));
      Assert.True(File.Exists(Path.Combine(_appFolder, "Other.txt")));
      Assert.False(Directory.Exists(_emptyRoot));
      Assert.True(File.Exists(Path.Combine(Root, "used", "user.txt")));
      RegistryKey _apps = RegistryUtils.GetBaseRegisterKey().OpenSubKey(RegistyConstants.PathToKeys);
      // guid-3 is the only key left, because the info file did not name it.
      Assert.Equal(new[] { "guid-3" }, _apps.GetSubKeyNames());
    }

    [Fact]
    public void RemovesTheRootKeysLeftEmpty()
    {
      string _appFolder = Path.Combine(Root, "app");
      WriteInfoAndRegistry(_appFolder);
      // With guid-3 gone, the remover leaves no app key at all, so nothing keeps the parent keys
      // alive.
      RegistryUtils.GetBaseRegisterKey().DeleteSubKeyTree(RegistyConstants.PathToKeys + "\\guid-3");

      RunAppRemover(_appFolder);

      Assert.Null(RegistryUtils.GetBaseRegisterKey().OpenSubKey("SOFTWARE\\Ixvira"));
    }

    [Fact]
    public void FindsTheInfoFileInAFolderAbove()
    {
      string _appFolder = Path.Combine(Root, "app");
      WriteInfoAndRegistry(_appFolder);
      string _nested = Directory.CreateDirectory(Path.Combine(_appFolder, "a", "b")).FullName;

      // Started two levels below the app folder, the remover has to look upward to find the info
      // file.
      RunAppRemover(_nested);

      Assert.False(File.Exists(Path.Combine(_appFolder, "App.dll")));
      Assert.Null(RegistryUtils.GetBaseRegisterKey().OpenSubKey(RegistyConstants.PathToKeys + "\\guid-1"));
    }

    [Fact]
    public void AFolderWithoutInfoFileChangesNothing()
    {
      string _appFolder = Path.Combine(Root, "app");
      WriteInfoAndRegistry(_appFolder);
      // Without this info file the remover is expected to leave every file, folder and key in
      // place.
      File.Delete(Path.Combine(_appFolder, "Ac.Products.Installer.InstallInfo.xml"));

      RunAppRemover(_appFolder);

      Assert.True(File.Exists(Path.Combine(_appFolder, "App.dll")));
      Assert.True(Directory.Exists(Path.Combine(Root, "empty", "sub")));
      Assert.Equal(3, RegistryUtils.GetBaseRegisterKey().OpenSubKey(RegistyConstants.PathToKeys).SubKeyCount);
    }

    [Fact]
    public void GetOlderVersionFoldersAndRemoveKeepsTheProductVersion()
    {
      string _appRoot = Path.Combine(Root, "TOOLS 4 BIM", "2018", "App");
      foreach (string _version in new[] { "1.0", "2.0", "3.0" })
      { File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_appRoot, _version)).FullName, "a.dll"), ""); }

      // With 3.0 as the product version, the folders 1.0 and 2.0 are expected to go.
      UninstallAppController.GetOlderVersionFoldersAndRemove(Root, "TOOLS 4 BIM", "2018", "App", "3.0", null);

      Assert.Equal(new[] { "3.0" }, Directory.GetDirectories(_appRoot).Select(Path.GetFileName));
    }
  }
}
