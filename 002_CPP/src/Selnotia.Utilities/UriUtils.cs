using System;

namespace Selnotia.Utilities
{
    public static class UriUtils
    {
        /// <summary>
        /// Checks whether the url is an absolute http or https url
        /// </summary>
        public static bool IsValidDistributorUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out Uri uri) &&
                   (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
    }
}
