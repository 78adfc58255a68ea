using System.Reflection;

namespace WSJT_X_HrdLogLookupVersion
{
    static class AssemblyInfo
    {
        internal const string AssemblyFileVersion = "1.4.7";
    }
}
