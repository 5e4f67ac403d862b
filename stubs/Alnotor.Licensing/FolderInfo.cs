/*
 * Stand-in for FolderInfo of the maker's licensing library. The licence folder is a folder under the
 * user's application data (%APPDATA%\Alnotor\Licenses); it is created on first use, because the
 * program writes licence files straight into it.
 */
using System;
using System.IO;

namespace Alnotor.Licensing
{
    public static class FolderInfo
    {
        /// <summary>
        /// The folder that holds the licence files of every program of the platform.
        /// </summary>
        public static string GetPlatformLicenseDir()
        {
            var dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Alnotor", "Licenses");
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
