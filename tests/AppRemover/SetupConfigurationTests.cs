/*
 * Checks that SetupConfiguration.Load reads the file named by ConfigFileName from the folder of
 * the assembly, fills its string lists and records the path it read, and that it returns null when
 * there is no such file. The first test writes that file and deletes it afterwards, so the second
 * test never sees it.
 */
using System.IO;
using Ac.Dock.AppRemover.Model.Install;
using Xunit;

namespace Tools4Bim.Tests.AppRemover
{
  public class SetupConfigurationTests
  {
    /// <summary>
    /// The path Load is expected to read: the configuration file name in the folder of the assembly
    /// that declares SetupConfiguration.
    /// </summary>
    private static readonly string ConfigPath = Path.Combine(Path.GetDirectoryName(typeof(SetupConfiguration).Assembly.Location), SetupConfiguration.ConfigFileName);

    [Fact]
    public void LoadsTheConfigurationBesideTheAssembly()
    {
      File.WriteAllText(ConfigPath, @"<SetupConfiguration>
  <Languages><string>en</string><string>de</string></Languages>
  <LicenceAgreementFileName>Licence.rtf</LicenceAgreementFileName>
  <AllowComponentsOfTheSameVersionOnly><string>App.A</string></AllowComponentsOfTheSameVersionOnly>
  <AllowComponentsOfTheSameOrNewerVersionOnly><string>App.B</string><string>App.C</string></AllowComponentsOfTheSameOrNewerVersionOnly>
</SetupConfiguration>");
      try
      {
        SetupConfiguration _config = SetupConfiguration.Load();

        Assert.Equal(new[] { "en", "de" }, _config.Languages);
        Assert.Equal("Licence.rtf", _config.LicenceAgreementFileName);
        Assert.Equal(new[] { "App.A" }, _config.AllowComponentsOfTheSameVersionOnly);
        Assert.Equal(new[] { "App.B", "App.C" }, _config.AllowComponentsOfTheSameOrNewerVersionOnly);
        Assert.Equal(ConfigPath, _config.LoadedFromFile);
      }
      finally
      {
        // Deleting in finally means a failed assertion still leaves no file behind for
        // IsNullWithoutConfigurationFile.
        File.Delete(ConfigPath);
      }
    }

    [Fact]
    public void IsNullWithoutConfigurationFile()
    {
      Assert.Null(SetupConfiguration.Load());
    }
  }
}
