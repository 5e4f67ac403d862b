using System.Diagnostics;
using System.Reflection;

namespace Alnotor.Common
{
    /// <summary>
    /// Версия файла сборки (AssemblyFileVersion).
    /// </summary>
    public static class AssemblyFileInfo
    {
        /// <summary>
        /// Полная версия файла, например "1.2.3.4".
        /// </summary>
        public static string GetFileVersion(Assembly asm)
        {
            return GetFileVersion(asm, true);
        }

        /// <param name="asm">сборка</param>
        /// <param name="withRevision">false - без последней части: "1.2.3"</param>
        public static string GetFileVersion(Assembly asm, bool withRevision)
        {
            string version = asm.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version
                             ?? FileVersionInfo.GetVersionInfo(asm.Location).FileVersion;
            if (withRevision)
                return version;

            string[] parts = version.Split('.');
            return parts.Length > 3 ? string.Join(".", parts, 0, 3) : version;
        }
    }
}
