/*
 * Helpers that open, and on request create, registry keys in the 64-bit view of a hive. They walk
 * a fixed chain of RegistyConstants names down to a version key, or to an app key below it. Each
 * level goes through RetrieveCreateRegisterKey, which opens keys for writing and turns any failure
 * into null plus a message. A null at any level ends the walk with null. Two small helpers read a
 * value as text and write a string value.
 */
using Microsoft.Win32;
using System;
using Ac.Logging;
using Ac.Dock.AppRemover.Model;

namespace Ac.Dock.AppRemover.Utils
{
  public static class RegistryUtils
  {
    /// <summary>
    /// Retrieve the value for the supplied basekey
    /// </summary>
    public static string RetrieveRegisterValue(RegistryKey RegisterKey, string ValueName)
    {
      // Returns empty text when the value is missing or reading fails, including for a null key. A
      // non-string value comes back through its ToString.
      string _value = "";
      try
      {
        object _regValue = RegisterKey.GetValue(ValueName);
        if (_regValue != null)
        {
          _value = _regValue.ToString();
        }
      }
      catch { }
      return _value;
    }

    /// <summary>
    /// Retrieve the BaseRegisterKey for the supplied hive
    /// </summary>
    public static RegistryKey GetBaseRegisterKey(RegistryHive registryHive = RegistryHive.CurrentUser)
    {
      // Registry64 selects the 64-bit view of the hive instead of leaving the view to the process
      // bitness.
      return RegistryKey.OpenBaseKey(registryHive, RegistryView.Registry64);
    }

    /// <summary>
    /// Retrieve the path for the app reg key
    /// </summary>
    public static RegistryKey GetAppRegistryKey(RegistryHive registryHive, string revitVersion, string AppGuid, bool createIfNotExist)
    {
      // Failures in the chain reach only the log, because this local message is never returned.
      string errorMessage = "";
      RegistryKey _retRegKey = null;
      using (RegistryKey _baseKey = GetBaseRegisterKey(registryHive))
      if (_baseKey != null)
      {
        using (RegistryKey softwareKey = RetrieveCreateRegisterKey(_baseKey, RegistyConstants.Software, createIfNotExist, ref errorMessage))
        if (softwareKey != null)
        {
          using (RegistryKey ownerKey = RetrieveCreateRegisterKey(softwareKey, RegistyConstants.Owner, createIfNotExist, ref errorMessage))
          if (ownerKey != null)
          {
            using (RegistryKey smartRevitKey = RetrieveCreateRegisterKey(ownerKey, RegistyConstants.LauncherName, createIfNotExist, ref errorMessage))
            if (smartRevitKey != null)
            {
              using (RegistryKey appsKey = RetrieveCreateRegisterKey(smartRevitKey, RegistyConstants.Apps, createIfNotExist, ref errorMessage))
              if (appsKey != null)
              {
                // The returned app key is open for writing and must be disposed by the caller. It
                // is null if any level is missing while createIfNotExist is false, or if any level
                // fails.
                RegistryKey revitversionKey = RetrieveCreateRegisterKey(appsKey, revitVersion, createIfNotExist, ref errorMessage);
                if (revitversionKey != null)
                {
                  _retRegKey = RetrieveCreateRegisterKey(revitversionKey, AppGuid, createIfNotExist, ref errorMessage);
                  return _retRegKey;
                }
              }
            }
          }
        }

      }

      return _retRegKey;
    }

    /// <summary>
    /// Retrieve the path for the app reg key
    /// </summary>
    public static RegistryKey GetAppsRegistryKey(RegistryHive registryHive, string revitVersion, bool createIfNotExist, ref string errorMessage)
    {
      // Walks the same chain as GetAppRegistryKey but stops at the revitVersion key, which is
      // returned open for the caller.
      RegistryKey _retRegKey = null;
      using (RegistryKey _baseKey = GetBaseRegisterKey(registryHive))
      if (_baseKey != null)
      {
        using (RegistryKey softwareKey = RetrieveCreateRegisterKey(_baseKey, RegistyConstants.Software, createIfNotExist, ref errorMessage))
        if (softwareKey != null)
        {
          using (RegistryKey ownerKey = RetrieveCreateRegisterKey(softwareKey, RegistyConstants.Owner, createIfNotExist, ref errorMessage))
          if (ownerKey != null)
          {
            using (RegistryKey smartRevitKey = RetrieveCreateRegisterKey(ownerKey, RegistyConstants.LauncherName, createIfNotExist, ref errorMessage))
            if (smartRevitKey != null)
            {
              using (RegistryKey appsKey = RetrieveCreateRegisterKey(smartRevitKey, RegistyConstants.Apps, createIfNotExist, ref errorMessage))
              if (appsKey != null)
              {
                RegistryKey revitversionKey = RetrieveCreateRegisterKey(appsKey, revitVersion, createIfNotExist, ref errorMessage);
                if (revitversionKey != null)
                {
                  return revitversionKey;
                }
              }
            }
          }
        }
      }

      return _retRegKey;
    }

    /// <summary>
    /// Retrieve the path the specified register key. This function should only be called by the other functions that compose
    /// the keyname for the sepcific profile. 
    /// </summary>
    public static RegistryKey RetrieveCreateRegisterKey(RegistryKey BaseKey, string KeyName, bool create, ref string errorMessage)
    {
      RegistryKey _CreaterKey = null;
      try
      {
        // When write access is refused, opening for write throws even if create is false, so a
        // caller without that access gets null.
        _CreaterKey = BaseKey.OpenSubKey(KeyName, true);
        // Check for u.s. version of the software key
        if (_CreaterKey == null && KeyName == RegistyConstants.Software)
        { _CreaterKey = BaseKey.OpenSubKey("Software", true); }
        if (_CreaterKey == null & create)
        {
          // CreateSubKey returns a writable key, making a new one only when none exists.
          _CreaterKey = BaseKey.CreateSubKey(KeyName);
        }
      }
      catch (Exception ex)
      {
        try
        {
          CommonMemLog.WriteLine("Retrieve create registry key.Error:\n" + ex.Message);
        }
        catch { }

        // Overwrites whatever text errorMessage held, so after a chain of calls it carries only
        // the latest failure.
        errorMessage = ex.Message;
        _CreaterKey = null;
      }
      return _CreaterKey;
    }

    /// <summary>
    /// Create or update the named value of the supplied register key.
    /// </summary>
    public static void CreateUpdateValueKey(RegistryKey BaseKey, string KeyName, string value)
    {
      // KeyName is the value name, not a subkey. A string argument is stored as a string value,
      // and exceptions reach the caller.
      BaseKey.SetValue(KeyName, value);
    }
  }
}
