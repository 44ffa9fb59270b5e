using System;
using System.IO;
using System.Reflection;

namespace Selnotia.Utilities
{
    public static class HelperClass
    {
        /// <summary>
        /// Gets the path of this assembly
        /// </summary>
        public static Uri GetAssemblyPath()
        {
            return new Uri(Assembly.GetExecutingAssembly().Location);
        }

        /// <summary>
        /// Gets the folder that holds this assembly, ending with a separator
        /// </summary>
        public static Uri GetInstallLocation()
        {
            return new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar);
        }
    }
}
