/*
 * String path helpers: one extension method appends a trailing backslash, and the other reports
 * whether a string parses as a file URI.
 */
namespace WSJT_X_HrdLogLookup
{
    public static class common
    {
        public static string addBackSlash(this System.String pName)
        {
            // An empty string comes back unchanged.
            if (pName != System.String.Empty)
                if (pName[pName.Length - 1] != '\\')
                    pName = pName + "\\";
            return pName;
        }
        public static bool isLocalPath(string p)
        {
            try
            {
                var uri = new System.Uri(p);
                return uri.IsFile;
            }
            catch
            {
                // Malformed URL
                return false;
            }
        }
    }
}
