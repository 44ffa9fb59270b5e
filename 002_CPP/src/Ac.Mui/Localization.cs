namespace Ac.Mui
{
    /// <summary>
    /// Strings of the user interface in the current language
    /// </summary>
    public static class Localization
    {
        /// <summary>
        /// Gets the string for the key in the current language; no translations ship, so the default value
        /// </summary>
        public static string GetString(string key, string defaultValue)
        {
            return defaultValue;
        }
    }
}
