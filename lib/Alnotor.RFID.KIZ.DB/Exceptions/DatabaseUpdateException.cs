using System;

namespace Alnotor.RFID.KIZ.DB.Exceptions
{
    /// <summary>
    /// The database could not be brought up to date.
    /// </summary>
    public class DatabaseUpdateException : Exception
    {
        public DatabaseUpdateException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
