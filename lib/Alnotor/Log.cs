using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Alnotor.Core;

namespace Alnotor
{
    /// <summary>
    /// Общий журнал программы: строки с датой, временем и уровнем дописываются в файл,
    /// заданный в <see cref="Initialize"/>. До вызова Initialize записи никуда не пишутся.
    /// </summary>
    public static class Log
    {
        static readonly object Sync = new object();
        static string _logFile;
        static bool _trace;
        static int _minLevel = (int)LogType.Debug;

        /// <summary>
        /// Задаёт файл журнала.
        /// </summary>
        /// <param name="logFile">путь к файлу журнала</param>
        /// <param name="trace">дублировать строки в System.Diagnostics.Trace</param>
        /// <param name="level">наименьший записываемый уровень: "All", "Debug", "Info", "Error" или "Off"</param>
        /// <param name="clear">начать файл заново</param>
        public static void Initialize(string logFile, bool trace, string level, bool clear)
        {
            lock (Sync)
            {
                _logFile = logFile;
                _trace = trace;
                _minLevel = ParseLevel(level);
                if (clear && File.Exists(logFile))
                    File.Delete(logFile);
            }
        }

        public static void Write(string message)
        {
            Append(_logFile, LogType.Info, message);
        }

        public static void Write(string message, Exception ex)
        {
            Append(_logFile, LogType.Error, message + Environment.NewLine + ex);
        }

        /// <summary>
        /// Дописывает строку в файл. Ошибки записи журнала не выпускаются наружу.
        /// </summary>
        internal static void Append(string file, LogType type, string text)
        {
            if (file == null || (int)type < _minLevel)
                return;

            string line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{type}] {text}{Environment.NewLine}";
            lock (Sync)
            {
                try
                {
                    File.AppendAllText(file, line, Encoding.UTF8);
                    if (_trace)
                        Trace.Write(line);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Не удалось записать в журнал " + file + ": " + ex.Message);
                }
            }
        }

        static int ParseLevel(string level)
        {
            switch ((level ?? "All").ToLowerInvariant())
            {
                case "info":
                    return (int)LogType.Info;
                case "error":
                    return (int)LogType.Error;
                case "off":
                    return int.MaxValue;
                default:
                    return (int)LogType.Debug;
            }
        }
    }
}
