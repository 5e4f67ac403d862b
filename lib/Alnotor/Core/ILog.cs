/*
 * ILog is what the program writes its log through; FileLog implements it by handing every call to
 * Alnotor.Log.Append with its fixed file.
 */
using System;

namespace Alnotor.Core
{
    /// <summary>
    /// Журнал программы.
    /// </summary>
    public interface ILog
    {
        void Write(string message);

        void Write(Exception ex);

        void Write(string message, Exception ex);

        void Write(string message, LogType type);
    }

    /// <summary>
    /// Журнал в заданный файл; уровень и формат строк - как у Alnotor.Log.
    /// </summary>
    internal class FileLog : ILog
    {
        readonly string _file;

        public FileLog(string file)
        {
            _file = file;
        }

        /// <summary>
        /// Plain messages are written as Info, anything with an exception as Error with the
        /// exception's full text, and the last overload passes the caller's level.
        /// </summary>
        public void Write(string message) => Alnotor.Log.Append(_file, LogType.Info, message);

        public void Write(Exception ex) => Alnotor.Log.Append(_file, LogType.Error, ex.ToString());

        public void Write(string message, Exception ex) => Alnotor.Log.Append(_file, LogType.Error, message + Environment.NewLine + ex);

        public void Write(string message, LogType type) => Alnotor.Log.Append(_file, type, message);
    }
}
