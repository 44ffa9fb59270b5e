/*
 * Holds the record an install leaves behind, listing the root folders, copied files, registry keys
 * and library names it used. XmlSerializer moves this record to and from an XML file with a fixed
 * name. Save writes the file into a folder and records the file itself among CopiedFiles, so
 * uninstalling deletes it too. Loading can target one folder, one exact file, a folder plus up to
 * seven of its parents, or a whole folder tree. Each loader logs its errors and returns null when
 * nothing could be read.
 */
using Ac.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Ac.Dock.AppRemover.Model.Install
{
  public class InstallInfo
  {
    /// <summary>
    /// These public fields are what XmlSerializer writes and reads; the private static FileName is
    /// not part of the XML.
    /// </summary>
    public List<string> UsedRootFolders = new List<string>();
    public List<string> CopiedFiles = new List<string>();
    public List<string> UsedRootRegistryKeys = new List<string>();
    public List<string> AddedRegistryKeys = new List<string>();
    public List<string> AddedLibraryNames = new List<string>();

    public InstallInfo()
    {

    }


    private static string FileName
    {
      get
      {
        return "Ac.Products.Installer.InstallInfo.xml";
      }
    }

    public bool Save(string folderPath)
    {
      string filePath = Path.Combine(folderPath, FileName);
      // Added before serializing so the saved file lists itself. Each call adds it again, which
      // DeleteCopiedFiles tolerates because it skips files that no longer exist.
      CopiedFiles.Add(filePath);

      try
      {
        XmlSerializer _serializer = new XmlSerializer(typeof(InstallInfo));
        // FileMode.Create overwrites any existing info file in the folder.
        using (FileStream _file = new FileStream(filePath, FileMode.Create, FileAccess.Write))
          try
          {
            _serializer.Serialize(_file, this);
          }
          catch (Exception ex)
          {
            CommonMemLog.WriteLine(typeof(InstallInfo).ToString() + ".Save() error serializing file.");
            CommonMemLog.WriteLine(ex.ToString());
            return false;
          }
      }
      catch (Exception ex)
      {
        CommonMemLog.WriteLine(typeof(InstallInfo).ToString() + ".Save() error creating file.");
        CommonMemLog.WriteLine(ex.ToString());
        return false;
      }

      return true;
    }


    /// <summary>
    /// Returns null when the file is absent or does not deserialize into an InstallInfo.
    /// </summary>
    public static InstallInfo Load(string folderPath)
    {
      string filePath = Path.Combine(folderPath, FileName);
      InstallInfo _ret = null;

      try
      {
        XmlSerializer _serializer = new XmlSerializer(typeof(InstallInfo));
        if (File.Exists(filePath))
        {
          using (FileStream _file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            try
            {
              _ret = _serializer.Deserialize(_file) as InstallInfo;
            }
            catch (Exception ex)
            {
              CommonMemLog.WriteLine(typeof(InstallInfo).ToString() + ".Load() error deserializing file.");
              CommonMemLog.WriteLine(ex.ToString());
            }
        }
      }
      catch (Exception ex)
      {
        CommonMemLog.WriteLine(typeof(InstallInfo).ToString() + ".Load() error opening file.");
        CommonMemLog.WriteLine(ex.ToString());
      }

      return _ret;
    }

    public static InstallInfo LoadFromFile(string filePath)
    {
      InstallInfo _ret = null;

      try
      {
        XmlSerializer _serializer = new XmlSerializer(typeof(InstallInfo));
        if (File.Exists(filePath))
        {
          using (FileStream _file = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            try
            {
              _ret = _serializer.Deserialize(_file) as InstallInfo;
            }
            catch (Exception ex)
            {
              CommonMemLog.WriteLine(typeof(InstallInfo).ToString() + ".Load() error deserializing file.");
              CommonMemLog.WriteLine(ex.ToString());
            }
        }
      }
      catch (Exception ex)
      {
        CommonMemLog.WriteLine(typeof(InstallInfo).ToString() + ".Load() error opening file.");
        CommonMemLog.WriteLine(ex.ToString());
      }

      return _ret;
    }

    /// <summary>
    /// Tries folderPath and then up to seven parents, stopping at the first one that deserializes.
    /// Example: from C:\a\b\c it tries c, b, a and C:\, after which GetDirectoryName gives null and
    /// the remaining tries fail inside the empty catch. foundInFolderPath moves to any higher
    /// folder where the file exists, even if that file then fails to load.
    /// </summary>
    public static InstallInfo Load(string folderPath, bool travelUp, out string foundInFolderPath)
    {
      foundInFolderPath = folderPath;
      InstallInfo _ret = Load(folderPath);
      int _count = 0;
      while (_ret == null && travelUp && _count < 7)
      {
        _count++;
        try
        {
          folderPath = System.IO.Path.GetDirectoryName(folderPath);
          if (File.Exists(Path.Combine(folderPath, FileName)))
          {
            foundInFolderPath = folderPath;
            _ret = Load(folderPath);
          }
        }
        catch { }
      }
      return _ret;
    }


    public static InstallInfo LookupForInfo(string installedAppVersionFolder)
    {
      InstallInfo _installInfo = null;
      try
      {
        // Now find all installinfo files
        if (!string.IsNullOrWhiteSpace(installedAppVersionFolder))
        {
          // Any exception here, such as an unreadable subfolder during the recursive search, makes
          // the whole lookup return null.
          string[] _installInfoFiles = System.IO.Directory.GetFiles(installedAppVersionFolder, InstallInfo.FileName, System.IO.SearchOption.AllDirectories);
          if (_installInfoFiles != null && _installInfoFiles.Length > 0)
          {// Sort by path length
            // Sorts by shortest full path first, so a file nearer the top of the tree wins. For
            // example, X\f is tried before X\v1\f.
            _installInfoFiles = _installInfoFiles.OrderBy(x => x.Length).ToArray();

            // Check if file exists and load the installinfo
            foreach (string _installInfoFile in _installInfoFiles)
            {
              try
              {
                if (System.IO.File.Exists(_installInfoFile))
                {
                  _installInfo = InstallInfo.LoadFromFile(_installInfoFile);
                  if (_installInfo != null)
                  { break; }
                }
              }
              catch { }
            }
          }
        }
      }
      catch { }
      return _installInfo;
    }
  }
}
