/*
 * Plain data holder for an application's name, version and icon string.
 */
using UnityEngine;

namespace AssemblyCSharp
{
    public class AppInfo
    {
        public string ApplicationName;
        public string ApplicationVersion;
        public string AppIcon;
    }
}
