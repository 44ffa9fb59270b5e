using System;
using System.IO;
using Ac.Dock.AppRemover.Utils;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tools4Bim.Tests
{
  /// <summary>
  /// A new temporary folder for each test, and no Ixvira keys in the registry before and after it
  /// </summary>
  public abstract class TestFolder : IDisposable
  {
    protected readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "t4b-" + Guid.NewGuid())).FullName;

    protected TestFolder()
    {
      Dispose();
      Directory.CreateDirectory(Root);
    }

    public void Dispose()
    {
      foreach (RegistryHive _hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
      { RegistryUtils.GetBaseRegisterKey(_hive).DeleteSubKeyTree("SOFTWARE\\Ixvira", false); }
      if (Directory.Exists(Root))
      { Directory.Delete(Root, true); }
    }
  }
}
