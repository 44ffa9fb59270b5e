using System;
using System.IO;
using System.Linq;
using Ac.Dock.AppRemover.Controllers;
using Ac.Dock.AppRemover.Utils;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tools4Bim.Tests
{
  /// <summary>
  /// A new temporary folder for each test, no Ixvira keys in the registry before and after it,
  /// the ApplicationData folder in it, and what the test writes to standard output (the installer's log)
  /// </summary>
  public abstract class TestFolder : IDisposable
  {
    protected readonly string Root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "t4b-" + Guid.NewGuid())).FullName;
    protected readonly StringWriter Log = new StringWriter();
    private readonly TextWriter _console = Console.Out;

    protected TestFolder()
    {
      // Field initializers already made Root, so this clears leftover Ixvira keys and deletes it,
      // and the next line recreates it empty.
      Dispose();
      Directory.CreateDirectory(Root);
      Console.SetOut(Log);
      Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "config"));
    }

    /// <summary>
    /// Runs Ac.Dock.AppRemover.exe's Main with the arguments
    /// </summary>
    protected static void RunAppRemover(params string[] args)
    {
      // Main is static, so the target is null, and args is wrapped so it arrives as one string[]
      // parameter.
      typeof(UninstallAppController).Assembly.EntryPoint.Invoke(null, new object[] { args });
    }

    /// <summary>
    /// An install session with the properties given as NAME=VALUE
    /// </summary>
    protected static Session NewSession(params string[] properties)
    {
      // Splitting at the first '=' only lets values contain '='. An entry without '=', or a
      // repeated name, throws.
      return new Session(properties.Select(x => x.Split(new[] { '=' }, 2)).ToDictionary(x => x[0], x => x[1]));
    }

    protected static string DockValue(RegistryHive hive, string name)
    {
      return RegistryUtils.GetBaseRegisterKey(hive).OpenSubKey("SOFTWARE\\Ixvira\\SmartRevit\\2018\\Dock")?.GetValue(name) as string;
    }

    public void Dispose()
    {
      Console.SetOut(_console);
      foreach (RegistryHive _hive in new[] { RegistryHive.CurrentUser, RegistryHive.LocalMachine })
      { RegistryUtils.GetBaseRegisterKey(_hive).DeleteSubKeyTree("SOFTWARE\\Ixvira", false); }
      if (Directory.Exists(Root))
      { Directory.Delete(Root, true); }
    }
  }
}
