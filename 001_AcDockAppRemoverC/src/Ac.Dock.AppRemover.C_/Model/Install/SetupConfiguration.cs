/*
 * Reads installer settings from an XML file with a fixed name in the folder of the running
 * assembly. Only Languages, LicenceAgreementFileName and the two ComponentIds fields come from the
 * XML. The fields marked XmlIgnore keep their built-in defaults, and LoadedFromFile is filled in
 * after a successful read.
 */
using Ac.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Ac.Products;

namespace Ac.Dock.AppRemover.Model.Install
{
  public class SetupConfiguration
  {
    [XmlIgnore]
    static public string ConfigFileName = "Ac.Products.Installer.cfg";

    public List<string> Languages;

    public string LicenceAgreementFileName;

    public ComponentIds AllowComponentsOfTheSameVersionOnly;

    public ComponentIds AllowComponentsOfTheSameOrNewerVersionOnly;

    [XmlIgnore]
    public string LoadedFromFile;

    /// <summary>
    /// These are relative paths written with backslash separators.
    /// </summary>
    [XmlIgnore]
    public string FolderSourceAddins = "Files\\Addins";

    [XmlIgnore]
    public string FolderSourceProgram = "Files\\Program";

    [XmlIgnore]
    public string FolderSourceLibrary = "Files\\Library";

    [XmlIgnore]
    public string FolderTargetSetup = "_Setup";

    [XmlIgnore]
    public string IconFileName = "Ac.Products.Installer.ico";

    [XmlIgnore]
    public string CustomInstallTopImageFileName = "InstallTopImage.png";

    [XmlIgnore]
    public string CustomInstallLeftImageFileName = "InstallLeftImage.png";

    public SetupConfiguration()
    {

    }

    public static SetupConfiguration Load()
    {
      CommonMemLog.WriteLine(typeof(SetupConfiguration).ToString() + ".Load().");
      // The folder of the executing assembly, not the working directory, decides where the file is
      // looked for.
      string installFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      string filePath = Path.Combine(installFolder, ConfigFileName);
      CommonMemLog.WriteLine(typeof(SetupConfiguration).ToString() + ".Load() loading from file '" + filePath + "'");
      SetupConfiguration _ret = null;

      try
      {
        XmlSerializer _serializer = new XmlSerializer(typeof(SetupConfiguration));
        // A missing file makes FileStream throw, and the outer handler logs it and returns null.
        using (FileStream _file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
          try
          {
            _ret = _serializer.Deserialize(_file) as SetupConfiguration;
            // If deserialization does not yield a SetupConfiguration, this line throws and the
            // inner handler logs it, so null is returned.
            _ret.LoadedFromFile = filePath;
            CommonMemLog.WriteLine(typeof(SetupConfiguration).ToString() + ".Load() loaded '" + _ret + "'");
          }
          catch (Exception ex)
          {
            CommonMemLog.WriteLine(typeof(SetupConfiguration).ToString() + ".Load() error deserializing file.");
            CommonMemLog.WriteLine(ex.ToString());
          }
      }
      catch (Exception ex)
      {
        CommonMemLog.WriteLine(typeof(SetupConfiguration).ToString() + ".Load() error opening file.");
        CommonMemLog.WriteLine(ex.ToString());
      }

      return _ret;
    }

    public override string ToString()
    {
      // Produces the text written to the load log. It leaves out the icon and image file names,
      // and a null Languages prints as empty quotes.
      return "Configuration(" +
          "Languages = '" + (Languages == null ? null : string.Join(",", Languages)) + "'" +
         ",LicenceAgreementFileName = '" + LicenceAgreementFileName + "'" +
         ",AllowComponentsOfTheSameVersionOnly = '" + AllowComponentsOfTheSameVersionOnly + "'" +
         ",AllowComponentsOfTheSameOrNewerVersionOnly = '" + AllowComponentsOfTheSameOrNewerVersionOnly + "'" +
         ",LoadedFromFile = '" + LoadedFromFile + "'" +
         ",FolderSourceAddins = '" + FolderSourceAddins + "'" +
         ",FolderSourceProgram = '" + FolderSourceProgram + "'" +
         ",FolderSourceLibrary = '" + FolderSourceLibrary + "'" +
         ",FolderTargetSetup = '" + FolderTargetSetup + "'" + ")";
    }
  }
}
