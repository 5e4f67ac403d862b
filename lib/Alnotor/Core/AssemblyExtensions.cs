using System;
using System.IO;
using System.Reflection;

namespace Alnotor.Core
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// Время сборки из заголовка PE (TimeDateStamp), местное. Проект этой библиотеки
        /// собирается недетерминированно, чтобы там стояло настоящее время.
        /// </summary>
        public static DateTime RetrieveAssemblyTimestamp(this Assembly assembly)
        {
            var header = new byte[2048];
            using (var stream = new FileStream(assembly.Location, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                stream.Read(header, 0, header.Length);

            // Смещение заголовка PE - по адресу 0x3C; TimeDateStamp - через 8 байт от его начала.
            int peOffset = BitConverter.ToInt32(header, 0x3C);
            int seconds = BitConverter.ToInt32(header, peOffset + 8);
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToLocalTime();
        }
    }
}
