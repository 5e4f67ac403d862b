using System;
using System.Diagnostics;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Alnotor.Core.Helpers
{
    public static class IOHelper
    {
        /// <summary>
        /// Даёт всем пользователям компьютера полный доступ к файлу или папке (с наследованием
        /// на вложенные), чтобы базой могли работать и другие учётные записи. Права NTFS есть
        /// только в Windows; в других системах ничего не делает.
        /// </summary>
        public static void GrantAccess(string path)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;

            var everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            if (Directory.Exists(path))
            {
                var security = Directory.GetAccessControl(path);
                security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None, AccessControlType.Allow));
                Directory.SetAccessControl(path, security);
            }
            else
            {
                var security = File.GetAccessControl(path);
                security.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, AccessControlType.Allow));
                File.SetAccessControl(path, security);
            }
        }

        /// <summary>
        /// Открывает папку файла в проводнике и выделяет в ней файл.
        /// </summary>
        public static void StartExplorerAndSelectFile(string filePath)
        {
            Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
        }
    }
}
