using System;
using System.IO;

namespace Selnotia.Utilities
{
    public static class InputOutputUtils
    {
        /// <summary>
        /// Gets a new folder path under the system's temporary folder
        /// </summary>
        public static string GetTemporaryPath()
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        }

        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public static void DeleteFile(string path)
        {
            File.Delete(path);
        }
    }
}
